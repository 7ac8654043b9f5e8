/*
 * Online menu choices: host a game or find one.
 */
namespace BalloonCars
{
    public enum OnlineItems
    {
        HostGame,
        FindGame
    }
}
