/*
 * Groups replay files under a named event and formats its date as weekday, day with an uppercase
 * ordinal suffix, full month name and year.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace TALVAVEX.Default{
	public class ReplayEvent
	{
		public DateTime date;
		
		public string eventName;
		
		public List<ReplayFile> replays = new List<ReplayFile>();
		
		public string DateString(){
			string s = date.DayOfWeek.ToString() + ", ";
			int day = date.Day;
			
			// Days 1, 21 and 31 take ST, 2 and 22 ND, 3 and 23 RD, and all others, 11 to 13
			// included, TH.
			switch(day){
				case 1: s+= day + "ST "; break;
				case 21: s+= day + "ST "; break;
				case 31: s+= day + "ST "; break;
				case 2: s+= day + "ND "; break;
				case 22: s+= day + "ND "; break;
				case 3: s+= day + "RD "; break;
				case 23: s+= day + "RD "; break;
				default: s+= day + "TH "; break;
			}
			
			s+= date.ToString("MMMM") + ", " + date.Year;
						
			return s;
		}
	}
}
