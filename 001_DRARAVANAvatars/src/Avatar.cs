/*
 * Keeps an avatar's pose and its renderer in step with its animations and its appearance. The
 * skeleton's parent indices and bind pose are static, read once from a throwaway renderer and
 * shared by all avatars. Each update advances the animation collection, rebuilds the local bone
 * matrices from the bind pose, then recomputes absolute matrices parent-first so that attached
 * part entities can copy them. Appearance comes from a description that may arrive asynchronously
 * from a signed-in gamer or as bytes from another machine. Each new description replaces the
 * renderer and carries its lighting across.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DRARAVAN.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Avatars
{
    /// <summary>
    /// An entity drawn as an avatar. Each frame its animations advance by the elapsed time times
    /// AnimationSpeed and are laid in list order over the bind pose, so a later animation wins
    /// the bones it influences; avatar parts follow their bones of the animated skeleton.
    /// </summary>
    public class Avatar : Entity
    {
        /// <summary>
        /// Filled on first use by LoadSkeleton and shared by every avatar.
        /// </summary>
        private static ReadOnlyCollection<int> _defaultParentBones;
        private static ReadOnlyCollection<Matrix> _defaultBindPose;

        private AvatarAnimationManager _animationManager;
        private AvatarDescription _description;
        private AvatarRenderer _renderer;
        /// <summary>
        /// Passed to every renderer this avatar creates, including the replacements made by
        /// SetDescription.
        /// </summary>
        private bool _useLoadingEffect;
        /// <summary>
        /// Parent-relative bone transforms, one per skeleton bone. Each update resets them to the
        /// bind pose before the animations are applied.
        /// </summary>
        private Matrix[] _bones;
        /// <summary>
        /// Bone transforms relative to the avatar itself, built from _bones by UpdateAbsoluteBones.
        /// Parts are positioned from these.
        /// </summary>
        private Matrix[] _absoluteBones;
        /// <summary>
        /// One child entity per bone. Each is created on demand by GetAvatarPart and repositioned
        /// on every update.
        /// </summary>
        private Dictionary<AvatarBone, Entity> _parts = new Dictionary<AvatarBone, Entity>();
        private SignedInGamer _signedInGamer;

        /// <summary>
        /// Scales elapsed time in OnUpdate. Negative values are clamped to 0, which freezes the
        /// animations rather than running them backwards.
        /// </summary>
        public float AnimationSpeed = 1.0f;

        /// <summary>
        /// Handed to the renderer on every draw, including the off-screen visibility test.
        /// </summary>
        public AvatarExpression Expression;

        /// <summary>
        /// The avatar of the gamer signed in on a controller.
        /// </summary>
        public Avatar(AvatarAnimationManager manager, PlayerIndex index)
            : this(manager, true)
        {
            // Null when no gamer is signed in on that controller. The avatar then keeps the blank
            // description set by the chained constructor.
            _signedInGamer = Gamer.SignedInGamers[index];
            if (_signedInGamer != null)
            {
                // The callback may run after the constructor returns, so CompletedSynchronously is
                // passed as "constructing". Only a later completion raises OnDescriptionChanged.
                AvatarDescription.BeginGetFromGamer(_signedInGamer, delegate(IAsyncResult result)
                {
                    SetDescription(AvatarDescription.EndGetFromGamer(result), result.CompletedSynchronously);
                }, null);
            }
        }

        public Avatar(AvatarAnimationManager manager, AvatarDescription description)
            : this(manager, true)
        {
            // true keeps OnDescriptionChanged from firing while the object is still being built.
            SetDescription(description, true);
        }

        /// <summary>
        /// An avatar with no description yet; one arrives later through SetDescription.
        /// </summary>
        public Avatar(AvatarAnimationManager manager, bool useLoadingEffect)
        {
            _animationManager = manager;
            _useLoadingEffect = useLoadingEffect;
            CurrentAnimations = new AvatarAnimationCollection(this, manager);
            // Reading DefaultParentBones here triggers LoadSkeleton for the first avatar created.
            _bones = new Matrix[DefaultParentBones.Count];
            _absoluteBones = new Matrix[_bones.Length];
            // Starting in the bind pose lets GetAvatarPart and Draw give sensible results before
            // the first update.
            DefaultBindPose.CopyTo(_bones, 0);
            UpdateAbsoluteBones();
            // An empty byte array gives a placeholder description, so _renderer is set from the
            // end of construction onward. AvatarHeight and IsMale use their fallbacks while this
            // description is not valid.
            SetDescription(new AvatarDescription(new byte[0]), true);
        }

        /// <summary>
        /// The parent of each bone of the avatar skeleton (-1 for the root).
        /// </summary>
        public static ReadOnlyCollection<int> DefaultParentBones
        {
            get
            {
                LoadSkeleton();
                return _defaultParentBones;
            }
        }

        internal static ReadOnlyCollection<Matrix> DefaultBindPose
        {
            get
            {
                LoadSkeleton();
                return _defaultBindPose;
            }
        }

        /// <summary>
        /// Builds a renderer for a random description only to copy its bind pose and parent bones,
        /// then disposes it. The null check makes later calls do nothing, and the data from that
        /// one description serves every avatar.
        /// </summary>
        private static void LoadSkeleton()
        {
            if (_defaultParentBones == null)
            {
                using (AvatarRenderer renderer = new AvatarRenderer(AvatarDescription.CreateRandom()))
                {
                    _defaultBindPose = renderer.BindPose;
                    _defaultParentBones = renderer.ParentBones;
                }
            }
        }

        /// <summary>
        /// A bone and every bone below it.
        /// </summary>
        public static List<int> FindInfluencedBones(AvatarBone bone)
        {
            List<int> bones = new List<int>();
            ReadOnlyCollection<int> parents = DefaultParentBones;
            for (int i = 0; i < parents.Count; i++)
            {
                int ancestor = i;
                // Walks up the parent chain until it reaches the target bone or passes the root
                // (-1). For example, with parents [-1, 0, 1, 0] and bone 1, bone 2 reaches 1 and
                // is kept, while bone 3 goes 3 → 0 → -1 and is not, giving [1, 2].
                while (ancestor >= 0 && ancestor != (int)bone)
                {
                    ancestor = parents[ancestor];
                }
                if (ancestor == (int)bone)
                {
                    bones.Add(i);
                }
            }
            return bones;
        }

        public AvatarAnimationCollection CurrentAnimations { get; private set; }

        public SignedInGamer SignedInGamer
        {
            get { return _signedInGamer; }
        }

        public AvatarRenderer AvatarRenderer
        {
            get { return _renderer; }
        }

        public AvatarRendererState AvatarState
        {
            get { return _renderer.State; }
        }

        public float AvatarHeight
        {
            // 1.7 is used until a valid description is present.
            get { return _description.IsValid ? _description.Height : 1.7f; }
        }

        public bool IsMale
        {
            // An avatar without a valid description counts as male.
            get { return !_description.IsValid || _description.BodyType == AvatarBodyType.Male; }
        }

        /// <summary>
        /// Takes a description received from another machine.
        /// </summary>
        public void SetDescription(byte[] description)
        {
            SetDescription(new AvatarDescription(description), false);
        }

        /// <summary>
        /// Replaces the renderer instead of changing it. The new one copies the old one's light
        /// settings before the old one is disposed, so lighting set by the game survives a change
        /// of description.
        /// </summary>
        private void SetDescription(AvatarDescription description, bool constructing)
        {
            AvatarRenderer old = _renderer;
            _description = description;
            _renderer = new AvatarRenderer(description, _useLoadingEffect);
            if (old != null)
            {
                _renderer.LightDirection = old.LightDirection;
                _renderer.LightColor = old.LightColor;
                _renderer.AmbientLightColor = old.AmbientLightColor;
                old.Dispose();
            }
            // "constructing" is true from the constructors and from synchronous completions, so
            // subclasses hear only of later changes.
            if (!constructing)
            {
                OnDescriptionChanged();
            }
        }

        /// <summary>
        /// Hook for subclasses. It runs after the new renderer is in place.
        /// </summary>
        protected virtual void OnDescriptionChanged()
        {
        }

        /// <summary>
        /// A child entity that follows a bone of the animated skeleton.
        /// </summary>
        public Entity GetAvatarPart(AvatarBone bone)
        {
            Entity part;
            if (!_parts.TryGetValue(bone, out part))
            {
                part = new Entity();
                // Starts the part at the bone's current absolute transform so it is placed before
                // the next update. Adding it to Children makes that transform relative to this
                // avatar.
                part.LocalToParent = _absoluteBones[(int)bone];
                _parts[bone] = part;
                Children.Add(part);
            }
            return part;
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // Scales the frame's ticks by AnimationSpeed and truncates to whole ticks. For
            // example, a 166,667-tick frame at speed 0.5 advances the animations by 83,333 ticks.
            TimeSpan elapsed = TimeSpan.FromTicks((long)(gameTime.ElapsedGameTime.Ticks * Math.Max(0, AnimationSpeed)));
            foreach (AvatarAnimator animation in CurrentAnimations)
            {
                animation.Update(elapsed);
            }
            // Resetting to the bind pose first returns bones that no animation touches to rest
            // instead of keeping last frame's pose. Applying in collection order lets later
            // animators overwrite earlier ones.
            DefaultBindPose.CopyTo(_bones, 0);
            foreach (AvatarAnimator animation in CurrentAnimations)
            {
                animation.Apply(_bones);
            }
            // Rebuilt only after all animators have run, so parts follow the final pose.
            UpdateAbsoluteBones();
            foreach (KeyValuePair<AvatarBone, Entity> part in _parts)
            {
                part.Value.LocalToParent = _absoluteBones[(int)part.Key];
            }
            base.OnUpdate(gameTime);
        }

        private void UpdateAbsoluteBones()
        {
            ReadOnlyCollection<int> parents = DefaultParentBones;
            for (int i = 0; i < _bones.Length; i++)
            {
                // Each parent index must be lower than its child's so that the parent's absolute
                // matrix is already computed. In XNA's row-vector order the local matrix comes
                // first: bone × parentAbsolute.
                _absoluteBones[i] = parents[i] < 0 ? _bones[i] : _bones[i] * _absoluteBones[parents[i]];
            }
        }

        public override void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
            // The renderer is given the parent-relative _bones, not _absoluteBones.
            _renderer.World = LocalToWorld;
            _renderer.View = view;
            _renderer.Projection = projection;
            _renderer.Draw(_bones, Expression);
        }

        /// <summary>
        /// Whether the avatar really shows: renders it once off-screen and looks for any drawn pixel.
        /// </summary>
        public bool IsVisibleAvatar(GraphicsDevice device)
        {
            const int size = 64;
            // The game's camera matrices are saved here and restored after the test draw.
            Matrix world = _renderer.World;
            Matrix view = _renderer.View;
            Matrix projection = _renderer.Projection;
            // The current render targets are saved so the caller's targets can be put back.
            RenderTargetBinding[] targets = device.GetRenderTargets();
            using (RenderTarget2D target = new RenderTarget2D(device, size, size, false, SurfaceFormat.Color, DepthFormat.Depth24))
            {
                device.SetRenderTarget(target);
                // With a transparent clear, any pixel whose alpha is above 0 was drawn by the
                // avatar.
                device.Clear(Color.Transparent);
                device.BlendState = BlendState.Opaque;
                device.DepthStencilState = DepthStencilState.Default;
                device.RasterizerState = RasterizerState.CullCounterClockwise;
                _renderer.World = Matrix.Identity;
                // The avatar sits at the origin. The eye is 3 units along -Z at half the avatar's
                // height, looking level at its middle; for a height of 1.7 that is (0, 0.85, -3).
                _renderer.View = Matrix.CreateLookAt(new Vector3(0, AvatarHeight / 2, -3), new Vector3(0, AvatarHeight / 2, 0), Vector3.Up);
                // A 45° field of view with aspect 1 to match the square 64×64 target, and depth
                // from 0.1 to 10.
                _renderer.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1, 0.1f, 10);
                _renderer.Draw(_bones, Expression);
                // Unbinds the test target before its pixels are read back.
                device.SetRenderTargets(targets);

                Color[] pixels = new Color[size * size];
                target.GetData(pixels);
                _renderer.World = world;
                _renderer.View = view;
                _renderer.Projection = projection;
                return Array.Exists(pixels, p => p.A > 0);
            }
        }
    }
}
