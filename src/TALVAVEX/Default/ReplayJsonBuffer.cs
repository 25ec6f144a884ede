/*
 * Wraps a replay's JSON node and parses its date from FileName, taking the text between the first
 * "_on_" and the next underscore.
 */
using UnityEngine;

namespace TALVAVEX.Default{
	public class ReplayJsonBuffer{
		public ReplayJsonBuffer(SimpleJSON.JSONNode n){
			node = n;
			
			string fileName = n["FileName"].Value;
			// A name without "_on_" throws here; text that does not parse leaves date at
			// DateTime.MinValue.
			string dateString = fileName.Split(new string[] { "_on_" }, System.StringSplitOptions.None)[1].Split('_')[0];
			
			System.DateTime parsedDate;
			System.DateTime.TryParse(dateString, out parsedDate);
			date = parsedDate;
		}
		
		public SimpleJSON.JSONNode node{get; protected set;}
		public System.DateTime date{get; protected set;}
	}
}
