/*
 * Turns mouse-button input into one-frame swipe and click flags, and two-finger spacing into pinch
 * open and close flags. All of them are static fields, so any script can read them once this
 * component's Update has run. A single instance survives scene loads. Update clears every flag
 * first, so a flag is true only in the frame its gesture finished.
 */
using UnityEngine;

namespace Cymevik.Utility
{
	public class TouchController : MonoBehaviour
	{ 
		public static bool swipeLeft;
		public static bool swipeRight;
		public static bool click;
		public static bool close;
		public static bool open;
		public static float touchDistance;
		public static float touchStart;

		public static Vector2 realMouse;
		private static Vector2 mouseDownPosition;
		private static Vector2 mouseUpPosition;

		public static bool swipe
		{
			// Also true while a two-finger gesture has changed the finger spacing by more than 20%
			// of screen width, before the fingers lift.
			get { return swipeLeft || swipeRight || swipeDown || swipeUp || Mathf.Abs(touchStart - touchDistance) > Screen.width * 0.2f; }
		}
		public static bool swipeDown;
		public static bool swipeUp = false;

		void Awake ()
		{
			DontDestroyOnLoad(this);
			
			// Copies created by later scene loads destroy themselves, which leaves the first
			// instance.
			if (FindObjectsOfType(GetType()).Length > 1)
			{
				Destroy(gameObject);
			}
		}

		void Update ()
		{
			// Y is flipped so the origin is top-left, which is why a start y larger than the end y
			// counts as swipeUp.
			realMouse = new Vector2( Input.mousePosition.x, Screen.height - Input.mousePosition.y );
			
			click = false;
			open = false;
			close = false;
			swipeLeft = false;
			swipeRight = false;
			swipeUp = false;
			swipeDown = false;
			
			// basic swipe
			if (Input.GetMouseButtonDown(0))
			{
				mouseDownPosition = realMouse;
			}

			if(Input.GetMouseButtonUp(0))
			{
				mouseUpPosition = realMouse;
				float swipeDistance = Vector2.Distance(mouseDownPosition, mouseUpPosition );
				
				// A release within 5% of screen width of the press point is a click (96 px on a
				// 1920 px wide screen). Larger moves are classified by their dominant axis.
				if(swipeDistance > Screen.width * 0.05f)
				{
					if(Mathf.Abs(mouseDownPosition.x - mouseUpPosition.x) > Mathf.Abs(mouseDownPosition.y - mouseUpPosition.y))
					{
						if(mouseDownPosition.x > mouseUpPosition.x)
							swipeLeft = true;
						if(mouseDownPosition.x < mouseUpPosition.x)
							swipeRight = true;	
					}
					else
					{
						if(mouseDownPosition.y > mouseUpPosition.y)
							swipeUp = true;
						if(mouseDownPosition.y < mouseUpPosition.y)
							swipeDown = true;	
					}
				}
				else
				{
					click = true;	
				}
				
			}
			//pinch	
			if (Input.multiTouchEnabled)
			{
				if (Input.touchCount > 1)
				{
					foreach (Touch touch in Input.touches)
					{
						if (touch.phase == TouchPhase.Began)
						{
							// Spacing is measured between the first and last touch, and the start
							// value is retaken whenever any finger lands.
							touchStart = Vector2.Distance(Input.touches[0].position, Input.touches[Input.touchCount - 1].position);
						}
					}
			
					touchDistance = Vector2.Distance(Input.touches[0].position, Input.touches[Input.touchCount - 1].position);
				}
				else if (Mathf.Abs(touchStart - touchDistance) > Screen.width * 0.2f) //very hard to do
				{
					if (touchStart > touchDistance)
						close = true;
					else
						open = true;
					touchStart = touchDistance = 0;
				}
			} 
		}
	}
}
