/*
 * Runs one match for up to four seats. It keeps the player list in step with gamer sign-ins and
 * sign-outs, and fills empty seats with computer players. Update drives a 4-second countdown, then
 * a 120-second round clock that spawns pickups at three random whole-second marks and switches to
 * sudden death at zero, and it ends the round once at most one vehicle is still alive. Draw reads
 * the same flags and timers to render the intro name, the countdown, the HUD and the win message.
 * Reset picks the pickup marks and clears the round flags, so it belongs before each round. Other
 * classes reach this shared state through the static instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace BalloonCars
{
    /// <summary>
    /// A game component whose Initialize and Update run in the game's component loop. GameComponent
    /// has no draw step, so Draw takes a SpriteBatch and must be called by other code.
    /// </summary>
    class GameManager : GameComponent
    {
        #region Declarations

        /// <summary>
        /// Set by the constructor, so it refers to the last GameManager built; it stays null until
        /// one exists.
        /// </summary>
        public static GameManager instance;
        /// <summary>
        /// A content manager of its own, rooted at the Content folder. Player and PickupManager
        /// load their assets through it as well, since it is passed to their Initialise calls.
        /// </summary>
        ContentManager content;
        public ContentManager Content { get { return content; } }//Used for easier access from outside this class.

        /// <summary>
        /// Seats in the match: humans come from sign-ins and computers from AddAIPlayers. Every
        /// lookup matches on playerIndex, and AddPlayer keeps to one human entry per index.
        /// </summary>
        public List<Player> playerList = new List<Player>();
        public EnvironmentManager environmentManager = new EnvironmentManager();
        /// <summary>
        /// Given to each computer player when AddAIPlayers creates it; Update may later raise one
        /// survivor to Extreme.
        /// </summary>
        public AIDifficulty difficulty = AIDifficulty.Medium;

        /// <summary>
        /// The only font used for every text Draw shows; it is loaded in Initialize.
        /// </summary>
        public SpriteFont font;

        public Texture2D hudImage;
        /// <summary>
        /// Drawn once per gas can in each seat's HUD corner.
        /// </summary>
        public Texture2D canImage;
        /// <summary>
        /// Shown in a computer player's HUD corner in place of a gamer picture.
        /// </summary>
        Texture2D cpuImage;

        /// <summary>
        /// Set from outside. While it is true, Update holds both the countdown and the round clock,
        /// but the end-of-game timer and the pickup update still run.
        /// </summary>
        public bool gamePaused;

        /// <summary>
        /// Turns true the first time the round clock reaches zero. The sudden-death setup in Update
        /// runs only on that frame, and Draw adds a banner while the flag holds.
        /// </summary>
        public bool suddenDeath = false;
        /// <summary>
        /// Gates the round clock. StartRoundTimer or the end of the countdown sets it; Reset and
        /// the deciding of the round clear it.
        /// </summary>
        private bool startRoundTimer = false;
        /// <summary>
        /// True while the 3-2-1-GO countdown runs. StartCountdown sets it and Update clears it when
        /// countdownTimer reaches zero.
        /// </summary>
        private bool countdown = false;
        private bool showHUD = false;
        private bool gameEnded = false;
        /// <summary>
        /// Public flag for callers to poll. Update raises it five seconds after the round is
        /// decided, and Reset clears it.
        /// </summary>
        public bool quitGame = false;

        /// <summary>
        /// Seconds since the round was decided; it only grows while gameEnded holds.
        /// </summary>
        private float gameEndTimer = 0;

        /// <summary>
        /// Seconds left in the round, counting down from 120. It is clamped at zero, and Draw shows
        /// it as m:ss.
        /// </summary>
        float roundTimer = 120;
        /// <summary>
        /// Starts at 4, so Draw shows 3 for the first second, then 2, then 1, then GO! for the last
        /// second.
        /// </summary>
        float countdownTimer = 4;

        /// <summary>
        /// Read by Draw only once gameEnded is set; Update writes it in the same step.
        /// </summary>
        int winningPlayer = 0;
        string winnerGamertag;

        /// <summary>
        /// When true, Draw shows the name of the seat picked by PlayerToDraw, centred below the
        /// middle of the screen.
        /// </summary>
        public bool playerIntro = false;
        public int playerToDraw = 0;

        /// <summary>
        /// Centre of a 1280 by 720 screen. Text is drawn at screenCentreOffset in black first and
        /// then here in white, so the black copy reads as a 2-pixel drop shadow.
        /// </summary>
        public Vector2 screenCentre = new Vector2(640, 360);
        public Vector2 screenCentreOffset = new Vector2(642, 362);//Just for title-screeny effect.

        //Pickups.
        public PickupManager pickupManager = new PickupManager();
        /// <summary>
        /// A whole-second mark lasts many frames. This flag lets only the first of those frames
        /// spawn a pickup.
        /// </summary>
        bool spawnedPickup = false;
        /// <summary>
        /// Whole-second marks on the round clock at which a pickup spawns. Reset picks one in
        /// 91..120, one in 61..90 and one in 31..60.
        /// </summary>
        int randomPickup1;
        int randomPickup2;
        int randomPickup3;

        //Audio.
        public Cue countdownSound;

        /// <summary>
        /// Copied from Guide.IsTrialMode at the start of each Update.
        /// </summary>
        public bool isInTrialMode = true;

        #endregion

        /// <summary>
        /// Registers this object as the static instance and makes its content manager. No assets
        /// load until Initialize.
        /// </summary>
        public GameManager(Game game, GameServiceContainer serv) : base(game)
        {
            instance = this;
            content = new ContentManager(serv, "Content");
        }

        /// <summary>
        /// Loads the pickup, font and HUD assets, hooks the sign-in and sign-out events, and loads
        /// the environments. It must run before Draw, which uses the font and images.
        /// </summary>
        public override void Initialize()
        {
            pickupManager.Initialise(content);

            font = content.Load<SpriteFont>("Fonts/HUDFont");
            hudImage = content.Load<Texture2D>("HUD/HUD");
            canImage = content.Load<Texture2D>("HUD/Fuel");
            cpuImage = content.Load<Texture2D>("HUD/AI_Icon");

            // From here on, each profile sign-in adds a human seat and each sign-out removes one.
            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(GamerSignedIn);
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(GamerSignedOut);
            environmentManager.LoadEnvironments();

            base.Initialize();
        }

        /// <summary>
        /// Starts the pre-round countdown and shows the HUD. Update then counts countdownTimer down
        /// and starts the round clock itself when it reaches zero, so StartRoundTimer is not needed
        /// after this.
        /// </summary>
        public void StartCountdown()
        {
            countdown = true;
            showHUD = true;

            countdownSound = SoundManager.instance.PlaySound("CountDown");
        }

        /// <summary>
        /// Starts the round clock at once and skips the countdown.
        /// </summary>
        public void StartRoundTimer()
        {
            startRoundTimer = true;
        }

        /// <summary>
        /// True from the frame the round is decided until Reset.
        /// </summary>
        public bool CheckWin()
        {
            return gameEnded;
        }

        /// <summary>
        /// Readies a new round. It clears the end, sudden-death and HUD flags, restores the
        /// 120-second clock, picks new pickup marks and resets every player. countdownTimer is left
        /// alone, because Update already puts it back to 4 when a countdown ends.
        /// </summary>
        public void Reset()
        {
            gameEnded = false;
            quitGame = false;
            gameEndTimer = 0;
            roundTimer = 120;
            startRoundTimer = false;
            suddenDeath = false;
            showHUD = false;

            pickupManager.Reset();
            // Example: if r.Next(30) returns 12, 5 and 29, pickups come with 108, 85 and 31
            // seconds left. Each mark is drawn from its own 30-second band, so the three marks
            // never coincide.
            Random r = new Random();
            randomPickup1 = (120 - r.Next(30));
            randomPickup2 = (90 - r.Next(30));
            randomPickup3 = (60 - r.Next(30));

            // Players stay in the list across rounds; only their own state is reset.
            foreach (Player p in playerList)
            {
                p.Reset();
            }
        }

        /// <summary>
        /// Each profile that signs in takes the seat of its controller. AddPlayer ignores a seat
        /// that is already in the list.
        /// </summary>
        void GamerSignedIn(object sender, SignedInEventArgs e)
        {
            AddPlayer(e.Gamer.PlayerIndex);
        }

        /// <summary>
        /// Drops the seat of the profile that signed out. If that profile was driving the menus,
        /// menu control passes to the first human left in playerList.
        /// </summary>
        void GamerSignedOut(object sender, SignedOutEventArgs e)
        {
            //Remove the signed out gamer.
            for (int i = 0; i < playerList.Count; i++)
            {
                if (playerList[i].playerIndex == e.Gamer.PlayerIndex)
                {
                    playerList.Remove(playerList[i]);
                }
            }

            if (InputState.instance.menuUser == e.Gamer.PlayerIndex)
            {
                //Find next available gamer.
                PlayerIndex next = e.Gamer.PlayerIndex;

                foreach (Player p in playerList)
                {
                    if (!p.isAIControlled)
                    {
                        next = p.playerIndex;
                        break;
                    }
                }

                //Not sure if this is needed anymore, but it's just to be safe.
                if (next != InputState.instance.menuUser)
                {
                    // menuUserSet is raised along with the new menu user.
                    InputState.instance.menuUser = next;
                    InputState.instance.menuUserSet = true;
                }
            }
        }

        //Utility methods.
        public Player GetPlayer(PlayerIndex index)
        {
            Player pl = null;

            foreach (Player p in playerList)
            {
                if (p.playerIndex == index)
                {
                    pl = p;
                }
            }

            return pl;
        }

        /// <summary>
        /// Returns the position of the seat in playerList, or -1 when no player holds it. Positions
        /// shift when players are removed, so a stored result can go stale.
        /// </summary>
        public int GetIndex(PlayerIndex index)
        {
            int i;

            for (i = 0; i < playerList.Count; i++)
            {
                if (playerList[i].playerIndex == index)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Removes the player holding the given seat from playerList.
        /// </summary>
        public void RemovePlayer(PlayerIndex index)
        {
            for (int i = 0; i < playerList.Count; i++)
            {
                if (playerList[i].playerIndex == index)
                {
                    playerList.Remove(playerList[i]);
                }
            }
        }

        /// <summary>
        /// Adds a human seat for the given controller unless a player already holds that index. The
        /// new player's assets load before the check, so a rejected player is still initialised and
        /// then dropped.
        /// </summary>
        public void AddPlayer(PlayerIndex index)
        {
            Player newPlayer = new Player(index, false);
            
            newPlayer.Initialise(content);

            bool canAdd = true;

            foreach (Player p in playerList)
            {
                if (p.playerIndex == newPlayer.playerIndex)
                {
                    canAdd = false;
                }
            }

            if (canAdd)
            {
                playerList.Add(newPlayer);
            }
            else
            {
                newPlayer = null;
            }
        }

        //Used for purchasing in trial mode.
        public void PurchaseGame()
        {
            // Null when no profile is signed in on the menu user's controller.
            SignedInGamer gamer = Gamer.SignedInGamers[InputState.instance.menuUser];

            //Check that person is logged in.
            if (gamer != null)
            {
                //Check that the person has sufficient privileges.
                GamerPrivileges privs = gamer.Privileges;

                if (privs.AllowPurchaseContent)
                {
                    //Show the marketplace.
                    Guide.ShowMarketplace(InputState.instance.menuUser);
                }
                else
                {
                    if (!Guide.IsVisible)
                    {
                        // This call is asynchronous. With a null callback and a null state, the
                        // press of Cancel is never read.
                        Guide.BeginShowMessageBox(InputState.instance.menuUser, "Purchase Game", "To purchase, you must be signed in to a gamer profile with game purchasing privileges.",
                            new string[] { "Cancel" }, 0, MessageBoxIcon.Warning, null, null);
                    }
                }
            }
            else
            {
                //Not signed in.
                if (!Guide.IsVisible)
                {
                    //Display the dialog.
                    Guide.BeginShowMessageBox(InputState.instance.menuUser, "Purchase Game", "To purchase, you must be signed in to a gamer profile with game purchasing privileges.",
                        new string[] { "Cancel" }, 0, MessageBoxIcon.Warning, null, null);
                }
            }
        }

        /// <summary>
        /// Tops playerList up to four with computer players. Each one goes in the lowest free seat
        /// and gets the current difficulty. Example: with humans in seats One and Three, computers
        /// are added in Two and then Four. A list that already holds four or more players adds
        /// none, since needed is zero or below.
        /// </summary>
        public void AddAIPlayers()
        {
            int needed = 4 - playerList.Count;

            for (int i = 0; i < needed; i++)
            {
                PlayerIndex index = FindEmptyPlayerSlot();

                Player aiPlayer = new Player(index, true);
                aiPlayer.Initialise(content);
                aiPlayer.SetAIDifficulty(this.difficulty);

                playerList.Add(aiPlayer);
            }
        }

        /// <summary>
        /// True when any player holds the seat, human or computer.
        /// </summary>
        public bool PlayerExists(PlayerIndex index)
        {
            bool exists = false;

            foreach (Player p in playerList)
            {
                if (p.playerIndex == index)
                {
                    exists = true;
                }
            }

            return exists;
        }

        /// <summary>
        /// Checks the seats in order One to Four and returns the first one no player holds. When
        /// all four are taken, it returns One.
        /// </summary>
        public PlayerIndex FindEmptyPlayerSlot()
        {
            bool oneExists = false;
            bool twoExists = false;
            bool threeExists = false;
            bool fourExists = false;

            for (int i = 0; i < playerList.Count; i++)
            {
                if (playerList[i].playerIndex == PlayerIndex.One)
                {
                    oneExists = true;
                }
            }

            if (!oneExists)
            {
                return PlayerIndex.One;
            }

            for (int i = 0; i < playerList.Count; i++)
            {
                if (playerList[i].playerIndex == PlayerIndex.Two)
                {
                    twoExists = true;
                }
            }

            if (!twoExists)
            {
                return PlayerIndex.Two;
            }

            for (int i = 0; i < playerList.Count; i++)
            {
                if (playerList[i].playerIndex == PlayerIndex.Three)
                {
                    threeExists = true;
                }
            }

            if (!threeExists)
            {
                return PlayerIndex.Three;
            }

            for (int i = 0; i < playerList.Count; i++)
            {
                if (playerList[i].playerIndex == PlayerIndex.Four)
                {
                    fourExists = true;
                }
            }

            if (!fourExists)
            {
                return PlayerIndex.Four;
            }

            return PlayerIndex.One;
        }

        /// <summary>
        /// Removes every computer player and keeps the humans in their order. The index steps back
        /// after each removal so that the entry sliding into position i is checked too. For
        /// example, in [human, CPU, CPU] the removal at 1 moves the second CPU to 1, and i-- makes
        /// the next pass look at 1 again.
        /// </summary>
        public void RemoveAIPlayers()
        {
            for (int i = 0; i < playerList.Count; i++)
            {
                if (playerList[i].isAIControlled)
                {
                    playerList[i] = null;
                    playerList.RemoveAt(i);
                    i--;
                }
            }
        }

        //Pickup methods.
        public void HitSpeedPickup(PlayerIndex index)
        {
            if (GetPlayer(index).isAIControlled)
            {
                if (!GetPlayer(index).isSpeeding)
                {
                    GetPlayer(index).vehicle.aiMoveSpeed *= 1.5f;
                }
            }
            else
            {
                if (!GetPlayer(index).isSpeeding)
                {
                    GetPlayer(index).vehicle.moveSpeed *= 1.5f;
                }
            }

            GetPlayer(index).speedTimer = 0;
            GetPlayer(index).isSpeeding = true;
        }

        /// <summary>
        /// Adds one gas can to both the player's count and its vehicle's count, up to three. At
        /// three cans the pickup has no effect.
        /// </summary>
        public void HitGasPickup(PlayerIndex index)
        {
            if (GetPlayer(index).noOfGasCans < 3)
            {
                GetPlayer(index).noOfGasCans += 1;
                GetPlayer(index).vehicle.noOfCans += 1;
            }
        }

        /// <summary>
        /// Runs each frame in a fixed order: countdown, round clock with pickups and sudden death,
        /// survivor count and win check, then the pickup manager. When the countdown ends it sets
        /// startRoundTimer, so the round clock starts ticking on that same frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            isInTrialMode = Guide.IsTrialMode;

            if (countdown && !gamePaused)
            {
                countdownTimer -= elapsed;

                // Restored to 4 here so the next StartCountdown begins from a full count.
                if (countdownTimer <= 0)
                {
                    countdown = false;
                    countdownTimer = 4;
                    startRoundTimer = true;
                }
            }

            if (startRoundTimer && !gamePaused)
            {
                roundTimer -= elapsed;

                // Compares whole seconds. With a mark of 108, every frame while roundTimer is in
                // [108, 109) matches, and spawnedPickup lets only the first of them spawn. Leaving
                // that second clears the flag for the next mark.
                if ((int)roundTimer == randomPickup1 || (int)roundTimer == randomPickup2 || (int)roundTimer == randomPickup3)
                {
                    if (!spawnedPickup)
                    {
                        pickupManager.SpawnPickup();
                        spawnedPickup = true;
                    }
                }
                else
                {
                    spawnedPickup = false;
                }
                    
                if (roundTimer <= 0)
                {
                    // Clamped so the HUD shows 0:00 and not a negative time.
                    roundTimer = 0;

                    if (!suddenDeath)
                    {

                        // Entered once, because suddenDeath stays set and later frames at zero
                        // skip this block. Each player still in play is set to exactly one can,
                        // whether it had more cans or none.
                        suddenDeath = true;
                        roundTimer = 0;
                        
                        SoundManager.instance.PlaySound("SuddenDeath");

                        //Give remaining players 1 can each.
                        foreach (Player p in playerList)
                        {
                            if (!p.playerOut)
                            {
                                p.noOfGasCans = 1;
                                p.vehicle.noOfCans = 1;
                            }
                        }
                    }
                }
            }


            //Check how many players are still alive.
            if (!gameEnded)
            {
                // Counted again every frame until the round is decided. A player counts as in
                // while its vehicle is not dead.
                int playersStillIn = 0;
                int humanPlayersIn = 0;

                foreach (Player p in playerList)
                {
                    if (!p.vehicle.dead)
                    {
                        playersStillIn++;
                        if (!p.isAIControlled)
                        {
                            humanPlayersIn++;
                        }
                    }
                }

                //Set the Cpu difficulty.
                if (humanPlayersIn == 0)
                {
                    // With no human left alive, the first surviving computer in list order is
                    // raised to Extreme, and this repeats every frame.
                    foreach (Player p in playerList)
                    {
                        if (!p.vehicle.dead)
                        {
                            p.SetAIDifficulty(AIDifficulty.Extreme);
                            break;
                        }
                    }
                }

                // The round ends when one vehicle is left, or none when the last two die on the
                // same frame. Then nobody wins, which winningPlayer keeps as -2.
                if (playersStillIn <= 1)
                {
                    // Stopping the clock freezes the HUD time at the moment the round was decided.
                    startRoundTimer = false;
                    gameEnded = true;
                    winningPlayer = -2;

                    foreach (Player p in playerList)
                    {
                        if (!p.vehicle.dead)
                        {
                            // A computer winner is stored as -1 and a human winner as its
                            // PlayerIndex value (0..3), which is what Draw tests to pick the win
                            // message. A human's gamertag is kept for it too.
                            if (p.isAIControlled)
                            {
                                winningPlayer = -1;
                            }
                            else
                            {
                                winningPlayer = (int)p.playerIndex;
                                winnerGamertag = p.gamer.Gamertag;
                            }

                            p.HasWon();
                        }

                        // Every player's wheels are straightened, winner or not; only the survivor
                        // gets HasWon.
                        p.vehicle.wheelRotation = 0;
                        p.vehicle.wheelTurn = 0;
                    }
                }
            }
            else
            {
                // quitGame goes up five seconds after the round is decided and stays up until
                // Reset.
                gameEndTimer += elapsed;

                if (gameEndTimer > 5)
                {
                    quitGame = true;
                }
            }

            //Update the pickup manager.
            if (NetworkManager.instance.networkSession == null)//Stops pickup machine gun bug.
            {
                pickupManager.Update(gameTime);
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Chooses whose name the intro shows: a human seat keeps its index, and a computer seat
        /// becomes -1 so Draw shows a generic label.
        /// </summary>
        public void PlayerToDraw(PlayerIndex p)
        {
            // A seat whose gamer signed out during the match is empty; it keeps its index, and
            // Draw draws no name for it.
            if (!PlayerExists(p) || !GetPlayer(p).isAIControlled)
            {
                playerToDraw = (int)p;
            }
            else
            {
                playerToDraw = -1;
            }
        }

        /// <summary>
        /// Draws the intro name, the countdown, the HUD and the win message, in that order, in one
        /// immediate-mode batch that saves device state. Each text is drawn twice, black at a
        /// 2-pixel offset and then white, to give a drop shadow.
        /// </summary>
        public void Draw(GameTime gt, SpriteBatch sb)
        {
            sb.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

            // playerToDraw uses 0..3 for a human seat and -1 for a computer player, as
            // PlayerToDraw sets it. Any other value, or an empty seat, draws no name.
            if (playerIntro && (playerToDraw < 0 || PlayerExists((PlayerIndex)playerToDraw)))
            {
                switch (playerToDraw)
                {
                    case 0:
                        {
                            // The name is centred on (640, 500) by subtracting half its measured
                            // size, with the black shadow at (642, 502).
                            Vector2 nameMeasure = font.MeasureString(GetPlayer(PlayerIndex.One).gamer.Gamertag);

                            sb.DrawString(font, GetPlayer(PlayerIndex.One).gamer.Gamertag, new Vector2(642, 502) - (nameMeasure / 2), Color.Black);
                            sb.DrawString(font, GetPlayer(PlayerIndex.One).gamer.Gamertag, new Vector2(640, 500) - (nameMeasure / 2), Color.White);
                            break;
                        }
                    case 1:
                        {
                            Vector2 nameMeasure = font.MeasureString(GetPlayer(PlayerIndex.Two).gamer.Gamertag);

                            sb.DrawString(font, GetPlayer(PlayerIndex.Two).gamer.Gamertag, new Vector2(642, 502) - (nameMeasure / 2), Color.Black);
                            sb.DrawString(font, GetPlayer(PlayerIndex.Two).gamer.Gamertag, new Vector2(640, 500) - (nameMeasure / 2), Color.White);
                            break;
                        }
                    case 2:
                        {
                            Vector2 nameMeasure = font.MeasureString(GetPlayer(PlayerIndex.Three).gamer.Gamertag);

                            sb.DrawString(font, GetPlayer(PlayerIndex.Three).gamer.Gamertag, new Vector2(642, 502) - (nameMeasure / 2), Color.Black);
                            sb.DrawString(font, GetPlayer(PlayerIndex.Three).gamer.Gamertag, new Vector2(640, 500) - (nameMeasure / 2), Color.White);
                            break;
                        }
                    case 3:
                        {
                            Vector2 nameMeasure = font.MeasureString(GetPlayer(PlayerIndex.Four).gamer.Gamertag);

                            sb.DrawString(font, GetPlayer(PlayerIndex.Four).gamer.Gamertag, new Vector2(642, 502) - (nameMeasure / 2), Color.Black);
                            sb.DrawString(font, GetPlayer(PlayerIndex.Four).gamer.Gamertag, new Vector2(640, 500) - (nameMeasure / 2), Color.White);
                            break;
                        }
                    // -1 comes from PlayerToDraw for a computer seat.
                    case -1:
                        {
                            Vector2 nameMeasure = font.MeasureString("CPU Player");

                            sb.DrawString(font, "CPU Player", new Vector2(642, 502) - (nameMeasure / 2), Color.Black);
                            sb.DrawString(font, "CPU Player", new Vector2(640, 500) - (nameMeasure / 2), Color.White);
                            break;
                        }
                    default:
                        break;
                }
            }

            if (countdown)
            {
                // Picks the digit from the time left: above 3 shows 3, and each following second
                // shows 2, 1 and then GO!. For example, 2.5 falls in the second branch and shows
                // 2.
                if (countdownTimer > 3)
                {
                    Vector2 measureString = font.MeasureString("3");
                    sb.DrawString(font, "3", screenCentreOffset - (measureString / 2), Color.Black);
                    sb.DrawString(font, "3", screenCentre - (measureString / 2), Color.White);
                }
                else if (countdownTimer > 2 && countdownTimer < 3)
                {
                    Vector2 measureString = font.MeasureString("2");
                    sb.DrawString(font, "2", screenCentreOffset - (measureString / 2), Color.Black);
                    sb.DrawString(font, "2", screenCentre - (measureString / 2), Color.White);
                }
                else if (countdownTimer > 1 && countdownTimer < 2)
                {
                    Vector2 measureString = font.MeasureString("1");
                    sb.DrawString(font, "1", screenCentreOffset - (measureString / 2), Color.Black);
                    sb.DrawString(font, "1", screenCentre - (measureString / 2), Color.White);
                }
                else if (countdownTimer > 0 && countdownTimer < 1)
                {
                    Vector2 measureString = font.MeasureString("GO!");
                    sb.DrawString(font, "GO!", screenCentreOffset - (measureString / 2), Color.Black);
                    sb.DrawString(font, "GO!", screenCentre - (measureString / 2), Color.White);


                }
            }

            if (showHUD)
            {
                // The HUD frame is drawn from the top-left corner. The fixed positions below are
                // placed for the same 1280 by 720 screen that screenCentre centres.
                sb.Draw(hudImage, Vector2.Zero, Color.White);

                // Example: roundTimer 75.4 becomes 1 minute and 15 seconds, shown as "1:15"; 65
                // shows as "1:05" because of the padded zero.
                int minutes = (int)roundTimer / 60;
                int seconds = (int)roundTimer % 60;

                string secondsText = seconds.ToString();
                if (seconds < 10)
                {
                    secondsText = "0" + seconds.ToString();
                }

                // The timer is centred on (640, 127), with its shadow offset by (2, 2).
                Vector2 timerPos = new Vector2(640, 127);
                Vector2 measure = font.MeasureString(minutes.ToString() + ":" + secondsText);

                sb.DrawString(font, minutes.ToString() + ":" + secondsText, timerPos - (measure / 2) + new Vector2(2, 2), Color.Black);
                sb.DrawString(font, minutes.ToString() + ":" + secondsText, timerPos - (measure / 2), Color.White);
            
                if (suddenDeath)
                {
                    measure = font.MeasureString("Sudden Death!");
                    sb.DrawString(font, "Sudden Death!", new Vector2(642, 162) - (measure / 2), Color.Black);
                    sb.DrawString(font, "Sudden Death!", new Vector2(640, 160) - (measure / 2), Color.White);
                }

                // Each seat has a fixed corner: One top-left, Two top-right, Three bottom-left,
                // and any other seat bottom-right. A human shows its gamer picture and a computer
                // shows the CPU icon. Below that, one can image is drawn per gas can, 36 pixels
                // apart from left to right.
                foreach (Player p in playerList)
                {
                    if (p.playerIndex == PlayerIndex.One)
                    {
                        if (!p.isAIControlled)
                        {
                            sb.Draw(p.gamerPic, new Vector2(152, 105), Color.White);
                        }
                        else
                        {
                            sb.Draw(cpuImage, new Vector2(152, 105), Color.White);
                        }

                        // Counts outside 1 to 3 draw no cans.
                        if (p.noOfGasCans == 3)
                        {
                            sb.Draw(canImage, new Vector2(149, 173), Color.White);
                            sb.Draw(canImage, new Vector2(185, 173), Color.White);
                            sb.Draw(canImage, new Vector2(221, 173), Color.White);
                        }
                        else if (p.noOfGasCans == 2)
                        {
                            sb.Draw(canImage, new Vector2(149, 173), Color.White);
                            sb.Draw(canImage, new Vector2(185, 173), Color.White);
                        }
                        else if (p.noOfGasCans == 1)
                        {
                            sb.Draw(canImage, new Vector2(149, 173), Color.White);
                        }
                    }
                    else if (p.playerIndex == PlayerIndex.Two)
                    {
                        if (!p.isAIControlled)
                        {
                            sb.Draw(p.gamerPic, new Vector2(1045, 105), Color.White);
                        }
                        else
                        {
                            sb.Draw(cpuImage, new Vector2(1045, 105), Color.White);
                        }

                        if (p.noOfGasCans == 3)
                        {
                            sb.Draw(canImage, new Vector2(1042, 173), Color.White);
                            sb.Draw(canImage, new Vector2(1078, 173), Color.White);
                            sb.Draw(canImage, new Vector2(1114, 173), Color.White);
                        }
                        else if (p.noOfGasCans == 2)
                        {
                            sb.Draw(canImage, new Vector2(1042, 173), Color.White);
                            sb.Draw(canImage, new Vector2(1078, 173), Color.White);
                        }
                        else if (p.noOfGasCans == 1)
                        {
                            sb.Draw(canImage, new Vector2(1042, 173), Color.White);
                        }
                    }
                    else if (p.playerIndex == PlayerIndex.Three)
                    {
                        if (!p.isAIControlled)
                        {
                            sb.Draw(p.gamerPic, new Vector2(152, 510), Color.White);
                        }
                        else 
                        {
                            sb.Draw(cpuImage, new Vector2(152, 510), Color.White);
                        }

                        if (p.noOfGasCans == 3)
                        {
                            sb.Draw(canImage, new Vector2(149, 578), Color.White);
                            sb.Draw(canImage, new Vector2(185, 578), Color.White);
                            sb.Draw(canImage, new Vector2(221, 578), Color.White);
                        }
                        else if (p.noOfGasCans == 2)
                        {
                            sb.Draw(canImage, new Vector2(149, 578), Color.White);
                            sb.Draw(canImage, new Vector2(185, 578), Color.White);
                        }
                        else if (p.noOfGasCans == 1)
                        {
                            sb.Draw(canImage, new Vector2(149, 578), Color.White);
                        }
                    }
                    else
                    {
                        if (!p.isAIControlled)
                        {
                            sb.Draw(p.gamerPic, new Vector2(1045, 510), Color.White);
                        }
                        else
                        {
                            sb.Draw(cpuImage, new Vector2(1045, 510), Color.White);
                        }

                        if (p.noOfGasCans == 3)
                        {
                            sb.Draw(canImage, new Vector2(1042, 578), Color.White);
                            sb.Draw(canImage, new Vector2(1078, 578), Color.White);
                            sb.Draw(canImage, new Vector2(1114, 578), Color.White);
                        }
                        else if (p.noOfGasCans == 2)
                        {
                            sb.Draw(canImage, new Vector2(1042, 578), Color.White);
                            sb.Draw(canImage, new Vector2(1078, 578), Color.White);
                        }
                        else if (p.noOfGasCans == 1)
                        {
                            sb.Draw(canImage, new Vector2(1042, 578), Color.White);
                        }
                    }
                }
            }

            //Draw the win message.
            if (gameEnded)
            {
                // -2, a round with no survivor, matches neither branch and shows no message.
                if (winningPlayer == -1)
                {
                    Vector2 winMeasure = font.MeasureString("CPU Player Wins!");

                    sb.DrawString(font, "CPU Player Wins!", screenCentreOffset - (winMeasure / 2), Color.Black);
                    sb.DrawString(font, "CPU Player Wins!", screenCentre - (winMeasure / 2), Color.White);
                }
                else if (winningPlayer >= 0)
                {
                    // The gamertag was kept when the round ended, as the winner may sign out
                    // before the end screen closes.
                    Vector2 winMeasure = font.MeasureString(winnerGamertag + " Wins!");

                    sb.DrawString(font, winnerGamertag + " Wins!", screenCentreOffset - (winMeasure / 2), Color.Black);
                    sb.DrawString(font, winnerGamertag + " Wins!", screenCentre - (winMeasure / 2), Color.White);
                }
            }


            // Ends the batch begun at the top and restores the saved device state.
            sb.End();

        }
    }
}
