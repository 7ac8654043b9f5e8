/*
 * Follows the trial lobby's sign-in from the menu: pad One opens the lobby with no profile signed
 * in, dismisses the sign-in box, then joins with the profile the next A signs in. Pad Two is then
 * connected, and its A gets a Locked box that only pad Two can dismiss, and it leaves no profile
 * and no seat.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BalloonCars.Tests
{
    public class GamerServicesTests
    {
        [Fact]
        public void InTheTrialLobbyPadOneSignsInAndJoinsAndPadTwoIsLockedOut()
        {
            using (BalloonCars game = Driver.AtMenu())
            {
                game.Press(PlayerIndex.One, Buttons.A);
                game.TickUntil(() => game.State() == EGameState.LOBBY);

                // Nobody is signed in: the lobby opens with a box asking for a profile.
                Assert.True(Guide.IsVisible);
                // This A only dismisses the box; no one has joined yet.
                game.Press(PlayerIndex.One, Buttons.A);
                Assert.False(Guide.IsVisible);
                Assert.Empty(GameManager.instance.playerList);

                game.Press(PlayerIndex.One, Buttons.A);
                Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.One]);
                Assert.Same(Gamer.SignedInGamers[PlayerIndex.One], GameManager.instance.GetPlayer(PlayerIndex.One).gamer);

                // Connects pad Two with no buttons held, so its next A is a fresh press.
                Driver.Hold(PlayerIndex.Two);
                game.Press(PlayerIndex.Two, Buttons.A);
                Assert.Equal("Locked", Guide.MessageBoxTitle);

                // Pad One's A leaves the Locked box up, so only the pad that opened it can dismiss
                // it.
                game.Press(PlayerIndex.One, Buttons.A);
                Assert.Equal("Locked", Guide.MessageBoxTitle);

                game.Press(PlayerIndex.Two, Buttons.A);
                Assert.False(Guide.IsVisible);
                Assert.Null(Gamer.SignedInGamers[PlayerIndex.Two]);
                Assert.Single(GameManager.instance.playerList);
            }
        }
    }
}
