// Plain stand-in for the Unity engine: not Unity, only what this project's scripts, example and tests call.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// A scene object: a transform and the components added to it.
    /// </summary>
    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();

        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
        }

        /// <summary>
        /// Adds a component as the editor does when a user adds one: missing [RequireComponent]
        /// types first, then null serializable fields filled as Unity's serializer fills them,
        /// then Reset.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            return (T)AddComponent(typeof(T));
        }

        Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(required.type) == null)
                {
                    AddComponent(required.type);
                }
            }

            Component component = Attach((Component)Activator.CreateInstance(type));
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type fieldType = field.FieldType;
                if (field.GetValue(component) != null)
                {
                    continue;
                }
                if (fieldType == typeof(string))
                {
                    field.SetValue(component, "");
                }
                else if (fieldType.IsArray)
                {
                    field.SetValue(component, Array.CreateInstance(fieldType.GetElementType(), 0));
                }
                else if (fieldType.IsClass && fieldType.IsDefined(typeof(SerializableAttribute), false))
                {
                    field.SetValue(component, Activator.CreateInstance(fieldType));
                }
            }
            SceneLoop.Add(component);
            SceneLoop.Call(component, "Reset", null);
            return component;
        }

        Component Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        Component GetComponent(Type type)
        {
            return components.Find(type.IsInstanceOfType);
        }

        /// <summary>
        /// Calls the named method, public or not, on each MonoBehaviour of this object; those
        /// without it are skipped.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            foreach (Component component in components.ToArray())
            {
                if (component is MonoBehaviour)
                {
                    SceneLoop.Call(component, methodName, value);
                }
            }
        }

        /// <summary>
        /// SendMessage on this object and on all of its descendants.
        /// </summary>
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            SendMessage(methodName, value, options);
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.BroadcastMessage(methodName, value, options);
            }
        }
    } // End GameObject
}
