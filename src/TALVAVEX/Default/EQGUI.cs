/*
 * Supplies horse skin textures: a name-to-texture table loaded from Resources on first access, and
 * a random pick from it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TALVAVEX.Default{
    public static class EQGUI {
		static Dictionary<string, Texture2D> _HorseTextures;

		/// <summary>
		/// Built lazily on the first get. A texture missing from Resources, or one that isn't a
		/// Texture2D, is stored as null under its key.
		/// </summary>
		public static Dictionary<string, Texture2D> HorseTextures {
			get {
				if(_HorseTextures == null) {
					_HorseTextures = new Dictionary<string, Texture2D>();
					_HorseTextures.Add("brown", Resources.Load("Graphics/Horse/pferdbraundunkel") as Texture2D);
					_HorseTextures.Add("lightbrown", Resources.Load("Graphics/Horse/pferdbraunmittel") as Texture2D);
					_HorseTextures.Add("black", Resources.Load("Graphics/Horse/pferdgrau") as Texture2D);
					_HorseTextures.Add("mask", Resources.Load("Graphics/Horse/pferdblonde") as Texture2D);
				}
				return _HorseTextures;
			}
		}

		static System.Random _Random = new System.Random();

		/// <summary>
		/// Draws from one shared Random, so calls made close together still pick independent
		/// skins.
		/// </summary>
		public static Texture2D GetRandomHorseTexture() {
			// The values are copied to a list on each call. Next(max) returns 0 to max-1, so each
			// of the four entries is equally likely.
			var list = HorseTextures.Values.ToList();
			var max = list.Count;

			return list[_Random.Next(max)];
		}
	}
}
