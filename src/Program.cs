/*
 * Entry point: creates the game, runs its loop, and disposes it afterwards.
 */
namespace Pajamorama
{
    static class Program
    {
        static void Main()
        {
            using (CCakeFightGame game = new CCakeFightGame())
            {
                game.Run();
            }
        }
    }
}
