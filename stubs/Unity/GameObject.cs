// Stand-in for UnityEngine's GameObject: a named, activatable list of components with a Transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        /// <summary>Every GameObject made and not yet destroyed.</summary>
        internal static readonly List<GameObject> s_live = new List<GameObject>();

        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        private bool _active = true;

        /// <summary>MonoBehaviours added while the object was inactive: their Awake waits for SetActive(true).</summary>
        internal readonly List<Component> _pendingAwake = new List<Component>();

        public GameObject()
            : this("New Game Object")
        {
        }

        public GameObject(string name)
            : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            s_live.Add(this);
            Type transformType = typeof(Transform);
            foreach (Type t in components)
            {
                if (typeof(Transform).IsAssignableFrom(t))
                {
                    transformType = t;
                }
            }
            _transform = (Transform)Attach(transformType);
            foreach (Type t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t))
                {
                    AddComponent(t);
                }
            }
        }

        /// <summary>An empty shell for Instantiate: name, flags, no components.</summary>
        internal GameObject(GameObject source)
        {
            name = source.name;
            _active = source._active;
            layer = source.layer;
            s_live.Add(this);
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public int layer { get; set; }

        public bool activeSelf
        {
            get { return _active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                return _active && (_transform?.parent is null || _transform.parent.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            // Only the flag and any pending Awake calls follow from this; Unity also sends
            // OnEnable or OnDisable to enabled behaviours in the hierarchy it switches, which this
            // stub never does.
            _active = value;
            if (value && activeInHierarchy)
            {
                RunPendingAwake(this);
            }
        }

        private static void RunPendingAwake(GameObject go)
        {
            if (!go._active)
            {
                return;
            }
            Component[] pending = go._pendingAwake.ToArray();
            go._pendingAwake.Clear();
            foreach (Component c in pending)
            {
                CallMessage(c, "Awake");
            }
            foreach (Transform child in go._transform._children.ToArray())
            {
                RunPendingAwake(child.gameObject);
            }
        }

        private Component Attach(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            _components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return componentType.IsInstanceOfType(_transform) ? _transform : ReplaceTransform(componentType);
            }
            Component c = Attach(componentType);
            if (c is MonoBehaviour && activeInHierarchy)
            {
                // Only Awake is sent here; Unity also calls OnEnable on an enabled behaviour right
                // after Awake and later Start, neither of which this stub calls.
                CallMessage(c, "Awake");
            }
            else if (c is MonoBehaviour)
            {
                _pendingAwake.Add(c);
            }
            return c;
        }

        /// <summary>Adding a RectTransform swaps it in for the plain Transform, keeping the hierarchy.</summary>
        private Transform ReplaceTransform(Type type)
        {
            Transform old = _transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t._gameObject = this;
            t._parent = old._parent;
            t._children = old._children;
            t.localPosition = old.localPosition;
            t.localRotation = old.localRotation;
            t.localScale = old.localScale;
            if (t._parent is not null)
            {
                t._parent._children[t._parent._children.IndexOf(old)] = t;
            }
            foreach (Transform child in t._children)
            {
                child._parent = t;
            }
            _components[_components.IndexOf(old)] = t;
            _transform = t;
            old._destroyed = true;
            return t;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in _components)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; t is not null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found is not null)
                {
                    return found;
                }
            }
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        /// <summary>This object and its descendants, depth first; without includeInactive, subtrees switched off are skipped.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go._active)
            {
                return;
            }
            foreach (Component c in go._components)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            foreach (Transform child in go._transform._children)
            {
                Collect(child.gameObject, includeInactive, found);
            }
        }
    }
}
