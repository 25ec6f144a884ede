/*
 * Holds the text and colour widgets of one horse's bubble and picks a readable caption colour for
 * a given background.
 */
using TALVAVEX.Playback;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace TALVAVEX.IXTEZO.UI{
	public class DataBubble : MonoBehaviour {
		public Text caption;
		public Image background;

		public Text speedValue;

		public Text behindValue;

		public Text lastValue;
		public Text last2Value;

		public Text lastCaption;
		public Text last2Caption;

		public HRHorse referenceHorse;

		public float anchor;
		public float convertedAnchor;

		[FormerlySerializedAs("m_arrow")]
		public UIArrow arrow;

		/// <summary>
		/// Blanks the value and label texts but not caption, so a caption set right after
		/// Instantiate, as BubbleManager does, survives.
		/// </summary>
		void Start() {
			speedValue.text = string.Empty;
			behindValue.text = string.Empty;
			lastValue.text = string.Empty;
			last2Value.text = string.Empty;
			lastCaption.text = string.Empty;
			last2Caption.text = string.Empty;
		}

		public void SetCaption(string c) {
			caption.text = c;
		}

		public void SetColor(Color c) {
			float h;
			float s;
			float v;

			Color.RGBToHSV(c, out h, out s, out v);
			// Hue runs 0 to 1 here. Pale backgrounds (saturation under 0.5, value over 0.5) and
			// hues between 0.1 and 0.2 get black text. Pure yellow (h about 0.167) gets black;
			// pure red (h 0, s 1) gets white.
			if((s < 0.5f && v > 0.5f) || (h > 0.1f && h < 0.2f)) {
				caption.color = Color.black;
			} else {
				caption.color = Color.white;
			}

			background.color = c;
		}
	}
}
