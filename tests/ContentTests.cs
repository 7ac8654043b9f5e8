/*
 * Checks the arena data the game loads, and a kart-to-kart hit in a local match, by running a
 * BalloonCars instance that Driver builds and that Tick moves on frame by frame. The first test
 * reads GameManager's environment list after one frame. The second places two karts by hand, runs
 * two frames, then reads the gas cans and bounce velocities on both.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace BalloonCars.Tests
{
    /// <summary>The data under src/Content, as the game loads and uses it.</summary>
    public class ContentTests
    {
        [Fact]
        public void TheGameLoadsFiveArenasWithModelsAndARandomChoiceLast()
        {
            using (BalloonCars game = Driver.NewGame())
            {
                game.Tick();

                List<EnvironmentDetails> arenas = GameManager.instance.environmentManager.environmentList;
                // Five arenas with models plus one entry with none, six in all, and no two share a
                // name.
                Assert.Equal(6, arenas.Count);
                Assert.All(arenas.Take(5), arena => Assert.NotEmpty(arena.Models));
                Assert.Empty(arenas[5].Models);
                Assert.Equal(6, arenas.Select(arena => arena.Name).Distinct().Count());
            }
        }

        [Fact]
        public void InAMatchOneKartsSpikesTakeACanFromTheKartAheadAndBothBumpApart()
        {
            using (BalloonCars game = Driver.InLocalMatch())
            {
                World world = Driver.Field<World>(game, "world");
                Environment arena = Driver.Field<Environment>(world, "currentWorld");
                Assert.Single(Driver.Field<List<Model>>(arena, "worldModels"));

                Vehicle rear = GameManager.instance.GetPlayer(PlayerIndex.One).vehicle;
                Player ahead = GameManager.instance.GetPlayer(PlayerIndex.Two);
                // Both karts face rotation 0, one at the origin and one 12 units along +Z, so one
                // is directly ahead of the other; afterwards the one ahead goes from three cans to
                // two, the rear keeps three, and they bounce apart along Z in opposite directions.
                rear.position = Vector3.Zero;
                rear.rotation = 0;
                ahead.vehicle.position = new Vector3(0, 0, 12);
                ahead.vehicle.rotation = 0;

                // Draw moves the karts' collision spheres; the next frame's collisions use them.
                game.Tick(2);

                Assert.Equal(2, ahead.noOfGasCans);
                Assert.Equal(3, GameManager.instance.GetPlayer(PlayerIndex.One).noOfGasCans);
                Assert.True(rear.bounceVelocity.Z < 0);
                Assert.True(ahead.vehicle.bounceVelocity.Z > 0);
            }
        }
    }
}
