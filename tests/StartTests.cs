/*
 * Checks that after the splash the menu waits for Start, and that the pad which presses it becomes
 * InputState's menu user.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BalloonCars.Tests
{
    public class StartTests
    {
        [Fact]
        public void SplashLeadsToTheMenuWhereStartOnPadTwoMakesItTheMenuUser()
        {
            using (BalloonCars game = Driver.NewGame())
            {
                // Pad Two is cleared while the splash runs; Start is then held for one tick.
                Driver.Hold(PlayerIndex.Two);
                game.TickUntil(() => game.State() == EGameState.MENU);
                Assert.False(Driver.Field<Menu>(game, "menu").hasPressedStart);

                Driver.Hold(PlayerIndex.Two, Buttons.Start);
                game.Tick();

                Assert.True(Driver.Field<Menu>(game, "menu").hasPressedStart);
                Assert.Equal(PlayerIndex.Two, InputState.instance.menuUser);
            }
        }
    }
}
