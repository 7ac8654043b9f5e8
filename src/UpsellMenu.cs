/*
 * Trial-mode purchase screen drawn as a full-screen image, with a button overlay that appears only
 * after four seconds. Update adds up elapsed time, and once four seconds have passed, A asks
 * GameManager to start a purchase and B sets returnToLobby. Leaving trial mode also sets
 * returnToLobby on every update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using BalloonCars;

namespace BalloonCars
{
    class UpsellMenu : GameComponent
    {
        GameServiceContainer services;
        ContentManager content;
        public ContentManager Content
        {
            get { return content; }
        }

        Texture2D bgImage;
        Texture2D buttons;


        /// <summary>
        /// Only grows here; the owner must set it back to zero to restore the four-second delay
        /// when the screen is shown again.
        /// </summary>
        public float timer;

        public bool returnToLobby;
        private InputState inputHandler;
        public UpsellMenu(Game game, GameServiceContainer serv)
            : base(game)
        {
            inputHandler = InputState.instance;
            services = serv;
            content = new ContentManager(serv, "Content");
        }

        public override void Initialize()
        {
            bgImage = Content.Load<Texture2D>(@"Menu/Upsell");
            buttons = Content.Load<Texture2D>(@"Menu/UpsellButtons");
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            timer += seconds;

            if (!GameManager.instance.isInTrialMode)
            {
                returnToLobby = true;
            }
            if (timer >= 4.0f)
            {
                if (inputHandler.IsPadButtonHit(inputHandler.menuUser, PadButtons.A))
                {
                    GameManager.instance.PurchaseGame();
                }
                if (inputHandler.IsPadButtonHit(inputHandler.menuUser, PadButtons.B))
                {
                    returnToLobby = true;
                }
            }
                base.Update(gameTime);
        }

        /// <summary>
        /// The caller must have begun the SpriteBatch; both textures are drawn at the top-left
        /// corner.
        /// </summary>
        public void Draw(GameTime gt, SpriteBatch sb)
        {
            sb.Draw(bgImage, Vector2.Zero, Color.White);
            if (timer >= 4.0f)
            {
                sb.Draw(buttons, Vector2.Zero, Color.White);
            }
        }
    }
}
