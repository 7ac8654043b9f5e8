/*
 * A collectible that falls into the arena, then bobs and spins, and is drawn with a flat shadow
 * beneath it. PickupManager pools these objects, toggling dead and setting the type and position.
 * Initialise loads the gas can, speed and shadow models and sizes their bone-transform arrays, so
 * it must run before Draw. Update moves the pickup through a fall-then-bob cycle chosen by
 * direction, and Draw uses rotation and position to place the shadow and whichever model
 * pickupType selects.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BalloonCars
{
    public class Pickup : Entity
    {
        /// <summary>
        /// Starts dead, so PickupManager neither updates nor draws a new pickup until it is
        /// spawned.
        /// </summary>
        public bool dead = true;

        /// <summary>
        /// 2 means falling fast, 1 rising and 0 sinking while bobbing; any value other than 0 or 1
        /// falls at the fast rate.
        /// </summary>
        public int direction = 2;

        public PickupType pickupType;

        public Microsoft.Xna.Framework.Graphics.Model model;

        public Microsoft.Xna.Framework.Graphics.Model speedBoostModel;

        public Microsoft.Xna.Framework.Graphics.Model shadow;

        public Microsoft.Xna.Framework.Matrix[] transforms;

        public Microsoft.Xna.Framework.Matrix[] speedBoostTransforms;

        public Microsoft.Xna.Framework.Matrix[] shadowTransforms;


        public Pickup(PickupType type)
        {
            pickupType = type;
        }

        public Pickup()
        {
        }

        public void SetPickupType(PickupType type)
        {
            pickupType = type;
        }

        public override void Initialise(ContentManager content)
        {
            model = content.Load<Microsoft.Xna.Framework.Graphics.Model>("Models/GasCan");
            speedBoostModel = content.Load<Microsoft.Xna.Framework.Graphics.Model>("Models/Speed");
            shadow = content.Load<Microsoft.Xna.Framework.Graphics.Model>("Models/PickupShadow");
            transforms = new Matrix[model.Bones.Count];
            speedBoostTransforms = new Matrix[speedBoostModel.Bones.Count];
            shadowTransforms = new Matrix[shadow.Bones.Count];
            base.Initialise(content);
        }

        public override void Update(GameTime gameTime)
        {
            // Spins 2 degrees per update: after 358 it reaches 360, and the next step gives 362,
            // which is reset to 0.
            rotation += 2f;
            if (rotation > 360f)
            {
                rotation = 0f;
            }
            if (direction == 0)
            {
                position.Y -= 0.5f;
            }
            else if (direction == 1)
            {
                position.Y += 0.5f;
            }
            else
            {
                // A drop from Y = 200 at 3 per update passes below 0.1 on the 67th update (200 -
                // 201 = -1), where it is clamped.
                position.Y -= 3.0f;
            }
            // Reaching the floor clamps Y to 0.1 and starts the rise, so the fast fall happens
            // only once per spawn. From 0.1 the pickup rises 0.5 per update and hits the cap of 5
            // after ten updates.
            if (position.Y < 0.1f && (direction == 0 || direction == 2))
            {
                position.Y = 0.1f;
                direction = 1;
            }
            if (position.Y > 5f && direction == 1)
            {
                position.Y = 5f;
                direction = 0;
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime, Matrix view, Matrix proj)
        {
            Matrix world = Matrix.CreateRotationY(MathHelper.ToRadians(rotation));
            // The shadow keeps the pickup's X, Z and spin but stays at height 0.1, so it marks
            // where the pickup lands and bobs.
            world *= Matrix.CreateTranslation(position.X, 0.1f, position.Z);
            shadow.CopyAbsoluteBoneTransformsTo(shadowTransforms);
            foreach (ModelMesh modelMesh in shadow.Meshes)
            {
                // The foreach casts each effect to BasicEffect, so these models must use
                // BasicEffect or the loop throws.
                foreach (BasicEffect basicEffect in modelMesh.Effects)
                {
                    basicEffect.LightingEnabled = true;
                    basicEffect.AmbientLightColor = new Vector3(0.6f, 0.7f, 0.9f);
                    basicEffect.DirectionalLight0.DiffuseColor = new Vector3(1f, 0.9f, 0.8f);
                    basicEffect.Projection = proj;
                    basicEffect.View = view;
                    basicEffect.World = shadowTransforms[modelMesh.ParentBone.Index] * world;
                }
                modelMesh.Draw();
            }
            // GasCan draws model, and every other type draws speedBoostModel.
            if (pickupType == PickupType.GasCan)
            {
                world = Matrix.CreateRotationY(MathHelper.ToRadians(rotation));
                world *= Matrix.CreateTranslation(position.X, position.Y, position.Z);
                model.CopyAbsoluteBoneTransformsTo(transforms);
                foreach (ModelMesh modelMesh in model.Meshes)
                {
                    foreach (BasicEffect basicEffect in modelMesh.Effects)
                    {
                        basicEffect.AmbientLightColor = new Vector3(0.6f, 0.7f, 0.9f);
                        basicEffect.DirectionalLight0.DiffuseColor = new Vector3(1f, 0.9f, 0.8f);
                        basicEffect.Projection = proj;
                        basicEffect.View = view;
                        basicEffect.World = transforms[modelMesh.ParentBone.Index] * world;
                    }
                    modelMesh.Draw();
                }
            }
            else
            {
                world = Matrix.CreateRotationY(MathHelper.ToRadians(rotation));
                world *= Matrix.CreateTranslation(position.X, position.Y, position.Z);
                speedBoostModel.CopyAbsoluteBoneTransformsTo(speedBoostTransforms);
                foreach (ModelMesh modelMesh in speedBoostModel.Meshes)
                {
                    foreach (BasicEffect basicEffect in modelMesh.Effects)
                    {
                        basicEffect.AmbientLightColor = new Vector3(0.6f, 0.7f, 0.9f);
                        basicEffect.DirectionalLight0.DiffuseColor = new Vector3(1f, 0.9f, 0.8f);
                        basicEffect.Projection = proj;
                        basicEffect.View = view;
                        basicEffect.World = speedBoostTransforms[modelMesh.ParentBone.Index] * world;
                    }
                    modelMesh.Draw();
                }
            }
            base.Draw(gameTime, view, proj);
        }
    }
}
