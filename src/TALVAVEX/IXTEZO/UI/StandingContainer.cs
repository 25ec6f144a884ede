/*
 * Bundles a horse reference with its row's position, name, value and number widgets.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TALVAVEX.IXTEZO.UI
{
    public class StandingContainer : MonoBehaviour
    {
        public Playback.HRHorse referenceHorse;

        public Text position, name, value;
        public RawImage number;
    }
}
