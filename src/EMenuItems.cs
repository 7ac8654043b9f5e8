/*
 * Entries of the main menu, ending with the purchase option.
 */
namespace BalloonCars
{
    public enum EMenuItems
    {
        SetupGame,
        Multiplayer,
        HowToPlay,
        Credits,
        Quit,
        Purchase,
    }
}
