/*
 * Checks the shared network messages, the high-score table and the save file against the game's
 * own code. Message tests send each message type through a one-gamer Local session and read it
 * back with RoundTrip, comparing each field with what was sent. The high-score test builds, trims
 * and saves a table with no running game, while the save test writes a damaged file before the
 * game loads it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DRARAVAN.Avatars;
using DRARAVAN.Games.AvatarLazerWars;
using DRARAVAN.Games.AvatarLazerWars.Network.Messages;
using DRARAVAN.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace DRARAVAN.Tests
{
    /// <summary>
    /// The common library's messages, high-score table and saves, through the game's code.
    /// </summary>
    [Collection("Game")]
    public class LibraryTests
    {
        /// <summary>
        /// Shared with GameTests through the "Game" collection, so game state carries over between
        /// the two classes.
        /// </summary>
        private GameFixture _fx;

        public LibraryTests(GameFixture fixture)
        {
            _fx = fixture;
        }

        private AvatarLazerWarsGame Game { get { return _fx.Game; } }

        /// <summary>
        /// Sends a message from a machine of its own and reads it back there (every machine
        /// gets its own messages back).
        /// </summary>
        private static T RoundTrip<T>(LocalNetworkGamer gamer, Action<LocalNetworkGamer> send) where T : Message
        {
            // The send callback writes the message; one packet is then read and parsed by
            // Message.Receive along with the gamer that sent it.
            send(gamer);
            PacketReader reader = new PacketReader();
            NetworkGamer sender;
            gamer.ReceiveData(reader, out sender);
            Message message = Message.Receive(reader, sender);
            // No data may remain, so each Send must produce exactly one packet; the sender must be
            // this gamer, and the parsed type must be T.
            Assert.False(gamer.IsDataAvailable);
            Assert.Same(gamer, message.Sender);
            return Assert.IsType<T>(message);
        }

        [Fact]
        public void EveryGameMessageReadsBackAsItWasWritten()
        {
            _fx.Run(delegate
            {
                _fx.ToPracticeRound();
                // A Local session made from a second profile, with room for 2 gamers and no
                // private slots; its only local gamer both sends and receives.
                NetworkSession session = NetworkSession.EndCreate(NetworkSession.BeginCreate(NetworkSessionType.Local,
                    new[] { GameFixture.SecondProfile("Tester") }, 2, 0, null, null, null));
                LocalNetworkGamer me = session.LocalGamers[0];

                ((ReviewState)(Game.CurrentGameState = new ReviewState(Game))).reviewTime = TimeSpan.FromSeconds(7);
                // The state is set directly to a review with 7 seconds left, and GameStateMessage
                // must carry those 7 seconds in _timeLeft. StartRound follows before the item
                // checks, which call First() on _gameItems and would throw if it were empty.
                GameStateMessage state = RoundTrip<GameStateMessage>(me, g => GameStateMessage.Send(g, Game));
                Assert.Equal(TimeSpan.FromSeconds(7), GameFixture.Field<TimeSpan>(state, "_timeLeft"));
                Game.StartRound();

                // A gun type, an animation ID and the hit gamer's ID each survive a round trip.
                Assert.Equal(Gun.GunTypes.Shotgun, RoundTrip<GunChangeMessage>(me, g => GunChangeMessage.Send(g, Gun.GunTypes.Shotgun)).GunType);
                Assert.Equal(AnimationID.Flair01, RoundTrip<PlayAnimationMessage>(me, g => PlayAnimationMessage.Send(g, AnimationID.Flair01)).AnimID);
                Assert.Equal(me.Id, RoundTrip<PlayerHitMessage>(me, g => PlayerHitMessage.Send(g, me)).HitGamerID);

                // The first item in _gameItems is sent as consumed, and its key must come back as
                // ItemID.
                ItemConsumedMessage consumed = RoundTrip<ItemConsumedMessage>(me, g => ItemConsumedMessage.Send(g, Game._environment._gameItems.Values.First(), true));
                Assert.Equal(Game._environment._gameItems.Keys.First(), consumed.ItemID);
                Assert.True(consumed.Consumed);

                // Type, ID 777, position and a fractional lifetime of 12.5 seconds must all return
                // unchanged.
                Powerup item = Powerup.Create(GameItemTypes.PowerUpShield, 777, TimeSpan.FromSeconds(12.5));
                item.LocalPosition = new Vector3(1, 2, 3);
                ItemCreatedMessage created = RoundTrip<ItemCreatedMessage>(me, g => ItemCreatedMessage.Send(g, item));
                Assert.Equal(new object[] { GameItemTypes.PowerUpShield, 777, new Vector3(1, 2, 3), TimeSpan.FromSeconds(12.5) },
                    new object[] { created.ItemType, created.ItemID, created.Location, created.LifeTime });

                // Seed 1234, 3 shots and the aim point (4, 5, 6) round-trip together.
                ShootMessage shot = RoundTrip<ShootMessage>(me, g => ShootMessage.Send(g, 1234, 3, new Vector3(4, 5, 6)));
                Assert.Equal(new object[] { 1234, 3, new Vector3(4, 5, 6) }, new object[] { shot.Seed, shot.Shots, shot.ShootingAt });

                Quaternion turn = Quaternion.CreateFromAxisAngle(Vector3.Up, 1);
                // A rotation of 1 radian about Up and the leave-effect flag true must come back
                // exactly.
                TeleportMessage teleport = RoundTrip<TeleportMessage>(me, g => TeleportMessage.Send(g, new Vector3(7, 0, 8), turn, true));
                Assert.Equal(new object[] { new Vector3(7, 0, 8), turn, true }, new object[] { teleport.LocalPosition, teleport.LocalRotation, teleport.PlayLeaveEffect });

                PlayerEntity player = Game._player;
                // Position, velocity (0, 3, 0), SpeedMult 2.25 and torsoPitch 0.75 are set on the
                // live player; walk and strafe amounts are expected to be 0 with the first
                // controller.
                player.LocalPosition = new Vector3(1, 0, 2);
                player.PlayerPhysics.WorldVelocity = new Vector3(0, 3, 0);
                player.SpeedMult = 2.25f;
                player.torsoPitch = 0.75f;
                PlayerUpdateMessage update = RoundTrip<PlayerUpdateMessage>(me, g => PlayerUpdateMessage.Send(g, player, Game.InputManager.Controllers[0]));
                Assert.Equal(new object[] { player.LocalPosition, new Vector3(0, 3, 0), player.LocalRotation, 2.25f, 0.75f, 0f, 0f },
                    new object[] { update.LocalPosition, update.WorldVelocity, update.LocalRotation, update.SpeedMult, update.TorsoPitch, update.WalkAmount, update.StrafeAmount });

                player.Points = 12;
                player.Stats.TotalPoints = 345;
                player.ShieldPowerUpTimer = TimeSpan.FromSeconds(2.5);
                // The score is applied to a new PlayerEntity, so only what the message carries
                // shows: 12 points, 345 total points and a 2.5-second shield timer.
                ScoreMessage score = RoundTrip<ScoreMessage>(me, g => ScoreMessage.Send(g, player));
                PlayerEntity other = new PlayerEntity(Game._avatarAnimations);
                score.ApplyScore(other);
                Assert.Equal(new object[] { 12, 345, TimeSpan.FromSeconds(2.5) }, new object[] { other.Points, other.Stats.TotalPoints, other.ShieldPowerUpTimer });

                // A table with A at 5 points and local B at 9 must arrive sorted by points, B
                // first.
                ALWHighScoreManager table = new ALWHighScoreManager();
                table.UpdateScores(new List<PaintballPlayerStats> { new PaintballPlayerStats { GamerTag = "A", TotalPoints = 5 } },
                    new PaintballPlayerStats { GamerTag = "B", TotalPoints = 9 });
                HighScoreMessage scores = RoundTrip<HighScoreMessage>(me, g => HighScoreMessage.Send(g, table));
                Assert.Equal(new[] { "B:9", "A:5" }, scores.HighScores.Scores.Select(s => s.GamerTag + ":" + s.TotalPoints));

                // The avatar data sent must equal the description fetched for the same signed-in
                // gamer.
                AvatarDescriptionMessage avatar = RoundTrip<AvatarDescriptionMessage>(me, g => AvatarDescriptionMessage.Send(g));
                Assert.Equal(AvatarDescription.EndGetFromGamer(AvatarDescription.BeginGetFromGamer(me.SignedInGamer, null, null)).Description,
                    avatar.AvatarDescriptionData);
                // Disposing ends the extra session before Run returns.
                session.Dispose();
            });
        }

        [Fact]
        public void HighScoreTableKeepsOneEntryPerGamertagInOrderAndSavesWithTheStats()
        {
            // Needs no running game.
            ALWHighScoreManager table = new ALWHighScoreManager();
            List<PaintballPlayerStats> others = Enumerable.Range(0, 120)
                .Select(i => new PaintballPlayerStats { GamerTag = "P" + i, TotalPoints = i }).ToList();
            PaintballPlayerStats local = new PaintballPlayerStats { GamerTag = "P5", TotalPoints = 1000, Kills = 3, LastGun = Gun.GunTypes.Auto };
            // There are 120 other entries, P0 to P119, with points equal to their index, plus
            // local P5 at 1000. P5's old entry gives way to the local one, leaving 120 names. The
            // table keeps 100: the local entry and the 99 best others, P119 down to P21, so
            // nothing under 20 but P5 remains.
            table.UpdateScores(others, local);

            Assert.Equal(100, table.Scores.Count);
            Assert.Same(local, table.Scores[0]);
            Assert.Equal(table.Scores.OrderByDescending(s => s.TotalPoints).Select(s => s.TotalPoints), table.Scores.Select(s => s.TotalPoints));
            Assert.Single(table.Scores, s => s.GamerTag == "P5");
            Assert.DoesNotContain(table.Scores, s => s.TotalPoints < 20 && s.GamerTag != "P5");

            // Another player's worse, older entry does not replace the better one; the local entry always wins.
            table.UpdateScores(new List<PaintballPlayerStats> { new PaintballPlayerStats { GamerTag = "P119", TotalPoints = 1 },
                new PaintballPlayerStats { GamerTag = "P5", TotalPoints = 5000 } }, local);
            // P119 keeps 119 although an incoming entry says 1, and P5 stays the local object
            // despite an incoming 5000.
            Assert.Equal(119, table.Scores.Single(s => s.GamerTag == "P119").TotalPoints);
            Assert.Same(local, table.Scores.Single(s => s.GamerTag == "P5"));

            // Saving and loading through one MemoryStream must consume every byte and keep names,
            // points, order, kills and last gun.
            MemoryStream stream = new MemoryStream();
            table.Save(new BinaryWriter(stream));
            stream.Position = 0;
            ALWHighScoreManager loaded = new ALWHighScoreManager();
            loaded.Load(new BinaryReader(stream));
            Assert.Equal(stream.Length, stream.Position);
            Assert.Equal(table.Scores.Select(s => s.GamerTag + s.TotalPoints), loaded.Scores.Select(s => s.GamerTag + s.TotalPoints));
            Assert.Equal(new object[] { 3, Gun.GunTypes.Auto }, new object[] { loaded.Scores[0].Kills, loaded.Scores[0].LastGun });
        }

        [Fact]
        public void ADamagedSaveStartsFreshStats()
        {
            _fx.Run(delegate
            {
                // A three-byte save is written while the start screen is up. After ToMainMenu the
                // stats must be new: 0 points under the LocalPlayer tag.
                _fx.BackToStart();
                Directory.CreateDirectory(_fx.SaveFolder);
                File.WriteAllBytes(Path.Combine(_fx.SaveFolder, "savegame.sav"), new byte[] { 1, 2, 3 });
                _fx.ToMainMenu();
                Assert.Equal(0, Game._player.Stats.TotalPoints);
                Assert.Equal("LocalPlayer", Game._player.Stats.GamerTag);
            });
        }
    }
}
