/*
 * Component that draws the RandomEyesGizmo icon at its object's position in the Scene view
 * whenever showGizmo is true.
 */
using UnityEngine;

namespace CrazyMinnow.SALSA
{
    public class RandomEyes3DGizmo : MonoBehaviour
    {
        public static RandomEyes3DGizmo instance;
        public bool showGizmo = true;

        void OnDrawGizmos()
        {
            if (showGizmo)
            {
                // The final true lets the icon scale with camera distance.
                Gizmos.DrawIcon(transform.position, "RandomEyesGizmo", true);
            }
        } // EndOnDrawGizmos
    } // End RandomEyes3DGizmo Class
}
