/*
 * Fades a set of materials out while any tracked object stands inside a 2D polygon, and back in
 * three seconds after none does. The last instance to run Start registers itself, and the static
 * Add, Remove and Clear edit its list, doing nothing before then. Each frame Update tests the
 * objects, picks a fade direction and moves the alpha of every material's _Color by up to one per
 * second of unscaled time.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
namespace TALVAVEX.Utility
{
    public class RailCollider : MonoBehaviour
    {
        public PolygonCollider2D polyCollider;
        public List<GameObject> referenceObjects = new List<GameObject>();
        public DateTime lastFadeout = new DateTime();
        public float fadeout = 1f;
        public List<Material> referenceMaterial;
        public GameObject railing;
        private static RailCollider INSTANCE;

        public static void Add(GameObject gO)
        {
            if (INSTANCE != null)
                INSTANCE.referenceObjects.Add(gO);
        }

        public static void Remove(GameObject gO)
        {
            if (INSTANCE != null)
                INSTANCE.referenceObjects.Remove(gO);
        }

        public static void Clear()
        {
            if (INSTANCE != null)
                INSTANCE.referenceObjects.Clear();
        }

        public int fadeoutDirection;
        public float f = 1f;

        void Start()
        {
            INSTANCE = this;
        }

        void Update()
        {
            bool clear = false;
            foreach (GameObject gO in referenceObjects)
            {
                // Positions are projected onto the x and z axes and scaled by f before testing
                // against the polygon.
                if (polyCollider.OverlapPoint(new Vector2(gO.transform.position.x, gO.transform.position.z) * f))
                {
                    clear = true;
                    break;
                }
            }

            if (clear)
            {
                fadeoutDirection = -1;
                lastFadeout = DateTime.Now;
            }
            else
            {
                // lastFadeout starts at DateTime.MinValue, so without any overlap the fade-in
                // begins on the first frame.
                if (lastFadeout.AddSeconds(3) <= DateTime.Now)
                {
                    lastFadeout = DateTime.Now;
                    fadeoutDirection = 1;
                }
            }

            // A full fade from 1 to 0 or back takes about one second.
            fadeout += fadeoutDirection * Time.unscaledDeltaTime * 1f;
            fadeout = Mathf.Min(1, Mathf.Max(fadeout, 0));
            // The direction returns to 0 at either end, so the materials are left untouched until
            // the next change.
            if (fadeoutDirection != 0)
            {
                foreach (Material mat in referenceMaterial)
                    mat.SetColor("_Color", new Color(1, 1, 1, fadeout));

                if (fadeout == 1 || fadeout == 0)
                    fadeoutDirection = 0;
            }
        }
    }
}
