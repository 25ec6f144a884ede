/*
 * Builds the finish results table. AddHorse clones the prefab row for each horse, fills its texts,
 * stacks it under the prefab's parent and grows the scroll content. SetState switches every row's
 * segment cells and the two tab captions between intermediate and section values. Rows are kept in
 * horses in the order they were added, and that order sets each row's vertical position and its
 * striping.
 */
using System.Collections.Generic;
using TALVAVEX.Default;
using TALVAVEX.Playback;
using UnityEngine;
using UnityEngine.UI;

namespace TALVAVEX.IXTEZO.UI
{
    public class FinishList : MonoBehaviour
    {
        public ReplayFile bufferReplayFile;
        public SegmentScroll segmentScroll;
        public ScrollRect horsesScrollView;
        public RectTransform content;
        public SegmentHorse prefab;

        public Text
            interClick,
            sectionClick;
        
        public enum Mode
        {
            Intermediate,
            Section
        }

        /// <summary>
        /// Casts the integer to Mode, so 0 selects Intermediate and 1 selects Section, following
        /// the enum order.
        /// </summary>
        public void SetState(int m)
        { SetState((Mode) m); }
        
        public void SetState(Mode m)
        {
            foreach (var a in horses)
            {
                a.SetState(m);
            }

            // The selected tab caption is drawn white and the other one grey.
            if (m == Mode.Intermediate)
            {
                interClick.color = Color.white;
                sectionClick.color = Color.grey;
            }
            else
            {
                interClick.color = Color.grey;
                sectionClick.color = Color.white;
            }
        }

        /// <summary>
        /// Only the content height depends on the row count: 10 plus 25 per row, so 4 rows give
        /// 110. The panel stays 450 high and the viewport 360, so rows beyond what fits are
        /// scrolled.
        /// </summary>
        public void SetSize(int numberOfObjects)
        {
            ((RectTransform)transform).sizeDelta = new Vector2(((RectTransform)transform).sizeDelta.x, 450f);
            content.sizeDelta = new Vector2(content.sizeDelta.x, 10 + numberOfObjects * 25f);
            ((RectTransform)horsesScrollView.transform).sizeDelta = new Vector2(((RectTransform)horsesScrollView.transform).sizeDelta.x, 360);
        }
        public List<SegmentHorse> horses = new List<SegmentHorse>();
        public void AddHorse(string rank, string tab, string horse, string barrier, string topspeed, string fastest, string last600, string distance)
        {
            SegmentHorse go = Instantiate(prefab);
            go.rank.text = rank;
            go.tab.text = tab;
            go.horse.text = horse;
            go.barrier.text = barrier;
            go.topspeed.text = topspeed;
            go.fastest.text = fastest;
            go.last600.text = last600;
            go.distance.text = distance;
            // A rank string longer than two characters, such as "123", gets a smaller font and
            // dashes in all four timing columns, while "12" keeps its values.
            if (rank.Length > 2)
            {
                go.rank.fontSize -= 4;
                go.topspeed.text = "---------";
                go.fastest.text = "---------";
                go.last600.text = "---------";
                go.distance.text = "---------";
            }
            
            // SetParent keeps world scale by default, so the local scale is reset to one
            // afterwards.
            go.transform.SetParent(prefab.transform.parent);
            go.transform.localScale = Vector3.one;

            // Rows step 25 down from -15 by their index: the first sits at -15, the second at -40
            // and the third at -65.
            go.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -15 + horses.Count * -25f);
            
            // Zeroing the horizontal offsets makes the row span its anchors, and its vertical
            // offsets are kept.
            go.transform.GetComponent<RectTransform>().offsetMax = new Vector2(0, go.transform.GetComponent<RectTransform>().offsetMax.y);
            go.transform.GetComponent<RectTransform>().offsetMin = new Vector2(0, go.transform.GetComponent<RectTransform>().offsetMin.y);
            
            
            
            go.gameObject.SetActive(true);
            horses.Add(go);
            // The count is taken after adding, so the first, third and fifth rows have their
            // highlight hidden and the even rows keep it, which gives stripes.
            if (horses.Count % 2 == 1)
            {
                go.highlight.gameObject.SetActive(false);
            }
            
            SetSize(horses.Count);
        }
    }
}
