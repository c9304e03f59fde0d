// Plain stand-in for the Unity engine: not Unity, only what this project's scripts, example and tests call.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A part of a GameObject. One made with <c>new</c> is on no GameObject and counts as null.
    /// </summary>
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner.transform; }
        }

        public override string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        internal override bool IsAlive()
        {
            return !ReferenceEquals(owner, null);
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }
    } // End Component

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    } // End Behaviour

    /// <summary>
    /// Base of the scripts; their lifecycle methods are called by name from SceneLoop.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Runs the routine to its first yield at once; SceneLoop resumes it.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            SceneLoop.StartRoutine(this, routine);
        }

        /// <summary>
        /// Stops this behaviour's running coroutines made by the iterator method of that name.
        /// </summary>
        public void StopCoroutine(string methodName)
        {
            SceneLoop.StopRoutines(this, methodName);
        }
    } // End MonoBehaviour

    /// <summary>
    /// Position and scale in a parent hierarchy; there is no rotation.
    /// </summary>
    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        Vector3 lossyScale
        {
            get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
        }

        public Vector3 position
        {
            get
            {
                if (parentTransform == null)
                {
                    return localPosition;
                }
                return parentTransform.position + Vector3.Scale(parentTransform.lossyScale, localPosition);
            }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        /// <summary>
        /// Setting the parent keeps the world position.
        /// </summary>
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 world = position;
                if (parentTransform != null)
                {
                    parentTransform.children.Remove(this);
                }
                parentTransform = value;
                if (value != null)
                {
                    value.children.Add(this);
                }
                position = world;
            }
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 offset = point - position;
            Vector3 scale = lossyScale;
            return new Vector3(offset.x / scale.x, offset.y / scale.y, offset.z / scale.z);
        }
    } // End Transform
}
