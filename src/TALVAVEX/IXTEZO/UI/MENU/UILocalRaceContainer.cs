/*
 * One row in the local replay list. Delete takes two clicks: the first arms the row and relabels
 * its buttons Confirm and Cancel, and the second removes the file plus any event or archive left
 * empty. The replay button either cancels an armed delete or starts playback through
 * ConnectionManager.
 */
using TALVAVEX.IXTEZO.UI;
using TALVAVEX.Playback;
using Cymevik.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TALVAVEX.Default;

namespace TALVAVEX.IXTEZO.UI.MENU {
	public class UILocalRaceContainer: MonoBehaviour {
		public Text caption;
		public Text dataButton;
		public Text deleteButton;
		public Text replayButton;

		public RectTransform dataButtonRect;

		public ReplayFile replay;


		public void OnDestroy() {
			// Leaves the replay unmarked once its row is gone.
			this.replay.delete = false;
		}

		public void ReplayCancelClick() {
			if(this.replay.delete == true) {
				this.replay.delete = false;
                this.dataButtonRect.gameObject.SetActive(true);
				deleteButton.text = "Delete";
				replayButton.text = "Replay";
			} else {
				// Flags replay mode and starts loading; ConnectionManager picks the venue scene
				// once the file has been read.
				DataManager.manager.GetComponent<ConnectionManager>().replay = true;
				DataManager.manager.GetComponent<ConnectionManager>().LoadFile(this.replay.fileName);
			}
		}

		public void Update() {
            // While the row is armed, the data button stays hidden; otherwise it appears once
            // metadata has loaded.
            if(!this.replay.delete)
                this.dataButtonRect.gameObject.SetActive(this.replay.metaDataLoaded);
		}

		public void DataClick() {
            UIReplayManager.INSTANCE.SetMode(UIReplayManager.Mode.DetailLocal);
            UIReplayManager.INSTANCE.SetFinishScreen(this.replay);
		}

		public void DeleteOkClick() {
			if(this.replay.delete == true) {
				this.replay.delete = false;

                // Removal cascades upward. An event with no replays left is removed from its
                // archive, and the view falls back to the month list. An archive with no events
                // left is dropped, and the view falls back to the time list. The file is deleted
                // afterwards, and SetMode redraws the chosen view, or the current one if nothing
                // emptied.
                UIReplayManager.selectedEvent.replays.Remove(this.replay);
                
                if(UIReplayManager.selectedEvent.replays.Count == 0) {
                    UIReplayManager.selectedArchive.events.Remove(UIReplayManager.selectedEvent);

                    UIReplayManager.currentMode = UIReplayManager.Mode.MonthLocal;

                    if(UIReplayManager.selectedArchive.events.Count == 0) {
                        ReplayDataManager.INSTANCE.localArchives.Remove(UIReplayManager.selectedArchive);

                        UIReplayManager.currentMode = UIReplayManager.Mode.TimeLocal;

                        UIReplayManager.selectedArchive = null;
                    }
                    UIReplayManager.selectedEvent = null;
                }

				this.replay.Delete();

                UIReplayManager.INSTANCE.SetMode(UIReplayManager.currentMode);
			} else {
                this.replay.delete = true;

                this.dataButtonRect.gameObject.SetActive(false);
				this.deleteButton.text = "Confirm";
				this.replayButton.text = "Cancel";
			}
		}
	}
}
