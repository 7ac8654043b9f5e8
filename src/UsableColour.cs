/*
 * Ten colours a player can be given, from black to pink.
 */
namespace BalloonCars
{
    public enum UsableColour
    {
        Black,
        White,
        Red,
        Orange,
        Yellow,
        Green,
        LightBlue,
        DarkBlue,
        Purple,
        Pink,
    }
}
