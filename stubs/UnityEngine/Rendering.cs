// Stand-in for the Unity engine's rendering, which can't run here: shaders that the host has loaded,
// materials that keep their values, cameras with their view and projection matrices, line renderers
// that keep their points, and a GL that keeps the frame's triangles so a run can read them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        internal static readonly Dictionary<string, Shader> loaded = new Dictionary<string, Shader>();

        /// <summary>
        /// Always true here, while Unity reports whether the shader can run on the current
        /// hardware.
        /// </summary>
        public bool isSupported { get { return true; } }

        public static Shader Find(string name)
        {
            Shader shader;
            return loaded.TryGetValue(name, out shader) ? shader : null;
        }
    }

    public class Material : Object
    {
        private readonly Shader shader;
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Vector2 mainTextureOffset;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { float value; return floats.TryGetValue(name, out value) ? value : 0f; }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { Color value; return colors.TryGetValue(name, out value) ? value : new Color(); }

        public bool SetPass(int pass)
        {
            return shader != null && pass == 0;
        }
    }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        public enum MonoOrStereoscopicEye { Left, Right, Mono }

        public enum StereoscopicEye { Left, Right }

        public static CameraCallback onPostRender;

        public bool stereoEnabled;
        public MonoOrStereoscopicEye stereoActiveEye = MonoOrStereoscopicEye.Mono;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public int pixelWidth = 1920;
        public int pixelHeight = 1080;

        // Looks down its own -z in view space, as the engine's view matrix does.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Quaternion inverse = Quaternion.Inverse(transform.rotation);
                Vector3 r = inverse * Vector3.right, u = inverse * Vector3.up, f = inverse * Vector3.forward;
                Vector3 p = inverse * -transform.position;
                Matrix4x4 m = new Matrix4x4();
                m[0, 0] = r.x; m[0, 1] = u.x; m[0, 2] = f.x; m[0, 3] = p.x;
                m[1, 0] = r.y; m[1, 1] = u.y; m[1, 2] = f.y; m[1, 3] = p.y;
                m[2, 0] = -r.z; m[2, 1] = -u.z; m[2, 2] = -f.z; m[2, 3] = -p.z;
                m[3, 3] = 1f;
                return m;
            }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                float focal = 1f / (float)Math.Tan(fieldOfView * Math.PI / 360.0);
                Matrix4x4 m = new Matrix4x4();
                m[0, 0] = focal * pixelHeight / pixelWidth;
                m[1, 1] = focal;
                m[2, 2] = (farClipPlane + nearClipPlane) / (nearClipPlane - farClipPlane);
                m[2, 3] = 2f * farClipPlane * nearClipPlane / (nearClipPlane - farClipPlane);
                m[3, 2] = -1f;
                return m;
            }
        }

        // Both eyes sit at the camera here.
        public Matrix4x4 GetStereoViewMatrix(StereoscopicEye eye) { return worldToCameraMatrix; }
        public Matrix4x4 GetStereoProjectionMatrix(StereoscopicEye eye) { return projectionMatrix; }
    }

    public static class GL
    {
        public const int TRIANGLES = 4;
        private static int mode = -1;

        // The vertices of the triangles drawn in the current frame, three a triangle.
        public static readonly List<Vector3> vertices = new List<Vector3>();

        public static void Begin(int drawMode) { mode = drawMode; }
        /// <summary>
        /// The colour is ignored here, while Unity applies it to the vertices that follow.
        /// </summary>
        public static void Color(Color color) { }
        /// <summary>
        /// Vertices are recorded only in TRIANGLES mode, so any other drawing mode leaves nothing
        /// behind.
        /// </summary>
        public static void Vertex3(float x, float y, float z) { if (mode == TRIANGLES) vertices.Add(new Vector3(x, y, z)); }
        public static void End() { mode = -1; }
    }

    public class LineRenderer : Component
    {
        private readonly List<Vector3> points = new List<Vector3>();

        /// <summary>
        /// The stub grows the point list to fit any index, while Unity's LineRenderer needs the
        /// index to be below positionCount.
        /// </summary>
        public void SetPosition(int index, Vector3 position)
        {
            while (points.Count <= index) points.Add(Vector3.zero);
            points[index] = position;
        }

        public Vector3 GetPosition(int index) { return points[index]; }
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    // Straight lines between keys, held flat past the ends.
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public int length { get { return keys.Length; } }

        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; ++i)
                if (time <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
            return keys[keys.Length - 1].value;
        }
    }
}

namespace UnityEngine.VR
{
    public static class VRSettings
    {
        public static int eyeTextureWidth;
        public static int eyeTextureHeight;
    }
}
