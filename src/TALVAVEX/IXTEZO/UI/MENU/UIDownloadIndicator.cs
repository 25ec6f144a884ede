/*
 * Shows a progress bar and percentage for ReplayDataManager's JSON download state, read as a
 * fraction of 1.
 */
using TALVAVEX.IXTEZO.UI;
using Cymevik.Utility;
using UnityEngine;
using UnityEngine.UI;
using TALVAVEX.Default;

namespace TALVAVEX.IXTEZO.UI.MENU {
	public class UIDownloadIndicator: MonoBehaviour {
		public Image background;
		public Image indicator;
		public Text percentage;

		void Update() {
            // The elements are switched on and refreshed only while the state is not exactly 1.0.
            // For example, 0.427 shows "43%", with the fill anchored at 0.427 of the width.
            if(ReplayDataManager.INSTANCE.jsonDownloadState != 1.0f) {
                this.background.enabled = true;
                this.indicator.enabled = true;
                this.percentage.enabled = true;

                if(ReplayDataManager.INSTANCE.jsonDownloadState < 0.5f) {
                    this.percentage.color = this.background.color;
				} else {
                    this.percentage.color = Color.white;
				}
                this.percentage.text = (ReplayDataManager.INSTANCE.jsonDownloadState * 100.0f).ToString("0") + "%";
                this.indicator.rectTransform.anchorMax = new Vector2(ReplayDataManager.INSTANCE.jsonDownloadState, 1.0f);
            }
		}
	}
}
