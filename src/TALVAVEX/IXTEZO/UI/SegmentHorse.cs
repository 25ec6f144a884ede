/*
 * Holds one finish-table row with a horizontally scrolled strip of segment cells. AddSegment
 * appends a cell and stores its intermediate and section strings side by side in values, so
 * SetState can redraw every cell from column 0 or column 1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TALVAVEX.IXTEZO.UI
{
    public class SegmentHorse : MonoBehaviour
    {
        public Text prefab;
        public ScrollRect scrollRect;
        public RectTransform content;
        public List<Text> segments = new List<Text>();
        /// <summary>
        /// Runs parallel to segments: entry i holds the intermediate and section strings for cell
        /// i.
        /// </summary>
        public List<string[]> values = new List<string[]>();

        public Text rank, tab, horse, barrier, topspeed, fastest, last600, distance;
        public RawImage highlight;

        public void SetState(FinishList.Mode m)
        {
            if (m == FinishList.Mode.Intermediate)
            {
                for (int i = 0; i < segments.Count; i++)
                {
                    segments[i].text = values[i][0];
                }
            }
            else
            {
                for (int i = 0; i < segments.Count; i++)
                {
                    segments[i].text = values[i][1];
                }
            }
        }
        
        public void AddSegment(string intermediate, string section)
        {
            // Cell width comes from the header view of the first SegmentScroll found, with the
            // same zoom steps as SegmentScroll.AddSegment, so cells line up under the headers. A
            // 350-wide view gives zoom 4 and cells 87.5 wide; the third cell then sits at x 175
            // and the content is 262.5 wide.
            float value = FindObjectOfType<SegmentScroll>().scrollRect.transform.GetComponent<RectTransform>().rect.width;
            float zoom = 2f;
            if (value > 200)
            {
                zoom = 3f;
            }
            if (value > 300)
            {
                zoom = 4f;
            }
            if (value > 400)
            {
                zoom = 5f;
            }
            
            float segmentsize = Mathf.Abs(value) / zoom;
            Text go = Instantiate(prefab);
            go.rectTransform.SetParent(prefab.rectTransform.parent);
            go.rectTransform.anchoredPosition = new Vector2(segments.Count * segmentsize, 0);
            go.rectTransform.sizeDelta = new Vector2(segmentsize, 25f);
            go.rectTransform.localScale = Vector3.one;
            go.text = intermediate;
            values.Add(new string[] {intermediate, section});
            go.gameObject.SetActive(true);
            segments.Add(go);
            content.sizeDelta = new Vector2(segments.Count * segmentsize, content.sizeDelta.y);
        }

        public void Update()
        {
            // Content dragged more than 1000 units to the left snaps back to the start, together
            // with its scrollbar.
            if (content.anchoredPosition.x < -1000)
            {
                content.anchoredPosition = Vector2.zero;
                scrollRect.horizontalScrollbar.value = 0f;
            }
        }
    }
}
