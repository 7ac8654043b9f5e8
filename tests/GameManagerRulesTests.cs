/*
 * Drives GameManager's seat, pickup and round-timer rules, mostly by calling its methods directly
 * in a lobby or a local match and then reading player and vehicle fields. Frames from game.Tick
 * run the timed parts, such as the end of a speed boost and pickups met by a kart. The round timer
 * is run by passing elapsed time straight to Update, so no frames are needed to reach sudden
 * death.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace BalloonCars.Tests
{
    /// <summary>GameManager's rules: seats, pickups, and the round timer with its sudden death.</summary>
    public class GameManagerRulesTests
    {
        [Fact]
        public void SeatsFillFromTheLowestFreeAndAiComesAndGoesAroundTheHumans()
        {
            using (BalloonCars game = Driver.InLobby())
            {
                GameManager manager = GameManager.instance;
                // Pad One already holds a seat from the lobby, so the lowest free slot is Two, and
                // adding One again still leaves a single entry.
                Assert.Equal(PlayerIndex.Two, manager.FindEmptyPlayerSlot());

                manager.AddPlayer(PlayerIndex.One);
                Assert.Single(manager.playerList);

                // On Hard the added AI karts get an aiMoveSpeed of 1.5 and take Two, Three and
                // Four in order, after the human.
                manager.difficulty = AIDifficulty.Hard;
                manager.AddAIPlayers();
                Assert.Equal(new[] { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four }, manager.playerList.Select(p => p.playerIndex));
                Assert.All(manager.playerList.Skip(1), p => Assert.True(p.isAIControlled));
                Assert.All(manager.playerList.Skip(1), p => Assert.Equal(1.5f, p.vehicle.aiMoveSpeed));
                // With all four seats taken FindEmptyPlayerSlot gives One, and a second
                // AddAIPlayers adds no one.
                Assert.Equal(PlayerIndex.One, manager.FindEmptyPlayerSlot());
                manager.AddAIPlayers();
                Assert.Equal(4, manager.playerList.Count);

                manager.RemoveAIPlayers();
                Assert.Equal(new[] { PlayerIndex.One }, manager.playerList.Select(p => p.playerIndex));
            }
        }

        [Fact]
        public void GasCansStopAtThreeAndASpeedBoostNeitherStacksNorOutlastsTenSeconds()
        {
            using (BalloonCars game = Driver.InLocalMatch())
            {
                GameManager manager = GameManager.instance;
                Player human = manager.GetPlayer(PlayerIndex.One);
                Player ai = manager.GetPlayer(PlayerIndex.Two);

                // A kart starts a match with three cans, so this pickup changes nothing; after one
                // can is lost, the next pickup brings both the player's and the vehicle's counts
                // back to three.
                manager.HitGasPickup(PlayerIndex.One);
                Assert.Equal(3, human.noOfGasCans);
                human.HitGasCan();
                manager.HitGasPickup(PlayerIndex.One);
                Assert.Equal(3, human.noOfGasCans);
                Assert.Equal(3, human.vehicle.noOfCans);

                // Two boosts on the human multiply moveSpeed by 1.5 only once, 1.5 to 2.25, and
                // the AI's boost scales its aiMoveSpeed, 1.1 to 1.65.
                manager.HitSpeedPickup(PlayerIndex.One);
                manager.HitSpeedPickup(PlayerIndex.One);
                manager.HitSpeedPickup(PlayerIndex.Two);
                Assert.Equal(1.5f * 1.5f, human.vehicle.moveSpeed, 5);
                Assert.Equal(1.1f * 1.5f, ai.vehicle.aiMoveSpeed, 5);

                // 601 frames is one frame past ten seconds at sixty a second, so the boost ends
                // and both karts are back to their base speeds.
                game.Tick(601);
                Assert.False(human.isSpeeding);
                Assert.Equal(1.5f, human.vehicle.moveSpeed, 5);
                Assert.Equal(1.1f, ai.vehicle.aiMoveSpeed, 5);
            }
        }

        [Fact]
        public void AKartThatMeetsAPickupTakesItAndThePoolHoldsThree()
        {
            using (BalloonCars game = Driver.InLocalMatch())
            {
                PickupManager pickups = GameManager.instance.pickupManager;
                // Four spawns, yet only three pickups are alive, so the fourth spawn gives no
                // fourth live one.
                for (int i = 0; i < 4; i++)
                    pickups.SpawnPickup();
                Assert.Equal(3, pickups.pickupList.Count(p => !p.dead));

                Player human = GameManager.instance.GetPlayer(PlayerIndex.One);
                Pickup pickup = pickups.pickupList[0];
                // The type is forced and the pickup put on the kart, and two frames are run so the
                // moved kart's collision sphere meets it.
                pickup.pickupType = PickupType.SpeedBoost;
                pickup.position = human.vehicle.position;
                game.Tick(2);

                Assert.True(pickup.dead);
                Assert.True(human.isSpeeding);
            }
        }

        [Fact]
        public void WhenTheRoundTimerRunsOutSuddenDeathLeavesEveryoneOneCanOnceAndItsMusicPlays()
        {
            using (BalloonCars game = Driver.InLocalMatch())
            {
                GameManager manager = GameManager.instance;
                // Update gets each frame's elapsed time: 119.5 seconds leaves the round running,
                // one more second ends it, so the limit lies between 119.5 and 120.5 seconds.
                manager.StartRoundTimer();
                manager.Update(new GameTime(TimeSpan.FromSeconds(119.5)));
                Assert.False(manager.suddenDeath);

                manager.Update(new GameTime(TimeSpan.FromSeconds(1)));
                Assert.True(manager.suddenDeath);
                Assert.All(manager.playerList, p => Assert.Equal(1, p.noOfGasCans));
                Assert.All(manager.playerList, p => Assert.Equal(1, p.vehicle.noOfCans));

                // In sudden death a gas pickup still adds a can, one to two, and the next Update
                // keeps it, so everyone is cut to one can just once.
                manager.HitGasPickup(PlayerIndex.One);
                manager.Update(new GameTime(TimeSpan.FromSeconds(1)));
                Assert.Equal(2, manager.GetPlayer(PlayerIndex.One).noOfGasCans);

                // The music cue belongs to the game, so a game frame runs before it is read.
                game.Tick();
                Assert.Equal("SuddenDeathMusic", Driver.Field<Cue>(game, "bgm").Name);
            }
        }
    }
}
