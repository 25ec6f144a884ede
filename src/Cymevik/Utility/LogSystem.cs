using UnityEngine;

namespace Cymevik.Utility
{
	/// <summary>
	/// Connection log; called from the network worker threads as well as the main thread.
	/// </summary>
	public static class LogSystem
	{
		public static void Log(string message)
		{
			Debug.Log(message);
		}
	}
}
