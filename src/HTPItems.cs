/*
 * Pages in HTPItems: one controls page and three gameplay pages.
 */
namespace BalloonCars
{
    public enum HTPItems
    {
        Controls,
        Gameplay1,
        Gameplay2,
        Gameplay3
    }
}
