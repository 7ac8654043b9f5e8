/*
 * Drives the main menu from Driver.AtMenu with pad One, reading the private menu and credits
 * fields and the Guide's state. Steps records the read value after each press, so a run of presses
 * gives the cursor's whole path, including where it stops at either end. In the trial the list
 * runs SetupGame, HowToPlay, Credits, Quit, Purchase. Once the game is bought, it runs SetupGame,
 * Multiplayer, HowToPlay, Credits, Quit. Each test opens one screen from that list and checks how
 * it returns.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BalloonCars.Tests
{
    /// <summary>The main menu's jobs: its list, How To Play, Credits, Buy Full Version and Quit Game.</summary>
    public class MenuTests
    {
        /// <summary>
        /// Presses direction count times on pad One and returns the value read() gives after each
        /// press, in press order; a count of 0 gives an empty list.
        /// </summary>
        static List<T> Steps<T>(BalloonCars game, Buttons direction, int count, System.Func<T> read)
        {
            List<T> seen = new List<T>();
            for (int i = 0; i < count; i++)
            {
                game.Press(PlayerIndex.One, direction);
                seen.Add(read());
            }
            return seen;
        }

        [Fact]
        public void TheCursorRunsDownTheMenuAndInTheTrialSkipsXboxLiveToReachBuyFullVersion()
        {
            using (BalloonCars game = Driver.AtMenu())
            {
                Menu menu = Driver.Field<Menu>(game, "menu");
                // From SetupGame, five downs skip Multiplayer and end on Purchase twice, because
                // the cursor stops at the last entry rather than wrapping.
                Assert.Equal(new[] { EMenuItems.HowToPlay, EMenuItems.Credits, EMenuItems.Quit, EMenuItems.Purchase, EMenuItems.Purchase },
                    Steps(game, Buttons.DPadDown, 5, () => menu.currentSelection));
                // Four ups retrace the list back to SetupGame.
                Assert.Equal(new[] { EMenuItems.Quit, EMenuItems.Credits, EMenuItems.HowToPlay, EMenuItems.SetupGame },
                    Steps(game, Buttons.DPadUp, 4, () => menu.currentSelection));

                Guide.SetBought();
                // Once bought, the cursor, still on SetupGame, reaches Multiplayer first; Purchase
                // is gone, and the fifth down stays on Quit.
                Assert.Equal(new[] { EMenuItems.Multiplayer, EMenuItems.HowToPlay, EMenuItems.Credits, EMenuItems.Quit, EMenuItems.Quit },
                    Steps(game, Buttons.DPadDown, 5, () => menu.currentSelection));
            }
        }

        [Fact]
        public void HowToPlayPagesThroughItsFourPagesAndBReturnsToTheList()
        {
            using (BalloonCars game = Driver.AtMenu())
            {
                Menu menu = Driver.Field<Menu>(game, "menu");
                // One down from SetupGame reaches HowToPlay, and A opens it at its Controls page.
                game.Press(PlayerIndex.One, Buttons.DPadDown);
                game.Press(PlayerIndex.One, Buttons.A);
                Assert.True(menu.howToPlay);
                Assert.Equal(HTPItems.Controls, menu.htpSelection);

                // Four downs run from Gameplay1 to Gameplay3 and then stay there, on the last
                // page.
                Assert.Equal(new[] { HTPItems.Gameplay1, HTPItems.Gameplay2, HTPItems.Gameplay3, HTPItems.Gameplay3 },
                    Steps(game, Buttons.DPadDown, 4, () => menu.htpSelection));
                Assert.Equal(HTPItems.Gameplay2, Steps(game, Buttons.DPadUp, 1, () => menu.htpSelection)[0]);

                // B closes How To Play without leaving the menu state or moving the cursor off
                // HowToPlay.
                game.Press(PlayerIndex.One, Buttons.B);
                Assert.False(menu.howToPlay);
                Assert.Equal(EMenuItems.HowToPlay, menu.currentSelection);
                Assert.Equal(EGameState.MENU, game.State());
            }
        }

        [Fact]
        public void CreditsReturnToTheMenuOnBAndWhenTheyEnd()
        {
            using (BalloonCars game = Driver.AtMenu())
            {
                Credits credits = Driver.Field<Credits>(game, "credits");
                // Two downs from SetupGame reach Credits.
                game.Press(PlayerIndex.One, Buttons.DPadDown);
                game.Press(PlayerIndex.One, Buttons.DPadDown);
                game.Press(PlayerIndex.One, Buttons.A);
                game.TickUntil(() => game.State() == EGameState.CREDITS);

                game.Press(PlayerIndex.One, Buttons.B);
                game.TickUntil(() => game.State() == EGameState.MENU);

                // The cursor is still on Credits when the menu comes back, so A reopens them.
                game.Press(PlayerIndex.One, Buttons.A);
                game.TickUntil(() => game.State() == EGameState.CREDITS);
                // The credits run to their end, with 20000 as the tick limit; the menu then
                // returns on its own, and isFinished is back to false for the next showing.
                game.TickUntil(() => credits.isFinished, 20000);
                game.TickUntil(() => game.State() == EGameState.MENU);
                Assert.False(credits.isFinished);
            }
        }

        [Fact]
        public void BuyFullVersionOpensTheMarketplaceAndTheGameStaysATrial()
        {
            using (BalloonCars game = Driver.AtMenu())
            {
                // Four downs reach Purchase, the last entry in the trial list.
                game.SignIn(PlayerIndex.One);
                Steps(game, Buttons.DPadDown, 4, () => 0);
                game.Press(PlayerIndex.One, Buttons.A);

                // The Guide opens with no message box title; a second A closes it, the game stays
                // in trial mode, and the cursor returns to SetupGame.
                Assert.True(Guide.IsVisible);
                Assert.Null(Guide.MessageBoxTitle);
                game.Press(PlayerIndex.One, Buttons.A);
                Assert.False(Guide.IsVisible);
                Assert.True(GameManager.instance.isInTrialMode);
                Assert.Equal(EMenuItems.SetupGame, Driver.Field<Menu>(game, "menu").currentSelection);
            }
        }

        [Fact]
        public async Task QuitGameEndsTheProgram()
        {
            using (BalloonCars game = Driver.AtMenu())
            {
                // Three downs reach Quit; A is held for one tick and then released, so the menu
                // sees a single press before Run starts.
                Steps(game, Buttons.DPadDown, 3, () => 0);
                Driver.Hold(PlayerIndex.One, Buttons.A);
                game.Tick();
                Driver.Hold(PlayerIndex.One);

                // Run must return by itself within 5000 ms: WhenAny hands back the run task, not
                // the delay, only if the game ended first, and quitGame records the cause.
                Task run = Task.Run(game.Run);
                Assert.Same(run, await Task.WhenAny(run, Task.Delay(5000)));
                Assert.True(game.quitGame);
            }
        }
    }
}
