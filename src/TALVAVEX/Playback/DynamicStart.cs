/*
 * Places a start marker the same way as the track segment line, but raised 0.1 above the inner
 * point and drawn as a wide band. The quad is scaled 10 along local x and shifted 5, half that
 * scale, along local x. The two overloads differ only in setting the caption.
 */
using UnityEngine;
using UnityEngine.UI;
using TALVAVEX.IXTEZO.UI;
namespace TALVAVEX.Playback{
	public class DynamicStart: MonoBehaviour {
		public Text CaptionElement;
		public GameObject LineQuad;

		/// <summary>
		/// Reading material gives this renderer its own copy, leaving other users of the material
		/// unchanged.
		/// </summary>
		void Start() { 
			this.LineQuad.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", NSWGUI.blank);
		}

		public void SetText(string text) {		
			this.CaptionElement.text = text;
		}

		public void SetSegment(Vector3 innerPos, Vector3 outerPos) {
			transform.localPosition = innerPos + new Vector3(0, 0.1f, 0);

			float dist = Vector3.Distance(innerPos, outerPos);

			LineQuad.transform.localScale = new Vector3(10.0f, dist, 1.0f);
			LineQuad.transform.localPosition = new Vector3(5, 0.0f, dist * -0.5f);
			transform.forward = (innerPos-outerPos).normalized;
			transform.Rotate(transform.parent.eulerAngles);
		}

		public void SetSegment(Vector3 innerPos, Vector3 outerPos, string text) {	
			SetText(text);
			transform.localPosition = innerPos + new Vector3(0, 0.1f, 0);

			float dist = Vector3.Distance(innerPos, outerPos);

			LineQuad.transform.localScale = new Vector3(10.0f, dist, 1.0f);
			LineQuad.transform.localPosition = new Vector3(5, 0.0f, dist * -0.5f);

			transform.forward = (innerPos-outerPos).normalized;
			transform.Rotate(transform.parent.eulerAngles);
		}
	}
}
