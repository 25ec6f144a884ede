/*
 * Ties a list entry's caption text to the ReplayEventArchive it shows.
 */
using TALVAVEX.IXTEZO.UI;
using Cymevik.Utility;
using UnityEngine;
using UnityEngine.UI;
using TALVAVEX.Default;

namespace TALVAVEX.IXTEZO.UI.MENU {
	public class UIEventArchiveContainer: MonoBehaviour {
		public Text caption;
		public ReplayEventArchive archive;
	}
}
