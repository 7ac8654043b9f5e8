using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace BalloonCars
{
    /// <summary>
    /// Owns the arena ring, the camera, the HUD and the particle system, and runs collisions and
    /// updates for every player each frame.
    /// </summary>
    class World : GameComponent
    {
        #region Variables

        // Data variables
        InputState inputHandler;

        // Trial quit
        public bool trialQuit;

        // Services
        GameServiceContainer services;

        // Particle system
        ParticleSystem particleSystem;

        // Level and player content
        ContentManager content;
        /// <summary>
        /// Exposes the component's ContentManager, which is rooted at "Content".
        /// </summary>
        public ContentManager Content
        {
            get { return content; }
        }

        // HUD
        HUD gameHUD;

        Camera camera = new Camera();

        // Graphics device
        GraphicsDevice device;

        // Arena environments
        Environment currentWorld = new Environment();

        // Arena ground rendering
        VertexPositionColor[] pointList;
        short[] lineStripIndices;
        Vector3 center = new Vector3(0f, 1f, 0);
        float radius = 135f;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor of the world class
        /// </summary>
        /// <param name="game">Game object</param>
        /// <param name="serv">Services</param>
        public World(Game game, GameServiceContainer serv)
            : base(game)
        {
            this.inputHandler = InputState.instance;
            this.services = serv;

            this.content = new ContentManager(serv, "Content");
            // Environment content is loaded in the constructor, before any graphics device has
            // been set.
            this.currentWorld.Initialise(content);

            gameHUD = new HUD(game, serv);

            this.particleSystem = new ParticleSystem();
        }

        #endregion

        #region Environment methods

        /// <summary>
        /// Set the arena environment
        /// </summary>
        /// <param name="environmentID">ID of the arena environment</param>
        public void SetArena(int environmentID)
        {
            currentWorld.LoadEnvironment(environmentID);
        }

        #endregion

        /// <summary>
        /// Quit the world into main menu
        /// </summary>
        public void Quit()
        {
            GameManager.instance.Reset();
        }

        /// <summary>
        /// Set the graphics device
        /// </summary>
        /// <param name="dev">Graphics device</param>
        public void SetGraphicsDevice(GraphicsDevice dev)
        {
            this.device = dev;
            // The particle system and the ring need the device, so this must be called before
            // Update or Draw. Until then, pointList is null.
            particleSystem.Initialise(content, device);
            SetupRing();
        }

        /// <summary>
        /// Setup the arena design
        /// </summary>
        public void SetupRing()
        {
            float curAngle, angleStep;

            // The arena boundary is an octagon with 8 vertices spaced 45 degrees apart on a radius
            // of 135 around the center.
            pointList = new VertexPositionColor[8];

            // Setting up the point list
            angleStep = MathHelper.TwoPi / 8;
            for (int i = 0; i < 8; ++i)
            {
                // The 24.74 offset is added in radians, which rotates where the octagon's vertices
                // fall on the circle.
                curAngle = 24.74f + (i * angleStep);
                float x = (float) (center.X + radius * Math.Cos(curAngle));
                // Z is subtracted so that increasing angles run counter-clockwise when viewed from
                // above.
                float z = (float) (center.Z - radius * Math.Sin(curAngle));
                pointList[i].Position.X = x;
                pointList[i].Position.Z = z;
                pointList[i].Position.Y = center.Y;
                pointList[i].Color = Color.White;
            }

            // Setting up the element list
            lineStripIndices = new short[9]; // we'll have 9 vertices in our list
            for (short i = 0; i < 8; ++i)
            {
                lineStripIndices[i] = i;
            }
            // The ninth index repeats vertex 0, which closes the line strip back to the first
            // point.
            lineStripIndices[8] = 0;
        }

        #region Inherited methods

        /// <summary>
        /// Initialise the world
        /// </summary>
        public override void Initialize()
        {
            gameHUD.Initialize();

            base.Initialize();
        }

        #endregion

        #region Update

        /// <summary>
        /// Update method
        /// </summary>
        /// <param name="gameTime">GameTime data</param>
        public override void Update(GameTime gameTime)
        {
            camera.Update(gameTime);
            particleSystem.Update(gameTime);

            // Update all players
            foreach (Player player in GameManager.instance.playerList)
            {
                // Collisions are resolved against the ring before each player's update, so
                // movement uses the resolved state.
                player.DoCollisions(pointList);
                player.Update(gameTime);
            }

            base.Update(gameTime);
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draw method
        /// </summary>
        /// <param name="gt">GameTime data</param>
        /// <param name="sb">Sprite batch</param>
        public void Draw(GameTime gt, SpriteBatch sb)
        {
            device.Clear(Color.SkyBlue);

            // Alpha blending is enabled for everything drawn after this point, including the
            // environment, the players, the pickups and the particles.
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.BlendFunction = BlendFunction.Add;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            currentWorld.Draw(gt, Camera.instance.viewMatrix, Camera.instance.projMatrix);

            // Draw all players
            foreach (Player player in GameManager.instance.playerList)
            {
                player.Draw(gt, Camera.instance.viewMatrix, Camera.instance.projMatrix);
            }

            PickupManager.instance.Draw(gt);
            // Particles are drawn last so they blend over the scene behind them.
            particleSystem.Draw(Camera.instance.viewMatrix, Camera.instance.projMatrix);
        }

        #endregion
    }
}
