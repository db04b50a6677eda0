// Stand-in for the game engine's UnityEngine assembly, which can't be had here. It holds only the
// members that the plug-in and the example call, with plain bodies; it is not the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Every object made is kept live, so Resources can find it.
    /// </summary>
    public class Object
    {
        // The live objects, in the order they were made.
        internal static readonly List<Object> Live = new List<Object>();

        public string name;

        public Object() => Live.Add(this);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    }

    // A position only: nothing here rotates or scales.
    public class Transform
    {
        public Vector3 position;
    }

    /// <summary>
    /// Holds components. While active, a new component's Awake runs at once, as the engine does;
    /// while inactive, it runs when the object is activated.
    /// </summary>
    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        private bool active = true;

        public Transform transform { get; } = new Transform();

        public GameObject(string name) => this.name = name;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            if (active)
                Wake(component);
            return component;
        }

        public void SetActive(bool value)
        {
            active = value;
            if (active)
                components.ForEach(Wake);
        }

        // Runs the component's own Awake, private or not, once.
        private static void Wake(Component component)
        {
            if (component.awake)
                return;
            component.awake = true;
            for (Type type = component.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo awake = type.GetMethod("Awake", BindingFlags.Instance
                    | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (awake == null)
                    continue;
                awake.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
                return;
            }
        }
    }

    public class Component : Object
    {
        // Whether Awake has run.
        internal bool awake;

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component
    {
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }
}
