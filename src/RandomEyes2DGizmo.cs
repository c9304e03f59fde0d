/*
 * Component whose only member is a static field typed as RandomEyes3DGizmo.
 */
using UnityEngine;

namespace CrazyMinnow.SALSA
{
	public class RandomEyes2DGizmo : MonoBehaviour
	{
        public static RandomEyes3DGizmo instance;
    }
}
