/*
 * Network message that carries a high score table. Send reuses one lazily created instance, points
 * it at the given manager and sends it, and SendData writes the table with Save. On receipt, a
 * fresh manager is filled with Load from the packet. Delivery is reliable and in order.
 */
using System.Linq;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using DRARAVAN.Drawing.UI;
using DRARAVAN;

namespace DRARAVAN.Games.AvatarLazerWars.Network.Messages
{
    public class HighScoreMessage : DRARAVAN.Net.Message
    {
        private static HighScoreMessage Instance;
        
        public ALWHighScoreManager HighScores = new ALWHighScoreManager();

        private HighScoreMessage()
        {
        }

        public static void Send(LocalNetworkGamer from, ALWHighScoreManager highScores)
        {
            if (Instance == null)
                Instance = new HighScoreMessage();

            Instance.HighScores = highScores;
            Instance.DoSend(from);
        }

        public override SendDataOptions SendDataOptions
        {
            get
            {
                return Microsoft.Xna.Framework.Net.SendDataOptions.InOrder | Microsoft.Xna.Framework.Net.SendDataOptions.ReliableInOrder;
            }
        }

        protected override void RecieveData(Microsoft.Xna.Framework.Net.PacketReader reader)
        {
            // A new manager is created before Load, so reading starts from an empty table rather
            // than whichever manager this instance held before.
            HighScores = new ALWHighScoreManager();
            HighScores.Load(reader);
        }

        protected override void SendData(Microsoft.Xna.Framework.Net.PacketWriter writer)
        {
            HighScores.Save(writer);
        }
    }
}
