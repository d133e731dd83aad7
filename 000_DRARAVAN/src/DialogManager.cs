using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace DRARAVAN
{
    /// <summary>
    /// Shows the Guide's message boxes and marketplace; a message box's answer reaches its
    /// callback on the game thread.
    /// </summary>
    public class DialogManager
    {
        /// <summary>
        /// Gets the index of the button chosen, or null when none was.
        /// </summary>
        public delegate void MessageCallback(int? result);

        private Queue<Action> _answers = new Queue<Action>();

        public void ShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, MessageCallback callback, object state)
        {
            Guide.BeginShowMessageBox(player, title, text, buttons, focusButton, icon, delegate(IAsyncResult result)
            {
                int? answer = Guide.EndShowMessageBox(result);
                if (callback != null)
                {
                    lock (_answers)
                    {
                        _answers.Enqueue(() => callback(answer));
                    }
                }
            }, state);
        }

        public void ShowMarketPlace(PlayerIndex player)
        {
            Guide.ShowMarketplace(player);
        }

        internal void Update()
        {
            while (true)
            {
                Action answer;
                lock (_answers)
                {
                    if (_answers.Count == 0)
                    {
                        return;
                    }
                    answer = _answers.Dequeue();
                }
                answer();
            }
        }
    }
}
