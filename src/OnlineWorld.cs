/*
 * Runs the online match scene. It loads an arena, builds an eight-point ring around the arena
 * centre, and each frame updates the camera, particles and networked players before drawing them.
 * SetGraphicsDevice must be called before Update and Draw, because it stores the device that Draw
 * clears and builds the ring points that Update passes to NetworkManager.UpdatePlayers. Quit
 * resets NetworkManager.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace BalloonCars
{
    internal class OnlineWorld : GameComponent
    {
        private InputState inputHandler;
        private GameServiceContainer services;
        private ParticleSystem particleSystem;
        private ContentManager content;
        private HUD gameHUD;
        private GraphicsDevice device;
        private VertexPositionColor[] pointList;
        private short[] lineStripIndices;
        private Camera camera = new Camera();
        private Environment currentWorld = new Environment();
        private Vector3 center = new Vector3(0, 1, 0);
        /// <summary>
        /// Ring radius in world units; together with center it fixes where the eight ring points
        /// lie.
        /// </summary>
        private float radius = 135;

        public ContentManager Content { get { return content; } }

        public OnlineWorld(Game game, GameServiceContainer serv)
            : base(game)
        {
            inputHandler = InputState.instance;
            services = serv;
            content = new ContentManager(services, "Content");

            // The environment is set up with this component's own content manager.
            currentWorld.Initialise(content);

            gameHUD = new HUD(game, serv);

            particleSystem = new ParticleSystem();
        }

        public void SetArena(int environmentID)
        {
            currentWorld.LoadEnvironment(environmentID);
        }

        public void Quit()
        {
            NetworkManager.instance.Reset();
        }

        public void SetGraphicsDevice(GraphicsDevice dev)
        {
            device = dev;
            // The particle system needs the graphics device, so it is initialised here rather than
            // in the constructor.
            particleSystem.Initialise(content, device);
            SetupRing();
        }

        public void SetupRing()
        {
            // Points are spaced 2π/8 apart (about 0.785 radians), starting from a fixed angle of
            // 24.74. Each lies at center.Y, with x = center.X + radius·cos(angle) and z = center.Z
            // − radius·sin(angle).
            pointList = new VertexPositionColor[8];
            float angle, segment;
            segment = MathHelper.TwoPi / 8;

            for (int j = 0; j < 8; j++)
            {
                angle = 24.74f + j * segment; //find the angle of each point on a circle

                float xPos = (float)(center.X + radius * Math.Cos(angle)); //determine x, using angle
                float zPos = (float)(center.Z - radius * Math.Sin(angle)); //determine z, using angle y
                pointList[j].Position.X = xPos;  //assign to point
                pointList[j].Position.Z = zPos;
                pointList[j].Position.Y = center.Y;
                pointList[j].Color = Color.White;
            }

            // Nine indices cover eight points, and the last one repeats 0 so a line strip through
            // them closes back on the first point.
            lineStripIndices = new short[9];
            for (short k = 0; k < 8; k++)
            {
                lineStripIndices[k] = k;
            }
            lineStripIndices[8] = 0;
        }

        public override void Initialize()
        {
            gameHUD.Initialize();
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            camera.UpdateOnline(gameTime);
            particleSystem.Update(gameTime);
            // The ring points built by SetupRing go to UpdatePlayers every frame, so players are
            // updated against that boundary.
            NetworkManager.instance.UpdatePlayers(gameTime, pointList);

            base.Update(gameTime);
        }

        public void Draw(GameTime gt, SpriteBatch sb)
        {
            device.Clear(Color.SkyBlue);
            // Standard alpha blending: the source colour is scaled by its alpha and added to the
            // destination scaled by one minus that alpha.
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.BlendFunction = BlendFunction.Add;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            currentWorld.Draw(gt, Camera.instance.viewMatrix, Camera.instance.projMatrix);

            OnlinePlayer onlinePlayer;
            // Each gamer's Tag is expected to hold an OnlinePlayer. Players are drawn after the
            // environment and before pickups and particles.
            foreach (NetworkGamer g in NetworkManager.instance.networkSession.AllGamers)
            {
                onlinePlayer = g.Tag as OnlinePlayer;
                onlinePlayer.Draw(gt, Camera.instance.viewMatrix, Camera.instance.projMatrix);
            }

            PickupManager.instance.Draw(gt);
            particleSystem.Draw(Camera.instance.viewMatrix, Camera.instance.projMatrix);
        }
    }
}
