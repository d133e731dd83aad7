/*
 * Base for pickups and targets: each wraps its model in a child ModelEntity, keeps an audio
 * emitter following its position, and runs a three-state machine on every update. Setup repeats
 * DoSetup until it returns true, Active counts LifeTime down, and Die repeats DoDie until it
 * returns true and then removes the item from its parent. Only Die moves an item into the Die
 * state, and subclasses hook in their animations, consume sound and effect on a player through the
 * virtual and abstract members.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Drawing;
using DRARAVAN.Games.AvatarLazerWars.Network.Messages;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Audio;
#endregion

namespace DRARAVAN.Games.AvatarLazerWars
{
    public abstract class GameItemEntity : Entity
    {
        public enum States
        {
            Setup,
            Active,
            Die
        }

        /// <summary>
        /// Shared counter; ids start at 1 and rise by one on each GetItemID call.
        /// </summary>
        private static int nextItemID = 1;

        public AudioEmitter Emitter = new AudioEmitter();
        public ModelEntity ModelEntity;

        public int ID;
        public States State = States.Setup;
        public TimeSpan LifeTime;
        public bool Consumed;

        public abstract bool Shootable { get; }
        public abstract bool Touchable { get; }
        public abstract bool FullOnly { get; }
        public abstract float RadiusSquared { get; }

        public abstract GameItemTypes ItemType { get; }

        public bool IsActive
        {
            get { return State == States.Active; }
        }

        protected static int GetItemID()
        {
            return nextItemID++;
        }

        public virtual void Reset(int id, TimeSpan lifeTime)
        {
            // Scale is restored because a subclass's death animation may shrink it.
            LocalScale = Vector3.One;
            ID = id;
            LifeTime = lifeTime;
            State = States.Setup;
            Consumed = false;
        }

        public abstract bool Eligible(PlayerEntity player);

        public abstract void ApplyEffect(PlayerEntity player);

        public GameItemEntity(Model model, int id, TimeSpan lifeTime)
        {
            ModelEntity = new ModelEntity(model);
            this.Children.Add(ModelEntity);

            LifeTime = lifeTime;
            ID = id;
            this.Collidee = true;
        }

        protected virtual bool DoSetup(GameTime gameTime)
        {
            return true;
        }

        protected virtual void DoActive(GameTime gameTime)
        {
        }

        protected virtual bool DoDie(GameTime gameTime)
        {
            return true;
        }

        protected virtual void OnConsume()
        {
        }

        public void Die(bool consumed)
        {
            // Only the first call takes effect, so a later call cannot change Consumed or replay
            // OnConsume; a call during Setup skips straight to Die.
            if (State != States.Die)
            {
                if (consumed)
                {
                    OnConsume();
                }
                Consumed = consumed;
                State = States.Die;
            }
        }

        private void UpdateAudio()
        {
            Emitter.Position = WorldPosition;
            Emitter.Forward = Vector3.Transform(new Vector3(0, 0, -1), LocalToWorld);
            Emitter.Up = Vector3.Up;
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            UpdateAudio();

            switch (State)
            {
                case States.Setup:
                    if (DoSetup(gameTime))
                    {
                        State = States.Active;
                    }
                    break;
                case States.Active:
                    // A lifetime of zero or less is never counted down, so such an item never
                    // expires here.
                    if (LifeTime > TimeSpan.Zero)
                    {
                        LifeTime -= gameTime.ElapsedGameTime;
                        if (LifeTime <= TimeSpan.Zero)
                        {
                            LifeTime = TimeSpan.Zero;
                            // When time runs out only the host reports it, with consumed false;
                            // the item itself stays Active until Die is called.
                            if (AvatarLazerWarsGame.Instance.CurrentNetworkSession.IsHost)
                            {
                                ItemConsumedMessage.Send((LocalNetworkGamer)AvatarLazerWarsGame.Instance._player.Gamer, this, false);
                            }
                        }
                    }
                    break;
                case States.Die:
                    if (DoDie(gameTime))
                    {
                        RemoveFromParent();
                    }
                    break;
            }

            base.OnUpdate(gameTime);
        }

        public virtual void OnCreated()
        {

        }
    }
}
