/*
 * Represents one player as a 3D avatar that plays either a looping in-game custom animation or a
 * win animation, plus a rotating set of idle presets that drive the menu pose and the facial
 * expression. SetDescription must run before Initialise, because Initialise builds the renderer
 * and picks the scale from the description's height. In play, SetPosRot and SetAnimationState feed
 * Update and Draw. In the menu, UpdateMenu and DrawMenu use only the preset animation, placed in a
 * slot chosen by SetID.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using CustomAvatarAnimation;

namespace BalloonCars
{
    /// <summary>
    /// Avatar (with customised animation sequence) 
    /// used in BalloonCars to represent a player
    /// </summary>
    public class OnlineAvatar : Entity
    {
        #region Variables

        // Matrix
        Matrix wm;

        // Animations
        public AvatarRenderer renderer;
        /// <summary>
        /// Read by Initialise for the renderer and the height-based scale, so it must be set
        /// through SetDescription first.
        /// </summary>
        public AvatarDescription description;
        /// <summary>
        /// Menu slot from 0 to 3; it stays -1 until SetID is called, and DrawMenu then adds no
        /// billboard placement.
        /// </summary>
        int index = -1;

        // Presets
        AvatarAnimationPreset[] presets = new AvatarAnimationPreset[4];
        /// <summary>
        /// Index into presets; the constructor picks 0 to 2, and UpdateMenu cycles it through all
        /// four entries.
        /// </summary>
        int currentPreset;

        // Primary animation
        AvatarAnimation animation = null;

        // Secondary animation
        CustomAvatarAnimationPlayer customAnimation = null;

        // Win animation
        CustomAvatarAnimationPlayer winAnimation = null;

        // Animation states
        public AnimationState currentAnimationState;

        // Random number
        Random r = new Random();

        // Dead?
        bool dead;

        // Z Rotation (if dead)
        float zRot;

        // Avatar scale
        float scaleValue = 22f;

        // Input
        InputState input = InputState.instance;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor of the online avatar class
        /// </summary>
        public OnlineAvatar()
        {
            // Next(3) returns 0, 1 or 2, so the fourth preset is reached only by cycling in
            // UpdateMenu.
            currentPreset = r.Next(3);
        }

        #endregion

        #region Inherited methods

        /// <summary>
        /// Initialisation method
        /// </summary>
        /// <param name="content">Content manager</param>
        public override void Initialise(ContentManager content)
        {
            // Load the renderer
            renderer = new AvatarRenderer(description, true);

            // Presets
            presets[0] = AvatarAnimationPreset.FemaleYawn;
            presets[1] = AvatarAnimationPreset.MaleIdleLookAround;
            presets[2] = AvatarAnimationPreset.MaleIdleStretch;
            presets[3] = AvatarAnimationPreset.MaleIdleShiftWeight;

            // Load the animation
            animation = new AvatarAnimation(presets[currentPreset]);

            // Load the animation
            CustomAvatarAnimationData data = content.Load<CustomAvatarAnimationData>(@"Models/Animations/Avatar");
            CustomAvatarAnimationData winData = content.Load<CustomAvatarAnimationData>(@"Models/Animations/AvatarWin");

            // Both players start at zero so the first frame shows the start of each sequence.
            customAnimation = new CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes);
            customAnimation.CurrentPosition = TimeSpan.Zero;

            winAnimation = new CustomAvatarAnimationPlayer(winData.Name, winData.Length, winData.Keyframes);
            winAnimation.CurrentPosition = TimeSpan.Zero;

            // Scale
            float height = description.Height;
            // Heights outside these bands keep the default scale of 22; for example, a height of
            // 1.42 falls in the second band and gives 25.
            if (height >= 1.3 && height < 1.4)
            {
                scaleValue = 26f;
            }
            else if (height >= 1.4 && height < 1.45)
            {
                scaleValue = 25f;
            }
            else if (height >= 1.45 && height < 1.55)
            {
                scaleValue = 26f;
            }
            else if (height >= 1.55 && height < 1.6)
            {
                scaleValue = 23f;
            }
        }

        #endregion

        #region Set methods

        /// <summary>
        /// Set the avatar description
        /// </summary>
        /// <param name="desc">Avatar description</param>
        public void SetDescription(AvatarDescription desc)
        {
            description = desc;
            // An invalid description is replaced by a random one, so the renderer always has
            // something drawable.
            if (!description.IsValid)
            {
                description = AvatarDescription.CreateRandom();
            }
            return;
        }

        /// <summary>
        /// Set the avatar's index
        /// </summary>
        /// <param name="id">ID number</param>
        public void SetID(int id)
        {
            index = id;
        }

        /// <summary>
        /// Set the current animation state
        /// </summary>
        /// <param name="newState">New animation state</param>
        public void SetAnimationState(AnimationState newState)
        {
            currentAnimationState = newState;

            // A 'win' animation, so reset the current position
            if (newState == AnimationState.Win)
            {
                // Restarting here makes each win play from its first keyframe instead of where an
                // earlier win stopped; winAnimation only exists after Initialise.
                winAnimation.CurrentPosition = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Set the transformation values -- position, rotation
        /// </summary>
        /// <param name="pos">Position vector</param>
        /// <param name="rot">Rotation angle</param>
        /// <param name="dead">Dead player</param>
        public void SetPosRot(Vector3 pos, float rot, bool dead)
        {
            // The avatar is lifted 3 units above the given position.
            position = pos + new Vector3(0, 3, 0);
            rotation = rot;
            this.dead = dead;
        }

        #endregion

        /// <summary>
        /// Update method
        /// </summary>
        /// <param name="gameTime">GameTime data</param>
        public override void Update(GameTime gameTime)
        {
            // Update the animations
            animation.Update(gameTime.ElapsedGameTime, true);

            // Only one body animation advances per frame, matching the one Draw uses for the
            // bones.
            if (currentAnimationState == AnimationState.Ingame)
            {
                customAnimation.Update(gameTime.ElapsedGameTime, true);
            }
            else
            {
                winAnimation.Update(gameTime.ElapsedGameTime, true);
            }

            // The preset keeps running here only to supply the facial expression, and is rewound
            // once it reaches its end.
            if (animation.CurrentPosition == animation.Length)
            {
                animation.CurrentPosition = TimeSpan.Zero;
            }

            if (dead)
            {
                // Grows by 5 degrees each update while dead, and Draw applies it as pitch, so the
                // avatar keeps tipping over frame by frame.
                zRot -= 5;
            }
        }

        /// <summary>
        /// Menu update function
        /// </summary>
        /// <param name="gameTime">GameTime data</param>
        public void UpdateMenu(GameTime gameTime)
        {
            // The check guards against calls made before Initialise has created the animation.
            if (animation != null)
            {
                // Looping is off, so the position stops at Length, which is what lets the check
                // below detect the end and switch presets.
                animation.Update(gameTime.ElapsedGameTime, false);

                if (animation.CurrentPosition == animation.Length)
                {
                    currentPreset++;
                    // Wraps so the presets repeat in order: 3 is followed by 0.
                    if (currentPreset > 3)
                    {
                        currentPreset = 0;
                    }

                    animation = new AvatarAnimation(presets[currentPreset]);
                }
            }
        }

        /// <summary>
        /// Draw method
        /// </summary>
        /// <param name="gameTime">GameTime data</param>
        /// <param name="view">View matrix</param>
        /// <param name="proj">Projection matrix</param>
        public override void Draw(GameTime gameTime, Matrix view, Matrix proj)
        {
            Vector3 forward = new Vector3();
            // Rotation is in degrees; 0 gives forward (0, 0, 1) and 90 gives (1, 0, 0).
            forward.X = (float)Math.Sin(MathHelper.ToRadians(rotation));
            forward.Z = (float)Math.Cos(MathHelper.ToRadians(rotation));
            forward.Normalize();

            // XNA multiplies row vectors, so the matrix scales first, then rotates, then
            // translates.
            wm = Matrix.CreateScale(scaleValue);

            // Yaw rotation
            if (!dead)
            {
                // The extra 180 degrees turns the model to face the other way from the forward
                // vector.
                wm *= Matrix.CreateRotationY(MathHelper.ToRadians(rotation + 180.0f));
            }
            // Roll rotation
            else
            {
                // Dead avatars get zRot as pitch on top of the same yaw.
                wm *= Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rotation + 180.0f), MathHelper.ToRadians(zRot), 0);
            }

            // Position
            wm *= Matrix.CreateTranslation(position + forward * 3.9f);

            renderer.World = wm;
            renderer.Projection = proj;
            renderer.View = view;

            if (currentAnimationState == AnimationState.Ingame)
            {
                // The body pose comes from the custom or win player, while the face always follows
                // the preset animation.
                renderer.Draw(customAnimation.BoneTransforms, animation.Expression);
            }
            else
            {
                renderer.Draw(winAnimation.BoneTransforms, animation.Expression);
            }
        }

        /// <summary>
        /// Draw method (menu)
        /// </summary>
        /// <param name="view">View matrix</param>
        /// <param name="proj">Projection matrix</param>
        public void DrawMenu(Matrix view, Matrix proj)
        {
            if (renderer != null)
            {
                // Slots 0 to 3 form a 2x2 grid: x 1.475 or -0.28, top row y about 0.22, bottom row
                // y -0.475. Each is a billboard facing a point at z -3.
                Matrix worldMenu = Matrix.CreateScale(0.35f);

                if (index == 0)
                {
                    worldMenu *= Matrix.CreateBillboard(new Vector3(1.475f, 0.225f, 0.0f), new Vector3(0, 0, -3), new Vector3(0, 1, 0), null);
                }
                else if (index == 1)
                {
                    worldMenu *= Matrix.CreateBillboard(new Vector3(-0.28f, 0.22f, 0.0f), new Vector3(0, 0, -3), new Vector3(0, 1, 0), null);
                }
                else if (index == 2)
                {
                    worldMenu *= Matrix.CreateBillboard(new Vector3(1.475f, -0.475f, 0.0f), new Vector3(0, 0, -3), new Vector3(0, 1, 0), null);
                }
                else if (index == 3)
                {
                    worldMenu *= Matrix.CreateBillboard(new Vector3(-0.28f, -0.475f, 0.0f), new Vector3(0, 0, -3), new Vector3(0, 1, 0), null);
                }

                renderer.World = worldMenu;
                renderer.Projection = proj;
                renderer.View = view;
                // The menu pose uses the preset's own bones, so it shows the idle sequence that
                // UpdateMenu advances.
                renderer.Draw(animation.BoneTransforms, animation.Expression);
            }
        }
    }
}
