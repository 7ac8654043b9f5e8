/*
 * Checks the packets NetworkManager exchanges with a RemoteConsole that joins the session pad One
 * hosts, first in the lobby and then in play. Hosting and InPlay build the two starting points,
 * each adding the visitor through RemoteConsole.JoinSession. LobbyPacketsTo empties the visitor's
 * inbox and keeps the leading string of each packet. Lobby packets start with a string naming
 * their kind. The packets sent in play start with an int, and the test learns what each one does
 * only from the assertions on the remote player. The last two tests cover a profile without
 * privileges and a host that leaves.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace BalloonCars.Tests
{
    /// <summary>NetworkManager's packets, hosted by the game with another console's gamer joined.</summary>
    public class NetworkRulesTests
    {
        /// <summary>
        /// One writer serves every packet a test sends; each packet is written in full just before
        /// its SendData call.
        /// </summary>
        readonly PacketWriter writer = new PacketWriter();

        /// <summary>Pad One hosts from the menu and a gamer of another console joins.</summary>
        static BalloonCars Hosting(out RemoteConsole visitor)
        {
            BalloonCars game = Driver.HostingOnline();
            visitor = RemoteConsole.JoinSession(NetworkManager.instance.networkSession, "Visitor");
            // One Tick after the join lets the host register the visitor before a test reads
            // anything.
            game.Tick();
            return game;
        }

        /// <summary>Hosting, where the visitor sends its avatar and readies up with pad One: the match begins.</summary>
        static BalloonCars InPlay(out RemoteConsole visitor)
        {
            BalloonCars game = Hosting(out visitor);
            visitor.SendsAvatarAndReadies();
            // Pad One's X readies the host's only local gamer; with the visitor ready too, the
            // match starts.
            game.Press(PlayerIndex.One, Buttons.X);
            game.TickUntil(() => game.State() == EGameState.ONLINEGAME);
            return game;
        }

        static List<string> LobbyPacketsTo(RemoteConsole console)
        {
            // Reads every waiting packet for the visitor's first gamer until ReceiveData returns
            // false, and returns their kinds in arrival order; an empty inbox gives an empty list.
            List<string> kinds = new List<string>();
            PacketReader reader = new PacketReader();
            NetworkGamer sender;
            while (console.ReceiveData(console.Gamers[0], reader, out sender))
                kinds.Add(reader.ReadString());
            return kinds;
        }

        [Fact]
        public void InTheLobbyAJoiningGamerIsSentAvatarColourAndMapAndItsOwnPacketsAreApplied()
        {
            using (BalloonCars game = Hosting(out RemoteConsole visitor))
            {
                // The joiner receives avatar, colour and map packets in that order; reading them
                // here also empties the inbox for the later check.
                Assert.Equal(new[] { "avatardata", "colourdata", "mapdata" }, LobbyPacketsTo(visitor));
                // The host keeps the visitor's OnlinePlayer in the gamer's Tag.
                OnlinePlayer remote = (OnlinePlayer)visitor.Gamers[0].Tag;

                // The colour is sent as the enum's int value and the map as a plain index; one
                // Tick applies both, and the colour also sets the kart's actualColour.
                writer.Write("colourdata");
                writer.Write((int)UsableColour.Red);
                visitor.SendData(visitor.Gamers[0], writer);
                writer.Write("mapdata");
                writer.Write(3);
                visitor.SendData(visitor.Gamers[0], writer);
                game.Tick();
                Assert.Equal(UsableColour.Red, remote.playerColour);
                Assert.Equal(Color.Red, remote.vehicle.actualColour);
                Assert.Equal(3, NetworkManager.instance.currentMap);

                // Only the host picks the map, as far as the last entry, the random one.
                for (int i = 0; i < 3; i++)
                    game.Press(PlayerIndex.One, Buttons.DPadRight);
                // From map 3 the presses reach 4 and then 5; the third press finds 5, the last
                // entry, and changes nothing, so only two map packets go out.
                Assert.Equal(5, NetworkManager.instance.currentMap);
                Assert.Equal(new[] { "mapdata", "mapdata" }, LobbyPacketsTo(visitor));

                // A third local profile finds no room: two per console.
                Driver.Hold(PlayerIndex.Two);
                // Pads Two and Three are cleared first; pad Two's A then joins it, giving two
                // local gamers and, with the visitor, three in the session.
                Driver.Hold(PlayerIndex.Three);
                game.Press(PlayerIndex.Two, Buttons.A);
                Assert.Equal(2, NetworkManager.instance.networkSession.LocalGamers.Count);
                Assert.Equal(3, NetworkManager.instance.networkSession.AllGamers.Count);
            }
        }

        // In play the session's update delivers a packet after the world has read this frame's:
        // the world reads it on the next frame.
        [Fact]
        public void InPlayARemoteGamersPositionCansAndPickupsComeFromItsPackets()
        {
            using (BalloonCars game = InPlay(out RemoteConsole visitor))
            {
                // As the note above says, each send is followed by two ticks so the world reads
                // it.
                NetworkGamer gamer = visitor.Gamers[0];
                OnlinePlayer remote = (OnlinePlayer)gamer.Tag;
                // A packet led by 1 carries a Vector3, a float, a bool and an int; the kart takes
                // X 10 and Z 20, and the player takes two cans.
                writer.Write(1);
                writer.Write(new Vector3(10, 0, 20));
                writer.Write(90f);
                writer.Write(false);
                writer.Write(2);
                visitor.SendData(gamer, writer);
                game.Tick(2);
                Assert.Equal(10f, remote.vehicle.position.X);
                Assert.Equal(20f, remote.vehicle.position.Z);
                Assert.Equal(2, remote.noOfGasCans);

                // Each of the next two packet kinds is sent twice, yet the asserts expect only one
                // more can, 2 to 3, and a single live gas-can pickup.
                for (int i = 0; i < 2; i++)
                {
                    writer.Write(3);
                    visitor.SendData(gamer, writer);
                }
                for (int i = 0; i < 2; i++)
                {
                    writer.Write(2);
                    writer.Write(new Vector3(5, 200, 5));
                    writer.Write(0);
                    visitor.SendData(gamer, writer);
                }
                game.Tick(2);
                Assert.Equal(3, remote.noOfGasCans);
                Assert.Equal(3, remote.vehicle.noOfCans);
                // Only live pickups are counted, since the filter leaves out dead entries in
                // pickupList.
                Pickup[] spawned = PickupManager.instance.pickupList.Where(p => !p.dead).ToArray();
                Assert.Single(spawned);
                Assert.Equal(PickupType.GasCan, spawned[0].pickupType);

                // A packet led by 0 takes one can off, from 3 back to 2.
                writer.Write(0);
                visitor.SendData(gamer, writer);
                game.Tick(2);
                Assert.Equal(2, remote.noOfGasCans);
            }
        }

        [Fact]
        public void AWinnerWhoLeavesOnTheEndScreenLeavesTheMatchToEndInTheLobby()
        {
            using (BalloonCars game = InPlay(out RemoteConsole visitor))
            {
                // The intro must end first; then the host's kart is knocked out, leaving the
                // visitor's kart as winner.
                game.TickUntil(() => Camera.instance.currentCameraState == CameraState.Game);
                game.KnockOut((OnlinePlayer)NetworkManager.instance.networkSession.LocalGamers[0].Tag);
                // The winner leaves on the end screen, and the host must still return to the
                // online lobby.
                visitor.Leave();
                game.TickUntil(() => game.State() == EGameState.ONLINELOBBY);
            }
        }

        [Fact]
        public void AProfileWithoutOnlinePrivilegesGetsAMessageInsteadOfASession()
        {
            using (BalloonCars game = Driver.AtLiveMenu())
            {
                // With these privileges, A on the Xbox LIVE menu must show the Guide instead of
                // creating a session, and 60 ticks later the game is back in the menu.
                Gamer.SignedInGamers[PlayerIndex.One].SetPrivileges(false, true);
                game.Press(PlayerIndex.One, Buttons.A);

                Assert.True(Guide.IsVisible);
                Assert.Null(NetworkManager.instance.networkSession);
                game.Tick(60);
                Assert.Equal(EGameState.MENU, game.State());
            }
        }

        [Fact]
        public void WhenTheHostLeavesTheSessionEndsAndTheGameGoesBackToTheMenu()
        {
            using (BalloonCars game = Driver.GuestOnline(out RemoteConsole host))
            {
                // When the host's console leaves, the guest's session drops to null and the game
                // returns to the main menu.
                host.Leave();
                game.TickUntil(() => game.State() == EGameState.MENU);
                Assert.Null(NetworkManager.instance.networkSession);
            }
        }
    }
}
