// Stand-in for the Unity engine (UnityEngine): Transform, the parent/child hierarchy and positions of GameObjects.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // Positions only translate: a child's world position is its parent's position plus its localPosition.
    public class Transform : Component, IEnumerable
    {
        Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        internal Transform() { }

        public Vector3 localPosition { get; set; }

        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.position + localPosition;
            set => localPosition = m_Parent == null ? value : value - m_Parent.position;
        }

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        public int childCount => m_Children.Count;

        public Transform GetChild(int index) => m_Children[index];

        public void SetParent(Transform parent) => SetParent(parent, true);

        // Moving under an inactive (or active) parent sends OnDisable (or OnEnable) as Unity does.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_Parent) return;
            for (Transform p = parent; p != null; p = p.m_Parent)
                if (p == this) { Debug.LogError("Cannot make a transform a child of itself."); return; }
            bool before = gameObject.activeInHierarchy;
            Vector3 world = position;
            m_Parent?.m_Children.Remove(this);
            m_Parent = parent;
            parent?.m_Children.Add(this);
            if (worldPositionStays) position = world;
            EngineLoop.OnActiveChanged(gameObject, before);
        }

        // Finds a child by name; "a/b" walks down several levels.
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.m_Children)
                    if (child.name == part) { next = child; break; }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_Parent)
                if (t == parent) return true;
            return false;
        }

        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        // This object and its descendants, depth first; inactive branches are skipped unless includeInactive.
        internal IEnumerable<GameObject> Subtree(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) yield break;
            var stack = new Stack<Transform>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (!includeInactive && !t.gameObject.activeSelf) continue;
                yield return t.gameObject;
                for (int i = t.m_Children.Count - 1; i >= 0; i--) stack.Push(t.m_Children[i]);
            }
        }

        internal void DetachFromParent()
        {
            m_Parent?.m_Children.Remove(this);
            m_Parent = null;
        }
    }
}
