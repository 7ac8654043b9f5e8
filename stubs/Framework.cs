// Stand-in for XNA 3.1's application model (Microsoft.Xna.Framework): Game, GameComponent, GameTime, GraphicsDeviceManager. No window.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }

    public class GameTime
    {
        public GameTime(TimeSpan elapsedGameTime) { ElapsedGameTime = elapsedGameTime; }

        public TimeSpan ElapsedGameTime { get; private set; }
    }

    /// <summary>
    /// Nothing in the game registers a service; the container is only handed to content managers.
    /// </summary>
    public class GameServiceContainer : IServiceProvider
    {
        /// <summary>
        /// Always null, and there is no AddService, unlike XNA, where GraphicsDeviceManager
        /// registers itself here as the graphics device service.
        /// </summary>
        public object GetService(Type serviceType) { return null; }
    }

    public class GameComponent : IDisposable
    {
        public GameComponent(Game game) { Game = game; }

        public Game Game { get; private set; }

        public virtual void Initialize() { }

        public virtual void Update(GameTime gameTime) { }

        public void Dispose() { Dispose(true); }

        protected virtual void Dispose(bool disposing) { }
    }

    public class GameComponentCollection : Collection<GameComponent>
    {
    }

    public class Game : IDisposable
    {
        /// <summary>The fixed time step: 1/60 s.</summary>
        public static readonly TimeSpan TargetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        internal GraphicsDeviceManager graphicsDeviceManager;
        bool initialized;
        bool exitRequested;

        public Game()
        {
            Components = new GameComponentCollection();
            Services = new GameServiceContainer();
            Content = new ContentManager(Services, "");
        }

        public GameComponentCollection Components { get; private set; }
        public GameServiceContainer Services { get; private set; }
        public ContentManager Content { get; set; }
        public GraphicsDevice GraphicsDevice { get { return graphicsDeviceManager == null ? null : graphicsDeviceManager.GraphicsDevice; } }
        /// <summary>
        /// Always true here, where XNA gives false while the window lacks focus.
        /// </summary>
        public bool IsActive { get { return true; } }

        /// <summary>Ticks at 1/60 s of real time until Exit is called.</summary>
        public void Run()
        {
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan next = TimeSpan.Zero;
            while (!exitRequested)
            {
                Tick();
                next += TargetElapsedTime;
                TimeSpan wait = next - clock.Elapsed;
                // When running late, the stub only skips the sleep and ticks again, each tick
                // being one Update and one Draw, where XNA catches up with several Updates before
                // it draws.
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
            }
        }

        /// <summary>
        /// One frame, Update then Draw, with 1/60 s elapsed. The first call creates the device and
        /// initializes the game. Run calls it; a test may call it to step frames itself.
        /// </summary>
        public void Tick()
        {
            if (!initialized)
            {
                initialized = true;
                if (graphicsDeviceManager != null)
                    graphicsDeviceManager.CreateDevice();
                Initialize();
            }

            GameTime gameTime = new GameTime(TargetElapsedTime);
            Update(gameTime);
            Draw(gameTime);
        }

        public void Exit() { exitRequested = true; }

        protected virtual void Initialize()
        {
            foreach (GameComponent component in new List<GameComponent>(Components))
                component.Initialize();

            LoadContent();
        }

        protected virtual void LoadContent() { }

        protected virtual void UnloadContent() { }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in new List<GameComponent>(Components))
                component.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime) { }

        public void Dispose()
        {
            if (initialized)
                UnloadContent();

            foreach (GameComponent component in Components)
                component.Dispose();
        }
    }

    public class GraphicsDeviceInformation
    {
        public PresentationParameters PresentationParameters { get; internal set; }
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        internal PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation information) { GraphicsDeviceInformation = information; }

        public GraphicsDeviceInformation GraphicsDeviceInformation { get; private set; }
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            game.graphicsDeviceManager = this;
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool PreferMultiSampling { get; set; }
        public GraphicsDevice GraphicsDevice { get; private set; }

        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

        internal void CreateDevice()
        {
            GraphicsDeviceInformation information = new GraphicsDeviceInformation();
            // PreferMultiSampling is ignored: MultiSampleType stays None unless a
            // PreparingDeviceSettings handler changes it, while XNA picks a multisample type when
            // one is preferred and supported.
            information.PresentationParameters = new PresentationParameters(PreferredBackBufferWidth, PreferredBackBufferHeight);

            if (PreparingDeviceSettings != null)
                PreparingDeviceSettings(this, new PreparingDeviceSettingsEventArgs(information));

            GraphicsDevice = new GraphicsDevice(information.PresentationParameters);
        }
    }
}
