// Stand-in for the Unity engine: Transform and RectTransform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Position, rotation and scale relative to the parent, and the ordered list of children.
    /// World values compose the local ones up the parent chain.
    /// </summary>
    public class Transform : Component
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 _localPosition;
        internal Quaternion _localRotation = Quaternion.identity;
        internal Vector3 _localScale = Vector3.one;

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        /// <summary>
        /// Here the parent's scale is multiplied in axis by axis with no regard to rotation, so
        /// under a rotated, unevenly scaled parent this can differ from Unity, which derives
        /// lossyScale from the full world matrix.
        /// </summary>
        public Vector3 lossyScale
        {
            get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Transform parent
        {
            get { return _parent; }
        }

        public Transform root
        {
            get { return _parent == null ? this : _parent.root; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException in this stub,
        /// whereas Unity throws its own "Transform child out of bounds" exception.
        /// </summary>
        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        /// <summary>Moves under the new parent, keeping the world placement if asked.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var pos = position;
            var rot = rotation;
            var scale = lossyScale;
            bool was = go.activeInHierarchy;
            if (_parent != null)
                _parent.children.Remove(this);
            _parent = parent;
            if (parent != null)
                parent.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                _localScale = parent == null ? scale : Unscale(parent.lossyScale, scale);
            }
            bool now = go.activeInHierarchy;
            if (was && !now)
                MonoBehaviour.Deactivate(go);
            else if (!was && now && Host.hold == 0)
                MonoBehaviour.Activate(go);
        }

        public void SetAsLastSibling()
        {
            if (_parent != null)
            {
                _parent.children.Remove(this);
                _parent.children.Add(this);
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            _localRotation = _localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        /// <summary>A descendant by name or path ("a/b/c"), inactive ones included.</summary>
        public Transform FindChild(string name)
        {
            var t = this;
            foreach (var part in name.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children)
                    if (c.go.name == part)
                    {
                        next = c;
                        break;
                    }
                if (next == null)
                    return null;
                t = next;
            }
            return t;
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            var p = _localPosition + _localRotation * Vector3.Scale(_localScale, position);
            return _parent == null ? p : _parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            if (_parent != null)
                position = _parent.InverseTransformPoint(position);
            return Unscale(_localScale, Quaternion.Inverse(_localRotation) * (position - _localPosition));
        }

        /// <summary>b divided by a; a zero axis gives zero.</summary>
        internal static Vector3 Unscale(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x == 0f ? 0f : b.x / a.x, a.y == 0f ? 0f : b.y / a.y, a.z == 0f ? 0f : b.z / a.z);
        }
    }

    /// <summary>
    /// A UI transform: its rect comes from the parent's rect, the anchors and sizeDelta; a root
    /// canvas fills the screen. The pivot is the rect's centre; anchoredPosition is its offset
    /// from the anchors.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        internal RectTransform()
        {
        }

        /// <summary>Turns the object's Transform into a RectTransform, as adding one does in Unity.</summary>
        internal static RectTransform Replace(GameObject g)
        {
            var old = g._transform;
            if (old is RectTransform done)
                return done;
            var rt = new RectTransform();
            rt._localPosition = old._localPosition;
            rt._localRotation = old._localRotation;
            rt._localScale = old._localScale;
            rt._parent = old._parent;
            if (old._parent != null)
                old._parent.children[old._parent.children.IndexOf(old)] = rt;
            foreach (var c in old.children)
            {
                c._parent = rt;
                rt.children.Add(c);
            }
            old.destroyed = true;
            g.components.Remove(old);
            g.Attach(rt);
            g.components.Remove(rt);
            g.components.Insert(0, rt);
            return rt;
        }

        public Rect rect
        {
            get
            {
                var s = Size();
                return new Rect(-s.x / 2f, -s.y / 2f, s.x, s.y);
            }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                var a = AnchorPoint();
                return new Vector2(_localPosition.x - a.x, _localPosition.y - a.y);
            }
            set
            {
                var a = AnchorPoint();
                _localPosition = new Vector3(a.x + value.x, a.y + value.y, _localPosition.z);
            }
        }

        /// <summary>Bottom left, top left, top right, bottom right, in world space.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            float x0 = r.x, y0 = r.y, x1 = x0 + r.width, y1 = y0 + r.height;
            fourCornersArray[0] = TransformPoint(new Vector3(x0, y0, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(x0, y1, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(x1, y1, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(x1, y0, 0f));
        }

        Vector2 Size()
        {
            if (_parent is RectTransform p)
            {
                var ps = p.Size();
                return new Vector2(ps.x * (anchorMax.x - anchorMin.x) + sizeDelta.x, ps.y * (anchorMax.y - anchorMin.y) + sizeDelta.y);
            }
            // Any root object with a Canvas gets the screen size here, whatever its render mode,
            // whereas in Unity a world-space root canvas keeps its own size.
            if (_parent == null && go.GetComponent<Canvas>() != null)
                return new Vector2(Screen.width, Screen.height);
            return sizeDelta;
        }

        /// <summary>Where the anchors put the pivot inside the parent's rect (local space of the parent).</summary>
        Vector2 AnchorPoint()
        {
            if (!(_parent is RectTransform p))
                return new Vector2(0f, 0f);
            var ps = p.Size();
            float ax = (anchorMin.x + anchorMax.x) / 2f, ay = (anchorMin.y + anchorMax.y) / 2f;
            return new Vector2((ax - 0.5f) * ps.x, (ay - 0.5f) * ps.y);
        }
    }
}
