/*
 * Tests Vehicle's rules in two settings. CalculateLineCollision is called directly on a plain
 * Vehicle. The other rules run inside a Driver match, where the ring comes from the world's
 * private pointList. GameManager's suddenDeath flag, DoBump and HitGasCan are set or called
 * directly before the game ticks. The asserts give speeds, bounce vectors, rumble and tick counts
 * as exact numbers, so they pin the rules' constants as well as their behaviour.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BalloonCars.Tests
{
    /// <summary>Vehicle's rules: the wall line and the arena ring, the sudden-death boost, and a kart put out.</summary>
    public class VehicleRulesTests
    {
        [Fact]
        public void AKartTouchesALineWithinTenUnitsOfTheSegmentAndPastItsEndsOfTheEndPoint()
        {
            // The segment runs from (0,0) to (100,0), and each pair of points sits just inside and
            // just outside 10 units.
            Vehicle vehicle = new Vehicle(PlayerIndex.One);
            Vector2 p1 = new Vector2(0, 0);
            Vector2 p2 = new Vector2(100, 0);
            Assert.True(vehicle.CalculateLineCollision(p1, p2, new Vector2(50, 9.9f)));
            Assert.False(vehicle.CalculateLineCollision(p1, p2, new Vector2(50, -10.1f)));
            // Beyond the ends, distance is measured to the end point: (-7,7) is about 9.9 from
            // (0,0) and touches, while (-8,8) is about 11.3 and does not.
            Assert.True(vehicle.CalculateLineCollision(p1, p2, new Vector2(-7, 7)));
            Assert.False(vehicle.CalculateLineCollision(p1, p2, new Vector2(-8, 8)));
            // (109.9,0) is 9.9 past (100,0) and touches; (110.1,0) is 10.1 past and does not.
            Assert.True(vehicle.CalculateLineCollision(p1, p2, new Vector2(109.9f, 0)));
            Assert.False(vehicle.CalculateLineCollision(p1, p2, new Vector2(110.1f, 0)));
        }

        [Fact]
        public void AKartAtTheRingBouncesTowardsTheCentreWithRumbleAndTheAiChoosesAgain()
        {
            using (BalloonCars game = Driver.InLocalMatch())
            {
                VertexPositionColor[] ring = Driver.Field<VertexPositionColor[]>(Driver.Field<World>(game, "world"), "pointList");
                Vehicle human = GameManager.instance.GetPlayer(PlayerIndex.One).vehicle;
                Vehicle ai = GameManager.instance.GetPlayer(PlayerIndex.Two).vehicle;
                // The human is placed midway along the first ring segment at height 0; the AI
                // starts 20 units from the centre in Attack, away from the ring.
                human.position = (ring[0].Position + ring[1].Position) * 0.5f;
                human.position.Y = 0;
                ai.position = new Vector3(0, 0, 20);
                ai.currentAIState = AIState.Attack;
                game.Tick();

                // The bounce is 2 units long, pointing from the kart to the centre, and is
                // compared in X and Z to four decimal places; pad One rumbles at 0.25 on both
                // motors.
                Vector3 towardsCentre = Vector3.Normalize(-human.position) * 2;
                Assert.Equal(towardsCentre.X, human.bounceVelocity.X, 4);
                Assert.Equal(towardsCentre.Z, human.bounceVelocity.Z, 4);
                Assert.Equal(new Vector2(0.25f, 0.25f), GamePad.GetVibration(PlayerIndex.One));
                // The AI away from the ring gets no bounce and keeps its Attack state.
                Assert.Equal(Vector3.Zero, ai.bounceVelocity);
                Assert.Equal(AIState.Attack, ai.currentAIState);

                // At a ring vertex the AI's state resets to NoState, so it chooses again.
                ai.position = ring[4].Position;
                game.Tick();
                Assert.Equal(AIState.NoState, ai.currentAIState);
            }
        }

        [Fact]
        public void OnlyInSuddenDeathABoostTriplesSpeedForAQuarterSecondThenRechargesForFive()
        {
            using (BalloonCars game = Driver.InLocalPlay())
            {
                Vehicle kart = GameManager.instance.GetPlayer(PlayerIndex.One).vehicle;
                game.Press(PlayerIndex.One, Buttons.A);
                // Outside sudden death, A leaves moveSpeed at 1.5.
                Assert.Equal(1.5f, kart.moveSpeed);

                GameManager.instance.suddenDeath = true;
                game.Press(PlayerIndex.One, Buttons.A);
                // In sudden death, A triples the speed to 4.5, and after 15 ticks it is back at
                // 1.5.
                Assert.Equal(4.5f, kart.moveSpeed, 4);
                game.Tick(15);
                Assert.Equal(1.5f, kart.moveSpeed, 4);

                game.Press(PlayerIndex.One, Buttons.A);
                // A press right after the boost changes nothing; after 300 more ticks the boost is
                // ready again.
                Assert.Equal(1.5f, kart.moveSpeed, 4);
                game.Tick(300);
                game.Press(PlayerIndex.One, Buttons.A);
                Assert.Equal(4.5f, kart.moveSpeed, 4);

                // DoBump ends a running boost and restores 1.5 at once.
                kart.DoBump();
                Assert.False(kart.isBoosting);
                Assert.Equal(1.5f, kart.moveSpeed, 4);
            }
        }

        [Fact]
        public void AKartThatLosesItsLastCanIsOutThreeSecondsLater()
        {
            using (BalloonCars game = Driver.InLocalPlay())
            {
                Player idle = GameManager.instance.GetPlayer(PlayerIndex.One);

                // Pad One's kart has not moved or bumped anything when spikes take its last can,
                // the one can that sudden death leaves.
                idle.noOfGasCans = idle.vehicle.noOfCans = 1;
                // Both the player's and the vehicle's can counts are set to 1, so HitGasCan takes
                // the last can and the kart is dead at once.
                idle.HitGasCan();
                Assert.True(idle.vehicle.dead);
                // Each frame's particle vertex buffer is released when the next frame makes its own.
                game.Tick();
                // The buffer is read after one tick and checked after the next, which must have
                // disposed of it.
                VertexBuffer particles = Driver.Field<VertexBuffer>(ParticleSystem.instance, "particleVertexBuffer");
                game.Tick();
                Assert.True(particles.IsDisposed);
                // 170 ticks after the hit the player is still in, and by 185 it is out, so the
                // three-second limit falls between them; CheckWin still reports no win.
                game.Tick(168);
                Assert.False(idle.playerOut);
                game.Tick(15);
                Assert.True(idle.playerOut);
                Assert.False(GameManager.instance.CheckWin());
            }
        }
    }
}
