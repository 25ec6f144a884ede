/*
 * Lazily loads and caches five sets of textures from Resources: silks, large silks, silk masks,
 * jockey numbers and quad silks. It also builds one shared 1x1 white texture and offers color
 * helpers for hex strings and desaturation. Each texture getter fills its array on first access.
 * Later calls return the cached array even if some entries came back null.
 */
using UnityEngine;

namespace TALVAVEX.IXTEZO.UI{
    public static class NSWGUI {
        static Texture2D[] _silks;
        static Texture2D[] _largeSilks;
        static Texture2D[] _silksMask;
        static Texture2D[] _numbers;
        static Texture2D[] _quadSilks;
        static Texture2D _blank;
        public static Texture2D[] silks {
            get {
                // Asset numbering starts at 1, so index i holds asset i+1. A missing or
                // non-texture asset leaves a null entry, and the array is never reloaded after
                // this first fill.
                if (_silks == null) {
                    _silks = new Texture2D[24];
                    for (int i = 0; i < 24; i++) {
                        _silks[i] = Resources.Load("Silks/" + (i+1)) as Texture2D;
                    }
                }

                return _silks;
            }
        }

        public static Texture2D[] largeSilks {
            get {
                if (_largeSilks == null) {
                    _largeSilks = new Texture2D[24];
                    for (int i = 0; i < 24; i++) {
                        _largeSilks[i] = Resources.Load("Silks/" + (i+1) + " sat") as Texture2D;
                    }
                }

                return _largeSilks;
            }
        }

        public static Texture2D[] silksMask {
            get {
                if (_silksMask == null) {
                    _silksMask = new Texture2D[24];
                    for (int i = 0; i < 24; i++) {
                        _silksMask[i] = Resources.Load("Silks/Silk"+(i+1)+"Mask") as Texture2D;
                    }
                }
                
                return _silksMask;
            }
        }

        public static Texture2D[] numbers {
            get {
                if (_numbers == null) {
                    _numbers = new Texture2D[24];
                    for (int i = 0; i < 24; i++) {
                        _numbers[i] = Resources.Load("Numbers/Jocknummer"+(i+1)) as Texture2D;
                    }
                }
                
                return _numbers;
            }
        }
        
        public static Texture2D[] quadSilks {
            get {
                if (_quadSilks == null) {
                    // This set holds 25 entries (assets 1 to 25), one more than the other silk
                    // arrays.
                    _quadSilks = new Texture2D[25];
                    for (int i = 0; i < 25; i++) {
                        _quadSilks[i] = Resources.Load("Silks/Silk"+(i+1)) as Texture2D;
                    }
                }
                
                return _quadSilks;
            }
        }

        public static Texture2D blank {
            get {
                // Unity's overloaded null check also treats a destroyed texture as null, so the
                // texture is rebuilt in that case. Apply uploads the pixel written by SetPixel.
                // Point filtering stops the single pixel from blending when it is stretched.
                if (_blank == null) {
                    _blank = new Texture2D(1, 1);
                    _blank.SetPixel(0, 0, Color.white);
                    _blank.filterMode = FilterMode.Point;
                    _blank.Apply();
                }

                return _blank;
            }
        }

        public static string ColorToHex(Color32 color)
        {
            // Alpha is dropped and each channel becomes two uppercase hex digits, e.g. (255, 128,
            // 0, any) gives "FF8000".
            string hex = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
            return hex;
        }

        public static Color Desaturate(Color c){
            float h, s, v;
            // Only saturation changes, while hue and value are kept. A fully saturated color ends
            // at 0.65 here, or at f in the overload below.
            Color.RGBToHSV(c, out h, out s, out v);
            return Color.HSVToRGB(h, s * 0.65f, v);
        }
        public static Color Desaturate(Color c, float f){
            float h, s, v;
            Color.RGBToHSV(c, out h, out s, out v);
            return Color.HSVToRGB(h, s * f, v);
        }
    }
}
