/*
 * Shows a splash logo that fades in and out, then advances to the next SplashStage. Update runs a
 * millisecond timer up to TIMETOSHOWLOGO and back down to zero, then increments currentStage; Draw
 * uses the same timer as the logo's alpha. The component owns its own ContentManager, and
 * Initialize must run before Draw so the logo is loaded.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace BalloonCars
{
    class SplashMenu : GameComponent
    {
        // services
        GameServiceContainer services;
        ContentManager content;
        public ContentManager Content { get { return content; } }

        // asset properties
        Texture2D logo;
        SpriteFont font;

        // timer
        float timer = 0;

        // time the logo fades in before fading out
        const float TIMETOSHOWLOGO = 1500f;

        // stage
        public SplashStage currentStage;

        // bool
        bool firstHalf = true;

        /// <summary>
        /// The content manager is rooted at the Content folder, so asset names in Initialize are
        /// relative to it.
        /// </summary>
        public SplashMenu(Game game, GameServiceContainer serv)
            : base(game)
        {
            // store services
            services = serv;

            // create content manager
            content = new ContentManager(serv, "Content");
        }

        public override void Initialize()
        {
            // load logo
            logo = Content.Load<Texture2D>("Menu/TORBENIA");

            // load font
            font = Content.Load<SpriteFont>("Fonts/EditorFont");

            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // increment timer
            float elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Only the Logo stage has timed behavior; any other stage leaves the timer and stage
            // unchanged.
            switch (currentStage)
            {
                case (SplashStage.Logo):
                    {
                        if (firstHalf)
                        {
                            timer += elapsed;
                        }

                        else
                        {
                            timer -= elapsed;
                        }

                        // The whole cycle takes about 3000 ms: roughly 1500 ms counting up, then
                        // the same counting down.
                        if (timer >= TIMETOSHOWLOGO)
                        {
                            firstHalf = false;
                        }

                        // Resetting firstHalf and the timer lets the fade run again if the stage
                        // is ever set back to Logo.
                        if (timer <= 0)
                        {
                            firstHalf = true;
                            timer = 0;
                            currentStage++;
                        }

                        break;
                    }
            }

            base.Update(gameTime);
        }

        public void Draw(GameTime gt, SpriteBatch sb)
        {
            switch (currentStage)
            {
                // Centers the logo on a 1280x720 screen. The float Color constructor clamps each
                // channel to 0..1, so the 255f channels give white. The alpha, timer/1000, is 0.5
                // at 500 ms, reaches 1 at 1000 ms and stays opaque until the timer falls below
                // 1000 again.
                case (SplashStage.Logo):
                    {
                        // draw logo
                        sb.Draw(logo, new Vector2(640 - logo.Width / 2, 360 - logo.Height / 2), new Color(255f, 255f, 255f, timer / 1000f));
                        break;
                    }
            }
        }
    }
}
