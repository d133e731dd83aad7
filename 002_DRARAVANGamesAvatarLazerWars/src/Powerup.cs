/*
 * Base for collectible powerups: touchable, not shootable, radius 0.5, and pooled by item type.
 * Create first reuses a removed instance of the requested type, otherwise it builds the matching
 * subclass, whose constructor adds it to the pool; CreateRandom picks the type and a lifetime.
 * Unless the powerup was consumed, dying shrinks the model to nothing over half a second, and the
 * base Reset restores its scale.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using DRARAVAN.Drawing;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Games.AvatarLazerWars.Powerups;
#endregion

namespace DRARAVAN.Games.AvatarLazerWars
{
    public abstract class Powerup : GameItemEntity
    {
        private const float PowerUpRadius = 0.5f;
        private const float PowerUpRadiusSq = PowerUpRadius*PowerUpRadius;

        /// <summary>
        /// Pool shared by every powerup subclass; entries stay forever and are free once Parent is
        /// null.
        /// </summary>
        private static List<Powerup> _activeItems = new List<Powerup>(100);

        public abstract string UIMessage { get; }

        public override void Reset(int id, TimeSpan lifeTime)
        {
            // The death shrink starts from half a second each time the powerup is reused.
            _dieTime = TimeSpan.FromSeconds(0.5);

            base.Reset(id, lifeTime);
        }

        protected override bool DoDie(GameTime gameTime)
        {
            // A collected powerup disappears at once with no shrink.
            if (Consumed)
            {
                return true;
            }

            _dieTime -= gameTime.ElapsedGameTime;
            if (_dieTime <= TimeSpan.Zero)
            {
                return true;
            }

            // Scale falls in step with the time left: with 0.2 seconds left, amt is 0.4.
            float amt = (float)_dieTime.TotalSeconds/0.5f;

            LocalScale = new Vector3(amt, amt, amt);

            return false;
        }

        public static Powerup Create(GameItemTypes type, int id, TimeSpan span)
        {
            //start by looking for an available powerup
            for (int i=0; i<_activeItems.Count; i++)
            {
                Powerup powerup = _activeItems[i];
                // Only an instance of the same type is reused, since each subclass carries its own
                // model and effect.
                if (powerup.ItemType == type && powerup.Parent == null)
                {
                    powerup.Reset(id,span);
                    
                    return _activeItems[i];
                }
            }

            //no available powerup so make a new one
            switch (type)
            {
                case GameItemTypes.PowerUpAccuracy:
                    return new AccuracyPowerUp(id,span);

                case GameItemTypes.PowerUpAmmo:
                    return new PaintBallPowerUp(id, span);

                case GameItemTypes.PowerUpShield:
                    return new ShieldPowerUp(id, span);

                case GameItemTypes.PowerUpSpeed:
                    return new SpeedPowerUp(id,span);

                case GameItemTypes.PowerUpStealth:
                    return new StealthPowerUp(id,span);

                case GameItemTypes.PowerUpTeleport:
                    return new TeleportPowerUp(id, span);

                case GameItemTypes.PowerUpBounce:
                    return new BouncePowerUp(id, span);

                default:
                    // Types with no case here, such as DummyAvatar, throw.
                    throw new Exception("Bad Type");
            }
        }

        public static Powerup CreateRandom(Random rand)
        {
            int id = GetItemID();
            // Lifetime falls in [12, 32) seconds.
            TimeSpan span = TimeSpan.FromSeconds(12 + rand.NextDouble() * 20);

            // Just under half the time the result is ammo; otherwise each of the six other types
            // has an equal share, about one in twelve overall.
            if (rand.NextDouble() > .5)
            {
                return Create(GameItemTypes.PowerUpAmmo, id, span);
            }

            // Next(6) yields 0 through 5 and each has a case, so the final throw is not reached.
            int idx = rand.Next(6);
            switch (idx)
            {
                case 0:
                    return Create(GameItemTypes.PowerUpSpeed, id, span);

                case 1:
                    return Create(GameItemTypes.PowerUpAccuracy, id, span);

                case 2:
                    return Create(GameItemTypes.PowerUpTeleport, id, span);

                case 3:
                    return Create(GameItemTypes.PowerUpShield, id, span);

                case 4:
                    return Create(GameItemTypes.PowerUpStealth, id, span);

                case 5:
                    return Create(GameItemTypes.PowerUpBounce, id, span);
            }

            throw new Exception();
        }

        TimeSpan _dieTime = TimeSpan.FromSeconds(0.25);

        protected Powerup(Model model, int id, TimeSpan lifeTime)
            :base(model,id,lifeTime)
        {
            _activeItems.Add(this);
        }

        public override bool Shootable
        {
            get { return false; }
        }

        public override bool Touchable
        {
            get { return true; }
        }

        public override float RadiusSquared
        {
            get { return PowerUpRadiusSq; }
        }
    }
}
