/*
 * Shows the pause screen with two choices, resume or leave. The pad named in the user field moves
 * between them and confirms with A. Update steps currentSelection between Resume and Quit once per
 * press and plays menu sounds. hasSelectedItem is set on A, and nothing here clears it. Draw
 * centres both labels on x = 640, with the highlighted one in the larger font and red. The second
 * label depends on network state: "Return To Lobby" with no session, "End Game" for the host and
 * "Leave Game" for other gamers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;

namespace BalloonCars
{
    internal class PauseMenu : GameComponent
    {
        private InputState inputHandler;
        private GameServiceContainer services;
        private ContentManager content;
        /// <summary>
        /// Starts on Resume; Update only ever moves it between Resume and Quit.
        /// </summary>
        public EPauseMenuItems currentSelection = EPauseMenuItems.Resume;
        private Texture2D bgImage;
        private Texture2D cursor;
        private SpriteFont font;
        private SpriteFont font2;
        public bool hasSelectedItem;

        private bool moveDown;
        private bool prevMoveDown = false;
        private bool moveUp;
        private bool prevMoveUp = false;

        /// <summary>
        /// Widths of the fixed labels in both fonts are measured once in Initialize, so Draw can
        /// centre them without measuring each frame.
        /// </summary>
        private Vector2 resumeTextSize;
        private Vector2 quitTextSize;
        private Vector2 resumeLarge;
        private Vector2 quitLarge;
        /// <summary>
        /// The pad that drives the menu. This class only reads it, so it must be set before Update
        /// runs.
        /// </summary>
        public PlayerIndex user;

        private Cue menuMove;
        private Cue menuSelect;

        public ContentManager Content { get { return content; } }

        public PauseMenu(Game game, GameServiceContainer serv)
            : base(game)
        {
            inputHandler = InputState.instance;
            services = serv;
            content = new ContentManager(services, "Content");
        }

        public override void Initialize()
        {
            bgImage = Content.Load<Texture2D>("Menu/PauseMenu");
            cursor = Content.Load<Texture2D>("EditorItems/GameThumbnail");
            font = Content.Load<SpriteFont>("Fonts/HudFont");
            font2 = Content.Load<SpriteFont>("Fonts/HudFontL");
            resumeTextSize = font.MeasureString("Resume Game");
            quitTextSize = font.MeasureString("Return To Lobby");
            resumeLarge = font2.MeasureString("Resume Game");
            quitLarge = font2.MeasureString("Return To Lobby");
            
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            if (inputHandler.IsPadButtonHit(user, PadButtons.A))
            {
                hasSelectedItem = true;
                menuSelect = SoundManager.instance.PlaySound("MenuSelect");
            }

            //move analog stick or D-pad up or down to manipulate menu
            if (inputHandler.IsPadButtonHit(user, PadButtons.DPadDown) ||
                inputHandler.GetAnalogueStick(user, PadButtons.LeftStick).Y <= -0.5)
                moveDown = true;

            if (inputHandler.IsPadButtonHit(user, PadButtons.DPadUp) ||
                inputHandler.GetAnalogueStick(user, PadButtons.LeftStick).Y >= 0.5)
                moveUp = true;

            //prevmovedown detects if the user held down the button over successive frames
            //this allows us to move down through the list, stopping on each item in turn
            if (moveDown && !prevMoveDown)
            {
                // Down stops at Quit and up stops at Resume, so the selection stays on these two
                // values. The move sound plays only when the selection actually changes.
                if (currentSelection != EPauseMenuItems.Quit)
                {
                    currentSelection++;
                    menuMove = SoundManager.instance.PlaySound("MenuMove");
                }
            }
            else if (moveUp && !prevMoveUp)
            {
                if (currentSelection != EPauseMenuItems.Resume)
                {
                    currentSelection--;
                    menuMove = SoundManager.instance.PlaySound("MenuMove");
                }
            }
            prevMoveDown = moveDown;
            prevMoveUp = moveUp;
            moveUp = false;
            moveDown = false;

            base.Update(gameTime);
        }

        public void Draw(GameTime gt, SpriteBatch sb)
        {
            sb.Draw(bgImage,
                    new Vector2(0, 0),
                    Color.White);

            // With no network session, the second choice is labelled as a return to the lobby.
            if (NetworkManager.instance.networkSession == null)
            {
                switch (currentSelection)
                {
                    case EPauseMenuItems.Resume:
                        // Starting at 640 minus half the measured width centres the text on 640;
                        // e.g. a label 200 wide starts at x = 540.
                        sb.DrawString(font2, "Resume Game", new Vector2(640 - resumeLarge.X / 2, 500), Color.Red);
                        sb.DrawString(font, "Return To Lobby", new Vector2(640 - quitTextSize.X / 2, 550), Color.White);
                        break;

                    case EPauseMenuItems.Quit:
                        sb.DrawString(font, "Resume Game", new Vector2(640 - resumeTextSize.X / 2, 500), Color.White);
                        sb.DrawString(font2, "Return To Lobby", new Vector2(640 - quitLarge.X / 2, 550), Color.Red);
                        break;
                }
            }
            else
            {
                if (NetworkManager.instance.networkSession.IsHost)
                {
                    // "End Game" is not measured in Initialize, so its width is taken from the
                    // small font on every draw.
                    Vector2 endSize = font.MeasureString("End Game");
                    switch (currentSelection)
                    {
                        case EPauseMenuItems.Resume:
                            {
                                sb.DrawString(font2, "Resume Game", new Vector2(640 - resumeLarge.X / 2, 500), Color.Red);
                                sb.DrawString(font, "End Game", new Vector2(640 - endSize.X / 2, 550), Color.White);
                            }
                            break;

                        case EPauseMenuItems.Quit:
                            {
                                sb.DrawString(font, "Resume Game", new Vector2(640 - resumeTextSize.X / 2, 500), Color.White);
                                sb.DrawString(font2, "End Game", new Vector2(640 - endSize.X / 2, 550), Color.Red);
                            }
                            break;

                    }//end switch
                }
                else
                {
                    // "Leave Game" is likewise measured with the small font on every draw.
                    Vector2 leaveSize = font.MeasureString("Leave Game");
                    switch (currentSelection)
                    {
                        case EPauseMenuItems.Resume:
                            {
                                sb.DrawString(font2, "Resume Game", new Vector2(640 - resumeLarge.X / 2, 500), Color.Red);
                                sb.DrawString(font, "Leave Game", new Vector2(640 - leaveSize.X / 2, 550), Color.White);
                            }
                            break;

                        case EPauseMenuItems.Quit:
                            {
                                sb.DrawString(font, "Resume Game", new Vector2(640 - resumeTextSize.X / 2, 500), Color.White);
                                sb.DrawString(font2, "Leave Game", new Vector2(640 - leaveSize.X / 2, 550), Color.Red);
                            }
                            break;
                    }//end switch
                }//end else
            }//end else
        }//end draw
    }//end class
}//end namespace
