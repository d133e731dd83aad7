/*
 * Pooled shooting target that flips up when it spawns and flips back down when it dies, and pays
 * one point to the player who downs it. Create hands out a pooled instance whose Parent is null,
 * or builds a new one; the constructor adds each new one to the shared pool and gives it one of
 * eight billboard models at random. The GameItemEntity state machine drives the flip: DoSetup
 * counts _setupTime up to half a second, DoDie counts the same field back down, and both derive
 * the tilt from it. OnUpdate restores the upright _rotation before that state machine runs, so
 * only the Setup and Die states show a tilt.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using DRARAVAN.Drawing;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using DRARAVAN.Audio;
#endregion

namespace DRARAVAN.Games.AvatarLazerWars
{
    public class DummyAvatar: GameItemEntity
    {
        /// <summary>
        /// Pool of every instance ever built; it never shrinks, and an entry counts as free once it
        /// has no Parent.
        /// </summary>
        private static List<DummyAvatar> _activeItems = new List<DummyAvatar>(100);
        /// <summary>
        /// Filled once by the static constructor, so the game instance and its content manager must
        /// exist before DummyAvatar is first used.
        /// </summary>
        private static List<Model> _models = new List<Model>();

        TimeSpan _setupTime = TimeSpan.Zero;
        TimeSpan _dieTime = TimeSpan.Zero;
        /// <summary>
        /// Random turn about the vertical axis, chosen at construction; a reused instance keeps
        /// this and its model.
        /// </summary>
        Quaternion _rotation;

        private static readonly TimeSpan _totalFlipTime = TimeSpan.FromSeconds(0.5);

        public override bool FullOnly
        {
            get { return false; }
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.DummyAvatar; }
        }

        public override void Reset(int id, TimeSpan lifeTime)
        {
            // Zeroing _setupTime makes the next Setup phase play the whole flip from the start.
            _setupTime = TimeSpan.Zero;
            _dieTime = TimeSpan.Zero;

            base.Reset(id, lifeTime);
        }

        static DummyAvatar()
        {
            //load up the billboard models
            _models.Add(AvatarLazerWarsGame.Instance.Content.Load<Model>("Billboard1"));
            _models.Add(AvatarLazerWarsGame.Instance.Content.Load<Model>("Billboard2"));
            _models.Add(AvatarLazerWarsGame.Instance.Content.Load<Model>("Billboard3"));
            _models.Add(AvatarLazerWarsGame.Instance.Content.Load<Model>("Billboard4"));
            _models.Add(AvatarLazerWarsGame.Instance.Content.Load<Model>("Billboard5"));
            _models.Add(AvatarLazerWarsGame.Instance.Content.Load<Model>("Billboard6"));
            _models.Add(AvatarLazerWarsGame.Instance.Content.Load<Model>("Billboard7"));
            _models.Add(AvatarLazerWarsGame.Instance.Content.Load<Model>("Billboard8"));
        }

        public static DummyAvatar Create(Random rand, int id, TimeSpan span)
        {
            //start by looking for an available dummy
            for (int i = 0; i < _activeItems.Count; i++)
            {
                if (_activeItems[i].Parent == null)
                {
                    // A reused dummy ignores rand, so it keeps the model and turn it was built
                    // with.
                    _activeItems[i].Reset(id, span);
                    return _activeItems[i];
                }
            }

            //no available dummy so make a new one
            return new DummyAvatar(rand, id, span);
        }

        public static DummyAvatar Create(Random rand)
        {
            int id = GetItemID();

            // Lifetime falls in [5, 10) seconds because NextDouble returns values in [0, 1).
            TimeSpan lifeTime = TimeSpan.FromSeconds(5 + rand.NextDouble()*5);

            return Create(rand, id, lifeTime);
        }

        const float AvatarRadius = 0.5f;
        const float AvatarRadiusSq = AvatarRadius*AvatarRadius;

        private DummyAvatar(Random rand, int id, TimeSpan lifeTime)
            : base(_models[rand.Next(_models.Count)],id, lifeTime)
        {
            ModelEntity.EnableDefaultLighting();
            
            _activeItems.Add(this);
            _rotation = Quaternion.CreateFromAxisAngle(Vector3.Down, (float)(rand.NextDouble() * Math.PI * 2));
        }

        public override bool Shootable
        {
            get { return true; }
        }

        public override bool Touchable
        {
            get { return false; }
        }

        public override float RadiusSquared
        {
            // 0.5 squared gives 0.25.
            get { return AvatarRadiusSq; }
        }

        public override void OnCreated()
        {
            SoundManager.Instance.PlayInstance("TargetPopup", AvatarLazerWarsGame.Instance.Listener, Emitter);
            
            base.OnCreated();
        }

        protected override bool DoSetup(GameTime gameTime)
        {
            bool doneSetup = false;

            _setupTime += gameTime.ElapsedGameTime;
            // Clamping lets the last frame land exactly upright and report setup as done.
            if (_setupTime > _totalFlipTime)
            {
                _setupTime = _totalFlipTime;
                doneSetup = true;
            }

            // Worked example: after 0.25 s, amt = 1 - 0.25/0.5 = 0.5, giving a tilt of -45 degrees
            // about X; amt runs from 1 (-90 degrees) at the start to 0 (upright) at the end.
            float amt = 1 - (float)(_setupTime.TotalSeconds / _totalFlipTime.TotalSeconds);

            LocalRotation = _rotation * Quaternion.CreateFromAxisAngle(Vector3.UnitX, amt * -(float)(Math.PI / 2));

            return doneSetup;
        }

        protected override bool DoDie(GameTime gameTime)
        {
            // A dummy that was shot down skips the flip back and is removed on its first Die
            // update.
            if (Consumed)
            {
                return true;
            }

            bool doneDie = false;

            // Counting down from wherever setup stopped means a dummy killed mid-flip only
            // reverses the part of the flip it had done.
            _setupTime -= gameTime.ElapsedGameTime;
            if (_setupTime < TimeSpan.Zero)
            {
                _setupTime = TimeSpan.Zero;
                doneDie = true;
            }

            float amt = 1 - (float)(_setupTime.TotalSeconds / _totalFlipTime.TotalSeconds);
            LocalRotation = _rotation * Quaternion.CreateFromAxisAngle(Vector3.UnitX, amt * -(float)(Math.PI / 2));

            return doneDie;
        }

        public override bool Eligible(PlayerEntity player)
        {
            return true;
        }

        public override void ApplyEffect(PlayerEntity player)
        {
            // A hit target pays out here: one more target down and one point.
            player.Stats.TargetsDown++;
            player.AddPoints(1);
        }

        protected override void OnConsume()
        {
            SoundManager.Instance.PlayInstance("Cash");
            
            base.OnConsume();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // Set every frame so the Active state shows the upright pose; base.OnUpdate then
            // overwrites it during Setup and Die.
            LocalRotation = _rotation;

            base.OnUpdate(gameTime);
        }
    }
}
