/*
 * Creates one data bubble per horse from a prefab and links bubble and horse both ways. The
 * bubbles are laid out left to right in rows of 100-unit cells, with the row length set by the
 * container's width.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace TALVAVEX.IXTEZO.UI{
	public class BubbleManager : MonoBehaviour {
		public DataBubble prefab;

		[FormerlySerializedAs("Bubbles")]
		public List<DataBubble> bubbles = new List<DataBubble>();

		public RectTransform container;

		[FormerlySerializedAs("m_shouldBeEnabled")]
		public bool shouldBeEnabled = true;

		public void Start() {
			// Replaces any container set in the inspector with this object's own RectTransform.
			this.container = (RectTransform)this.transform;
		}

		public void AddBubble(TALVAVEX.Playback.HRHorse horse) {
			// Columns come from the current width, truncated: 450 wide gives 4 columns, so the
			// sixth bubble (Count 5) lands at (100, -100).
			var columns = (int)(this.container.rect.width / 100); // 100 is the odd width of the Data Bubble


			var bubble = Instantiate(prefab);

			bubble.referenceHorse = horse;
			horse.BUBBLE = bubble;

			bubble.SetColor(NSWGUI.Desaturate(horse.info.raceColor));
			bubble.SetCaption(horse.info.drawNumber + " " + horse.info.name);

			// Parented beside the prefab, not under container.
			bubble.transform.SetParent(prefab.transform.parent);
			bubble.transform.localScale = Vector3.one;
			bubble.GetComponent<RectTransform >().anchoredPosition = new Vector2((bubbles.Count % columns)*100, (-(bubbles.Count/columns))*100);
			bubble.gameObject.SetActive(true);

			this.bubbles.Add(bubble);
		}
	}
}
