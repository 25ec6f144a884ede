/*
 * Builds a horizontal row of silk buttons, one per horse, by cloning a hidden template, and each
 * frame copies every horse's display flags onto its button's two highlights. AddSilk links button
 * and horse both ways, so Update can reach the Horse through the silk.
 */
using TALVAVEX.Playback;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TALVAVEX.IXTEZO.UI
{
    public class SilkList : MonoBehaviour
    {
        public Silk prefab;
        public List<Silk> EnabledSilks;
        public List<Silk> silks = new List<Silk>();

        public void AddSilk(int tab, Color c, HRHorse hrhorse)
        {
            Silk s = Instantiate(prefab);
            s.transform.SetParent(prefab.transform.parent);
            s.transform.localScale = Vector3.one;
            // Each new silk sits 40 units right of the last, so the fifth (Count 4) lands at x =
            // 160.
            s.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(silks.Count * 40, 0);
            s.referenceHorse = hrhorse;
            hrhorse.SILK_BUTTON = s;

            s.gameObject.SetActive(true);
            s.SetColor(c);
            s.SetRank(tab);
            s.SetBarrier(tab);
            s.SetHighlight(false);
            silks.Add(s);
        }

        void Update()
        {
            foreach (Silk silk in silks)
            {
                // Any exception in this chain is swallowed, so that silk simply keeps its previous
                // highlight state.
                try
                {
                    Horse horse = silk.referenceHorse.referenceHorse.GetComponent<Horse>();
                    silk.SetHighlight(horse.showSilk);
                    silk.SetHighlight2(horse.showBlob || horse.showTrail);
                }
                catch
                {
                }
            }
        }
    }
}
