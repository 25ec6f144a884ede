/*
 * Drives the left-edge standings panel. AddHorse clones a row for each horse and links it to its
 * HRHorse, and SetSize fits the panel, list and viewport to the row count. ModeClick cycles the
 * caption, and Update slides the panel in or out when a tap lands on the left part of the screen.
 * The slide state lives in direction, and the panel's x position marks it fully shown at 0 and
 * tucked away at -235.
 */
using System.Collections.Generic;
using TALVAVEX.Default;
using TALVAVEX.Playback;
using Cymevik.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace TALVAVEX.IXTEZO.UI
{
    public class LeftArea : MonoBehaviour
    {
        public enum Mode
        {
            Speed,
            ToGo,
            Behind
        }

        public Mode displayMode;
        public Text displayCaption;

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
            // Stores the row on the horse as its left standings entry.
            hrhorse.LEFT_STANDING = go;
            
            go.transform.SetParent(prefab.transform.parent);
            
            // Rows step 25 down from -15: -15, -40, -65. This method does not resize the content;
            // SetSize does that.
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
            // Cycles Speed, ToGo, Behind and back to Speed. Stepping past Behind subtracts the
            // three modes.
            displayMode += 1;
            if (displayMode > Mode.Behind)
            {
                displayMode -= 3;
            }

            switch (displayMode)
            {
                case Mode.Speed:
                    displayCaption.text = ">Speed";
                    break;
                case Mode.ToGo:
                    displayCaption.text = ">To Go";
                    break;
                case Mode.Behind:
                    displayCaption.text = ">Behind";
                    break;
            }
        }
        
        public void SetSize(int numberOfObjects)
        {
            // At least six rows are sized and at most fourteen are shown. With 3 horses the panel
            // is 35 + 6 * 25 = 185 high, and the content and viewport are 160. With 20 horses the
            // panel is 385, the viewport 360 and the content 510, so the list scrolls.
            numberOfObjects = Mathf.Max(6, numberOfObjects);
            ((RectTransform)transform).sizeDelta = new Vector2(((RectTransform)transform).sizeDelta.x, 35 + Mathf.Min(numberOfObjects, 14) * 25f);
            content.sizeDelta = new Vector2(content.sizeDelta.x, 10 + numberOfObjects * 25f);
            ((RectTransform)scrollRect.transform).sizeDelta = new Vector2(((RectTransform)scrollRect.transform).sizeDelta.x, 10 + Mathf.Min(numberOfObjects, 14) * 25f);
        }

        /// <summary>
        /// 0 at rest, -1 while sliding out of view, 1 while sliding back in.
        /// </summary>
        public int direction = 0;
        
        void Update()
	    {
	        if (TouchController.click)
            {
                // Tap zone on the left edge: half the screen height wide, spanning from 20% to 80%
                // of the screen height.
                Rect area = new Rect(0, Screen.height * 0.2f, Screen.height * 0.5f, Screen.height * 0.6f);
                if (area.Contains(TouchController.realMouse))
                {
                    if (direction == 0)
                    {
                        // At rest at x 0 the panel is shown, so a tap sends it out. At rest
                        // anywhere else a tap brings it back, and the table is shown again before
                        // it starts moving.
                        if (((RectTransform)transform).anchoredPosition.x == 0)
                        {
                            direction = -1;
                        }
                        else
                        {
                            direction = 1;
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
                        if (direction == 1)
                        {
                            tablehead.gameObject.SetActive(true);
                            scrollRect.gameObject.SetActive(true);
                            notification.gameObject.SetActive(false);
                        }
                    }
                        
                }
            }
	        
	        // Moves 450 units per second in unscaled time, so it still slides when the time scale
	        // is zero. A full slide of 235 takes about 0.52 seconds.
	        if (direction != 0)
	        {
	            ((RectTransform)transform).anchoredPosition += new Vector2(direction * 450f * Time.unscaledDeltaTime, 0);
	            // Clamping to x 0 ends a slide into view.
	            if (((RectTransform)transform).anchoredPosition.x > 0)
	            {
	                ((RectTransform)transform).anchoredPosition = new Vector2(0, ((RectTransform)transform).anchoredPosition.y);
	                direction = 0;
	            }
	            // Clamping to -235 ends a slide out of view. The table and list are then hidden
	            // and the notification is shown in their place.
	            if (((RectTransform)transform).anchoredPosition.x < -235f)
	            {
	                ((RectTransform)transform).anchoredPosition = new Vector2(-235, ((RectTransform)transform).anchoredPosition.y);
                    direction = 0;
                    tablehead.gameObject.SetActive(false);
                    scrollRect.gameObject.SetActive(false);
                    notification.gameObject.SetActive(true);
                }
	        }
        }
    }
}
