using System;
using System.IO;
using System.Linq;
using DRARAVAN.Drawing;
using DRARAVAN.Games.AvatarLazerWars;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace DRARAVAN.Tests
{
    /// <summary>
    /// One test per job of the program, through the real game as Program makes it.
    /// </summary>
    [Collection("Game")]
    public class JobTests
    {
        private GameFixture _fx;

        public JobTests(GameFixture fixture)
        {
            _fx = fixture;
        }

        private AvatarLazerWarsGame Game { get { return _fx.Game; } }

        [Fact]
        public void Job01_StartShowsLoadingThenStartScreenOverMovingBackground()
        {
            _fx.Run(delegate
            {
                Assert.True(_fx.LoadingFrames > 0);
                _fx.BackToStart();
                Assert.Same(Game._menuGroup, Game.ScreenManager.CurrentScreen);
                Assert.Same(Game._startScreen, Game._menuGroup.CurrentScreen);
                Vector3 before = Game._menuBack.Scene.ActiveCamera.LocalPosition;
                _fx.Frames(10);
                Assert.NotEqual(before, Game._menuBack.Scene.ActiveCamera.LocalPosition);
                Assert.False(GameFixture.Field<Microsoft.Xna.Framework.Audio.Cue>(Game, "_countDownCue").IsPlaying);
                Assert.NotNull(Game._musicCue);
            });
        }

        [Fact]
        public void Job02_StartOnControllerOneOpensTheMainMenu()
        {
            _fx.Run(delegate
            {
                _fx.ToMainMenu();
                Assert.True(SaveManager.StorageReady);
                Assert.Equal("LocalPlayer", Game._player.Stats.GamerTag);
                Assert.Contains(Game._player.Stats, Game.HighScores.Scores);
                Assert.Equal(new[] { "Practice Mode", "Play Online", "Controls", "Purchase Now", "Top Players" },
                    Game._mainMenu.Controls.Select(c => c.Text).ToArray());
            });
        }

        [Fact]
        public void Job03_PracticeModeHostsAnOfflineRound()
        {
            _fx.Run(delegate
            {
                _fx.ToMainMenu();
                _fx.Input.Keys = new[] { Keys.Space };
                _fx.Frame();
                Assert.Same(Game._joinScreen, Game._menuGroup.CurrentScreen);
                _fx.Input.Keys = new Keys[0];
                _fx.Until(() => Game.ScreenManager.CurrentScreen == Game._gameGroup);
                Assert.True(Game.CurrentNetworkSession.IsHost);
                Assert.Same(Game._gameUI, Game._gameUIGRoup.CurrentScreen);
                Assert.IsType<ReviewState>(Game.CurrentGameState);
                _fx.Until(() => Game._gameUI.ChooseGunMode && ((ReviewState)Game.CurrentGameState).reviewTime < TimeSpan.FromSeconds(10));

                ((ReviewState)Game.CurrentGameState).reviewTime = TimeSpan.Zero;
                _fx.Until(() => Game.CurrentGameState is PlayingState);
                _fx.Frames(2);
                Vector3 at = Game._player.LocalPosition;
                Assert.Contains(Game._spawnPoints, p => Math.Abs(p.X - at.X) < 0.01f && Math.Abs(p.Z - at.Z) < 0.01f);
                Assert.Equal(AvatarLazerWarsGame.TotalPowerUps, Game._environment._gameItems.Values.OfType<Powerup>().Count());
                Assert.Equal(AvatarLazerWarsGame.TotalDummies, Game._environment._gameItems.Values.OfType<DummyAvatar>().Count());
                Assert.Equal("Shoot the Targets", GameFixture.Field<string>(Game._gameUI, "_onScreenMessage2"));
            });
        }
    }
}
