/*
 * Abstract base for game modes that tracks elapsed time against a configurable length, 10 minutes
 * by default, and derives the time remaining from the two. Update advances the clock each frame.
 * For timed modes in their last 18.5 seconds, it also starts the game's heartbeat sound whenever
 * none is playing. Subclasses decide when the game is complete and whether it is timed.
 */
using System;
using DRARAVAN.Drawing.UI;
using DRARAVAN;

namespace DRARAVAN.Games.AvatarLazerWars.GameModes
{
    public abstract class GameMode
    {
        private TimeSpan _gameLength = TimeSpan.FromMinutes(10);
        private TimeSpan _timeElasped = TimeSpan.Zero;
        
        public const int PointsPerKill = 10;
        
        public TimeSpan GameLength
        {
            get { return _gameLength; }
            set
            {
                _gameLength = value;
            }
        }

        public TimeSpan TimeRemaining
        {
            get { return _gameLength - _timeElasped; }
            set
            {
                // Remaining time is stored as elapsed time. With a 10 minute length, setting 3
                // minutes remaining gives 7 minutes elapsed, and a later GameLength change moves
                // the remaining time with it.
                _timeElasped = _gameLength - value;
            }
        }

        public TimeSpan TimeElasped
        {
            get { return _timeElasped; }
            set
            {
                _timeElasped = value;
            }
        }

        public virtual void Reset()
        {
            this._timeElasped = TimeSpan.Zero;
        }

        public virtual void EndGame()
        {
        }

        public virtual void ScoreHit(PlayerEntity shooter, PlayerEntity playHit)
        {
            GameConsole.WriteLine(shooter.PlayerName + " Hit " + playHit.PlayerName);
        }
        
        public virtual void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // The check runs before this frame's time is added, so it uses the remaining time as
            // of the previous frame.
            if (IsTimed && this.TimeRemaining < TimeSpan.FromSeconds(18.5))
            {
                // A new heartbeat instance starts only when there is none or the last one has
                // stopped, so one plays at a time and restarts back to back until the game ends.
                if (AvatarLazerWarsGame.Instance._heartBeat == null || !AvatarLazerWarsGame.Instance._heartBeat.IsPlaying)
                {
                    AvatarLazerWarsGame.Instance._heartBeat = DRARAVAN.Audio.SoundManager.Instance.PlayInstance("Heartbeat");
                }
            }

            _timeElasped += gameTime.ElapsedGameTime;
        }

        public abstract bool GameComplete { get; }
        public abstract bool IsTimed { get; }
    }
}
