/*
 * Holds one look direction: nine gaze positions forming a three-by-three grid, then Blink.
 */
namespace CrazyMinnow.SALSA
{
	public class RandomEyesLook
	{
        public enum Position
        {
            UpRight,
            Up,
            UpLeft,
            Right,
            Forward,
            Left,
            DownRight,
            Down,
            DownLeft,
            Blink
        };
        public Position position;
    }
}
