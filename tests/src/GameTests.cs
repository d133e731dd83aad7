/*
 * Drives the whole game through one shared GameFixture, one feature per test: each test hands a
 * delegate to _fx.Run. Inside it, the test steers the game with simulated key presses (Press,
 * Choose), frame stepping (Frame, Frames, Until) and direct writes to game fields, then checks
 * screens, game state, entities, save files and printed output. Most tests first move the game to
 * a known place with BackToStart, ToMainMenu or ToPracticeRound, because the game object and its
 * save folder outlive each test. Private members are read through GameFixture.Field, and static
 * events are fired through GameFixture.Raise. A second session, made from another profile or
 * through OtherMachine, plays the remote side in the network tests.
 */
using System;
using System.IO;
using System.Linq;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.UI;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Avatars;
using DRARAVAN.Games.AvatarLazerWars.Network.Messages;
using DRARAVAN.Games.AvatarLazerWars;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace DRARAVAN.Tests
{
    /// <summary>
    /// The program's features, one test each, through the real game as Program makes it.
    /// </summary>
    [Collection("Game")]
    public class GameTests
    {
        /// <summary>
        /// xUnit hands one GameFixture to every test in the "Game" collection, which LibraryTests
        /// also joins, and runs those tests one after another. Each test therefore sees whatever
        /// screen, session, save file and paid state the previous one left.
        /// </summary>
        private GameFixture _fx;

        public GameTests(GameFixture fixture)
        {
            _fx = fixture;
        }

        /// <summary>
        /// Shorthand for the fixture's game, read afresh on each access.
        /// </summary>
        private AvatarLazerWarsGame Game { get { return _fx.Game; } }

        [Fact]
        public void StartShowsLoadingThenStartScreenOverMovingBackground()
        {
            // The start-up checks read values the fixture recorded (timeToLoad, CountdownHeard,
            // ThemeDuringCountdown, FirstScreens, FirstMenuScreen) before BackToStart changes the
            // live screens.
            _fx.Run(delegate
            {
                // The loading screen's clock ran while the loader waited out the countdown.
                Assert.True(GameFixture.Field<TimeSpan>(Game, "timeToLoad") < TimeSpan.FromSeconds(8));
                // The countdown must have been heard, and the theme must not have played during
                // it; by now the music cue is set.
                Assert.True(_fx.CountdownHeard);
                Assert.False(_fx.ThemeDuringCountdown, "the theme waits for the countdown");
                Assert.NotNull(Game._musicCue);
                // Then the menu background under the menu group, the start screen on top.
                Assert.Equal(new Screen[] { Game._menuBack, Game._menuGroup }, _fx.FirstScreens);
                // FirstScreens is compared in order, so the menu background must come before the
                // menu group, and the first screen inside that group must be the start screen
                // itself.
                Assert.Same(Game._startScreen, _fx.FirstMenuScreen);

                // Returning to the start screen first gives a settled menu; comparing the camera's
                // LocalPosition before and after ten frames shows the background scene keeps
                // updating while the menu is up.
                _fx.BackToStart();
                Vector3 before = Game._menuBack.Scene.ActiveCamera.LocalPosition;
                _fx.Frames(10);
                // NotEqual is strict: a camera that stands still for these ten frames fails even
                // if it would move later.
                Assert.NotEqual(before, Game._menuBack.Scene.ActiveCamera.LocalPosition);
            });
        }

        [Fact]
        public void StartOnControllerOneOpensTheMainMenu()
        {
            _fx.Run(delegate
            {
                // After ToMainMenu, storage must be ready, and the signed-in gamertag must appear
                // both on the player's stats and in the high-score table.
                _fx.ToMainMenu();
                Assert.True(SaveManager.StorageReady);
                Assert.Equal("LocalPlayer", Game._player.Stats.GamerTag);
                Assert.Contains(Game.HighScores.Scores, s => s.GamerTag == "LocalPlayer");
                // The item texts are compared in order, so adding, renaming or moving an entry
                // breaks this check; other tests also select entries through Choose by these exact
                // texts.
                Assert.Equal(new[] { "Practice Mode", "Play Online", "Controls", "Purchase Now", "Top Players" },
                    Game._mainMenu.Controls.Select(c => c.Text).ToArray());
            });
        }

        [Fact]
        public void PracticeModeHostsAnOfflineRound()
        {
            _fx.Run(delegate
            {
                _fx.ToMainMenu();
                // The connecting screen may show only briefly, so its DeActivated event is caught
                // instead of polling the current screen between frames.
                bool connecting = false;
                EventHandler left = delegate { connecting = true; };
                Game._joinScreen.DeActivated += left;
                _fx.Press(Keys.Space);
                _fx.Until(() => Game.ScreenManager.CurrentScreen == Game._gameGroup);
                // The handler is detached again so it does not stay attached to the shared game
                // for later tests.
                Game._joinScreen.DeActivated -= left;
                Assert.True(connecting, "the connecting screen was shown");
                // An offline practice round still runs on a network session with this machine as
                // host, and it starts in ReviewState with the game UI in front.
                Assert.True(Game.CurrentNetworkSession.IsHost);
                Assert.Same(Game._gameUI, Game._gameUIGRoup.CurrentScreen);
                Assert.IsType<ReviewState>(Game.CurrentGameState);
                // Waits for gun selection to be offered and for the review countdown to drop below
                // ten seconds, which shows the clock is running.
                _fx.Until(() => Game._gameUI.ChooseGunMode && ((ReviewState)Game.CurrentGameState).reviewTime < TimeSpan.FromSeconds(10));

                ((ReviewState)Game.CurrentGameState).reviewTime = TimeSpan.Zero;
                // With reviewTime forced to zero just above, the wait lasts only until the state
                // becomes PlayingState.
                _fx.Until(() => Game.CurrentGameState is PlayingState);
                _fx.Frames(2);
                // Only X and Z are matched against a spawn point, each within 0.01; the height is
                // not compared.
                Vector3 at = Game._player.LocalPosition;
                Assert.Contains(Game._spawnPoints, p => Math.Abs(p.X - at.X) < 0.01f && Math.Abs(p.Z - at.Z) < 0.01f);
                // A fresh practice round holds exactly TotalPowerUps power-ups and TotalDummies
                // target dummies among the environment's items, and it shows the targets prompt in
                // _onScreenMessage2.
                Assert.Equal(AvatarLazerWarsGame.TotalPowerUps, Game._environment._gameItems.Values.OfType<Powerup>().Count());
                Assert.Equal(AvatarLazerWarsGame.TotalDummies, Game._environment._gameItems.Values.OfType<DummyAvatar>().Count());
                Assert.Equal("Shoot the Targets", GameFixture.Field<string>(Game._gameUI, "_onScreenMessage2"));
            });
        }

        [Fact]
        public void PlayingMovesShootsScoresAndPicksUp()
        {
            _fx.Run(delegate
            {
                _fx.ToPracticeRound();
                PlayerEntity player = Game._player;

                Vector3 start = player.LocalPosition;
                // The right vector is taken from the rotation before any movement, so the strafe
                // check measures motion along the player's own right side rather than along world
                // X.
                Vector3 right = Vector3.Transform(Vector3.Right, player.LocalRotation);
                // Press(20, W) must move the player more than half a unit in some direction.
                _fx.Press(20, Keys.W);
                Assert.True(Vector3.Distance(start, player.LocalPosition) > 0.5f, "walk");
                start = player.LocalPosition;
                _fx.Press(20, Keys.D);
                // Displacement projected on the starting right vector must exceed 0.5, so drifting
                // left or only forward fails.
                Assert.True(Vector3.Dot(player.LocalPosition - start, right) > 0.5f, "strafe");
                // W and LeftShift are set together before five frames run; local forward is
                // negative Z, so sprinting shows as a LocalVelocity.Z below -8.
                _fx.Input.Keys = new[] { Keys.W, Keys.LeftShift };
                _fx.Frames(5);
                Assert.True(player.PlayerPhysics.LocalVelocity.Z < -8, "sprint");
                _fx.Press(Keys.Space);
                _fx.Frames(3);
                // Three frames after Space, the player must be higher than 0.1 on Y.
                Assert.True(player.LocalPosition.Y > 0.1f, "jump");
                _fx.Frames(60);
                // After sixty frames the jump is over; thirty more frames must leave Y exactly
                // unchanged and within 0.1 of zero, so the player rests on the floor.
                float y = player.LocalPosition.Y;
                _fx.Frames(30);
                Assert.Equal(y, player.LocalPosition.Y);
                Assert.InRange(y, -0.1f, 0.1f);
                Quaternion turn = player.LocalRotation;
                float pitch = player.torsoPitch;
                _fx.Press(10, Keys.L, Keys.I);
                Assert.NotEqual(turn, player.LocalRotation);
                Assert.True(player.torsoPitch > pitch, "aim");
                // Shoot from the open middle of the level, away from walls.
                player.torsoPitch = 0.5f;
                player.LocalPosition = new Vector3(3, 0, 3);
                // Thirty frames pass at the new position and pitch before the first shot.
                _fx.Frames(30);

                // Fire: ammo goes down and a paintball leaves the barrel when the shot comes back.
                _fx.Press(Keys.F);
                // One press of F spends exactly one round, and Single requires exactly one
                // paintball in the scene, no more.
                Assert.Equal(player.Gun.MaxAmmo - 1, player.Gun.Ammo);
                PaintBall shot = Game._gameScreen.Scene.Children.OfType<PaintBall>().Single();
                // The paintball must start within 3 units of the gun's world position.
                Assert.True(Vector3.Distance(shot.LocalPosition, player.Gun.WorldPosition) < 3);

                // A target on the line of fire is consumed, scores a point and is replaced.
                Vector3 line = Vector3.Normalize(shot.PaintballPhysics.WorldVelocity);
                // The target is put two units ahead of the paintball along its velocity and set
                // down at Y 0; a minute of LifeTime keeps it from expiring while the test waits.
                Vector3 onLine = shot.LocalPosition + line * 2;
                DummyAvatar target = Game._environment._gameItems.Values.OfType<DummyAvatar>().First(d => d.IsActive);
                target.LifeTime = TimeSpan.FromMinutes(1);
                target.LocalPosition = new Vector3(onLine.X, 0, onLine.Z);
                // The second shot is fired only once the gun is ready again and the first
                // paintball has left the scene.
                _fx.Until(() => player.Gun.ReadyToShoot && !Game._gameScreen.Scene.Children.OfType<PaintBall>().Any());
                _fx.Press(Keys.F);
                // The hit gets up to 60 frames. The consumed target leaves _gameItems, yet the
                // dummy count is back at TotalDummies, so a replacement was added.
                _fx.Until(() => player.Points == 1, 60);
                Assert.DoesNotContain(target, Game._environment._gameItems.Values);
                Assert.Equal(AvatarLazerWarsGame.TotalDummies, Game._environment._gameItems.Values.OfType<DummyAvatar>().Count());

                // An empty gun says so, and an ammo power-up refills it.
                player.Gun.Ammo = 0;
                // With Ammo forced to 0 above, pressing F must put "Out of Ammo" into the UI's
                // _onScreenMessage field.
                _fx.Frames(20);
                _fx.Press(Keys.F);
                Assert.Equal("Out of Ammo", GameFixture.Field<string>(Game._gameUI, "_onScreenMessage"));
                // An active ammo power-up moved onto the player must be picked up within 10 frames
                // and fill Ammo to MaxAmmo.
                GameItemEntity ammo = Game._environment._gameItems.Values.First(i => i.ItemType == GameItemTypes.PowerUpAmmo && i.IsActive);
                ammo.LocalPosition = player.LocalPosition;
                _fx.Until(() => player.Gun.Ammo == player.Gun.MaxAmmo, 10);

                // An accuracy power-up halves the spread until it runs out.
                player.GiveAccuracyPowerUp();
                // One frame after GiveAccuracyPowerUp the multiplier is 0.5; shrinking the timer
                // to one millisecond makes it run out within two frames, back to 1.0.
                _fx.Frame();
                Assert.Equal(0.5f, player.AccuracyMult);
                player.AccuracyPowerUpTimer = TimeSpan.FromMilliseconds(1);
                _fx.Frames(2);
                Assert.Equal(1.0f, player.AccuracyMult);

                // A full-version power-up only shows the buy prompt in trial.
                GameItemEntity full = Game._environment._gameItems.Values.First(i => i.FullOnly && i.IsActive && i.Eligible(player));
                // The item must be full-only, active and eligible for this player. Touching it in
                // trial starts the _showBuy timer and sets the message, but the item stays in
                // _gameItems.
                full.LocalPosition = player.LocalPosition;
                _fx.Frames(2);
                Assert.True(GameFixture.Field<TimeSpan>(Game._gameUI, "_showBuy") > TimeSpan.Zero);
                Assert.Equal("Powerups available in full mode only", GameFixture.Field<string>(Game._gameUI, "_onScreenMessage"));
                Assert.Contains(full, Game._environment._gameItems.Values);
                // Moving the item far off keeps the player from touching it again in the rest of
                // the test.
                full.LocalPosition = new Vector3(100, 0, 100);

                // Escape held for a frame shows the scores, and pressing Y from there must print
                // text mentioning the marketplace, ignoring case.
                _fx.Input.Keys = new[] { Keys.Escape };
                _fx.Frame();
                Assert.True(Game._gameUI.ShowScores);
                Assert.Contains("marketplace", _fx.Printed(() => _fx.Press(Keys.Y)), StringComparison.OrdinalIgnoreCase);
                // Holding C switches to the front camera; pressing Keys.None afterwards brings the
                // third-person camera back.
                _fx.Input.Keys = new[] { Keys.C };
                _fx.Frame();
                Assert.Same(player.CameraFront, Game._gameScreen.Scene.ActiveCamera);
                _fx.Press(Keys.None);
                Assert.Same(player.Camera3rdPerson, Game._gameScreen.Scene.ActiveCamera);
            });
        }

        [Fact]
        public void RoundEndReviewsSavesAndStartsTheNextRound()
        {
            _fx.Run(delegate
            {
                _fx.ToPracticeRound();
                // The save is deleted first, so its existence afterwards shows that the round end
                // wrote it.
                string save = Path.Combine(_fx.SaveFolder, "savegame.sav");
                File.Delete(save);
                Game._player.AddPoints(5);
                // Five points are added, and 0.05 seconds left lets the round end within the
                // 30-frame wait.
                Game._gameMode.TimeRemaining = TimeSpan.FromSeconds(0.05);
                _fx.Until(() => Game.CurrentGameState is ReviewState, 30);
                _fx.Frame();

                // The first queued action must play one of four animations: FlairUp, LoopPose02,
                // Flair01 or LoopDance02.
                DRARAVAN.Avatars.Actions.PlayAnimationAction dance =
                    Assert.IsType<DRARAVAN.Avatars.Actions.PlayAnimationAction>(Game._player.ActionQueue.Peek());
                Assert.Contains(dance.AnimationID, new[] { AnimationID.FlairUp, AnimationID.LoopPose02,
                    AnimationID.Flair01, AnimationID.LoopDance02 });
                // Review shows the player through the front camera.
                Assert.Same(Game._player.CameraFront, Game._gameScreen.Scene.ActiveCamera);
                // Assert.Same requires the table to hold the player's own Stats object as the only
                // LocalPlayer entry.
                Assert.Same(Game._player.Stats, Game.HighScores.Scores.Single(s => s.GamerTag == "LocalPlayer"));
                Assert.True(File.Exists(save));
                // Every game item is cleared during review.
                Assert.Empty(Game._environment._gameItems);

                ((ReviewState)Game.CurrentGameState).reviewTime = TimeSpan.Zero;
                // Ending review starts the next round with points back at 0 and the player active.
                _fx.Until(() => Game.CurrentGameState is PlayingState, 30);
                Assert.Equal(0, Game._player.Points);
                Assert.True(Game._player.IsActive);
            });
        }

        [Fact]
        public void InGameMenuResumesShowsControlsInvitesAndExitsToTheMenu()
        {
            _fx.Run(delegate
            {
                _fx.ToPracticeRound();
                // Enter opens the in-game menu over the game UI; its five entries are checked in
                // order, with Purchase Now first.
                _fx.Press(Keys.Enter);
                Assert.Same(Game._inGameMenu, Game._gameUIGRoup.CurrentScreen);
                Assert.Equal(new[] { "Purchase Now", "Return To Game", "Controls", "Invite Friends", "Exit To Menu" },
                    Game._inGameMenu.Controls.Select(c => c.Text).ToArray());

                // Return To Game puts the game UI back in front.
                _fx.Choose(Game._inGameMenu, "Return To Game");
                Assert.Same(Game._gameUI, Game._gameUIGRoup.CurrentScreen);

                _fx.Press(Keys.Enter);
                _fx.Choose(Game._inGameMenu, "Controls");
                Assert.Same(Game._controlsScreenInGame, Game._gameUIGRoup.CurrentScreen);
                // B on the in-game controls screen goes back to the in-game menu, not to the game.
                _fx.Press(Keys.B);
                Assert.Same(Game._inGameMenu, Game._gameUIGRoup.CurrentScreen);

                // Invite Friends must print something containing "invit", compared ignoring case.
                Assert.Contains("invit", _fx.Printed(() => _fx.Choose(Game._inGameMenu, "Invite Friends")), StringComparison.OrdinalIgnoreCase);

                string save = Path.Combine(_fx.SaveFolder, "savegame.sav");
                File.Delete(save);
                // Exit To Menu ends the session, returns to the main menu inside the menu group
                // and writes the save that was deleted just above.
                _fx.Choose(Game._inGameMenu, "Exit To Menu");
                Assert.Null(Game.CurrentNetworkSession);
                Assert.Same(Game._menuGroup, Game.ScreenManager.CurrentScreen);
                Assert.Same(Game._mainMenu, Game._menuGroup.CurrentScreen);
                Assert.True(File.Exists(save));
            });
        }

        [Fact]
        public void ControlsScreenOpensFromTheMainMenuAndAnyButtonReturns()
        {
            _fx.Run(delegate
            {
                _fx.ToMainMenu();
                _fx.Choose(Game._mainMenu, "Controls");
                Assert.Same(Game._controlsScreen, Game._menuGroup.CurrentScreen);
                // One frame passes after opening the screen; X is then pressed as the any-button
                // return.
                _fx.Frame();
                _fx.Press(Keys.X);
                Assert.Same(Game._mainMenu, Game._menuGroup.CurrentScreen);
            });
        }

        [Fact]
        public void PurchaseNowOpensTheMarketplaceAndStaysInTrial()
        {
            _fx.Run(delegate
            {
                _fx.ToMainMenu();
                // Purchase Now must print text mentioning the marketplace both from the main menu
                // and from the in-game menu.
                Assert.Contains("marketplace", _fx.Printed(() => _fx.Choose(Game._mainMenu, "Purchase Now")), StringComparison.OrdinalIgnoreCase);

                _fx.ToPracticeRound();
                _fx.Press(Keys.Enter);
                Assert.Contains("marketplace", _fx.Printed(() => _fx.Choose(Game._inGameMenu, "Purchase Now")), StringComparison.OrdinalIgnoreCase);

                _fx.BackToStart();
                // Escape on the start screen opens the upsell screen. Enter there prints the
                // marketplace text, and since the game is still in trial, the upsell screen is
                // still current a frame later.
                _fx.Press(Keys.Escape);
                Assert.Same(Game._upSellScreen, Game._menuGroup.CurrentScreen);
                Assert.Contains("marketplace", _fx.Printed(() => _fx.Press(Keys.Enter)), StringComparison.OrdinalIgnoreCase);
                _fx.Frame();
                Assert.Same(Game._upSellScreen, Game._menuGroup.CurrentScreen);
            });
        }

        [Fact]
        public void PlayOnlineAndTopPlayersNeedTheFullGame()
        {
            _fx.Run(delegate
            {
                _fx.ToMainMenu();
                // In trial, both entries print "Full Game Required", no session is made and the
                // main menu stays current.
                Assert.Contains("Full Game Required", _fx.Printed(() => _fx.Choose(Game._mainMenu, "Play Online")));
                Assert.Contains("Full Game Required", _fx.Printed(() => _fx.Choose(Game._mainMenu, "Top Players")));
                Assert.Null(Game.CurrentNetworkSession);
                Assert.Same(Game._mainMenu, Game._menuGroup.CurrentScreen);

                // SetPaid(true) takes the game out of trial before the online checks.
                GameFixture.SetPaid(true);
                _fx.Frame();
                // A PlayerMatch session is made from a second profile with OtherMachine's
                // properties, room for 16 gamers and no private slots, so Play Online has one to
                // find.
                NetworkSession other = NetworkSession.EndCreate(NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch,
                    new[] { GameFixture.SecondProfile("OtherMachine") }, 16, 0, OtherMachine.Properties(), null, null));
                _fx.Choose(Game._mainMenu, "Play Online");
                _fx.Until(() => Game.ScreenManager.CurrentScreen == Game._gameGroup, 10);
                // Play Online joins that session rather than hosting: the game is not host, and
                // both gamers are in it.
                Assert.False(Game.CurrentNetworkSession.IsHost);
                Assert.Equal(2, Game.CurrentNetworkSession.AllGamers.Count);
                // Disposing the other session must end the game's session too, within 10 frames.
                other.Dispose();
                _fx.Until(() => Game.CurrentNetworkSession == null, 10);

                // With no session left to join, Play Online hosts one; EndCurrentGame closes it
                // before Top Players is chosen.
                _fx.Choose(Game._mainMenu, "Play Online");
                _fx.Until(() => Game.ScreenManager.CurrentScreen == Game._gameGroup, 10);
                Assert.True(Game.CurrentNetworkSession.IsHost);
                Game.EndCurrentGame();

                _fx.Choose(Game._mainMenu, "Top Players");
                Screen scores = Assert.IsType<DRARAVAN.Games.AvatarLazerWars.Screens.HighScoresScreen>(Game._menuGroup.CurrentScreen);
                _fx.Frame();
                // The Score header stands after the Rank and Player columns, not inside Player's.
                SpriteFont font = GameFixture.Field<SpriteFont>(scores, "_UIFont");
                // Column widths come from measuring "Rank ", twenty X characters plus a space, and
                // "999 " in the screen's own font, and the three are centred in 1280 pixels. With
                // widths 60, 400 and 50, start is (1280 − 510) / 2 = 385.
                float rank = font.MeasureString("Rank ").X, name = font.MeasureString("XXXXXXXXXXXXXXXXXXXX ").X;
                float start = (1280 - rank - name - font.MeasureString("999 ").X) / 2;
                // Only the top LineSpacing rows of the 1280-wide target are read back, so the
                // headers must be drawn within that band.
                Color[] pixels = new Color[1280 * font.LineSpacing];
                using (RenderTarget2D target = new RenderTarget2D(Game.GraphicsDevice, 1280, 720))
                {
                    // The screen is drawn into an off-screen target, and the device is set back to
                    // the back buffer before the pixels are read.
                    Game.GraphicsDevice.SetRenderTarget(target);
                    scores.Draw(Game.GraphicsDevice, Game.SpriteBatch, new GameTime());
                    Game.GraphicsDevice.SetRenderTarget(null);
                    target.GetData(0, new Rectangle(0, 0, 1280, font.LineSpacing), pixels, 0, pixels.Length);
                }
                // The orange lambda scans whole pixel columns from its from bound up to its to
                // bound, both truncated to ints, for any Color.Orange pixel in the band; from
                // 100.7 to 150.2 it checks x 100 through 148.
                Func<float, float, bool> orange = (from, to) => Enumerable.Range((int)from, (int)(to - from))
                    .Any(x => Enumerable.Range(0, font.LineSpacing).Any(y => pixels[y * 1280 + x] == Color.Orange));
                // No orange may appear in the last rank-width of the Player column (start + name
                // up to start + rank + name), while the Score header's width right after the
                // Player column must contain orange.
                Assert.False(orange(start + name, start + rank + name));
                Assert.True(orange(start + rank + name, start + rank + name + font.MeasureString("Score").X));
                // B returns to the main menu, and BackToStart leaves the start screen current for
                // the next test.
                _fx.Press(Keys.B);
                Assert.Same(Game._mainMenu, Game._menuGroup.CurrentScreen);
                _fx.BackToStart();
            });
        }

        [Fact]
        public void TwoMachinesStayInStep()
        {
            _fx.Run(delegate
            {
                _fx.ToPracticeRound();
                // OtherMachine joins the running practice round over SystemLink, and both players
                // must appear in _netPlayers within 10 frames.
                OtherMachine other = OtherMachine.Join(NetworkSessionType.SystemLink);
                _fx.Until(() => Game._netPlayers.Count == 2, 10);
                // The remote player is the entry whose key is not local.
                PlayerEntity remote = Game._netPlayers.Single(p => !p.Key.IsLocal).Value;
                _fx.Frames(30);
                // Once a second player is present, no target dummies remain among the items.
                Assert.Empty(Game._environment._gameItems.Values.OfType<DummyAvatar>());
                // The distinct message types the other machine received during those frames must
                // include each of these six.
                Type[] got = other.Receive().Select(m => m.GetType()).Distinct().ToArray();
                foreach (Type type in new[] { typeof(AvatarDescriptionMessage), typeof(GunChangeMessage), typeof(ScoreMessage),
                    typeof(HighScoreMessage), typeof(GameStateMessage), typeof(ItemCreatedMessage) })
                {
                    Assert.Contains(type, got);
                }

                // From here on, the other machine sends as its own gamer, and each step checks the
                // effect on the remote player or on this game after one or two frames.
                AvatarDescriptionMessage.Send(other.Gamer);
                PlayerEntity theirs = new PlayerEntity(Game._avatarAnimations);
                theirs.LocalPosition = new Vector3(5, 0, 5);
                // A PlayerEntity built to carry the position (5, 0, 5) is sent with controller
                // Two; the remote copy must end up within 0.1 of that point with its avatar Ready.
                PlayerUpdateMessage.Send(other.Gamer, theirs, new DRARAVAN.Input.GameController(PlayerIndex.Two));
                _fx.Frames(2);
                Assert.Equal(AvatarRendererState.Ready, remote.AvatarState);
                Assert.True(Vector3.Distance(new Vector3(5, 0, 5), remote.LocalPosition) < 0.1f);

                theirs.Stats.Kills = 2;
                // Kills set on the sent entity must carry over to the remote player's stats.
                ScoreMessage.Send(other.Gamer, theirs);
                _fx.Frame();
                Assert.Equal(2, remote.Stats.Kills);

                int shots = Game._gameScreen.Scene.Children.OfType<PaintBall>().Count();
                // A shot with seed 42, one shot, aimed at (5, 1, 20) must add paintballs to this
                // scene.
                ShootMessage.Send(other.Gamer, 42, 1, new Vector3(5, 1, 20));
                _fx.Frame();
                Assert.True(Game._gameScreen.Scene.Children.OfType<PaintBall>().Count() > shots);

                // The hit names the gamer in the other session that is not local there, which is
                // this game's gamer. The shooter gets 10 points, and the local player goes
                // inactive.
                PlayerHitMessage.Send(other.Gamer, other.Session.AllGamers.Single(g => !g.IsLocal));
                _fx.Frame();
                Assert.Equal(10, remote.Points);
                Assert.False(Game._player.IsActive);
                // The local player must come back within 400 frames at a spawn point, matched on X
                // and Z.
                _fx.Until(() => Game._player.IsActive, 400);
                Vector3 at = Game._player.LocalPosition;
                Assert.Contains(Game._spawnPoints, p => Math.Abs(p.X - at.X) < 0.01f && Math.Abs(p.Z - at.Z) < 0.01f);

                int powerups = Game._environment._gameItems.Values.OfType<Powerup>().Count();
                // An ammo power-up with ID 99999 and a 30-second life is created on the other
                // side, then reported consumed with the flag true.
                Powerup item = Powerup.Create(GameItemTypes.PowerUpAmmo, 99999, TimeSpan.FromSeconds(30));
                ItemCreatedMessage.Send(other.Gamer, item);
                _fx.Frame();
                Assert.True(Game._environment._gameItems.ContainsKey(99999));
                ItemConsumedMessage.Send(other.Gamer, item, true);
                _fx.Frame();
                Assert.False(Game._environment._gameItems.ContainsKey(99999));
                // After consumption the power-up count is one higher than before 99999 arrived,
                // although 99999 itself is gone.
                Assert.Equal(powerups + 1, Game._environment._gameItems.Values.OfType<Powerup>().Count());

                // A teleport to (-5, 0, -5) with identity rotation and no leave effect must move
                // the remote player there.
                TeleportMessage.Send(other.Gamer, new Vector3(-5, 0, -5), Quaternion.Identity, false);
                _fx.Frame();
                Assert.True(Vector3.Distance(new Vector3(-5, 0, -5), remote.LocalPosition) < 0.1f);

                // When the other session ends, the game drops back to one player, and the dummies
                // return to TotalDummies.
                other.Session.Dispose();
                _fx.Until(() => Game._netPlayers.Count == 1, 10);
                Assert.Equal(AvatarLazerWarsGame.TotalDummies, Game._environment._gameItems.Values.OfType<DummyAvatar>().Count());
            });
        }

        [Fact]
        public void WhatIsSavedIsWhatTheNextStartLoads()
        {
            _fx.Run(delegate
            {
                _fx.ToPracticeRound();
                // TotalPoints is set before Exit To Menu saves and cleared in memory afterwards,
                // so the 4321 seen after ToMainMenu must come from the save.
                Game._player.Stats.TotalPoints = 4321;
                _fx.Press(Keys.Enter);
                _fx.Choose(Game._inGameMenu, "Exit To Menu");
                Game._player.Stats.TotalPoints = 0;

                _fx.ToMainMenu();
                Assert.Equal(4321, Game._player.Stats.TotalPoints);
                Assert.Contains(Game.HighScores.Scores, s => s.GamerTag == "LocalPlayer" && s.TotalPoints == 4321);
            });
        }

        [Fact]
        public void BackReachesUpsellAndAdScreensAndStartQuits()
        {
            _fx.Run(delegate
            {
                // From the start screen, Escape opens the upsell screen, and B from there opens
                // the ad screen.
                _fx.BackToStart();
                _fx.Press(Keys.Escape);
                Assert.Same(Game._upSellScreen, Game._menuGroup.CurrentScreen);
                _fx.Press(Keys.B);
                Assert.Same(Game._adScreen, Game._menuGroup.CurrentScreen);
                bool exiting = false;
                // Enter on the ad screen must make the game raise Exiting; BackToStart then
                // returns to the start screen for later tests.
                Game.Exiting += delegate { exiting = true; };
                _fx.Press(Keys.Enter);
                Assert.True(exiting);
                _fx.BackToStart();
            });
        }

        [Fact]
        public void SigningOutDuringARoundReturnsToTheStartScreen()
        {
            _fx.Run(delegate
            {
                _fx.ToPracticeRound();
                // The static SignedOut event is fired for the player-one gamer; two frames later
                // the session must be gone, with the start screen current in the menu group.
                GameFixture.Raise(typeof(SignedInGamer), "SignedOut", null, new SignedOutEventArgs(Gamer.SignedInGamers[PlayerIndex.One]));
                _fx.Frames(2);
                Assert.Null(Game.CurrentNetworkSession);
                Assert.Same(Game._menuGroup, Game.ScreenManager.CurrentScreen);
                Assert.Same(Game._startScreen, Game._menuGroup.CurrentScreen);
            });
        }

        [Fact]
        public void AcceptingAnInvitationEndsTheRoundAndWarnsInTrial()
        {
            _fx.Run(delegate
            {
                _fx.ToPracticeRound();
                // Output printed while InviteAccepted fires and two frames run is collected. In
                // trial the round ends, the main menu shows and the text must include "Full Game
                // Required".
                string printed = _fx.Printed(delegate
                {
                    GameFixture.Raise(typeof(NetworkSession), "InviteAccepted", null,
                        new InviteAcceptedEventArgs(Gamer.SignedInGamers[PlayerIndex.One]));
                    _fx.Frames(2);
                });
                Assert.Null(Game.CurrentNetworkSession);
                Assert.Same(Game._mainMenu, Game._menuGroup.CurrentScreen);
                Assert.Contains("Full Game Required", printed);
                _fx.BackToStart();
            });
        }
    }
}
