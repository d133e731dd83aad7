/*
 * Menu backdrop scene that shows the environment and its alpha layer and flies a perspective
 * camera along a path baked into an animated model. The constructor reads the path model's Tag as
 * skinning data and starts its "Take 001" clip. Each update advances the clip, takes the first
 * bone's world transform, and copies its scaled position and its facing into the camera.
 */
using DRARAVAN.Drawing.UI;
using DRARAVAN.Drawing;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using DRARAVAN.Drawing.Animation;
using DRARAVAN.Drawing.Particles;

namespace DRARAVAN.Games.AvatarLazerWars.Screens
{
    public class MenuBackgroundScreen : SceneScreen
    {
        private Model _cameraPathModel;
        Ground _environment;
        SkinningData _animData;
        AnimationPlayer _animationPlayer;

        PerspectiveCamera camera = new PerspectiveCamera();

        public MenuBackgroundScreen(Model env, Model envAlpha, Model cameraPath)
            : base(false, false)
        {
            this._cameraPathModel = cameraPath;

            this._environment = new Ground(env);
            
            this.Scene.Children.Add(camera); 
            
            this.Scene.ActiveCamera = camera;

            // The cast throws InvalidCastException if Tag holds some other type. The clip lookup
            // below then needs a clip with that exact name.
            this._animData = (SkinningData)cameraPath.Tag;

            this.Scene.Children.Add(_environment);
            this.Scene.Children.Add(new GroundAlpha(envAlpha));
            
            this._animationPlayer = new AnimationPlayer(_animData);
            AnimationClip clip = _animData.AnimationClips["Take 001"];
            _animationPlayer.StartClip(clip);
        }

        public override void Update(TASGame game, Microsoft.Xna.Framework.GameTime gameTime)
        {
            _animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.Identity);
            Matrix[] boneTransforms = _animationPlayer.GetWorldTransforms();
            
            Matrix world = boneTransforms[0];

            // Rebuilding a matrix from the bone's position and forward vector with a fixed up
            // vector drops any roll or scale the bone carries, so the camera stays level.
            Matrix view = Matrix.CreateWorld(world.Translation, world.Forward, Vector3.Up);

            Vector3 trans;
            Vector3 scale;
            Quaternion rot;

            view.Decompose(out scale, out rot, out trans);
            // The scale shrinks the path's coordinates into the scene. For example, a bone
            // translation of 2000 along X places the camera at X = 1.
            camera.LocalPosition = trans * .0005f;
            camera.LocalRotation = rot;

            base.Update(game, gameTime);
        }
    }
}
