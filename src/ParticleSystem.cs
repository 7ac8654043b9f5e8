/*
 * Keeps a fixed pool of 1000 particles, spawns explosion bursts by reusing inactive ones, then
 * moves and fades them each update and rebuilds a vertex buffer of textured quads for drawing.
 * Initialise must run first because it stores the device, loads the texture and effect, and fills
 * the pool. CreateExplosion and Update both change the shared particleList, and Update's sort and
 * buffer rebuild feed Draw. Draw renders only what the last Update built, so particles spawned
 * after that Update appear on the next frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BalloonCars
{
    class ParticleSystem
    {
        /// <summary>
        /// The constructor overwrites this, so it refers to the most recently constructed system.
        /// </summary>
        public static ParticleSystem instance;

        //Actual particle list that will be processed
        public List<Particle> particleList = new List<Particle>();

        Texture2D explosionTexture;
        Effect bbEffect;

        /// <summary>
        /// Recreated on every Update, and null when no particle was active, which tells Draw to
        /// skip rendering.
        /// </summary>
        VertexBuffer particleVertexBuffer;
        VertexDeclaration particleVertexDeclaration;

        GraphicsDevice device;

        Random r = new Random();

        public ParticleSystem()
        {
            instance = this;
        }

        public void Initialise(Microsoft.Xna.Framework.Content.ContentManager content, GraphicsDevice device)
        {
            this.device = device;

            explosionTexture = content.Load<Texture2D>("Particles/Explosion");
            bbEffect = content.Load<Effect>("bbEffect");

            //load all particles up to max
            for (int i = 0; i < 1000; i++)
            {
                // The pool is filled only here and never grows, so once all 1000 particles are
                // active, further explosions spawn fewer particles or none.
                Particle p = new Particle();
                p.Init();
                particleList.Add(p);
            }
        }

        public void CreateExplosion(Vector3 origin)
        {
            int count = 0;
            // Scans from the start and claims at most 50 inactive particles, spawning fewer if the
            // pool has fewer free.
            for (int i = 0; i < particleList.Count; i++)
            {
                if (particleList[i].active == false)
                {
                    Vector3 velocity = new Vector3(0);
                    // Each component lies in [-1, 1); after the multiplication by 3 in the Spawn
                    // call, each axis starts below 3 units per update.
                    velocity.X = (float)(r.NextDouble() * 2 - 1);
                    velocity.Z = (float)(r.NextDouble() * 2 - 1);
                    velocity.Y = (float)(r.NextDouble() * 2 - 1);

                    particleList[i].Spawn(0.5f, 0.5f, EParticleStyle.Explosion, origin, velocity * 3, 20, 255);
                    count++;
                }

                if (count == 50) 
                    break;
            }
        }

        public void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            //apply everything
            foreach (Particle p in particleList)
            {
                if (p.active)
                {
                    // Movement and damping apply once per call and are not scaled by elapsed time;
                    // a speed of 3 becomes 2.7, then 2.43.
                    p.position += p.velocity;
                    p.velocity *= 0.9f;

                    p.life -= elapsed;

                    p.currentRotation += p.rotationValue;
                    if (p.currentRotation > 360)
                        p.currentRotation = 0;

                    // Alpha falls linearly and reaches 0 after totalLife seconds: with totalLife 2
                    // it drops 127.5 per second. The clamp keeps Convert.ToByte from receiving a
                    // negative value.
                    p.alpha -= ((255f / p.totalLife) * elapsed);
                    if (p.alpha < 0)
                        p.alpha = 0;
                    p.colourModifier.A = Convert.ToByte(p.alpha);

                    if (p.life <= 0)
                        p.active = false;
                }
            }

            //sort the list for zindexing (draw back-to-front for transparency)
            particleList.Sort
            (
                delegate(Particle p1, Particle p2)
                {
                    // Negating the comparison puts larger Z values first, so the list ends up in
                    // descending Z order.
                    return -p1.position.Z.CompareTo(p2.position.Z);
                }
            );

            CreateBillboardVerticesFromList();
        }

        void CreateBillboardVerticesFromList()
        {
            int count = 0;
            foreach (Particle p in particleList)
            {
                if (p.active)
                    ++count;
            }

            // Six vertices per active particle make two triangles, which form one quad.
            VertexPositionColorTexture[] particleVertices = new VertexPositionColorTexture[count * 6];

            // The last Update's buffer and declaration are released before this one replaces them.
            if (particleVertexBuffer != null)
                particleVertexBuffer.Dispose();
            if (particleVertexDeclaration != null)
                particleVertexDeclaration.Dispose();

            // With no active particles the buffer is set to null, so Draw skips rendering.
            if (count > 0)
            {
                int i = 0;
                foreach (Particle p in particleList)
                {
                    if (p.active)
                    {
                        // All six corners share the particle's centre position; only the texture
                        // coordinates tell the corners apart.
                        particleVertices[i++] = new VertexPositionColorTexture(p.position, p.colourModifier, new Vector2(0, 0));
                        particleVertices[i++] = new VertexPositionColorTexture(p.position, p.colourModifier, new Vector2(1, 0));
                        particleVertices[i++] = new VertexPositionColorTexture(p.position, p.colourModifier, new Vector2(1, 1));

                        particleVertices[i++] = new VertexPositionColorTexture(p.position, p.colourModifier, new Vector2(0, 0));
                        particleVertices[i++] = new VertexPositionColorTexture(p.position, p.colourModifier, new Vector2(1, 1));
                        particleVertices[i++] = new VertexPositionColorTexture(p.position, p.colourModifier, new Vector2(0, 1));
                    }
                }

                // The size is given in bytes, and Draw divides it by SizeInBytes to recover the
                // vertex count.
                particleVertexBuffer = new VertexBuffer(device, particleVertices.Length * VertexPositionColorTexture.SizeInBytes, BufferUsage.WriteOnly);
                particleVertexBuffer.SetData(particleVertices);

                particleVertexDeclaration = new VertexDeclaration(device, VertexPositionColorTexture.VertexElements);
            }
            else
                particleVertexBuffer = null;
        }

        public void Draw(Matrix viewMatrix, Matrix projMatrix)
        {
            if (particleVertexBuffer != null)
            {
                bbEffect.CurrentTechnique = bbEffect.Techniques["CylBillboard"];
                bbEffect.Parameters["xWorld"].SetValue(Matrix.Identity);
                bbEffect.Parameters["xView"].SetValue(viewMatrix);
                bbEffect.Parameters["xProjection"].SetValue(projMatrix);
                // The camera position is a fixed vector here and is not derived from viewMatrix.
                bbEffect.Parameters["xCamPos"].SetValue(new Vector3(0, 195, -280));
                bbEffect.Parameters["xAllowedRotDir"].SetValue(new Vector3(0, 1, 0));
                bbEffect.Parameters["xBillboardTexture"].SetValue(explosionTexture);
                bbEffect.Begin();

                foreach (EffectPass pass in bbEffect.CurrentTechnique.Passes)
                {
                    pass.Begin();

                    device.Vertices[0].SetSource(particleVertexBuffer, 0, VertexPositionColorTexture.SizeInBytes);
                    device.VertexDeclaration = particleVertexDeclaration;

                    // For example, 50 active particles give 300 vertices and 100 triangles.
                    int vertexCount = particleVertexBuffer.SizeInBytes / VertexPositionColorTexture.SizeInBytes;
                    int primitiveCount = vertexCount / 3;

                    device.DrawPrimitives(PrimitiveType.TriangleList, 0, primitiveCount);

                    pass.End();
                }

                bbEffect.End();
            }

            // These blend states are set after drawing, so they apply to whatever is drawn next,
            // including the next frame's particles.
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.BlendFunction = BlendFunction.Add;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }
    }
}
