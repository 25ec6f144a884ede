/*
 * Places marker images along a container by anchoring each one at a fraction of the container's
 * width. SetStart moves the START image, and AddSegment clones it into a named marker.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TALVAVEX.IXTEZO.UI
{
    public class Timeline : MonoBehaviour
    {
        public RectTransform Container;
        public Image START;

        public List<Image> SEGMENTS = new List<Image>();
        public List<float> SEGMENT_COORDS = new List<float>();

        public void AddSegment(float value, string name)
        {
            // The raw value is stored before clamping, so this list can hold values outside 0..1
            // while the marker is drawn at the nearest edge.
            SEGMENT_COORDS.Add(value);
            Image i_segment = Instantiate(START);
            i_segment.name = name;
            i_segment.rectTransform.SetParent(Container);
            value = Mathf.Max(0, Mathf.Min(1, value));
            i_segment.transform.GetComponent<RectTransform>().anchorMin = new Vector2(value, 0.5f);
            i_segment.transform.GetComponent<RectTransform>().anchorMax = new Vector2(value, 0.5f);
            SEGMENTS.Add(i_segment);
            // A zero offset puts the marker's pivot exactly on its anchor, so value 0.25 sits a
            // quarter of the way across.
            i_segment.rectTransform.anchoredPosition = Vector3.zero;
        }

        public void SetStart(float value)
        {
            value = Mathf.Max(0, Mathf.Min(1, value));
            START.rectTransform.anchorMin = new Vector2(value, 0.5f);
            START.rectTransform.anchorMax = new Vector2(value, 0.5f);
        }
    }
}
