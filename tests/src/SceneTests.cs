using System.Collections.Generic;
using System.Linq;
using DRARAVAN.Drawing.Drawing2D;
using DRARAVAN.Games.AvatarLazerWars;
using Microsoft.Xna.Framework;
using Xunit;

namespace DRARAVAN.Tests
{
    /// <summary>
    /// Scene, physics and collision as the game's entities use them.
    /// </summary>
    [Collection("Game")]
    public class SceneTests
    {
        private GameFixture _fx;

        public SceneTests(GameFixture fixture)
        {
            _fx = fixture;
        }

        private AvatarLazerWarsGame Game { get { return _fx.Game; } }

        private PaintBall Fire(Vector3 from, Vector3 velocity, int bounces)
        {
            PaintBall ball = PaintBall.Create(Game._player, Color.Red);
            Game._gameScreen.Scene.Children.Add(ball);
            ball.LocalPosition = from;
            ball.SetInitalPosition(from);
            ball.PaintballPhysics.LocalVelocity = velocity;
            ball.Bounces = bounces;
            return ball;
        }

        [Fact]
        public void PaintballStopsAtAWallOrBouncesOffIt()
        {
            _fx.Run(delegate
            {
                _fx.ToPracticeRound();
                PaintBall ball = Fire(new Vector3(25, 1, 3), new Vector3(50, 0, 0), 0);
                _fx.Until(() => ball.Parent == null, 30);
                Assert.InRange(ball.LocalPosition.X, 28.9f, 29.01f);
                Assert.Equal(Vector3.Zero, ball.PaintballPhysics.WorldVelocity);

                ball = Fire(new Vector3(25, 1, 3), new Vector3(50, 0, 0), 1);
                _fx.Until(() => ball.PaintballPhysics.WorldVelocity.X < 0, 30);
                Assert.NotNull(ball.Parent);
                Assert.Equal(0, ball.Bounces);
                Assert.Equal(-50, ball.PaintballPhysics.WorldVelocity.X, 1);
            });
        }

        [Fact]
        public void PlayerComesToRestOnTheFloor()
        {
            _fx.Run(delegate
            {
                _fx.ToPracticeRound();
                PlayerEntity player = Game._player;
                player.LocalPosition = new Vector3(3, 1.5f, 3);
                player.PlayerPhysics.WorldVelocity = Vector3.Zero;
                _fx.Until(() => player.LocalPosition.Y < 0.2f && player.PlayerPhysics.WorldVelocity == Vector3.Zero, 120);
                float y = player.LocalPosition.Y;
                _fx.Frames(30);
                Assert.Equal(y, player.LocalPosition.Y);
                // Within reach of the ground probe the player casts from 0.15 above its feet.
                Assert.InRange(y, -0.15f, 0.15f);
            });
        }

        private static Polygon2D Square(float x, float y, float size)
        {
            return new Polygon2D(new[] { new Vector2(x, y), new Vector2(x + size, y), new Vector2(x + size, y + size), new Vector2(x, y + size) });
        }

        private static List<Polygon2D> Find(CollsionTree tree, float x, float y, float width, float height)
        {
            List<Polygon2D> found = new List<Polygon2D>();
            tree.GetPolys(new RectangleF(x, y, width, height), found);
            return found;
        }

        [Fact]
        public void CollisionTreePlacesAndFindsPolygons()
        {
            CollsionTree tree = new CollsionTree(new RectangleF(0, 0, 100, 100), 2);
            Polygon2D corner = Square(10, 10, 5);
            Polygon2D straddling = Square(45, 10, 10);
            Polygon2D farCorner = Square(80, 80, 5);
            tree.Add(corner);
            tree.Add(straddling);
            tree.Add(farCorner);

            Assert.Equal(new[] { corner }, Find(tree, 0, 0, 20, 20));
            Assert.Equal(new[] { straddling }, Find(tree, 50, 0, 10, 30));
            Assert.Equal(new[] { farCorner }, Find(tree, 70, 70, 30, 30));
            Assert.Equal(3, Find(tree, 0, 0, 100, 100).Distinct().Count());
            Assert.Equal(3, Find(tree, 0, 0, 100, 100).Count);
            Assert.Empty(Find(tree, 200, 200, 10, 10));
            Assert.Empty(Find(tree, 20, 60, 10, 10));
        }

        [Fact]
        public void OneSeedGivesTheSameShotSpreadTwice()
        {
            _fx.Run(delegate
            {
                _fx.ToPracticeRound();
                Gun gun = Game._player.Gun;
                gun.SetupGun(Gun.GunTypes.Shotgun);
                List<Vector3> Spread(int seed)
                {
                    int before = Game._gameScreen.Scene.Children.Count;
                    gun.ProcessShootMessage(seed, 3, new Vector3(0, 1, 0));
                    return Game._gameScreen.Scene.Children.Skip(before).OfType<PaintBall>()
                        .Select(p => p.PaintballPhysics.WorldVelocity).ToList();
                }
                List<Vector3> first = Spread(7);
                Assert.Equal(3, first.Count);
                Assert.Equal(3, first.Distinct().Count());
                Assert.Equal(first, Spread(7));
                Assert.NotEqual(first, Spread(8));
                gun.SetupGun(Gun.GunTypes.Basic);
            });
        }
    }
}
