/*
 * Game component that sets up its own ContentManager rooted at Content and takes the InputState
 * singleton, so InputState must exist before a HUD is built; Update only defers to the base
 * component, and Draw, which takes the caller's SpriteBatch, issues no sprites.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using BalloonCars;

namespace BalloonCars
{
    class HUD : GameComponent
    {
        private GameServiceContainer services;
        private ContentManager content;
        public ContentManager Content
        {
            get { return content; }
        }
        private InputState inputHandler;
        public HUD(Game game, GameServiceContainer serv)
            : base(game)
        {
            inputHandler = InputState.instance;
            services = serv;
            content = new ContentManager(serv, "Content");
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
        public void Draw(GameTime gt, SpriteBatch sb)
        {
        }
    }
}
