// Stand-in for the Unity engine's scripting core (UnityEngine): objects, components, a transform
// tree, MonoBehaviour messages, coroutines and frames, so that the plugin runs without the engine.
// Nothing is rendered and nothing is laid out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        internal bool Destroyed;

        public Object()
        {
            Live.Add(this);
        }

        public string name { get; set; }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
                obj.Destroy();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // There are no scene loads here, so every object is kept already.
        }

        /// <summary>
        /// Gives the first live component on an active object, in creation order; Unity does not
        /// promise which match it returns.
        /// </summary>
        public static T FindAnyObjectByType<T>() where T : Object
        {
            return Live.OfType<T>().FirstOrDefault(o => o is Component c && c.gameObject.activeInHierarchy);
        }

        internal virtual void Destroy()
        {
            Destroyed = true;
            Live.Remove(this);
        }

        // A destroyed object compares equal to null, as the engine's objects do.
        public static bool operator ==(Object a, Object b)
        {
            bool aIsNull = ReferenceEquals(a, null) || a.Destroyed;
            bool bIsNull = ReferenceEquals(b, null) || b.Destroyed;
            return aIsNull || bIsNull ? aIsNull && bIsNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && Destroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new RectTransform();
            Attach(transform);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Matches the name alone; Unity's GameObject.Find also takes a path with slashes.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Live.OfType<GameObject>().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        /// <summary>
        /// Only sets the flag; Unity also sends OnEnable or OnDisable to the object's behaviours.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            // Every object's transform is a RectTransform, and it is the only one.
            if (transform is T own)
                return own;
            var component = new T();
            Attach(component);
            // Awake runs here even on an inactive object, and OnEnable is never sent; Unity puts
            // off Awake until the object is active.
            if (component is MonoBehaviour behaviour)
                EngineLoop.Send(behaviour, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return Components.OfType<T>().FirstOrDefault();
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            Components.Add(component);
        }

        internal override void Destroy()
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
                transform.GetChild(i).gameObject.Destroy();
            transform.SetParent(null, false);
            foreach (var component in Components.ToArray())
                component.Destroy();
            base.Destroy();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        internal override void Destroy()
        {
            gameObject.Components.Remove(this);
            base.Destroy();
        }
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();

        public Transform parent { get; private set; }
        public int childCount => _children.Count;

        public Transform GetChild(int index)
        {
            return _children[index];
        }

        /// <summary>
        /// Searches direct children by name only; Unity's Transform.Find also takes a path.
        /// </summary>
        public Transform Find(string name)
        {
            return _children.FirstOrDefault(c => c.gameObject.name == name);
        }

        /// <summary>
        /// The position flag is ignored; Unity uses it to keep or reset the world position.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector2 pivot;
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
        public Vector2 offsetMin;
        public Vector2 offsetMax;
    }

    public class MonoBehaviour : Component
    {
        internal bool Started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            EngineLoop.Coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.Done = true;
        }
    }

    public sealed class Coroutine
    {
        // The routine on top runs; a routine it yields is pushed and runs to its end first.
        private readonly Stack<IEnumerator> _routines = new Stack<IEnumerator>();
        internal readonly MonoBehaviour Owner;
        internal bool Done;
        internal float WaitLeft;
        internal int SteppedInFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            _routines.Push(routine);
        }

        internal void Step()
        {
            SteppedInFrame = EngineLoop.FrameCount;
            WaitLeft = 0f;
            while (!Done && _routines.Count > 0)
            {
                IEnumerator top = _routines.Peek();
                if (!top.MoveNext())
                {
                    _routines.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    _routines.Push(nested);
                    continue;
                }
                if (top.Current is WaitForSeconds wait)
                    WaitLeft = wait.Seconds;
                return;
            }
            Done = true;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    // A yielded IEnumerator runs until its MoveNext answers false, so this one waits for its
    // predicate.
    public sealed class WaitUntil : IEnumerator
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public object Current => null;

        public bool MoveNext()
        {
            return !_predicate();
        }

        public void Reset()
        {
        }
    }

    /// <summary>
    /// Not the engine's API: the stand-in's player loop, which the host calls once a frame.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static int FrameCount;

        /// <summary>
        /// Runs one frame: Start for each active behaviour not yet started, Update on the active
        /// ones, then the coroutines that are due.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            FrameCount++;
            Time.deltaTime = deltaTime;
            foreach (var behaviour in ActiveBehaviours().Where(b => !b.Started))
            {
                behaviour.Started = true;
                Send(behaviour, "Start");
            }
            foreach (var behaviour in ActiveBehaviours())
                Send(behaviour, "Update");
            foreach (var coroutine in Coroutines.ToArray())
            {
                // A coroutine keeps running while its owner's object is inactive; Unity stops an
                // object's coroutines when it is deactivated.
                if (coroutine.Done || coroutine.Owner == null || coroutine.SteppedInFrame == FrameCount)
                    continue;
                coroutine.WaitLeft -= deltaTime;
                // A small margin keeps the sum of float frame times from missing a wait by a frame.
                if (coroutine.WaitLeft <= 0.0001f)
                    coroutine.Step();
            }
            Coroutines.RemoveAll(c => c.Done || c.Owner == null);
        }

        internal static void Send(MonoBehaviour behaviour, string message)
        {
            if (behaviour == null)
                return;
            MethodInfo method = behaviour.GetType().GetMethod(message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            method?.Invoke(behaviour, null);
        }

        private static List<MonoBehaviour> ActiveBehaviours()
        {
            return Object.Live.OfType<MonoBehaviour>().Where(b => b.gameObject.activeInHierarchy).ToList();
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        /// <summary>
        /// Writes one line to standard output; Unity writes to its log and console.
        /// </summary>
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("[Error] " + message);
        }
    }

    public static class Resources
    {
        private static Font _arial;

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (path != "Arial.ttf")
                return null;
            if (_arial == null)
                _arial = new Font { name = "Arial" };
            return _arial as T;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.Live.OfType<T>().ToArray();
        }
    }

    public class Font : Object
    {
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color green => new Color(0f, 1f, 0f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
    }

    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay
    }

    public class Canvas : MonoBehaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public enum FontStyle
    {
        Bold
    }

    public enum TextAnchor
    {
        MiddleLeft,
        MiddleCenter
    }

    public enum HorizontalWrapMode
    {
        Wrap
    }

    public enum VerticalWrapMode
    {
        Truncate
    }
}
