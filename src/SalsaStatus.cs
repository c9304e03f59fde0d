using UnityEngine;

namespace CrazyMinnow.SALSA
{
    /// <summary>
    /// Use this class when setting your params and broadcasting the info,
    /// via SendMessage, to any class that want to watch them.
    /// </summary>
    public class SalsaStatus
    {
        /// <summary>
        /// Set by the talker to itself.
        /// </summary>
        public Object instance { get; set; }
        public string talkerName { get; set; }
        public bool isTalking { get; set; }
        public string clipName { get; set; }
    } // End Class
} // End namespace
