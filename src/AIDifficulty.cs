/*
 * Four difficulty levels for computer-controlled players, from Easy to Extreme.
 */
namespace BalloonCars
{
    public enum AIDifficulty
    {
        Easy,
        Medium,
        Hard,
        Extreme
    }
}
