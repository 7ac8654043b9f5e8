/*
 * Splash screen stages: showing the logo, then ending.
 */
namespace BalloonCars
{
    public enum SplashStage
    {
        Logo,
        EndSplash,
    }
}
