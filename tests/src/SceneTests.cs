/*
 * Tests the scene's paintball physics and the gun's seeded shot spread against the live game
 * shared through the "Game" fixture collection. Each test runs inside the fixture's Run, switches
 * to a practice round, then spawns paintballs directly or through the gun and steps the game with
 * Until until a condition holds.
 */
using System.Collections.Generic;
using System.Linq;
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

        /// <summary>
        /// Builds a red paintball owned by the player, adds it to the scene, then sets both
        /// LocalPosition and SetInitalPosition to the same start point before giving it a velocity
        /// and bounce count.
        /// </summary>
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
                // With zero bounces, a ball moving +X at 50 from x=25 must leave the scene near
                // x=29 and end with zero velocity.
                PaintBall ball = Fire(new Vector3(25, 1, 3), new Vector3(50, 0, 0), 0);
                _fx.Until(() => ball.Parent == null, 30);
                Assert.InRange(ball.LocalPosition.X, 28.9f, 29.01f);
                Assert.Equal(Vector3.Zero, ball.PaintballPhysics.WorldVelocity);

                // With one bounce the ball stays in the scene, its velocity's X flips to about -50
                // and its bounce count drops to 0.
                ball = Fire(new Vector3(25, 1, 3), new Vector3(50, 0, 0), 1);
                _fx.Until(() => ball.PaintballPhysics.WorldVelocity.X < 0, 30);
                Assert.NotNull(ball.Parent);
                Assert.Equal(0, ball.Bounces);
                Assert.Equal(-50, ball.PaintballPhysics.WorldVelocity.X, 1);
            });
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
                    // Counting children first lets Skip(before) keep only the paintballs this shot
                    // appends.
                    int before = Game._gameScreen.Scene.Children.Count;
                    gun.ProcessShootMessage(seed, 3, new Vector3(0, 1, 0));
                    return Game._gameScreen.Scene.Children.Skip(before).OfType<PaintBall>()
                        .Select(p => p.PaintballPhysics.WorldVelocity).ToList();
                }
                List<Vector3> first = Spread(7);
                Assert.Equal(3, first.Count);
                Assert.Equal(3, first.Distinct().Count());
                Assert.Equal(first, Spread(7));
                // A different seed must give a different spread.
                Assert.NotEqual(first, Spread(8));
                // Returns the gun to Basic so the shared game is not left with a shotgun for later
                // tests.
                gun.SetupGun(Gun.GunTypes.Basic);
            });
        }
    }
}
