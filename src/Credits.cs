/*
 * Runs the credits screen: one line at a time fades in over a background, holds, fades out, and
 * gives way to the next entry of creditList. Initialize loads the assets, fills creditList and
 * textureList, and parses the first line. Update runs the fade timer and parses each new line, and
 * Draw renders whatever the last parse produced. A leading "<T>" marks a heading drawn underlined.
 * A leading "<A>" marks a name drawn higher, with the next portrait from textureList beneath it.
 * After the last line, isFinished is set and Draw shows only the background.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BalloonCars
{
    /// <summary>
    /// The two halves of each line's showing, two seconds each.
    /// </summary>
    enum CreditStage
    {
        FadeIn,
        FadeOut
    }
    class Credits : GameComponent
    {
        InputState inputHandler;
        GameServiceContainer services;

        /// <summary>
        /// Lines in display order; an optional three-character tag prefix chooses how each line is
        /// drawn.
        /// </summary>
        public List<string> creditList = new List<string>();
        /// <summary>
        /// One portrait per "&lt;A&gt;" line, in the same order. avatarDrawIndex counts those lines
        /// to pick a portrait, so both lists must stay aligned (nine each as filled below).
        /// </summary>
        public List<Texture2D> textureList = new List<Texture2D>();
        Texture2D bg;
        Texture2D lineImage;
        SpriteFont font;

        /// <summary>
        /// Set once the last line has faded out; while true, Draw skips the text and portrait.
        /// </summary>
        public bool isFinished = false;
        public int creditIndex = 0;
        /// <summary>
        /// Starts at -1 so that the first "&lt;A&gt;" line raises it to 0, the first portrait.
        /// </summary>
        public int avatarDrawIndex = -1;
        CreditStage stage;
        float stageTimer = 0;
        /// <summary>
        /// Opacity from 0 to 255, kept as a float so small per-frame steps accumulate, and
        /// converted to a byte in Draw.
        /// </summary>
        float alpha = 0;
        bool underline = false;
        bool drawAvatar = false;

        /// <summary>
        /// The current line with its tag removed.
        /// </summary>
        public string drawString;

        ContentManager content;
        public ContentManager Content
        {
            get { return content; }
        }

        public Credits(Game game, GameServiceContainer serv) : base(game)
        {
            inputHandler = InputState.instance;
            services = serv;
            // Assets load into this component's own ContentManager, rooted at "Content".
            content = new ContentManager(serv, "Content");
        }

        public override void Initialize()
        {
            bg = content.Load<Texture2D>("Menu/Credits");
            font = content.Load<SpriteFont>("Fonts/HUDFont");
            lineImage = Content.Load<Texture2D>("EditorItems/WhitePixel");
            creditList.Add("<T>Avatar Bumper Cars");
            creditList.Add("A AlbeVio Production");
            creditList.Add("<T>Programming");
            creditList.Add("<A>Sam Porter");
            creditList.Add("<T>Art");
            creditList.Add("<A>Jordan Reyes");
            creditList.Add("<T>Animation");
            creditList.Add("<A>Taylor Quinn");
            creditList.Add("<T>Music");
            creditList.Add("<A>Robin Ashford");
            creditList.Add("<T>Testing");
            creditList.Add("<A>Casey Lund");
            creditList.Add("<A>Drew Palmer");
            creditList.Add("<A>Morgan Palmer");
            creditList.Add("<A>Jamie Corwin");
            creditList.Add("<T>Special Thanks");
            creditList.Add("<A>Riley Stone");
            creditList.Add("(C) AlbeVio 2010.");


            textureList.Add(content.Load<Texture2D>("Menu/Credits/Sam"));
            textureList.Add(content.Load<Texture2D>("Menu/Credits/Jordan"));
            textureList.Add(content.Load<Texture2D>("Menu/Credits/Taylor"));
            textureList.Add(content.Load<Texture2D>("Menu/Credits/Robin"));
            textureList.Add(content.Load<Texture2D>("Menu/Credits/Casey"));
            textureList.Add(content.Load<Texture2D>("Menu/Credits/Drew"));
            textureList.Add(content.Load<Texture2D>("Menu/Credits/Morgan"));
            textureList.Add(content.Load<Texture2D>("Menu/Credits/Jamie"));
            textureList.Add(content.Load<Texture2D>("Menu/Credits/Riley"));

            // Tag parsing, repeated in Reset and Update: "<T>" turns on underline, and "<A>" turns
            // on the portrait and advances avatarDrawIndex. Substring(3) drops the tag, so
            // "<T>Art" becomes "Art". Untagged lines are shown as they are.
            drawString = creditList[creditIndex];
            if (creditList[creditIndex].Contains("<T>"))
            {
                underline = true;
                drawString = creditList[creditIndex].Substring(3, creditList[creditIndex].Length - 3);
            }
            else
            {
                underline = false;
                drawString = creditList[creditIndex];
            }
            // Runs after the "<T>" test, so an "<A>" line ends with underline off and its own
            // stripped text.
            if (creditList[creditIndex].Contains("<A>"))
            {
                drawAvatar = true;
                drawString = creditList[creditIndex].Substring(3, creditList[creditIndex].Length - 3);
                avatarDrawIndex++;
            }
            else
            {
                drawAvatar = false;
            }

            base.Initialize();
        }

        /// <summary>
        /// Restarts the fade from fully transparent on the current creditIndex, reparsing that line
        /// without moving the index.
        /// </summary>
        public void Reset()
        {
            stage = CreditStage.FadeIn;
            alpha = 0;
            stageTimer = 0;
            drawString = creditList[creditIndex];
            if (creditList[creditIndex].Contains("<T>"))
            {
                underline = true;
                drawString = creditList[creditIndex].Substring(3, creditList[creditIndex].Length - 3);
            }
            else
            {
                underline = false;
                drawString = creditList[creditIndex];
            }
            if (creditList[creditIndex].Contains("<A>"))
            {
                drawAvatar = true;
                drawString = creditList[creditIndex].Substring(3, creditList[creditIndex].Length - 3);
                avatarDrawIndex++;
            }
            else
            {
                drawAvatar = false;
            }
        }

        public override void Update(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (stage == CreditStage.FadeIn)
            {
                // Alpha rises 200 per second, so it hits the 255 cap after about 1.28 s and holds
                // for the rest of the 2 s stage; at 60 frames per second each frame adds about
                // 3.3.
                alpha += elapsedTime * 200;
                if (alpha > 255)
                {
                    alpha = 255;
                }
                stageTimer += elapsedTime;
                if (stageTimer >= 2)
                {
                    stageTimer = 0;
                    stage = CreditStage.FadeOut;
                }
            }
            else if (stage == CreditStage.FadeOut)
            {
                // Fading out mirrors fading in, reaching 0 after about 1.28 s, so each line takes
                // 4 s in total.
                alpha -= elapsedTime * 200;
                if (alpha < 0)
                {
                    alpha = 0;
                }
                stageTimer += elapsedTime;
                if (stageTimer >= 2)
                {
                    stageTimer = 0;
                    stage = CreditStage.FadeIn;
                    creditIndex++;
                    if (creditIndex == creditList.Count)
                    {
                        isFinished = true;
                        creditIndex = 0;
                        avatarDrawIndex = -1;
                    }
					drawString = creditList[creditIndex];
                    if (creditList[creditIndex].Contains("<T>"))
                    {
                        underline = true;
                        drawString = creditList[creditIndex].Substring(3, creditList[creditIndex].Length - 3);
                    }
                    else
                    {
                        underline = false;
                        drawString = creditList[creditIndex];
                    }
                    if (creditList[creditIndex].Contains("<A>"))
                    {
                        drawAvatar = true;
                        drawString = creditList[creditIndex].Substring(3, creditList[creditIndex].Length - 3);
                        avatarDrawIndex++;
                    }
                    else
                    {
                        drawAvatar = false;
                    }
                }
            }
            base.Update(gameTime);
        }

        public void Draw(GameTime gt, SpriteBatch sb)
        {
            // The background is drawn even after the credits have finished.
            sb.Draw(bg, Vector2.Zero, Color.White);

            if (drawString != null && !isFinished)
            {
                if (drawAvatar)
                {
                    Vector2 strSize = font.MeasureString(drawString);

                    // Text is centred on x 640: at y 230 when a portrait goes beneath it, and at y
                    // 300 otherwise.
                    Vector2 pos = new Vector2(640, 230) - strSize / 2;
                    // A black copy offset by 2 pixels is drawn first as a drop shadow.
                    // Convert.ToByte rounds alpha, which the clamps in Update keep within 0 to
                    // 255.
                    sb.DrawString(font, drawString, pos + Vector2.One * 2, new Color(Color.Black, Convert.ToByte(alpha)));
                    sb.DrawString(font, drawString, pos, new Color(Color.White, Convert.ToByte(alpha)));
                    if (underline)
                    {
                        // The underline stretches lineImage by a scale of the text width by 5. It
                        // starts 40 pixels below the text's top and has the same 2-pixel shadow.
                        Vector2 linePos = pos + new Vector2(0, 40);
                        sb.Draw(lineImage, linePos + Vector2.One * 2,            
                                null, new Color(Color.Black, Convert.ToByte(alpha)), 0, Vector2.Zero, new Vector2(strSize.X, 5),
                                SpriteEffects.None, 0);
                        sb.Draw(lineImage, linePos,
                                null, new Color(Color.White, Convert.ToByte(alpha)), 0, Vector2.Zero, new Vector2(strSize.X, 5),
                                SpriteEffects.None, 0);
                    }
                    // The portrait is centred on (640, 400); integer halving means a
                    // 201-pixel-wide image starts 100 pixels left of centre.
                    sb.Draw(textureList[avatarDrawIndex], new Vector2(640-(textureList[avatarDrawIndex].Width/2), 400-(textureList[avatarDrawIndex].Height/2)),
                        new Color(Color.White, Convert.ToByte(alpha)));
                }
                else
                {
                    Vector2 strSize = font.MeasureString(drawString);

                    Vector2 pos = new Vector2(640, 300) - strSize / 2;
                    sb.DrawString(font, drawString, pos + Vector2.One * 2, new Color(Color.Black, Convert.ToByte(alpha)));
                    sb.DrawString(font, drawString, pos, new Color(Color.White, Convert.ToByte(alpha)));

                    if (underline)
                    {
                        Vector2 linePos = pos + new Vector2(0, 40);
                        sb.Draw(lineImage, linePos + Vector2.One * 2,            
                                null, new Color(Color.Black, Convert.ToByte(alpha)), 0, Vector2.Zero, new Vector2(strSize.X, 5),
                                SpriteEffects.None, 0);
                        sb.Draw(lineImage, linePos,
                                null, new Color(Color.White, Convert.ToByte(alpha)), 0, Vector2.Zero, new Vector2(strSize.X, 5),
                                SpriteEffects.None, 0);
                    }
                }
            }
        }
    }
}
