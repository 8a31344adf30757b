// Stand-in for the Unity engine: scene objects and their components, with the messages that
// Unity sends by name (Awake, OnEnable, Start, Update, OnGUI, OnDisable, OnDestroy, SendMessage).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        internal bool destroyed_;

        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (obj == null || obj.destroyed_)
            {
                return;
            }
            obj.destroyed_ = true;
            GameObject game_object = obj as GameObject;
            if (game_object != null)
            {
                foreach (Component component in game_object.components_.ToArray())
                {
                    game_object.destroy_component(component);
                }
                GameObject.scene_.Remove(game_object);
                return;
            }
            Component own = obj as Component;
            if (own != null)
            {
                own.gameObject.destroy_component(own);
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene_ = new List<GameObject>();
        internal readonly List<Component> components_ = new List<Component>();
        private bool active_ = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components_.Add(transform);
            scene_.Add(this);
        }

        public Transform transform { get; private set; }

        public bool activeSelf
        {
            get { return active_; }
        }

        public static GameObject Find(string name)
        {
            return scene_.Find(o => o.active_ && o.name == name);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components_.Add(component);
            if (active_)
            {
                PlayerLoop.wake(component as MonoBehaviour);
            }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in components_)
            {
                if (component is T)
                {
                    return (T)component;
                }
            }
            return null;
        }

        public void SetActive(bool value)
        {
            if (active_ == value)
            {
                return;
            }
            active_ = value;
            foreach (Component component in components_.ToArray())
            {
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour == null)
                {
                    continue;
                }
                if (value)
                {
                    PlayerLoop.wake(behaviour);
                }
                else if (behaviour.enabled)
                {
                    PlayerLoop.stop_coroutines(behaviour);
                    PlayerLoop.send(behaviour, "OnDisable");
                }
            }
        }

        public void SendMessage(string methodName, object value)
        {
            foreach (Component component in components_.ToArray())
            {
                if (component is MonoBehaviour)
                {
                    PlayerLoop.send(component, methodName, value);
                }
            }
        }

        internal void destroy_component(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                PlayerLoop.stop_coroutines(behaviour);
                if (active_ && behaviour.enabled && behaviour.awoken_)
                {
                    PlayerLoop.send(behaviour, "OnDisable");
                }
                if (behaviour.awoken_)
                {
                    PlayerLoop.send(behaviour, "OnDestroy");
                }
            }
            component.destroyed_ = true;
            components_.Remove(component);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Renderer renderer
        {
            get { return gameObject.GetComponent<Renderer>(); }
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition { get; set; }
    }

    public class Behaviour : Component
    {
        private bool enabled_ = true;

        public bool enabled
        {
            get { return enabled_; }
            set
            {
                if (enabled_ == value)
                {
                    return;
                }
                enabled_ = value;
                MonoBehaviour behaviour = this as MonoBehaviour;
                if (behaviour == null || gameObject == null || !gameObject.activeSelf || !behaviour.awoken_)
                {
                    return;
                }
                if (!value)
                {
                    PlayerLoop.stop_coroutines(behaviour);
                }
                PlayerLoop.send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken_;
        internal bool started_;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return PlayerLoop.start_coroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            PlayerLoop.stop_coroutine(routine);
        }
    }
}
