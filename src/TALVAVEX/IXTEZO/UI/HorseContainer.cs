/*
 * Holds references to one horse entry's number image and its name, barrier, jockey and trainer
 * texts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TALVAVEX.IXTEZO.UI
{
    public class HorseContainer : MonoBehaviour
    {
        public RawImage number;
        public Text horse;
        public Text barrier;
        public Text jockey;
        public Text trainer;
    }
}
