#region File Description
//-----------------------------------------------------------------------------
// AvatarAnimationManager.cs
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DRARAVAN;
using DRARAVAN.Audio;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.UI;
using DRARAVAN.Input;
using DRARAVAN.Drawing.Animation;
#endregion


namespace DRARAVAN.Avatars
{
    /// <summary>
    /// Keeps reusable avatar animators in per-gender queues, one queue per AnimationID, and builds
    /// new ones from either stock presets or custom keyframe data when a queue is empty;
    /// GetAnimation takes an animator out and RecycleAnimation resets it and puts it back.
    /// </summary>
    public class AvatarAnimationManager
    {
        /// <summary>
        /// Positions in the list built by Load, which adds assets in exactly this order, so a value
        /// cast to int indexes _animDatas; Load fills positions Walk through LoopDance02 only (0
        /// through 22), so reordering or inserting a name before LoopDance02 shifts every later
        /// lookup in LoadAnimation.
        /// </summary>
        private enum AnimDataIndex
        {
            Walk,
            Run,
            Faint,
            HoldGun,
            StrafeLeft,
            StrafeRight,
            Throw,
            ThrowWindUp,
            ThrowRelease,
            SwimUnderWater,
            SwimFreestyle,
            SitIdle,
            Sitting,
            StandToSit,
            GetInBed,
            LoopGesticulate1,
            LoopGesticulate2,
            LoopGesticulate3,
            LoopGesticulate4,
            FlairUp,
            LoopPose02,
            Flair01,
            LoopDance02,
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
        #region static constructor

