/*
 * Top-level modes the game switches between, from splash screen to upsell.
 */
namespace BalloonCars
{
    enum EGameState
    {
        SPLASH,
        MENU,
        LOBBY,
        ONLINELOBBY,
        FINDGAMES,
        GAME,
        ONLINEGAME,
        CREDITS,
        UPSELL,
    }
}
