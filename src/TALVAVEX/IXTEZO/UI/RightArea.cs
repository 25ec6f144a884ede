/*
 * Mirrors the left standings panel on the right edge. Rows link to their HRHorse through
 * RIGHT_STANDING, and ModeClick toggles between the Intermediate and Section captions. Update
 * slides the panel out to x 235 and back to 0 when taps land in a zone at the right side of the
 * screen. In direction, -1 brings the panel in, 1 sends it out and 0 means at rest; the size rules
 * match the left panel.
 */
using System.Collections.Generic;
using TALVAVEX.Playback;
using Cymevik.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace TALVAVEX.IXTEZO.UI
{
    public class RightArea : MonoBehaviour
    {
        public enum Mode
        {
            Intermediate,
            Section
        }
        
        public Mode displayMode;
        public Text displayCaption;
        public Text displaySection;

        public ScrollRect scrollRect;
        public RectTransform content;
        public StandingContainer prefab;
        public Text notification;
        public RectTransform tablehead;
        
        /// <summary>
        /// Rows in the order they were added; their count sets the position of the next row.
        /// </summary>
        public List<StandingContainer> horses = new List<StandingContainer>();
        public void AddHorse(Texture2D image, Color color, string horse, string value, string position, HRHorse hrhorse)
        {
            StandingContainer go = Instantiate(prefab);
            go.number.texture = image;
            go.number.color = color;
            go.name.text = horse;
            go.value.text = value;
            go.position.text = position;
            go.referenceHorse = hrhorse;
            // Stores the row on the horse as its right standings entry.
            hrhorse.RIGHT_STANDING = go;

            go.transform.SetParent(prefab.transform.parent);

            // Rows step 25 down from -15: -15, -40, -65. The content is resized only by SetSize.
            go.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -15 + horses.Count * -25f);
            // Reset after SetParent, which keeps world scale by default.
            go.transform.localScale = Vector3.one;
            
            // Zeroing the horizontal offsets stretches the row across its anchors.
            go.transform.GetComponent<RectTransform>().offsetMax = new Vector2(0, go.transform.GetComponent<RectTransform>().offsetMax.y);
            go.transform.GetComponent<RectTransform>().offsetMin = new Vector2(0, go.transform.GetComponent<RectTransform>().offsetMin.y);

            go.gameObject.SetActive(true);
            horses.Add(go);
        }
        
        public void ModeClick()
        {
            // Intermediate becomes Section, and Section steps past the last mode and drops back by
            // two to Intermediate.
            displayMode += 1;
            if (displayMode > Mode.Section)
            {
                displayMode -= 2;
            }

            switch (displayMode)
            {
                case Mode.Intermediate:
                    displayCaption.text = ">Intermediate";
                    break;
                case Mode.Section:
                    displayCaption.text = ">Section";
                    break;
            }
        }
        
        public void SetSize(int numberOfObjects)
        {
            // At least six rows are sized and at most fourteen are shown. With 10 horses the panel
            // is 285 and the content and viewport are 260. With 15 horses the panel and content
            // are both 385 and the viewport is 360, so one row scrolls.
            numberOfObjects = Mathf.Max(6, numberOfObjects);
            ((RectTransform)transform).sizeDelta = new Vector2(((RectTransform)transform).sizeDelta.x, 35 + Mathf.Min(numberOfObjects, 14) * 25f);
            content.sizeDelta = new Vector2(content.sizeDelta.x, 10 + numberOfObjects * 25f);
            ((RectTransform)scrollRect.transform).sizeDelta = new Vector2(((RectTransform)scrollRect.transform).sizeDelta.x, 10 + Mathf.Min(numberOfObjects, 14) * 25f);
        }

        public int direction = 0;
        
        void Update()
        {
            if (TouchController.click)
            {
                // Tap zone anchored to the right edge: it starts half the screen height left of
                // that edge and spans from 20% to 80% of the screen height.
                Rect area = new Rect(Screen.width - Screen.height * 0.5f, Screen.height * 0.2f, Screen.height * 0.5f, Screen.height * 0.6f);
                if (area.Contains(TouchController.realMouse))
                {
                    if (direction == 0)
                    {
                        // At rest at x 0 the panel is shown, so a tap sends it right with
                        // direction 1. Otherwise the panel is brought back with -1, and the table
                        // is shown first.
                        if (((RectTransform)transform).anchoredPosition.x == 0)
                        {
                            direction = 1;
                        }
                        else
                        {
                            direction = -1;
                            tablehead.gameObject.SetActive(true);
                            scrollRect.gameObject.SetActive(true);
                            notification.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        // A tap during a slide reverses it; the table is shown again when the
                        // reversal heads back into view.
                        direction *= -1;
                        if (direction == -1)
                        {
                            tablehead.gameObject.SetActive(true);
                            scrollRect.gameObject.SetActive(true);
                            notification.gameObject.SetActive(false);
                        }
                    }
                        
                }
            }
	        
            // The signs mirror the left panel: positive x moves out of view, at 450 units per
            // second in unscaled time.
            if (direction != 0)
            {
                ((RectTransform)transform).anchoredPosition += new Vector2(direction * 450f * Time.unscaledDeltaTime, 0);
                // Clamping to x 0 ends a slide into view.
                if (((RectTransform)transform).anchoredPosition.x < 0)
                {
                    ((RectTransform)transform).anchoredPosition = new Vector2(0, ((RectTransform)transform).anchoredPosition.y);
                    direction = 0;
                }
                // Clamping to 235 ends a slide out of view. The table and list are then hidden and
                // the notification is shown instead.
                if (((RectTransform)transform).anchoredPosition.x > 235f)
                {
                    ((RectTransform)transform).anchoredPosition = new Vector2(235, ((RectTransform)transform).anchoredPosition.y);
                    direction = 0;
                    tablehead.gameObject.SetActive(false);
                    scrollRect.gameObject.SetActive(false);
                    notification.gameObject.SetActive(true);
                }
            }
        }
    }
}
