/*
 * Pooled projectile that sweeps each frame's movement against scene entities and then either
 * ricochets or splats. Create reuses a ball that has left the scene or builds one and adds it to
 * _garbage; each ball has a trail emitter child and BasicPhysics. ResolveCollsions tests the
 * segment from the last position to the current one against shootable items, the environment mesh
 * and other players, moves the ball to the hit point and passes a plane for that surface to
 * OnCollisionWith. OnCollisionWith spawns impact effects, sends hit messages only from the
 * shooter's own machine, then reflects the ball or removes it.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.Particles;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Audio;
using DRARAVAN.Games.AvatarLazerWars.Network.Messages;
using DRARAVAN.Games.AvatarLazerWars.Effects;
using DRARAVAN.Drawing.Drawing2D;
#endregion

namespace DRARAVAN.Games.AvatarLazerWars
{
    public class PaintBall : Entity
    {
        /// <summary>
        /// Set after a ricochet so the next collision pass is skipped and the ball does not hit the
        /// surface it just left.
        /// </summary>
        private bool _noCollideFrame;
        /// <summary>
        /// Pool of every ball ever built; an entry is free once it has no Parent.
        /// </summary>
        private static List<PaintBall> _garbage = new List<PaintBall>();

        /// <summary>
        /// Effect definitions shared by all balls; each use creates its own emitter from them.
        /// </summary>
        private static TrailEffect _trailEffect = new TrailEffect();
        private static SplashEffect _spashEffect = new SplashEffect();
        private static SparkEffect _sparkEffect = new SparkEffect();
        private static ShotSmokeEffect _smokeEffect = new ShotSmokeEffect();

        private static readonly TimeSpan TotalLifeTime = TimeSpan.FromSeconds(3.0);

        /// <summary>
        /// While true, the sweep starts from the shooter's position because no earlier ball
        /// position is known yet.
        /// </summary>
        private bool _firstUpdate = true;
        
        public AudioEmitter Emitter = new AudioEmitter();

        public BasicPhysics PaintballPhysics
        {
            get { return Physics; }
        }

        Vector3 _lastPosition;
        TimeSpan _lifeTime = TotalLifeTime;
        PlayerEntity _shooter;
        Color _color;
        ParticleEmitter _trailEmmiter;

        List<DRARAVAN.Drawing.Drawing2D.Polygon2D.IntersectionData> intersections = new List<DRARAVAN.Drawing.Drawing2D.Polygon2D.IntersectionData>();
        List<Polygon2D> colPolys = new List<Polygon2D>();

        public int Bounces;

        protected override void OnUpdate(GameTime gameTime)
        {
            _lifeTime -= gameTime.ElapsedGameTime;
            // After three seconds of flight the ball leaves the scene, which also frees it for
            // reuse by Create.
            if (_lifeTime <= TimeSpan.Zero)
            {
                RemoveFromParent();
            }

            base.OnUpdate(gameTime);
        }

        public static PaintBall Create(PlayerEntity shooter, Color color)
        {
            //look for a paintball we can use
            for (int i = 0; i < _garbage.Count; i++)
            {
                if (_garbage[i].Parent == null)
                {
                    PaintBall paintball = _garbage[i];
                    // Every per-shot field is set again here, since a reused ball still holds the
                    // last shot's state; the trail emitter is recoloured, restarted and reset.
                    paintball._lifeTime = TotalLifeTime;
                    paintball.Bounces = 0;
                    paintball._color = color;
                    paintball._shooter = shooter;
                    paintball._trailEmmiter.EntityColor = color;
                    paintball._trailEmmiter.Emitting = true;
                    paintball._trailEmmiter.Reset();
                    paintball._firstUpdate = true;
                    paintball._noCollideFrame = false;

                    return paintball;
                }
            }

            //nothing to use so make a new one
            PaintBall p = new PaintBall(shooter, color);
            _garbage.Add(p);
            return p;
        }

        private PaintBall(PlayerEntity shooter, Color color)
        {
            this._color = color;
            this._trailEmmiter = _trailEffect.CreateEmitter(AvatarLazerWarsGame.Instance);
            this._trailEmmiter.DrawPriority = (int)AvatarLazerWarsGame.DrawPriorities.Effects;
            this._trailEmmiter.EntityColor = color;
            this._trailEmmiter.Emitting = true;
            this.Children.Add(_trailEmmiter);
            this._shooter = shooter;

            this.Collider = true;
            Physics = new BasicPhysics(this);
        }

        public void SetInitalPosition(Vector3 position)
        {
            // Giving a start point clears _firstUpdate, so the first sweep runs from this point
            // and not from the shooter.
            _lastPosition = position;
            _firstUpdate = false;

            _trailEmmiter.SetInitalPosition(position);
        }

        public override void OnCollisionWith(Entity e, Plane collsionPlane)
        {
            // A ball that has already left the scene produces no effects, messages or sounds.
            if (Parent != null)
            {
                bool ricochet = false;

                if (e is PlayerEntity && e != _shooter)
                {
                    PlayerEntity hit = (PlayerEntity)e;

                    // A shielded player is not hit, and the ball bounces off instead.
                    if (hit.HasShieldPowerUp)
                    {
                        ricochet = true;
                    }
                    else if (hit.IsActive && _shooter.Gamer.IsLocal)
                    {
                        // Only the shooter's own machine marks the hit and sends the message.
                        hit.IsActive = false;

                        SoundManager.Instance.PlayInstance("Cash");

                        PlayerHitMessage.Send((LocalNetworkGamer)_shooter.Gamer, hit.Gamer);
                    }
                }

                if (e is GameItemEntity)
                {

                    GameItemEntity hit = (GameItemEntity)e;

                    // Items are claimed with consumed true, again only from the shooter's machine.
                    if (_shooter.Gamer.IsLocal)
                    {
                        ItemConsumedMessage.Send((LocalNetworkGamer)_shooter.Gamer, hit, true);
                    }
                }

                ParticleEmitter splash = _spashEffect.CreateEmitter(AvatarLazerWarsGame.Instance);
                splash.Reset();
                splash.Emitting = true;

                ParticleEmitter spark = _sparkEffect.CreateEmitter(AvatarLazerWarsGame.Instance);
                spark.Reset();
                spark.Emitting = true;

                ParticleEmitter smoke = _smokeEffect.CreateEmitter(AvatarLazerWarsGame.Instance);
                smoke.Reset();
                smoke.Emitting = true;

                Vector3 reflectVelocity = Vector3.Reflect(PaintballPhysics.WorldVelocity,collsionPlane.Normal);
                reflectVelocity.Normalize();
                // The three effects share one world transform at the impact point, whose forward
                // is the negated, normalised reflected velocity.
                Matrix m = Matrix.CreateWorld(WorldPosition, -reflectVelocity, Vector3.Up);

                splash.LocalToParent = m;
                spark.LocalToParent = m;
                smoke.LocalToParent = m;

                Parent.Children.Add(splash);
                Parent.Children.Add(spark);
                Parent.Children.Add(smoke);

                Emitter.Velocity = new Vector3(0, 0, 0);
                Emitter.Position = LocalPosition;
                Emitter.Up = new Vector3(0, 1, 0);
                Emitter.Forward = new Vector3(0, 0, 1);

                // Bounces forces a ricochet off any surface, and a shield hit spends one too; with
                // Bounces at 2 a ball ricochets twice and splats on the third hit.
                if (Bounces > 0)
                {
                    Bounces--;
                    ricochet = true;
                }

                if (ricochet)
                {
                    // Stepping back to the last position and skipping one collision pass moves the
                    // ball off the surface before the reflected velocity carries it away.
                    LocalPosition = _lastPosition;
                    PaintballPhysics.Reflect(collsionPlane.Normal,1f);

                    _noCollideFrame = true;

                    SoundManager.Instance.PlayInstance("Ricochet", AvatarLazerWarsGame.Instance.Listener,Emitter);
                }
                else
                {
                    _trailEmmiter.Emitting = false;
                    PaintballPhysics.WorldVelocity = new Vector3(0, 0, 0);

                    // The splat is heard only within 10 units of the local player (distance
                    // squared under 100), and not for the local player's own shots.
                    if (Vector3.DistanceSquared(AvatarLazerWarsGame.Instance._player.LocalPosition, LocalPosition) < 100 && _shooter != AvatarLazerWarsGame.Instance._player)
                    {
                        SoundManager.Instance.PlayInstance("Splat", AvatarLazerWarsGame.Instance.Listener, Emitter);
                    }

                    RemoveFromParent();
                }
            }

            base.OnCollisionWith(e, collsionPlane);
        }

        public static Plane FromLine(LineF2D line)
        {
            // Maps the 2D line onto the XZ ground plane (2D Y becomes world Z) and builds the
            // vertical plane through it, using a third point one unit above the end.
            return new Plane(new Vector3(line.Start.X, 0, line.Start.Y), new Vector3(line.End.X, 0, line.End.Y), new Vector3(line.End.X, 1, line.End.Y));
        }

        public override void ResolveCollsions(List<Entity> collidees, GameTime dt)
        {
            // The skipped pass still records the position, so the next sweep starts from here.
            if (_noCollideFrame)
            {
                _noCollideFrame = false;
                _lastPosition = LocalPosition;
                return;
            }

            Entity closestCollider = null;
            Plane collisionPlane = new Plane();
            Triangle3D tri = new Triangle3D();

            const float CapsuleRadius = 0.5f;

            for (int i=0; i<collidees.Count; i++)
            {
                Entity e = collidees[i];

                if (CollidesAgainist(e))
                {
                    LineF3D path;
                    if (_firstUpdate)
                    {
                        // The first sweep runs level from the shooter's X and Z at the ball's own
                        // height, so targets between the shooter and the spawn point are still
                        // tested.
                        path = new LineF3D(new Vector3(_shooter.LocalPosition.X,this.LocalPosition.Y,_shooter.LocalPosition.Z), this.LocalPosition);
                    }
                    else
                    {
                        path = new LineF3D(this._lastPosition, this.LocalPosition);
                    }

                    if (e is GameItemEntity)
                    {
                        GameItemEntity hit = (GameItemEntity)e;
                        if (hit.IsActive && hit.Shootable)
                        {
                            // With radius 0.5 the capsule axis runs from 0 to 1.3 above the item,
                            // so the capsule covers heights -0.5 to 1.8.
                            const float miny = 0.5f - CapsuleRadius;
                            const float maxy = 1.8f - CapsuleRadius;

                            Capsule c = new Capsule(new LineF3D(e.LocalPosition + new Vector3(0, miny, 0), e.LocalPosition + new Vector3(0, maxy, 0)),CapsuleRadius);
                            float? enter, exit;
                            // A ball that starts inside the capsule is ignored, so it cannot
                            // register a hit from within.
                            if (!c.Contains(_lastPosition) && path.Intersects(c, out enter, out exit) > 0)
                            {
                                float pos = enter.Value;

                                closestCollider = e;
                                // Moving the ball to the entry point also ends the path rebuilt
                                // for each later collidee at this point.
                                this.LocalPosition = path.GetValue(pos);

                                Vector3 k = new Vector3(e.LocalPosition.X, 0, e.LocalPosition.Z);
                                Vector3 t = new Vector3(this.LocalPosition.X, 0, this.LocalPosition.Z);

                                // nor is the level vector from ball to item turned 90 degrees;
                                // with the vertical it spans a plane that touches the capsule.
                                // Example: item at the origin, ball at (1, y, 0): k - t is (-1, 0,
                                // 0), nor is (0, 0, -1), and the plane's normal lies along X.
                                Vector3 nor = k - t;
                                nor = new Vector3(-nor.Z, 0, nor.X);

                                collisionPlane = new Plane(this.LocalPosition, new Vector3(this.LocalPosition.X, 1000, this.LocalPosition.Z), this.LocalPosition + nor);

                                closestCollider = e;

                                // continue skips the environment and player tests for this entity.
                                continue;
                            }
                        }
                    }

                    if (e is Environment)
                    {
                        Environment environ = (Environment)e;

                        // The mesh test returns the position along the path and fills tri with the
                        // triangle struck, whose plane becomes the reflection plane.
                        float? hitPos = environ._collsion.CollidesWith(path, ref tri);

                        this.colPolys.Clear();

                        if (hitPos.HasValue)
                        {
                            this.LocalPosition = path.GetValue(hitPos.Value);
                            collisionPlane = tri.GetPlane();
                            closestCollider = e;
                        }
                    }
                    else if (e is PlayerEntity)
                    {
                        // A ball never hits its own shooter, and players are not tested on the
                        // first sweep.
                        if (e!=this._shooter && !_firstUpdate)
                        {
                            PlayerEntity player = (PlayerEntity)e;

                            // The player capsule axis runs from 0 to AvatarHeight - 1.5 above the
                            // player's position, so it covers heights -0.5 to AvatarHeight - 1.
                            Capsule c = new Capsule(new LineF3D(e.LocalPosition + new Vector3(0, 0.5f - CapsuleRadius, 0), e.LocalPosition + new Vector3(0, player.AvatarHeight - (1f + CapsuleRadius), 0)), CapsuleRadius);

                            float? enter, exit;
                            if (!c.Contains(_lastPosition) && path.Intersects(c, out enter, out exit) > 0)
                            {
                                float pos = enter.Value;

                                // An entry at the very start of the path is dropped with a debug
                                // assertion, and the plane is cleared.
                                if (pos == 0)
                                {
                                    System.Diagnostics.Debug.Assert(false);
                                    collisionPlane = new Plane();
                                    continue;
                                }

                                closestCollider = e;
                                this.LocalPosition = path.GetValue(pos);

                                Vector3 k = new Vector3(e.LocalPosition.X, 0, e.LocalPosition.Z);
                                Vector3 t = new Vector3(this.LocalPosition.X, 0, this.LocalPosition.Z);

                                Vector3 nor = k - t;
                                nor = new Vector3(-nor.Z, 0, nor.X);

                                collisionPlane = new Plane(this.LocalPosition, new Vector3(this.LocalPosition.X, 1000, this.LocalPosition.Z), this.LocalPosition + nor);
                            }
                        }
                    }
                }
            }

            // The collider kept is the last one hit in list order, with the plane from that hit.
            if (closestCollider != null)
            {
                OnCollisionWith(closestCollider, collisionPlane);
            }

            // Recorded after any move to a hit point, so the next sweep starts where this one
            // ended.
            _lastPosition = LocalPosition;
            _firstUpdate = false;
        }
    }
}
