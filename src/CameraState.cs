/*
 * Camera phases: round intro, zoom out, in game, then zoom in.
 */
namespace BalloonCars
{
    public enum CameraState
    {
        RoundIntro,
        ZoomOut,
        Game,
        ZoomIn
    }
}
