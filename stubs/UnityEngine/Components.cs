// Part of a plain stand-in of the Unity engine for running the scripts without Unity: built-in components and assets (camera, renderers, physics, materials, textures).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f, depth;
        public bool orthographic;
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0, 0, 1, 1);
        [NonSerialized] internal RenderTexture source;

        Vector2 Target => targetTexture ? new Vector2(targetTexture.width, targetTexture.height) : new Vector2(Screen.width, Screen.height);
        public Rect pixelRect
        {
            get { var t = Target; return new Rect(rect.x * t.x, rect.y * t.y, rect.width * t.x, rect.height * t.y); }
            set { var t = Target; rect = new Rect(value.x / t.x, value.y / t.y, value.width / t.x, value.height / t.y); }
        }
        public float aspect { get { var r = pixelRect; return r.height > 0 ? r.width / r.height : 1f; } }

        // x, y: 0..1 across the camera's view; z: distance in front of the camera along its forward axis.
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2) * v.z, w = h * aspect;
            return new Vector3((v.x / w + 1) / 2, (v.y / h + 1) / 2, v.z);
        }
    }

    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = { new Material() };
        [NonSerialized] bool owned;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set => m_Materials = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])value.Clone(); }
        // Like Unity, the first access makes this renderer's own copies of its shared materials.
        public Material material { get { Own(); return sharedMaterial; } set { sharedMaterial = value; owned = true; } }
        public Material[] materials { get { Own(); return sharedMaterials; } set { sharedMaterials = value; owned = true; } }
        void Own()
        {
            if (owned) return;
            owned = true;
            for (int i = 0; i < m_Materials.Length; i++) if (m_Materials[i]) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
        }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { }

    public sealed class Animator : Behaviour
    {
        public float speed = 1f;
        [NonSerialized] Dictionary<string, bool> bools = new Dictionary<string, bool>();
        /// <summary>
        /// Any name is kept and an unset one reads false; Unity only knows the parameters of the
        /// animator's controller and warns about any other name.
        /// </summary>
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var b) && b;
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 angularVelocity;
        public float maxAngularVelocity = 7f;
        [NonSerialized] Vector3 accel, change;

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            // Force and Acceleration add alike, as do Impulse and VelocityChange, because inertia
            // is taken as one; Unity divides Force and Impulse torques by the body's inertia
            // tensor.
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) accel += torque; else change += torque;
        }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.rotation * torque, mode);

        // One physics step: torques added since the last step act for dt (unit inertia), then the rotation follows.
        internal void Simulate(float dt)
        {
            // No angular drag is applied, so a spin keeps its speed between torques, unlike Unity,
            // whose default angular drag of 0.05 slows it every step.
            angularVelocity += accel * dt + change;
            accel = change = Vector3.zero;
            if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
            float a = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
            if (a > 0) transform.rotation = Quaternion.AngleAxis(a, angularVelocity) * transform.rotation;
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[0];

        public bool OverlapPoint(Vector2 point)
        {
            bool inside = false;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
            {
                Vector2 a = transform.TransformPoint(points[i] + offset), b = transform.TransformPoint(points[j] + offset);
                if ((a.y > point.y) != (b.y > point.y) && point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
            }
            return inside;
        }
    }

    public sealed class GUIText : Behaviour
    {
        public string text = "";
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, float> globals = new Dictionary<string, float>();
        // No shader code exists here: every named shader is found, as a blank one.
        public static Shader Find(string name)
        {
            // Unity gives null for a name it has no shader for; here only a null or empty name
            // gives null.
            if (string.IsNullOrEmpty(name)) return null;
            lock (shaders) { if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name }; return s; }
        }
        public static int PropertyToID(string name) { lock (ids) { if (!ids.TryGetValue(name, out var i)) ids[name] = i = ids.Count + 1; return i; } }
        public static void SetGlobalFloat(string name, float value) { lock (globals) globals[name] = value; }
        public static float GetGlobalFloat(string name) { lock (globals) return globals.TryGetValue(name, out var v) ? v : 0; }
    }

    public class Material : Object
    {
        [NonSerialized] Dictionary<int, object> props = new Dictionary<int, object>();
        public Shader shader { get; set; }
        internal Material() { }
        public Material(Shader shader) { if (shader == null) throw new ArgumentNullException(nameof(shader)); this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; props = new Dictionary<int, object>(source.props); }
        internal override Object Copy() => new Material(this);

        T Get<T>(int id) => props.TryGetValue(id, out var v) && v is T t ? t : default;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Vector2 mainTextureScale { get => props.TryGetValue(Shader.PropertyToID("_MainTex_ST"), out var v) ? (Vector2)v : new Vector2(1, 1); set => props[Shader.PropertyToID("_MainTex_ST")] = value; }
        public void SetColor(string name, Color value) => props[Shader.PropertyToID(name)] = value;
        public void SetColor(int id, Color value) => props[id] = value;
        public Color GetColor(string name) => Get<Color>(Shader.PropertyToID(name));
        public void SetTexture(string name, Texture value) => props[Shader.PropertyToID(name)] = value;
        public void SetTexture(int id, Texture value) => props[id] = value;
        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name));
        public void SetFloat(string name, float value) => props[Shader.PropertyToID(name)] = value;
        public void SetFloat(int id, float value) => props[id] = value;
        public float GetFloat(string name) => Get<float>(Shader.PropertyToID(name));
        public float GetFloat(int id) => Get<float>(id);
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// Pixels are not stored: SetPixel and Apply do nothing here, while Unity keeps each pixel
        /// and uploads them on Apply.
        /// </summary>
        public void SetPixel(int x, int y, Color c) { }
        public void Apply() { }
    }

    public sealed class RenderTexture : Texture
    {
        public int depth;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public bool Create() => true;
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text ?? ""; }
    }

    public static class Graphics
    {
        /// <summary>
        /// No copy is made and dest keeps what it had, while Unity draws source into dest, through
        /// the material when one is given.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
