/*
 * Salsa3D copies its small, medium and large mouth weights here each frame before applying them.
 */
namespace CrazyMinnow.SALSA
{
    [System.Serializable]
	public class SalsaBlendAmounts
	{
        public float saySmall;
        public float sayMedium;
        public float sayLarge;
	}
}
