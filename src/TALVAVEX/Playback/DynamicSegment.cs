/*
 * Draws a labelled line across the track between an inner and an outer point. The object sits at
 * the inner point facing away from the outer one, and a quad stretched to the distance is centred
 * halfway back along local -z.
 */
using UnityEngine;
using UnityEngine.UI;
using TALVAVEX.IXTEZO.UI;
namespace TALVAVEX.Playback{
	public class DynamicSegment: MonoBehaviour {
		public Text CaptionElement;
		public GameObject LineQuad;

		void Start() { 
			// Reading material gives this renderer its own material instance, so the blank texture
			// leaves other quads unchanged.
			this.LineQuad.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", NSWGUI.blank);
		}

		public void SetText(string text) {		
			this.CaptionElement.text = text;
		}

		public void SetSegment(Vector3 innerPos, Vector3 outerPos) {
			transform.localPosition = innerPos;

			// With inner (0,0,0) and outer (0,0,10), dist is 10 and forward points to -z. The quad
			// then sits 5 back along local -z, at the midpoint.
			float dist = Vector3.Distance(innerPos, outerPos);

			LineQuad.transform.localScale = new Vector3(0.6f, dist, 1.0f);
			LineQuad.transform.localPosition = new Vector3(0.0f, 0.2f, dist * -0.5f);
			transform.forward = (innerPos-outerPos).normalized;
			transform.Rotate(transform.parent.eulerAngles);
		}

		public void SetSegment(Vector3 innerPos, Vector3 outerPos, string text) {	
			SetText(text);

			transform.localPosition = innerPos;

			float dist = Vector3.Distance(innerPos, outerPos);

			// The labelled overload draws a thinner line, 0.2 wide instead of 0.6.
			LineQuad.transform.localScale = new Vector3(0.2f, dist, 1.0f);
			LineQuad.transform.localPosition = new Vector3(0.0f, 0.2f, dist * -0.5f);

			transform.forward = (innerPos-outerPos).normalized;
			transform.Rotate(transform.parent.eulerAngles);
		}
	}
}
