/*
 * Each frame draws a two-part connector hanging from the bottom of the m_ui bubble: this object is
 * a thin bar tilted toward a horizontal offset, and downward is a second bar whose length depends
 * on yAnchor.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TALVAVEX.IXTEZO.UI
{
    public class UIArrow : MonoBehaviour
    {
        public GameObject target;
        public DataBubble m_ui;

        public float xDirection, yDirection;
        public Vector3 viewportPoint;

        public RectTransform downward;

        public float xAnchor, yAnchor, width;


        public void Update()
        {
            // With xAnchor 0.5, width 800 and the bubble at x = 300, this gives 400 - 300 + 0 - 10
            // = 90.
            xDirection = (xAnchor * width) - m_ui.transform.GetComponent<RectTransform>().anchoredPosition.x + (xAnchor - 0.5f) * 25f - 10;
            // yAnchor 0 gives 300 and yAnchor 1 gives -300.
            yDirection = (1 - yAnchor) * 600f - 300;

            transform.GetComponent<RectTransform>().anchoredPosition = m_ui.transform.GetComponent<RectTransform>().anchoredPosition + new Vector2(0, -m_ui.transform.GetComponent<RectTransform>().sizeDelta.y);
            // The tilt is the angle between (xDirection, 50) and straight up, signed by
            // xDirection; an offset of 50 gives 45 degrees.
            transform.localEulerAngles = new Vector3(0, 0, Mathf.Sign(xDirection) * Vector3.Angle(new Vector3(xDirection, 50, 0), new Vector3(0, 1, 0)));
            // If downward is a child of this object, the opposite angle cancels the tilt so it
            // hangs straight.
            downward.localEulerAngles = -new Vector3(0, 0, Mathf.Sign(xDirection) * Vector3.Angle(new Vector3(xDirection, 50, 0), new Vector3(0, 1, 0)));

            // The bar's length is the hypotenuse, about 103 for an offset of 90.
            transform.GetComponent<RectTransform>().sizeDelta = new Vector2(3, new Vector2(xDirection, 50).magnitude);
            downward.sizeDelta = new Vector2(3, yDirection);
        }
    }
}
