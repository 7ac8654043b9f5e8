/*
 * Runs the online lobby screen: it loads its art and one thumbnail per environment, and it reads
 * pads each frame so players can sign in, join the network session, toggle ready, cycle their
 * vehicle colour, and (host only) step through maps. Update scrolls the sky and handles all input.
 * DrawBack, Draw and Draw3D then render the sky, the player panels with the map preview, and the
 * avatars. Most shared state lives in NetworkManager.instance (the session and currentMap) and in
 * GameManager's environment list. The drawing methods rely on the textures and font that
 * Initialize loads, so Initialize must run before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace BalloonCars
{
    /// <summary>
    /// A GameComponent, so it gets the Update override. DrawBack, Draw and Draw3D are plain public
    /// methods rather than overrides, so they run only when other code calls them; the two sprite
    /// methods also need a SpriteBatch that has already had Begin called.
    /// </summary>
    class OnlineLobby : GameComponent
    {

        /// <summary>
        /// The shared InputState singleton. Every pad check below goes through it and is keyed by
        /// PlayerIndex.
        /// </summary>
        InputState inputHandler;
        GameServiceContainer services;
        /// <summary>
        /// A private ContentManager built from the service container passed to the constructor.
        /// Every lobby asset is loaded through it, so they live and unload with this manager rather
        /// than the game's own.
        /// </summary>
        ContentManager content;
        public ContentManager Content { get { return content; } }

        Texture2D colourBox;
        Texture2D bgImage;
        Texture2D bgCloudLayer;
        Texture2D bgBack;
        Texture2D colourButtons;
        Texture2D joinImage;
        Texture2D backdrop;
        SpriteFont font;

        /// <summary>
        /// Horizontal position of the sky layer in pixels. Update moves it left and wraps it, so it
        /// stays between -offset and 0.
        /// </summary>
        private float bgPos;
        float offset = 1280;

        /// <summary>
        /// Edge-detection flags for map selection. moveLeft and moveRight are set during the
        /// current frame's pad loop, and the prev values hold last frame's result. The map
        /// therefore changes only when a flag goes from false to true, so a held stick moves one
        /// map per push instead of one per frame.
        /// </summary>
        bool moveLeft, prevMoveLeft, moveRight, prevMoveRight;
        #region thumbnails
        /// <summary>
        /// Parallel to environmentList and filled in the same order, so thumbnails[k] is the
        /// preview for environment k. Both lists are indexed by NetworkManager.instance.currentMap.
        /// </summary>
        List<Texture2D> thumbnails = new List<Texture2D>();
        #endregion

        /// <summary>
        /// Holds the Cue returned by the most recent map-move sound.
        /// </summary>
        Cue menuMove;


        public OnlineLobby(Game game, GameServiceContainer serv)
            : base(game)
        {
            inputHandler = InputState.instance;

            services = serv;
            // The content root is "Content", so asset names below such as "Menu/Join" are relative
            // to that folder.
            content = new ContentManager(serv, "Content");
        }

        public override void Initialize()
        {
            // All textures and the font are loaded once here; Draw and DrawBack read these fields
            // without null checks.
            bgBack = Content.Load<Texture2D>("Menu/Lobby_Back");
            bgImage = Content.Load<Texture2D>("Menu/Lobby_Online");
            bgCloudLayer = Content.Load<Texture2D>("Menu/Lobby_Sky");
            colourButtons = Content.Load<Texture2D>("Menu/Colour_Change");
            colourBox = Content.Load<Texture2D>("EditorItems/WhitePixel");
            joinImage = content.Load<Texture2D>("Menu/Join");
            backdrop = content.Load<Texture2D>("Menu/Backdrop");
            font = Content.Load<SpriteFont>("Fonts/MenuFont");

            #region load thumbnails
            // One thumbnail per environment, in list order. The environment list is read only
            // here, so entries added to it after Initialize would have no matching thumbnail.
            foreach (EnvironmentDetails ed in GameManager.instance.environmentManager.environmentList)
            {
                thumbnails.Add(Content.Load<Texture2D>(ed.Texture));
            }
            #endregion

            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // elapsed is measured in seconds, so the scroll speed below is frame-rate independent.
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // The sky moves 20 pixels per second. With offset at 1280, one full loop takes 1280 /
            // 20 = 64 seconds, and at 60 fps each frame moves it about 0.33 pixels.
            bgPos -= elapsed * 20;

            // offset is the width of one sky tile. The second copy drawn at bgPos + offset covers
            // the gap, so resetting here gives a seamless loop.
            if (bgPos <= -offset)
            {
                bgPos = 0;
            }

            // Colour changes are handled first, only for pads already in the session, before the
            // join and ready logic below.
            CheckPlayerOptions();

            // Walks pads One to Four by incrementing the PlayerIndex enum.
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                if (!NetworkManager.instance.PlayerExistsInSession(i))
                {
                    // A pad with no signed-in profile can only open the sign-in guide with A. Here
                    // it asks for two panes and online-capable profiles only.
                    if (Gamer.SignedInGamers[i] == null)
                    {
                        if (inputHandler.IsPadButtonHit(i, PadButtons.A))
                        {
                            Guide.ShowSignIn(2, true);
                        }
                    }
                    else
                    {

                        // A signed-in pad joins with A, but only if its profile is allowed online
                        // sessions.
                        if (inputHandler.IsPadButtonHit(i, PadButtons.A) && Gamer.SignedInGamers[i].Privileges.AllowOnlineSessions == true)
                        {
                            if (!NetworkManager.instance.PlayerExistsInSession(i))
                            {
                                // Caps the session at four gamers in total and two local gamers on
                                // this machine. For example, with two local gamers already joined,
                                // a third pad's A press does nothing.
                                if (NetworkManager.instance.networkSession.AllGamers.Count < 4 &&
                                    NetworkManager.instance.networkSession.LocalGamers.Count < 2)
                                {
                                    NetworkManager.instance.networkSession.AddLocalGamer(Gamer.SignedInGamers[i]);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // X toggles this pad's ready flag on its own local network gamer.
                    if (inputHandler.IsPadButtonHit(i, PadButtons.X))
                    {
                        NetworkManager.instance.GetLocalNetworkGamer(i).IsReady = !NetworkManager.instance.GetLocalNetworkGamer(i).IsReady;
                    }

                    // Only a pad whose gamer is host can raise the move flags, using the D-pad or
                    // the left stick pushed past half travel (-0.5 or 0.5). Several host pads
                    // feeding the same flags still give one move per frame.
                    if (NetworkManager.instance.GetLocalNetworkGamer(i).IsHost == true)
                    {
                        if (inputHandler.IsPadButtonHit(i, PadButtons.DPadLeft) || inputHandler.GetAnalogueStick(i, PadButtons.LeftStick).X <= -0.5)
                        {
                            moveLeft = true;
                        }
                        if (inputHandler.IsPadButtonHit(i, PadButtons.DPadRight) || inputHandler.GetAnalogueStick(i, PadButtons.LeftStick).X >= 0.5)
                        {
                            moveRight = true;
                        }
                    }
                }


            }

            // Acts only on a rising edge. Because of the else, left wins if both flags rose in the
            // same frame.
            if (moveLeft == true && moveLeft != prevMoveLeft)
            {
                // Clamps at the first map, so a left push at index 0 is ignored.
                if (NetworkManager.instance.currentMap > 0)
                {
                    NetworkManager.instance.currentMap--;
                    NetworkManager.instance.MapChange(NetworkManager.instance.currentMap);
                    menuMove = SoundManager.instance.PlaySound("MenuMove");
                }
            }
            else if (moveRight == true && moveRight != prevMoveRight)
            {
                // Clamps at the last map. For example, with three environments and currentMap at
                // 2, a right push does nothing.
                if (NetworkManager.instance.currentMap < GameManager.instance.environmentManager.environmentList.Count - 1)
                {
                    NetworkManager.instance.currentMap++;
                    NetworkManager.instance.MapChange(NetworkManager.instance.currentMap);
                    menuMove = SoundManager.instance.PlaySound("MenuMove");
                }
            }

            // Remember this frame's flags for edge detection, then clear them. The flags are only
            // ever set to true inside the loop, so without this reset they would stay true
            // forever.
            prevMoveLeft = moveLeft;
            prevMoveRight = moveRight;

            moveLeft = false;
            moveRight = false;

            base.Update(gameTime);
        }

        #region changeColours
        /// <summary>
        /// RB steps a joined pad's colour forward and LB steps it back. The wrap treats Black as
        /// the first UsableColour and Pink as the last, so the ++ and -- steps stay on named values
        /// only if the enum is declared in that order. After each step the new colour is sent and
        /// copied into the vehicle's actualColour.
        /// </summary>
        public void CheckPlayerOptions()
        {
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                if (NetworkManager.instance.PlayerExistsInSession(i))
                {
                    if (inputHandler.IsPadButtonHit(i, PadButtons.RB))
                    {
                        // Wrap forward: Pink goes to Black, and any other colour moves to the next
                        // enum value.
                        if (NetworkManager.instance.GetGamerInSession(i).playerColour == UsableColour.Pink)
                        {
                            NetworkManager.instance.GetGamerInSession(i).playerColour = UsableColour.Black;
                        }
                        else
                        {
                            NetworkManager.instance.GetGamerInSession(i).playerColour++;
                        }

                        // Sends the lobby controls for this pad's local network gamer once
                        // playerColour has changed.
                        NetworkManager.instance.SendLobbyControls(NetworkManager.instance.GetLocalNetworkGamer(i));

                        #region assign colour
                        // Translates the enum to an XNA Color on the vehicle, which Draw uses for
                        // the swatch. A value with no case here leaves actualColour as it was.
                        switch (NetworkManager.instance.GetGamerInSession(i).playerColour)
                        {
                            case UsableColour.Black:
                                NetworkManager.instance.GetGamerInSession(i).vehicle.actualColour = Color.Black;
                                break;
                            case UsableColour.DarkBlue:
                                NetworkManager.instance.GetGamerInSession(i).vehicle.actualColour = Color.DarkBlue;
                                break;
                            case UsableColour.Green:
                                NetworkManager.instance.GetGamerInSession(i).vehicle.actualColour = Color.Green;
                                break;

                            case UsableColour.LightBlue:
                                NetworkManager.instance.GetGamerInSession(i).vehicle.actualColour = Color.LightBlue;
                                break;

                            case UsableColour.Orange:
                                NetworkManager.instance.GetGamerInSession(i).vehicle.actualColour = Color.Orange;
                                break;
                            case UsableColour.Pink:
                                NetworkManager.instance.GetGamerInSession(i).vehicle.actualColour = Color.Pink;
                                break;

                            case UsableColour.Purple:
                                NetworkManager.instance.GetGamerInSession(i).vehicle.actualColour = Color.Purple;
                                break;
                            case UsableColour.Red:
                                NetworkManager.instance.GetGamerInSession(i).vehicle.actualColour = Color.Red;
                                break;

                            case UsableColour.White:
                                NetworkManager.instance.GetGamerInSession(i).vehicle.actualColour = Color.White;
                                break;
                            case UsableColour.Yellow:
                                NetworkManager.instance.GetGamerInSession(i).vehicle.actualColour = Color.Yellow;
                                break;
                        }
                        #endregion
                    }

                    if (inputHandler.IsPadButtonHit(i, PadButtons.LB))
                    {
                        // Wrap backward: Black goes to Pink, and any other colour moves to the
                        // previous enum value.
                        if (NetworkManager.instance.GetGamerInSession(i).playerColour == UsableColour.Black)
                        {
                            NetworkManager.instance.GetGamerInSession(i).playerColour = UsableColour.Pink;
                        }
                        else
                        {
                            NetworkManager.instance.GetGamerInSession(i).playerColour--;
                        }

                        NetworkManager.instance.SendLobbyControls(NetworkManager.instance.GetLocalNetworkGamer(i));

                        #region assign colour
                        // Same mapping as in the RB branch; a new colour has to be added to both
                        // switches.
                        switch (NetworkManager.instance.GetGamerInSession(i).playerColour)
                        {
                            case UsableColour.Black:
                                NetworkManager.instance.GetGamerInSession(i).vehicle.actualColour = Color.Black;
                                break;
                            case UsableColour.DarkBlue:
                                NetworkManager.instance.GetGamerInSession(i).vehicle.actualColour = Color.DarkBlue;
                                break;
                            case UsableColour.Green:
                                NetworkManager.instance.GetGamerInSession(i).vehicle.actualColour = Color.Green;
                                break;

                            case UsableColour.LightBlue:
                                NetworkManager.instance.GetGamerInSession(i).vehicle.actualColour = Color.LightBlue;
                                break;

                            case UsableColour.Orange:
                                NetworkManager.instance.GetGamerInSession(i).vehicle.actualColour = Color.Orange;
                                break;
                            case UsableColour.Pink:
                                NetworkManager.instance.GetGamerInSession(i).vehicle.actualColour = Color.Pink;
                                break;

                            case UsableColour.Purple:
                                NetworkManager.instance.GetGamerInSession(i).vehicle.actualColour = Color.Purple;
                                break;
                            case UsableColour.Red:
                                NetworkManager.instance.GetGamerInSession(i).vehicle.actualColour = Color.Red;
                                break;

                            case UsableColour.White:
                                NetworkManager.instance.GetGamerInSession(i).vehicle.actualColour = Color.White;
                                break;
                            case UsableColour.Yellow:
                                NetworkManager.instance.GetGamerInSession(i).vehicle.actualColour = Color.Yellow;
                                break;
                        }
                        #endregion
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Draws two copies of the sky and then the back panel over them. The back panel goes last
        /// so it covers the sky wherever it is opaque.
        /// </summary>
        public void DrawBack(SpriteBatch sb)
        {
            sb.Draw(bgCloudLayer, new Vector2(bgPos, 0), Color.White);
            // The second copy fills the gap left by the first. With bgPos at -500, the first copy
            // spans x -500 to 780 and the second spans 780 to 2060.
            sb.Draw(bgCloudLayer, new Vector2(bgPos + offset, 0), Color.White);
            sb.Draw(bgBack, new Vector2(0, 0), Color.White);
        }

        #region draw
        /// <summary>
        /// Lays out up to four player panels in a two-by-two grid chosen by OnlinePlayer.index: 0
        /// top-left, 1 top-right, 2 bottom-left, 3 bottom-right. It then draws the current map's
        /// thumbnail and name below the grid.
        /// </summary>
        public void Draw(GameTime gt, SpriteBatch sb)
        {
            sb.Draw(bgImage, new Vector2(0, 0), Color.White);

            // Fixed labels are measured once so each one can be centred: x = centre - width / 2. A
            // label 80 pixels wide centred on 513 starts at 473.
            Vector2 ready = font.MeasureString("READY");
            Vector2 notReady = font.MeasureString("NOT READY");
            Vector2 status = font.MeasureString("Status:");
            Vector2 playerColour = font.MeasureString("Player Colour:");

            // With no session, no panels are drawn, but the map preview below still is.
            if (NetworkManager.instance.networkSession != null)
            {
            
            foreach (NetworkGamer g in NetworkManager.instance.networkSession.AllGamers)
            {
                OnlinePlayer player = g.Tag as OnlinePlayer;

                // Gamers whose Tag is not an OnlinePlayer, or whose index is -1, get no panel.
                if (player != null && player.index != -1)
                {
                    Vector2 name = font.MeasureString(player.gamer.Gamertag);
                    Vector2 host = font.MeasureString("Lobby Leader");

                    #region output detail
                    if (player.index == 0)
                    {
                        // The backdrop is centred on (342, 212). Its left text column centres on x
                        // 340 and its right column on 513.
                        sb.Draw(backdrop, new Vector2(342 - backdrop.Width / 2, 212 - backdrop.Height / 2), Color.White);

                        if (g.IsHost)
                        {
                            sb.DrawString(font, "Lobby Leader", new Vector2(340 - host.X/2, 140), Color.Black);
                        }
                        sb.DrawString(font, player.gamer.Gamertag, new Vector2(340 - name.X / 2, 170), Color.Black);
                        sb.Draw(player.gamerPic, new Vector2(308, 200), Color.White);

                        sb.DrawString(font, "Player Colour:", new Vector2(513 - playerColour.X / 2, 140), Color.Black);

                        // The silver 104x54 box sits under the 100x50 colour box inset by 2
                        // pixels, which leaves a 2-pixel border around the swatch.
                        sb.Draw(colourBox, new Rectangle(461, 168, 104, 54), Color.Silver);
                        sb.Draw(colourBox, new Rectangle(463, 170, 100, 50), player.vehicle.actualColour);
                        sb.Draw(colourButtons, new Vector2(513 - colourButtons.Width / 2, 195 - colourButtons.Height / 2), Color.White);

                        sb.DrawString(font, "Status:", new Vector2(513 - status.X / 2, 240), Color.Black);
                        if(g.IsReady == true)
                        {
                            sb.DrawString(font, "READY", new Vector2(513 - ready.X / 2, 258), Color.Green);
                        }
                        else
                        {
                            sb.DrawString(font, "NOT READY", new Vector2(513 - notReady.X / 2, 258), Color.Red);
                        }
                    }
                    else if (player.index == 1)
                    {
                        // Same layout as index 0, shifted right: the backdrop centre moves to 858,
                        // and the columns to 855 and 1030.
                        sb.Draw(backdrop, new Vector2(858 - backdrop.Width / 2, 212 - backdrop.Height / 2), Color.White);

                        if (g.IsHost)
                        {
                            sb.DrawString(font, "Lobby Leader", new Vector2(855 - host.X / 2, 140), Color.Black);
                        }
                        sb.DrawString(font, player.gamer.Gamertag, new Vector2(855 - name.X / 2, 170), Color.Black);
                        sb.Draw(player.gamerPic, new Vector2(823, 200), Color.White);

                        sb.DrawString(font, "Player Colour:", new Vector2(1030 - playerColour.X / 2, 140), Color.Black);

                        sb.Draw(colourBox, new Rectangle(978, 168, 104, 54), Color.Silver);
                        sb.Draw(colourBox, new Rectangle(980, 170, 100, 50), player.vehicle.actualColour);
                        sb.Draw(colourButtons, new Vector2(1030 - colourButtons.Width / 2, 195 - colourButtons.Height / 2), Color.White);

                        sb.DrawString(font, "Status:", new Vector2(1030 - status.X / 2, 240), Color.Black);
                        if (g.IsReady == true)
                        {
                            sb.DrawString(font, "READY", new Vector2(1030 - ready.X / 2, 258), Color.Green);
                        }
                        else
                        {
                            sb.DrawString(font, "NOT READY", new Vector2(1030 - notReady.X / 2, 258), Color.Red);
                        }
                    }
                    else if (player.index == 2)
                    {
                        // Same layout as index 0, moved down: text rows shift by 200 pixels and
                        // the backdrop centre by 204.
                        sb.Draw(backdrop, new Vector2(342 - backdrop.Width / 2, 416 - backdrop.Height / 2), Color.White);

                        if (g.IsHost)
                        {
                            sb.DrawString(font, "Lobby Leader", new Vector2(340 - host.X / 2, 340), Color.Black);
                        }
                        sb.DrawString(font, player.gamer.Gamertag, new Vector2(340 - name.X / 2, 370), Color.Black);
                        sb.Draw(player.gamerPic, new Vector2(308, 400), Color.White);

                        sb.DrawString(font, "Player Colour:", new Vector2(513 - playerColour.X / 2, 340), Color.Black);

                        sb.Draw(colourBox, new Rectangle(461, 368, 104, 54), Color.Silver);
                        sb.Draw(colourBox, new Rectangle(463, 370, 100, 50), player.vehicle.actualColour);
                        sb.Draw(colourButtons, new Vector2(513 - colourButtons.Width / 2, 395 - colourButtons.Height / 2), Color.White);

                        sb.DrawString(font, "Status:", new Vector2(513 - status.X / 2, 440), Color.Black);
                        if (g.IsReady == true)
                        {
                            sb.DrawString(font, "READY", new Vector2(513 - ready.X / 2, 458), Color.Green);
                        }
                        else
                        {
                            sb.DrawString(font, "NOT READY", new Vector2(513 - notReady.X / 2, 458), Color.Red);
                        }
                    }
                    else if (player.index == 3)
                    {
                        // Combines both shifts: the right-hand columns of index 1 and the lower
                        // rows of index 2.
                        sb.Draw(backdrop, new Vector2(858 - backdrop.Width / 2, 416 - backdrop.Height / 2), Color.White);

                        if (g.IsHost)
                        {
                            sb.DrawString(font, "Lobby Leader", new Vector2(855 - host.X / 2, 340), Color.Black);
                        }
                        sb.DrawString(font, player.gamer.Gamertag, new Vector2(855 - name.X / 2, 370), Color.Black);
                        sb.Draw(player.gamerPic, new Vector2(823, 400), Color.White);

                        sb.DrawString(font, "Player Colour:", new Vector2(1030 - playerColour.X / 2, 340), Color.Black);

                        sb.Draw(colourBox, new Rectangle(978, 368, 104, 54), Color.Silver);
                        sb.Draw(colourBox, new Rectangle(980, 370, 100, 50), player.vehicle.actualColour);
                        sb.Draw(colourButtons, new Vector2(1030 - colourButtons.Width / 2, 395 - colourButtons.Height / 2), Color.White);

                        sb.DrawString(font, "Status:", new Vector2(1030 - status.X / 2, 440), Color.Black);
                        if (g.IsReady == true)
                        {
                            sb.DrawString(font, "READY", new Vector2(1030 - ready.X / 2, 458), Color.Green);
                        }
                        else
                        {
                            sb.DrawString(font, "NOT READY", new Vector2(1030 - notReady.X / 2, 458), Color.Red);
                        }
                    }
                    #endregion
                }
            }
            }

            // currentMap indexes both environmentList and thumbnails, so it must stay between 0
            // and the last environment. The clamps in Update keep it there for host input.
            Vector2 map = font.MeasureString(GameManager.instance.environmentManager.environmentList[NetworkManager.instance.currentMap].Name);

                sb.Draw(thumbnails[NetworkManager.instance.currentMap], new Vector2(267, 534), Color.White);
                // Subtracting half of the measured size centres the name on (540, 584) in both
                // axes.
                sb.DrawString(font, GameManager.instance.environmentManager.environmentList[NetworkManager.instance.currentMap].Name, new Vector2(540, 584) - map / 2, Color.White);
        }
        #endregion

        #region draw3D
        /// <summary>
        /// Renders each gamer's avatar that has an OnlinePlayer tag and a non-null avatar, all
        /// through the same camera. UpdateMenu is called here rather than in Update, so avatar
        /// animation advances only while Draw3D is being called.
        /// </summary>
        public void Draw3D(GameTime gt)
        {
            if (NetworkManager.instance.networkSession != null)
            {
                foreach (NetworkGamer g in NetworkManager.instance.networkSession.AllGamers)
                {
                    if (g.Tag != null)
                    {
                        OnlinePlayer player = g.Tag as OnlinePlayer;

                        if (player.avatar != null)
                        {
                            // A 45-degree field of view with a 16:9 aspect ratio, a near plane at
                            // 1 and a far plane at 1000. The camera sits at z = -3 looking at the
                            // origin with Y up, and the same matrices are rebuilt for every
                            // avatar.
                            float aspectRatio = 16f / 9f;
                            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1.0f, 1000.0f);
                            Matrix view = Matrix.CreateLookAt(new Vector3(0, 0, -3), new Vector3(0, 0, 0), new Vector3(0, 1, 0));

                            player.avatar.UpdateMenu(gt);
                            player.avatar.DrawMenu(view, projection);
                        }
                    }
                }
            }
        }
        #endregion
        
    }
}
