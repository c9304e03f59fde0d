// Plain stand-in for the Unity engine: not Unity, only what this project's scripts, example and tests call.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Base of all engine objects. As in Unity, a component that is on no GameObject counts as
    /// null for <c>if (obj)</c>, <c>!obj</c> and <c>==</c>.
    /// </summary>
    public class Object
    {
        public virtual string name { get; set; } = "";

        /// <summary>
        /// False for an object that the engine does not hold, which Unity treats as null.
        /// </summary>
        internal virtual bool IsAlive()
        {
            return true;
        }

        static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || !obj.IsAlive();
        }

        public static implicit operator bool(Object obj)
        {
            return !IsNull(obj);
        }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
            {
                return IsNull(a) && IsNull(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object obj && this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    } // End Object
}
