/*
 * Drives the local lobby through pad presses: colour, arena, difficulty, ready, leaving, and a
 * profile signing out. Press runs the frame that reads each press, so the lobby and GameManager
 * can be checked right after it. The full-version test goes on from the lobby through a whole
 * match: it knocks out three karts and checks that all four players are back in the lobby.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BalloonCars.Tests
{
    /// <summary>The local lobby's jobs: a player's options, the full version's seats and arenas, and sign-out.</summary>
    public class LobbyTests
    {
        [Fact]
        public void ShouldersChangeColourTriggersDifficultyTheDPadTheTrialsTwoArenasAndBLeaves()
        {
            using (BalloonCars game = Driver.InLobby())
            {
                Player player = GameManager.instance.GetPlayer(PlayerIndex.One);
                Lobby lobby = Driver.Field<Lobby>(game, "lobby");
                // Colour steps through a fixed cycle: two left shoulders take White to Pink, and a
                // right shoulder from Pink gives Black, which the kart's own colour follows.
                Assert.Equal(UsableColour.White, player.playerColour);
                game.Press(PlayerIndex.One, Buttons.LeftShoulder);
                game.Press(PlayerIndex.One, Buttons.LeftShoulder);
                Assert.Equal(UsableColour.Pink, player.playerColour);
                game.Press(PlayerIndex.One, Buttons.RightShoulder);
                Assert.Equal(UsableColour.Black, player.playerColour);
                Assert.Equal(Color.Black, player.vehicle.actualColour);

                // In the trial three right presses stop at arena 1, the last of its two arenas, so
                // the choice stops at the ends rather than wrapping.
                for (int i = 0; i < 3; i++)
                    game.Press(PlayerIndex.One, Buttons.DPadRight);
                Assert.Equal(1, lobby.currentArena);
                game.Press(PlayerIndex.One, Buttons.DPadLeft);
                Assert.Equal(0, lobby.currentArena);

                // Difficulty wraps around: the right trigger goes Medium, Hard, Extreme, then back
                // to Easy, and the left trigger from Easy goes back to Extreme.
                Assert.Equal(AIDifficulty.Medium, GameManager.instance.difficulty);
                game.Press(PlayerIndex.One, Buttons.None, rightTrigger: 1);
                game.Press(PlayerIndex.One, Buttons.None, rightTrigger: 1);
                Assert.Equal(AIDifficulty.Extreme, GameManager.instance.difficulty);
                game.Press(PlayerIndex.One, Buttons.None, rightTrigger: 1);
                Assert.Equal(AIDifficulty.Easy, GameManager.instance.difficulty);
                game.Press(PlayerIndex.One, Buttons.None, leftTrigger: 1);
                Assert.Equal(AIDifficulty.Extreme, GameManager.instance.difficulty);

                // B from the lobby's leader returns to the menu and empties the player list.
                game.Press(PlayerIndex.One, Buttons.B);
                game.TickUntil(() => game.State() == EGameState.MENU);
                Assert.Empty(GameManager.instance.playerList);
            }
        }

        [Fact]
        public void TheFullVersionSeatsFourPadsReachesEveryArenaAndTheRandomOnePlaysOneOfFive()
        {
            using (BalloonCars game = Driver.AtMenu())
            {
                Guide.SetBought();
                Lobby lobby = Driver.Field<Lobby>(game, "lobby");
                game.Press(PlayerIndex.One, Buttons.A);
                game.TickUntil(() => game.State() == EGameState.LOBBY);

                // A pad without a profile opens the sign-in, which signs in every connected pad.
                for (PlayerIndex pad = PlayerIndex.Two; pad <= PlayerIndex.Four; pad++)
                    Driver.Hold(pad);
                game.Press(PlayerIndex.One, Buttons.A);
                // Every connected pad's profile joins as a human, so all four seats hold humans
                // and none hold AI.
                Assert.Equal(4, GameManager.instance.playerList.Count(p => !p.isAIControlled));

                // Six presses from arena 0 stop at 5, the sixth entry, which is the random choice
                // with no models of its own.
                for (int i = 0; i < 6; i++)
                    game.Press(PlayerIndex.One, Buttons.DPadRight);
                Assert.Equal(5, lobby.currentArena);

                // X toggles ready, so a second press takes it back.
                game.Press(PlayerIndex.One, Buttons.X);
                Assert.True(GameManager.instance.GetPlayer(PlayerIndex.One).isReady);
                game.Press(PlayerIndex.One, Buttons.X);
                Assert.False(GameManager.instance.GetPlayer(PlayerIndex.One).isReady);

                // The match starts only once all four are ready.
                for (PlayerIndex pad = PlayerIndex.One; pad <= PlayerIndex.Four; pad++)
                    game.Press(pad, Buttons.X);
                game.TickUntil(() => game.State() == EGameState.GAME);
                Assert.Equal(4, GameManager.instance.playerList.Count);
                // The random pick never repeats the last arena, which starts as the first.
                Assert.InRange(Driver.Field<int>(game, "lastMap"), 1, 4);
                World world = Driver.Field<World>(game, "world");
                Assert.Single(Driver.Field<List<Model>>(Driver.Field<Environment>(world, "currentWorld"), "worldModels"));

                // The full version goes back to the lobby once a match has its winner.
                game.TickUntil(() => Camera.instance.currentCameraState == CameraState.Game);
                // Knocking out every kart but pad One's leaves a single winner.
                game.KnockOut(GameManager.instance.playerList.Skip(1).ToArray());
                game.TickUntil(() => game.State() == EGameState.LOBBY);
                Assert.Equal(4, GameManager.instance.playerList.Count);
            }
        }

        [Fact]
        public void AProfileThatSignsOutLeavesTheLobbyAndTheMenuPassesToTheNextHuman()
        {
            using (BalloonCars game = Driver.InLobbyWithPadTwo())
            {
                Assert.True(GameManager.instance.PlayerExists(PlayerIndex.Two));

                // Signing out pad One's profile removes its player at once, and menu control
                // passes to pad Two, whose next press changes the arena.
                Gamer.SignedInGamers[PlayerIndex.One].SignOut();

                Assert.False(GameManager.instance.PlayerExists(PlayerIndex.One));
                Assert.Equal(PlayerIndex.Two, InputState.instance.menuUser);
                game.Press(PlayerIndex.Two, Buttons.DPadRight);
                Assert.Equal(1, Driver.Field<Lobby>(game, "lobby").currentArena);
            }
        }
    }
}
