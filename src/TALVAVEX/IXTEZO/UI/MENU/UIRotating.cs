/*
 * Spins the object about its z axis by 200 degrees per second, in the negative direction.
 */
using UnityEngine;

namespace TALVAVEX.IXTEZO.UI.MENU
{
    public class UIRotating : MonoBehaviour
    {

        private void Update()
        {
            transform.localEulerAngles += new Vector3(0, 0, -Time.deltaTime * 200);
        }
    }
}
