/*
 * Holds one level: the opaque ground and its alpha-blended overlay as child entities, the
 * collision model passed in, and the live game items keyed by id. Each update checks the local
 * player against every item. A touched item either triggers a buy prompt for a trial player, if
 * the item is full-only, or shows its message and sends an ItemConsumedMessage. ConsumeItem is the
 * step that actually removes an item, applies its effect and, when a player took it, plays a
 * sparkle burst where it stood.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.Drawing2D;
using Microsoft.Xna.Framework;
using DRARAVAN.Drawing.Particles;
using DRARAVAN.Games.AvatarLazerWars.Effects;
using DRARAVAN.Games.AvatarLazerWars.Network.Messages;
using DRARAVAN.Drawing.Collision;
using System.Collections;

namespace DRARAVAN.Games.AvatarLazerWars
{
    public class Environment : Entity
    {
        /// <summary>
        /// One effect definition is shared by all environments; each pickup creates its own emitter
        /// from it.
        /// </summary>
        private static SparkleBurstEffect _sparkleBurstEffect = new SparkleBurstEffect();

        public const float GroundLevel = .07f;

        public BSPTree _collsion = new BSPTree();

        /// <summary>
        /// Items are keyed by the id that ConsumeItem receives. Once an id has been consumed, a
        /// second call with it finds nothing and returns null.
        /// </summary>
        public Dictionary<int, GameItemEntity> _gameItems = new Dictionary<int,GameItemEntity>();

        private Ground groundEnt;
        private GroundAlpha groundAlpha;

        public Environment(Model envModel, Model envAlpha, BSPTree collsionModel)
            
        {
            this._collsion = collsionModel;

            groundEnt = new Ground(envModel);
            groundAlpha = new GroundAlpha(envAlpha);

            // The ground and its overlay get distinct priorities, ground lower, so that their
            // relative draw order is fixed.
            groundEnt.DrawPriority = (int)AvatarLazerWarsGame.DrawPriorities.Environment;
            groundAlpha.DrawPriority = (int)AvatarLazerWarsGame.DrawPriorities.EnvironmentAlpha;
            
            
            
            this.Children.Add(groundEnt);
            this.Children.Add(groundAlpha);
            
            Collidee = true;

        }

        private bool SpawnPointHelper(IList<Polygon2D> polys, Vector2 v2)
        {
            for (int i = 0; i < polys.Count; i++)
            {
                Polygon2D p = polys[i];
                if (p.Contains(v2))
                {
                    return false;
                }
                Vector2 vv2 = p.ShortestVectorTo(v2);

                float dist = vv2.LengthSquared();
                if (dist < .25f)
                {
                    return false;
                }
            }
            return true;
        }

        public bool ValidSpawnPoint(Vector3 location)
        {
            return true;
        }

        /// <summary>
        /// Returns the removed item, or null for an unknown id. With a null player the item is only
        /// removed: no effect is applied, Die receives false and no burst plays. Otherwise the
        /// effect is applied before the item is removed and told to die.
        /// </summary>
        public GameItemEntity ConsumeItem(int id, PlayerEntity player)
        {
            GameItemEntity toReturn = null;
            if (_gameItems.TryGetValue(id, out toReturn))
            {
                if (player != null)
                {
                    toReturn.ApplyEffect(player);
                }
                _gameItems.Remove(id);
                toReturn.Die(player != null);

                if (player != null)
                {
                
                    // The emitter is a child of the environment and is placed at the item's
                    // LocalPosition. It is tilted a quarter turn about X so that the burst's
                    // vertical spray points along the rotated axis.
                    ParticleEmitter burst = _sparkleBurstEffect.CreateEmitter(AvatarLazerWarsGame.Instance);
                    this.Children.Add(burst);
                    burst.Emitting = true;


                    burst.LocalPosition = toReturn.LocalPosition;
                    burst.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -MathHelper.PiOver2);
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Only the local player is tested, and nothing is checked while that player is inactive.
        /// </summary>
        protected override void OnUpdate(GameTime gameTime)
        {
            PlayerEntity player = AvatarLazerWarsGame.Instance._player;
            if (player.IsActive)
            {
                Vector3 playerPos = player.WorldPosition;

                foreach (KeyValuePair<int, GameItemEntity> kvp in _gameItems)
                {
                    GameItemEntity powerup = kvp.Value;
                    // An item is considered only when it suits this player, for example a shield
                    // when the player has none, and is active and touchable.
                    if (powerup.Eligible(player) && powerup.IsActive && powerup.Touchable)
                    {
                        Vector3 pUpPos = powerup.WorldPosition;
                        // Squared distances are compared to avoid a square root. For example, a
                        // radius of 1.5 gives 2.25, so a player 1.2 units away (1.44) is in range.
                        if (Vector3.DistanceSquared(pUpPos, playerPos) < powerup.RadiusSquared)
                        {
                            // In trial mode a full-only item is left in place, so the buy prompt
                            // and message are issued again on every frame the player stays in
                            // range.
                            if (powerup.FullOnly && Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                            {
                                AvatarLazerWarsGame.Instance._gameUI.ShowBuyMessage();
                                AvatarLazerWarsGame.Instance._gameUI.ShowScreenMessage(
                                    "Powerups available in full mode only");
                            }
                            else
                            {
                                if (powerup is Powerup)
                                {
                                    Powerup powerup2 = (Powerup)powerup;
                                    AvatarLazerWarsGame.Instance._gameUI.ShowScreenMessage(powerup2.UIMessage);
                                }
                                // The item is not removed here; this only sends an
                                // ItemConsumedMessage for it on behalf of the local network gamer.
                                ItemConsumedMessage.Send(player.Gamer as Microsoft.Xna.Framework.Net.LocalNetworkGamer, powerup, true);
                            }

                        }
                    }

                }
            }
            base.OnUpdate(gameTime);
        }
     
    }
}
