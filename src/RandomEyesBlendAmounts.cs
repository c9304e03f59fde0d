/*
 * Serializable set of four look-direction amounts and one blink amount.
 */
using UnityEngine;

namespace CrazyMinnow.SALSA
{
    [System.Serializable]
	public class RandomEyesBlendAmounts
	{
        public float lookUp;
        public float lookDown;
        public float lookLeft;
        public float lookRight;
        public float blink;
	}
}
