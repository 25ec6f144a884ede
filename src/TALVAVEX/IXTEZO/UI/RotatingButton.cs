/*
 * Animates a two-faced button that flips around its Y axis between face A and face B, with a third
 * texture for the disabled look. Rotate toggles isA and starts the flip. Update turns the button
 * at 360 degrees per second in unscaled time and swaps texture and caption when it is edge-on at
 * 90 degrees. SetState changes the face at once. Start must run first, because every other method
 * reads the Button it caches.
 */
using UnityEngine;
namespace TALVAVEX.IXTEZO.UI
{
    using UI = UnityEngine.UI;

    public class RotatingButton : MonoBehaviour
    {
        /// <summary>
        /// The face that is shown or about to be shown; Rotate flips this value before the
        /// animation reaches the swap.
        /// </summary>
        public bool isA = true;
        public Texture2D TextureA, TextureB, TextureC;
        public string CaptionA, CaptionB;

        /// <summary>
        /// 0 when idle, 1 while turning from 0 to 90 degrees, 2 while turning from 270 up to 360.
        /// </summary>
        private int state = 0;

        /// <summary>
        /// The Disabled value last drawn, so the look is redrawn only when Disabled changes.
        /// </summary>
        private bool _DisabledBuffer = false;
        public bool Disabled = false, BlockRotation = false;

        public UI.Button Button;

        public void Start()
        {
            Button = GetComponent<UI.Button>();
        }
        
        public void Rotate()
        {
            // Ignored while blocked or in mid-flip, so repeated taps cannot queue extra flips.
            if (!BlockRotation && state == 0)
            {
                state = 1;
                isA = !isA;
            }
        }

        /// <summary>
        /// Sets the face immediately with no animation; a disabled button keeps TextureC.
        /// </summary>
        public void SetState(bool A)
        {
            isA = A;
            if (isA)
            {
                Button.GetComponent<UI.RawImage>().texture = TextureA;
                Button.GetComponentInChildren<UI.Text>().text = CaptionA;
            }
            else
            {
                Button.GetComponent<UI.RawImage>().texture = TextureB;
                Button.GetComponentInChildren<UI.Text>().text = CaptionB;
            }
            if (Disabled)
            {
                Button.GetComponent<UI.RawImage>().texture = TextureC;
            }
        }

        // Update is called once per frame
        void Update()
        {
            // When re-enabled, the face for the current isA is restored. While disabled, only the
            // texture changes and the caption stays.
            if (Disabled != _DisabledBuffer)
            {
                if (Disabled)
                {
                    Button.GetComponent<UI.RawImage>().texture = TextureC;
	            }
	            else
	            {
		            if (isA)
		            {
		                Button.GetComponent<UI.RawImage>().texture = TextureA;
		                Button.GetComponentInChildren<UI.Text>().text = CaptionA;
		            }
		            else
		            {
		                Button.GetComponent<UI.RawImage>().texture = TextureB;
		                Button.GetComponentInChildren<UI.Text>().text = CaptionB;
		            }
	            }

                _DisabledBuffer = Disabled;
            }
            // While disabled, a flip in progress pauses at its current angle.
            if (!Disabled)
            {
                if (state != 0)
                {
                    if (state == 1)
                    {
                        if (Button.transform.eulerAngles.y >= 90f)
                        {
                            if (isA)
                            {
                                Button.GetComponent<UI.RawImage>().texture = TextureA;
                                Button.GetComponentInChildren<UI.Text>().text = CaptionA;
                            }
                            else
                            {
                                Button.GetComponent<UI.RawImage>().texture = TextureB;
                                Button.GetComponentInChildren<UI.Text>().text = CaptionB;
                            }
                            // Jumping to -90, which reads back as 270, shows the new face at the
                            // same edge-on angle. The same frame then adds one step.
                            Button.transform.eulerAngles = new Vector3(0, -Button.transform.eulerAngles.y, 0);
                            state = 2;
                        }
                        Button.transform.eulerAngles += (new Vector3(0, (360f * Time.unscaledDeltaTime), 0));
                    }
                    else
                    {
                        // Snaps to 0 once the next step would reach 359. At 60 frames per second a
                        // step is 6 degrees, so each half takes about 15 frames and a whole flip
                        // about half a second.
                        if ((Button.transform.eulerAngles.y + (360f * Time.unscaledDeltaTime)) >= 359f)
                        {
                            Button.transform.eulerAngles = new Vector3(0, 0, 0);
                            state = 0;
                        }
                        else
                        {
                            Button.transform.eulerAngles += (new Vector3(0, (360f * Time.unscaledDeltaTime), 0));
                        }
                    }
                }
            }
        }
    }
}
