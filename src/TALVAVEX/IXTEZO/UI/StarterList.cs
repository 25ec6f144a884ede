/*
 * Builds a scrollable vertical list of horse rows by cloning a template row, filling its image and
 * texts, and stacking the rows 25 units apart. SetSize makes the scroll content tall enough for
 * every row, while the panel and viewport stop growing at 15 rows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TALVAVEX.IXTEZO.UI
{
    public class StarterList : MonoBehaviour
    {
        public ScrollRect scrollRect;
        public RectTransform content;
        public Text title;

        public HorseContainer prefab;

        public List<HorseContainer> horses = new List<HorseContainer>();

        public void AddHorse(Texture2D image, Color color, string horse, string barrier, string jockey, string trainer)
        {
            HorseContainer hc = Instantiate(prefab);
            hc.number.texture = image;
            hc.number.color = color;
            hc.horse.text = horse;
            hc.barrier.text = barrier;
            hc.jockey.text = jockey;
            hc.trainer.text = trainer;
            hc.transform.SetParent(prefab.transform.parent);
            // The first row sits at y = -15 and the third (Count 2) at -15 - 50 = -65.
            hc.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -15 + horses.Count * -25);
            hc.transform.localScale = Vector3.one;
            // Zeroing only the x parts of both offsets puts the row's left and right edges on its
            // anchors while keeping its vertical offsets.
            hc.transform.GetComponent<RectTransform>().offsetMax = new Vector2(0, hc.transform.GetComponent<RectTransform>().offsetMax.y);
            hc.transform.GetComponent<RectTransform>().offsetMin = new Vector2(0, hc.transform.GetComponent<RectTransform>().offsetMin.y);
            hc.gameObject.SetActive(true);
            horses.Add(hc);
        }

        public void SetSize(int numberOfObjects)
        {
            // For 20 rows the panel becomes 65 + 15 * 25 = 440 tall, the content 10 + 20 * 25 =
            // 510 and the viewport 10 + 15 * 25 = 385, so five rows need scrolling.
            GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, 65 + Mathf.Min(numberOfObjects, 15) * 25);
            content.sizeDelta = new Vector2(content.sizeDelta.x, 10 + numberOfObjects * 25);
            scrollRect.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollRect.transform.GetComponent<RectTransform>().sizeDelta.x, 10 + Mathf.Min(numberOfObjects, 15) * 25);

        }
    }
}
