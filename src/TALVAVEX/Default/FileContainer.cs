using UnityEngine;
using System;
using System.Collections.Generic;
using System.Threading;

namespace TALVAVEX.Default{
	/// <summary>
	/// Reads a replay file on a worker thread and hands each line to its ConnectionManager;
	/// loaded is the share handed on so far, done is set once every line has been handed on.
	/// </summary>
	public class FileContainer{
		public string filename;
		public List<string> lines = new List<string>();
		public volatile float loaded;
		public volatile bool done;

		public FileContainer(string dir, string filename, ConnectionManager owner){
			this.filename = filename;
			Thread thread = new Thread(()=>{
				try{
					lines.AddRange(System.IO.File.ReadAllLines(dir + filename));
					for(int i = 0; i < lines.Count; i++){
						owner.SendReplayData(lines[i]);
						loaded = (i + 1f) / lines.Count;
					}
					done = true;
				}catch(Exception e){
					Debug.LogError(e);
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}
	}
}
