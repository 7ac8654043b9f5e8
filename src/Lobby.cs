/*
 * Runs the lobby screen where up to four gamepads join, ready up and choose a vehicle colour,
 * while one designated pad picks the arena and the AI difficulty. Each Update polls all four pads
 * through the shared InputState singleton and writes the results into shared GameManager state:
 * the player list, each player's ready flag and colour, and the difficulty. The class keeps only
 * the arena index, the scroll position and per-frame input edge flags for itself. Initialize must
 * run before any drawing, because the textures and one arena thumbnail per environment are loaded
 * there. Rendering is split into DrawBack, Draw and Draw3D, which a caller invokes for the sky,
 * the 2D panels and the player avatars.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace BalloonCars
{
    /// <summary>
    /// GameComponent has no Draw override, so only Update is driven by the framework here;
    /// DrawBack, Draw and Draw3D are plain public methods that the owner must call itself, each
    /// inside its own rendering setup.
    /// </summary>
    class Lobby : GameComponent
    {
        /// <summary>
        /// Shared input singleton; its menuUser decides which pad steers the arena, difficulty and
        /// selection, while the other input checks loop over all four pads.
        /// </summary>
        private InputState inputHandler;
        /// <summary>
        /// Kept from the constructor argument, which is also what the ContentManager below is built
        /// over.
        /// </summary>
        private GameServiceContainer services;

        /// <summary>
        /// A separate ContentManager rooted at "Content", so the lobby's assets are loaded through
        /// this manager rather than the game's own.
        /// </summary>
        private ContentManager content;

        public ContentManager Content
        {
            get { return content; }
        }
        /// <summary>
        /// Loaded from a single white pixel and stretched into rectangles, so the tint passed to
        /// Draw becomes its colour: silver for the frame and the vehicle colour for the fill.
        /// </summary>
        private Texture2D colourBox;
        private Texture2D bgImage;
        private Texture2D bgCloudLayer;
        /// <summary>
        /// Width of one sky tile in pixels. bgPos wraps back to 0 once it reaches -offset, and
        /// DrawBack draws a second copy at bgPos + offset so that the two tiles always cover the
        /// screen.
        /// </summary>
        private float offset = 1280;
        private Texture2D bgBack;
        private Texture2D colourButtons;
        private Texture2D joinImage;
        private Texture2D backdrop;

        
        private SpriteFont font;
        /// <summary>
        /// Recomputed on every Update, so the initial true only lasts until the first frame; after
        /// that it is true only when at least one player exists and every one of them is ready.
        /// </summary>
        public bool everyoneReady = true;

        /// <summary>
        /// Horizontal scroll position of the sky layer, always in the range (-offset, 0] after each
        /// Update.
        /// </summary>
        private float bgPos = 0;

        public bool startGame = false;
        /// <summary>
        /// Set to true when the menu user presses A; nothing in this class sets it back to false.
        /// </summary>
        public bool hasSelectedItem = false;

        /// <summary>
        /// Each move flag records whether that direction was requested this frame, and its prev
        /// partner holds last frame's value. An action fires only on the frame the flag turns from
        /// false to true, so a held stick or trigger moves one step instead of one step per frame.
        /// </summary>
        private bool moveDown;
        bool prevMoveDown;
        private bool moveUp;
        bool prevMoveUp;
        bool moveLeft;
        bool prevMoveLeft;
        bool moveRight;
        bool prevMoveRight;

        /// <summary>
        /// Parallel to environmentList: entry i is the thumbnail of environment i, so currentArena
        /// indexes both lists.
        /// </summary>
        private List<Texture2D> thumbnails = new List<Texture2D>();

        /// <summary>
        /// Index of the selected arena; Update keeps it between 0 and environmentList.Count - 1, or
        /// between 0 and 1 in trial mode.
        /// </summary>
        public int currentArena = 0;

        // Cue instances
        private Cue menuMove;
        private Cue menuSelect;

        /// <summary>
        /// Only gathers the input singleton and creates the content manager; no assets are loaded
        /// until Initialize.
        /// </summary>
        public Lobby(Game game, GameServiceContainer serv) : base(game)
        {
            inputHandler = InputState.instance;
            services = serv;
            content = new ContentManager(serv, "Content");
      }
        /// <summary>
        /// Loads every texture and the font, then one thumbnail per environment in list order. Draw
        /// reads thumbnails[currentArena], so the environment list must already be filled when this
        /// runs.
        /// </summary>
        public override void Initialize()
        {
            bgBack = Content.Load<Texture2D>("Menu/Lobby_Back");
            bgImage = Content.Load<Texture2D>("Menu/Lobby_Front");
            bgCloudLayer = Content.Load<Texture2D>("Menu/Lobby_Sky");
            colourButtons = Content.Load<Texture2D>("Menu/Colour_Change");
            colourBox = Content.Load<Texture2D>("EditorItems/WhitePixel");
            joinImage = content.Load<Texture2D>("Menu/Join");
            backdrop = content.Load<Texture2D>("Menu/Backdrop");

            font = Content.Load<SpriteFont>("Fonts/MenuFont");

            #region Arena Images

            // Each environment's Texture value is used as a content asset path, and the order of
            // thumbnails follows the order of environmentList.
            foreach (EnvironmentDetails currentEnv in GameManager.instance.environmentManager.environmentList)
            {
                thumbnails.Add(Content.Load<Texture2D>(currentEnv.Texture));
            }

            #endregion

            base.Initialize();
        }

        /// <summary>
        /// Per-frame lobby logic, in order: scroll the sky, handle joins, ready toggles and colour
        /// changes, recompute everyoneReady, then menu-user input for selection, player removal,
        /// arena and difficulty, and finally roll the edge flags over to the next frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // The sky moves left at 20 pixels per second; at 60 frames per second that is about
            // 0.33 pixels per frame, and a full 1280-pixel cycle takes 64 seconds.
            bgPos -= elapsedTime * 20;

            // Resetting to 0 at -offset lines the second tile up exactly where the first one
            // started, so the jump does not show as long as the texture is offset pixels wide.
            if (bgPos <= -offset)
                bgPos = 0;

            // These run before everyoneReady is computed, so a join or ready toggle made this
            // frame already counts in this frame's result.
            CheckForNewPlayers();
            CheckPlayersReady();

            CheckPlayerOptions();

            // Starts optimistic and clears on the first player who is not ready. Example: two
            // players, one ready, gives false; an empty lobby is forced to false so the game
            // cannot count as ready with nobody in it.
            everyoneReady = true;
            if (GameManager.instance.playerList.Count > 0)
            {
                foreach (Player currentPlayer in GameManager.instance.playerList)
                {
                    if (!currentPlayer.isReady)
                    {
                        everyoneReady = false;
                    }
                }
            }
            else
            {
                everyoneReady = false;
            }

            // A from the menu user marks a selection. CheckForNewPlayers also reacts to A, but
            // only on pads that have no player yet.
            if (inputHandler.IsPadButtonHit(inputHandler.menuUser, PadButtons.A))
            {
                hasSelectedItem = true;
            }


            /*
             * Remove player when pressing B
             * DPad Left moves left
             * DPad Right moves right
             * LeftStick moves from left and right
             * RightTrigger moves down
             * LeftTrigger moves up
             */
            for (PlayerIndex playerIndex = PlayerIndex.One; playerIndex <= PlayerIndex.Four; playerIndex++)
            {
                // Any pad except the menu user's can leave with B, so the lobby leader cannot be
                // removed this way.
                if (inputHandler.IsPadButtonHit(playerIndex, PadButtons.B))
                {
                    if (playerIndex != inputHandler.menuUser)
                    {
                        GameManager.instance.RemovePlayer(playerIndex);
                    }
                }
            }

            // The D-pad counts only when it is hit, but the stick counts on every frame it is held
            // past -0.5; the false-to-true check below turns either one into a single step.
            if ((inputHandler.IsPadButtonHit(inputHandler.menuUser, PadButtons.DPadLeft))
                || (inputHandler.GetAnalogueStick(inputHandler.menuUser, PadButtons.LeftStick).X <= -0.5))
            {
                moveLeft = true;
            }

            if ((inputHandler.IsPadButtonHit(inputHandler.menuUser, PadButtons.DPadRight))
                || (inputHandler.GetAnalogueStick(inputHandler.menuUser, PadButtons.LeftStick).X >= 0.5))
            {
                moveRight = true;
            }

            // Because of the else-if, left wins when left and right are both requested in the same
            // frame.
            if ((moveLeft) && (!prevMoveLeft))
            {
                if (currentArena > 0)
                {
                    currentArena--;
                    menuMove = SoundManager.instance.PlaySound("MenuMove");
                }
            }
            else if ((moveRight) && (!prevMoveRight))
            {
                // In trial mode the index is capped at 1, so only the first two arenas can be
                // chosen. Example: from 1, pressing right does nothing and plays no sound.
                if (!GameManager.instance.isInTrialMode)
                {
                    // The full version allows up to the last index. Example: with 5 environments,
                    // right steps 0→1→…→4 and then stops at 4 without a sound.
                    if (currentArena < GameManager.instance.environmentManager.environmentList.Count - 1)
                    {
                        currentArena++;
                        menuMove = SoundManager.instance.PlaySound("MenuMove");
                    }
                }

                else
                {
                    if (currentArena < 1)
                    {
                        currentArena++;
                        menuMove = SoundManager.instance.PlaySound("MenuMove");
                    }
                }
            }


            // Triggers are analogue, so a press has to pass 0.9 to count; like the stick, this
            // stays true while held and relies on the edge check.
            if (inputHandler.GetAnalogueTriggers(inputHandler.menuUser, PadButtons.RightTrigger) > 0.9f)
            {
                moveDown = true;
            }

            if (inputHandler.GetAnalogueTriggers(inputHandler.menuUser, PadButtons.LeftTrigger) > 0.9f)
            {
                moveUp = true;
            }

            // Down cycles forward through the difficulties and wraps from Extreme back to Easy.
            // The ++ steps the enum's underlying value, so this assumes Easy is lowest, Extreme is
            // highest and there are no gaps between them.
            if ((moveDown) && (!prevMoveDown))
            {
                if (GameManager.instance.difficulty == AIDifficulty.Extreme)
                {
                    GameManager.instance.difficulty = AIDifficulty.Easy;
                }
                else
                {
                    GameManager.instance.difficulty++;
                }

                menuMove = SoundManager.instance.PlaySound("MenuMove");
            }

            // Up cycles the other way, wrapping from Easy to Extreme. Both triggers past 0.9 on
            // the same frame step forward and then back, leaving the difficulty unchanged but
            // playing two sounds.
            if ((moveUp) && (!prevMoveUp))
            {
                if (GameManager.instance.difficulty == AIDifficulty.Easy)
                {
                    GameManager.instance.difficulty = AIDifficulty.Extreme;
                }
                else
                {
                    GameManager.instance.difficulty--;
                }

                menuMove = SoundManager.instance.PlaySound("MenuMove");
            }

            // Saving this frame's flags and then clearing them means next frame's flags reflect
            // only next frame's input, which is what the edge checks compare against.
            prevMoveDown = moveDown;
            prevMoveUp = moveUp;
            prevMoveLeft = moveLeft;
            prevMoveRight = moveRight;

            moveUp = false;
            moveDown = false;
            moveLeft = false;
            moveRight = false;

            base.Update(gameTime);
        }

        /// <summary>
        /// For every pad that has a player, RB steps the colour forward (wrapping Pink→Black) and
        /// LB steps it back (wrapping Black→Pink); the new enum value is then mapped to an XNA
        /// Color on the vehicle. The wraps assume Black and Pink are the lowest and highest
        /// UsableColour values. A value that has no case in the switch leaves actualColour
        /// unchanged.
        /// </summary>
        public void CheckPlayerOptions()
        {

            /*
            * change colours using
            * rb - moves colour down the list ie. 1 to 2 etc.
            * lb - moves colour up the list
            */
            for (PlayerIndex playerIndex = PlayerIndex.One; playerIndex <= PlayerIndex.Four; playerIndex++)
            {
                if ((GameManager.instance.PlayerExists(playerIndex)))
                {
                    if (inputHandler.IsPadButtonHit(playerIndex, PadButtons.RB))
                    {
                        if (GameManager.instance.GetPlayer(playerIndex).playerColour == UsableColour.Pink)
                        {
                            GameManager.instance.GetPlayer(playerIndex).playerColour = UsableColour.Black;
                        }
                        else
                        {
                            GameManager.instance.GetPlayer(playerIndex).playerColour++;
                        }

                        menuMove = SoundManager.instance.PlaySound("MenuMove");

                        // This mapping is repeated for LB below; adding or changing a colour means
                        // editing both switches the same way, or the two buttons would give
                        // different vehicle colours for the same enum value.
                        switch (GameManager.instance.GetPlayer(playerIndex).playerColour)
                        {
                            case UsableColour.Black:
                                {
                                    GameManager.instance.GetPlayer(playerIndex).vehicle.actualColour = Color.Black;
                                    break;
                                }

                            case UsableColour.DarkBlue:
                                {
                                    GameManager.instance.GetPlayer(playerIndex).vehicle.actualColour = Color.DarkBlue;
                                    break;
                                }

                            case UsableColour.Green:
                                {
                                    GameManager.instance.GetPlayer(playerIndex).vehicle.actualColour = Color.Green;
                                    break;
                                }

                            case UsableColour.LightBlue:
                                {
                                    GameManager.instance.GetPlayer(playerIndex).vehicle.actualColour = Color.LightBlue;
                                    break;
                                }

                            case UsableColour.Orange:
                                {
                                    GameManager.instance.GetPlayer(playerIndex).vehicle.actualColour = Color.Orange;
                                    break;
                                }

                            case UsableColour.Pink:
                                {
                                    GameManager.instance.GetPlayer(playerIndex).vehicle.actualColour = Color.Pink;
                                    break;
                                }

                            case UsableColour.Purple:
                                {
                                    GameManager.instance.GetPlayer(playerIndex).vehicle.actualColour = Color.Purple;
                                    break;
                                }

                            case UsableColour.Red:
                                {
                                    GameManager.instance.GetPlayer(playerIndex).vehicle.actualColour = Color.Red;
                                    break;
                                }

                            case UsableColour.White:
                                {
                                    GameManager.instance.GetPlayer(playerIndex).vehicle.actualColour = Color.White;
                                    break;
                                }

                            case UsableColour.Yellow:
                                {
                                    GameManager.instance.GetPlayer(playerIndex).vehicle.actualColour = Color.Yellow;
                                    break;
                                }
                        }
                    }

                    // If RB and LB are both hit on the same frame, the colour steps forward and
                    // then back, ending where it started, and two sounds play.
                    if (inputHandler.IsPadButtonHit(playerIndex, PadButtons.LB))
                    {
                        if (GameManager.instance.GetPlayer(playerIndex).playerColour == UsableColour.Black)
                        {
                            GameManager.instance.GetPlayer(playerIndex).playerColour = UsableColour.Pink;
                        }
                        else
                        {
                            GameManager.instance.GetPlayer(playerIndex).playerColour--;
                        }

                        menuMove = SoundManager.instance.PlaySound("MenuMove");

                        switch (GameManager.instance.GetPlayer(playerIndex).playerColour)
                        {
                            case UsableColour.Black:
                                {
                                    GameManager.instance.GetPlayer(playerIndex).vehicle.actualColour = Color.Black;
                                    break;
                                }

                            case UsableColour.DarkBlue:
                                {
                                    GameManager.instance.GetPlayer(playerIndex).vehicle.actualColour = Color.DarkBlue;
                                    break;
                                }

                            case UsableColour.Green:
                                {
                                    GameManager.instance.GetPlayer(playerIndex).vehicle.actualColour = Color.Green;
                                    break;
                                }

                            case UsableColour.LightBlue:
                                {
                                    GameManager.instance.GetPlayer(playerIndex).vehicle.actualColour = Color.LightBlue;
                                    break;
                                }

                            case UsableColour.Orange:
                                {
                                    GameManager.instance.GetPlayer(playerIndex).vehicle.actualColour = Color.Orange;
                                    break;
                                }

                            case UsableColour.Pink:
                                {
                                    GameManager.instance.GetPlayer(playerIndex).vehicle.actualColour = Color.Pink;
                                    break;
                                }

                            case UsableColour.Purple:
                                {
                                    GameManager.instance.GetPlayer(playerIndex).vehicle.actualColour = Color.Purple;
                                    break;
                                }

                            case UsableColour.Red:
                                {
                                    GameManager.instance.GetPlayer(playerIndex).vehicle.actualColour = Color.Red;
                                    break;
                                }

                            case UsableColour.White:
                                {
                                    GameManager.instance.GetPlayer(playerIndex).vehicle.actualColour = Color.White;
                                    break;
                                }

                            case UsableColour.Yellow:
                                {
                                    GameManager.instance.GetPlayer(playerIndex).vehicle.actualColour = Color.Yellow;
                                    break;
                                }
                        }
                    }
                }
            }
        }
     
        /// <summary>
        /// Handles joining. Each path returns after the first pad that pressed A without having a
        /// player, so at most one join, sign-in prompt or lock message happens per frame, and a
        /// lower PlayerIndex is served first.
        /// </summary>
        public void CheckForNewPlayers()
        {

            for (PlayerIndex playerIndex = PlayerIndex.One; playerIndex <= PlayerIndex.Four; playerIndex++)
            {
                if (!GameManager.instance.isInTrialMode)
                {
                    if ((!GameManager.instance.PlayerExists(playerIndex)) && (inputHandler.IsPadButtonHit(playerIndex, PadButtons.A)))
                    {
                        // A pad with no signed-in profile opens the sign-in guide, for up to four
                        // profiles, and is not added; once signed in, pressing A again adds the
                        // player.
                        if (Gamer.SignedInGamers[playerIndex] == null)
                        {
                            Guide.ShowSignIn(4, false);
                            return;
                        }
                        GameManager.instance.AddPlayer(playerIndex);
                        return;
                    }
                }
                else
                {
                    // Trial mode with an empty lobby: an unsigned pad gets a one-profile sign-in
                    // prompt, and this branch returns without adding a player.
                    if (GameManager.instance.playerList.Count == 0)
                    {
                        if ((!GameManager.instance.PlayerExists(playerIndex)) && (inputHandler.IsPadButtonHit(playerIndex, PadButtons.A)))
                        {
                            if (Gamer.SignedInGamers[playerIndex] == null)
                            {
                                Guide.ShowSignIn(1, false);
                            }
                            return;
                        }
                    }
                    else
                    {
                        // Trial mode with someone already joined: any other pad pressing A gets
                        // the locked message instead of joining.
                        if ((!GameManager.instance.PlayerExists(playerIndex)) && (inputHandler.IsPadButtonHit(playerIndex, PadButtons.A)) && (!GameManager.instance.PlayerExists(playerIndex)))
                        {
                            // Checking Guide.IsVisible first keeps repeated presses from opening a
                            // message box while the Guide is already on screen. The null callback
                            // means the result of the box is not used.
                            if (!Guide.IsVisible)
                            {
                                Guide.BeginShowMessageBox(playerIndex, "Locked",
                                                            "Multiplayer is locked in trial mode.  To enable multiplayer games, please purchase the full version.",
                                                            new string[] { "OK" }, 0, MessageBoxIcon.Warning, null, null);
                            }
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// X flips the ready flag of an existing player, so each press alternates between ready and
        /// not ready; pads without a player are ignored.
        /// </summary>
        public void CheckPlayersReady()
        {
            for (PlayerIndex playerIndex = PlayerIndex.One; playerIndex <= PlayerIndex.Four; playerIndex++)
            {
                if ((inputHandler.IsPadButtonHit(playerIndex, PadButtons.X)) && (GameManager.instance.PlayerExists(playerIndex)))
                {
                    GameManager.instance.GetPlayer(playerIndex).isReady = !GameManager.instance.GetPlayer(playerIndex).isReady;
                    menuSelect = SoundManager.instance.PlaySound("MenuSelect");
                }
            }
        }

        /// <summary>
        /// The two sky copies sit exactly one offset apart so they cover the screen wherever bgPos
        /// is. The static back layer is drawn after them so that it appears in front, assuming the
        /// batch draws in call order.
        /// </summary>
        public void DrawBack(SpriteBatch sb)
        {
            sb.Draw(bgCloudLayer, new Vector2(bgPos, 0), Color.White);
            sb.Draw(bgCloudLayer, new Vector2(bgPos + offset, 0), Color.White);
            sb.Draw(bgBack, new Vector2(0, 0), Color.White);
        }

        /// <summary>
        /// Draws the static foreground and four join images, then covers the slot of each human
        /// player with a backdrop showing leader tag, gamertag, picture, colour and ready status.
        /// Slots follow PlayerIndex: One top-left, Two top-right, Three bottom-left, Four
        /// bottom-right. The arena and difficulty are drawn last.
        /// </summary>
        public void Draw(GameTime gt, SpriteBatch sb)
        {
            sb.Draw(bgImage, new Vector2(0, 0), Color.White);
            Vector2 gamerTag = Vector2.Zero;
            Vector2 ready = Vector2.Zero;
            Vector2 notReady = Vector2.Zero;
            Vector2 status = Vector2.Zero;

            // general strings that are drawn within backdrop only
            Vector2 leader = font.MeasureString("Lobby Leader");
            Vector2 pCol = font.MeasureString("Player Colour:");

            ready = font.MeasureString("READY");
            notReady = font.MeasureString("NOT READY");
            status = font.MeasureString("Status:");

            // Each join image is centred on a slot centre, for example (342, 212) for slot One, by
            // subtracting half its size using integer division; a joined player's backdrop later
            // covers it.
            sb.Draw(joinImage, new Vector2(342 - (joinImage.Width / 2), 212 - (joinImage.Height / 2)), Color.White);
            sb.Draw(joinImage, new Vector2(855 - (joinImage.Width / 2), 210 - (joinImage.Height / 2)), Color.White);
            sb.Draw(joinImage, new Vector2(340 - (joinImage.Width / 2), 415 - (joinImage.Height / 2)), Color.White);
            sb.Draw(joinImage, new Vector2(855 - (joinImage.Width / 2), 415 - (joinImage.Height / 2)), Color.White);

            for (int i = 0; i < GameManager.instance.playerList.Count; i++)
            {
                Player p = GameManager.instance.playerList[i];

                // AI-controlled players get no panel, so their gamer and gamerPic are never read
                // here.
                if (!p.isAIControlled)
                {
                    // Measured once per player before the slot branches, then used to centre that
                    // player's gamertag.
                    gamerTag = font.MeasureString(p.gamer.Gamertag);

                    if (p.playerIndex == PlayerIndex.One)
                        {
                            sb.Draw(backdrop, new Vector2(342 - (backdrop.Width / 2), 212 - (backdrop.Height / 2)), Color.White);

                            if (inputHandler.menuUser == PlayerIndex.One)
                            {
                                sb.DrawString(font, "Lobby Leader", new Vector2(340 - leader.X / 2, 140), Color.Black);
                            }

                            // gamertag
                            sb.DrawString(font, p.gamer.Gamertag, new Vector2(340 - gamerTag.X / 2, 170), Color.Black);
                            
                            //gamer pic
                            sb.Draw(p.gamerPic, new Vector2(308, 200), Color.White);

                            // player colour
                            sb.DrawString(font, "Player Colour:", new Vector2(513 - pCol.X / 2, 140), Color.Black);
                            // The 104×54 silver rectangle sits 2 pixels out from the 100×50 colour
                            // fill on every side (461+2=463, 168+2=170, 104−4=100), giving a
                            // 2-pixel frame.
                            sb.Draw(colourBox, new Rectangle(461, 168, 104, 54), Color.Silver);
                            sb.Draw(colourBox, new Rectangle(463, 170, 100, 50), p.vehicle.actualColour);

                            sb.Draw(colourButtons, new Vector2(513 - (colourButtons.Width / 2), 195 - (colourButtons.Height / 2)), Color.White);


                            sb.DrawString(font, "Status:", new Vector2(513 - status.X / 2, 240), Color.Black);

                            if (p.isReady)
                            {
                                sb.DrawString(font, "READY", new Vector2(513 - ready.X / 2, 258), Color.Green);
                            }
                            else
                            {
                                sb.DrawString(font, "NOT READY", new Vector2(513 - notReady.X / 2, 258), Color.Red);
                            }
                        }

                        // Same layout as slot One shifted right: the text columns move from 340
                        // and 513 to 855 and 1030, the picture moves from 308 to 823, and the
                        // colour boxes move by 517 pixels.
                        if (p.playerIndex == PlayerIndex.Two)
                        {
                            sb.Draw(backdrop, new Vector2(858 - (backdrop.Width / 2), 212 - (backdrop.Height / 2)), Color.White);

                            if (inputHandler.menuUser == PlayerIndex.Two)
                            {
                                sb.DrawString(font, "Lobby Leader", new Vector2(855 - leader.X / 2, 140), Color.Black);
                            }

                            // gamertag
                            sb.DrawString(font, p.gamer.Gamertag, new Vector2(855 - gamerTag.X / 2, 170), Color.Black);

                            // gamer pic
                            sb.Draw(p.gamerPic, new Vector2(823, 200), Color.White);

                            // player colour
                            sb.DrawString(font, "Player Colour:", new Vector2(1030 - pCol.X / 2, 140), Color.Black);
                            sb.Draw(colourBox, new Rectangle(978, 168, 104, 54), Color.Silver);
                            sb.Draw(colourBox, new Rectangle(980, 170, 100, 50), p.vehicle.actualColour);
                            sb.Draw(colourButtons, new Vector2(1030 - (colourButtons.Width / 2), 195 - (colourButtons.Height / 2)), Color.White);

                            sb.DrawString(font, "Status:", new Vector2(1030 - status.X / 2, 240), Color.Black);

                            if (p.isReady)
                            {
                                sb.DrawString(font, "READY", new Vector2(1030 - ready.X / 2, 258), Color.Green);
                            }
                            else
                            {
                                sb.DrawString(font, "NOT READY", new Vector2(1030 - notReady.X / 2, 258), Color.Red);
                            }
                        }

                        // Same layout as slot One moved 200 pixels down: the text rows go from
                        // 140/170/240/258 to 340/370/440/458, and the boxes and picture follow.
                        if (p.playerIndex == PlayerIndex.Three)
                        {
                             sb.Draw(backdrop, new Vector2(342 - (backdrop.Width / 2), 416 - (backdrop.Height / 2)), Color.White);

                            if (inputHandler.menuUser == PlayerIndex.Three)
                            {
                                sb.DrawString(font, "Lobby Leader", new Vector2(340 - leader.X / 2, 340), Color.Black);
                            }

                            // gamertag
                            sb.DrawString(font, p.gamer.Gamertag, new Vector2(340 - gamerTag.X / 2, 370), Color.Black);

                            // gamer pic
                            sb.Draw(p.gamerPic, new Vector2(308, 400), Color.White);

                            // player colour
                            sb.DrawString(font, "Player Colour:", new Vector2(513 - pCol.X / 2, 340), Color.Black);
                            sb.Draw(colourBox, new Rectangle(461, 368, 104, 54), Color.Silver);
                            sb.Draw(colourBox, new Rectangle(463, 370, 100, 50), p.vehicle.actualColour);
                            sb.Draw(colourButtons, new Vector2(513 - (colourButtons.Width / 2), 395 - (colourButtons.Height / 2)), Color.White);

                            sb.DrawString(font, "Status:", new Vector2(513 - status.X / 2, 440), Color.Black);

                            if (p.isReady)
                            {
                                sb.DrawString(font, "READY", new Vector2(513 - ready.X / 2, 458), Color.Green);
                            }
                            else
                            {
                                sb.DrawString(font, "NOT READY", new Vector2(513 - notReady.X / 2, 458), Color.Red);
                            }
                        }

                        // Combines both shifts: slot Two's columns with slot Three's rows.
                        if (p.playerIndex == PlayerIndex.Four)
                        {
                            sb.Draw(backdrop, new Vector2(858 - (backdrop.Width / 2), 416 - (backdrop.Height / 2)), Color.White);

                            if (inputHandler.menuUser == PlayerIndex.Four)
                            {
                                sb.DrawString(font, "Lobby Leader", new Vector2(855 - leader.X / 2, 340), Color.Black);
                            }

                            // gamertag
                            sb.DrawString(font, p.gamer.Gamertag, new Vector2(855 - gamerTag.X / 2, 370), Color.Black);

                            // gamer pic
                            sb.Draw(p.gamerPic, new Vector2(823, 400), Color.White);

                            // player colour
                            sb.DrawString(font, "Player Colour:", new Vector2(1030 - pCol.X / 2, 340), Color.Black);
                            sb.Draw(colourBox, new Rectangle(978, 368, 104, 54), Color.Silver);
                            sb.Draw(colourBox, new Rectangle(980, 370, 100, 50), p.vehicle.actualColour);
                            sb.Draw(colourButtons, new Vector2(1030 - (colourButtons.Width / 2), 395 - (colourButtons.Height / 2)), Color.White);

                            sb.DrawString(font, "Status:", new Vector2(1030 - status.X / 2, 440), Color.Black);

                            if (p.isReady)
                            {
                                sb.DrawString(font, "READY", new Vector2(1030 - ready.X / 2, 458), Color.Green);
                            }
                            else
                            {
                                sb.DrawString(font, "NOT READY", new Vector2(1030 - notReady.X / 2, 458), Color.Red);
                            }
                        }
                    }
            }

            // Both strings are centred on fixed points by subtracting half their measured size.
            // currentArena must be a valid index into both environmentList and thumbnails, which
            // Update's bounds keep true as long as both lists have the same length.
            Vector2 aiDiff = font.MeasureString(GameManager.instance.difficulty.ToString());
            Vector2 arena = font.MeasureString(GameManager.instance.environmentManager.environmentList[currentArena].Name);

            // The thumbnail is placed by its top-left corner at (267, 534), not centred like the
            // text beside it.
            sb.Draw(thumbnails[currentArena], new Vector2(267, 534), Color.White);
            sb.DrawString(font, GameManager.instance.environmentManager.environmentList[currentArena].Name, new Vector2(540, 584) - arena / 2, Color.White);
            sb.DrawString(font, GameManager.instance.difficulty.ToString(), new Vector2(1013, 607) - aiDiff/2, Color.White);
        }

        /// <summary>
        /// Draws every player's avatar, AI players included, using a 45° field-of-view projection
        /// (near 1, far 1000) and a camera at z = −3 looking at the origin with Y up. Each avatar's
        /// menu animation is advanced here, inside the draw call, so it moves on by one step each
        /// time this method runs.
        /// </summary>
        public void Draw3D(GameTime gt)
        {
            

            for (int i = 0; i < GameManager.instance.playerList.Count; i++)
            {
                Player p = GameManager.instance.playerList[i];
                // The aspect ratio is fixed at 1280/720 ≈ 1.778; the projection and view matrices
                // are the same for every player.
                float aspect = 1280f/720f;
                Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspect, 1f, 1000f);
                Matrix view = Matrix.CreateLookAt(new Vector3(0, 0, -3), new Vector3(0, 0, 0),new Vector3(0,1,0));
                p.avatar.UpdateMenu(gt);
                p.avatar.DrawMenu(view, projection);
            }
            
        }
    }
}
