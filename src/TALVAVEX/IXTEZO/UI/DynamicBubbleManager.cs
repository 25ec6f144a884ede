/*
 * Each frame, mirrors the bubbles of the enabled silks into a fixed pool of overlay bubbles, each
 * placed at its horse's screen x. The active bubbles are then spread so they stay one bubble width
 * apart between 10% and 90% of the panel. A pointer arrow is shown only for some camera modes.
 */
using TALVAVEX.Playback;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TALVAVEX.IXTEZO.UI{
	public class DynamicBubbleManager : MonoBehaviour {
		public List<DataBubble> activeBubbles = new List<DataBubble>();
		public List<DataBubble> managedBubbles = new List<DataBubble>();

		public void Update() {
			// Everything is hidden first; only entries refilled below are switched back on, so
			// surplus pool entries stay off.
			foreach(var i in managedBubbles){
				i.gameObject.SetActive(false);
				i.arrow.gameObject.SetActive(false);
			}
			
			// managedBubbles must hold at least as many entries as there are enabled silks; entry
			// i follows silk i.
			for(int i = 0; i < UIController.INSTANCE.silkList.EnabledSilks.Count; i++) {
				DataBubble source = UIController.INSTANCE.silkList.EnabledSilks[i].referenceHorse.BUBBLE;

				this.managedBubbles[i].referenceHorse = source.referenceHorse;

				this.managedBubbles[i].caption.text = source.caption.text;
				this.managedBubbles[i].SetColor(source.background.color);
				
				this.managedBubbles[i].behindValue.text = source.behindValue.text;
				
				this.managedBubbles[i].speedValue.text = source.speedValue.text;
				
				this.managedBubbles[i].lastValue.text = source.lastValue.text;
				this.managedBubbles[i].last2Value.text = source.last2Value.text;
				
				this.managedBubbles[i].lastCaption.text = source.lastCaption.text;
				this.managedBubbles[i].last2Caption.text = source.last2Caption.text;
				
				this.managedBubbles[i].anchor = PlaybackController.INSTANCE.perCamera.gameObject.GetComponent<Camera>().WorldToViewportPoint(this.managedBubbles[i].referenceHorse.referenceHorse.transform.position).x;
				// Viewport x is clamped to 0..1; the y used for the arrow below is not clamped.
				this.managedBubbles[i].anchor = Mathf.Min(1.0f, Mathf.Max(0.0f, this.managedBubbles[i].anchor));
				
				this.managedBubbles[i].arrow.xAnchor = this.managedBubbles[i].anchor;
				this.managedBubbles[i].arrow.yAnchor = PlaybackController.INSTANCE.perCamera.gameObject.GetComponent<Camera>().WorldToViewportPoint(this.managedBubbles[i].referenceHorse.referenceHorse.transform.position).y;
				this.managedBubbles[i].arrow.target = this.managedBubbles[i].referenceHorse.referenceHorse;

				this.managedBubbles[i].gameObject.SetActive(true);
				// The arrow shows only for horses low in the view (y under 0.55), with the camera
				// enabled and in AbovePosition or ParallelToPosition mode.
				if(this.managedBubbles[i].arrow.yAnchor < 0.55f && PlaybackController.INSTANCE.perCamera.gameObject.GetComponent<Camera>().enabled == true) {
					if(PlaybackController.INSTANCE.perCamera.Mode == CameraSystem.MovingCamera.PositionMode.AbovePosition || PlaybackController.INSTANCE.perCamera.Mode == CameraSystem.MovingCamera.PositionMode.ParallelToPosition)
						this.managedBubbles[i].arrow.gameObject.SetActive(true);
				}
			}

			// Sorted by screen x so the spreading passes below keep left-to-right order. Pooled
			// bubbles that stay inactive this frame are left out.
			this.activeBubbles = this.managedBubbles.Where(o => o.gameObject.activeSelf).OrderBy(o => o.anchor).ToList();

			if(this.activeBubbles.Count > 0) {
				// The forward pass pushes each bubble right to at least one bubble width past its
				// left neighbour, starting at 0.1. The backward pass then pulls bubbles left under
				// 0.9. With width 1000 (relWidth 0.1), anchors 0.05, 0.12, 0.95 become 0.1, 0.2,
				// 0.95, then 0.1, 0.2, 0.9. The backward pass runs last, so when the bubbles don't
				// fit it wins, and the leftmost can drop below 0.1.
				var min = 0.1f;
				var width = (this.transform as RectTransform).rect.width; // width of the panel
				var relWidth = 100/width; // 100 is the odd width of the Data Bubble
				for(int i = 0; i < this.activeBubbles.Count; i++) {
					if(this.activeBubbles[i].anchor < min) {
						this.activeBubbles[i].anchor = min;
					}
					min = this.activeBubbles[i].anchor + relWidth;
				}

				var max = 0.9f;
				for(int i = this.activeBubbles.Count - 1; i > -1; i--) {
					if(this.activeBubbles[i].anchor > max) {
						this.activeBubbles[i].anchor = max;
					}
					max = this.activeBubbles[i].anchor - relWidth;
				}

				foreach(var i in this.activeBubbles){
					(i.transform as RectTransform).anchoredPosition = new Vector2(width * i.anchor, -100);
					if(i.arrow.target != null){
						i.arrow.width = width;
						// Called directly after the width is set, so the arrow uses this frame's
						// width.
						i.arrow.Update();
					}
				}
			}
		}
	}
}
