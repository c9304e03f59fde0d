// Plain stand-in for the Unity engine: not Unity, only what this project's scripts, example and tests call.
using System;

namespace UnityEngine
{
    /// <summary>
    /// An inspector slider's bounds; nothing enforces them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    } // End RangeAttribute

    [AttributeUsage(AttributeTargets.Class)]
    public class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    } // End AddComponentMenu

    /// <summary>
    /// GameObject.AddComponent adds this type first when the object lacks it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type requiredComponent)
        {
            type = requiredComponent;
        }
    } // End RequireComponent

    public enum SendMessageOptions
    {
        DontRequireReceiver
    }

    public enum FFTWindow
    {
        Blackman
    }

    /// <summary>
    /// Yielded by a coroutine to wait this many seconds of scaled time.
    /// </summary>
    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    } // End WaitForSeconds
}
