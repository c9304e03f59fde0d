/*
 * Custom-shape settings plus a settable instance reference of type Object.
 */
using UnityEngine;

namespace CrazyMinnow.SALSA
{
    public class RandomEyesCustomShapeStatus : RandomEyesCustomShape
    {
        public Object instance { get; set; }
    }
}
