/*
 * Caches one Material per shader name, builds it from Shader.Find on first request, and destroys
 * every cached material on Dispose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.PostProcessing
{   
    public sealed class MaterialFactory : IDisposable
    {
        Dictionary<string, Material> m_Materials;

        public MaterialFactory()
        {
            m_Materials = new Dictionary<string, Material>();
        }

        /// <summary>
        /// Throws ArgumentException if the shader is missing. The name keeps only the text after
        /// the last '/', so "Hidden/Foo" gives "PostFX - Foo"; with no slash the whole name is
        /// kept.
        /// </summary>
        public Material Get(string shaderName)
        {
            Material material;

            if (!m_Materials.TryGetValue(shaderName, out material))
            {
                var shader = Shader.Find(shaderName);
                if (shader == null)
                    throw new ArgumentException(string.Format("Shader not found ({0})", shaderName));

                // DontSave materials are not saved with the scene and are not unloaded
                // automatically; Dispose destroys them.
                material = new Material(shader)

                {
                  
                    name = string.Format("PostFX - {0}", shaderName.Substring(shaderName.LastIndexOf("/") + 1)),
                    hideFlags = HideFlags.DontSave
                };
                m_Materials.Add(shaderName, material);
            }

            return material;
        }

        public void Dispose()
        {
            foreach (var mat in m_Materials.Values)
                GraphicsUtils.Destroy(mat);

            // Clearing lets later Get calls build fresh materials.
            m_Materials.Clear();
        }
    }
}
