/*
 * Draws the in-match heads-up display and the between-rounds weapon picker, and turns controller
 * input into gun choices for the local player. The constructor loads textures and fonts, places
 * the console and builds a small scene holding a spinning preview gun. OnUpdate counts down the
 * timers for two banner messages and the buy prompt. When the game reaches PlayingState, OnUpdate
 * leaves pick mode and gives the player the previewed gun if it is unlocked, sending a
 * GunChangeMessage. OnDraw chooses its content from the current game state, and during review it
 * switches pick mode back on once fewer than 10 seconds remain. All text building goes through one
 * reused StringBuilder and cached number strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DRARAVAN.Drawing.UI;
using DRARAVAN.Drawing.UI.Controls;
using Microsoft.Xna.Framework;
using DRARAVAN.Input;
using DRARAVAN.Audio;
using DRARAVAN.Drawing;
using DRARAVAN.Games.AvatarLazerWars.Network.Messages;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Games.AvatarLazerWars.Screens;

namespace DRARAVAN.Games.AvatarLazerWars.Screens
{
    /// <summary>
    /// Screen that owns the HUD state; ChooseGunMode is written by OnDraw during review and cleared
    /// by OnUpdate once play starts, so the two methods form a loop across rounds.
    /// </summary>
    public class InGameUI : Screen
    {
        /// <summary>
        /// On-screen console, drawn first in every OnDraw call.
        /// </summary>
        ConsoleControl console;
        /// <summary>
        /// Starts true, so the first round opens in pick mode until PlayingState is seen.
        /// </summary>
        public bool ChooseGunMode = true;
        SpriteFont _UIFont;
        SpriteFont _smallFont;

        /// <summary>
        /// Countdown for the buy prompt; a value above zero means the prompt is visible.
        /// </summary>
        TimeSpan _showBuy = TimeSpan.Zero;

        AvatarLazerWarsGame _game;

        /// <summary>
        /// Countdown and text for the first banner line; OnUpdate clamps the timer at zero, so
        /// "greater than zero" means shown.
        /// </summary>
        TimeSpan _onScreenMessageTime = TimeSpan.Zero;
        string _onScreenMessage = "";
        /// <summary>
        /// Second banner, drawn one UI line below the first.
        /// </summary>
        TimeSpan _onScreenMessageTime2 = TimeSpan.Zero;
        string _onScreenMessage2 = "";
        /// <summary>
        /// Set from outside; while true during play, the score table replaces the whole HUD.
        /// </summary>
        public bool ShowScores;

        Texture2D _chooseGunTitle;
        Texture2D _purchaseSign;
        Texture2D _arrow;
        Texture2D _lockedImage;
        Texture2D _crossHair;

        /// <summary>
        /// Separate scene and camera used only to render the previewed gun in the picker.
        /// </summary>
        Scene _gunScene = new Scene();
        PerspectiveCamera _gunCamera = new PerspectiveCamera();
        /// <summary>
        /// Preview gun; its GunType is the current choice, and OnUpdate copies it to the real
        /// player gun when play starts.
        /// </summary>
        Gun _selectedGun;
        /// <summary>
        /// Shared text buffer; every user first sets Length to 0, so only one string is built at a
        /// time.
        /// </summary>
        StringBuilder _builder = new StringBuilder();
        /// <summary>
        /// Replaces any earlier first-line message and shows it for 5 seconds; it is drawn only
        /// while the state is PlayingState and scores are hidden.
        /// </summary>
        public void ShowScreenMessage(string message)
        {
            _onScreenMessage = message;
            _onScreenMessageTime = TimeSpan.FromSeconds(5);
        }
        /// <summary>
        /// Same as ShowScreenMessage, but for the second line, which has its own 5 second timer.
        /// </summary>
        public void ShowScreenMessage2(string message)
        {
            _onScreenMessage2 = message;
            _onScreenMessageTime2 = TimeSpan.FromSeconds(5);
        }
        /// <summary>
        /// Restarts the 5 second buy prompt; OnDraw shows the prompt image only in trial mode.
        /// </summary>
        public void ShowBuyMessage()
        {
            _showBuy = TimeSpan.FromSeconds(5);
        }
        /// <summary>
        /// Cached decimal strings for 0–999 and two-digit strings for 0–59, filled by the static
        /// constructor.
        /// </summary>
        static string[] _numberStrings ;
        static string[] _numberStrings00 ;
        static Texture2D _controlsScreen;
        /// <summary>
        /// Returns a cached string for 0–999; negatives and values of 1000 or more fall back to
        /// value.ToString(), so 1500 gives a newly built "1500".
        /// </summary>
        public static string ToString(int value)
        {
            if (value >= 0 && value < _numberStrings.Length)
                return _numberStrings[value];
            return value.ToString();
        }
        /// <summary>
        /// Two-digit form for clock fields: 7 gives the cached "07"; values outside 0–59 are
        /// formatted with "00" on each call.
        /// </summary>
        public static string ToString00(int value)
        {
            if (value >= 0 && value < _numberStrings00.Length)
                return _numberStrings00[value];
            return value.ToString("00");
        }
        /// <summary>
        /// Runs before the first use of the class, so AvatarLazerWarsGame.Instance and its Content
        /// must already be available at that point.
        /// </summary>
        static InGameUI()
        {
            _controlsScreen  = AvatarLazerWarsGame.Instance.Content.Load<Texture2D>("Controls");
            _numberStrings = new string[1000];
            _numberStrings00 = new string[60];
            for (int i = 0; i < _numberStrings.Length;i++)
        {
            _numberStrings[i] = i.ToString();
        }
            for (int i = 0; i < _numberStrings00.Length;i++)
        {
            _numberStrings00[i] = i.ToString("00");
        }
        }

        /// <summary>
        /// Expects the game's graphics device to be ready, because the console layout and font
        /// choice read the viewport and back buffer.
        /// </summary>
        public InGameUI(AvatarLazerWarsGame game,SpriteFont uifont, SpriteFont consoleFont):base(true,true)
        {

            _game = game;
            Viewport port =    _game.GraphicsDevice.Viewport;
            Rectangle safeArea = port.TitleSafeArea;

            _UIFont = uifont;
            console = new ConsoleControl(consoleFont);
            console.GrabConsole();
            // The console sits at the top-left corner of the title-safe area and takes 30% of the
            // back buffer width and 25% of its height, for example 384x180 at 1280x720.
            console.Location = new Vector2(safeArea.Left,safeArea.Top);
            console.Size = new Vector2(_game.GraphicsDevice.PresentationParameters.BackBufferWidth * .3f, _game.GraphicsDevice.PresentationParameters.BackBufferHeight * .25f);
            _crossHair = game.Content.Load<Texture2D>("CrossHair");
            _chooseGunTitle = game.Content.Load<Texture2D>("ChooseWeapon");
            _purchaseSign = game.Content.Load<Texture2D>("PressYToPurchase");
            _arrow = game.Content.Load<Texture2D>("Arrow");
            _lockedImage = game.Content.Load<Texture2D>("Locked");

            // Only an exact 1080-pixel back buffer height gets the 1080 font; every other height
            // uses the 720 font.
            if (game.GraphicsDevice.PresentationParameters.BackBufferHeight == 1080)
            {
                _smallFont = game.Content.Load<SpriteFont>(@"Fonts\1080\Font1");
            }
            else
            {
                _smallFont = game.Content.Load<SpriteFont>(@"Fonts\720\Font1");
            }

            
            _gunScene.ActiveCamera = _gunCamera;
            // The preview starts as Basic, which is the first stop in the left/right cycle in
            // OnPlayerInput.
            _selectedGun = new Gun(null);
            _selectedGun.SetupGun(Gun.GunTypes.Basic);
            // Tipped -90° about X before the spin in OnUpdate adds rotation about Y.
            _selectedGun.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -MathHelper.PiOver2);
            _selectedGun.EnableDefaultLighting();
            _gunScene.Children.Add(_selectedGun);
            _gunCamera.LocalPosition = new Vector3(0,0, 1.0f);
        }

        /// <summary>
        /// Handles Back at any time and, while in pick mode, the trial purchase buttons and
        /// stepping through guns.
        /// </summary>
        protected override void OnPlayerInput(GameController controller, GameTime gameTime)
        {

            // Saves and ends the game, but the rest of this method still runs for the same input.
            if (controller.PressedButtons.Back == ButtonState.Pressed)
            {
                AvatarLazerWarsGame.Instance.SavePlayerData();
                AvatarLazerWarsGame.Instance.EndCurrentGame();
            }

            if (ChooseGunMode)
            {
                // In trial mode Y opens the marketplace for this controller, and on a
                // full-version-only gun X also opens it.
                if (Guide.IsTrialMode)
                {
                    // download
                    if (controller.PressedButtons.Y == ButtonState.Pressed)
                    {
                        _game.ShowMarketPlace(controller.PlayerIndex);
                    }
                    if (_selectedGun.FullModeOnly && (controller.PressedButtons.X == ButtonState.Pressed || controller.PressedButtons.Y == ButtonState.Pressed))
                    {
                        _game.ShowMarketPlace(controller.PlayerIndex);
                    }
                }

                // The stick counts only on the frame its X crosses 0.5 from below, for example
                // last 0.3 and current 0.7, so holding it right steps once; a move from 0.7 to 0.9
                // does nothing.
                if (controller.PressedDPad.Right == ButtonState.Pressed ||
                    (controller.LastState.ThumbSticks.Left.X < .5f && controller.CurrentState.ThumbSticks.Left.X > .5f) ||
                    controller.PressedButtons.RightShoulder == ButtonState.Pressed)
                {
                    SoundManager.Instance.PlayInstance("Click");
                    // Steps forward Basic→Improved→Shotgun→Auto and wraps to Basic; a GunType not
                    // listed leaves the gun unchanged, although the click still plays.
                    switch (_selectedGun.GunType)
                    {
                        case Gun.GunTypes.Basic:
                            {
                                _selectedGun.SetupGun(Gun.GunTypes.Improved);
                            }
                            break;
                        case Gun.GunTypes.Improved:
                            {
                                _selectedGun.SetupGun(Gun.GunTypes.Shotgun);
                            }
                            break;
                        case Gun.GunTypes.Shotgun:
                            {
                                _selectedGun.SetupGun(Gun.GunTypes.Auto);
                            }
                            break;
                        case Gun.GunTypes.Auto:
                            {
                                _selectedGun.SetupGun(Gun.GunTypes.Basic);
                            }
                            break;
                    }

                }
                // Mirror of the right step, with the threshold at -0.5; it cycles backward, so
                // Basic wraps to Auto.
                if (controller.PressedDPad.Left == ButtonState.Pressed ||
                    (controller.LastState.ThumbSticks.Left.X > -.5f && controller.CurrentState.ThumbSticks.Left.X < -.5f) ||
                    controller.PressedButtons.LeftShoulder == ButtonState.Pressed)
                {
                    SoundManager.Instance.PlayInstance("Click");
                    switch (_selectedGun.GunType)
                    {
                        case Gun.GunTypes.Basic:
                            {
                                _selectedGun.SetupGun(Gun.GunTypes.Auto);
                            }
                            break;
                        case Gun.GunTypes.Improved:
                            {
                                _selectedGun.SetupGun(Gun.GunTypes.Basic);
                            }
                            break;
                        case Gun.GunTypes.Shotgun:
                            {
                                _selectedGun.SetupGun(Gun.GunTypes.Improved);
                            }
                            break;
                        case Gun.GunTypes.Auto:
                            {
                                _selectedGun.SetupGun(Gun.GunTypes.Shotgun);
                            }
                            break;
                    }
                }

            }

            base.OnPlayerInput(controller, gameTime);
        }
        /// <summary>
        /// Runs the three timers down by the frame's elapsed time and clamps them at zero, then
        /// drives pick mode.
        /// </summary>
        protected override void OnUpdate(TASGame game, GameTime gameTime)
        {
            if (_onScreenMessageTime > TimeSpan.Zero)
            {
                _onScreenMessageTime -= gameTime.ElapsedGameTime;
                if (_onScreenMessageTime < TimeSpan.Zero)
                {
                    _onScreenMessageTime = TimeSpan.Zero;
                }
            }
            if (_onScreenMessageTime2 > TimeSpan.Zero)
            {
                _onScreenMessageTime2 -= gameTime.ElapsedGameTime;
                if (_onScreenMessageTime2 < TimeSpan.Zero)
                {
                    _onScreenMessageTime2 = TimeSpan.Zero;
                }
            }
            if (_showBuy > TimeSpan.Zero)
            {
                _showBuy -= gameTime.ElapsedGameTime;
                if (_showBuy < TimeSpan.Zero)
                {
                    _showBuy = TimeSpan.Zero;
                }
            }
            if (ChooseGunMode)
            {
                // ChooseGunMode is cleared before the unlock test, so the choice is applied at
                // most once each time pick mode is entered.
                if (_game.CurrentGameState is PlayingState)
                {

                    ChooseGunMode = false;
                    // Needs (not full-only, or not trial) and (enough total points, or UnlockAll).
                    // For example, PointMin 500 with 300 points and no UnlockAll fails, and the
                    // player keeps the current gun.
                    if ((!_selectedGun.FullModeOnly || !Guide.IsTrialMode) && (_selectedGun.PointMin <= _game._player.Stats.TotalPoints || _game._player.Stats.UnlockAll))
                    {
                        // The cast requires the local player's Gamer to be a LocalNetworkGamer.
                        // The message goes out before the local gun is changed.
                        GunChangeMessage.Send((LocalNetworkGamer)_game._player.Gamer, _selectedGun.GunType);
                        _game._player.Gun.SetupGun(_selectedGun.GunType);
                    }

                }
                else
                {
                    // waiting
                    AcceptInput = true; 
                    Quaternion rot = _selectedGun.LocalRotation;
                    rot = Quaternion.CreateFromAxisAngle(Vector3.UnitY, (float)gameTime.ElapsedGameTime.TotalSeconds * 3.0f) * rot;
                    // Normalizing each frame stops repeated quaternion products from drifting away
                    // from unit length.
                    rot.Normalize();
                    _selectedGun.LocalRotation = rot;
                }
            }
            else
            {
                // AcceptInput is set true only in the pick-mode branch above.
                AcceptInput = false;
            }

            base.OnUpdate(game, gameTime);
        }

        /// <summary>
        /// Orders players by Points from highest to lowest: with a at 10 and b at 30,
        /// 30.CompareTo(10) is positive, so a sorts after b.
        /// </summary>
        class CompareByScore : IComparer<PlayerEntity>
        {
            #region IComparer<PlayerEntity> Members

            public int Compare(PlayerEntity a, PlayerEntity b)
            {
                return b.Points.CompareTo(a.Points);
            }

            #endregion
        }
        /// <summary>
        /// Single shared instance, so sorting the score list creates no comparer.
        /// </summary>
        static CompareByScore comparer = new CompareByScore();

        // Display within game
        void DrawControlsHelp(SpriteBatch spriteBatch, Viewport viewport)
        {
            Rectangle safeArea = viewport.TitleSafeArea;
            float scale = viewport.Height / 1080.0f;

            int textWidth = (int)(_controlsScreen.Width * scale);
            spriteBatch.Draw(_controlsScreen, new Rectangle((viewport.Width - textWidth) / 2, safeArea.Top, textWidth, safeArea.Height), Color.White);
        }

        // Choose gun screen
        void DrawGunSelect(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime, Viewport viewport)
        {
            Rectangle safeArea = viewport.TitleSafeArea;
            
            float scale = viewport.Height / 1080.0f;
            Vector2 center = new Vector2(viewport.Width / 2, viewport.Height / 2);

            // gun
            _gunScene.Draw(device, gameTime);

            int textWidth = (int)(scale * _chooseGunTitle.Width);
            int textHeight = (int)(scale * _chooseGunTitle.Height);

            // title
            spriteBatch.Draw(_chooseGunTitle, new Rectangle((viewport.Width - textWidth) / 2, safeArea.Top, textWidth, textHeight), Color.White);

            _builder.Length = 0;
            _builder.Append("Your Total Points: ").Append(ToString(_game._player.Stats.TotalPoints));

            string gunName = _selectedGun.Name;

            Vector2 measure = _UIFont.MeasureString(_builder);

            // Total score
            DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _builder, new Vector2((viewport.Width - measure.X) / 2, safeArea.Top + textHeight), Color.Orange, Color.Black, 2);

           gunName = _selectedGun.Name;
            measure = _UIFont.MeasureString(gunName);

            int currentY = safeArea.Top + textHeight + _UIFont.LineSpacing * 3;
            // gun name
            DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, gunName, new Vector2((viewport.Width - measure.X) / 2, currentY), Color.White, Color.Black, 2);

            bool showLocked = false;

            // Score requirement
            currentY += (int)(350 * scale);
            // The trial check comes first, so a full-only gun in trial mode shows that reason even
            // when the points would also be too low.
            if (Guide.IsTrialMode && _selectedGun.FullModeOnly)
            {
                gunName = "Full Version Only";
                measure = _UIFont.MeasureString(gunName);
                DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, gunName, new Vector2((viewport.Width - measure.X) / 2, currentY ), Color.Red, Color.Black, 2);
                showLocked = true;
            }
            else if(_game._player.Stats.TotalPoints < _selectedGun.PointMin&& !_game._player.Stats.UnlockAll)
            {
                gunName = "Requires " + _selectedGun.PointMin.ToString() + " Points";
                measure = _UIFont.MeasureString(gunName);
                DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, gunName, new Vector2((viewport.Width - measure.X) / 2, currentY), Color.Red, Color.Black, 2);
                showLocked = true;

            }
            // The lock image is centered on the screen at 1.25 times scale, turned 45° and tinted
            // red, over the preview.
            if (showLocked)
            {
                spriteBatch.Draw(_lockedImage, center, null, Color.Red, MathHelper.PiOver4, new Vector2(_lockedImage.Width / 2, _lockedImage.Height / 2), new Vector2(scale * 1.25f, scale * 1.25f), SpriteEffects.None, 0.0f);
            }
            string line1 = "";
            string line2 = "";
            string line3 = "";
            string line4 = "";
            // Fixed stat text for each gun type; an unlisted type leaves all four lines empty.
            switch (_selectedGun.GunType)
            {
                case Gun.GunTypes.Basic:
                    line1 = "Accuracy: Low";
                    line2 = "Speed: Slow";
                    line3 = "Fire Rate: Slow";
                    line4 = "Special: Double Points";
                    break;
                case Gun.GunTypes.Improved:
                    line1 = "Accuracy: High";
                    line2 = "Speed: High";
                    line3 = "Fire Rate: Fast";
                    line4 = "Special: None";
                    break;
                case Gun.GunTypes.Shotgun:
                    line1 = "Accuracy: Very Low";
                    line2 = "Speed: Very Slow";
                    line3 = "Fire Rate: Very Slow";
                    line4 = "Special: Burst First";
                    break;
                case Gun.GunTypes.Auto:
                    line1 = "Accuracy: Low";
                    line2 = "Speed: Very High";
                    line3 = "Fire Rate: Very High";
                    line4 = "Special: Full Auto";
                    break;

            }
            // Stats start one UI line plus half a small line under the lock line, whether or not a
            // lock line was drawn.
            currentY += _UIFont.LineSpacing + _smallFont.LineSpacing / 2;
            Vector2 leftSize = _smallFont.MeasureString(line1);
            Vector2 leftSize2 = _smallFont.MeasureString(line2);
            // The left column is placed so that its widest line ends gap pixels left of center;
            // the right column starts gap pixels right of center. Gap is 40 at 1080 and 26 at 720.
            float maxLeftWidth = Math.Max(leftSize.X, leftSize2.X);

            int gap = (int)(scale * 40);

            // gun stats
            DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, line1, new Vector2(center.X - (maxLeftWidth + gap), currentY), Color.White, Color.Black, 2);
            DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, line2, new Vector2(center.X - (maxLeftWidth + gap), currentY + _smallFont.LineSpacing), Color.White, Color.Black, 2);

            DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, line3, new Vector2(center.X + gap, currentY), Color.White, Color.Black, 2);
            DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, line4, new Vector2(center.X + gap, currentY + _smallFont.LineSpacing), Color.White, Color.Black, 2);

            // right arrow
            textWidth = (int)(scale * _arrow.Width);
            textHeight = (int)(scale * _arrow.Height);
            // The right arrow's right edge touches the safe-area right edge; the left arrow is the
            // same texture mirrored and placed at the safe-area left edge.
            spriteBatch.Draw(_arrow, new Rectangle(safeArea.Right - textWidth, (viewport.Height - textHeight) / 2, textWidth, textHeight), Color.White);

            // left arrow
            spriteBatch.Draw(_arrow, new Rectangle(safeArea.Left,(viewport.Height - textHeight) / 2, textWidth, textHeight), null, Color.White, 0, new Vector2(0, 0), SpriteEffects.FlipHorizontally, 0);

            // The purchase sign sits one UI line above the bottom of the safe area, only in trial
            // mode.
            if (Guide.IsTrialMode)
            {
                textWidth = (int)(scale * _purchaseSign.Width);
                textHeight = (int)(scale * _purchaseSign.Height);
                spriteBatch.Draw(_purchaseSign, new Rectangle((viewport.Width - textWidth) / 2, safeArea.Bottom - (_UIFont.LineSpacing + textHeight), textWidth, textHeight), Color.White);
            }

        }
        /// <summary>
        /// Reused every draw to avoid a new list; cleared and refilled from _netPlayers each call.
        /// </summary>
        List<PlayerEntity> players = new List<PlayerEntity>();
        /// <summary>
        /// Shows "Players n/max" at the bottom-right of the safe area and a two-column table,
        /// centered horizontally and sorted by score from highest to lowest.
        /// </summary>
        void DrawScoreList(SpriteBatch spriteBatch, Viewport viewport)
        {
            Rectangle safeArea = viewport.TitleSafeArea;

            int gamers = _game.CurrentNetworkSession.AllGamers.Count;
            int max = _game.CurrentNetworkSession.MaxGamers;

            _builder.Length = 0;
            _builder.Append("Players ").Append(ToString(gamers)).Append("/").Append(ToString(max));
            Vector2 measure = _smallFont.MeasureString(_builder);

            DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, _builder, new Vector2(safeArea.Right - measure.X, safeArea.Bottom - measure.Y), Color.White, Color.Black, 2);
            float[] colWidth = new float[2];

            float totalWidth = 0;
            // Column widths come from fixed template strings rather than the real names and
            // scores, so the table keeps the same width every frame.
            totalWidth += colWidth[0] = _smallFont.MeasureString("XXXXXXXXXXXXXXXXXXX ").X;
            totalWidth += colWidth[1] = _smallFont.MeasureString("999 ").X;


            // center
            float baseX = (viewport.Width - totalWidth) * 0.5f;
            float baseY = safeArea.Top;

            DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, "Player", new Vector2(baseX, baseY), Color.Orange, Color.Black, 2);
            DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, "Score", new Vector2(baseX + colWidth[0], baseY), Color.Orange, Color.Black, 2);
            baseY += _smallFont.LineSpacing; 
            players.Clear();
            foreach (var pair in _game._netPlayers)
            {
                players.Add(pair.Value);
            }

            players.Sort(comparer);

            for (int idx = 0; idx < players.Count; idx++)
            {
                PlayerEntity p = players[idx];

                // Rows for local gamers are red and rows for remote gamers are white.
                DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, p.PlayerName, new Vector2(baseX, baseY), p.Gamer.IsLocal?Color.Red:Color.White, Color.Black, 2);
                DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, ToString( p.Points), new Vector2(baseX + colWidth[0], baseY), p.Gamer.IsLocal ? Color.Red : Color.White, Color.Black, 2);

                // The gamer picture is drawn only when a profile is present. It goes to the left
                // of the name in a square 90% of the line height, pushed down by the other 10%; a
                // 30 px line gives a 27 px square offset 3 px.
                if (p.Profile != null)
                {
                    float gamerSize = _smallFont.LineSpacing * .9f;
                    float gamerPad = _smallFont.LineSpacing - gamerSize;
                    spriteBatch.Draw(p.GamerPicture, new Rectangle((int)(baseX - _smallFont.LineSpacing), (int)(baseY + gamerPad), (int)gamerSize, (int)gamerSize), Color.White);
                }

                baseY += _smallFont.LineSpacing;
            }

        }

        // Main UI drawing
        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            console.Draw(device, spriteBatch, gameTime, false);
            spriteBatch.Begin();

            Viewport viewport = device.Viewport;
            Rectangle safeArea = viewport.TitleSafeArea;
            Vector2 center = new Vector2(viewport.Width / 2, viewport.Height / 2);
            // Sizes are authored for 1080 rows and scaled by the viewport height.
            float scale = viewport.Height / 1080.0f;
            
            if (_game.CurrentGameState is PlayingState)
            {

                // if scores are requested draw score list instead of just game info
                if (ShowScores)
                {
                    DrawScoreList(spriteBatch, viewport);
                    
                }
                else
                {

                    
                    Vector2 measure;
                    // on screen message 1
                    if (_onScreenMessageTime > TimeSpan.Zero)
                    {
                        measure = _UIFont.MeasureString(_onScreenMessage);
                        DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _onScreenMessage, new Vector2(center.X - measure.X / 2, safeArea.Top + _UIFont.LineSpacing), Color.Red, Color.Black, 2);
                    }

                    // on screen message 2
                    if (_onScreenMessageTime2 > TimeSpan.Zero)
                    {
                        measure = _UIFont.MeasureString(_onScreenMessage2);
                        DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _onScreenMessage2, new Vector2(center.X - measure.X / 2, safeArea.Top + _UIFont.LineSpacing*2), Color.Red, Color.Black, 2);
                    }

                    int textWidth;
                    int textHeight;


                    //buy message
                    if (_showBuy > TimeSpan.Zero)
                    {

                        if (Guide.IsTrialMode)
                        {
                            textWidth = (int)(scale * _purchaseSign.Width);
                            textHeight = (int)(scale * _purchaseSign.Height);
                            spriteBatch.Draw(_purchaseSign, new Rectangle((int)(center.X - textWidth / 2), safeArea.Bottom - (_UIFont.LineSpacing + textHeight), textWidth, textHeight), Color.White);
                        }
                        else
                        {
                            _onScreenMessageTime = TimeSpan.Zero;
                        }
                    }

                    // draw cross hair
                    int size = viewport.Width / 40;
                    if (_game._gameScreen.Scene.ActiveCamera == _game._player.Camera3rdPerson)
                    {
                        spriteBatch.Draw(_crossHair, new Rectangle((int)(center.X - size / 2), (int)(center.Y - size / 2), size, size), Color.Gray);
                    }

                    // score
                    _builder.Length = 0;
                    _builder.Append("Score: ").Append(ToString(_game._player.Points));
                    measure = _UIFont.MeasureString(_builder);
                    DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _builder, new Vector2(safeArea.Right - measure.X, safeArea.Top), Color.White, Color.Black, 2);
                    // ammo
                    _builder.Length = 0;
                    // Ammo is placed using measure, which still holds the score text's size, so
                    // its height sets how far the line sits above the safe-area bottom. The line
                    // turns red at zero ammo or below.
                    _builder.Append("Ammo: ").Append(ToString(_game._player.Gun.Ammo)).Append("/").Append(ToString(_game._player.Gun.MaxAmmo));
                    if (_game._player.Gun.Ammo > 0)
                        DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _builder, new Vector2(safeArea.Left, safeArea.Bottom - measure.Y), Color.White, Color.Black, 2);
                    else
                        DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _builder, new Vector2(safeArea.Left, safeArea.Bottom - measure.Y), Color.Red, Color.Black, 2);

                    //time
                    if (_game._gameMode.IsTimed)
                    {
                        TimeSpan time = _game._gameMode.TimeRemaining;
                        _builder.Length = 0;
                        // TimeSpan.Minutes excludes whole hours, so 1 h 2 min 5 s shows as
                        // "02:05".
                        _builder.Append(ToString00(time.Minutes)).Append(":").Append(ToString00(time.Seconds));
                        measure = _UIFont.MeasureString(_builder);

                        // Centered within the safe area rather than the full viewport.
                        float x = safeArea.Left + safeArea.Width / 2 - measure.X / 2;

                        DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _builder, new Vector2(x, safeArea.Top), Color.White, Color.Black, 2);

                    }
                }
            }
            if (_game.CurrentGameState is ReviewState)
            {
                ReviewState state = (ReviewState)_game.CurrentGameState;

                // Truncated to whole seconds. Pick mode is recomputed every frame, so 9.7 s
                // becomes 9 and turns pick mode on, while 10.4 s becomes 10 and keeps it off.
                int time = (int)state.reviewTime.TotalSeconds;
                ChooseGunMode = false;
                if (time < 10)
                    ChooseGunMode = true;

                _builder.Length = 0;
                _builder.Append("Next Round In: ").Append(ToString(time));
                Vector2 measure = _UIFont.MeasureString(_builder);
                DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _builder, new Vector2(safeArea.Left, safeArea.Bottom - measure.Y), Color.White, Color.Black, 2);

                if (ChooseGunMode)
                {
                    DrawGunSelect(device, spriteBatch, gameTime, viewport);
                }
                else
                {
                    // Before the last 10 seconds, practice games show the controls image and other
                    // games show the score table.
                    if (AvatarLazerWarsGame.Instance.PracticeMode)
                    {
                        DrawControlsHelp(spriteBatch, viewport);
                    }
                    else
                    {
                        DrawScoreList(spriteBatch, viewport);
                    }
                }
            }
            // Flushes every sprite queued since Begin before the base screen draws.
            spriteBatch.End();
            base.OnDraw(device, spriteBatch, gameTime);
        }
    }
}
