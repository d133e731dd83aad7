/*
 * Keeps the round phase in step between machines. Send records whether the game is in ReviewState
 * or PlayingState, along with the time left in that phase. A receiver calls ApplyStateChanges to
 * switch its own round to match and copy the time across. The message is sent reliably and in
 * order as an int state id followed by seconds as a double.
 */
using System;
using System.Linq;
using DRARAVAN.Avatars;
using DRARAVAN.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace DRARAVAN.Games.AvatarLazerWars.Network.Messages
{
    public class GameStateMessage : Message
    {
        private enum GameStateID : int
        {
            Review,
            Playing
        }

        private GameStateID StateID;

        private TimeSpan _timeLeft;

        /// <summary>
        /// One shared instance is reused for every send, and its fields are overwritten before each
        /// DoSend.
        /// </summary>
        static private GameStateMessage Instance;

        private GameStateMessage()
        {
        }


        public override SendDataOptions SendDataOptions
        {
            get
            {
                return SendDataOptions.ReliableInOrder;
            }
        }

        public static void Send(LocalNetworkGamer from, AvatarLazerWarsGame game)
        {
            if (Instance == null)
                Instance = new GameStateMessage();

            if (game.CurrentGameState is ReviewState)
            {
                Instance.StateID = GameStateID.Review;
                ReviewState rs = (ReviewState)game.CurrentGameState;
                // For ReviewState the time sent is its reviewTime. For PlayingState it is the game
                // mode's TimeRemaining.
                Instance._timeLeft = rs.reviewTime;
            }
            else if (game.CurrentGameState is PlayingState)
            {
                Instance.StateID = GameStateID.Playing;
                Instance._timeLeft = game._gameMode.TimeRemaining;
            }

            Instance.DoSend(from);
        }

        public void ApplyStateChanges(AvatarLazerWarsGame game)
        {
            switch (StateID)
            {
                case GameStateID.Review:
                    if (!(game.CurrentGameState is ReviewState))
                    {
                        // After EndRound, CurrentGameState must be a ReviewState, or the cast
                        // below throws InvalidCastException.
                        game.EndRound();
                    }
                    ReviewState rs = ((ReviewState)game.CurrentGameState);
                    rs.reviewTime = _timeLeft;
                    break;

                case GameStateID.Playing:
                    if (!(game.CurrentGameState is PlayingState))
                    {
                        // A round starts only if the game is not already playing, so repeated
                        // messages just resynchronize TimeRemaining.
                        game.StartRound();
                    }

                    game._gameMode.TimeRemaining = _timeLeft;
                    break;
            }
        }
        protected override void RecieveData(PacketReader reader)
        {
            StateID = (GameStateID)reader.ReadInt32();
            _timeLeft = TimeSpan.FromSeconds(reader.ReadDouble());
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write((int)StateID);
            writer.Write(_timeLeft.TotalSeconds);
        }
    }
}
