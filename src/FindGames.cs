/*
 * Lists the network sessions that NetworkManager finds in a scrolling window of up to 15 rows, and
 * lets the menu user pick one with the pad. RefreshGameList fills the session collection and
 * resets the window. It must run before Update, Draw or GetSelectedSession, since each of them
 * reads sessions.Count. Update turns D-pad and stick input into one step per press and sets
 * hasSelectedItem on A. Draw paints the visible rows with the highlighted one in red, and
 * GetSelectedSession maps the highlighted row back to a session. SetMessageText shows a line of
 * text for five seconds.
 */
using System;
using System.Linq;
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
    internal class FindGames : GameComponent
    {
        private InputState inputHandler;
        private GameServiceContainer services;
        private ContentManager content;
        private Texture2D bgImage;
        /// <summary>
        /// Set true when A is pressed; nothing in this class sets it back to false.
        /// </summary>
        public bool hasSelectedItem;
        private SpriteFont font;
        private SpriteFont font2;

        private bool moveDown;
        private bool prevMoveDown = false;
        private bool moveUp;
        private bool prevMoveUp = false;
        private Cue menuSelect;

        /// <summary>
        /// rangeBegin and rangeEnd bound the 15-wide window of session indices that Draw shows.
        /// currentSelection is the highlighted row inside that window (0 to 14), not an absolute
        /// index.
        /// </summary>
        private int rangeBegin = 0;
        private int rangeEnd = 15;
        private int currentSelection = 0;
        private AvailableNetworkSessionCollection sessions;

        private string currentMessage = "";
        /// <summary>
        /// Starts at 5 so no message shows until SetMessageText resets it to 0; Update then counts
        /// it back up to 5.
        /// </summary>
        private float messageTimer = 5;

        public ContentManager Content { get { return content; } }

        public FindGames(Game game, GameServiceContainer serv)
            : base(game)
        {
            inputHandler = InputState.instance;
            services = serv;
            content = new ContentManager(services, "Content");
        }

        public override void Initialize()
        {
            bgImage = Content.Load<Texture2D>("Menu/Find_Games");
            font = Content.Load<SpriteFont>("Fonts/HudFont");
            font2 = Content.Load<SpriteFont>("Fonts/HudFontS");

            base.Initialize();
        }

        public void RefreshGameList()
        {
            sessions = NetworkManager.instance.FindSessions(2);
            rangeBegin = 0;
            rangeEnd = 15;
            currentSelection = 0;
        }

        public AvailableNetworkSession GetSelectedSession()
        {
            if (sessions.Count > 0)
            {
                // The absolute index is the window offset plus the row, e.g. rangeBegin 3 with row
                // 14 selects session 17.
                return sessions[currentSelection + rangeBegin];
            }
            else
            {
                return null;
            }
        }

        public void SetMessageText(string text)
        {
            currentMessage = text;
            messageTimer = 0;
        }

        public override void Update(GameTime gameTime)
        {
            // Counting stops at 5, which is also the point where Draw stops showing the message.
            if (messageTimer < 5)
            {
                messageTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            if (inputHandler.IsPadButtonHit(inputHandler.menuUser, PadButtons.A))
            {
                hasSelectedItem = true;
                menuSelect = SoundManager.instance.PlaySound("MenuSelect");
            }
            if (inputHandler.IsPadButtonHit(inputHandler.menuUser, PadButtons.Y))
            {
                menuSelect = SoundManager.instance.PlaySound("MenuSelect");
                // Y queries the sessions again and puts the highlight back on the first row of an
                // unscrolled window.
                RefreshGameList();
            }
            // A stick pushed past half way counts the same as a D-pad press.
            if (inputHandler.IsPadButtonHit(inputHandler.menuUser, PadButtons.DPadDown) ||
                inputHandler.GetAnalogueStick(inputHandler.menuUser, PadButtons.LeftStick).Y <= -0.5)
                moveDown = true;

            if (inputHandler.IsPadButtonHit(inputHandler.menuUser, PadButtons.DPadUp) ||
                inputHandler.GetAnalogueStick(inputHandler.menuUser, PadButtons.LeftStick).Y >= 0.5)
                moveUp = true;

            // Acting only when the flag was false last frame means a held stick or button moves
            // the highlight one row per push, not one row per frame.
            if (moveDown && !prevMoveDown)
            {
                if (currentSelection < sessions.Count - 1)
                {
                    // Below row 14 the highlight itself moves. At row 14 the window scrolls
                    // instead, as long as sessions remain past rangeEnd. With 20 sessions, the
                    // highlight on row 14 and window 0..15, a press shifts the window to 1..16 and
                    // the highlighted session becomes index 15.
                    if (currentSelection < 14)
                    {
                        currentSelection++;
                    }
                    else if (rangeEnd < sessions.Count)
                    {
                        rangeBegin++;
                        rangeEnd++;
                    }
                }
            }
            else if (moveUp && !prevMoveUp)
            {
                // At the top row the window scrolls back by one, unless it already starts at index
                // 0.
                if (currentSelection > 0)
                {
                    currentSelection--;
                }
                else if (rangeBegin > 0)
                {
                    rangeBegin--;
                    rangeEnd--;
                }
            }
            prevMoveDown = moveDown;
            prevMoveUp = moveUp;
            // Both flags are cleared every frame so they only reflect that frame's input.
            moveUp = false;
            moveDown = false;

            base.Update(gameTime);
        }

        public void Draw(GameTime gt, SpriteBatch sb)
        {
            sb.Draw(bgImage,
                    new Vector2(0, 0),
                    Color.White);

            int j = 0;

            if (sessions.Count > 0)
            {
                // i walks absolute session indices while j counts drawn rows. j is what gets
                // compared with currentSelection, and it sets each row's height as y = 150 + 30 *
                // j.
                for (int i = rangeBegin; i < rangeEnd; i++)
                {
                    if (i > sessions.Count - 1)
                    {
                        break;
                    }
                    if (j == currentSelection)
                    {
                        sb.DrawString(font, sessions[i].HostGamertag, new Vector2(220, 150 + 30 * j), Color.Red);
                    }
                    else
                    {
                        sb.DrawString(font, sessions[i].HostGamertag, new Vector2(220, 150 + 30 * j), Color.White);
                    }

                    // A second column shows the session's current gamer count out of 4.
                    sb.DrawString(font, sessions[i].CurrentGamerCount.ToString() + "/4", new Vector2(622, 150 + 30 * j), Color.White);

                    j++;
                }
            }
            else
            {
                sb.DrawString(font, "No Games Found", new Vector2(220, 150), Color.White);
            }

            if (currentMessage != "" && messageTimer < 5)
            {
                sb.DrawString(font2, currentMessage, new Vector2(862, 403), Color.White);
            }
        }
    }
}
