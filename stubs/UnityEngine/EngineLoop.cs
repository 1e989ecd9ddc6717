// Stand-in for the Unity engine's player loop and scene, which can't run here. One call to Frame runs
// one frame: Start for new behaviours, FixedUpdate at fixed steps followed by the physics step,
// Update, LateUpdate, Camera.onPostRender for each enabled camera, then end-of-frame destruction.
// Messages are found by name, private too, as the engine finds them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        private static double frameClock;
        private static double fixedClock;

        // Empties the scene and sets the clock back to zero.
        public static void Reset()
        {
            objects.Clear();
            pendingDestroy.Clear();
            frameClock = 0;
            fixedClock = 0;
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.fixedDeltaTime = 0.02f;
            Camera.onPostRender = null;
            GL.vertices.Clear();
            Shader.loaded.Clear();
            Debug.messages.Clear();
        }

        // Runs frames of the given length until the given game time has passed.
        public static void Run(float seconds, float frameTime = 1f / 60f)
        {
            double end = frameClock + seconds - 1e-6;
            while (frameClock < end) Frame(frameTime);
        }

        public static void Frame(float deltaTime)
        {
            GL.vertices.Clear();
            frameClock += deltaTime;
            // Fixed steps are not capped per frame, so one long frame runs as many FixedUpdate and
            // physics steps as fit into it. A 1-second frame with fixedDeltaTime 0.02 runs 50 of
            // them, unlike Unity, whose Time.maximumDeltaTime limits how much fixed time one frame
            // may catch up.
            while (fixedClock + Time.fixedDeltaTime <= frameClock + 1e-6)
            {
                fixedClock += Time.fixedDeltaTime;
                Time.time = (float)fixedClock;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                foreach (GameObject obj in objects.ToArray())
                {
                    if (obj.destroyed || !obj.activeInHierarchy) continue;
                    Rigidbody body = obj.GetComponent<Rigidbody>();
                    if (body != null) body.Step(Time.fixedDeltaTime);
                }
            }
            Time.time = (float)frameClock;
            Time.deltaTime = deltaTime;
            Broadcast("Update");
            Broadcast("LateUpdate");
            foreach (GameObject obj in objects.ToArray())
            {
                Camera camera = obj.GetComponent<Camera>();
                if (camera != null && camera.enabled && obj.activeInHierarchy && Camera.onPostRender != null)
                    Camera.onPostRender(camera);
            }
            DestroyPending();
        }

        // Takes a GameObject and its children out of the running scene: a prefab that the host
        // holds. Its copies take part as usual.
        public static GameObject Prefab(GameObject obj)
        {
            objects.Remove(obj);
            obj.inScene = false;
            foreach (Transform child in obj.transform.children) Prefab(child.gameObject);
            return obj;
        }

        // Loads a ShaderLab file as the host would, so that Shader.Find finds it by its name.
        public static Shader LoadShader(string path)
        {
            Match match = Regex.Match(File.ReadAllText(path), "Shader\\s+\"([^\"]+)\"");
            Shader shader = new Shader { name = match.Groups[1].Value };
            Shader.loaded[shader.name] = shader;
            return shader;
        }

        private static bool Live(MonoBehaviour behaviour)
        {
            return !behaviour.IsGone && behaviour.enabled && behaviour.gameObject.inScene && behaviour.gameObject.activeInHierarchy;
        }

        private static void Broadcast(string message)
        {
            foreach (GameObject obj in objects.ToArray())
            {
                foreach (Component component in obj.components.ToArray())
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if (behaviour == null || !Live(behaviour)) continue;
                    // Start runs just before this behaviour's first message, inside the same pass
                    // over the objects, so an earlier object's FixedUpdate or Update can run
                    // before a later new object's Start. Unity calls Start on all new scripts
                    // before any of them gets its updates.
                    if (!behaviour.started)
                    {
                        behaviour.started = true;
                        Invoke(behaviour, "Start", null);
                        if (!Live(behaviour)) continue;
                    }
                    Invoke(behaviour, message, null);
                }
            }
        }

        // Gives Awake to behaviours whose object has become active in the scene, and OnEnable or
        // OnDisable to those whose live state has changed.
        internal static void Refresh(GameObject root)
        {
            if (!root.inScene || root.destroyed) return;
            foreach (Component component in root.components.ToArray())
            {
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour == null || behaviour.destroyed) continue;
                if (!behaviour.awoken && root.activeInHierarchy)
                {
                    behaviour.awoken = true;
                    Invoke(behaviour, "Awake", null);
                }
                bool live = behaviour.awoken && Live(behaviour);
                if (live && !behaviour.onEnableCalled)
                {
                    behaviour.onEnableCalled = true;
                    Invoke(behaviour, "OnEnable", null);
                }
                else if (!live && behaviour.onEnableCalled)
                {
                    behaviour.onEnableCalled = false;
                    Invoke(behaviour, "OnDisable", null);
                }
            }
            foreach (Transform child in root.transform.children.ToArray()) Refresh(child.gameObject);
        }

        internal static void Invoke(object target, string name, object argument)
        {
            Type type = target.GetType();
            int count = argument == null ? 0 : 1;
            string key = type.FullName + "." + name + "/" + count;
            MethodInfo method;
            if (!methods.TryGetValue(key, out method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (candidate.Name == name && candidate.GetParameters().Length == count) { method = candidate; break; }
                methods[key] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(target, count == 0 ? null : new object[] { argument });
            }
            catch (TargetInvocationException e)
            {
                // An exception from a message leaves Frame here and stops the rest of the loop,
                // unlike Unity, which logs it and goes on with the other behaviours.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        internal static void MarkForDestroy(Object obj)
        {
            if (!Object.IsNull(obj) && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        private static void DestroyPending()
        {
            for (int i = 0; i < pendingDestroy.Count; ++i)
            {
                Object obj = pendingDestroy[i];
                if (obj.destroyed) continue;
                if (obj is GameObject) DestroyTree((GameObject)obj);
                else if (obj is Component) DestroyComponent((Component)obj);
                else obj.destroyed = true;
            }
            pendingDestroy.Clear();
        }

        private static void DestroyTree(GameObject obj)
        {
            foreach (Transform child in obj.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (Component component in obj.components.ToArray()) DestroyComponent(component);
            obj.destroyed = true;
            objects.Remove(obj);
            Transform parent = obj.transform.parent;
            if (parent != null) parent.children.Remove(obj.transform);
        }

        private static void DestroyComponent(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                if (behaviour.onEnableCalled)
                {
                    behaviour.onEnableCalled = false;
                    Invoke(behaviour, "OnDisable", null);
                }
                if (behaviour.awoken) Invoke(behaviour, "OnDestroy", null);
            }
            component.destroyed = true;
            if (!(component is Transform)) component.owner.components.Remove(component);
        }

        // Copies a GameObject with its components and children into the scene. References between
        // the copied parts point at the copies, as the engine does.
        internal static GameObject Copy(GameObject original, Vector3 position, Quaternion rotation)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<Component> copies = new List<Component>();
            GameObject copy = CopyTree(original, null, map, copies);
            copy.name = original.name + "(Clone)";
            foreach (Component component in copies) Remap(component, map);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            Refresh(copy);
            return copy;
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> copies)
        {
            GameObject copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            copy.active = source.active;
            map[source] = copy;
            map[source.transform] = copy.transform;
            if (parent != null) copy.transform.SetParent(parent, false);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.components)
            {
                if (component is Transform || component.destroyed) continue;
                Component clone = (Component)component.ShallowCopy();
                clone.owner = copy;
                MonoBehaviour behaviour = clone as MonoBehaviour;
                if (behaviour != null) { behaviour.awoken = false; behaviour.started = false; behaviour.onEnableCalled = false; }
                copy.components.Add(clone);
                map[component] = clone;
                copies.Add(clone);
            }
            foreach (Transform child in source.transform.children) CopyTree(child.gameObject, copy.transform, map, copies);
            return copy;
        }

        private static void Remap(Component component, Dictionary<Object, Object> map)
        {
            for (Type t = component.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(component);
                    Object target = value as Object;
                    Object mapped;
                    if (!ReferenceEquals(target, null) && map.TryGetValue(target, out mapped)) field.SetValue(component, mapped);
                    Array array = value as Array;
                    // Only fields that hold an Object, or an array of Objects, are pointed at the
                    // copies. A List of Objects keeps naming the originals, whereas Unity's
                    // Instantiate remaps serialized lists as well.
                    if (array == null || !typeof(Object).IsAssignableFrom(field.FieldType.GetElementType())) continue;
                    Array remapped = (Array)array.Clone();
                    for (int i = 0; i < array.Length; ++i)
                    {
                        Object element = array.GetValue(i) as Object;
                        if (!ReferenceEquals(element, null) && map.TryGetValue(element, out mapped)) remapped.SetValue(mapped, i);
                    }
                    field.SetValue(component, remapped);
                }
            }
        }
    }
}
