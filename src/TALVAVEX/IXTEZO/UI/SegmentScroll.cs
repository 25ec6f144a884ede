/*
 * Lays out the segment header captions in a horizontal scroll view and keeps the rows' scrollbars
 * in step with it. SliderValueChange copies one slider value to its own scrollbar and to the
 * scrollbar of every SegmentHorse in the scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TALVAVEX.IXTEZO.UI
{
    public class SegmentScroll : MonoBehaviour
    {
        public Text prefab;
        public ScrollRect scrollRect;
        public RectTransform content;
        public List<Text> segments = new List<Text>();
        public static float scrollValue = 0f;

        public void SliderValueChange(Scrollbar slider)
        {
            scrollRect.horizontalScrollbar.value = slider.value;
            foreach (var a in FindObjectsOfType<SegmentHorse>())
            {
                a.scrollRect.horizontalScrollbar.value = slider.value;
            }
        }

        public void AddSegment(string caption)
        {
            // The view width sets how many segments fit: 2 up to 200, 3 above 200, 4 above 300 and
            // 5 above 400.
            float zoom = 2f;
            if (scrollRect.transform.GetComponent<RectTransform>().rect.width > 200)
            {
                zoom = 3f;
            }
            if (scrollRect.transform.GetComponent<RectTransform>().rect.width > 300)
            {
                zoom = 4f;
            }
            if (scrollRect.transform.GetComponent<RectTransform>().rect.width > 400)
            {
                zoom = 5f;
            }
            
            Text go = Instantiate(prefab);
            go.rectTransform.SetParent(prefab.rectTransform.parent);
            // Segment n starts n widths in. With a 450-wide view each segment is 90 wide, so the
            // fourth starts at 270 and the content grows to 360.
            go.rectTransform.anchoredPosition = new Vector2(segments.Count * Mathf.Abs(scrollRect.transform.GetComponent<RectTransform>().rect.width) / zoom, -10);
            go.rectTransform.sizeDelta = new Vector2(Mathf.Abs(scrollRect.transform.GetComponent<RectTransform>().rect.width) / zoom, 30f);
            go.rectTransform.localScale = Vector3.one;
            go.text = caption;
            go.gameObject.SetActive(true);
            segments.Add(go);
            content.sizeDelta = new Vector2(segments.Count * Mathf.Abs(scrollRect.transform.GetComponent<RectTransform>().rect.width) / zoom, content.sizeDelta.y);
        }
    }
}
