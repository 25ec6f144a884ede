/*
 * Collects replay events under a caption and date; Belongs asks ReplayDataManager.DateContainsDate
 * whether an event's date falls under it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace TALVAVEX.Default{
	public class ReplayEventArchive
	{
		public DateTime date;
		
		public string caption = "Current";
		
		public List<ReplayEvent> events = new List<ReplayEvent>();
		
		public bool Belongs(ReplayEvent eV){
			return ReplayDataManager.DateContainsDate(date, eV.date);
		}
	}
}
