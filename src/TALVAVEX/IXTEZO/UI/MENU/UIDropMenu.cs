/*
 * Toggles a dropdown panel. Each menu item returns the main menu home, opens its page and closes
 * the panel. A click outside both the panel and its button also closes it.
 */
using TALVAVEX.Playback;
using TALVAVEX.IXTEZO.UI;
using Cymevik.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace TALVAVEX.IXTEZO.UI.MENU {
	public class UIDropMenu: MonoBehaviour {
		public RectTransform panel;

		public void OnClick() {
			this.panel.gameObject.SetActive(!this.panel.gameObject.activeSelf);
		}

		public void OnAboutClick() {
			// Home comes first, then the target page, so every page opens from the home state.
			UIMainMenu.INSTANCE.OnHomeClick();
			UIMainMenu.INSTANCE.OnAboutClick();
			OnOutSideClick();
		}

		public void OnMobileClick() {
			UIMainMenu.INSTANCE.OnHomeClick();
			UIMainMenu.INSTANCE.OnMobileClick();
			OnOutSideClick();
		}

		public void OnReplayGlobalClick() {
			UIMainMenu.INSTANCE.OnHomeClick();
			UIMainMenu.INSTANCE.OnReplaysGlobalClick();
			OnOutSideClick();
		}

		public void OnReplayLocalClick() {
			UIMainMenu.INSTANCE.OnHomeClick();
			UIMainMenu.INSTANCE.OnReplaysLocalClick();
			OnOutSideClick();
		}

		public void OnOutSideClick() {
			this.panel.gameObject.SetActive(false);
		}

		void Update() {
			// The button's own rect is excluded, so a click on it is left to OnClick's toggle
			// instead of being closed here first.
			if(TouchController.click && !RectTransformUtility.RectangleContainsScreenPoint(this.panel, Input.mousePosition) && !RectTransformUtility.RectangleContainsScreenPoint(this.transform as RectTransform, Input.mousePosition)) {
				OnOutSideClick();
			}
		}
	}
}
