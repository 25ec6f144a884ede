using UnityEngine;

namespace TALVAVEX.Playback
{
    /// <summary>
    /// The jockey's head piece: shows the silk texture, tinted, on its renderer's material.
    /// </summary>
    public class SilkHead : MonoBehaviour
    {
        public void SetTexture(Texture2D silk, Color c)
        {
            Material material = GetComponent<Renderer>().material;
            material.SetTexture("_MainTex", silk);
            material.SetColor("_Color", c);
        }
    }
}
