// Stand-in for the Unity engine: objects, components, colours, the log and the scene's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Searches only components, so FindObjectsOfType&lt;GameObject&gt;() returns an empty
        /// array here, unlike Unity, which returns the scene's GameObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => Scene.objects.SelectMany(o => o.components).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            Scene.objects.Add(this);
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        /// <summary>
        /// includeInactive is ignored, whereas Unity skips components on inactive objects when it
        /// is false.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Scene.objects.Where(o => Under(o.transform)).SelectMany(o => o.components.OfType<T>()).ToArray();

        private bool Under(Transform other) => other != null && (other == transform || Under(other.parent));
    }

    public sealed class Transform : Component
    {
        public Transform parent;
    }

    public class MonoBehaviour : Component
    {
        public bool enabled = true;
        internal bool started;

        public void StartCoroutine(IEnumerator routine) => Scene.Resume(routine);
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<(double wake, IEnumerator routine)> waiting = new List<(double, IEnumerator)>();
        private static int frames;

        /// <summary>
        /// Each frame lasts a fixed 0.01 s, unlike Unity's variable frame time.
        /// </summary>
        private static double Time => frames * 0.01;

        public static void Begin()
        {
            objects.Clear();
            waiting.Clear();
        }

        public static void Run(float seconds)
        {
            for (var end = Time + seconds - 0.005; Time < end; )
            {
                frames++;
                // Only Start is called, once per behaviour; unlike Unity, no Awake, OnEnable or
                // Update ever runs.
                foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled && !b.started))
                {
                    behaviour.started = true;
                    behaviour.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
                }
                var due = waiting.FindAll(w => w.wake <= Time);
                waiting.RemoveAll(due.Contains);
                due.ForEach(w => Resume(w.routine));
            }
        }

        internal static void Resume(IEnumerator routine)
        {
            if (routine.MoveNext())
                waiting.Add((Time + ((routine.Current as WaitForSeconds)?.seconds ?? 0), routine));
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

        public static Color white => new Color(1f, 1f, 1f, 1f);

        public override string ToString() => string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));

        public static float Max(float a, float b) => Math.Max(a, b);

        public static float Min(float a, float b) => Math.Min(a, b);
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output, unlike Unity, which writes to its own log.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public class Sprite : Object
    {
    }
}
