/*
 * Initializes the common and avatars assemblies in that order, then starts AvatarLazerWarsGame
 * through TASGame.Run.
 */
using DRARAVAN;
using DRARAVAN.Reflection;
using DRARAVAN.Avatars;

namespace DRARAVAN.Games.AvatarLazerWars
{
    static class Program
    {
        static void Main(string[] args)
        {
            CommonAssembly.Initalize();
            AvatarsAssembly.Initalize();

            TASGame.Run<AvatarLazerWarsGame>("http://www.laser-game.example");
        }
    }
}
