/*
 * Gun holds a weapon's stats and turns trigger input into networked shots. SetupGun loads a type's
 * ammo, fire rate, speed, spread and model, then finds the barrel tip on that model, so it must
 * run after any model change and before projectiles are spawned. PullTrigger spends ammo locally
 * and sends a random seed, shot count and aim point. ProcessShootMessage reseeds its own generator
 * with that seed to rebuild the spread, then spawns projectiles from the barrel. OnUpdate keeps
 * the audio emitter on the barrel, counts the cooldown down and pulls the trigger again while an
 * automatic gun is held.
 */
namespace DRARAVAN.Games.AvatarLazerWars
{
    using DRARAVAN.Audio;
    using DRARAVAN.Drawing;
    using DRARAVAN.Drawing.Particles;
    using DRARAVAN.Games.AvatarLazerWars.Effects;
    using DRARAVAN.Games.AvatarLazerWars.Network.Messages;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Net;
    using System;

    public class Gun : ModelEntity
    {
        public enum FireModes { Semi, Auto };
        public enum GunTypes { Basic, Improved, Shotgun, Auto, Grenade };

        /// <summary>
        /// Unlock thresholds: Basic and Improved are free, Shotgun needs 5000 points and Auto needs
        /// 20000. Any other value falls through to 0.
        /// </summary>
        public static int GetPointsRequired(GunTypes gunType)
        {
            switch (gunType)
            {
                case GunTypes.Basic: {
                        return 0;
                    }
                case GunTypes.Improved: {
                        return 0;
                    }
                case GunTypes.Shotgun: {
                        return 5000;
                    }
                case GunTypes.Auto: {
                        return 20000;
                    }
            }

            return 0;
        }

        public int PointMin
        {
            get {
                return GetPointsRequired(GunType);
            }
        }

        #region Effects
        /// <summary>
        /// One spark-effect template shared by all guns; the constructor creates each gun's own
        /// emitter from it.
        /// </summary>
        private static Effects.ShootEffect _shootEffect = new Effects.ShootEffect();

        #endregion

        #region FireModes
        /// <summary>
        /// Set per type by SetupGun, where only Basic leaves it false.
        /// </summary>
        public bool FullModeOnly = false;
        public FireModes FireMode = FireModes.Semi;
        #endregion

        #region Properties

        public Color PaintColor
        {
            get { return Owner.PaintColor; }
        }

        /// <summary>
        /// Added to the barrel tip in gun space before the world transform, so projectiles start
        /// half a unit along the gun's local X from the tip.
        /// </summary>
        public static Vector3 BulletSaftyOffset = new Vector3(0.5f, 0, 0);

        /// <summary>
        /// Stats differ by type. For example, Improved fires one shot every 0.125 s at speed 76
        /// with 2.5 degrees of spread, while Shotgun fires three shots every 0.5 s with 5 degrees.
        /// </summary>
        public void SetupGun(GunTypes gt)
        {
            this.GunType = gt;
            switch (gt)
            {
                case GunTypes.Basic: {
                        this.MaxAmmo = 50;
                        this.ShotsPerFire = 1;
                        this.ProjectileSpeed = 50f;
                        this.FireRate = TimeSpan.FromSeconds(0.25f);
                        this.Accuracy = Angle.FromDegrees(5f);
                        this.FireMode = FireModes.Semi;
                        this.Model = AvatarLazerWarsGame.Instance._gunModels[0];
                        this.FullModeOnly = false;
                        this.Name = "Basic Laser Gun";
                        break;
                    }
                case GunTypes.Improved: {
                        this.MaxAmmo = 50;
                        this.ShotsPerFire = 1;
                        this.ProjectileSpeed = 76f;
                        this.FireRate = TimeSpan.FromSeconds(0.125f);
                        this.Accuracy = Angle.FromDegrees(2.5f);
                        this.FireMode = FireModes.Semi;
                        this.Model = AvatarLazerWarsGame.Instance._gunModels[1];
                        this.FullModeOnly = true;
                        this.Name = "Advanced Laser Gun";
                        break;
                    }
                case GunTypes.Shotgun: {
                        this.MaxAmmo = 50;
                        this.ShotsPerFire = 3;
                        this.ProjectileSpeed = 50f;
                        this.FireRate = TimeSpan.FromSeconds(0.5f);
                        this.Accuracy = Angle.FromDegrees(5f);
                        this.FireMode = FireModes.Semi;
                        this.Model = AvatarLazerWarsGame.Instance._gunModels[2];
                        this.FullModeOnly = true;
                        this.Name = "Laser Burst Shotgun";
                        break;
                    }
                case GunTypes.Auto: {
                        this.MaxAmmo = 50;
                        this.ShotsPerFire = 1;
                        this.ProjectileSpeed = 50f;
                        this.FireRate = TimeSpan.FromSeconds(0.125f);
                        this.Accuracy = Angle.FromDegrees(2.5f);
                        this.FireMode = FireModes.Auto;
                        this.Model = AvatarLazerWarsGame.Instance._gunModels[3];
                        this.FullModeOnly = true;
                        this.Name = "Laser Machine Gun";
                        break;
                    }
            }

            // Ammo is only ever clamped down here, never refilled. A count above the new MaxAmmo
            // is trimmed to it, and a lower count stays as it is.
            if (this._ammo > this.MaxAmmo)
                this._ammo = this.MaxAmmo;

            // Must follow the Model assignment, because the barrel tip is read from the bones of
            // the current model.
            this.SetBarrelTip();
            this.EnableDefaultLighting();
            this.EnablePerPixelLighting();
        }

