// Part of a plain stand-in of the Unity engine for running the scripts without Unity: events, UI components, scenes, serialisation attributes.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public string oldName { get; }
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Holds only a name, unlike Unity's Scene, which also gives its build index, path and load
    /// state.
    /// </summary>
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Player.sceneName };
        public static void LoadScene(string sceneName) => Player.RequestScene(sceneName);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // A call saved with the scene: target object, method name and an optional argument (an object or a number, string or bool).
    [Serializable]
    class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        List<PersistentCall> calls = new List<PersistentCall>();

        public void AddPersistentListener(Object target, string methodName, object argument = null)
            => calls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });

        // Persistent calls run first, then the runtime listeners (as Unity does).
        protected void InvokePersistent(Type dynamicType, object dynamicValue)
        {
            foreach (var c in calls.ToArray())
            {
                if (!c.target) continue;
                object[] args = null; MethodInfo m = null;
                for (var t = c.target.GetType(); t != null && m == null; t = t.BaseType)
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (mi.Name != c.methodName) continue;
                        var ps = mi.GetParameters();
                        if (c.argument != null ? ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(c.argument)
                            : ps.Length == 1 && dynamicType != null && ps[0].ParameterType.IsAssignableFrom(dynamicType))
                        { m = mi; args = new[] { c.argument != null ? c.argument : dynamicValue }; break; }
                        if (ps.Length == 0 && c.argument == null) { m = mi; args = new object[0]; }
                    }
                if (m == null) { Debug.LogError("Invalid persistent call: " + c.target.GetType().Name + "." + c.methodName); continue; }
                try { m.Invoke(c.target, args); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { InvokePersistent(null, null); foreach (var l in listeners.ToArray()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg0) { InvokePersistent(typeof(T0), arg0); foreach (var l in listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Material defaultMaterial;
        Color m_Color = Color.white;
        Material m_Material;
        public bool raycastTarget = true;
        public Color color { get => m_Color; set => m_Color = value; }
        public virtual Material material { get => m_Material ? m_Material : (defaultMaterial ??= new Material { name = "Default UI Material" }); set => m_Material = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string m_Text = "";
        int m_FontSize = 14;
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
    }

    /// <summary>
    /// Has no sprite, type or fill settings, unlike Unity's Image.
    /// </summary>
    public class Image : MaskableGraphic { }

    public class RawImage : MaskableGraphic
    {
        Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour
    {
        bool m_Interactable = true;
        /// <summary>
        /// Setting interactable changes no visuals or selection state here, unlike Unity.
        /// </summary>
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float m_Min, m_Max = 1f, m_Value;
        bool m_WholeNumbers;
        SliderEvent m_OnValueChanged = new SliderEvent();
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float minValue { get => m_Min; set { m_Min = value; Set(m_Value); } }
        public float maxValue { get => m_Max; set { m_Max = value; Set(m_Value); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value); } }
        public float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value); }
        void Set(float input)
        {
            float v = Mathf.Clamp(input, Math.Min(m_Min, m_Max), Math.Max(m_Min, m_Max));
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            m_OnValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        float m_Value, m_Size = 0.2f;
        ScrollEvent m_OnValueChanged = new ScrollEvent();
        public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
        public float value
        {
            get => m_Value;
            set { float v = Mathf.Clamp01(value); if (m_Value == v) return; m_Value = v; m_OnValueChanged.Invoke(v); }
        }
    }

    /// <summary>
    /// Only holds references; nothing scrolls the content or moves the bars here, unlike Unity's
    /// ScrollRect.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public Scrollbar horizontalScrollbar, verticalScrollbar;
    }
}
