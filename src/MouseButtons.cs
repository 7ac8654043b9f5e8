/*
 * Mouse buttons: left, middle, right, and the two extra buttons.
 */
namespace BalloonCars
{
    public enum MouseButtons
    {
        LeftButton,
        MiddleButton,
        RightButton,
        XButton1,
        XButton2
    }
}
