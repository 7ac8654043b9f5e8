/*
 * Pause menu choices: resume play or quit.
 */
namespace BalloonCars
{
    public enum EPauseMenuItems
    {
        Resume,
        Quit
    }
}
