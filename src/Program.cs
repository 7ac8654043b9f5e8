/*
 * Entry point that creates the game, runs its loop, then disposes it.
 */
namespace BalloonCars
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (BalloonCars game = new BalloonCars())
            {
                game.Run();
            }
        }
    }
}
