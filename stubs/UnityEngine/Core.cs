// Stand-in for the Unity engine's object model and player loop: GameObjects with components, the
// magic methods (Awake, OnEnable, Start, Update, OnDestroy) called by name, coroutines and
// simulated time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Clones the GameObject with its components' serialized fields, then wakes the clones.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var clone = new GameObject(original.name + "(Clone)");
            clone.transform.SetParent(parent);
            // Only the root is cloned, where Unity clones the whole hierarchy with its children;
            // and fields are copied by reference, so a list or object field is shared with the
            // original, where a Unity clone gets its own copy.
            foreach (var component in original.components.Where(c => !(c is Transform)).ToList())
                clone.AddComponent(component.GetType(), component);
            return clone;
        }

        /// <summary>
        /// Does nothing here, where Unity keeps the object through a scene load; Engine.Reset drops
        /// it with the rest.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; private set; }

        public GameObject(string name = null)
        {
            this.name = name;
            // Every object gets a RectTransform here, where Unity's new GameObject gets a plain
            // Transform.
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T), null);
        }

        internal Component AddComponent(Type type, Component source)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(required.type) == null)
                    AddComponent(required.type, null);
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            component.name = name;
            foreach (var field in Engine.SerializedFields(type))
            {
                var fieldType = field.FieldType;
                if (source != null)
                    field.SetValue(component, field.GetValue(source));
                // Unity never leaves a serialized field of a [Serializable] class null.
                else if (field.GetValue(component) == null && fieldType.IsClass && fieldType.IsDefined(typeof(SerializableAttribute), false)
                    && !fieldType.FullName.StartsWith("System.") && !typeof(Object).IsAssignableFrom(fieldType))
                    field.SetValue(component, Activator.CreateInstance(fieldType));
            }
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.Call(behaviour, "Awake");
                Engine.Call(behaviour, "OnEnable");
                Engine.starting.Add(behaviour);
            }
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            return components.OfType<T>().FirstOrDefault();
        }

        internal Component GetComponent(Type type)
        {
            return components.FirstOrDefault(type.IsInstanceOfType);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform parent;

        internal void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }

        public void SetAsFirstSibling()
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Insert(0, this);
        }
    }

    public class RectTransform : Transform
    {
    }

    public class Behaviour : Component
    {
    }

    public class ScriptableObject : Object
    {
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartRoutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            // Only a parameterless method is found; an unknown name throws NullReferenceException
            // here, where Unity logs that the coroutine could not be started.
            return Engine.StartRoutine(this, (IEnumerator)Engine.Find(GetType(), methodName).Invoke(this, null), methodName);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var coroutine in Engine.routines)
                if (routine != null && coroutine.owner == this && coroutine.root == routine)
                    coroutine.done = true;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var coroutine in Engine.routines)
                if (coroutine.owner == this && coroutine.method == methodName)
                    coroutine.done = true;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string method;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Func<bool> ready = () => true;
        internal bool done;
    }

    /// <summary>
    /// The stand-in's own driver. Run plays frames of simulated time (FrameSeconds each), Reset
    /// drops the scene (calling its behaviours' OnDestroy), the time and the loaded PlayerPrefs as
    /// a new start of the program would, and DataRoot holds persistentDataPath and
    /// temporaryCachePath.
    /// </summary>
    public static class Engine
    {
        public const float FrameSeconds = 0.1f;

        public static string DataRoot = Path.Combine(Path.GetTempPath(), "DriftwoodIsland");

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> starting = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();

        public static void Run(float seconds)
        {
            for (int frames = (int)Math.Round(seconds / FrameSeconds); frames > 0; frames--)
                Frame();
        }

        public static void Reset()
        {
            // Only OnDestroy is called here, where Unity calls OnDisable before it.
            foreach (var behaviour in Behaviours())
                Call(behaviour, "OnDestroy");
            objects.Clear();
            starting.Clear();
            routines.Clear();
            Time.time = 0f;
            Time.frameCount = 0;
            PlayerPrefs.prefs = null;
        }

        /// <summary>
        /// Sets a serialized field as the inspector does.
        /// </summary>
        public static void SetField(Object target, string field, object value)
        {
            SerializedFields(target.GetType()).First(f => f.Name == field).SetValue(target, value);
        }

        static void Frame()
        {
            var routinesThisFrame = routines.ToList();
            Time.frameCount++;
            Time.time += FrameSeconds;
            var toStart = starting.ToList();
            starting.Clear();
            foreach (var behaviour in toStart)
                if (Call(behaviour, "Start") is IEnumerator routine)
                    behaviour.StartCoroutine(routine);
            foreach (var behaviour in Behaviours())
                if (!starting.Contains(behaviour))
                    Call(behaviour, "Update");
            foreach (var coroutine in routinesThisFrame)
                if (!coroutine.done && coroutine.ready())
                    Advance(coroutine);
            routines.RemoveAll(c => c.done);
        }

        static List<MonoBehaviour> Behaviours()
        {
            return objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            var coroutine = new Coroutine { owner = owner, root = routine, method = method };
            coroutine.stack.Push(routine);
            // A behaviour of a scene that Reset dropped runs no more coroutines.
            coroutine.done = !objects.Contains(owner.gameObject);
            routines.Add(coroutine);
            if (!coroutine.done)
                Advance(coroutine);
            return coroutine;
        }

        static void Advance(Coroutine coroutine)
        {
            try
            {
                while (coroutine.stack.Count > 0)
                {
                    var top = coroutine.stack.Peek();
                    if (!top.MoveNext())
                    {
                        coroutine.stack.Pop();
                        continue;
                    }
                    switch (top.Current)
                    {
                        case IEnumerator nested:
                            coroutine.stack.Push(nested);
                            continue;
                        case WaitForSeconds wait:
                            float until = Time.time + wait.seconds;
                            coroutine.ready = () => Time.time >= until - 0.0001f;
                            return;
                        case WaitUntil wait:
                            coroutine.ready = wait.predicate;
                            return;
                        case Coroutine other:
                            coroutine.ready = () => other.done;
                            return;
                        default:
                            coroutine.ready = () => true;
                            return;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            coroutine.done = true;
        }

        internal static object Call(object target, string method)
        {
            try
            {
                return Find(target.GetType(), method)?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static MethodInfo Find(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null) return method;
            }
            return null;
        }

        /// <summary>
        /// Unity's rule: public fields that are not [NonSerialized], and [SerializeField] fields.
        /// </summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            // Any field type passes, readonly ones too; Unity skips readonly fields and types it
            // cannot serialize, such as Dictionary, so Instantiate here copies fields a Unity
            // clone would leave at their initial value.
            for (; type != null && type != typeof(object); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.IsPublic && !field.IsNotSerialized || field.IsDefined(typeof(SerializeField), false))
                        yield return field;
        }
    }
}
