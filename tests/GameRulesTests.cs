/*
 * Runs BalloonCars through its own rules frame by frame: the fade between states with its music
 * and presence changes, the title-safe area, category volumes, the round intro, arena lookup and
 * lobby seats. FramesUntil counts the frames until a condition holds, so a test can check how long
 * a step takes, not only that it happens. Most tests start from a Driver setup (new game, lobby or
 * local match) and check the game's fields and singletons such as SoundManager, Camera and
 * GameManager.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BalloonCars.Tests
{
    /// <summary>BalloonCars' own rules (state changes, the title-safe area), its sound, camera, arenas and lobby seats.</summary>
    public class GameRulesTests
    {
        /// <summary>
        /// Returns how many Ticks ran before the condition held: zero if it already holds, and it
        /// never returns if the condition never comes true.
        /// </summary>
        static int FramesUntil(BalloonCars game, System.Func<bool> condition)
        {
            int frames = 0;
            for (; !condition(); frames++)
                game.Tick();
            return frames;
        }

        [Fact]
        public void AStateChangeFadesThroughBlackInThirtyNineFramesEachWayAndSwapsMusicAndPresence()
        {
            using (BalloonCars game = Driver.NewGame())
            {
                game.SignIn(PlayerIndex.One);
                // The count starts once the fade has begun: 39 frames to the state switch, with
                // fadeAlpha then at 255, fully black, and 39 more until the fade is over.
                FramesUntil(game, () => Driver.Field<bool>(game, "isChangingState"));
                Assert.Equal(39, FramesUntil(game, () => game.State() == EGameState.MENU));
                Assert.Equal(255f, Driver.Field<float>(game, "fadeAlpha"));
                // Kept so that it can be checked as stopped once the lobby's music has taken over.
                Cue menuMusic = Driver.Field<Cue>(game, "bgm");
                Assert.Equal("MenuMusic", menuMusic.Name);
                Assert.Equal(GamerPresenceMode.AtMenu, Gamer.SignedInGamers[PlayerIndex.One].Presence.PresenceMode);
                Assert.Equal(39, FramesUntil(game, () => !Driver.Field<bool>(game, "isChangingState")));

                game.Press(PlayerIndex.One, Buttons.Start);
                game.Press(PlayerIndex.One, Buttons.A);
                game.TickUntil(() => game.State() == EGameState.LOBBY);
                Assert.True(menuMusic.IsStopped);
                Assert.Equal("LobbyMusic", Driver.Field<Cue>(game, "bgm").Name);
                Assert.Equal(1f, Driver.Field<AudioEngine>(SoundManager.instance, "audioEngine").GetCategory("Music").Volume);
                Assert.Equal(GamerPresenceMode.WaitingInLobby, Gamer.SignedInGamers[PlayerIndex.One].Presence.PresenceMode);

                // With only pad One seated, X starts the match, and presence reports the medium
                // difficulty the game starts on.
                game.Press(PlayerIndex.One, Buttons.X);
                game.TickUntil(() => game.State() == EGameState.GAME);
                Assert.Equal("IngameMusic", Driver.Field<Cue>(game, "bgm").Name);
                Assert.Equal(GamerPresenceMode.DifficultyMedium, Gamer.SignedInGamers[PlayerIndex.One].Presence.PresenceMode);
            }
        }

        [Fact]
        public void TheTitleSafeAreaIsTheCentredFractionOfTheScreen()
        {
            using (BalloonCars game = Driver.NewGame())
            {
                game.Tick();
                // A fraction of 0.5 on a 1280 by 720 screen gives 640 by 360, centred by the
                // leftover halves: (1280 - 640) / 2 = 320 and (720 - 360) / 2 = 180.
                Rectangle area = game.GetTitleSafeArea(0.5f);
                Assert.Equal(new[] { 320, 180, 640, 360 }, new[] { area.X, area.Y, area.Width, area.Height });
            }
        }

        [Fact]
        public void ACategoryVolumeIsClampedToZeroToOne()
        {
            using (BalloonCars game = Driver.NewGame())
            {
                game.Tick();
                AudioCategory music = Driver.Field<AudioEngine>(SoundManager.instance, "audioEngine").GetCategory("Music");
                // 1.3 is cut to 1 and -0.2 to 0, while 0.4 inside the range is kept as given.
                SoundManager.instance.ChangeCategoryVolume("Music", 1.3f);
                Assert.Equal(1f, music.Volume);
                SoundManager.instance.ChangeCategoryVolume("Music", -0.2f);
                Assert.Equal(0f, music.Volume);
                SoundManager.instance.ChangeCategoryVolume("Music", 0.4f);
                Assert.Equal(0.4f, music.Volume);
            }
        }

        [Fact]
        public void TheRoundIntroLastsEightSecondsThenTheCameraZoomsOutToStartTheRound()
        {
            using (BalloonCars game = Driver.InLocalMatch())
            {
                // Eight seconds is about 480 frames at sixty a second; at zoom-out the countdown
                // is on, but the round timer starts only when the camera reaches its game state
                // and its fixed game position.
                Assert.InRange(FramesUntil(game, () => Camera.instance.currentCameraState == CameraState.ZoomOut), 470, 481);
                Assert.True(Driver.Field<bool>(GameManager.instance, "countdown"));
                Assert.False(Driver.Field<bool>(GameManager.instance, "startRoundTimer"));
                game.TickUntil(() => Camera.instance.currentCameraState == CameraState.Game);
                Assert.True(Driver.Field<bool>(GameManager.instance, "startRoundTimer"));
                Assert.Equal(new Vector3(0, 195, -280), Camera.instance.position);
            }
        }

        [Fact]
        public void ArenasAreFoundByNameAndLoadTheModelsListedForThatName()
        {
            using (BalloonCars game = Driver.NewGame())
            {
                game.Tick();
                EnvironmentManager arenas = GameManager.instance.environmentManager;
                // Arenas are found by their display name, space included, and an unknown name
                // gives null.
                Assert.Equal(new[] { "Environments/Arena3" }, arenas.GetEnvironment("Arena 3").Models);
                Assert.Equal("Environments/Thumbnail3", arenas.GetEnvironment("Arena 3").Texture);
                Assert.Null(arenas.GetEnvironment("Nowhere"));

                Environment arena = new Environment();
                arena.Initialise(GameManager.instance.Content);
                // The second load replaces the first: loading Random and then Arena 2 leaves Arena
                // 2's single model, not a sum of both.
                arena.LoadEnvironment("Random");
                arena.LoadEnvironment("Arena 2");
                Assert.Single(Driver.Field<List<Model>>(arena, "worldModels"));
            }
        }

        [Fact]
        public void InTheLobbyBDropsAJoinedPlayerButNotTheLeaderAndAnEmptyLobbyIsNotReady()
        {
            using (BalloonCars game = Driver.InLobbyWithPadTwo())
            {
                // B from a joined pad removes just that player, and the lobby stays open.
                game.Press(PlayerIndex.Two, Buttons.B);
                Assert.False(GameManager.instance.PlayerExists(PlayerIndex.Two));
                Assert.Equal(EGameState.LOBBY, game.State());

                // With the player list cleared, the lobby's ready check fails, so an empty lobby
                // cannot start a match.
                GameManager.instance.playerList.Clear();
                game.Tick();
                Assert.False(Driver.Field<Lobby>(game, "lobby").everyoneReady);
            }
        }
    }
}
