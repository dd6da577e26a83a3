// Stand-in for the game engine (UnityEngine): a scene of objects and their components, with only
// what the plug-in and the game's stand-in call. Not the engine; no rendering, frames or physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None,
    }

    public class Object
    {
        public string name;

        /// <summary>False for null, as the engine's is for a missing object.</summary>
        public static implicit operator bool(Object value) => value != null;

        /// <summary>The components of type T on the objects in the scene; prefabs are not in it.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            GameObject.Scene.SelectMany(gameObject => gameObject.Components).OfType<T>().ToArray();

        /// <summary>
        /// Puts a copy of the prefab into the scene: each component's fields are copied, lists as
        /// new lists so the copy never changes the prefab, and then each component wakes.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            var copy = new GameObject(original.name);
            foreach (var component in original.Components)
            {
                var clone = copy.Attach((Component)Activator.CreateInstance(component.GetType(), true));
                for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = field.GetValue(component);
                        field.SetValue(clone, value is IList ? Activator.CreateInstance(field.FieldType, value) : value);
                    }
            }
            copy.Components.ForEach(copy.Wake);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        readonly bool prefab;

        public GameObject(string name) : this(name, false)
        {
        }

        /// <summary>A prefab stays out of the scene, and its components never wake.</summary>
        internal GameObject(string name, bool prefab)
        {
            this.name = name;
            this.prefab = prefab;
            if (!prefab)
                Scene.Add(this);
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Attach((Component)Activator.CreateInstance(typeof(T), true));
            Wake(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => Components.OfType<T>().FirstOrDefault();

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            Components.Add(component);
            return component;
        }

        /// <summary>Runs the component's own Awake, public or not, as the engine does.</summary>
        internal void Wake(Component component)
        {
            if (!prefab)
                component.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
        }
    }

    public static class Mathf
    {
        public static int RoundToInt(float value) => (int)Math.Round(value);
    }
}
