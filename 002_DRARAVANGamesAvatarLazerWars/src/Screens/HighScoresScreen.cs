/*
 * Shows the ranked high-score table as outlined text, centred across the screen with a header row.
 * Up to sixteen rows are read from the game's HighScores list. The signed-in viewer's rows are
 * drawn in red, and a last line at the bottom of the title-safe area shows that viewer's gamertag
 * and current point total. Any button press closes the screen. The font is chosen once, in the
 * constructor, to match the back-buffer resolution.
 */
using System;
using System.Linq;
using System.Text;
using DRARAVAN.Drawing.UI;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Input;
using Microsoft.Xna.Framework;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace DRARAVAN.Games.AvatarLazerWars.Screens
{
    public class HighScoresScreen: Screen
    {
        private AvatarLazerWarsGame _game;
        private StringBuilder _builder = new StringBuilder();
        private SpriteFont _UIFont;

        public HighScoresScreen(AvatarLazerWarsGame game)
            :base(true, false)
        {
            _game = game;
           
            // Only a back buffer exactly 1080 high gets the 1080 font; every other height, such as
            // 720, falls back to the 720 font.
            if (game.GraphicsDevice.PresentationParameters.BackBufferHeight == 1080)
            {
                _UIFont = game.Content.Load<SpriteFont>("Fonts\\1080\\Font1");
            }
            else
            {
                _UIFont = game.Content.Load<SpriteFont>("Fonts\\720\\Font1");
            }
        }
        /// <summary>
        /// Any button on the controller closes the screen; the base handler still runs afterwards.
        /// </summary>
        protected override void OnPlayerInput(GameController controller, GameTime gameTime)
        {
            if (controller.ButtonPressed)
            {
                this.Exit();
            }
            
            base.OnPlayerInput(controller, gameTime);
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            Viewport viewPort = device.Viewport;
            Rectangle viewableArea = viewPort.TitleSafeArea;
            // Column widths are measured from sample strings, each with a trailing space, so every
            // column is as wide as its longest expected text plus a gap. The middle sample allows
            // a twenty-character gamertag.
            float[] oldWidths = new float[] { 0, 0, 0 };
            float totalWidth = 0;

            totalWidth += oldWidths[0] = _UIFont.MeasureString("Rank ").X;
            totalWidth += oldWidths[1] = _UIFont.MeasureString("XXXXXXXXXXXXXXXXXXXX ").X;
            totalWidth += oldWidths[2] = _UIFont.MeasureString("999 ").X;

            // The total width is centred on the full viewport width, not the title-safe area. For
            // example, with column widths 60, 400 and 50 on a 1280-wide screen: (1280 − 510) / 2 =
            // 385.
            float startXPos = (viewPort.Width - totalWidth) / 2;

            spriteBatch.Begin();

            float currYPos = viewableArea.Top;
            
            DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, "Rank", new Vector2(startXPos, currYPos), Color.Orange, Color.Black, 2);
            DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, "Player", new Vector2(startXPos + oldWidths[0], currYPos), Color.Orange, Color.Black, 2);
            DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, "Score", new Vector2(startXPos + oldWidths[0] + oldWidths[1], currYPos), Color.Orange, Color.Black, 2);

            currYPos += _UIFont.LineSpacing;
            // The list is capped at sixteen rows so that the table stays above the viewer's line
            // at the bottom; a shorter list shows only what it has.
            int itemsToShow = Math.Min(16, _game.HighScores.Scores.Count);
            // When no gamer is signed in for the selected player, only the header row is drawn.
            Gamer player = Gamer.SignedInGamers[this.SelectedPlayer];
            if (player != null)
            {
                for (int i = 0; i < itemsToShow; i++)
                {
                    PaintballPlayerStats stats = _game.HighScores.Scores[i];
                    int rank = i + 1;
                    // Rows are matched by gamertag string, so every entry with the viewer's tag is
                    // highlighted, not only the best one.
                    bool isPlayer = stats.GamerTag == player.Gamertag;

                    DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, rank.ToString(), new Vector2(startXPos, currYPos),
                        isPlayer ? Color.Red : Color.White, Color.Black, 2);
                    DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, stats.GamerTag, new Vector2(startXPos + oldWidths[0], currYPos),
                        isPlayer ? Color.Red : Color.White, Color.Black, 2);
                    DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, stats.TotalPoints.ToString(), new Vector2(startXPos + oldWidths[0] + oldWidths[1], currYPos),
                        isPlayer ? Color.Red : Color.White, Color.Black, 2);
                    
                    currYPos += _UIFont.LineSpacing;
                }


                // The viewer's own line is pinned one line spacing above the bottom of the
                // title-safe area. Its rank column is a dash, and its score comes from the live
                // player stats rather than the saved table.
                currYPos = viewableArea.Bottom - _UIFont.LineSpacing;
                DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, "-", new Vector2(startXPos, currYPos), Color.Red, Color.Black, 2);
                DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, player.Gamertag, new Vector2(startXPos + oldWidths[0], currYPos), Color.Red, Color.Black, 2);
                DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _game._player.Stats.TotalPoints.ToString(), new Vector2(startXPos + oldWidths[0] + oldWidths[1], currYPos),
                    Color.Red, Color.Black, 2);
            }

            spriteBatch.End();

            base.OnDraw(device, spriteBatch, gameTime);
        }
    }
}
