/*
 * Drives one player's avatar in a networked shooter. It turns controller input into yaw, torso
 * pitch, animation choice and velocity, pushes its collision ellipsoid out of the level's BSP
 * geometry, and counts down power-up timers every frame. ProcessInput reads the sticks and
 * triggers, recomputes SpeedMult, then calls UpdateAnimation, which picks clips and writes
 * PlayerPhysics velocity. OnUpdate then moves the 3D audio, drains or recharges sprint, shows or
 * hides power-up visuals, and casts a ray down to set InContact and GroundNormal, which the next
 * frame's UpdateAnimation and Jump read. The cameras hang off a gimbal child entity and are
 * rebuilt whenever the avatar description changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Avatars;
using DRARAVAN.Collections;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.Collision;
using DRARAVAN.Input;
using DRARAVAN.Games.AvatarLazerWars.Effects;
using DRARAVAN.Games.AvatarLazerWars.Network.Messages;

namespace DRARAVAN.Games.AvatarLazerWars
{
    /// <summary>
    /// represents an animated player in the game
    /// </summary>
    public class PlayerEntity : Avatar
    {
        #region Static Variables

        /// <summary>
        /// Sprint reserve (RunAmount) drains from 1 to 0 over TotalRunTime while sprinting and
        /// refills from 0 to 1 over RunChargeTime otherwise; e.g. 2.5 s of sprinting leaves 1 -
        /// 2.5/10 = 0.75.
        /// </summary>
        static readonly TimeSpan TotalRunTime = TimeSpan.FromSeconds(10);
        static readonly TimeSpan RunChargeTime = TimeSpan.FromSeconds(5);

        // Constant Line in the world that we have to clamp up if possible
        const float FloorLevel = -15.0f;

        /// <summary>
        /// collsion radius used with avatars
        /// </summary>
        public const float CollsionRadius = 0.5f;

        /// <summary>
        /// collsion radius squared used with avatars
        /// </summary>
        public const float CollsionRadiusSq = CollsionRadius * CollsionRadius;

        const float RunMultiplier = 2.0f;

        /// <summary>
        /// Doubles SpeedMult in ProcessInput after the sprint bonus has been added.
        /// </summary>
        const float SpeedPowerUpMultiplier = 2.0f;
        const float AccuracyPowerUpMultiplier = 2.0f;
        /// <summary>
        /// Jump adds this times the ground normal's up component to vertical velocity: 10 on flat
        /// ground, 8 on a slope whose normal has Y = 0.8.
        /// </summary>
        const float JumpImpulse = 10.0f;

        /// <summary>
        /// Extra height above AvatarHeight for the camera gimbal; the collision ellipsoid in
        /// ResolveCollsion also includes it.
        /// </summary>
        public const float GimbalHeight = 0.18f;

        /// <summary>
        /// Effect templates are static and shared by every player; each player creates its own
        /// emitters from them. The three streak emitters are attached to the left forearm, foot and
        /// calf in Setup.
        /// </summary>
        private static StreakEffect _streakEffect = new StreakEffect();
        private DRARAVAN.Drawing.Particles.ParticleEmitter[] _streakEmitters = new DRARAVAN.Drawing.Particles.ParticleEmitter[3];

        private static DustEffect _dustEffect = new DustEffect();
        /// <summary>
        /// Created in Setup at the feet; OnUpdate lets it emit only while moving with the speed
        /// power-up.
        /// </summary>
        private DRARAVAN.Drawing.Particles.ParticleEmitter _dustEmitter;

        /// <summary>
        /// These effects are spawned into the environment on demand, so no per-player emitter field
        /// is kept for them.
        /// </summary>
        private static BlueSmokePuffEffect _puffEffect = new BlueSmokePuffEffect();
        private static SmokePuffEffect _whitePuffEffect = new SmokePuffEffect();
        private static DustWaveEffect _dustWaveEffect = new DustWaveEffect();

        /// <summary>
        /// Both star emitters exist only between ShowStars(true) and ShowStars(false).
        /// </summary>
        private static StarEffect _starEffect = new StarEffect();
        private DRARAVAN.Drawing.Particles.ParticleEmitter _starEmitter1;
        private DRARAVAN.Drawing.Particles.ParticleEmitter _starEmitter2;

        /// <summary>
        /// Counts down at AnimationSpeed times real time; when it reaches zero a footstep plays and
        /// it resets to 0.4 s when running or 0.5 s otherwise.
        /// </summary>
        private TimeSpan _footStepTimer = TimeSpan.Zero;

        /// <summary>
        /// Null until the asynchronous fetch started by Connect completes in ProfileReceived.
        /// </summary>
        public GamerProfile Profile;
        #endregion

        #region variables

        /// <summary>
        /// Each Give method resets its timer to the full duration, so picking up the same power-up
        /// again restarts it rather than adding time.
        /// </summary>
        static readonly TimeSpan SpeedPowerUpTime = TimeSpan.FromSeconds(8);
        static readonly TimeSpan AccuracyPowerUpTime = TimeSpan.FromSeconds(8);
        static readonly TimeSpan BouncePowerUpTime = TimeSpan.FromSeconds(8);
        static readonly TimeSpan ShieldPowerUpTime = TimeSpan.FromSeconds(8);
        static readonly TimeSpan StealthPowerUpTime = TimeSpan.FromSeconds(8);

        /// <summary>
        /// Moved to this player's position every frame in UpdateAudio, so every 3D sound played
        /// through it follows the player.
        /// </summary>
        public AudioEmitter Emitter = new AudioEmitter();

        /// <summary>
        /// Looping power-up sounds are kept so they can be stopped on expiry, on re-pickup or by
        /// ClearPowerUps, and repositioned every frame.
        /// </summary>
        private Cue _speedCue;
        private Cue _shieldCue;
        private Cue _accuracyCue;
        private ShieldBubble _shieldBubble = new ShieldBubble();
        /// <summary>
        /// Built at field initialization from the game's power-up models, so
        /// AvatarLazerWarsGame.Instance must exist before any PlayerEntity is constructed.
        /// </summary>
        private ModelEntity _accuracyIndicator = new ModelEntity(AvatarLazerWarsGame.Instance._powerUpModels[2]);
        /// <summary>
        /// Normalized aim pitch in 0..1 with 0.5 as level; it sets the gimbal angle and the scrub
        /// position of the HoldGun clip.
        /// </summary>
        public float torsoPitch = 0.5f;

        /// <summary>
        /// Sprint reserve in 0..1, added to SpeedMult while sprinting and refilled to 1 by
        /// ClearPowerUps.
        /// </summary>
        private float RunAmount = 1.0f;

        /// <summary>
        /// True once UpdateAnimation sees stick deflection of 0.1 or more; it gates footsteps,
        /// speed effects and idle resting in collision.
        /// </summary>
        private bool _isMoveing;

        public bool IsMoving{get{return _isMoveing;}}

        /// <summary>
        /// Re-read from the left stick click on every active ProcessInput; OnUpdate drains
        /// RunAmount while it is set.
        /// </summary>
        private bool IsSprinting;

        /// <summary>
        /// Recomputed on every active ProcessInput: 1.25, plus RunAmount while sprinting, times 2
        /// with the speed power-up. Full sprint with the power-up gives (1.25 + 1) * 2 = 4.5.
        /// </summary>
        public float SpeedMult = 1.0f;
        public TimeSpan SpeedPowerUpTimer = TimeSpan.Zero;

        /// <summary>
        /// OnUpdate sets this to 0.5 while the accuracy timer is positive and back to 1.0 when it
        /// runs out.
        /// </summary>
        public float AccuracyMult = 1.0f;
        public TimeSpan AccuracyPowerUpTimer = TimeSpan.Zero;

        public TimeSpan BouncePowerUpTimer = TimeSpan.Zero;

        public TimeSpan ShieldPowerUpTimer = TimeSpan.Zero;

        public TimeSpan StealthPowerUpTimer = TimeSpan.Zero;

        /// <summary>
        /// While false, ProcessInput ignores the sticks, stops horizontal motion and releases the
        /// trigger.
        /// </summary>
        private bool _isActive = true;

        /// <summary>
        /// Cleared at the start of each UpdateAnimation and set only in the forward/back run band
        /// (stick 0.8 or more); it picks the faster footstep interval.
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// The puff is parented to the environment rather than to the player, so it stays where the
        /// player stood instead of following them.
        /// </summary>
        public void PlayStealthEffect(Environment  environment)
        {
            // The position is read once so every effect below is placed at the same spot.
            var worldPosition = WorldPosition;
            DRARAVAN.Audio.SoundManager.Instance.PlayInstance("Poof", AvatarLazerWarsGame.Instance.Listener, Emitter);

            var effect = _whitePuffEffect.CreateEmitter(AvatarLazerWarsGame.Instance);
            environment.Children.Add(effect);
            // Same -90 degree X rotation and 0.05 lift used for every ground-level emitter in this
            // class.
            effect.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -MathHelper.PiOver2);
            effect.LocalPosition = new Vector3(worldPosition.X ,worldPosition.Y + 0.05f, worldPosition.Z);
            effect.Emitting = true;
        }

        /// <summary>
        /// Spawns a wave, a dust ring and a smoke puff into the environment at the player's current
        /// position; none of them follow the player afterwards.
        /// </summary>
        public void PlayTeleportEffect(Environment environment)
        {
            var worldPosition = WorldPosition;
            DRARAVAN.Audio.SoundManager.Instance.PlayInstance("Teleport", AvatarLazerWarsGame.Instance.Listener, Emitter);
            
            var dust = _dustWaveEffect.CreateEmitter(AvatarLazerWarsGame.Instance);
            var puff = _puffEffect.CreateEmitter(AvatarLazerWarsGame.Instance);
            var wave = new DRARAVAN.Games.AvatarLazerWars.Effects.PraxisWave();
            wave.LocalPosition = new Vector3(worldPosition.X, worldPosition.Y + 1, worldPosition.Z);
            environment.Children.Add(wave);
            environment.Children.Add(dust);
            dust.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -MathHelper.PiOver2);
            dust.LocalPosition = new Vector3(worldPosition.X, worldPosition.Y + 0.05f, worldPosition.Z);
            dust.Emitting = true;

            environment.Children.Add(puff);
            puff.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -MathHelper.PiOver2);
            puff.LocalPosition = new Vector3(worldPosition.X, worldPosition.Y + 0.05f, worldPosition.Z);
            puff.Emitting = true; 
        }

        /// <summary>
        /// Calling it twice with the same value does nothing more: emitters are created only when
        /// none exist and removed only when present. Only _starEmitter1 is checked because the two
        /// are always set and cleared together.
        /// </summary>
        public void ShowStars(bool value)
        {
            if (value)
            {
                if (_starEmitter1 == null)
                {
                    _starEmitter1 = _starEffect.CreateEmitter(AvatarLazerWarsGame.Instance);
                    _starEmitter1.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -MathHelper.PiOver2);
                    // The two emitters sit on either side of the player, at X = +1 and X = -1.
                    _starEmitter1.LocalPosition = new Vector3(1,0,1);
                    _starEmitter1.Emitting = true;
                    Children.Add(_starEmitter1);
                    _starEmitter2 = _starEffect.CreateEmitter(AvatarLazerWarsGame.Instance);
                    _starEmitter2.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -MathHelper.PiOver2);
                    _starEmitter2.LocalPosition = new Vector3(-1,0,1);
                    _starEmitter2.Emitting = true;
                    Children.Add(_starEmitter2);
                }
            }
            else
            {
                if (_starEmitter1 != null)
                {
                    Children.Remove(_starEmitter1);
                    Children.Remove(_starEmitter2);
                    _starEmitter1 = null;
                    _starEmitter2 = null;
                }
            }
        }

        /// <summary>
        /// Each power-up counts as active while its timer is positive; OnUpdate clamps expired
        /// timers to zero.
        /// </summary>
        public bool HasSpeedPowerUp { get { return SpeedPowerUpTimer > TimeSpan.Zero; } }

        public void GiveSpeedPowerUp()
        {
            SpeedPowerUpTimer = SpeedPowerUpTime;
            // The old loop is stopped before a new one starts, so a repeated pickup leaves exactly
            // one HyperSpeed cue playing.
            if (_speedCue != null && _speedCue.IsPlaying)
            {
                _speedCue.Stop(AudioStopOptions.Immediate);
            }
            _speedCue = DRARAVAN.Audio.SoundManager.Instance.PlayInstance("HyperSpeed", AvatarLazerWarsGame.Instance.Listener, Emitter);
        }

        /// <summary>
        /// Zeroes every timer and refills sprint. The shield bubble, visibility and accuracy
        /// indicator catch up on the next OnUpdate, which sees zero timers and hides or restores
        /// them.
        /// </summary>
        public void ClearPowerUps()
        {
            StopAllSounds();
            RunAmount = 1;
            AccuracyPowerUpTimer = TimeSpan.Zero;
            ShieldPowerUpTimer = TimeSpan.Zero;
            StealthPowerUpTimer = TimeSpan.Zero;
            SpeedPowerUpTimer = TimeSpan.Zero;
            BouncePowerUpTimer = TimeSpan.Zero;
        }

        public bool HasAccuracyPowerUp { get { return AccuracyPowerUpTimer > TimeSpan.Zero; } }

        /// <summary>
        /// Plays a one-shot Scrape that is not tracked and a tracked Sonar loop, which UpdateAudio
        /// repositions and OnUpdate stops on expiry.
        /// </summary>
        public void GiveAccuracyPowerUp()
        {
            AccuracyPowerUpTimer = AccuracyPowerUpTime;
            if (_accuracyCue != null && _accuracyCue.IsPlaying)
            {
                _accuracyCue.Stop(AudioStopOptions.Immediate);
            }
            DRARAVAN.Audio.SoundManager.Instance.PlayInstance("Scrape", AvatarLazerWarsGame.Instance.Listener,Emitter);
            _accuracyCue = DRARAVAN.Audio.SoundManager.Instance.PlayInstance("Sonar", AvatarLazerWarsGame.Instance.Listener, Emitter);
        }


        public bool HasBouncePowerUp { get { return BouncePowerUpTimer > TimeSpan.Zero; } }

        /// <summary>
        /// Only a one-shot sound plays here, so nothing needs stopping when bounce expires.
        /// </summary>
        public void GiveBouncePowerUp()
        {
            BouncePowerUpTimer = BouncePowerUpTime;
            DRARAVAN.Audio.SoundManager.Instance.PlayInstance("Ricochet", AvatarLazerWarsGame.Instance.Listener, Emitter);
        }


        public bool HasShieldPowerUp { get { return ShieldPowerUpTimer > TimeSpan.Zero; } }

        public void GiveShieldPowerUp()
        {
            ShieldPowerUpTimer = ShieldPowerUpTime;
            if (_shieldCue != null && _shieldCue.IsPlaying)
            {
                _shieldCue.Stop(AudioStopOptions.Immediate);
            }
            _shieldCue = DRARAVAN.Audio.SoundManager.Instance.PlayInstance("Shield", AvatarLazerWarsGame.Instance.Listener, Emitter);
        }


        public bool HasStealthPowerUp { get { return StealthPowerUpTimer > TimeSpan.Zero; } }

        /// <summary>
        /// No sound plays at pickup; OnUpdate hides the avatar while the timer runs and plays the
        /// poof when it ends.
        /// </summary>
        public void GiveStealthPowerUp()
        {
            StealthPowerUpTimer = StealthPowerUpTime;
        }

        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        public int Points;


        /// <summary>
        /// Adds to both the round score and the lifetime Stats.TotalPoints; ProcessInput compares
        /// the lifetime total with gun unlock costs.
        /// </summary>
        public void AddPoints(int points)
        {
            Points += points;
            Stats.TotalPoints += points;
        }

        private Camera _activeCamera;
        private BoundedLookAtCamera _3rdPersonCamera;
        private BoundedLookAtCamera _frontCamera;

        /// <summary>
        /// Null until Connect, so IsLocal, PlayerName and the network messages that cast Gamer all
        /// require Connect first.
        /// </summary>
        NetworkGamer _gamer;

        public Camera ActiveCamera { get { return _activeCamera; } }
        public BoundedLookAtCamera Camera3rdPerson { get { return _3rdPersonCamera; } }
        public LookAtCamera CameraFront { get { return _frontCamera; } }

        public NetworkGamer Gamer { get { return _gamer; } }

        public bool IsLocal { get { return _gamer.IsLocal; } }

        public string PlayerName { get { return _gamer.Gamertag; } }
        /// <summary>
        /// The gun we are going to be firing
        /// </summary>
        public Gun Gun;

        /// <summary>
        /// Sets up a gun on this player
        /// </summary>
        public void SetGun()
        {
            // The gun is parented to the right forearm bone so it follows the arm animation, with
            // a small offset and a 0.1 rad roll.
            Gun = new Gun(this);
            Gun.SetupGun(Gun.GunTypes.Basic);
            Gun.LocalPosition = new Vector3(0, 0.05f, 0.05f);
            Gun.LocalRotation = Quaternion.CreateFromYawPitchRoll(0, 0, 0.1f);
            GetAvatarPart(AvatarBone.RightForearm).Children.Add(Gun);
        }

        /// <summary>
        /// Animates the player given the thumbsticks of the game controller
        /// </summary>
        /// <param name="walkAmount"></param>
        /// <param name="strafeAmount"></param>
        public void UpdateAnimation(float walkAmount, float strafeAmount, float pitchAmount)
        {
            // Thresholds: overall deflection under 0.1 is treated as standing still, forward/back
            // deflection under 0.8 walks and 0.8 or more runs. Pushing the stick up (positive
            // walkAmount) gives negative Z velocity. Animation choice follows whichever of forward
            // or strafe is larger.
            float amount;

            // Get the max of the walk and strafe amounts so that both toghether just affect the speed
            amount = Math.Abs(walkAmount);
            // Strafe magnitude, compared with the forward magnitude below to decide which one
            // drives the animation.
            float l=Math.Abs(strafeAmount);

            float amt = Math.Max(amount,l);

            // Reset on every call so it is true only for frames spent in the run band.
            _isRunning = false;

            // If the broth of the amounts are too small
            // just set ourselfs to sit still.
            // The minimum is just the threashold of the walk up.
            if (amt < 0.1f)
            {
                // Only horizontal velocity is zeroed; Y is kept so falling and jumping go on while
                // the stick is idle.
                Vector3 v = PlayerPhysics.LocalVelocity;
                v.X = v.Z = 0;
                PlayerPhysics.LocalVelocity = v;

                // Clips are restarted only if Stand is not already playing, so the idle loop is
                // not reset every frame.
                if (!CurrentAnimations.Contains(AnimationID.Stand))
                {
                    AnimationSpeed = 1.0f;
                    CurrentAnimations.Clear();
                    CurrentAnimations.Add(AnimationID.Stand);
                    CurrentAnimations.Add(AnimationID.HoldGun);
                }
                _isMoveing = false;
            }
            else
            {
                float speedMult = 0.0f;
                // Base running and strafing speed in units per second before SpeedMult and slope
                // scaling.
                float fwdSpeed = 4;

                if (amount < 0.8f)
                {
                    // Walk band example: amount 0.5 gives t = 1 and speedMult = -0.947; amount 0.7
                    // gives t = 1.5 and speedMult = -1.42.
                    float t = (amount - 0.1f) / 0.4f;
                    if (walkAmount < 0)
                    {
                        speedMult = t * 0.947f;
                    }
                    else
                    {
                        speedMult = -t * 0.947f;
                    }
                }
                else
                {
                    // This reduces to t = amount, so a full push (1.0) gives speedMult = -4.
                    float t = 0.8f + (amount - 0.8f);
                    if (walkAmount < 0)
                    {
                        speedMult = t * 4.0f;
                    }
                    else
                    {
                        speedMult = -t * 4.0f;
                    }
                    _isRunning = true;
                }

                // Forward/back dominates, so the walking or running clips are chosen from the Y
                // axis; otherwise strafe magnitude picks the clip below.
                if (amount > l)
                {
                    if (amount < 0.8f)
                    {
                        float t = (amount - 0.1f) / 0.4f;
                        {
                            if (walkAmount < 0)
                            {
                                // Clear and re-add happen only when the wanted clip is not already
                                // playing, so a steady stick keeps the loop running smoothly.
                                if (!CurrentAnimations.Contains(AnimationID.WalkingBackwards))
                                {
                                    CurrentAnimations.Clear();
                                    CurrentAnimations.Add(AnimationID.WalkingBackwards);
                                    CurrentAnimations.Add(AnimationID.HoldGun);
                                }
                            }
                            else
                            {
                                if (!CurrentAnimations.Contains(AnimationID.Walking))
                                {
                                    CurrentAnimations.Clear();
                                    CurrentAnimations.Add(AnimationID.Walking);
                                    CurrentAnimations.Add(AnimationID.HoldGun);
                                }
                            }
                        }
                        // Playback rate follows the walk curve, e.g. t = 1 at amount 0.5, and is
                        // later multiplied by SpeedMult.
                        AnimationSpeed = t;
                    }
                    else
                    {
                        float t = 0.8f + (amount - 0.8f);
                        {
                            if (walkAmount < 0)
                            {
                                if (!CurrentAnimations.Contains(AnimationID.RunningBackwards))
                                {
                                    CurrentAnimations.Clear();
                                    CurrentAnimations.Add(AnimationID.RunningBackwards);
                                    CurrentAnimations.Add(AnimationID.HoldGun);
                                }
                            }
                            else
                            {
                                // Velocity for forward running is written here, but the InContact
                                // block below overwrites it when grounded, so this value holds
                                // only while airborne.
                                PlayerPhysics.LocalVelocity =
                                    new Vector3(strafeAmount * 0.947f,
                                    PlayerPhysics.LocalVelocity.Y,-t*fwdSpeed);
                                if (!CurrentAnimations.Contains(AnimationID.Running))
                                {
                                    CurrentAnimations.Clear();
                                    CurrentAnimations.Add(AnimationID.Running);
                                    CurrentAnimations.Add(AnimationID.HoldGun);
                                }
                            }
                        }
                        AnimationSpeed = t;
                    }
                }
                else
                {
                    // Strafe-dominant case: the clip follows total deflection and the playback
                    // rate follows strafe magnitude.
                    if (l > 0.1f)
                    {
                        if (amt > 0.8f)
                        {
                            if (!CurrentAnimations.Contains(AnimationID.Running))
                            {
                                CurrentAnimations.Clear();
                                CurrentAnimations.Add(AnimationID.Running);
                                CurrentAnimations.Add(AnimationID.HoldGun);
                            }
                        }
                        else
                        {
                            if (!CurrentAnimations.Contains(AnimationID.Walking))
                            {
                                CurrentAnimations.Clear();
                                CurrentAnimations.Add(AnimationID.Walking);
                                CurrentAnimations.Add(AnimationID.HoldGun);
                            }
                        }
                        AnimationSpeed = l;
                    }
                }

                // Grounded velocity is scaled by SpeedMult and by s, the absolute up component of
                // the ground normal, which slows movement on slopes. On flat ground with SpeedMult
                // 1.25, a full strafe gives X = 1 * 4 * 1.25 = 5 and a full forward push gives Z =
                // -4 * 1.25 = -5.
                if (InContact)
                {
                    float s = Math.Abs(Vector3.Dot(GroundNormal, Vector3.Up));
                    PlayerPhysics.LocalVelocity =
                        new Vector3(strafeAmount * fwdSpeed * SpeedMult * s,
                        PlayerPhysics.LocalVelocity.Y, speedMult * SpeedMult * s);
                }

                // Clip playback rate scales with movement speed, so footstep timing in
                // UpdateAudio, which uses AnimationSpeed, speeds up too.
                AnimationSpeed *= SpeedMult;

                _isMoveing = true;
            }

            // The HoldGun clip is scrubbed rather than played: its position is set to pitchAmount
            // times its length, so the aim pose follows torsoPitch. At 0.5 the clip sits at its
            // midpoint.
            int aimPitchIndex = CurrentAnimations.IndexOf(AnimationID.HoldGun);
            if (aimPitchIndex >= 0)
            {
                AvatarAnimator animation = CurrentAnimations[aimPitchIndex];
                TimeSpan length = animation.Length;
                TimeSpan toset = TimeSpan.FromSeconds(length.TotalSeconds * pitchAmount);
                animation.CurrentPosition = toset;
            }
        }
        #endregion

        #region Collision stuff

        /// <summary>
        /// One penetration constraint from the BSP query. StepContact removes the previous
        /// iteration's push before recomputing, so pushes don't pile up across iterations while
        /// other contacts change the velocity. Instances are pooled through oldContacts.
        /// </summary>
        private class Contact
        {
            public Contact()
            {
            }

            /// <summary>
            /// Clears per-solve state so a pooled instance carries nothing over from an earlier
            /// frame.
            /// </summary>
            public void Init(PlayerEntity entity, BSPTree.ContactPoint contact)
            {
                _lastDelta = Vector3.Zero;
                _lastDot = 0;
                _lastDeltaIsValid = false;

                _object = entity;
                _normal = contact.PenetrationDirection;
            }

            public bool StepContact()
            {
                bool converged = false;

                // Undoing the last push lets each step judge the velocity as the other contacts
                // have left it.
                if (_lastDeltaIsValid)
                {
                    _object.PlayerPhysics.WorldVelocity -= _lastDelta;
                }

                float dot = Vector3.Dot(_normal, _object.PlayerPhysics.WorldVelocity);
                // A negative dot means the velocity points into the surface.
                if (dot < 0)
                {
                    // Pushes velocity to just 0.01 outward along the normal. Example: normal
                    // (0,1,0) and Y velocity -3 give dot -3, delta (0,3.01,0), and Y becomes 0.01.
                    Vector3 delta = Vector3.Multiply(_normal, -dot + 0.01f);

                    _object.PlayerPhysics.WorldVelocity += delta;

                    if (_lastDeltaIsValid)
                    {
                        // Converged once the into-surface speed changes by less than 0.01 between
                        // iterations.
                        converged = (System.Math.Abs(_lastDot - dot) < 0.01f);
                    }
                    else
                    {
                        converged = false;
                    }

                    _lastDeltaIsValid = true;
                    _lastDelta = delta;
                    _lastDot = dot;
                }
                else
                {
                    // Already separating: no push is applied and there is no delta to undo next
                    // time.
                    _lastDeltaIsValid = false;
                    converged = true;
                }

                return converged;
            }

            PlayerEntity _object;
            Vector3 _lastDelta;
            Vector3 _normal;
            float _lastDot;
            bool _lastDeltaIsValid;
        }

        /// <summary>
        /// bspContacts is refilled by FindCollisions on each call; contacts holds this frame's
        /// solver entries and oldContacts the spares for reuse.
        /// </summary>
        List<BSPTree.ContactPoint> bspContacts =
            new List<BSPTree.ContactPoint>();
        List<Contact> contacts =
            new List<Contact>();
        Stack<Contact> oldContacts =
            new Stack<Contact>();

        /// <summary>
        /// Reuses a pooled Contact when one is available, so there is no allocation per contact per
        /// frame.
        /// </summary>
        private Contact AllocContact()
        {
            return (oldContacts.Count == 0) ? new Contact() : oldContacts.Pop();
        }

        public override bool ResolveCollsion(Entity e, out Plane collsionPlane, GameTime dt)
        {
            if (e is Environment)
            {
                Environment env = (Environment)e;

                // The ellipsoid spans avatar height plus gimbal plus 0.15, centered halfway up
                // from the feet, with horizontal radii 0.5.
                float height = AvatarHeight + GimbalHeight + 0.15f;

                Ellipsoid b = new Ellipsoid(base.WorldPosition + new Vector3(0, height / 2, 0),
                    new Vector3(0.5f, height / 2, 0.5f), Quaternion.Identity);

                // First find all the collisions
                env._collsion.FindCollisions(b, bspContacts);

                // Clear current contact list
                for (int i = 0; i < contacts.Count; ++i)
                {
                    // Last frame's contacts go back into the pool before new ones are taken.
                    oldContacts.Push(contacts[i]);
                }
                contacts.Clear();

                // Now create and clear
                bool standing = false;
                for (int i = 0; i < bspContacts.Count; ++i)
                {
                    Contact newContact = AllocContact();
                    newContact.Init(this, bspContacts[i]);
                    contacts.Add(newContact);
                    // A contact whose normal has Y above 0.6428 (about the cosine of 50 degrees)
                    // counts as floor, i.e. a surface tilted less than about 50 degrees from
                    // horizontal.
                    const float angleCutoff = 0.6428f;
                    if (bspContacts[i].PenetrationDirection.Y > angleCutoff)
                    {
                        standing = true;
                    }
                }

                // An idle or inactive player standing on floor and moving downward has all
                // velocity zeroed and skips the solver, so they stop instead of being pushed along
                // contacts.
                bool resting = false;
                if (standing)
                {
                    if (!IsActive || !IsMoving)
                    {
                        if (PlayerPhysics.WorldVelocity.Y < 0)
                        {
                            PlayerPhysics.WorldVelocity = Vector3.Zero;
                            resting = true;
                        }
                    }
                }

                if (!resting)
                {
                    // now converge on a solution
                    bool converged = false;
                    // At most 10 passes; if they don't converge, the velocities from the last pass
                    // are kept.
                    int maxCount = 10;
                    while (!converged && maxCount > 0)
                    {
                        maxCount--;
                        converged = true;

                        for (int i = 0; i < contacts.Count; ++i)
                        {
                            if (!contacts[i].StepContact())
                            {
                                converged = false;
                            }
                        }
                    }
                }
            }
            // The base resolution always runs, for environment hits and for any other entity.
            return base.ResolveCollsion(e, out collsionPlane, dt);
        }
        #endregion

        #region Update stuff

        /// <summary>
        /// sets up the controller given some game controller input
        /// </summary>
        /// <param name="controller"></param>
        public void ProcessInput(GameController controller, GameTime gameTime)
        {
            // Captured up front so the inactive branch can zero X and Z while keeping vertical
            // motion.
            Vector3 v = PlayerPhysics.WorldVelocity;


           float walkAmount,
                strafeAmount,
                pitchAmount,
                yawAmount;

            bool isfireHeld,
                isfirePressed,
                isFireReleased;

            Angle yawRate;
            float pitchRate;

            Angle pitchMax, pitchMin;
            Angle pitchCurrent;

            Gun.GunTypes gun;
            
            if (IsActive)
            {
               // The front camera is shown only while the right stick is held down; releasing it
               // returns to the active camera.
               if (controller.CurrentState.Buttons.RightStick == ButtonState.Pressed)
                   AvatarLazerWarsGame.Instance._gameScreen.Scene.ActiveCamera = _frontCamera;
               else
                   AvatarLazerWarsGame.Instance._gameScreen.Scene.ActiveCamera = _activeCamera;

               
                walkAmount = controller.CurrentState.ThumbSticks.Left.Y;
                yawAmount = controller.CurrentState.ThumbSticks.Right.X;
                pitchAmount = controller.CurrentState.ThumbSticks.Right.Y;
                strafeAmount = controller.CurrentState.ThumbSticks.Left.X;

                if (InvertYControls)
                {
                    pitchAmount = -pitchAmount;
                }

                IsSprinting = false;
                if (controller.CurrentState.Buttons.LeftStick == ButtonState.Pressed)
                {
                    IsSprinting = true;
                }

                // Jump has an effect only when the previous OnUpdate ray found ground.
                if (controller.PressedButtons.A == ButtonState.Pressed)
                {
                    Jump();
                }

                yawRate = Angle.FromDegrees(180.0f);
                pitchRate = 1.0f;

                // Stick value times its absolute value gives a squared response that keeps its
                // sign; full deflection turns 180 degrees per second and half deflection 0.25 *
                // 180 = 45.
                LocalRotation *= Quaternion.CreateFromAxisAngle(Vector3.Down,
                   (float)(yawAmount * Math.Abs(yawAmount) * yawRate.Radians * gameTime.ElapsedGameTime.TotalSeconds));

                // At pitchRate 1 a full stick sweeps the whole 0..1 range in one second; the clamp
                // keeps it in range.
                torsoPitch += pitchRate * pitchAmount * (float)gameTime.ElapsedGameTime.TotalSeconds;
                torsoPitch = Math.Max(0, torsoPitch);
                torsoPitch = Math.Min(1, torsoPitch);

                pitchMin = Angle.FromDegrees(-80.0f);
                pitchMax = Angle.FromDegrees(80.0f);
                // torsoPitch maps onto -80..80 degrees: 0 looks fully one way, 0.5 is level, 1
                // fully the other way.
                pitchCurrent = Angle.Lerp(pitchMin, pitchMax, torsoPitch);
                cameraGibal.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, pitchCurrent.Radians);
                // A press is the frame the right trigger crosses above 0.5; a release fires once
                // it drops below 0.5 while the gun still has its trigger down.
                isfireHeld = controller.CurrentState.Triggers.Right > 0.5f;
                isfirePressed = isfireHeld && controller.LastState.Triggers.Right <= 0.5f;
                isFireReleased = controller.CurrentState.Triggers.Right < 0.5f && Gun.TriggerState;
                {
                    if (isfirePressed)
                    {
                        Gun.PullTrigger(true);
                    }
                    else if (isFireReleased)
                    {
                        Gun.PullTrigger(false);
                    }
                }

                // Open the Scoreboard
                AvatarLazerWarsGame.Instance._gameUI.ShowScores = controller.CurrentState.Buttons.Back == ButtonState.Pressed;

                // Switch the weapon
                if (controller.PressedButtons.Y == ButtonState.Pressed)
                {
                    // In trial mode the Y button opens the marketplace instead of cycling guns.
                    if (!Guide.IsTrialMode)
                    {
                        // Cycle order: Basic, Improved, Shotgun, Auto, back to Basic.
                        gun = Gun.GunTypes.Basic;
                        switch (Gun.GunType)
                        {
                            case Gun.GunTypes.Basic:
                                gun = Gun.GunTypes.Improved;
                                break;
                            case Gun.GunTypes.Improved:
                                gun = Gun.GunTypes.Shotgun;
                                break;
                            case Gun.GunTypes.Shotgun:
                                gun = Gun.GunTypes.Auto;
                                break;
                            case Gun.GunTypes.Auto:
                                gun = Gun.GunTypes.Basic;
                                break;
                        }

                        // A locked next gun falls back to Basic. From Improved with Shotgun locked
                        // this switches to Basic; already on Basic, the guns match and the error
                        // sound plays.
                        if (Gun.GetPointsRequired(gun) > Stats.TotalPoints && !Stats.UnlockAll)
                        {
                            gun = Gun.GunTypes.Basic;
                        }

                        if (Gun.GunType != gun)
                        {
                            // The change is announced to the session before it is applied locally;
                            // the cast requires this player's gamer to be local.
                            GunChangeMessage.Send((LocalNetworkGamer)Gamer, gun);
                            Gun.SetupGun(gun);
                            DRARAVAN.Audio.SoundManager.Instance.PlayInstance("Cock", AvatarLazerWarsGame.Instance.Listener,Emitter);
                        }
                        else
                        {
                            DRARAVAN.Audio.SoundManager.Instance.PlayInstance("MenuError");
                        }
                    }
                    else
                    {
                        AvatarLazerWarsGame.Instance.ShowMarketPlace(controller.PlayerIndex);
                    }
                }

                // Update Speed
                SpeedMult = 1.25f;
                if (IsSprinting)
                {
                    SpeedMult += RunAmount;
                }
                if (HasSpeedPowerUp)
                {
                    SpeedMult *= SpeedPowerUpMultiplier;
                }

                // The clamped torsoPitch is passed as the aim amount, not the raw stick pitch.
                UpdateAnimation(walkAmount, strafeAmount, torsoPitch);
            }
            else
            {
                // An inactive player keeps vertical velocity so gravity still acts, and any held
                // trigger is released.
                v.X = v.Z = 0;
                PlayerPhysics.WorldVelocity = v;

                if (Gun.TriggerState)
                {
                    Gun.PullTrigger(false);
                }
            }
            
        }

        /// <summary>
        /// Requires ground contact from the last OnUpdate ray. The impulse is added to the current
        /// vertical velocity and scaled by the ground normal's up component.
        /// </summary>
        public void Jump()
        {
            if (InContact)
            {
                float s = Vector3.Dot(GroundNormal, Vector3.Up);
                Vector3 v = PlayerPhysics.WorldVelocity;
                v.Y += JumpImpulse * s;
                PlayerPhysics.WorldVelocity = v;
            }
        }

        void UpdateAudio(GameTime gameTime)
        {
            // Local forward (-Z) is turned into world space so both listener and emitter face the
            // way the player does.
            Vector3 forward = new Vector3(0, 0, -1);
            forward = Vector3.TransformNormal(forward, LocalToWorld);

            // Only the game's own player moves the listener, with ears 1.8 above the feet.
            if (AvatarLazerWarsGame.Instance._player == this)
            {
                AvatarLazerWarsGame.Instance.Listener.Position = WorldPosition + new Vector3(0, 1.8f, 0);
                AvatarLazerWarsGame.Instance.Listener.Forward = forward;
                AvatarLazerWarsGame.Instance.Listener.Up = new Vector3(0, 1, 0);
                AvatarLazerWarsGame.Instance.Listener.Velocity = PlayerPhysics.WorldVelocity;
            }

            Emitter.Position = WorldPosition;
            Emitter.Forward = forward;
            Emitter.Up = Vector3.Up;
            Emitter.Velocity = PlayerPhysics.WorldVelocity;

            // Playing loops are re-spatialized each frame so they follow the moving player.
            if (_speedCue != null && _speedCue.IsPlaying)
            {
                _speedCue.Apply3D(AvatarLazerWarsGame.Instance.Listener, Emitter);
            }
            if (_shieldCue != null && _shieldCue.IsPlaying)
            {
                _shieldCue.Apply3D(AvatarLazerWarsGame.Instance.Listener, Emitter);
            }
            if (_accuracyCue != null && _accuracyCue.IsPlaying)
            {
                _accuracyCue.Apply3D(AvatarLazerWarsGame.Instance.Listener, Emitter);
            }

            // Footsteps play only while moving and active, spaced by the timer described at its
            // field.
            if (IsMoving && IsActive)
            {
                _footStepTimer -= TimeSpan.FromSeconds(gameTime.ElapsedGameTime.TotalSeconds * AnimationSpeed);
                if (_footStepTimer <= TimeSpan.Zero)
                {
                    DRARAVAN.Audio.SoundManager.Instance.PlayInstance("FootStep",AvatarLazerWarsGame.Instance.Listener, Emitter);
                    if (IsRunning)
                    {
                        _footStepTimer = TimeSpan.FromSeconds(.4);
                    }
                    else
                    {
                        _footStepTimer = TimeSpan.FromSeconds(.5);
                    }
                }
            }
        }

        /// <summary>
        /// Only the three tracked loops are stopped; one-shot sounds are left to finish.
        /// </summary>
        public void StopAllSounds()
        {
            if (_shieldCue != null && _shieldCue.IsPlaying)
            {
                _shieldCue.Stop(AudioStopOptions.Immediate);
            }
            if (_speedCue != null && _speedCue.IsPlaying)
            {
                _speedCue.Stop(AudioStopOptions.Immediate);
            }
            if (_accuracyCue != null && _accuracyCue.IsPlaying)
            {
                _accuracyCue.Stop(AudioStopOptions.Immediate);
            }
        }

        /// <summary>
        /// Set by the downward ray in OnUpdate. GroundNormal keeps its old value when the ray
        /// misses.
        /// </summary>
        private bool InContact;
        private Vector3 GroundNormal;

        /// <summary>
        /// World hit point of the aim ray from the third-person camera through fpsLookAt, or null
        /// when the ray hits nothing.
        /// </summary>
        private Vector3? _lookAtPoint;
        /// <summary>
        /// Without a hit, returns the point ten times the camera-to-look-at offset away from the
        /// camera. With the default 2-unit camera offset that is about 20 units out along the view;
        /// a level hit replaces it.
        /// </summary>
        public Vector3 LookingAt
        {
            get
            {
                // Transforming the origin gives each entity's world position.
                Vector3 lookAt = Vector3.Transform(Vector3.Zero, fpsLookAt.LocalToWorld);
                Vector3 camPosition = Vector3.Transform(Vector3.Zero, Camera3rdPerson.LocalToWorld);

                Vector3 point = camPosition + (lookAt - camPosition) * 10;
                if (_lookAtPoint.HasValue)
                {
                    point = _lookAtPoint.Value;
                }
                return point;
            }
        }

        /// <summary>
        /// ProcessInput pitches this gimbal; fpsLookAt and the third-person camera are its
        /// children, so they tilt with it.
        /// </summary>
        Entity cameraGibal;
        public Entity fpsLookAt;

        /// <summary>
        /// Alias of the base Physics object, which Setup creates, so it is null before Setup
        /// finishes.
        /// </summary>
        public BasicPhysics PlayerPhysics
        {
            get
            {
                return Physics;
            }
        }

        public bool IsRunning { get { return _isRunning; } }

        /// <summary>
        /// called on update to make sure the avatar animation is updated
        /// </summary>
        protected override void OnUpdate(GameTime gameTime)
        {
            UpdateAudio(gameTime);

            // The accuracy indicator aims at the nearest other active networked player by squared
            // distance. Only when there is none does it fall back to the nearest DummyAvatar in
            // the environment.
            Entity lookAt = null; ;
            Vector3 p = WorldPosition;
            float minDist = float.MaxValue;
            foreach (var kvp in AvatarLazerWarsGame.Instance._netPlayers)
            {
                if (kvp.Value != this && kvp.Value.IsActive)
                {
                    Vector3 p2 = kvp.Value.WorldPosition;
                    float d2 = Vector3.DistanceSquared(p, p2);
                    if (d2 < minDist)
                    {
                        minDist = d2;
                        lookAt = kvp.Value;
                    }
                }
            }

            if (lookAt == null)
            {
                foreach (var kvp in AvatarLazerWarsGame.Instance._environment._gameItems)
                {
                    if (kvp.Value is DummyAvatar)
                    {
                        Vector3 p2 = kvp.Value.WorldPosition;
                        float d2 = Vector3.DistanceSquared(p, p2);
                        if (d2 < minDist)
                        {
                            minDist = d2;
                            lookAt = kvp.Value;
                        }
                    }
                }
            }

            // A world matrix at the player's ground position facing the target is converted into
            // local space, and its rotation, offset -90 degrees about up, aims the indicator. With
            // no target the indicator just spins at 3 rad/s.
            if (lookAt != null)
            {
                // Y is zeroed on both points so only the horizontal direction to the target
                // counts.
                Vector3 v = new Vector3(lookAt.WorldPosition.X, 0, lookAt.WorldPosition.Z)-
                    new Vector3(WorldPosition.X, 0, WorldPosition.Z);

                Matrix m = Matrix.CreateWorld(new Vector3(WorldPosition.X, 0, WorldPosition.Z), v, Vector3.Up);
                m = m * WorldToLocal;
                Quaternion rx;
                Vector3 temp, temp2;
                m.Decompose(out temp, out rx, out temp2); 

                _accuracyIndicator.LocalRotation = rx * Quaternion.CreateFromAxisAngle(Vector3.Up, -MathHelper.PiOver2);
            }
            else
            {
                _accuracyIndicator.LocalRotation *= Quaternion.CreateFromAxisAngle(Vector3.UnitY, 1 * 3 * (float)gameTime.ElapsedGameTime.TotalSeconds);
            }

            // Example: one second of sprinting removes 0.1 and one second of rest adds 0.2, each
            // clamped to 0..1.
            if (IsSprinting)
            {
                RunAmount -= (float)((gameTime.ElapsedGameTime.TotalSeconds) / ((TotalRunTime.TotalSeconds)));
                RunAmount = Math.Max(0, RunAmount);
            }
            else
            {
                RunAmount += (float)((gameTime.ElapsedGameTime.TotalSeconds) / (RunChargeTime.TotalSeconds));
                RunAmount = Math.Min(1, RunAmount);
            }

            // When the shield runs out, the bubble is hidden and its loop stopped; any positive
            // time keeps the bubble shown.
            ShieldPowerUpTimer -= gameTime.ElapsedGameTime;
            if (ShieldPowerUpTimer < TimeSpan.Zero)
            {
                ShieldPowerUpTimer = TimeSpan.Zero;
                _shieldBubble.Visible = false;
                if (_shieldCue != null && _shieldCue.IsPlaying)
                {
                    _shieldCue.Stop(AudioStopOptions.Immediate);
                }
            }
            else
            {
                _shieldBubble.Visible = true;
            }

            SpeedPowerUpTimer -= gameTime.ElapsedGameTime;
            if (SpeedPowerUpTimer < TimeSpan.Zero)
            {
                SpeedPowerUpTimer = TimeSpan.Zero;
                if (_speedCue != null && _speedCue.IsPlaying)
                {
                    _speedCue.Stop(AudioStopOptions.Immediate);
                }
            }

            BouncePowerUpTimer -= gameTime.ElapsedGameTime;
            if (BouncePowerUpTimer < TimeSpan.Zero)
            {
                BouncePowerUpTimer = TimeSpan.Zero;
            }

            // Stealth state is read before the decrement, so the poof plays only on the frame
            // stealth expires, not on every later frame at zero.
            bool hadStealth = HasStealthPowerUp;
            StealthPowerUpTimer -= gameTime.ElapsedGameTime;
            if (StealthPowerUpTimer < TimeSpan.Zero)
            {
                if (hadStealth)
                {
                    PlayStealthEffect(AvatarLazerWarsGame.Instance._environment);
                }
                StealthPowerUpTimer = TimeSpan.Zero;
                this.Visible = true;
            }
            else
            {
                // The avatar stays hidden for the whole stealth duration.
                this.Visible = false;
            }

            AccuracyPowerUpTimer -= gameTime.ElapsedGameTime;
            // This check uses <= so a timer landing exactly on zero also ends accuracy mode and
            // resets AccuracyMult.
            if (AccuracyPowerUpTimer <= TimeSpan.Zero)
            {
                AccuracyPowerUpTimer = TimeSpan.Zero;
                AccuracyMult = 1.0f;
                _accuracyIndicator.Visible = false;
                if (_accuracyCue != null && _accuracyCue.IsPlaying)
                {
                    _accuracyCue.Stop(AudioStopOptions.Immediate);
                }
            }
            else
            {
                AccuracyMult = 0.5f;
                _accuracyIndicator.Visible = true;
            }

            // Streaks show only while moving with the speed power-up.
            for (int i = 0; i < _streakEmitters.Length; i++)
            {
                _streakEmitters[i].Emitting = IsMoving && HasSpeedPowerUp;
            }

            // Although Setup starts the dust emitting, this line overrides it from the first
            // update.
            _dustEmitter.LocalPosition = new Vector3(0, 0.05f, 0);
            _dustEmitter.Emitting = IsMoving && HasSpeedPowerUp;

            InContact = false;
            // A ray cast straight down from 0.15 above the feet; a hit closer than 0.5 counts as
            // ground contact.
            Vector3 origin = WorldPosition + new Vector3(0, 0.15f , 0);
            Ray r = new Ray(origin, new Vector3(0,-1,0));
            Triangle3D p1 = default(Triangle3D);
            float? f = AvatarLazerWarsGame.Instance._environment._collsion.CollidesWith(r, ref p1);
            if (f == null)
            {
                // With no ground below and LocalPosition under FloorLevel, the player stops. Only
                // the local gamer's entity asks for a respawn.
                if (this.LocalPosition.Y < FloorLevel)
                {
                    PlayerPhysics.LocalVelocity = Vector3.Zero;
                    if (this.Gamer.IsLocal)
                        AvatarLazerWarsGame.Instance.TeleportToRandomSpawn(this, false, false);
                }

            }
            else
            {
                InContact = f < 0.5f;
                // The hit triangle's plane normal, normalized, feeds slope scaling in
                // UpdateAnimation and Jump.
                GroundNormal = p1.GetPlane().Normal;
                GroundNormal.Normalize();
            }

            // The aim ray from the third-person camera through the look-at point caches the first
            // level hit for LookingAt.
            r = new Ray(this.Camera3rdPerson.WorldPosition, fpsLookAt.WorldPosition - this.Camera3rdPerson.WorldPosition);
            f = AvatarLazerWarsGame.Instance._environment._collsion.CollidesWith(r, ref p1);
            if (f == null)
            {
                _lookAtPoint = null;
            }
            else
            {
                _lookAtPoint = r.Position + r.Direction * f;
            }
            // The base update runs last, after timers, visibility and contact state are set for
            // this frame.
            base.OnUpdate(gameTime);
        }

        protected override void OnDescriptionChanged()
        {
            // SetupCameras places the gimbal from AvatarHeight, so a new description rebuilds the
            // camera rig.
            SetupCameras();
            base.OnDescriptionChanged();
        }

        private void SetupCameras()
        {
            // Both cameras share the level BSP and this step count for their collision bounding.
            int maxCollisionSteps = 4;

            BSPTree tree = AvatarLazerWarsGame.Instance._environment._collsion;

            // On a rebuild the old gimbal goes, taking its child third-person camera and fpsLookAt
            // with it, along with the front camera and its target. On the first call from Setup
            // the gimbal is still null.
            if (cameraGibal != null)
            {
                cameraGibal.RemoveFromParent();
                _frontCamera.LookAtEntity.RemoveFromParent();
                _frontCamera.RemoveFromParent();
            }

            _3rdPersonCamera = new BoundedLookAtCamera(tree, maxCollisionSteps);
            cameraGibal = new Entity();
            Children.Add(cameraGibal);
            cameraGibal.LocalPosition = new Vector3(0, AvatarHeight + GimbalHeight, 0);
            fpsLookAt = new Entity();
            cameraGibal.Children.Add(fpsLookAt);
            cameraGibal.Children.Add(_3rdPersonCamera);
            fpsLookAt.LocalPosition = new Vector3(0, 0, 0);
            _3rdPersonCamera.LookAtEntity = fpsLookAt;
            // +Z is behind the player, since forward is -Z, so the third-person camera sits 2 back
            // and 0.2 up from the gimbal.
            _3rdPersonCamera.LocalPosition = new Vector3(0, 0.2f, 2.0f);

            _frontCamera = new BoundedLookAtCamera(tree,maxCollisionSteps);
            // The front camera sits 2 units ahead, looking back at a target 1.5 up on the player.
            _frontCamera.LocalPosition = new Vector3(0, 1.5f, -2.0f);

            Entity target = new Entity();
            target.LocalPosition = new Vector3(0, 1.5f, 0);
            this.Children.Add(target);

            _frontCamera.LookAtEntity = target;
            this.Children.Add(_frontCamera);

            // Every rebuild resets the active view to third person.
            _activeCamera = _3rdPersonCamera;
        }

        public void ProfileReceived(IAsyncResult result)
        {
            try
            {
                // Async callback for the profile fetch started in Connect. Any exception is caught
                // and ignored, so Profile or GamerPicture can stay unset.
                Profile = _gamer.EndGetProfile(result);
                using (Stream stream = Profile.GetGamerPicture())
                {
                    GamerPicture = Texture2D.FromStream(AvatarLazerWarsGame.Instance.GraphicsDevice, stream);
                }
            }
            catch { }
        }

        public Texture2D GamerPicture;

        /// <summary>
        /// connects a player up to the game session
        /// </summary>
        public void Connect(NetworkGamer gamer, Color paintColor)
        {
            // Must run before IsLocal, PlayerName or any Gamer-based message. Only the profile
            // request is started here; ProcessInput fills Profile and GamerPicture later.
            _gamer = gamer;
            Stats.GamerTag = _gamer.Gamertag;
            _gamer.BeginGetProfile(new AsyncCallback(ProfileReceived), null);
            PaintColor = paintColor;
        }

        #endregion

        /// <summary>
        /// TotalPoints, UnlockAll and GamerTag from these stats feed gun unlocking and identity.
        /// </summary>
        public PaintballPlayerStats Stats = new PaintballPlayerStats();

        /// <summary>
        /// Stays magenta until Connect assigns the session color.
        /// </summary>
        public Color PaintColor = Color.Magenta;

        public bool InvertYControls;

        /// <summary>
        /// constructor that builds the avatar for a player index
        /// </summary>
        public PlayerEntity(AvatarAnimationManager animManager, PlayerIndex index) :
            base(animManager, index)
        {
            // All three constructors finish in Setup, so every player gets the same gun, effects,
            // cameras and physics.
            Setup();
        }

        public PlayerEntity(AvatarAnimationManager animManager, AvatarDescription description) :
            base(animManager, description)
        {
            Setup();
        }

        public PlayerEntity(AvatarAnimationManager animManager)
            : base(animManager, false)
        {
            Setup();
        }

        private void Setup()
        {
            // Timing and unlock stats start fresh for each new player object.
            DrawPriority = (int)AvatarLazerWarsGame.DrawPriorities.Player;
            Stats.DateRecorded = DateTime.UtcNow;
            Stats.TimeOfPurchase = DateTime.MaxValue;
            Stats.LastGameTime = DateTime.UtcNow;
            Stats.FirstPlayTime = DateTime.UtcNow;
            Stats.TimeInTrial = TimeSpan.Zero;
            Stats.TimeInFull = TimeSpan.Zero;
            Stats.TimeInMenu = TimeSpan.Zero;
            Stats.UnlockAll = false;

            // Lighting for this avatar's renderer: one directional light plus mid-grey ambient.
            AvatarRenderer.LightDirection = new Vector3(1, -1, 0);
            AvatarRenderer.AmbientLightColor = new Vector3(0.5f, 0.5f, 0.5f);
            AvatarRenderer.LightColor = new Vector3(1, 1, 0.9f);

            // The indicator floats 1.8 above the feet at half scale; OnUpdate controls its
            // visibility and rotation.
            Children.Add(_accuracyIndicator);
            _accuracyIndicator.LocalScale = new Vector3(0.5f, 0.5f, 0.5f);
            _accuracyIndicator.LocalPosition = new Vector3(0.0f, 1.8f, 0.0f);

            Children.Add(_shieldBubble);

            // The gun needs the avatar's bones to exist, which the base constructor has already
            // set up.
            SetGun();

            _streakEmitters[0] = _streakEffect.CreateEmitter(AvatarLazerWarsGame.Instance);
            GetAvatarPart(AvatarBone.LeftForearm).Children.Add(_streakEmitters[0]);
            _streakEmitters[1] = _streakEffect.CreateEmitter(AvatarLazerWarsGame.Instance);
            GetAvatarPart(AvatarBone.LeftFoot).Children.Add(_streakEmitters[1]);
            _streakEmitters[2] = _streakEffect.CreateEmitter(AvatarLazerWarsGame.Instance);
            GetAvatarPart(AvatarBone.LeftCalf).Children.Add(_streakEmitters[2]);

            _dustEmitter = _dustEffect.CreateEmitter(AvatarLazerWarsGame.Instance);
            Children.Add(_dustEmitter);
            _dustEmitter.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -MathHelper.PiOver2);
            _dustEmitter.LocalPosition = new Vector3(0, 0.05f, 0);
            _dustEmitter.Emitting = true;

            // The player both detects collisions and can be hit by other colliders.
            Collider = true;
            Collidee = true;

            // HoldGun is present from the start so the aim scrub in UpdateAnimation finds it
            // before any movement.
            CurrentAnimations.Add(AnimationID.HoldGun);

            SetupCameras();

            // Physics is created last and starts with gravity, so PlayerPhysics is usable only
            // after Setup returns.
            Physics = new BasicPhysics(this);

            PlayerPhysics.WorldAcceleration = BasicPhysics.Gravity;
        }

        protected override void OnActionStarted(DRARAVAN.Drawing.State action)
        {
            // Only the local player's animation actions are sent to the session, so remote copies
            // replay them without echoing them back.
            if (IsLocal)
            {
                if (action is DRARAVAN.Avatars.Actions.PlayAnimationAction)
                {
                    DRARAVAN.Avatars.Actions.PlayAnimationAction a = (DRARAVAN.Avatars.Actions.PlayAnimationAction)action;
                    PlayAnimationMessage.Send((LocalNetworkGamer)Gamer, a.AnimationID);
                }
            }
            base.OnActionStarted(action);
        }
    }
}
