// Stand-in for the Unity engine: objects that can be destroyed (and then compare equal to null), game objects
// that hold components, are (de)activated and pass messages to their components, and the scene manager's
// scene change event.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Calls take effect at once here: Destroy and LoadScene act inside the call, where Unity
    /// defers both to a later frame.
    /// </summary>
    public class Object
    {
        private bool destroyed;

        public string name { get; set; }

        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class Component : Object
    {
    }

    public class MonoBehaviour : Component
    {
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
        }

        // Without parents, an object is active in the hierarchy when it is active itself.
        public bool activeInHierarchy => active;

        public void SetActive(bool value)
        {
            active = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            components.Add(component);
            // Only Awake is called here; Unity also calls OnEnable, and Start before the first
            // Update.
            Call(component, "Awake");
            return component;
        }

        public void SendMessage(string methodName)
        {
            foreach (Component component in components.ToArray())
                Call(component, methodName);
        }

        private static void Call(Component component, string methodName)
        {
            MethodInfo m = component.GetType().GetMethod(methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            m?.Invoke(component, null);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene active;

        public static event Action<Scene, Scene> activeSceneChanged;

        public static void LoadScene(string sceneName)
        {
            Scene old = active;
            active = new Scene { name = sceneName };
            activeSceneChanged?.Invoke(old, active);
        }
    }
}
