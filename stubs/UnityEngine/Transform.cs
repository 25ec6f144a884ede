// Part of a plain stand-in of the Unity engine for running the scripts without Unity: Transform, RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps local position, rotation and scale with a parent link and a child list, and derives
    /// world values by walking up the parents; SetParent rewires both ends, keeps the world pose
    /// when asked and reports activation changes to Player, while RectTransform sizes its rect from
    /// anchors, pivot and size delta against its parent or a 1280 by 720 screen.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        Vector3 m_Pos, m_Scale = Vector3.one;
        Quaternion m_Rot = Quaternion.identity;
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal List<Transform> kids = new List<Transform>();
        internal Transform() { }

        public Vector3 localPosition { get => m_Pos; set => m_Pos = value; }
        public Quaternion localRotation { get => m_Rot; set => m_Rot = value; }
        public Vector3 localScale { get => m_Scale; set => m_Scale = value; }
        public Vector3 localEulerAngles { get => m_Rot.eulerAngles; set => m_Rot = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => m_Parent == null ? m_Pos : m_Parent.TransformPoint(m_Pos);
            set => m_Pos = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_Parent == null ? m_Rot : m_Parent.rotation * m_Rot;
            set => m_Rot = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => m_Parent == null ? m_Scale : Vector3.Scale(m_Parent.lossyScale, m_Scale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            p = m_Pos + m_Rot * Vector3.Scale(m_Scale, p);
            return m_Parent == null ? p : m_Parent.TransformPoint(p);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
            p = Quaternion.Inverse(m_Rot) * (p - m_Pos);
            return new Vector3(Div(p.x, m_Scale.x), Div(p.y, m_Scale.y), Div(p.z, m_Scale.z));
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Rotate(Vector3 eulers) => m_Rot = m_Rot * Quaternion.Euler(eulers);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
        }

        public Transform parent { get => m_Parent; set => SetParent(value); }
        public Transform root => m_Parent == null ? this : m_Parent.root;
        public int childCount => kids.Count;
        public Transform GetChild(int index) => kids[index];
        public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.m_Parent) if (t == p) return true; return false; }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot make a transform the child of itself or of its children."); return; }
            bool was = go.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            m_Parent?.kids.Remove(this);
            m_Parent = p;
            p?.kids.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                m_Scale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (was != go.activeInHierarchy) Player.Activation(go);
        }

        // The game object's Transform becomes a RectTransform (when a UI component is added).
        internal void ReplaceWith(Transform n)
        {
            n.go = go; n.m_Pos = m_Pos; n.m_Rot = m_Rot; n.m_Scale = m_Scale; n.m_Parent = m_Parent; n.kids = kids;
            foreach (var k in kids) k.m_Parent = n;
            if (m_Parent != null) m_Parent.kids[m_Parent.kids.IndexOf(this)] = n;
            go.comps[go.comps.IndexOf(this)] = n;
            go.tr = n;
            dead = true;
        }
    }

    public sealed class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_Pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchoredPosition, m_SizeDelta = new Vector2(100, 100);
        internal RectTransform() { }

        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        // Size of the parent's rect; a RectTransform without a RectTransform parent sits on the screen.
        Vector2 ParentSize => m_Parent is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);
        public Rect rect
        {
            get
            {
                var ps = ParentSize;
                float w = ps.x * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x, h = ps.y * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }
        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - new Vector2(m_SizeDelta.x * m_Pivot.x, m_SizeDelta.y * m_Pivot.y);
            set
            {
                var o = value - offsetMin;
                m_SizeDelta -= o;
                m_AnchoredPosition += new Vector2(o.x * (1 - m_Pivot.x), o.y * (1 - m_Pivot.y));
            }
        }
        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + new Vector2(m_SizeDelta.x * (1 - m_Pivot.x), m_SizeDelta.y * (1 - m_Pivot.y));
            set
            {
                var o = value - offsetMax;
                m_SizeDelta += o;
                m_AnchoredPosition += new Vector2(o.x * m_Pivot.x, o.y * m_Pivot.y);
            }
        }

        // The rect on the screen (pixels, origin bottom left), ignoring rotation and scale.
        internal Rect ScreenRect()
        {
            var p = m_Parent is RectTransform r ? r.ScreenRect() : new Rect(0, 0, Screen.width, Screen.height);
            float x0 = p.x + p.width * m_AnchorMin.x, x1 = p.x + p.width * m_AnchorMax.x;
            float y0 = p.y + p.height * m_AnchorMin.y, y1 = p.y + p.height * m_AnchorMax.y;
            float w = x1 - x0 + m_SizeDelta.x, h = y1 - y0 + m_SizeDelta.y;
            float px = x0 + (x1 - x0) * m_Pivot.x + m_AnchoredPosition.x, py = y0 + (y1 - y0) * m_Pivot.y + m_AnchoredPosition.y;
            return new Rect(px - m_Pivot.x * w, py - m_Pivot.y * h, w, h);
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Tests only the unrotated, unscaled rect from ScreenRect and takes no camera, whereas
        /// Unity's version uses the rect's full transform and an optional camera.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => rect != null && rect.ScreenRect().Contains(screenPoint);
    }
}
