/*
 * Animates and draws one player's avatar, both in a match and on the menu. SetDescription must run
 * before Initialise. Initialise builds the renderer from that description, loads four preset
 * animations and two custom animations (in-game and win), and picks a scale from the avatar's
 * height. In a match, SetPosRot supplies the pose each frame and Update advances the animations.
 * Draw then places the avatar just ahead of that pose, taking body bones from the custom or win
 * animation and the face from the current preset. On the menu, UpdateMenu cycles the presets and
 * DrawMenu billboards the avatar into a fixed slot per player.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using CustomAvatarAnimation;

namespace BalloonCars
{
    public enum AnimationState
    {
        Ingame,
        Win
    }
    public class Avatar : Entity
    {
        InputState input = InputState.instance;
        /// <summary>
        /// World matrix, rebuilt from scratch in each Draw call.
        /// </summary>
        Matrix wm = new Matrix();
        PlayerIndex playerIndex;
        
        AvatarRenderer renderer;
        AvatarDescription description;
        Random r = new Random();
        /// <summary>
        /// Index into presets of the preset animation now playing; UpdateMenu moves it 0, 1, 2, 3,
        /// then back to 0.
        /// </summary>
        int currentPreset = 0;
        AvatarAnimationPreset[] presets = new AvatarAnimationPreset[4];
        AvatarAnimation animation;
        CustomAvatarAnimationPlayer customAnimation;
        CustomAvatarAnimationPlayer winAnimation;
        public AnimationState currentAnimationState;
        /// <summary>
        /// Uniform scale used in Draw; Initialise replaces the default 22 for some height bands.
        /// </summary>
        float scaleValue = 22f;

        /// <summary>
        /// Set through SetPosRot; while true, Update tips the avatar further and Draw pitches it by
        /// zRot.
        /// </summary>
        bool dead = false;
        /// <summary>
        /// Pitch in degrees, fed through MathHelper.ToRadians in Draw.
        /// </summary>
        float zRot = 0;

        /// <summary>
        /// r.Next(3) returns 0, 1 or 2, so the first animation is one of the first three presets.
        /// </summary>
        public Avatar() 
        {   
            //Choose random animation to start with
            currentPreset = r.Next(3);
        }

        public override void Initialise(ContentManager content)
        {
            // Reads description, so SetDescription must have been called first; the height below
            // comes from it too.
            renderer = new AvatarRenderer(description, true);

            presets[0] = AvatarAnimationPreset.FemaleConfused;
            presets[1] = AvatarAnimationPreset.FemaleLaugh;
            presets[2] = AvatarAnimationPreset.FemaleCry;
            presets[3] = AvatarAnimationPreset.FemaleShocked;

            // The preset animation supplies the facial expression in game and the whole pose on
            // the menu.
            animation = new AvatarAnimation(presets[currentPreset]);
            
            CustomAvatarAnimationData customData = content.Load<CustomAvatarAnimationData>("Models/Animations/Avatar");
            CustomAvatarAnimationData winData = content.Load<CustomAvatarAnimationData>("Models/Animations/AvatarWin");

            customAnimation = new CustomAvatarAnimationPlayer(customData.Name, customData.Length, customData.Keyframes);
            // Both custom players start at their first frame.
            customAnimation.CurrentPosition = TimeSpan.Zero;

            winAnimation = new CustomAvatarAnimationPlayer(winData.Name, winData.Length, winData.Keyframes);
            winAnimation.CurrentPosition = TimeSpan.Zero;
            // Height picks the scale: 1.42 falls in [1.4, 1.45) and gives 25, while anything below
            // 1.3 or from 1.6 up keeps the default 22.
            float height = description.Height;

            if (height >= 1.3 && height < 1.4)            
                scaleValue = 26;
            
            else if (height >= 1.4 && height < 1.45)            
                scaleValue = 25;
            
            else if (height >= 1.45 && height < 1.55)            
                scaleValue = 26;
            
            else if (height >= 1.55 && height < 1.6)            
                scaleValue = 23;            
        }

        /// <summary>
        /// An invalid description is replaced by a randomly generated one before Initialise builds
        /// the renderer from it.
        /// </summary>
        public void SetDescription(AvatarDescription desc, PlayerIndex index) 
        {
            description = desc;

            if (!description.IsValid)
            {
                description = AvatarDescription.CreateRandom();
            }

            // Chooses this avatar's slot in DrawMenu.
            playerIndex = index;
        }

        /// <summary>
        /// Update and Draw switch between the in-game and win animation players based on this
        /// state.
        /// </summary>
        public void SetAnimationState(AnimationState newState)
        {
            currentAnimationState = newState;
            if (newState == AnimationState.Win)
            {
                // Entering Win rewinds the win animation so it plays from its first frame.
                winAnimation.CurrentPosition = TimeSpan.Zero;
            }
        }

        public void SetPosRot(Vector3 pos, float rot, bool dead)
        {
            // The avatar is raised 3 units above the position it is given.
            position = pos + new Vector3(0, 3, 0);
            rotation = rot;
            this.dead = dead;
        }

        public override void Update(GameTime gameTime)
        {
            // The preset is advanced in both states because Draw takes the facial expression from
            // it.
            animation.Update(gameTime.ElapsedGameTime, true);
            if (currentAnimationState == AnimationState.Ingame)
            {
                customAnimation.Update(gameTime.ElapsedGameTime, true);
            }
            else
            {
                winAnimation.Update(gameTime.ElapsedGameTime, true);
            }
            // Restarts the preset from zero once its position reaches its length.
            if (animation.CurrentPosition == animation.Length)
            {
                animation.CurrentPosition = TimeSpan.Zero;
            }

            //If the avatar is dead they're fallen
            if (dead)
            {
                // A fallen avatar tips 5 degrees further each frame. zRot is never reset.
                zRot -= 5f;
            }
        }

        /// <summary>
        /// Menu-only update; the preset is advanced without looping so that it stops at its length
        /// and the test below fires.
        /// </summary>
        public void UpdateMenu(GameTime gameTime)
        {        
            animation.Update(gameTime.ElapsedGameTime, false);

            if (animation.CurrentPosition == animation.Length)
            {
                currentPreset++;

                // Wraps the preset index from 3 back to 0.
                if (currentPreset > 3)
                    currentPreset = 0;
            
                // A new AvatarAnimation starts the next preset from its beginning.
                animation = new AvatarAnimation(presets[currentPreset]);
            }
        }
                
        public override void Draw(GameTime gameTime, Matrix view, Matrix proj)
        {
            
            // Forward direction on the ground plane from rotation in degrees: 0 gives (0, 0, 1),
            // and 90 gives (1, 0, 0).
            Vector3 forward = new Vector3();
            forward.X = (float)Math.Sin(MathHelper.ToRadians(rotation));
            forward.Z = (float)Math.Cos(MathHelper.ToRadians(rotation));
            forward.Normalize();

            // Matrices compose left to right: scale first, then rotation, then translation.
            wm = Matrix.CreateScale(scaleValue);
            if (!dead)
            {
                // The model is yawed 180 degrees beyond rotation.
                wm *= Matrix.CreateRotationY(MathHelper.ToRadians(rotation + 180));
            }
            else
            {
                // Dead avatars keep the same yaw but are pitched by zRot, which grows more
                // negative each Update.
                wm *= Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rotation + 180), MathHelper.ToRadians(zRot), 0);
            }
            // Moves the avatar 3.9 units along forward from the raised position.
            wm *= Matrix.CreateTranslation(position + (forward * 3.9f));
            renderer.World = wm;
            renderer.Projection = proj;
            renderer.View = view;            
            if (currentAnimationState == AnimationState.Ingame)
            {
                renderer.Draw(customAnimation.BoneTransforms, animation.Expression);
            }
            else
            {
                renderer.Draw(winAnimation.BoneTransforms, animation.Expression);
            }
        }
        /// <summary>
        /// Draws the avatar at 0.35 scale as a billboard facing a camera at (0, 0, -3), using the
        /// preset animation for both bones and face.
        /// </summary>
        public void DrawMenu(Matrix view, Matrix proj)
        {                      
            Matrix worldMenu = Matrix.CreateScale(0.35f);
                        
            // Slots form a two-by-two grid: One and Three at x 1.475, Two and Four at x -0.28; One
            // and Two near y 0.22, Three and Four at y -0.475.
            if (playerIndex == PlayerIndex.One)
            {
                worldMenu *= Matrix.CreateBillboard(new Vector3(1.475f, 0.225f, 0), new Vector3(0, 0, -3), new Vector3(0, 1f, 0), null);
            }
            else if (playerIndex == PlayerIndex.Two)
            {
                worldMenu *= Matrix.CreateBillboard(new Vector3(-0.28f, 0.22f, 0), new Vector3(0, 0, -3), new Vector3(0, 1f, 0), null);
            }
            else if (playerIndex == PlayerIndex.Three)
            {
                worldMenu *= Matrix.CreateBillboard(new Vector3(1.475f, -0.475f, 0), new Vector3(0, 0, -3), new Vector3(0, 1f, 0), null);
            }
            else if (playerIndex == PlayerIndex.Four)
            {
                worldMenu *= Matrix.CreateBillboard(new Vector3(-0.28f, -0.475f, 0), new Vector3(0, 0, -3), new Vector3(0, 1f, 0), null);
            }            
                        
            renderer.World = worldMenu;
            renderer.Projection = proj;
            renderer.View = view;
            
            renderer.Draw(animation.BoneTransforms, animation.Expression);
        }
    }
}
