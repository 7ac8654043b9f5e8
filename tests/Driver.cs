using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

// The game and the stand-ins keep static state (instances, pads, profiles, sessions): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BalloonCars.Tests
{
    /// <summary>
    /// Drives the real BalloonCars frame by frame, with pads, profiles and sessions set through the
    /// stand-ins.
    /// </summary>
    static class Driver
    {
        /// <summary>A fresh console (no pads, nobody signed in, trial, no sessions) and a new game on it.</summary>
        public static BalloonCars NewGame()
        {
            GamerServicesComponent.Reset();
            NetworkSession.ResetLive();
            for (PlayerIndex pad = PlayerIndex.One; pad <= PlayerIndex.Four; pad++)
            {
                GamePad.SetState(pad, new GamePadState());
                GamePad.SetVibration(pad, 0, 0);
            }
            return new BalloonCars();
        }

        /// <summary>A new game ticked through its splash to the main menu, where pad One pressed Start.</summary>
        public static BalloonCars AtMenu()
        {
            BalloonCars game = NewGame();
            Hold(PlayerIndex.One);
            game.TickUntil(() => game.State() == EGameState.MENU);
            game.Press(PlayerIndex.One, Buttons.Start);
            return game;
        }

        /// <summary>The pad is connected and a profile signs in on it, as through the Guide's sign-in.</summary>
        public static void SignIn(this BalloonCars game, PlayerIndex pad)
        {
            Hold(pad);
            Guide.ShowSignIn(1, false);
            game.Tick();
        }

        /// <summary>Bought, pad One signed in, and the menu's Xbox LIVE entry open (online play is behind the trial check).</summary>
        public static BalloonCars AtLiveMenu()
        {
            BalloonCars game = AtMenu();
            Guide.SetBought();
            game.SignIn(PlayerIndex.One);
            game.Press(PlayerIndex.One, Buttons.DPadDown);
            game.Press(PlayerIndex.One, Buttons.A);
            return game;
        }

        /// <summary>Host Game from the Xbox LIVE entry: the online lobby, as host with pad One.</summary>
        public static BalloonCars HostingOnline()
        {
            BalloonCars game = AtLiveMenu();
            game.Press(PlayerIndex.One, Buttons.A);
            game.TickUntil(() => game.State() == EGameState.ONLINELOBBY);
            return game;
        }

        /// <summary>Bought, pad One signed in, and invited from the menu into the online lobby of another console's session.</summary>
        public static BalloonCars GuestOnline(out RemoteConsole host)
        {
            BalloonCars game = AtMenu();
            Guide.SetBought();
            game.SignIn(PlayerIndex.One);
            host = RemoteConsole.HostSession(4, "Host");
            host.Invite(Gamer.SignedInGamers[PlayerIndex.One]);
            game.TickUntil(() => game.State() == EGameState.ONLINELOBBY);
            return game;
        }

        /// <summary>The local lobby from the menu, with pad One signed in and joined.</summary>
        public static BalloonCars InLobby()
        {
            BalloonCars game = AtMenu();
            game.SignIn(PlayerIndex.One);
            game.Press(PlayerIndex.One, Buttons.A);
            game.TickUntil(() => game.State() == EGameState.LOBBY);
            return game;
        }

        /// <summary>Bought, and the local lobby with pad One joined, where pad Two joins too.</summary>
        public static BalloonCars InLobbyWithPadTwo()
        {
            BalloonCars game = InLobby();
            Guide.SetBought();
            Hold(PlayerIndex.Two);
            game.Press(PlayerIndex.Two, Buttons.A);
            return game;
        }

        /// <summary>
        /// A local match from the lobby: pad One readies up alone and AI fills the other seats.
        /// The match is in its round intro, where nothing moves yet.
        /// </summary>
        public static BalloonCars InLocalMatch()
        {
            BalloonCars game = InLobby();
            game.Press(PlayerIndex.One, Buttons.X);
            game.TickUntil(() => game.State() == EGameState.GAME);
            return game;
        }

        /// <summary>A local match as InLocalMatch, whose round intro pad One skipped with A: the round is in play.</summary>
        public static BalloonCars InLocalPlay()
        {
            BalloonCars game = InLocalMatch();
            game.Press(PlayerIndex.One, Buttons.A);
            game.TickUntil(() => Camera.instance.currentCameraState == CameraState.Game);
            return game;
        }

        /// <summary>
        /// Puts the karts out as the game does once play runs: each loses its three cans, half a
        /// second apart (the immunity after a lost can).
        /// </summary>
        public static void KnockOut(this BalloonCars game, params Player[] players)
        {
            KnockOut(game, players.Select(player => (Action)player.HitGasCan).ToArray());
        }

        /// <summary>Puts the karts of an online match out, as KnockOut does with a local match's.</summary>
        public static void KnockOut(this BalloonCars game, params OnlinePlayer[] players)
        {
            KnockOut(game, players.Select(player => (Action)player.HitGasCan).ToArray());
        }

        static void KnockOut(BalloonCars game, Action[] hitGasCans)
        {
            for (int can = 0; can < 3; can++)
            {
                foreach (Action hitGasCan in hitGasCans)
                    hitGasCan();
                game.Tick(40);
            }
        }

        /// <summary>The first gamer of another console sends its avatar, as the game sends its own, and readies up.</summary>
        public static void SendsAvatarAndReadies(this RemoteConsole console)
        {
            PacketWriter avatar = new PacketWriter();
            avatar.Write("avatardata");
            avatar.Write(AvatarDescription.CreateRandom().Description);
            console.SendData(console.Gamers[0], avatar);
            console.SetReady(console.Gamers[0], true);
        }

        public static void Tick(this Game game, int frames = 1)
        {
            for (int i = 0; i < frames; i++)
                game.Tick();
        }

        /// <summary>Ticks until the condition holds, and then until any transition has faded in.</summary>
        public static void TickUntil(this BalloonCars game, Func<bool> condition, int maxFrames = 3000)
        {
            for (int i = 0; !condition() || Field<bool>(game, "isChangingState"); i++)
            {
                Assert.True(i < maxFrames, "The game did not get there in " + maxFrames + " frames.");
                game.Tick();
            }
        }

        /// <summary>The pad is connected and holds these buttons (none: just connected).</summary>
        public static void Hold(PlayerIndex pad, Buttons buttons = Buttons.None, float leftStickX = 0, float rightTrigger = 0, float leftTrigger = 0)
        {
            GamePad.SetState(pad, new GamePadState(new GamePadThumbSticks(new Vector2(leftStickX, 0), Vector2.Zero), new GamePadTriggers(leftTrigger, rightTrigger), buttons));
        }

        /// <summary>
        /// One frame with the buttons and triggers held, then two with them released: InputState updates
        /// after the screens, so they see a press one frame late, and a choice is acted on the frame after.
        /// </summary>
        public static void Press(this Game game, PlayerIndex pad, Buttons buttons, float rightTrigger = 0, float leftTrigger = 0)
        {
            Hold(pad, buttons, rightTrigger: rightTrigger, leftTrigger: leftTrigger);
            game.Tick();
            Hold(pad);
            game.Tick(2);
        }

        public static EGameState State(this BalloonCars game) { return Field<EGameState>(game, "gameState"); }

        /// <summary>A private field of the game's own objects, read as the game holds it.</summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }
    }
}
