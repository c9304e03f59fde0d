using UnityEngine;

namespace CrazyMinnow.SALSA
{
	public class SalsaUtility
	{
        /// <summary>
        /// Returns the specified Texture2D resource from the Unity resources folder.
        /// </summary>
        /// <param name="resourceName">Unity resource name.</param>
        /// <returns>Texture2D</returns>
        public static Texture2D LoadResource(string resourceName)
        {
            // Returns null when nothing by that name is under a Resources folder.
            return (Texture2D)Resources.Load(resourceName);
        } // end LoadResource

        public enum BlendDirection
        {
            Increment,
            Decrement
        }
        /// <summary>
        /// Unused by the static helpers, which take the direction as a parameter.
        /// </summary>
        public BlendDirection blendType;

        /// <summary>
        /// Calculates the blend amount while respecting range of motion.
        /// </summary>
        /// <param name="currentVal">The current blendshape value.</param>
        /// <param name="blendSpeed">Speed of the blend.</param>
        /// <param name="rangeOfMotion">Range of motion.</param>
        /// <param name="blendDirection">Type of blend to perform.</param>
        /// <returns>Blended value.</returns>
        public static float LerpRangeOfMotion(float currentVal, float blendSpeed, float rangeOfMotion, BlendDirection blendDirection)
        {
            float nextVal = currentVal;

            // enforce 100% blendshape range
            nextVal = ClampValue(nextVal, 100);

            // if current value is greater than targeted rangeOfMotion, must prevent backwards 'bounce' by simply decreasing the value
            if (nextVal > rangeOfMotion) nextVal -= blendSpeed;
            else
            {
                if (blendDirection == BlendDirection.Increment) nextVal += blendSpeed;
                if (blendDirection == BlendDirection.Decrement) nextVal -= blendSpeed;
                // still enforce range within ranges: 0 - 100 and 0 - rangeOfMotion
                nextVal = ClampValue(nextVal, rangeOfMotion);
            }
            return nextVal;
        } // end LerpRangeOfMotion

        /// <summary>
        /// Calculates the blend amount while respecting range of motion.
        /// </summary>
        public static float Lerp3DEyeTracking(float currentVal, float targetVal, float blendSpeed)
        {
            float nextVal = currentVal;
            float max = currentVal > targetVal ? currentVal : targetVal;

            // enforce 100% blendshape range
            nextVal = ClampValue(nextVal, 100);
            
            // do the blend, a step down stopping at the target
            if(targetVal > nextVal) nextVal += blendSpeed;
            else if (targetVal < nextVal) nextVal = ClampValueMinMax(nextVal - blendSpeed, targetVal, 100);

            // still enforce range within ranges: 0 - 100 and 0 - rangeOfMotion
            nextVal = ClampValue(nextVal, max);
            return nextVal;
        } // end Lerp3DEyeTracking

        /// <summary>
        /// Calculates the blend amount while respecting range of motion.
        /// </summary>
        public static Vector3 Lerp2DEyeTracking(Vector3 currentPosition, Vector3 newPosition, float blendSpeed)
        {
            // blendSpeed 20 jumps straight to newPosition; above 20 the factor is clamped to 1.
            return Vector3.Lerp(currentPosition, newPosition, blendSpeed/20);
        } // end Lerp2DEyeTracking

        /// <summary>
        /// Enforces 0 - 100 ranges, and 0 - rangeOfMotion ranges.
        /// </summary>
        /// <param name="currentVal">The current blendshape value.</param>
        /// <param name="rangeOfMotion">Range of motion.</param>
        /// <returns>Clamped try value.</returns>
        public static float ClampValue(float currentVal, float rangeOfMotion)
        {
            // With a negative rangeOfMotion, a currentVal of 0 or more gives rangeOfMotion itself,
            // since Mathf.Clamp checks the lower bound first.
            return Mathf.Clamp(currentVal, 0, rangeOfMotion);
        } // end ClampValue

        public static float ClampValueMinMax(float currentVal, float min, float max)
        {
            return Mathf.Clamp(currentVal, min, max);
        } // end ClampValueMinMax
    }
}
