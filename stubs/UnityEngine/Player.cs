// Part of a plain stand-in of the Unity engine for running the scripts without Unity: the player loop, scenes, messages, and the host-facing API.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static int building;
        internal static string sceneName = "";
        static string pendingScene;
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        // ---- host-facing API ----

        // The builder runs when SceneManager.LoadScene(name) takes effect; Awake/OnEnable of what it builds run after it returns.
        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        // A registered game object becomes an asset (a prefab): out of the scene, never updated, found or shown.
        public static void RegisterResource(string path, Object obj)
        {
            Resources.registered[path] = obj;
            var go = (obj as GameObject) ?? (obj as Component)?.gameObject;
            if (!go) return;
            if (go.tr.m_Parent != null) { go.tr.m_Parent.kids.Remove(go.tr); go.tr.m_Parent = null; }
            void Mark(GameObject g) { g.asset = true; objects.Remove(g); foreach (var k in g.tr.kids) Mark(k.go); }
            Mark(go);
        }

        public static void AddResourcesFolder(string dir) => Resources.folders.Add(dir);

        public static IEnumerable<GameObject> AllObjects() => objects.Where(g => !g.dead).ToArray();

        public static void Step(float deltaTime)
        {
            Time.frameCount++;
            Time.udt = deltaTime;
            Time.dt = deltaTime * Time.timeScale;
            Time.ut += deltaTime;
            Time.t += Time.dt;
            foreach (var m in Running()) Begin(m);
            Time.inFixed = true;
            try
            {
                // Fixed steps run until fixed time catches up with scaled time, with no upper
                // limit per frame, whereas Unity caps this catch-up with Time.maximumDeltaTime.
                while (Time.ft + Time.fixedDeltaTime <= Time.t + 1e-6)
                {
                    Time.ft += Time.fixedDeltaTime;
                    foreach (var m in Running()) if (Begin(m) && Ok(m)) Send(m, "FixedUpdate");
                    foreach (var g in objects.ToArray())
                        if (!g.dead && g.activeInHierarchy) foreach (var rb in g.GetComponents<Rigidbody>()) rb.Simulate(Time.fixedDeltaTime);
                }
            }
            finally { Time.inFixed = false; }
            foreach (var m in Running()) if (Begin(m) && Ok(m)) Send(m, "Update");
            foreach (var m in Running()) if (Begin(m) && Ok(m)) Send(m, "LateUpdate");
            Render();
            EndOfFrame();
            Input.EndFrame();
        }

        public static void Quit()
        {
            foreach (var g in objects.ToArray())
                foreach (var c in g.comps.ToArray()) if (c is MonoBehaviour m && m.awoken && !m.dead) Send(m, "OnApplicationQuit");
        }

        public static void Reset()
        {
            foreach (var g in objects.ToArray()) if (g.tr.m_Parent == null) DestroyNow(g);
            objects.Clear();
            destroyQueue.Clear();
            pendingScene = null;
            sceneName = "";
            building = 0;
            Time.Reset();
            Input.Reset();
            QualitySettings.Reset();
        }

        // Visible texts top to bottom: siblings by anchoredPosition (y down, then x), texts of one row joined by " | ", buttons as [name].
        public static string TextScreen()
        {
            var sb = new StringBuilder();
            foreach (var line in Lines(objects.Where(g => !g.dead && g.tr.m_Parent == null).Select(g => g.tr))) sb.AppendLine(line);
            return sb.ToString();
        }

        static Vector2 Pos(Transform t) => t is RectTransform r ? r.anchoredPosition : Vector2.zero;

        static List<string> Lines(IEnumerable<Transform> siblings)
        {
            var res = new List<string>();
            var list = siblings.Where(t => !t.dead && t.gameObject.activeSelf).OrderByDescending(t => Pos(t).y).ThenBy(t => Pos(t).x).ToList();
            for (int i = 0; i < list.Count;)
            {
                float y = Pos(list[i]).y;
                var shown = new List<(bool leaf, List<string> lines)>();
                for (; i < list.Count && Pos(list[i]).y == y; i++) { var n = Node(list[i]); if (n.lines.Count > 0) shown.Add(n); }
                if (shown.Count > 1 && shown.All(n => n.leaf && n.lines.Count == 1)) res.Add(string.Join(" | ", shown.Select(n => n.lines[0])));
                else foreach (var n in shown) res.AddRange(n.lines);
            }
            return res;
        }

        static (bool leaf, List<string> lines) Node(Transform t)
        {
            var lines = new List<string>();
            bool leaf = false;
            foreach (var c in t.gameObject.comps)
            {
                string s = c is Text x && x.enabled ? x.text : c is GUIText g && g.enabled ? g.text : null;
                if (s == null || c.dead) continue;
                leaf = true;
                if (s != "") lines.Add(s);
            }
            lines.AddRange(Lines(t.kids));
            if (t.gameObject.GetComponent<Button>() != null) return (true, new List<string> { string.Join(" ", new[] { "[" + t.gameObject.name + "]" }.Concat(lines)) });
            return (leaf, lines);
        }

        // ---- engine side ----

        static List<MonoBehaviour> Running()
        {
            var l = new List<MonoBehaviour>();
            foreach (var g in objects.ToArray())
                if (!g.dead && g.activeInHierarchy) foreach (var c in g.comps) if (c is MonoBehaviour m && !m.dead && m.enabled) l.Add(m);
            return l;
        }

        static bool Ok(MonoBehaviour m) => !m.dead && m.enabled && m.go.activeInHierarchy;

        // Start runs once, before the first FixedUpdate/Update of an active and enabled behaviour.
        static bool Begin(MonoBehaviour m)
        {
            if (!m.started && Ok(m) && m.awoken) { m.started = true; Send(m, "Start"); }
            return m.started;
        }

        static MethodInfo Method(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var found)) return found;
            int n = name == "OnRenderImage" ? 2 : 0;
            MethodInfo m = null;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && !x.ContainsGenericParameters && x.GetParameters().Length == n);
            return messages[(type, name)] = m;
        }

        internal static void Send(MonoBehaviour b, string name, params object[] args)
        {
            var m = Method(b.GetType(), name);
            if (m == null) return;
            // The return value is discarded, so a Start written as an IEnumerator only creates its
            // iterator and none of its body runs, unlike Unity, which runs such a Start as a
            // coroutine.
            try { m.Invoke(b, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
            catch (Exception e) { Debug.LogError(e); }
        }

        // Awake once when the object is active in the hierarchy, then OnEnable/OnDisable to match the enabled state.
        internal static void Awaken(Component c)
        {
            if (building > 0 || c.go.asset || !(c is MonoBehaviour m) || m.dead) return;
            if (!m.awoken) { m.awoken = true; Send(m, "Awake"); }
            Refresh(m);
        }

        internal static void Refresh(MonoBehaviour m)
        {
            if (building > 0) return;
            bool on = !m.dead && m.enabled && !m.go.asset && m.go.activeInHierarchy;
            if (on && !m.isOn) { m.isOn = true; Send(m, "OnEnable"); }
            else if (!on && m.isOn) { m.isOn = false; Send(m, "OnDisable"); }
        }

        // The active state of the object's hierarchy changed.
        internal static void Activation(GameObject go)
        {
            if (building > 0 || !go || go.asset) return;
            foreach (var c in go.comps.ToArray())
                if (go.activeInHierarchy) Awaken(c); else if (c is MonoBehaviour m) Refresh(m);
            foreach (var k in go.tr.kids.ToArray()) Activation(k.go);
        }

        static void Render()
        {
            var cams = new List<Camera>();
            foreach (var g in objects.ToArray())
                if (!g.dead && g.activeInHierarchy) cams.AddRange(g.GetComponents<Camera>().Where(c => c.enabled));
            foreach (var cam in cams.OrderBy(c => c.depth))
            {
                var bs = cam.go.comps.OfType<MonoBehaviour>().Where(Ok).ToList();
                foreach (var b in bs) if (Ok(b)) Send(b, "OnPreRender");
                foreach (var b in bs) if (Ok(b)) Send(b, "OnPostRender");
                if (cam.dead) continue;
                var r = cam.pixelRect;
                // Nothing in this loop draws the scene into cam.source: it is only recreated when
                // the pixel size changes, so OnRenderImage gets a texture that never holds the
                // camera's view, unlike a Unity camera.
                if (cam.source == null || cam.source.width != (int)r.width || cam.source.height != (int)r.height) cam.source = new RenderTexture((int)r.width, (int)r.height, 24);
                foreach (var b in bs) if (Ok(b)) Send(b, "OnRenderImage", cam.source, cam.targetTexture);
            }
        }

        static void EndOfFrame()
        {
            while (destroyQueue.Count > 0)
            {
                var q = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in q) DestroyNow(o);
            }
            if (pendingScene == null) return;
            var name = pendingScene;
            pendingScene = null;
            foreach (var g in objects.ToArray()) if (!g.dead && !g.ddol && g.tr.m_Parent == null) DestroyNow(g);
            sceneName = name;
            building++;
            try { scenes[name](); }
            catch (Exception e) { Debug.LogError(e); }
            finally { building--; }
            foreach (var g in objects.ToArray()) if (!g.dead && g.tr.m_Parent == null) Activation(g);
        }

        internal static void RequestScene(string name)
        {
            if (scenes.ContainsKey(name)) pendingScene = name;
            else Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
        }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                var all = new List<GameObject>();
                void Collect(GameObject g) { all.Add(g); foreach (var k in g.tr.kids) Collect(k.go); }
                Collect(go);
                var bs = all.SelectMany(g => g.comps).OfType<MonoBehaviour>().ToList();
                foreach (var m in bs) if (m.isOn) { m.isOn = false; Send(m, "OnDisable"); }
                foreach (var m in bs) if (m.awoken) Send(m, "OnDestroy");
                go.tr.m_Parent?.kids.Remove(go.tr);
                foreach (var g in all) { g.dead = true; foreach (var c in g.comps) c.dead = true; }
                objects.RemoveAll(g => g.dead);
            }
            else if (o is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
                if (c is MonoBehaviour m)
                {
                    if (m.isOn) { m.isOn = false; Send(m, "OnDisable"); }
                    if (m.awoken) Send(m, "OnDestroy");
                }
                c.go.comps.Remove(c);
                c.dead = true;
            }
            else o.dead = true;
        }
    }
}
