// Stand-in for the Unity engine's Transform: a parent chain with local position, quaternion rotation
// and scale, from which the world values follow. Euler angles use the engine's order (z, then x,
// then y) and read back in 0..360.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 ownPosition = Vector3.zero;
        private Quaternion ownRotation = Quaternion.identity;
        private Vector3 ownScale = Vector3.one;

        public Transform parent { get { return parentTransform; } }

        public void SetParent(Transform value)
        {
            SetParent(value, true);
        }

        public void SetParent(Transform value, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            if (!ReferenceEquals(parentTransform, null)) parentTransform.children.Remove(this);
            parentTransform = value;
            if (!ReferenceEquals(value, null)) value.children.Add(this);
            // When the world values are kept, only position and rotation are restored. Local scale
            // is left as it was, while Unity also adjusts scale to keep it the same in world
            // space.
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 localPosition { get { return ownPosition; } set { ownPosition = value; } }

        public Quaternion localRotation { get { return ownRotation; } set { ownRotation = value; } }

        public Vector3 localScale { get { return ownScale; } set { ownScale = value; } }

        public Vector3 localEulerAngles
        {
            get { return ownRotation.eulerAngles; }
            set { ownRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return parentTransform == null ? ownPosition : parentTransform.TransformPoint(ownPosition); }
            set { ownPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? ownRotation : parentTransform.rotation * ownRotation; }
            set { ownRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }

        public Vector3 up { get { return rotation * Vector3.up; } }

        private Vector3 lossyScale
        {
            get { return parentTransform == null ? ownScale : Vector3.Scale(parentTransform.lossyScale, ownScale); }
        }

        // Turns about the object's own axes.
        public void Rotate(Vector3 eulers)
        {
            ownRotation = ownRotation * Quaternion.Euler(eulers);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle));
        }

        internal Vector3 TransformPoint(Vector3 point)
        {
            return position + rotation * Vector3.Scale(lossyScale, point);
        }

        internal Vector3 InverseTransformPoint(Vector3 point)
        {
            return InverseTransformVector(point - position);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 scale = lossyScale;
            Vector3 local = Quaternion.Inverse(rotation) * vector;
            return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }
    }
}
