/*
 * Drives whole local matches and checks the results on the GameManager and Camera singletons.
 * Driver.Field reads private fields by name, such as the countdown flag and the camera's timer.
 * Each test builds a BalloonCars from a Driver starting point inside a using block. It steps the
 * game with Press, Hold, Tick and TickUntil, following play from the round intro through driving
 * and knock-outs to the upsell screen or the lobby. A pad is cleared by calling Hold with only its
 * index once a drive is done.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BalloonCars.Tests
{
    /// <summary>A local match from the lobby to its end, and its pause.</summary>
    public class MatchTests
    {
        [Fact]
        public void OneReadyHumanPlaysThreeAiKartsAndTheTrialEndsOnTheUpsellScreen()
        {
            using (BalloonCars game = Driver.InLocalMatch())
            {
                Player human = GameManager.instance.GetPlayer(PlayerIndex.One);
                // The AI list keeps playerList order, so ai[i] lines up with aiStart[i] in the
                // distance check below.
                Player[] ai = GameManager.instance.playerList.Where(p => p.isAIControlled).ToArray();
                Assert.Equal(new[] { PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four }, ai.Select(p => p.playerIndex));

                // A skips the round intro and starts the count down.
                game.Press(PlayerIndex.One, Buttons.A);
                // One press takes the camera out of the intro into its zoom-out and sets
                // GameManager's private countdown flag; driving starts only once the camera
                // reaches its Game state.
                Assert.Equal(CameraState.ZoomOut, Camera.instance.currentCameraState);
                Assert.True(Driver.Field<bool>(GameManager.instance, "countdown"));
                game.TickUntil(() => Camera.instance.currentCameraState == CameraState.Game);

                // The start values are taken after the countdown, so the 10 ticks below measure
                // only driving.
                Vector3 humanStart = human.vehicle.position;
                float humanHeading = human.vehicle.rotation;
                Vector3[] aiStart = ai.Select(p => p.vehicle.position).ToArray();
                // Full right stick with full trigger both moves and turns pad One's kart; the AI
                // karts get no input and must cover their distance on their own.
                Driver.Hold(PlayerIndex.One, leftStickX: 1, rightTrigger: 1);
                game.Tick(10);
                Driver.Hold(PlayerIndex.One);
                // Each kart, human and AI, must move more than 5 units in the 10 ticks.
                Assert.True(Vector3.Distance(humanStart, human.vehicle.position) > 5);
                Assert.NotEqual(humanHeading, human.vehicle.rotation);
                Assert.All(Enumerable.Range(0, 3), i => Assert.True(Vector3.Distance(aiStart[i], ai[i].vehicle.position) > 5));

                // Knocking out all three AI karts leaves pad One's kart as the last one, so
                // CheckWin reports a win at once.
                game.KnockOut(ai);
                Assert.True(GameManager.instance.CheckWin());
                game.TickUntil(() => game.State() == EGameState.UPSELL);

                // Buy Full Version on the upsell screen opens the marketplace; the game stays a trial.
                game.Tick(240);
                // A is pressed only after 240 ticks on the upsell screen; the first press must
                // open the Guide, and the second acts inside it while trial mode stays on.
                game.Press(PlayerIndex.One, Buttons.A);
                Assert.True(Guide.IsVisible);
                game.Press(PlayerIndex.One, Buttons.A);
                Assert.True(Guide.IsTrialMode);
                // B leaves the upsell screen, and the lobby keeps only the human in playerList,
                // with the AI players dropped.
                game.Press(PlayerIndex.One, Buttons.B);
                game.TickUntil(() => game.State() == EGameState.LOBBY);
                Assert.Single(GameManager.instance.playerList);
            }
        }

        [Fact]
        public void WhenTheLastKartsGoOutOnTheSameFrameNobodyWinsAndTheMatchStillEnds()
        {
            // Every kart goes out on one frame, so there is no winner; the test passes only if the
            // game still reaches the upsell state.
            using (BalloonCars game = Driver.InLocalPlay())
            {
                game.KnockOut(GameManager.instance.playerList.ToArray());
                game.TickUntil(() => game.State() == EGameState.UPSELL);
            }
        }

        [Fact]
        public void AGamerWhoSignsOutDuringAMatchLeavesAnEmptySeatFromTheIntroToTheEndScreen()
        {
            using (BalloonCars game = Driver.InLobbyWithPadTwo())
            {
                // Pads One and Two both ready with X, so the match starts with two human seats.
                game.Press(PlayerIndex.One, Buttons.X);
                game.Press(PlayerIndex.Two, Buttons.X);
                game.TickUntil(() => game.State() == EGameState.GAME);

                // Pad Two signs out before the intro shows its seat, and later presses Start.
                Gamer.SignedInGamers[PlayerIndex.Two].SignOut();
                // The sign-out comes before the camera reaches its Game state, so the seat is
                // empty through the intro; Start from that pad must then not pause the match.
                game.TickUntil(() => Camera.instance.currentCameraState == CameraState.Game);
                game.Press(PlayerIndex.Two, Buttons.Start);
                Assert.False(GameManager.instance.gamePaused);

                // Pad One wins, and signs out on the end screen.
                game.KnockOut(GameManager.instance.playerList.Where(p => p.isAIControlled).ToArray());
                // Pad One signs out on the end screen after winning, and the game must still get
                // back to the lobby.
                Gamer.SignedInGamers[PlayerIndex.One].SignOut();
                game.TickUntil(() => game.State() == EGameState.LOBBY);
            }
        }

        [Fact]
        public void StartPausesTheMatchResumeGoesOnAndQuitReturnsToTheLobby()
        {
            using (BalloonCars game = Driver.InLocalMatch())
            {
                game.Press(PlayerIndex.One, Buttons.Start);
                Assert.True(GameManager.instance.gamePaused);
                // During the intro the pause freezes the camera's private timer, which the 10
                // ticks below check for equality.
                float introTime = Driver.Field<float>(Camera.instance, "timer");
                game.Tick(10);
                Assert.Equal(introTime, Driver.Field<float>(Camera.instance, "timer"));

                // A picks the first pause entry, which resumes, and the timer moves on again.
                game.Press(PlayerIndex.One, Buttons.A);
                Assert.False(GameManager.instance.gamePaused);
                game.Tick(10);
                Assert.True(Driver.Field<float>(Camera.instance, "timer") > introTime);

                // Start, one step down and A pick the second pause entry, which quits to the lobby
                // with only the human left.
                game.Press(PlayerIndex.One, Buttons.Start);
                game.Press(PlayerIndex.One, Buttons.DPadDown);
                game.Press(PlayerIndex.One, Buttons.A);
                game.TickUntil(() => game.State() == EGameState.LOBBY);
                Assert.Single(GameManager.instance.playerList);
            }
        }
    }
}
