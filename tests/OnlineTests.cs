/*
 * Runs the Xbox LIVE flows, with RemoteConsole acting as the other consoles: hosting a match of
 * two local profiles, finding and joining sessions, accepting an invite, and pausing online.
 * InHostedMatch brings a hosted session to ONLINEGAME. DrivesOnceTheRoundStarts checks that pad
 * One's kart drives once the camera reaches its Game state. Unlike the local pause, the online
 * pause only sets the game's private manPause flag and leaves the camera timer running. A finished
 * match returns the same session object to its Lobby state instead of replacing it.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace BalloonCars.Tests
{
    /// <summary>The Xbox LIVE jobs, with the game set as bought (online play is behind the trial check).</summary>
    public class OnlineTests
    {
        /// <summary>Host Game; pad Two signs in and joins; both ready up, and the match begins.</summary>
        static BalloonCars InHostedMatch()
        {
            BalloonCars game = Driver.HostingOnline();
            // The game hosts, so the session reports IsHost before any other console takes part.
            Assert.True(NetworkManager.instance.networkSession.IsHost);

            // Pad Two is cleared, then its A signs it into the same session as a second local
            // gamer.
            Driver.Hold(PlayerIndex.Two);
            game.Press(PlayerIndex.Two, Buttons.A);
            Assert.Equal(2, NetworkManager.instance.networkSession.LocalGamers.Count);

            // Both local gamers ready with X, and the host then moves the session into play.
            game.Press(PlayerIndex.One, Buttons.X);
            game.Press(PlayerIndex.Two, Buttons.X);
            game.TickUntil(() => game.State() == EGameState.ONLINEGAME);
            return game;
        }

        /// <summary>
        /// Once the round starts, the kart of pad One's player moves on its right trigger with its front
        /// wheels straight, and they turn left with the stick.
        /// </summary>
        static void DrivesOnceTheRoundStarts(BalloonCars game, OnlinePlayer player)
        {
            // Input only counts once the intro ends, so the helper waits for the camera's Game
            // state.
            game.TickUntil(() => Camera.instance.currentCameraState == CameraState.Game);
            Vector3 start = player.vehicle.position;
            // The trigger alone must move the kart more than 5 units in 10 ticks and leave
            // wheelTurn at 0.
            Driver.Hold(PlayerIndex.One, rightTrigger: 1);
            game.Tick(10);
            Assert.True(Vector3.Distance(start, player.vehicle.position) > 5);
            Assert.Equal(0, player.vehicle.wheelTurn);
            // Full left stick for 3 ticks brings wheelTurn to 15, and the pad is then cleared so
            // later ticks get no input.
            Driver.Hold(PlayerIndex.One, leftStickX: -1, rightTrigger: 1);
            game.Tick(3);
            Driver.Hold(PlayerIndex.One);
            Assert.Equal(15, player.vehicle.wheelTurn);
        }

        [Fact]
        public void HostGameRunsAMatchOfTwoLocalProfilesAndEndsBackInTheOnlineLobby()
        {
            using (BalloonCars game = InHostedMatch())
            {
                NetworkSession session = NetworkManager.instance.networkSession;
                Assert.Equal(NetworkSessionState.Playing, session.SessionState);
                // The test treats AllGamers[0] as pad One's profile, since
                // DrivesOnceTheRoundStarts steers it with pad One.
                OnlinePlayer first = (OnlinePlayer)session.AllGamers[0].Tag;
                OnlinePlayer second = (OnlinePlayer)session.AllGamers[1].Tag;

                DrivesOnceTheRoundStarts(game, first);

                // Knocking out the second kart leaves the first as winner; the match then ends in
                // the Lobby state of the same session object.
                game.KnockOut(second);
                Assert.True(second.vehicle.dead);

                game.TickUntil(() => game.State() == EGameState.ONLINELOBBY);
                Assert.Equal(NetworkSessionState.Lobby, session.SessionState);
                Assert.Same(session, NetworkManager.instance.networkSession);
            }
        }

        [Fact]
        public void AnOnlineMatchEndsWhenItsLastKartsGoOutOnTheSameFrame()
        {
            using (BalloonCars game = InHostedMatch())
            {
                game.TickUntil(() => Camera.instance.currentCameraState == CameraState.Game);
                // Every kart goes out on the same frame, so there is no winner, yet the session
                // must still return to the online lobby.
                game.KnockOut(NetworkManager.instance.networkSession.AllGamers.Select(g => (OnlinePlayer)g.Tag).ToArray());
                game.TickUntil(() => game.State() == EGameState.ONLINELOBBY);
            }
        }

        [Fact]
        public void FindGameListsOtherConsolesSessionsRefusesAFullOneAndJoinsAnOpenOne()
        {
            using (BalloonCars game = Driver.AtLiveMenu())
            {
                // The first remote session is hosted with 2 and the second with 4; the list opens
                // with Filling Host selected.
                RemoteConsole filling = RemoteConsole.HostSession(2, "Filling Host");
                RemoteConsole.HostSession(4, "Open Host");
                FindGames findGames = Driver.Field<FindGames>(game, "findGames");
                // One down from the top of the Xbox LIVE menu reaches the find-games entry.
                game.Press(PlayerIndex.One, Buttons.DPadDown);
                game.Press(PlayerIndex.One, Buttons.A);
                game.TickUntil(() => game.State() == EGameState.FINDGAMES);
                Assert.Equal("Filling Host", findGames.GetSelectedSession().HostGamertag);

                // Once a late joiner fills the first session, A on it keeps the screen open, shows
                // "Game not joinable." and moves the selection to the open session.
                filling.AddGamer("Late Joiner");
                game.Press(PlayerIndex.One, Buttons.A);
                game.Tick();
                Assert.Equal(EGameState.FINDGAMES, game.State());
                Assert.Equal("Game not joinable.", Driver.Field<string>(findGames, "currentMessage"));
                Assert.Equal("Open Host", findGames.GetSelectedSession().HostGamertag);

                // B goes back with the cursor still on the find-games entry, so A reopens the list
                // and a second A joins the session it selects.
                game.Press(PlayerIndex.One, Buttons.B);
                game.TickUntil(() => game.State() == EGameState.MENU);

                game.Press(PlayerIndex.One, Buttons.A);
                game.TickUntil(() => game.State() == EGameState.FINDGAMES);
                game.Press(PlayerIndex.One, Buttons.A);
                game.TickUntil(() => game.State() == EGameState.ONLINELOBBY);
                // As a guest the game is not host, and the session lists the remote host before
                // the local Player1.
                Assert.False(NetworkManager.instance.networkSession.IsHost);
                Assert.Equal(new[] { "Open Host", "Player1" }, NetworkManager.instance.networkSession.AllGamers.Select(g => g.Gamertag));
            }
        }

        [Fact]
        public void AnAcceptedInviteJoinsTheInvitingSessionWhoseHostStartsAndEndsTheMatch()
        {
            using (BalloonCars game = Driver.GuestOnline(out RemoteConsole inviter))
            {
                // GuestOnline puts the game in the inviter's session as a guest, with Player1
                // listed after Host.
                Assert.Equal(new[] { "Host", "Player1" }, NetworkManager.instance.networkSession.AllGamers.Select(g => g.Gamertag));

                // The host's game sends its avatar to a gamer who joins, and readies up.
                inviter.SendsAvatarAndReadies();
                // Pad One readies, then the inviter starts the game; the guest follows into
                // ONLINEGAME, and its first local gamer's kart must drive.
                game.Press(PlayerIndex.One, Buttons.X);
                inviter.StartGame();
                game.TickUntil(() => game.State() == EGameState.ONLINEGAME);
                DrivesOnceTheRoundStarts(game, (OnlinePlayer)NetworkManager.instance.networkSession.LocalGamers[0].Tag);

                // Only the inviter ends the match, and that returns the guest to the online lobby.
                inviter.EndGame();
                game.TickUntil(() => game.State() == EGameState.ONLINELOBBY);
            }
        }

        [Fact]
        public void StartPausesAnOnlineMatchWhichRunsOnUntilQuitLeavesIt()
        {
            using (BalloonCars game = InHostedMatch())
            {
                game.Press(PlayerIndex.One, Buttons.Start);
                // Start sets the private manPause flag, but the check below shows the camera timer
                // still advances over 10 ticks.
                Assert.True(Driver.Field<bool>(game, "manPause"));

                float introTime = Driver.Field<float>(Camera.instance, "timer");
                game.Tick(10);
                Assert.True(Driver.Field<float>(Camera.instance, "timer") > introTime);

                // One down and A pick the second pause entry, which leaves play for the online
                // lobby with the session back in its Lobby state.
                game.Press(PlayerIndex.One, Buttons.DPadDown);
                game.Press(PlayerIndex.One, Buttons.A);
                game.TickUntil(() => game.State() == EGameState.ONLINELOBBY);
                Assert.Equal(NetworkSessionState.Lobby, NetworkManager.instance.networkSession.SessionState);
            }
        }
    }
}
