// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices assembly (Xbox LIVE service, not rebuilt).
// A plain game component. It remembers its game so avatar renderers can reach the graphics device,
// and each update finishes loading the avatar renderers made since the previous update.
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        private static Game _currentGame;

        public GamerServicesComponent(Game game)
            : base(game)
        {
            _currentGame = game;
        }

        internal static Game CurrentGame { get { return _currentGame; } }

        public override void Update(GameTime gameTime)
        {
            AvatarRenderer.FinishLoading();
            base.Update(gameTime);
        }
    }
}
