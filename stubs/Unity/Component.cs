// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour: parts of a GameObject, reached through it.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject
        {
            get { return _gameObject; }
        }

        public Transform transform
        {
            get { return _gameObject?.transform; }
        }

        public T GetComponent<T>()
        {
            return _gameObject is null ? default : _gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return _gameObject?.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return _gameObject is null ? new T[0] : _gameObject.GetComponents<T>();
        }

        public T GetComponentInParent<T>()
        {
            return _gameObject is null ? default : _gameObject.GetComponentInParent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return _gameObject is null ? default : _gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return _gameObject is null ? new T[0] : _gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    /// <summary>A physics shape; Physics.SphereCastAll tests it as a sphere of this radius around its centre.</summary>
    public class Collider : Component
    {
        public float radius = 0.5f;
        /// <summary>The sphere's centre, relative to the object's position.</summary>
        public Vector3 center;
    }
}
