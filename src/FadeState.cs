/*
 * Direction of a screen fade: fading out or fading in.
 */
namespace BalloonCars
{
    enum FadeState
    {
        FadeOut,
        FadeIn,
    }
}
