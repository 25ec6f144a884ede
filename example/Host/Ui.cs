using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    // Builds UI objects as a scene file holds them: a RectTransform placed in its parent
    // (x, y from the parent's centre, y up), with its component and persistent calls.
    static class Ui
    {
        public static RectTransform Rect(Transform parent, string name, float x, float y, float w = 100, float h = 30)
        {
            var r = new GameObject(name).AddComponent<RectTransform>();
            r.SetParent(parent, false);
            r.anchoredPosition = new Vector2(x, y);
            r.sizeDelta = new Vector2(w, h);
            return r;
        }

        public static T Add<T>(Transform parent, string name, float x, float y, float w = 100, float h = 30) where T : Component
        {
            return Rect(parent, name, x, y, w, h).gameObject.AddComponent<T>();
        }

        public static Text Text(Transform parent, string name, float x, float y, string text = "", float w = 100)
        {
            var t = Add<Text>(parent, name, x, y, w);
            t.text = text;
            return t;
        }

        // A button calling target.method, with an argument when given.
        public static Button Button(Transform parent, string name, float x, float y, Object target = null, string method = null, object arg = null)
        {
            var b = Add<Button>(parent, name, x, y);
            if (target != null)
                b.onClick.AddPersistentListener(target, method, arg);
            return b;
        }

        // A button with a caption (a child Text), which is returned.
        public static Text Label(Transform parent, string name, float x, float y, string caption, Object target = null, string method = null, object arg = null)
        {
            return Text(Button(parent, name, x, y, target, method, arg).transform, "Text", 0, 0, caption);
        }

        public static void Hide(params Component[] cs)
        {
            foreach (var c in cs)
                c.gameObject.SetActive(false);
        }

        public static Slider Slider(Transform parent, string name, float x, float y, Object target, string method, float value = 0)
        {
            var s = Add<Slider>(parent, name, x, y, 300, 20);
            s.value = value;
            s.onValueChanged.AddPersistentListener(target, method);
            return s;
        }

        // A scroll view of w x h with its content and both scrollbars.
        public static ScrollRect Scroll(Transform parent, string name, float x, float y, float w, float h)
        {
            var s = Add<ScrollRect>(parent, name, x, y, w, h);
            s.content = Rect(s.transform, "Content", 0, 0, w, h);
            s.horizontalScrollbar = Add<Scrollbar>(s.transform, "Scrollbar Horizontal", 0, -h / 2, w, 10);
            s.verticalScrollbar = Add<Scrollbar>(s.transform, "Scrollbar Vertical", w / 2, 0, 10, h);
            return s;
        }
    }
}
