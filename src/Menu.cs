/*
 * Runs the title menu: it waits for any of the four pads to press Start, then lets only that pad
 * move a highlight through one of three lists. The lists are the main list, a How To Play list and
 * an online list, and the public howToPlay and onlineMode flags pick which one is active. Update
 * reads input and moves currentSelection, htpSelection or onlineSelection. Draw renders that same
 * state and is called by the owner with an open SpriteBatch. Initialize must run before either,
 * because it loads every texture and font and caches text widths. Confirming an item only raises
 * hasSelectedItem, which Menu itself never acts on or clears.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace BalloonCars
{

    /// <summary>
    /// Derives from GameComponent rather than a drawable component, so Draw below is an ordinary
    /// method that the owner has to call itself.
    /// </summary>
    class Menu : GameComponent
    {
        /// <summary>
        /// Shared input singleton; once Start is pressed, it also records which pad owns the menu.
        /// </summary>
        InputState inputHandler;
        GameServiceContainer services;
        ContentManager content;

        Cue menuMove;
        Cue menuSelect;

        /// <summary>
        /// Highlighted main-menu entry. Update moves it by incrementing or decrementing the enum
        /// value, so the enum's declared order is the order in which the rows are stepped through.
        /// Draw switches on it to pick the red row.
        /// </summary>
        public EMenuItems currentSelection;
        /// <summary>
        /// Highlight within How To Play, clamped between Controls and Gameplay3; it also picks
        /// which full-screen page Draw shows.
        /// </summary>
        public HTPItems htpSelection;
        /// <summary>
        /// Highlight within the online list, clamped between HostGame and FindGame.
        /// </summary>
        public OnlineItems onlineSelection;

        public ContentManager Content
        {
            get { return content; }
        }

        /// <summary>
        /// The cloud layer scrolls behind the fixed front image; the cursor texture is loaded with
        /// the rest.
        /// </summary>
        Texture2D bgImage;
        Texture2D bgCloudLayer;
        Texture2D cursor;
        SpriteFont font;
        /// <summary>
        /// font draws unselected rows and supplies the cached widths; font2 is used only for the
        /// selected row, which is measured again in Draw.
        /// </summary>
        SpriteFont font2;

        /// <summary>
        /// When true, Update and Draw use the How To Play list instead of the main one. Menu only
        /// ever sets it false (on B), so it is raised from outside.
        /// </summary>
        public bool howToPlay;
        /// <summary>
        /// Full-screen pages drawn at the origin behind the How To Play list, one for each HTPItems
        /// entry.
        /// </summary>
        Texture2D controls;
        Texture2D gameplay1;
        Texture2D gameplay2;
        Texture2D gameplay3;

        /// <summary>
        /// Same role for the online list. It is tested after howToPlay in both Update and Draw, so
        /// if both flags are true the How To Play list wins.
        /// </summary>
        public bool onlineMode;

        /// <summary>
        /// Horizontal scroll of the cloud layer in pixels. Update moves it left and resets it to 0
        /// once it reaches -offset.
        /// </summary>
        float bgPos = 0.0f;

        /// <summary>
        /// Used both as the gap between the two cloud copies in Draw and as the scroll distance at
        /// which bgPos wraps. Both uses share this value, which keeps the loop seamless.
        /// </summary>
        float offset = 1280.0f;

        /// <summary>
        /// Raised whenever the menu pad hits A, in any list; nothing in Menu clears it again.
        /// </summary>
        public bool hasSelectedItem = false;
        /// <summary>
        /// False until some pad presses Start. Until then, Update only polls for Start and Draw
        /// shows only the prompt.
        /// </summary>
        public bool hasPressedStart = false;

        /// <summary>
        /// Each move flag holds this frame's direction, gathered from the D-pad or the stick. Its
        /// prev twin holds last frame's value, so a held direction steps only once.
        /// </summary>
        bool moveDown = false;
        bool prevMoveDown = false;

        bool moveUp = false;
        bool prevMoveUp = false;

        bool moveLeft = false;
        bool prevMoveLeft = false;

        bool moveRight = false;
        bool prevMoveRight = false;

        /// <summary>
        /// Widths of each label in the normal font, measured once in Initialize and used to centre
        /// the unselected rows.
        /// </summary>
        Vector2 setupTextSize;
        Vector2 onlineTextSize;
        Vector2 howToSize;
        Vector2 creditsTextSize;
        Vector2 quitTextSize;
        Vector2 purchaseTextSize;

        Vector2 controlsSize;
        Vector2 gameplay1Size;
        Vector2 gameplay2Size;
        Vector2 gameplay3Size;

        Vector2 hostGameTextSize;
        Vector2 findGameTextSize;

        /// <summary>
        /// Takes the input singleton and builds a private ContentManager rooted at the Content
        /// folder from the given services. Nothing is loaded until Initialize runs.
        /// </summary>
        public Menu(Game game, GameServiceContainer serv) : base(game)
        {
            inputHandler = InputState.instance;
            services = serv;
            content = new ContentManager(serv, "Content");
        }

        public override void Initialize()
        {
            // Loads every asset up front, so a missing asset makes Content.Load throw here rather
            // than partway through drawing.
            bgImage = Content.Load<Texture2D>("Menu/Main_Front");
            bgCloudLayer = Content.Load<Texture2D>("Menu/Main_Back");
            cursor = Content.Load<Texture2D>("EditorItems/GameThumbnail");
            font = Content.Load<SpriteFont>("Fonts/HUDFont");
            font2 = Content.Load<SpriteFont>("Fonts/HUDFontL");

            controls = Content.Load<Texture2D>("Menu/Controls");
            gameplay1 = Content.Load<Texture2D>("Menu/Gameplay_01");
            gameplay2 = Content.Load<Texture2D>("Menu/Gameplay_02");
            gameplay3 = Content.Load<Texture2D>("Menu/Gameplay_03");

            // Centring needs each label's width. These strings have to match the ones Draw prints,
            // or the rows sit off centre.
            setupTextSize = font.MeasureString("Local Game");
            onlineTextSize = font.MeasureString("Xbox LIVE");
            howToSize = font.MeasureString("How To Play");
            quitTextSize = font.MeasureString("Quit Game");
            creditsTextSize = font.MeasureString("Credits");
            purchaseTextSize = font.MeasureString("Buy Full Version");
            controlsSize = font.MeasureString("Controls");
            gameplay1Size = font.MeasureString("Gameplay (1)");
            gameplay2Size = font.MeasureString("Gameplay (2)");
            gameplay3Size = font.MeasureString("Gameplay (3)");
            hostGameTextSize = font.MeasureString("Host Game");
            findGameTextSize = font.MeasureString("Find Game");

            base.Initialize();
        }

        /// <summary>
        /// Scrolls the clouds on every call. It then either polls all pads for Start or, once a pad
        /// has claimed the menu, reads that pad's directions and applies them to whichever list is
        /// showing.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Scrolling is scaled by elapsed seconds so its speed doesn't depend on frame rate. At
            // 20 px per second and 60 frames per second, each call moves about 0.33 px.
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            bgPos -= elapsed * 20.0f;
            // Wrap example: bgPos reaches -1280 after 64 seconds and snaps to 0. At that moment
            // the second copy, drawn at bgPos + 1280, was at 0, so the picture doesn't jump.
            if (bgPos <= -offset)
            {
                bgPos = 0;
            }

            if (!hasPressedStart)
            {
                // Checks pads 0 to 3 in order, and the first one holding Start claims the menu.
                // The break stops a later pad from overriding it in the same frame. This reads raw
                // pressed state rather than a hit, and the loop stops running once hasPressedStart
                // is true.
                for (int i = 0; i <= 3; i++)
                {
                    if (GamePad.GetState((PlayerIndex)i).Buttons.Start == ButtonState.Pressed)
                    {
                        menuSelect = SoundManager.instance.PlaySound("MenuSelect");
                
                        hasPressedStart = true;
                        // From here on, every menu input is read only from this pad through
                        // InputState.
                        inputHandler.menuUser = (PlayerIndex)i;
                        inputHandler.menuUserSet = true;
                        break;
                    }
                }
            }
            else
            {
                // A is tested before the list branches, so it raises hasSelectedItem in the main
                // list and in both sub-lists alike.
                if (inputHandler.IsPadButtonHit(inputHandler.menuUser, PadButtons.A))
                {
                    hasSelectedItem = true;
                    menuSelect = SoundManager.instance.PlaySound("MenuSelect");
                }

                // A direction counts if its D-pad button was hit or the left stick is at least
                // half deflected. For example, a stick Y of -0.6 sets moveDown, but -0.4 does not.
                if (inputHandler.IsPadButtonHit(inputHandler.menuUser, PadButtons.DPadDown) || inputHandler.GetAnalogueStick(inputHandler.menuUser, PadButtons.LeftStick).Y <= -0.5f)
                {
                    moveDown = true;
                }
                if (inputHandler.IsPadButtonHit(inputHandler.menuUser, PadButtons.DPadLeft) || inputHandler.GetAnalogueStick(inputHandler.menuUser, PadButtons.LeftStick).X <= -0.5f)
                {
                    moveLeft = true;
                }
                if (inputHandler.IsPadButtonHit(inputHandler.menuUser, PadButtons.DPadRight) || inputHandler.GetAnalogueStick(inputHandler.menuUser, PadButtons.LeftStick).X >= 0.5f)
                {
                    moveRight = true;
                }
                if (inputHandler.IsPadButtonHit(inputHandler.menuUser, PadButtons.DPadUp) || inputHandler.GetAnalogueStick(inputHandler.menuUser, PadButtons.LeftStick).Y >= 0.5f)
                {
                    moveUp = true;
                }

                // Down is tested before up, so if both are set in the same frame only down is
                // applied.
                if (!howToPlay && !onlineMode)
                {
                    if (moveDown)
                    {
                        if (!prevMoveDown)
                        {
                            // Full game: the list runs from SetupGame down to Quit and stops at
                            // either end without wrapping.
                            if (!GameManager.instance.isInTrialMode)
                            {
                                if (currentSelection != EMenuItems.Quit)
                                {
                                    currentSelection++;
                                    menuMove = SoundManager.instance.PlaySound("MenuMove");
                                }
                            }
                            else
                            {
                                // Trial mode: the list extends to Purchase and Multiplayer is
                                // stepped over. Moving down onto Multiplayer increments once more,
                                // to the value after it, and plays only one move sound.
                                if (currentSelection != EMenuItems.Purchase)
                                {
                                    currentSelection++;
                                    if (currentSelection == EMenuItems.Multiplayer)
                                    {
                                        currentSelection++;
                                    }
                                    menuMove = SoundManager.instance.PlaySound("MenuMove");
                                }
                            }
                        }
                    }
                    else if (moveUp)
                    {
                        if (!prevMoveUp)
                        {
                            if (!GameManager.instance.isInTrialMode)
                            {
                                if (currentSelection != EMenuItems.SetupGame)
                                {
                                    currentSelection--;
                                    menuMove = SoundManager.instance.PlaySound("MenuMove");
                                }
                            }
                            else
                            {
                                // Up stops at enum value 0 here. A move that lands on Multiplayer
                                // decrements once more, so it is skipped in this direction too.
                                if (currentSelection != 0)
                                {
                                    currentSelection--;
                                    if (currentSelection == EMenuItems.Multiplayer)
                                    {
                                        currentSelection--;
                                    }
                                    menuMove = SoundManager.instance.PlaySound("MenuMove");
                                }
                            }
                        }
                    }
                }
                else if (howToPlay)
                {
                    if (moveDown)
                    {
                        if (!prevMoveDown)
                        {
                            // The How To Play list is clamped at both ends; Draw swaps the
                            // full-screen page to match the new entry.
                            if (htpSelection != HTPItems.Gameplay3)
                            {
                                htpSelection++;
                                menuMove = SoundManager.instance.PlaySound("MenuMove");
                            }
                        }
                    }
                    else if (moveUp)
                    {
                        if (!prevMoveUp)
                        {
                            if (htpSelection != HTPItems.Controls)
                            {
                                htpSelection--;
                                menuMove = SoundManager.instance.PlaySound("MenuMove");
                            }
                        }
                    }

                    // B leaves How To Play. Menu does not reset htpSelection, so the list reopens
                    // on the last page viewed.
                    if (inputHandler.IsPadButtonHit(inputHandler.menuUser, PadButtons.B))
                    {
                        howToPlay = false;
                        menuSelect = SoundManager.instance.PlaySound("MenuSelect");
                    }
                }

                else if (onlineMode)
                {
                    if (moveDown)
                    {
                        if (!prevMoveDown)
                        {
                            if (onlineSelection != OnlineItems.FindGame)
                            {
                                onlineSelection++;
                                menuMove = SoundManager.instance.PlaySound("MenuMove");
                            }
                        }
                    }
                    else if (moveUp)
                    {
                        if (!prevMoveUp)
                        {
                            if (onlineSelection != OnlineItems.HostGame)
                            {
                                onlineSelection--;
                                menuMove = SoundManager.instance.PlaySound("MenuMove");
                            }
                        }
                    }

                    // B returns to the main list; onlineSelection is kept for the next time the
                    // list opens.
                    if (inputHandler.IsPadButtonHit(inputHandler.menuUser, PadButtons.B))
                    {
                        onlineMode = false;
                        menuSelect = SoundManager.instance.PlaySound("MenuSelect");
                    }
                }

                // Saving and clearing the flags has to come after the branches above have read
                // them. The flags are rebuilt from input on the next call, and only once the menu
                // has been claimed.
                prevMoveDown = moveDown;
                prevMoveUp = moveUp;
                prevMoveLeft = moveLeft;
                prevMoveRight = moveRight;

                moveUp = false;
                moveDown = false;
                moveLeft = false;
                moveRight = false;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Needs sb to be between Begin and End. Draws the clouds, then the front image over them,
        /// then either the Press Start prompt or the active list, with the selected row in font2
        /// and red.
        /// </summary>
        public void Draw(GameTime gt, SpriteBatch sb)
        {
            // Two copies of the cloud layer, 1280 px apart. At bgPos -300 they sit at -300 and
            // 980, so the second copy fills the space the first has slid out of.
            sb.Draw(bgCloudLayer, new Vector2(bgPos, 0), Color.White);
            sb.Draw(bgCloudLayer, new Vector2(bgPos + offset, 0), Color.White);

            //draw background
            sb.Draw(bgImage, new Vector2(0, 0), Color.White);

            if (hasPressedStart)
            {
                if (!howToPlay && !onlineMode)
                {
                    if (!GameManager.instance.isInTrialMode)
                    {
                        // Every row is centred on x = 1020 by subtracting half its width, and rows
                        // are 50 px apart starting at y = 250. For example, a label 120 px wide
                        // starts at x = 960. The selected row is measured again with font2,
                        // because the cached widths belong to font.
                        Vector2 tempSize = Vector2.Zero;
                        switch (currentSelection)
                        {
                            case EMenuItems.SetupGame:

                                tempSize = font2.MeasureString("Local Game");
                                sb.DrawString(font2, "Local Game", new Vector2(1020 - (tempSize.X / 2), 250), Color.Red);
                                sb.DrawString(font, "Xbox LIVE", new Vector2(1020 - (onlineTextSize.X / 2), 300), Color.White);
                                sb.DrawString(font, "How To Play", new Vector2(1020 - (howToSize.X / 2), 350), Color.White);
                                sb.DrawString(font, "Credits", new Vector2(1020 - (creditsTextSize.X / 2), 400), Color.White);
                                sb.DrawString(font, "Quit Game", new Vector2(1020 - (quitTextSize.X / 2), 450), Color.White);

                                break;
                            case EMenuItems.Multiplayer:
                                tempSize = font2.MeasureString("Xbox LIVE");
                                sb.DrawString(font, "Local Game", new Vector2(1020 - (setupTextSize.X / 2), 250), Color.White);
                                sb.DrawString(font2, "Xbox LIVE", new Vector2(1020 - (tempSize.X / 2), 300), Color.Red);
                                sb.DrawString(font, "How To Play", new Vector2(1020 - (howToSize.X / 2), 350), Color.White);
                                sb.DrawString(font, "Credits", new Vector2(1020 - (creditsTextSize.X / 2), 400), Color.White);
                                sb.DrawString(font, "Quit Game", new Vector2(1020 - (quitTextSize.X / 2), 450), Color.White);

                                break;
                            case EMenuItems.HowToPlay:
                                tempSize = font2.MeasureString("How To Play");
                                sb.DrawString(font, "Local Game", new Vector2(1020 - (setupTextSize.X / 2), 250), Color.White);
                                sb.DrawString(font, "Xbox LIVE", new Vector2(1020 - (onlineTextSize.X / 2), 300), Color.White);
                                sb.DrawString(font2, "How To Play", new Vector2(1020 - (tempSize.X / 2), 350), Color.Red);
                                sb.DrawString(font, "Credits", new Vector2(1020 - (creditsTextSize.X / 2), 400), Color.White);
                                sb.DrawString(font, "Quit Game", new Vector2(1020 - (quitTextSize.X / 2), 450), Color.White);
                                break;
                            case EMenuItems.Credits:
                                tempSize = font2.MeasureString("Credits");
                                sb.DrawString(font, "Local Game", new Vector2(1020 - (setupTextSize.X / 2), 250), Color.White);
                                sb.DrawString(font, "Xbox LIVE", new Vector2(1020 - (onlineTextSize.X / 2), 300), Color.White);
                                sb.DrawString(font, "How To Play", new Vector2(1020 - (howToSize.X / 2), 350), Color.White);
                                sb.DrawString(font2, "Credits", new Vector2(1020 - (tempSize.X / 2), 400), Color.Red);
                                sb.DrawString(font, "Quit Game", new Vector2(1020 - (quitTextSize.X / 2), 450), Color.White);
                                break;
                            case EMenuItems.Quit:
                                tempSize = font2.MeasureString("Quit Game");
                                sb.DrawString(font, "Local Game", new Vector2(1020 - (setupTextSize.X / 2), 250), Color.White);
                                sb.DrawString(font, "Xbox LIVE", new Vector2(1020 - (onlineTextSize.X / 2), 300), Color.White);
                                sb.DrawString(font, "How To Play", new Vector2(1020 - (howToSize.X / 2), 350), Color.White);
                                sb.DrawString(font, "Credits", new Vector2(1020 - (creditsTextSize.X / 2), 400), Color.White);
                                sb.DrawString(font2, "Quit Game", new Vector2(1020 - (tempSize.X / 2), 450), Color.Red);
                                break;
                        }
                    }
                    else
                    {
                        // Trial layout: Xbox LIVE is always drawn grey, even when selected, and a
                        // sixth Purchase Game row is added at y = 500.
                        Vector2 tempSize = Vector2.Zero;
                        // Width of the Purchase Game label drawn in this layout, measured on each
                        // call.
                        Vector2 purchaseTextSize = font.MeasureString("Purchase Game");
                        switch (currentSelection)
                        {
                            case EMenuItems.SetupGame:


                                tempSize = font2.MeasureString("Local Game");
                                sb.DrawString(font2, "Local Game", new Vector2(1020 - (tempSize.X / 2), 250), Color.Red);
                                sb.DrawString(font, "Xbox LIVE", new Vector2(1020 - (onlineTextSize.X / 2), 300), Color.Gray);
                                sb.DrawString(font, "How To Play", new Vector2(1020 - (howToSize.X / 2), 350), Color.White);
                                sb.DrawString(font, "Credits", new Vector2(1020 - (creditsTextSize.X / 2), 400), Color.White);
                                sb.DrawString(font, "Quit Game", new Vector2(1020 - (quitTextSize.X / 2), 450), Color.White);
                                sb.DrawString(font, "Purchase Game", new Vector2(1020 - (purchaseTextSize.X / 2), 500), Color.White);
                                break;
                            case EMenuItems.Multiplayer:
                                tempSize = font2.MeasureString("Xbox LIVE");
                                sb.DrawString(font, "Local Game", new Vector2(1020 - (setupTextSize.X / 2), 250), Color.White);
                                sb.DrawString(font2, "Xbox LIVE", new Vector2(1020 - (tempSize.X / 2), 300), Color.Gray);
                                sb.DrawString(font, "How To Play", new Vector2(1020 - (howToSize.X / 2), 350), Color.White);
                                sb.DrawString(font, "Credits", new Vector2(1020 - (creditsTextSize.X / 2), 400), Color.White);
                                sb.DrawString(font, "Quit Game", new Vector2(1020 - (quitTextSize.X / 2), 450), Color.White);
                                sb.DrawString(font, "Purchase Game", new Vector2(1020 - (purchaseTextSize.X / 2), 500), Color.White);
                                break;
                            case EMenuItems.HowToPlay:
                                tempSize = font2.MeasureString("How To Play");
                                sb.DrawString(font, "Local Game", new Vector2(1020 - (setupTextSize.X / 2), 250), Color.White);
                                sb.DrawString(font, "Xbox LIVE", new Vector2(1020 - (onlineTextSize.X / 2), 300), Color.Gray);
                                sb.DrawString(font2, "How To Play", new Vector2(1020 - (tempSize.X / 2), 350), Color.Red);
                                sb.DrawString(font, "Credits", new Vector2(1020 - (creditsTextSize.X / 2), 400), Color.White);
                                sb.DrawString(font, "Quit Game", new Vector2(1020 - (quitTextSize.X / 2), 450), Color.White);
                                sb.DrawString(font, "Purchase Game", new Vector2(1020 - (purchaseTextSize.X / 2), 500), Color.White);
                                break;
                            case EMenuItems.Credits:
                                tempSize = font2.MeasureString("Credits");
                                sb.DrawString(font, "Local Game", new Vector2(1020 - (setupTextSize.X / 2), 250), Color.White);
                                sb.DrawString(font, "Xbox LIVE", new Vector2(1020 - (onlineTextSize.X / 2), 300), Color.Gray);
                                sb.DrawString(font, "How To Play", new Vector2(1020 - (howToSize.X / 2), 350), Color.White);
                                sb.DrawString(font2, "Credits", new Vector2(1020 - (tempSize.X / 2), 400), Color.Red);
                                sb.DrawString(font, "Quit Game", new Vector2(1020 - (quitTextSize.X / 2), 450), Color.White);
                                sb.DrawString(font, "Purchase Game", new Vector2(1020 - (purchaseTextSize.X / 2), 500), Color.White);
                                break;
                            case EMenuItems.Quit:
                                tempSize = font2.MeasureString("Quit Game");
                                sb.DrawString(font, "Local Game", new Vector2(1020 - (setupTextSize.X / 2), 250), Color.White);
                                sb.DrawString(font, "Xbox LIVE", new Vector2(1020 - (onlineTextSize.X / 2), 300), Color.Gray);
                                sb.DrawString(font, "How To Play", new Vector2(1020 - (howToSize.X / 2), 350), Color.White);
                                sb.DrawString(font, "Credits", new Vector2(1020 - (creditsTextSize.X / 2), 400), Color.White);
                                sb.DrawString(font2, "Quit Game", new Vector2(1020 - (tempSize.X / 2), 450), Color.Red);
                                sb.DrawString(font, "Purchase Game", new Vector2(1020 - (purchaseTextSize.X / 2), 500), Color.White);
                                break;
                            case EMenuItems.Purchase:
                                tempSize = font2.MeasureString("Purchase Game");
                                sb.DrawString(font, "Local Game", new Vector2(1020 - (setupTextSize.X / 2), 250), Color.White);
                                sb.DrawString(font, "Xbox LIVE", new Vector2(1020 - (onlineTextSize.X / 2), 300), Color.Gray);
                                sb.DrawString(font, "How To Play", new Vector2(1020 - (howToSize.X / 2), 350), Color.White);
                                sb.DrawString(font, "Credits", new Vector2(1020 - (creditsTextSize.X / 2), 400), Color.White);
                                sb.DrawString(font, "Quit Game", new Vector2(1020 - (quitTextSize.X / 2), 450), Color.White);
                                sb.DrawString(font2, "Purchase Game", new Vector2(1020 - (tempSize.X / 2), 500), Color.Red);
                                break;
                        }
                    }
                }

                //------------HowToPlay----------------

                else
                {
                    // How To Play: the page image for the selected entry is drawn at the origin
                    // over the menu background. The four entries are then drawn on top of it,
                    // starting at y = 300.
                    if (howToPlay)
                    {
                        Vector2 tempSize = Vector2.Zero;

                        switch (htpSelection)
                        {
                            case HTPItems.Controls:
                                sb.Draw(controls, Vector2.Zero, Color.White);
                                tempSize = font2.MeasureString("Controls");

                                sb.DrawString(font2, "Controls", new Vector2(1020 - (tempSize.X / 2), 300), Color.Red);
                                sb.DrawString(font, "Gameplay (1)", new Vector2(1020 - (gameplay1Size.X / 2), 350), Color.White);
                                sb.DrawString(font, "Gameplay (2)", new Vector2(1020 - (gameplay2Size.X / 2), 400), Color.White);
                                sb.DrawString(font, "Gameplay (3)", new Vector2(1020 - (gameplay3Size.X / 2), 450), Color.White);
                                break;
                            case HTPItems.Gameplay1:
                                sb.Draw(gameplay1, Vector2.Zero, Color.White);
                                tempSize = font2.MeasureString("Gameplay (1)");

                                sb.DrawString(font, "Controls", new Vector2(1020 - (controlsSize.X / 2), 300), Color.White);
                                sb.DrawString(font2, "Gameplay (1)", new Vector2(1020 - (tempSize.X / 2), 350), Color.Red);
                                sb.DrawString(font, "Gameplay (2)", new Vector2(1020 - (gameplay2Size.X / 2), 400), Color.White);
                                sb.DrawString(font, "Gameplay (3)", new Vector2(1020 - (gameplay3Size.X / 2), 450), Color.White);
                                break;
                            case HTPItems.Gameplay2:
                                sb.Draw(gameplay2, Vector2.Zero, Color.White);
                                tempSize = font2.MeasureString("Gameplay (2)");

                                sb.DrawString(font, "Controls", new Vector2(1020 - (controlsSize.X / 2), 300), Color.White);
                                sb.DrawString(font, "Gameplay (1)", new Vector2(1020 - (gameplay1Size.X / 2), 350), Color.White);
                                sb.DrawString(font2, "Gameplay (2)", new Vector2(1020 - (tempSize.X / 2), 400), Color.Red);
                                sb.DrawString(font, "Gameplay (3)", new Vector2(1020 - (gameplay3Size.X / 2), 450), Color.White);
                                break;

                            case HTPItems.Gameplay3:
                                sb.Draw(gameplay3, Vector2.Zero, Color.White);
                                tempSize = font2.MeasureString("Gameplay (3)");

                                sb.DrawString(font, "Controls", new Vector2(1020 - (controlsSize.X / 2), 300), Color.White);
                                sb.DrawString(font, "Gameplay (1)", new Vector2(1020 - (gameplay1Size.X / 2), 350), Color.White);
                                sb.DrawString(font, "Gameplay (2)", new Vector2(1020 - (gameplay2Size.X / 2), 400), Color.White);
                                sb.DrawString(font2, "Gameplay (3)", new Vector2(1020 - (tempSize.X / 2), 450), Color.Red);
                                break;
                        }
                    }
                    else if (onlineMode)
                    {
                        // Online list: two rows at y = 300 and y = 350, centred on x = 1020 like
                        // the main list.
                        Vector2 tempSize = Vector2.Zero;

                        switch (onlineSelection)
                        {
                            case OnlineItems.HostGame:
                                tempSize = font2.MeasureString("Host Game");

                                sb.DrawString(font2, "Host Game", new Vector2(1020 - (tempSize.X / 2), 300), Color.Red);
                                sb.DrawString(font, "Find Game", new Vector2(1020 - (findGameTextSize.X / 2), 350), Color.White);
                                
                                break;
                            case OnlineItems.FindGame:
                                tempSize = font2.MeasureString("Find Game");

                                sb.DrawString(font, "Host Game", new Vector2(1020 - (hostGameTextSize.X / 2), 300), Color.White);
                                sb.DrawString(font2, "Find Game", new Vector2(1020 - (tempSize.X / 2), 350), Color.Red);
                                
                                break;
                        }
                    }
                }
            }
            else
            {
                // Before Start, the prompt is drawn twice: first in black, shifted 2 px right and
                // down, then in red, so the black shows as a shadow. Both copies are centred by
                // subtracting half the measured size.
                Vector2 tempSize = font.MeasureString("Press Start");

                sb.DrawString(font, "Press Start", new Vector2( 1022, 362) - (tempSize / 2), Color.Black);
                sb.DrawString(font, "Press Start", new Vector2(1020, 360) - (tempSize / 2), Color.Red);
            }
        }
    }
}
