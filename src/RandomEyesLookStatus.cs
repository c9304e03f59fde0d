using UnityEngine;

namespace CrazyMinnow.SALSA
{
    /// <summary>
    /// Use this class when setting your params and broadcasting your 
    /// info via SendMessage to any class that wants to watch them.
    /// </summary>
    public class RandomEyesLookStatus
    {
        public Object instance { get; set; }
        /// <summary>
        /// Gaze target sent to listeners, with the speed and range to blend toward it.
        /// </summary>
        public RandomEyesLook.Position lookPosition { get; set; }
        public float blendSpeed { get; set; }
        public float rangeOfMotion { get; set; }
    } // End Class
} // End Namespace
