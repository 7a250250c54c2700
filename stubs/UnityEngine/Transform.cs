// Stand-in for the Unity engine: the transform hierarchy with local and world poses.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Each transform keeps its local pose and works out world values by walking up parentRef, and
    /// its pose setters mark the colliders on its object and on all descendants dirty for the
    /// physics grid.
    /// </summary>
    public class Transform : Component
    {
        internal Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos = Vector3.zero;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        public Vector3 localPosition { get => localPos; set { localPos = value; Moved(); } }
        public Quaternion localRotation { get => localRot; set { localRot = value; Moved(); } }
        public Vector3 localScale { get => localScl; set { localScl = value; Moved(); } }

        internal Vector3 lossyScale => parentRef == null ? localScl : Vector3.Scale(parentRef.lossyScale, localScl);

        public Vector3 position
        {
            get => parentRef == null ? localPos : parentRef.TransformPoint(localPos);
            set { localPos = parentRef == null ? value : parentRef.InverseTransformPoint(value); Moved(); }
        }

        public Quaternion rotation
        {
            get => parentRef == null ? localRot : parentRef.rotation * localRot;
            set { localRot = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value; Moved(); }
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        internal Vector3 right => rotation * Vector3.right;
        internal Vector3 up => rotation * Vector3.up;

        /// <summary>
        /// World points are scaled by lossyScale, a per-axis product of the scales, and then
        /// rotated, so a rotated child under a non-uniformly scaled parent gets no shear, unlike
        /// Unity's matrix composition.
        /// </summary>
        internal Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }

        public Transform parent
        {
            get => parentRef;
            set
            {
                Vector3 p = position, s = lossyScale;
                Quaternion r = rotation;
                SetParentRaw(value);
                Vector3 ps = value == null ? Vector3.one : value.lossyScale;
                localScl = new Vector3(ps.x == 0 ? s.x : s.x / ps.x, ps.y == 0 ? s.y : s.y / ps.y, ps.z == 0 ? s.z : s.z / ps.z);
                position = p;
                rotation = r;
            }
        }

        internal void SetParentRaw(Transform value)
        {
            if (parentRef != null) parentRef.children.Remove(this);
            parentRef = value;
            if (value != null) value.children.Add(this);
            Moved();
        }

        internal void TakeOver(Transform old)
        {
            localPos = old.localPos; localRot = old.localRot; localScl = old.localScl;
            if (old.parentRef != null)
            {
                int i = old.parentRef.children.IndexOf(old);
                old.parentRef.children[i] = this;
                parentRef = old.parentRef;
            }
            foreach (Transform child in old.children) { child.parentRef = this; children.Add(child); }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        // direct children, inactive ones too; a path "a/b" walks down
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform found = null;
                foreach (Transform child in t.children)
                    if (!child.destroyed && child.name == part) { found = child; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }

        public void Translate(Vector3 translation) => position = position + rotation * translation;
        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = localRot * Quaternion.Euler(xAngle, yAngle, zAngle);
        public void LookAt(Transform target) => LookAt(target.position);
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(d, Vector3.up);
        }

        void Moved()
        {
            foreach (Component c in gameObjectRef.components)
                if (c is Collider col) col.MarkDirty();
            foreach (Transform child in children) child.Moved();
        }

        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            var t = (Transform)source;
            localPos = t.localPos; localRot = t.localRot; localScl = t.localScl;
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// anchoredPosition and sizeDelta are plain data here and do not move or resize the
        /// transform as they do in Unity.
        /// </summary>
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;

        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            var r = (RectTransform)source;
            anchoredPosition = r.anchoredPosition;
            sizeDelta = r.sizeDelta;
        }
    }
}
