// Stand-in for the Unity engine's objects: GameObject, its components and scripts, and the
// transform tree that holds a scene. Only what the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>Clones a GameObject with its children and components (field values copied).</summary>
        public static GameObject Instantiate(GameObject original)
        {
            GameObject copy = original.Clone();
            Engine.Wake(copy);
            return copy;
        }

        /// <summary>
        /// Acts at once and only on a GameObject. A component passed in is left in place, where
        /// Unity removes it, and Unity puts off removing an object until the frame ends.
        /// </summary>
        public static void Destroy(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go != null)
            {
                go.transform.parent = null;
                Engine.roots.Remove(go.transform);
                go.destroyed = true;
            }
        }
    }

    public class GameObject : Object
    {
        List<Component> components = new List<Component>();
        internal bool destroyed;
        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            activeSelf = true;
            Add(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            Engine.roots.Add(transform);
            foreach (Type type in types.Where(t => t != typeof(RectTransform)))
            {
                Add((Component)Activator.CreateInstance(type, true));
            }
        }

        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        void Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is Transform)
            {
                transform = (Transform)component;
            }
        }

        internal GameObject Clone()
        {
            GameObject copy = (GameObject)MemberwiseClone();
            copy.name = name + "(Clone)";
            copy.components = new List<Component>();
            foreach (Component component in components)
            {
                copy.Add(component.Copy());
            }
            Engine.roots.Add(copy.transform);
            foreach (Transform child in transform.children)
            {
                child.gameObject.Clone().transform.parent = copy.transform;
            }
            return copy;
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            Engine.Wake(this);
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return Engine.Walk(transform).Select(go => go.GetComponent<T>()).FirstOrDefault(found => found != null);
        }

        /// <summary>Calls the method of that name on each script of this object, as Unity's messages do.</summary>
        public void SendMessage(string methodName)
        {
            // When no script has the method, nothing happens here; Unity by default logs an error
            // when no receiver is found.
            foreach (MonoBehaviour script in GetComponents<MonoBehaviour>())
            {
                Engine.Call(script, methodName);
            }
        }

        /// <summary>Finds an active object by name.</summary>
        public static GameObject Find(string name)
        {
            // Only an exact name matches; Unity also accepts a path with '/' through the
            // hierarchy.
            return Engine.All().FirstOrDefault(go => go.name == name);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        internal virtual Component Copy()
        {
            return (Component)MemberwiseClone();
        }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        internal override Component Copy()
        {
            MonoBehaviour copy = (MonoBehaviour)base.Copy();
            copy.awoken = copy.started = false;
            return copy;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            if (coroutine.Step())
            {
                Engine.coroutines.Add(coroutine);
            }
            return coroutine;
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);

        internal override Component Copy()
        {
            Transform copy = (Transform)base.Copy();
            copy.children = new List<Transform>();
            copy.parentTransform = null;
            return copy;
        }

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                (parentTransform == null ? Engine.roots : parentTransform.children).Remove(this);
                parentTransform = value;
                (value == null ? Engine.roots : value.children).Add(this);
            }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }
    }

    public class RectTransform : Transform
    {
    }
}
