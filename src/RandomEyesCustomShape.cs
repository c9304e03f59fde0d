/*
 * Serializable settings for one custom blendshape: its index and name, blend speed, range of
 * motion and three on/off flags.
 */
using UnityEngine;

namespace CrazyMinnow.SALSA
{
    [System.Serializable]
	public class RandomEyesCustomShape
	{
        public int shapeIndex;
        public string shapeName = "";
        public float blendSpeed = 5f;
        /// <summary>
        /// The range only bounds the Inspector slider, not values set from code.
        /// </summary>
        [Range(0, 100)]
        public float rangeOfMotion = 100;
        public bool overrideOn = false;
        public bool notRandom = false;
        public bool isOn = false;
    }
}