        /// <summary>
        /// Custom animation data shared by every animator built from it; for example, the Walk
        /// entry backs both Walking and WalkingBackwards animators, so these objects must not be
        /// changed per animator.
        /// </summary>
        private IList<CustomAvatarAnimationData> _animDatas;
        /// <summary>
        /// Loads the custom animation assets through the content pipeline into the fixed order that
        /// AnimDataIndex describes, then builds the manager, whose constructor at once creates one
        /// animator for each queued id.
        /// </summary>
        public static AvatarAnimationManager Load( ContentManager content )
        {
            // The first fifteen assets are listed one by one because several asset names contain
            // spaces and differ from the enum names, such as "Strafe Left" for StrafeLeft.
            List<CustomAvatarAnimationData> animDatas = new List<CustomAvatarAnimationData>();
            animDatas.Add( content.Load<CustomAvatarAnimationData>( @"Avatars\Animation\Walk" ) );
            animDatas.Add( content.Load<CustomAvatarAnimationData>( @"Avatars\Animation\Run" ) );
            animDatas.Add( content.Load<CustomAvatarAnimationData>( @"Avatars\Animation\Faint" ) );
            animDatas.Add( content.Load<CustomAvatarAnimationData>( @"Avatars\Animation\HoldGun" ) );
            animDatas.Add( content.Load<CustomAvatarAnimationData>( @"Avatars\Animation\Strafe Left" ) );
            animDatas.Add( content.Load<CustomAvatarAnimationData>( @"Avatars\Animation\Strafe Right" ) );
            animDatas.Add( content.Load<CustomAvatarAnimationData>( @"Avatars\Animation\Throw" ) );
            animDatas.Add( content.Load<CustomAvatarAnimationData>( @"Avatars\Animation\ThrowWindUp" ) );
            animDatas.Add( content.Load<CustomAvatarAnimationData>( @"Avatars\Animation\ThrowRelease" ) );
            animDatas.Add( content.Load<CustomAvatarAnimationData>( @"Avatars\Animation\Swim Underwater" ) );
            animDatas.Add( content.Load<CustomAvatarAnimationData>( @"Avatars\Animation\Swim Freestyle" ) );
            animDatas.Add( content.Load<CustomAvatarAnimationData>( @"Avatars\Animation\Sit Idle" ) );
            animDatas.Add( content.Load<CustomAvatarAnimationData>( @"Avatars\Animation\Sitting" ) );
            animDatas.Add( content.Load<CustomAvatarAnimationData>( @"Avatars\Animation\StandToSit" ) );
            animDatas.Add( content.Load<CustomAvatarAnimationData>( @"Avatars\Animation\GetInBed" ) );
            // The eight gesture assets are named exactly like their enum values, so concatenating
            // the enum value gives its name string, for example "Avatars\Animation\FlairUp";
            // renaming one of these enum values changes the asset path it loads.
            for ( AnimDataIndex index = AnimDataIndex.LoopGesticulate1; index <= AnimDataIndex.LoopDance02; index++ )
            {
                animDatas.Add( content.Load<CustomAvatarAnimationData>( @"Avatars\Animation\" + index ) );
            }

            // After the loop the list holds 23 entries, indexes 0 to 22, which covers every
            // AnimDataIndex value that LoadAnimation reads.
            return new AvatarAnimationManager( animDatas );
        }

        /// <summary>
        /// Reads custom animation data straight from a binary file instead of the content pipeline,
        /// keeping only the bone transforms that change from one frame to the next.
        /// </summary>
        public static CustomAvatarAnimationData LoadAnim( string fileName )
        {
            // The using block closes the file stream on return or on a read error; a file that
            // ends early makes the BinaryReader throw EndOfStreamException.
            using ( FileStream input = File.Open( fileName, FileMode.Open, FileAccess.Read, FileShare.Read ) )
            {
                // The layout read here is: a length-prefixed asset name, the duration in ticks as
                // Int64, a frame count as Int32, then for each frame a time as Int64, a bone count
                // as Int32 and that many 16-float matrices.
                BinaryReader reader = new BinaryReader( input );
                string assetName = reader.ReadString();
                TimeSpan duration = TimeSpan.FromTicks( reader.ReadInt64() );
                List<AvatarKeyFrame> keyFrames = new List<AvatarKeyFrame>();
                // Holds the last recorded matrix per bone so later frames can be compared against
                // it; a frame whose bone count exceeds Avatar.DefaultParentBones.Count throws
                // IndexOutOfRangeException at pose[j].
                Matrix[] pose = new Matrix[Avatar.DefaultParentBones.Count];
                int numFrames = reader.ReadInt32();
                for ( int frame = 0; frame < numFrames; frame++ )
                {
                    // Only frame times are scaled by six while the duration is read unscaled; a
                    // stored value of 10 becomes 60 ticks.
                    TimeSpan time = TimeSpan.FromTicks( reader.ReadInt64() * 6L );

                    // Bone index j doubles as the bone id of each keyframe, so the matrices must
                    // be stored in bone order starting at bone 0.
                    int count = reader.ReadInt32();
                    for ( int j = 0; j < count; j++ )
                    {
                        // The matrix is filled row by row, M11 to M44, in the order the floats
                        // appear in the file.
                        Matrix matrix = new Matrix();
                        matrix.M11 = reader.ReadSingle();
                        matrix.M12 = reader.ReadSingle();
                        matrix.M13 = reader.ReadSingle();
                        matrix.M14 = reader.ReadSingle();

                        matrix.M21 = reader.ReadSingle();
                        matrix.M22 = reader.ReadSingle();
                        matrix.M23 = reader.ReadSingle();
                        matrix.M24 = reader.ReadSingle();

                        matrix.M31 = reader.ReadSingle();
                        matrix.M32 = reader.ReadSingle();
                        matrix.M33 = reader.ReadSingle();
                        matrix.M34 = reader.ReadSingle();

                        matrix.M41 = reader.ReadSingle();
                        matrix.M42 = reader.ReadSingle();
                        matrix.M43 = reader.ReadSingle();
                        matrix.M44 = reader.ReadSingle();
                        // Frame 0 always adds a keyframe for every bone it lists; later frames add
                        // one only when the bone's matrix changed. For example, a bone whose
                        // matrix is equal on frames 0, 1 and 2 and changes on frame 3 gets
                        // keyframes at frames 0 and 3 only.
                        if ( frame <= 0 || matrix != pose[j] )
                        {
                            pose[j] = matrix;
                            AvatarKeyFrame keyFrame = new AvatarKeyFrame( j, time, matrix );
                            keyFrames.Add( keyFrame );
                        }
                    }
                }

                // Keyframes end up ordered by frame and, within a frame, by bone index, since they
                // are appended in read order.
                return new CustomAvatarAnimationData( assetName, duration, keyFrames );
            }

        }
        #endregion



        #region internal members

        /// <summary>
        /// Both arrays are indexed by (int)AnimationID, so each id's numeric value must be below
        /// the number of AnimationID values used as the array length.
        /// </summary>
        Queue<AvatarAnimator>[] maleQueues;
        Queue<AvatarAnimator>[] femaleQueues;

        /// <summary>
        /// Prebuilds one animator per supported id so the first request for each is served from a
        /// queue. Ids whose animation does not depend on gender share one Queue object between both
        /// arrays, while the ten gendered ids (Idle0 to Idle3, Angry, Confused, Laugh, Cry,
        /// Shocked, Yawn) get separate queues. Any AnimationID slot left unset here stays null.
        /// </summary>
        public AvatarAnimationManager( IList<CustomAvatarAnimationData> animDatas )
        {
            _animDatas = animDatas;

            // Sized from the enum itself so a new AnimationID value gets a slot automatically,
            // though it still needs a queue assigned below.
            maleQueues = new Queue<AvatarAnimator>[Enum.GetValues( typeof( AnimationID ) ).Length];
            femaleQueues = new Queue<AvatarAnimator>[Enum.GetValues( typeof( AnimationID ) ).Length];

            // Walks AnimationID numerically from LoopGesticulate1 to LoopDance02, so every value
            // lying between those two in AnimationID gets a queue and must be handled by
            // LoadAnimation, or construction throws "Unhandled Animation".
            for ( AnimationID id = AnimationID.LoopGesticulate1; id <= AnimationID.LoopDance02; id++ )
            {
                // The chained assignment stores the same queue in both arrays, and the prebuilt
                // animator is created with male set to true, so a female request for these ids can
                // receive that animator.
                femaleQueues[(int)id] = maleQueues[(int)id] = new Queue<AvatarAnimator>(
                    new AvatarAnimator[] { LoadAnimation( id, true ) } );
            }

            // The shared-queue pattern from the gesture loop is repeated for each gender-neutral
            // id up to GetOutOfBed; with one queue object, an animator recycled from either gender
            // returns to the same queue.
            femaleQueues[(int)AnimationID.Stand] = maleQueues[(int)AnimationID.Stand] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Stand,true)
                    }
                    );

