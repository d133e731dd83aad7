// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices assembly (Xbox LIVE service, not rebuilt).
// A stock avatar animation. The stand-in has no motion data: every preset holds the skeleton's
// bind pose for a fixed three seconds; only its playing position moves.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Only the presets the game plays.
    /// </summary>
    public enum AvatarAnimationPreset
    {
        Celebrate,
        Clap,
        FemaleAngry,
        FemaleConfused,
        FemaleCry,
        FemaleIdleCheckNails,
        FemaleIdleFixShoe,
        FemaleIdleLookAround,
        FemaleIdleShiftWeight,
        FemaleLaugh,
        FemaleShocked,
        FemaleYawn,
        MaleAngry,
        MaleConfused,
        MaleCry,
        MaleIdleCheckHand,
        MaleIdleLookAround,
        MaleIdleShiftWeight,
        MaleIdleStretch,
        MaleLaugh,
        MaleSurprised,
        MaleYawn,
        Stand0,
        Stand1,
        Stand2,
        Stand3,
        Stand4,
        Stand5,
        Stand6,
        Stand7,
        Wave,
    }

    public class AvatarAnimation
    {
        private static readonly TimeSpan _length = TimeSpan.FromSeconds(3);

        private TimeSpan _currentPosition = TimeSpan.Zero;

        public AvatarAnimation(AvatarAnimationPreset animationPreset)
        {
        }

        public ReadOnlyCollection<Matrix> BoneTransforms { get { return AvatarSkeleton.BindPose; } }

        public TimeSpan Length { get { return _length; } }

        /// <summary>
        /// Kept between zero and Length.
        /// </summary>
        public TimeSpan CurrentPosition
        {
            get { return _currentPosition; }
            set { _currentPosition = Clamp(value); }
        }

        /// <summary>
        /// Moves the position on; past the end it wraps round when looping and stops at Length
        /// otherwise.
        /// </summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = _currentPosition + elapsedAnimationTime;
            if (loop)
            {
                long ticks = position.Ticks % _length.Ticks;
                if (ticks < 0)
                    ticks += _length.Ticks;
                _currentPosition = TimeSpan.FromTicks(ticks);
            }
            else
            {
                _currentPosition = Clamp(position);
            }
        }

        private static TimeSpan Clamp(TimeSpan position)
        {
            if (position < TimeSpan.Zero)
                return TimeSpan.Zero;
            if (position > _length)
                return _length;
            return position;
        }
    }
}