        protected static Random _random = new Random();

        public ParticleEmitter shootEmitter;

        private int _ammo;
        public int Ammo
        {
            get { return this._ammo; }
            set { _ammo = value; }
        }

        public GunTypes GunType;

        public PlayerEntity Owner;

        /// <summary>
        /// True once OnUpdate has counted the cooldown set by PullTrigger all the way down.
        /// </summary>
        public bool ReadyToShoot
        {
            get { return _timeToNextShot <= TimeSpan.Zero; }
        }

        /// <summary>
        /// Tracks whether the trigger is held. PullTrigger compares against the previous value to
        /// detect a fresh press, and OnUpdate uses it to keep an automatic gun firing.
        /// </summary>
        public bool TriggerState = false;
        #endregion

        #region Construction        
        public Gun(PlayerEntity owner) : base(AvatarLazerWarsGame.Instance._gunModels[0])
        {
            Owner = owner;
            // Field initializers have already run, so this takes the default MaxAmmo of 30.
            // SetupGun only lowers ammo, so a Basic gun set up after construction still starts
            // with 30.
            _ammo = MaxAmmo;

            // The emitter starts idle and is switched on only by ProcessShootMessage. As a child,
            // it follows the gun's transform.
            this.shootEmitter = Gun._shootEffect.CreateEmitter(AvatarLazerWarsGame.Instance);
            this.shootEmitter.Emitting = false;            

            this.Children.Add(this.shootEmitter);
            this.Children.Add(this._barrelTip);
            // Turns the tip entity half a turn (pi radians) about Y relative to the gun.
            this._barrelTip.LocalRotation = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), (float) Math.PI);
            this.shootEmitter.LocalRotation = Quaternion.Identity;
        }
        #endregion

        #region Logic

        protected override void OnUpdate(GameTime gameTime)
        {
            // Keeps the audio emitter at the barrel tip, facing the gun's -Z axis and moving with
            // the owner.
            this._emitter.Forward = Vector3.TransformNormal(new Vector3(0, 0, -1), this.LocalToWorld);
            this._emitter.Position = Vector3.Transform(BarrelTipLocation, this.LocalToWorld);
            this._emitter.Up = Vector3.Up;
            this._emitter.Velocity = Owner.PlayerPhysics.WorldVelocity;
           
            
            // When the countdown drops below zero it is clamped back to zero. If the gun is
            // automatic and the trigger is still held, it fires again, which resets the cooldown
            // to FireRate. At 0.125 s and 60 frames per second, that is roughly one shot every 8
            // frames.
            _timeToNextShot -= gameTime.ElapsedGameTime;
            if (_timeToNextShot < TimeSpan.Zero)
            {
                _timeToNextShot = TimeSpan.Zero;
                if (FireMode == FireModes.Auto && TriggerState)
                    PullTrigger(true);
            }

            base.OnUpdate(gameTime);
        }

        Microsoft.Xna.Framework.Audio.AudioEmitter _emitter = new AudioEmitter();

        private Entity _barrelTip = new Entity();
        protected Vector3 BarrelTipLocation;

        /// <summary>
        /// The tip is the origin taken through the "BarrelTip" bone's Transform, so the model must
        /// contain that bone. Both the spark emitter and the tip entity are moved there.
        /// </summary>
        private void SetBarrelTip()
        {
            ModelBone barrelbone = this.Model.Bones["BarrelTip"];

            BarrelTipLocation = Vector3.Transform(Vector3.Zero, barrelbone.Transform);
            this.shootEmitter.LocalPosition = BarrelTipLocation;
            this._barrelTip.LocalPosition = BarrelTipLocation;
        }

        #endregion

        #region Trigger Logic
        TimeSpan _timeToNextShot = TimeSpan.Zero;
        public TimeSpan FireRate = TimeSpan.FromSeconds(0.25f);
        public float ProjectileSpeed = 76.0f;
        public Angle Accuracy = Angle.FromDegrees(5);
        private FastRand _rand = new FastRand();
        public int MaxAmmo = 30;
        private int _shotsPerFire = 1;
        public int ShotsPerFire {
            get {
                return this._shotsPerFire;
            }
            set {
                this._shotsPerFire = value;
            }
        }

        /// <summary>
        /// The out-of-ammo click and messages appear only on a fresh press, when the trigger was
        /// not already held, so holding the trigger on an empty gun does not repeat them.
        /// </summary>
        public virtual void PullTrigger(bool value)
        {
            if (value && !TriggerState && this.Ammo <= 0)
            {
                SoundManager.Instance.PlayInstance("NoAmmoClick");
                AvatarLazerWarsGame.Instance._gameUI.ShowScreenMessage("Out of Ammo");
                AvatarLazerWarsGame.Instance._gameUI.ShowScreenMessage2("Find An Ammo Powerup");
            }


            TriggerState = value;
            // Firing needs the trigger down, ammo left and the cooldown finished. Otherwise only
            // TriggerState changes.
            if (value && this._ammo > 0 && this.ReadyToShoot)
            {
                int shots = this.ShotsPerFire;
                // The burst is cut to the ammo left: a Shotgun with 2 rounds fires 2 shots and is
                // then empty.
                if (_ammo < ShotsPerFire)
                    shots = _ammo;

                _ammo -= shots;
                // Only the seed, shot count and aim point are sent. The spread of each shot is
                // rebuilt from the seed when the message is processed.
                int seed = AvatarLazerWarsGame.Instance._rand.Next();


                ShootMessage.Send((LocalNetworkGamer)Owner.Gamer, seed, shots, Owner.LookingAt);

                _timeToNextShot = FireRate;
            }
        }

        public override void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
            base.Draw(device, gameTime, view, projection);
        }

        #endregion

        #region Network
        public void ProcessShootMessage(int seed, int shots, Vector3 targetPoint)
        {
            // Projectiles are added to the scene's children, so nothing is done while the gun is
            // not in a scene.
            if (this.Scene == null)
                return;

            // Reseeding before the draws ties the spread to the seed. Each shot draws four values
            // in a fixed order, so the order of the draws below must stay as it is.
            _rand.Seed = seed;

            // The shot count from the message is capped at this gun's ShotsPerFire.
            if (shots > this.ShotsPerFire)
                shots = this.ShotsPerFire;

            // Movement widens the spread: running multiplies it by 1.5 and moving by 1.2. For a
            // Basic gun (5 degrees) fired while running with an AccuracyMult of 1, pitch can vary
            // by up to 7.5 degrees either way and yaw by up to 3.75 degrees.
            float _staminaEffect = 1f;
            if (this.Owner.IsRunning)
            {
                _staminaEffect *= 1.5f;
            }
            else if (this.Owner.IsMoving)
            {
                _staminaEffect *= 1.2f;
            }

            for (int i = 0; i < shots; i++)
            {
                Owner.Stats.ShotsFired++;
                PaintBall p = PaintBall.Create(Owner, PaintColor);
               
                // A bounce power-up gives each projectile 2 bounces.
                if (Owner.HasBouncePowerUp)
                    p.Bounces = 2;

                Vector3 shootOrigin = Vector3.Transform(BarrelTipLocation + BulletSaftyOffset, this.LocalToWorld);


                this.Scene.Children.Add(p);
                p.LocalPosition = shootOrigin;
                p.SetInitalPosition(shootOrigin);
                // The aim direction runs from this gun's own world-space origin to the target
                // point carried in the message.
                Vector3 shootVector = targetPoint - shootOrigin;
                shootVector.Normalize();

                Quaternion turnQuat = Quaternion.CreateFromAxisAngle(Vector3.UnitY, (float)(this._rand.GetNextValue(-1f, 1f) * this.Accuracy.Radians * _staminaEffect * Owner.AccuracyMult / 2.0f));
                Quaternion turnQuat2 = Quaternion.CreateFromAxisAngle(Vector3.UnitX,(float)(this._rand.GetNextValue(-1f, 1f) * this.Accuracy.Radians * _staminaEffect * Owner.AccuracyMult));
                // The two quaternions above take the first two draws, so this pitch rotation uses
                // the third draw and the yaw below uses the fourth. Pitch spans the full spread
                // and yaw half of it.
                Matrix shootMatrix = Matrix.CreateRotationX((float)(this._rand.GetNextValue(-1f, 1f) * this.Accuracy.Radians * _staminaEffect * Owner.AccuracyMult));
                shootMatrix = shootMatrix * Matrix.CreateRotationY((float)(this._rand.GetNextValue(-1f, 1f) * this.Accuracy.Radians * _staminaEffect * Owner.AccuracyMult / 2.0f));
                shootVector = Vector3.TransformNormal(shootVector, shootMatrix);
                
                // Velocity is the deviated unit direction times ProjectileSpeed, for example 50
                // units per second for Basic.
                p.PaintballPhysics.LocalVelocity = shootVector * ProjectileSpeed;
                p.LocalScale = new Vector3(3, 3, 3);

            }

            // The sound plays once per message, not once per projectile, so a three-shot Shotgun
            // burst makes a single sound.
            if (this.GunType == GunTypes.Shotgun)
            {
                SoundManager.Instance.PlayInstance("Shotgun", AvatarLazerWarsGame.Instance.Listener, Owner.Emitter);
            }
            else
            {
                SoundManager.Instance.PlayInstance("Shoot", AvatarLazerWarsGame.Instance.Listener, Owner.Emitter);
            }
            shootEmitter.Emitting = true;
        }
        #endregion
    }    
}