            femaleQueues[(int)AnimationID.Clap] = maleQueues[(int)AnimationID.Clap] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Clap,true)
                    }
                    );
            
            femaleQueues[(int)AnimationID.Wave] = maleQueues[(int)AnimationID.Wave] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Wave,true)
                    }
                    );
            
            femaleQueues[(int)AnimationID.Celebrate] = maleQueues[(int)AnimationID.Celebrate] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Celebrate,true)
                    }
                    );

            
            femaleQueues[(int)AnimationID.Walking] = maleQueues[(int)AnimationID.Walking] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Walking,true)
                    }
                    );
            
            femaleQueues[(int)AnimationID.Running] = maleQueues[(int)AnimationID.Running] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Running,true)
                    }
                    );


            femaleQueues[(int)AnimationID.WalkingBackwards] = maleQueues[(int)AnimationID.WalkingBackwards] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.WalkingBackwards,true)
                    }
                    );
            
            femaleQueues[(int)AnimationID.RunningBackwards] = maleQueues[(int)AnimationID.RunningBackwards] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.RunningBackwards,true)
                    }
                    );



            femaleQueues[(int)AnimationID.Faint] = maleQueues[(int)AnimationID.Faint] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Faint,true)
                    }
                    );

            femaleQueues[(int)AnimationID.Fall] = maleQueues[(int)AnimationID.Fall] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Fall,true)
                    }
                    );

            femaleQueues[(int)AnimationID.Getup] = maleQueues[(int)AnimationID.Getup] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Getup,true)
                    }
                    );

            femaleQueues[(int)AnimationID.HoldGun] = maleQueues[(int)AnimationID.HoldGun] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.HoldGun,true)
                    }
                    );

            femaleQueues[(int)AnimationID.StrafeLeft] = maleQueues[(int)AnimationID.StrafeLeft] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.StrafeLeft,true)
                    }
                    );

            femaleQueues[(int)AnimationID.StrafeRight] = maleQueues[(int)AnimationID.StrafeRight] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.StrafeRight,true)
                    }
                    );

            femaleQueues[(int)AnimationID.Throw] = maleQueues[(int)AnimationID.Throw] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Throw,true)
                    }
                    );

            femaleQueues[(int)AnimationID.ThrowWindUp] = maleQueues[(int)AnimationID.ThrowWindUp] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.ThrowWindUp,true)
                    }
                    );

            femaleQueues[(int)AnimationID.ThrowRelease] = maleQueues[(int)AnimationID.ThrowRelease] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.ThrowRelease,true)
                    }
                    );

            femaleQueues[(int)AnimationID.SwimUnderWater] = maleQueues[(int)AnimationID.SwimUnderWater] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.SwimUnderWater,true)
                    }
                    );

            femaleQueues[(int)AnimationID.SwimFreeStyle] = maleQueues[(int)AnimationID.SwimFreeStyle] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.SwimFreeStyle,true)
                    }
                    );


            femaleQueues[(int)AnimationID.SitIdle] = maleQueues[(int)AnimationID.SitIdle] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.SitIdle,true)
                    }
                    );

            femaleQueues[(int)AnimationID.SitToStand] = maleQueues[(int)AnimationID.SitToStand] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.SitToStand,true)
                    }
                    );

            femaleQueues[(int)AnimationID.StandToSit] = maleQueues[(int)AnimationID.StandToSit] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.StandToSit,true)
                    }
                    );

            femaleQueues[(int)AnimationID.SitYawn] = maleQueues[(int)AnimationID.SitYawn] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.SitYawn,true)
                    }
                    );

            femaleQueues[(int)AnimationID.SitStretch] = maleQueues[(int)AnimationID.SitStretch] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.SitStretch,true)
                    }
                    );

            femaleQueues[(int)AnimationID.GetInBed] = maleQueues[(int)AnimationID.GetInBed] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.GetInBed,true)
                    }
                    );

            femaleQueues[(int)AnimationID.GetOutOfBed] = maleQueues[(int)AnimationID.GetOutOfBed] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.GetOutOfBed,true)
                    }
                    );

            // From here the gendered ids get separate queues: male ones are built with male set to
            // true and pick the Male presets in LoadAnimation's default branch.
            maleQueues[(int)AnimationID.Idle0] = new Queue<AvatarAnimator>(
               new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Idle0,true)
                    }
                    );

            maleQueues[(int)AnimationID.Idle1] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Idle1,true)
                    }
                    );
            
            maleQueues[(int)AnimationID.Idle2] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Idle2,true)
                    }
                    );

            maleQueues[(int)AnimationID.Idle3] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Idle3,true)
                    }
                    );
            maleQueues[(int)AnimationID.Angry] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Angry,true)
                    }
                    );

            maleQueues[(int)AnimationID.Confused] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Confused,true)
                    }
                    );

            maleQueues[(int)AnimationID.Laugh] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Laugh,true)
                    }
                    );

            maleQueues[(int)AnimationID.Cry] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Cry,true)
                    }
                    );

            maleQueues[(int)AnimationID.Shocked] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Shocked,true)
                    }
                    );
            maleQueues[(int)AnimationID.Yawn] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Yawn,true)
                    }
                    );

            // The female counterparts pass false, so LoadAnimation chooses the Female presets,
            // such as FemaleIdleCheckNails for Idle0.
            femaleQueues[(int)AnimationID.Idle0] = new Queue<AvatarAnimator>(
               new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Idle0,false)
                    }
                    );

            femaleQueues[(int)AnimationID.Idle1] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Idle1,false)
                    }
                    );
            
            femaleQueues[(int)AnimationID.Idle2] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Idle2,false)
                    }
                    );

            femaleQueues[(int)AnimationID.Idle3] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Idle3,false)
                    }
                    );
            femaleQueues[(int)AnimationID.Angry] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Angry,false)
                    }
                    );

            femaleQueues[(int)AnimationID.Confused] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Confused,false)
                    }
                    );

            femaleQueues[(int)AnimationID.Laugh] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Laugh,false)
                    }
                    );

            femaleQueues[(int)AnimationID.Cry] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Cry,false)
                    }
                    );

            femaleQueues[(int)AnimationID.Shocked] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Shocked,false)
                    }
                    );
            femaleQueues[(int)AnimationID.Yawn] = new Queue<AvatarAnimator>(
                new AvatarAnimator[] 
                    {
                        LoadAnimation(AnimationID.Yawn,false)
                    }
                    );




        }


        /// <summary>
        /// Returns a pooled animator for the id and gender when one is queued, otherwise builds a
        /// new one; the pool never shrinks below what was recycled, since new animators join it
        /// only through RecycleAnimation. For example, two Wave requests without a recycle in
        /// between get the prebuilt animator and then a freshly built one, and after both are
        /// recycled the queue holds two.
        /// </summary>
        public AvatarAnimator GetAnimation( AnimationID id, bool male )
        {
            Queue<AvatarAnimator>[] queues = male ? maleQueues : femaleQueues;
            Queue<AvatarAnimator> queue = queues[(int)id];
            // Each queue is its own lock, so requests for different ids do not block each other;
            // male and female requests for a shared id contend on the same lock. An id whose slot
            // was never assigned is null, and locking null throws ArgumentNullException.
            lock ( queue )
            {
                if ( queue.Count > 0 )
                {
                    return queue.Dequeue();
                }
            }
            // Building happens outside the lock so a slow construction does not hold up other
            // threads using this queue.
            return LoadAnimation( id, male );
        }

        /// <summary>
        /// Maps an id to a new animator: Stand, Clap, Wave, Celebrate and the gendered ids use
        /// stock presets, while movement, throw, swim, sit, bed and gesture ids wrap the custom
        /// data loaded by Load. Any id not matched here throws.
        /// </summary>
        private AvatarAnimator LoadAnimation( AnimationID id, bool male )
        {
            switch ( id )
            {
                // Among stock animators, only Stand and the Idle ids in the default branch pass
                // true as the last argument; the other preset ids pass false.
                case (AnimationID.Stand):
                    return new StockAvatarAnimator( AvatarAnimationPreset.Stand0, male, true );
                case AnimationID.Clap:
                    return new StockAvatarAnimator( AvatarAnimationPreset.Clap, male, false );
                case AnimationID.Wave:
                    return new StockAvatarAnimator( AvatarAnimationPreset.Wave, male, false );
                case AnimationID.Celebrate:
                    return new StockAvatarAnimator( AvatarAnimationPreset.Celebrate, male, false );

                // For custom animators the fourth argument is true for Walking, Running, their
                // backward forms, the strafes, both swims and SitIdle, and false for the rest.
                case AnimationID.Walking:
                    return new CustomAvatarAnimator( AnimationID.Walking, _animDatas[(int)AnimDataIndex.Walk], male, true, false );
                case AnimationID.Running:
                    return new CustomAvatarAnimator( AnimationID.Running, _animDatas[(int)AnimDataIndex.Run], male, true, false );
                case AnimationID.WalkingBackwards:
                    // Reuses the Walk data with the last flag true; RunningBackwards, SitToStand,
                    // GetOutOfBed and Getup reuse Run, StandToSit, GetInBed and Faint data the
                    // same way.
                    return new CustomAvatarAnimator( AnimationID.WalkingBackwards, _animDatas[(int)AnimDataIndex.Walk], male, true, true );
                case AnimationID.RunningBackwards:
                    return new CustomAvatarAnimator( AnimationID.RunningBackwards, _animDatas[(int)AnimDataIndex.Run], male, true, true );

                case AnimationID.Faint:
                    return new CustomAvatarAnimator( AnimationID.Faint, _animDatas[(int)AnimDataIndex.Faint], male, false, false );
                case AnimationID.Fall:
                    // Fall and Getup use the overload that takes a TimeSpan before the last flag:
                    // Fall passes half a second over the Faint data, and Getup passes zero with
                    // the last flag true.
                    return new CustomAvatarAnimator( AnimationID.Fall, _animDatas[(int)AnimDataIndex.Faint], male, false, TimeSpan.FromSeconds( .5 ), false );

                case AnimationID.Getup:
                    return new CustomAvatarAnimator( AnimationID.Getup, _animDatas[(int)AnimDataIndex.Faint], male, false, TimeSpan.FromSeconds( 0 ), true );

                // HoldGun starts paused and is limited to the BackLower bone; the animator
                // variable declared here is reused by the ThrowWindUp case because switch sections
                // share one scope.
                case AnimationID.HoldGun:
                    AvatarAnimator animator = new CustomAvatarAnimator( AnimationID.HoldGun, _animDatas[(int)AnimDataIndex.HoldGun], male, false, false );
                    animator.Paused = true;
                    animator.SetInfluncedBones( new AvatarBone[] { AvatarBone.BackLower } );

                    return animator;

                // ThrowWindUp is explicitly unpaused but set to pause when it reaches its end, and
                // like HoldGun it only drives BackLower.
                case AnimationID.ThrowWindUp:
                    animator = new CustomAvatarAnimator( AnimationID.ThrowWindUp, _animDatas[(int)AnimDataIndex.ThrowWindUp], male, false, false );
                    animator.Paused = false;
                    animator.PausedAtEnd = true;
                    animator.SetInfluncedBones( new AvatarBone[] { AvatarBone.BackLower } );

                    return animator;

                // ThrowRelease keeps the default pause settings and is also restricted to
                // BackLower.
                case AnimationID.ThrowRelease:
                    CustomAvatarAnimator engineThrowFire = new CustomAvatarAnimator(
                    AnimationID.ThrowRelease, _animDatas[(int)AnimDataIndex.ThrowRelease], male,
                    false, false );

                    engineThrowFire.SetInfluncedBones( new AvatarBone[] { AvatarBone.BackLower } );
                    return engineThrowFire;

                case AnimationID.StrafeLeft:
                    return new CustomAvatarAnimator(
                    AnimationID.StrafeLeft, _animDatas[(int)AnimDataIndex.StrafeLeft], male, true, false );

                case AnimationID.StrafeRight:
                    return new CustomAvatarAnimator(
                        AnimationID.StrafeRight, _animDatas[(int)AnimDataIndex.StrafeRight], male, true, false );


                case AnimationID.Throw:
                    return new CustomAvatarAnimator(
                    AnimationID.Throw, _animDatas[(int)AnimDataIndex.Throw], male, false, false );

                case AnimationID.SwimUnderWater:
                    return new CustomAvatarAnimator(
                    AnimationID.SwimUnderWater, _animDatas[(int)AnimDataIndex.SwimUnderWater], male, true, false );

                case AnimationID.SwimFreeStyle:
                    return new CustomAvatarAnimator(
                    AnimationID.SwimFreeStyle, _animDatas[(int)AnimDataIndex.SwimFreestyle], male, true, false );

                case AnimationID.SitIdle:
                    return new CustomAvatarAnimator(
                    AnimationID.SitIdle, _animDatas[(int)AnimDataIndex.SitIdle], male, true, false );

                case AnimationID.StandToSit:
                    return new CustomAvatarAnimator(
                    AnimationID.StandToSit, _animDatas[(int)AnimDataIndex.StandToSit], male, false, false );

                case AnimationID.SitToStand:
                    return new CustomAvatarAnimator(
                    AnimationID.SitToStand, _animDatas[(int)AnimDataIndex.StandToSit], male, false, true );

                case AnimationID.GetInBed:
                    return new CustomAvatarAnimator(
                    AnimationID.GetInBed, _animDatas[(int)AnimDataIndex.GetInBed], male, false, false );

                // The offset arithmetic below relies on these eight AnimationID values being
                // contiguous; for example, if FlairUp lies four after LoopGesticulate1, the index
                // is 15 + 4 = 19, which is AnimDataIndex.FlairUp.
                case AnimationID.LoopGesticulate1:
                case AnimationID.LoopGesticulate2:
                case AnimationID.LoopGesticulate3:
                case AnimationID.LoopGesticulate4:
                case AnimationID.FlairUp:
                case AnimationID.LoopPose02:
                case AnimationID.Flair01:
                case AnimationID.LoopDance02:
                    // The data of these ids is loaded in the same order as the ids.
                    return new CustomAvatarAnimator(
                        id, _animDatas[(int)AnimDataIndex.LoopGesticulate1 + ( id - AnimationID.LoopGesticulate1 )], male, false, false );

                // GetOutOfBed reads the GetInBed data with the last flag true, as SitToStand does
                // with StandToSit.
                case AnimationID.GetOutOfBed:
                    return new CustomAvatarAnimator(
                        AnimationID.GetOutOfBed, _animDatas[(int)AnimDataIndex.GetInBed], male, false, true );

                // SitYawn takes the id explicitly through the four-argument stock overload and
                // picks the yawn preset by gender, limited to BackLower.
                case AnimationID.SitYawn:
                    AvatarAnimator results;
                    if ( male )
                        results = new StockAvatarAnimator( AnimationID.SitYawn, AvatarAnimationPreset.MaleYawn, male, false );
                    else
                        results = new StockAvatarAnimator( AnimationID.SitYawn, AvatarAnimationPreset.FemaleYawn, male, false );

                    results.SetInfluncedBones( new AvatarBone[] { AvatarBone.BackLower } );

                    return results;

                // SitStretch uses the MaleIdleStretch preset for both genders, also limited to
                // BackLower.
                case AnimationID.SitStretch:
                    AvatarAnimator results2 =
                    new StockAvatarAnimator(
                    AnimationID.SitStretch, AvatarAnimationPreset.MaleIdleStretch, male, false );

                    results2.SetInfluncedBones( new AvatarBone[] { AvatarBone.BackLower } );

                    return results2;


                // Only the ten gendered ids are handled here, split by the male flag; every other
                // id falls out of both inner switches.
                default:
                    if ( male )
                    {
                        switch ( id )
                        {
                            case AnimationID.Idle0:
                                return new StockAvatarAnimator( AvatarAnimationPreset.MaleIdleStretch, male, true );
                            case AnimationID.Idle1:
                                return new StockAvatarAnimator( AvatarAnimationPreset.MaleIdleLookAround, male, true );
                            case AnimationID.Idle2:
                                return new StockAvatarAnimator( AvatarAnimationPreset.MaleIdleShiftWeight, male, true );
                            case AnimationID.Idle3:
                                return new StockAvatarAnimator( AvatarAnimationPreset.MaleIdleCheckHand, male, true );
                            case AnimationID.Angry:
                                return new StockAvatarAnimator( AvatarAnimationPreset.MaleAngry, male, false );
                            case AnimationID.Confused:
                                return new StockAvatarAnimator( AvatarAnimationPreset.MaleConfused, male, false );
                            case AnimationID.Laugh:
                                return new StockAvatarAnimator( AvatarAnimationPreset.MaleLaugh, male, false );
                            case AnimationID.Cry:
                                return new StockAvatarAnimator( AvatarAnimationPreset.MaleCry, male, false );
                            case AnimationID.Shocked:
                                return new StockAvatarAnimator( AvatarAnimationPreset.MaleSurprised, male, false );
                            case AnimationID.Yawn:
                                return new StockAvatarAnimator( AvatarAnimationPreset.MaleYawn, male, false );
                        }
                    }
                    else
                    {
                        switch ( id )
                        {
                            case AnimationID.Idle0:
                                return new StockAvatarAnimator( AvatarAnimationPreset.FemaleIdleCheckNails, male, true );
                            case AnimationID.Idle1:
                                return new StockAvatarAnimator( AvatarAnimationPreset.FemaleIdleLookAround, male, true );
                            case AnimationID.Idle2:
                                return new StockAvatarAnimator( AvatarAnimationPreset.FemaleIdleShiftWeight, male, true );
                            case AnimationID.Idle3:
                                return new StockAvatarAnimator( AvatarAnimationPreset.FemaleIdleFixShoe, male, true );
                            case AnimationID.Angry:
                                return new StockAvatarAnimator( AvatarAnimationPreset.FemaleAngry, male, false );
                            case AnimationID.Confused:
                                return new StockAvatarAnimator( AvatarAnimationPreset.FemaleConfused, male, false );
                            case AnimationID.Laugh:
                                return new StockAvatarAnimator( AvatarAnimationPreset.FemaleLaugh, male, false );
                            case AnimationID.Cry:
                                return new StockAvatarAnimator( AvatarAnimationPreset.FemaleCry, male, false );
                            case AnimationID.Shocked:
                                return new StockAvatarAnimator( AvatarAnimationPreset.FemaleShocked, male, false );
                            case AnimationID.Yawn:
                                return new StockAvatarAnimator( AvatarAnimationPreset.FemaleYawn, male, false );
                        }
                    }


                    // Reached by any id not covered above, including one called from the
                    // constructor, so adding an AnimationID that gets a queue there without a case
                    // here makes construction fail.
                    throw new Exception( "Unhandled Animation" );
            }
        }


        /// <summary>
        /// Resets the animator and returns it to the queue chosen by its own IsMale and
        /// AnimationID, so a later GetAnimation can hand it to another caller. The caller must stop
        /// using it after this call, and nothing here checks for duplicates: an instance recycled
        /// twice sits in the queue twice and can be given to two callers.
        /// </summary>
        public void RecycleAnimation( AvatarAnimator animation )
        {
            // Reset runs before the enqueue and outside the lock, so the animator is already reset
            // by the time another thread can dequeue it.
            animation.Reset();
            // The queue comes from the animator's own properties rather than a caller argument;
            // for shared ids the male and female slots hold the same queue, so either gender lands
            // in one pool.
            Queue<AvatarAnimator>[] queues = animation.IsMale ? maleQueues : femaleQueues;
            Queue<AvatarAnimator> queue = queues[(int)animation.AnimationID];

            // The same per-queue lock as GetAnimation, so an enqueue and a dequeue on one queue
            // never interleave.
            lock ( queue )
            {
                queue.Enqueue( animation );
            }

        }


        #endregion

    }
}
