/*
 * Handles a horse's silk icon in the silk list. Clicks cycle which markers are drawn for the horse
 * on the track, and the setters show the rank badge, the highlights, the barrier texture and the
 * tint. Click handling shares UIController.INSTANCE.silkList.EnabledSilks with the other silks. A
 * silk is added when its marker turns on and removed when all its markers turn off, and no silk is
 * added while four are listed.
 */
using TALVAVEX.Playback;
using UnityEngine;
using UnityEngine.UI;

namespace TALVAVEX.IXTEZO.UI
{
    public class Silk : MonoBehaviour
    {
        public Text rankText;
        public RawImage rankBackground;
        public RawImage highlight, highlight2;
        public RawImage silk;
        public Color baseColor;
        /// <summary>
        /// The HRHorse whose horse object and state this icon reflects.
        /// </summary>
        public HRHorse referenceHorse;
        
        public void SilkClick()
        {
            // Turns the bubbles off before changing markers. dataButton.isA is set to false, and
            // Rotate then flips it back to true while animating, unless that button is blocked or
            // already turning.
            if (UIController.INSTANCE.bubbleManager.shouldBeEnabled)
            {
                UIController.INSTANCE.bubbleManager.shouldBeEnabled = false;
                UIController.INSTANCE.dataButton.isA = false;
                UIController.INSTANCE.dataButton.Rotate();
            }

            Horse horse = referenceHorse.referenceHorse.GetComponent<Horse>();
            // With perCamera's Camera enabled, the cycle depends on its position mode; otherwise
            // the trail branch applies.
            if (PlaybackController.INSTANCE.perCamera.GetComponent<Camera>().enabled) //FOKUS
            {
                if (PlaybackController.GetCameraMode() == CameraSystem.MovingCamera.PositionMode.FollowPosition ||
                    PlaybackController.GetCameraMode() == CameraSystem.MovingCamera.PositionMode.CloseFollowPosition)
                {
                    // Follow and close-follow modes retarget the camera and toggle only the
                    // marker: on, or everything off.
                    PlaybackController.INSTANCE.perCamera.CustomTarget = horse.transform;
                    if (horse._showSilk)
                    {
                        horse.showSilk = false;
                        horse.showBlob = false;
                        horse.showTrail = false;
                        UIController.INSTANCE.silkList.EnabledSilks.Remove(this);
                    }
                    else
                    {
                        // A further silk cannot be turned on while four are listed, but by this
                        // point the camera has already been retargeted.
                        if (UIController.INSTANCE.silkList.EnabledSilks.Count < 4)
                        {
                            horse.showSilk = true;
                            UIController.INSTANCE.silkList.EnabledSilks.Add(this);
                        }
                    }
                }

                // In the parallel and above views, each click moves one step through a cycle: off,
                // then silk, then silk with blob, then all off again.
                if (PlaybackController.GetCameraMode() == CameraSystem.MovingCamera.PositionMode.ParallelToPosition)
                {
                    if (horse._showSilk)
                    {
                        if (horse.showBlob || horse.showTrail)
                        {
                            horse.showSilk = false;
                            horse.showBlob = false;
                            horse.showTrail = false;
                            UIController.INSTANCE.silkList.EnabledSilks.Remove(this);
                        }
                        else
                        {
                            horse.showBlob = true;
                        }
                    }
                    else
                    {
                        if (UIController.INSTANCE.silkList.EnabledSilks.Count < 4)
                        {
                            horse.showSilk = true;
                            UIController.INSTANCE.silkList.EnabledSilks.Add(this);
                        }
                    }
                }

                if (PlaybackController.GetCameraMode() == CameraSystem.MovingCamera.PositionMode.AbovePosition)
                {
                    if (horse._showSilk)
                    {
                        if (horse.showBlob || horse.showTrail)
                        {
                            horse.showSilk = false;
                            horse.showBlob = false;
                            horse.showTrail = false;
                            UIController.INSTANCE.silkList.EnabledSilks.Remove(this);
                        }
                        else
                        {
                            horse.showBlob = true;
                        }
                    }
                    else
                    {
                        if (UIController.INSTANCE.silkList.EnabledSilks.Count < 4)
                        {
                            horse.showSilk = true;
                            UIController.INSTANCE.silkList.EnabledSilks.Add(this);
                        }
                    }
                }
            }
            else //TRAIL
            {
                // Without perCamera, the cycle is off, then silk, then silk with trail, then all
                // off.
                if (horse._showSilk)
                {
                    if (horse.showBlob || horse.showTrail)
                    {
                        horse.showSilk = false;
                        horse.showBlob = false;
                        horse.showTrail = false;
                        UIController.INSTANCE.silkList.EnabledSilks.Remove(this);
                    }
                    else
                    {
                        horse.showTrail = true;
                    }
                }
                else
                {
                    if (UIController.INSTANCE.silkList.EnabledSilks.Count < 4)
                    {
                        horse.showSilk = true;
                        UIController.INSTANCE.silkList.EnabledSilks.Add(this);
                    }
                }
            }
        }
        
        public void SetRank(int rank)
        {
            Debug.Log("Set Rank: " + rank + " " + referenceHorse.info.name);
            // -2 hides the badge altogether.
            if (rank == -2)
            {
                rankBackground.enabled = false;
                rankText.enabled = false;
            }
            else if (rank == -1)
            {
                // -1 greys the badge and shows DNT or DNF from the horse's state; any other state
                // keeps the old text. It also tints the silk pale green.
                rankBackground.color = Color.grey;
                if (referenceHorse.state == HRHorse.HorseState.DNT)
                    rankText.text = "DNT";
                if (referenceHorse.state == HRHorse.HorseState.DNF)
                    rankText.text = "DNF";
                SetColor(new Color(0.6f, 0.9f, 0.6f));
                rankBackground.rectTransform.sizeDelta = new Vector2(22, 22);
            }
            else if (rank == 1)
            {
                // The first three places each get their own color and ordinal text on a 22-pixel
                // badge.
                rankBackground.color = Color.red;
                rankText.text = "1st";
                rankBackground.rectTransform.sizeDelta = new Vector2(22, 22);
            }
            else if (rank == 2)
            {
                rankBackground.color = new Color(0.5f, 0, 1f);
                rankText.text = "2nd";
                rankBackground.rectTransform.sizeDelta = new Vector2(22, 22);
            }
            else if (rank == 3)
            {
                rankBackground.color = new Color(1f, 0.5f, 0);
                rankText.text = "3rd";
                rankBackground.rectTransform.sizeDelta = new Vector2(22, 22);
            }
            else
            {
                // Any other value, including 0 and other negatives, shows the plain number on a
                // 15-pixel badge in baseColor.
                rankBackground.color = baseColor;
                rankText.text = "" + rank;
                rankBackground.rectTransform.sizeDelta = new Vector2(15, 15);
            }
        }

        public void SetHighlight(bool s)
        {
            highlight.gameObject.SetActive(s);
        }
        public void SetHighlight2(bool s)
        {
            highlight2.gameObject.SetActive(s);
        }

        public void SetBarrier(int barrier)
        {
            // Barriers above 24 all use the texture at index 24.
            silk.texture = NSWGUI.silks[Mathf.Min(24, barrier)];
        }
        
        public void SetColor(Color c)
        {
            // Works on a copy, so the tint reaches only this silk and not others using the same
            // material. Each call makes a fresh copy.
            silk.material = Instantiate(silk.material);
            silk.material.SetColor("_Color", c);
        }
    }
}
