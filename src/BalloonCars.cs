/*
 * Runs the top-level loop of an XNA Game. It builds the shared components (game, network, input
 * and sound managers) and one object per screen, then each frame sends Update and Draw to
 * whichever screen gameState selects. Screens never switch directly: they set flags or call
 * ChangeState, which starts a fade to black. Only at full black does Update change gameState,
 * build or tear down the match world, start the matching music and set presence for every
 * signed-in gamer. Offline matches use world and GameManager, online matches use onlineWorld and
 * NetworkManager, and pausing follows both paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace BalloonCars
{
	/// <summary>
	/// Update and Draw both branch on gameState, so a screen's objects must be built by the
	/// transition code before gameState is set to that screen.
	/// </summary>
	public class BalloonCars : Game
	{
		//Variables
		public bool quitGame = false;
        /// <summary>
        /// Set by the pause menu's Quit item. Update turns it into a transition: from GAME to
        /// LOBBY, and from ONLINEGAME to ONLINELOBBY for the host or to MENU for a client. In any
        /// other state it stays set.
        /// </summary>
        public bool quitToMenu = false;
        public bool quitToLobby = false;
        /// <summary>
        /// While true, Update runs UpdatePause instead of the screen's own update and DrawGame
        /// shows only the pause menu. Both the automatic focus check and the Start toggles set it.
        /// </summary>
        public bool pause = false;
        /// <summary>
        /// Marks a pause the player asked for with Start. While it is true, the automatic focus
        /// check in Update is skipped, so that check cannot undo the pause.
        /// </summary>
        public bool manPause = false;
        /// <summary>
        /// When true, DrawGame shows the features image instead of the match; it is cleared
        /// whenever quitToMenu is handled.
        /// </summary>
        bool onFeatures = false;

		//Graphics Variables
        Texture2D featuresScreen;
		GraphicsDeviceManager graphics;
		SpriteBatch spriteBatch;

		//Other Game Components
		InputState inputState;
		/// <summary>
		/// Both managers are registered in Components, so base.Update advances them after this
		/// class has run the current screen.
		/// </summary>
		GameManager gameManager;
		NetworkManager networkManager;
		/// <summary>
		/// Used only to pick a random arena when the lobby or session map value asks for one.
		/// </summary>
		Random rand = new Random();
		/// <summary>
		/// Music category volume during transitions. FadeOutMusic and FadeInMusic step it by 0.03
		/// per call and keep it within 0 to 1.
		/// </summary>
		float musicVolume = 1.0f;

		//Other Variables
		EGameState gameState;

		//Game States
		World world;
		/// <summary>
		/// Screen objects are created once in the constructor and reused. world and onlineWorld are
		/// instead built fresh when a match starts and disposed when it is left.
		/// </summary>
		Menu menu;
		PauseMenu pauseMenu;
		SplashMenu splash;
		Credits credits;
		Lobby lobby;
		OnlineLobby onlineLobby;
		OnlineWorld onlineWorld;
		UpsellMenu upsellMenu;
		FindGames findGames;

		//Sound
		SoundManager soundManager;

		//Temp Variable
		SpriteFont editorFont;

		//Transition Variables
		EGameState nextGameState;
		/// <summary>
		/// True from ChangeState until the fade-in ends. While it is set, Start presses and the
		/// focus pause check are skipped, and match worlds only update if they are quitting.
		/// </summary>
		bool isChangingState = false;
		/// <summary>
		/// FadeOut raises fadeAlpha to black and performs the state swap; FadeIn lowers it back to
		/// clear and then resets itself to FadeOut for the next transition.
		/// </summary>
		FadeState fadeState;
		/// <summary>
		/// Opacity of the black overlay, kept within 0 to 255 by Update so that Draw can convert it
		/// to a byte.
		/// </summary>
		float fadeAlpha = 0;
		/// <summary>
		/// A white pixel tinted black and stretched over the screen for the transition overlay.
		/// </summary>
		Texture2D blackTex;

		/// <summary>
		/// Arena index of the previous match. Random selection redraws until it differs, so with
		/// lastMap 2 any draw of 2 is rejected.
		/// </summary>
		int lastMap = 0;

		/// <summary>
		/// Cue of the current background music. Each transition that starts new music replaces it,
		/// and the fade-out stops it.
		/// </summary>
		Cue bgm;
		/// <summary>
		/// Latches once the sudden-death music has started, so it is not restarted every frame.
		/// Quitting a match clears it.
		/// </summary>
		bool changeMusic;

        /// <summary>
        /// Components added to Components are updated by base.Update. The screen objects are not
        /// added, so this class initialises, updates and draws them itself.
        /// </summary>
        public BalloonCars()
        {
            graphics = new GraphicsDeviceManager(this);
            // 1280x720 matches the fixed rectangle the fade overlay covers in Draw.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferMultiSampling = true;
			// The handler runs before the device is created and sets the multisample type that
			// PreferMultiSampling turns on.
			graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);
            Content.RootDirectory = "Content";

			// Registered so that Gamer.SignedInGamers and Guide, used throughout Update, are
			// available.
			Components.Add(new GamerServicesComponent(this));

			gameManager = new GameManager(this, Services);
			Components.Add(gameManager);

			networkManager = new NetworkManager(this, Services);
			Components.Add(networkManager);

			inputState = new InputState(this);
			Components.Add(inputState);

			menu = new Menu(this, Services);
			pauseMenu = new PauseMenu(this, Services);

			splash = new SplashMenu(this, Services);

			credits = new Credits(this, Services);

			lobby = new Lobby(this, Services);
			onlineLobby = new OnlineLobby(this, Services);

			upsellMenu = new UpsellMenu(this, Services);

			findGames = new FindGames(this, Services);

			soundManager = new SoundManager(this, Services);
			Components.Add(soundManager);

			// Starts with an empty player list; players are added when the offline lobby is
			// entered from the menu.
			gameManager.playerList.Clear();
        }

		/// <summary>
		/// Requests four-sample multisampling at quality 0 in the presentation parameters the
		/// device will be created with.
		/// </summary>
		void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
		{
			PresentationParameters pp = e.GraphicsDeviceInformation.PresentationParameters;
			pp.MultiSampleQuality = 0;
			pp.MultiSampleType = MultiSampleType.FourSamples;
		}

		/// <summary>
		/// In XNA, base.Initialize initialises the registered components and calls LoadContent, so
		/// those are ready before the screens initialise below.
		/// </summary>
		protected override void Initialize()
		{
            base.Initialize();

			menu.Initialize();
			pauseMenu.Initialize();
			splash.Initialize();
			credits.Initialize();
			lobby.Initialize();
			onlineLobby.Initialize();
			upsellMenu.Initialize();
			findGames.Initialize();
		}

		/// <summary>
		/// The sprite batch and overlay texture loaded here are shared by every Draw helper in this
		/// class.
		/// </summary>
		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);

			editorFont = Content.Load<SpriteFont>("Fonts/EditorFont");
			featuresScreen = Content.Load<Texture2D>("Menu/Features"); 

			//Transitions
            blackTex = Content.Load<Texture2D>("EditorItems/WhitePixel");
		}

		protected override void UnloadContent()
		{
	
		}

		/// <summary>
		/// Returns percent of the viewport, centred by splitting the leftover margin equally
		/// between the two sides. For a 1280x720 viewport and percent 0.8, border is 0.1, which
		/// gives X 128, Y 72, width 1024 and height 576.
		/// </summary>
		public Rectangle GetTitleSafeArea(float percent)
		{
			Rectangle retval;
			float border;

			retval = new Rectangle(this.graphics.GraphicsDevice.Viewport.X, this.graphics.GraphicsDevice.Viewport.Y, this.graphics.GraphicsDevice.Viewport.Width, this.graphics.GraphicsDevice.Viewport.Height);
			border = (1.0f - percent) / 2.0f;

			retval.X = (int)(border * retval.Width);
			retval.Y = (int)(border * retval.Height);
			retval.Width = (int)(percent * retval.Width);
			retval.Height = (int)(percent * retval.Height);

			return retval;
		}

		/// <summary>
		/// Only records the target and starts the fade; the swap itself happens in Update once
		/// fadeAlpha reaches 255. It also clears both pause flags so the transition runs unpaused.
		/// A second call before then just overwrites the target.
		/// </summary>
		void ChangeState(EGameState newState)
		{
			nextGameState = newState;
			isChangingState = true;
			manPause = false;
			pause = false;
		}

		/// <summary>
		/// Order matters. Quit requests become transitions first, then pause state is resolved,
		/// then the fade advances, and only then is the current screen updated. This way a screen
		/// sees the new gameState on the same frame the swap happens.
		/// </summary>
		protected override void Update(GameTime gameTime)
		{
            if (quitGame)
                this.Exit();

            // The network manager can ask to return to the main menu; the flag is consumed here so
            // that it fires only once.
            if (networkManager.quitToMainMenu == true)
            {
                networkManager.quitToMainMenu = false;
                ChangeState(EGameState.MENU);
            }

            if (quitToMenu)
            {
                changeMusic = false;

                if (gameState == EGameState.GAME)
                {
                    ChangeState(EGameState.LOBBY);
                    quitToMenu = false;
                    onFeatures = false;
                }
                else if (gameState == EGameState.ONLINEGAME)
                {
                    // The host keeps its session and returns to the online lobby. A client goes to
                    // MENU, and the transition code disposes its session when it leaves
                    // ONLINEGAME.
                    if (networkManager.networkSession.IsHost)
                        ChangeState(EGameState.ONLINELOBBY);
                    else
                        ChangeState(EGameState.MENU);

                    quitToMenu = false;
                    onFeatures = false;
                }
            }


			// Automatic pause, which follows window focus and the guide overlay each frame unless
			// a manual pause or a transition is in progress.
			if (!manPause && !isChangingState)
			{
                // An inactive window always pauses. The guide overlay pauses every state except an
                // online match.
                if (!IsActive || (Guide.IsVisible && gameState != EGameState.ONLINEGAME))
                {
                    gameManager.gamePaused = true;
                    pause = true;

                    if (gameManager.countdownSound != null && gameManager.countdownSound.IsPlaying)
                        soundManager.PauseSound(gameManager.countdownSound);

                    // Music is ducked to 0.35 while paused and restored to 1.0 when the pause
                    // ends.
                    soundManager.ChangeCategoryVolume("Music", .35f);
                }
                else
                {
                    gameManager.gamePaused = false;
                    pause = false;

                    if (gameManager.countdownSound != null && gameManager.countdownSound.IsPaused)
                        soundManager.ResumeSound(gameManager.countdownSound);

                    soundManager.ChangeCategoryVolume("Music", 1.0f);
                }
			}

			//Pausing Game
            if (networkManager.networkSession == null)
            {
                // Offline and not in trial mode: any of the four pads may toggle the pause,
                // depending on who is still playing.
                if (!gameManager.isInTrialMode)
                {
                    // Checks whether any human player is still in the match. If one is, only such
                    // players may pause; otherwise any existing non-AI player can, even one who is
                    // out.
                    bool humanPlayers = false;
                    foreach (Player p in gameManager.playerList)
                    {
                        if (!p.playerOut && !p.isAIControlled)
                        {
                            humanPlayers = true;
                            break;
                        }
                    }

                    if (humanPlayers)
                    {
                        for (PlayerIndex user = PlayerIndex.One; user <= PlayerIndex.Four; ++user)
                        {
                            if (InputState.instance.IsPadButtonHit(user, PadButtons.Start) && gameState == EGameState.GAME && gameManager.PlayerExists(user) && !gameManager.GetPlayer(user).playerOut && !gameManager.GetPlayer(user).isAIControlled && !isChangingState)
                            {
                                // gamePaused, pause and manPause are toggled together so that the
                                // three stay in step.
                                gameManager.gamePaused = !gameManager.gamePaused;
                                pause = !pause;

                                manPause = !manPause;

                                // The pause menu records which pad opened it, and its selection
                                // always starts on Resume.
                                pauseMenu.user = user;
                                pauseMenu.currentSelection = EPauseMenuItems.Resume;

                                // The countdown sound is paused or resumed along with the game so
                                // that it stays in sync with the frozen match.
                                if (gameManager.countdownSound != null)
                                {
                                    if (gameManager.countdownSound.IsPlaying)
                                        soundManager.PauseSound(gameManager.countdownSound);
                                    else if (gameManager.countdownSound.IsPaused)
                                        soundManager.ResumeSound(gameManager.countdownSound);
                                }

                                if (pause)
                                    soundManager.ChangeCategoryVolume("Music", 0.35f);
                                else
                                    soundManager.ChangeCategoryVolume("Music", 1.0f);

                            }
                        }
                    }
                    else
                    {
                        // No human player is left in the match, so a Start press from any existing
                        // non-AI player toggles the pause, whether or not that player is out.
                        for (PlayerIndex user = PlayerIndex.One; user <= PlayerIndex.Four; ++user)
                        {
                            if (InputState.instance.IsPadButtonHit(user, PadButtons.Start) && gameState == EGameState.GAME && !isChangingState && gameManager.PlayerExists(user) && !gameManager.GetPlayer(user).isAIControlled)
                            {
                                gameManager.gamePaused = !gameManager.gamePaused;
                                pause = !pause;

                                manPause = !manPause;

                                pauseMenu.user = user;
                                pauseMenu.currentSelection = EPauseMenuItems.Resume;

                                if (gameManager.countdownSound != null)
                                {
                                    if (gameManager.countdownSound.IsPlaying)
                                        soundManager.PauseSound(gameManager.countdownSound);
                                    else if (gameManager.countdownSound.IsPaused)
                                        soundManager.ResumeSound(gameManager.countdownSound);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // In trial mode only the menu user's pad can pause.
                    if (InputState.instance.IsPadButtonHit(inputState.menuUser, PadButtons.Start) && gameState == EGameState.GAME && !isChangingState)
                    {
                        gameManager.gamePaused = !gameManager.gamePaused;
                        pause = !pause;

                        manPause = !manPause;

                        pauseMenu.currentSelection = EPauseMenuItems.Resume;
                    }
                }
            }
            else
            {
                // Online: any local pad whose player is in the session toggles
                // networkManager.gamePaused instead of the offline flag.
                for (PlayerIndex user = PlayerIndex.One; user <= PlayerIndex.Four; ++user)
                {
                    if (InputState.instance.IsPadButtonHit(user, PadButtons.Start) && gameState == EGameState.ONLINEGAME && !isChangingState && networkManager.PlayerExistsInSession(user))
                    {
                        networkManager.gamePaused = !networkManager.gamePaused;
                        pause = !pause;

                        manPause = !manPause;

                        pauseMenu.user = user;
                        pauseMenu.currentSelection = EPauseMenuItems.Resume;
                    }
                }
            }


			// Advances the fade transition. The old screen is still updated underneath until
			// gameState changes at full black.
			if (isChangingState)
			{
				// At 400 alpha units per second a fade takes about 0.64 s. At 60 frames per second
				// each frame adds about 6.7, so 255 is passed after 39 frames.
				float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

				if (fadeState == FadeState.FadeOut)
				{
					fadeAlpha += deltaTime * 400;

                    // Music fades 0.03 per frame rather than by time. Starting from 1.0 it reaches
                    // 0 after 34 frames, and at that point the cue is stopped.
                    if (bgm != null && bgm.IsPlaying)
                    {
                        FadeOutMusic("Music");
                    }

					// At full black, the work depends on the pair of old and new states. Only the
					// first matching branch runs, so the order of the branches decides which one a
					// pair gets.
					if (fadeAlpha >= 255)
					{
						fadeAlpha = 255;
                        // Menu music starts here only when arriving from the splash or the game
                        // list. Entries from other states have their own branches below.
                        if ((nextGameState == EGameState.MENU && gameState == EGameState.SPLASH) || (nextGameState == EGameState.MENU && gameState == EGameState.FINDGAMES))
                        {
                            bgm = soundManager.PlaySound("MenuMusic");
                        }
                        else if (nextGameState == EGameState.GAME)
                        {
                            // If fewer than four players joined, AddAIPlayers is called before the
                            // match state is reset.
                            if (gameManager.playerList.Count < 4)
                                gameManager.AddAIPlayers();

							gameManager.Reset();

							// Ready flags are cleared so the lobby does not start another match as
							// soon as play returns to it.
							lobby.everyoneReady = false;
							foreach (Player p in gameManager.playerList)
								p.isReady = false;

                            // Each match gets a new world, built and given the device before its
                            // arena is set.
                            world = new World(this, Services);
                            world.Initialize();
                            world.SetGraphicsDevice(graphics.GraphicsDevice);

							//Set world arena via offline lobby menu
                            if (lobby.currentArena == 5)
                            {
                                // Seeding the draw with lastMap forces at least one draw.
                                // rand.Next(5) yields 0 to 4, and the loop repeats until the
                                // result differs from the previous arena.
                                int randomArena = lastMap;
                                while (randomArena == lastMap)
                                {
                                    randomArena = rand.Next(5);
                                }
                                world.SetArena(randomArena);
                                lastMap = randomArena;
                            }
                            else
                            {
                                world.SetArena(lobby.currentArena);
                                lastMap = lobby.currentArena;
                            }

                            bgm = soundManager.PlaySound("IngameMusic");

                        }
                        else if ((nextGameState == EGameState.MENU && gameState == EGameState.ONLINELOBBY) || (nextGameState == EGameState.MENU && gameState == EGameState.ONLINEGAME))
                        {
                            bgm = soundManager.PlaySound("MenuMusic");

							if (networkManager.networkSession != null)
							{
								networkManager.networkSession.Dispose();
								networkManager.networkSession = null;
							}
                        }
                        else if (nextGameState == EGameState.LOBBY && gameState == EGameState.GAME)
                        {
							// AI players are removed and the match world is torn down before
							// returning to the lobby. world may already be null if the pause
							// menu's Quit disposed it.
							gameManager.RemoveAIPlayers();

							if (world != null)
							{
								world.Quit();
								world.Dispose();
								world = null;
							}

							bgm = soundManager.PlaySound("LobbyMusic");
						}
						else if (nextGameState == EGameState.LOBBY && gameState == EGameState.MENU)
                        {
                            bgm = soundManager.PlaySound("LobbyMusic");

							// The player list is rebuilt with only the menu user, and only if that
							// pad is signed in. In trial mode, an unsigned pad gets a sign-in
							// message box, provided the guide is not already showing.
							if (GameManager.instance.isInTrialMode)
							{
								gameManager.playerList.Clear();

								if (Gamer.SignedInGamers[inputState.menuUser] != null)
									gameManager.AddPlayer(inputState.menuUser);
								else if (!Guide.IsVisible)
									Guide.BeginShowMessageBox(InputState.instance.menuUser, "Avatar Bumper Cars", "To play Avatar Bumper Cars, you must be signed in to a profile.  Please sign in before continuing.", new List<string> { "OK" }, 0, MessageBoxIcon.Warning, null, null);
							}
							else
							{
								gameManager.playerList.Clear();

								if (Gamer.SignedInGamers[inputState.menuUser] != null)
									gameManager.AddPlayer(inputState.menuUser);
							}
                        }
                        else if (nextGameState == EGameState.FINDGAMES)
                        {
                            bgm = soundManager.PlaySound("LobbyMusic");

                            // The session list is refreshed on entry, and the main menu selection
                            // is reset for when the player comes back.
                            findGames.RefreshGameList();

                            menu.currentSelection = EMenuItems.SetupGame;
                        }
                        else if (nextGameState == EGameState.ONLINELOBBY && gameState == EGameState.FINDGAMES)
                        {
                            bgm = soundManager.PlaySound("LobbyMusic");

                            gameManager.playerList.Clear();
                        }
                        else if (nextGameState == EGameState.ONLINELOBBY && gameState != EGameState.ONLINEGAME)
                        {
                            bgm = soundManager.PlaySound("LobbyMusic");

                            gameManager.playerList.Clear();
                        }
                        else if (nextGameState == EGameState.ONLINELOBBY && gameState == EGameState.ONLINEGAME)
                        {
                            bgm = soundManager.PlaySound("LobbyMusic");

                            // Only the host ends the session's game, which returns the session to
                            // its lobby phase.
                            if (networkManager.networkSession.IsHost)
								networkManager.networkSession.EndGame();
						}
                        else if (nextGameState == EGameState.ONLINEGAME)
                        {
                            // Mirrors the offline setup, but the arena comes from the map value
                            // shared through NetworkManager.
                            onlineWorld = new OnlineWorld(this, Services);
                            onlineWorld.Initialize();
                            onlineWorld.SetGraphicsDevice(graphics.GraphicsDevice);

							//Set world arena via online lobby data
                            if (NetworkManager.instance.currentMap == 5)
                            {
                                int randomArena = lastMap;
                                while (randomArena == lastMap)
                                {
                                    randomArena = rand.Next(5);
                                }
                                onlineWorld.SetArena(randomArena);
                                lastMap = randomArena;
                            }
                            else
                            {
                                onlineWorld.SetArena(NetworkManager.instance.currentMap);
                                lastMap = NetworkManager.instance.currentMap;
                            }

                            // Runs the camera's online update once before the first frame of the
                            // match is drawn.
                            Camera.instance.UpdateOnline(gameTime);
                            bgm = soundManager.PlaySound("IngameMusic");
                        }
                        else if (nextGameState == EGameState.MENU && gameState == EGameState.LOBBY)
                        {
                            // Leaving the offline lobby for the menu discards the joined players.
                            GameManager.instance.playerList.Clear();
                            bgm = soundManager.PlaySound("MenuMusic");
                        }
                        else if (nextGameState == EGameState.CREDITS)
                        {
                            bgm = soundManager.PlaySound("Credits");
                        }
                        else if (nextGameState == EGameState.MENU && gameState == EGameState.CREDITS)
                        {
                            bgm = soundManager.PlaySound("MenuMusic");

                            // The credits are rewound so that the next visit starts from the
                            // beginning.
                            credits.isFinished = false;
                            credits.creditIndex = 0;
                            credits.avatarDrawIndex = -1;
                            credits.Reset();
                        }
                        else if (nextGameState == EGameState.LOBBY && gameState == EGameState.UPSELL)
                        {
							bgm = soundManager.PlaySound("LobbyMusic");

							// The upsell flags are reset, and the trial match's AI players and
							// world are discarded before returning to the lobby.
							upsellMenu.returnToLobby = false;
							upsellMenu.timer = 0;
							gameManager.RemoveAIPlayers();

							world.Quit();
							world.Dispose();
							world = null;
						}

                        // The state is swapped only after the branch work above, so the next
                        // screen update sees objects that are already set up. The fade then turns
                        // to fade-in.
                        gameState = nextGameState;
                        fadeState = FadeState.FadeIn;

                        if (gameState == EGameState.MENU) {
                            foreach (SignedInGamer gamer in Gamer.SignedInGamers) {
                                gamer.Presence.PresenceMode = GamerPresenceMode.AtMenu;
                            }
                        } else if (gameState == EGameState.LOBBY) {
                            foreach (SignedInGamer gamer in Gamer.SignedInGamers) {
                                gamer.Presence.PresenceMode = GamerPresenceMode.WaitingInLobby;
                            }
                        } else if (gameState == EGameState.ONLINELOBBY) {
                            foreach (SignedInGamer gamer in Gamer.SignedInGamers) {
                                gamer.Presence.PresenceMode = GamerPresenceMode.WaitingInLobby;
                            }
                        } else if (gameState == EGameState.FINDGAMES) {
                            foreach (SignedInGamer gamer in Gamer.SignedInGamers) {
                                gamer.Presence.PresenceMode = GamerPresenceMode.LookingForGames;
                            }
                        } else if (gameState == EGameState.ONLINEGAME) {
                            foreach (SignedInGamer gamer in Gamer.SignedInGamers) {
                                gamer.Presence.PresenceMode = GamerPresenceMode.OnlineVersus;
                            }
                        } else if (gameState == EGameState.GAME) {
                            // With exactly one signed-in gamer, presence shows the AI difficulty.
                            // With several it shows multiplayer.
                            if (Gamer.SignedInGamers.Count == 1) {
                                if (gameManager.difficulty == AIDifficulty.Easy) {
                                    foreach (SignedInGamer gamer in Gamer.SignedInGamers) {
                                        gamer.Presence.PresenceMode = GamerPresenceMode.DifficultyEasy;
                                    }
                                } else if (gameManager.difficulty == AIDifficulty.Medium) {
                                    foreach (SignedInGamer gamer in Gamer.SignedInGamers) {
                                        gamer.Presence.PresenceMode = GamerPresenceMode.DifficultyMedium;
                                    }
                                } else if (gameManager.difficulty == AIDifficulty.Hard) {
                                    foreach (SignedInGamer gamer in Gamer.SignedInGamers) {
                                        gamer.Presence.PresenceMode = GamerPresenceMode.DifficultyHard;
                                    }
                                }
                            } else {
                                foreach (SignedInGamer gamer in Gamer.SignedInGamers) {
                                    gamer.Presence.PresenceMode = GamerPresenceMode.Multiplayer;
                                }
                            }
                        } else if (gameState == EGameState.CREDITS) {
                            foreach (SignedInGamer gamer in Gamer.SignedInGamers) {
                                gamer.Presence.PresenceMode = GamerPresenceMode.WatchingCredits;
                            }
                        } else
                        {
                            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                            {
                                gamer.Presence.PresenceMode = GamerPresenceMode.None;
                            }
                        }
					}
				}
				else
				{
					// Fade-in removes alpha at the same rate, and the music volume climbs 0.03 per
					// frame.
					fadeAlpha -= deltaTime * 400;

                    FadeInMusic("Music");

					// Once the overlay is clear, the transition ends and fadeState is set back to
					// FadeOut for the next ChangeState.
					if (fadeAlpha <= 0)
					{
                        
						fadeAlpha = 0;
						fadeState = FadeState.FadeOut;

						isChangingState = false;
					}
				}
			}
			
            // While paused, the current screen is not updated, except the online match.
            if (!pause)
            {
                switch (gameState)
                {
                    case EGameState.SPLASH:
                        UpdateSplash(gameTime);
                        break;
                    case EGameState.MENU:
                        UpdateMenu(gameTime);
                        break;
                    case EGameState.LOBBY:
                        UpdateLobby(gameTime);
                        break;
                    case EGameState.ONLINELOBBY:
                        UpdateOnlineLobby(gameTime);
                        break;
                    case EGameState.FINDGAMES:
                        UpdateFindGames(gameTime);
                        break;
                    case EGameState.ONLINEGAME:
                        UpdateOnlineGame(gameTime);
                        break;
                    case EGameState.GAME:
                        UpdateGame(gameTime);
                        break;
                    case EGameState.CREDITS:
                        UpdateCredits(gameTime);
                        break;
					case EGameState.UPSELL:
						UpdateUpsell(gameTime);
						break;
                }
            }
            else
            {
                // An online match keeps updating under the pause menu, and the pause only toggles
                // networkManager.gamePaused.
                if (gameState != EGameState.ONLINEGAME)
                {
                    UpdatePause(gameTime);
                }
                else
                {
                    UpdateOnlineGame(gameTime);
                    UpdatePause(gameTime);
                }
            }

			// Joining through an invite sends play to the online lobby from whatever screen is
			// current. This is checked after the screen update, so it overrides a target that
			// screen set.
			if (networkManager.HasJoinedFromInvite())
			{
				ChangeState(EGameState.ONLINELOBBY);
			}

			// Updates the registered components (game, network, input, sound and gamer services).
			base.Update(gameTime);
		}

        /// <summary>
        /// During a transition the world is frozen behind the fade, unless the match is quitting,
        /// in which case it keeps updating.
        /// </summary>
        private void UpdateGame(GameTime gameTime)
        {
			if (!isChangingState)
			{
				world.Update(gameTime);

				// Swaps to the sudden-death music once per match; changeMusic stops it from
				// restarting every frame.
				if (gameManager.suddenDeath && changeMusic == false)
				{
					soundManager.StopSound(bgm);
					bgm = soundManager.PlaySound("SuddenDeathMusic");
					changeMusic = true;
				}
			}
			else
			{
				if (gameManager.quitGame)
					world.Update(gameTime);
			}

            // gameManager.quitGame is not cleared here, so ChangeState runs on every frame it
            // stays set. Each call only rewrites the same target. Trial mode goes to the upsell
            // screen.
            if (gameManager.quitGame)
            {
				changeMusic = false;

				if (GameManager.instance.isInTrialMode)
				{
					ChangeState(EGameState.UPSELL);
				}
				else
				{
					ChangeState(EGameState.LOBBY);
				}
			}
        }

		/// <summary>
		/// The online counterpart of UpdateGame, except that the quit flag is consumed here and the
		/// match always returns to the online lobby.
		/// </summary>
		private void UpdateOnlineGame(GameTime gameTime)
		{
			if (!isChangingState)
			{
				onlineWorld.Update(gameTime);

				if (networkManager.suddenDeath && changeMusic == false)
				{
					soundManager.StopSound(bgm);
					bgm = soundManager.PlaySound("SuddenDeathMusic");
					changeMusic = true;
				}

			}
			else
			{
				if (networkManager.quitGame)
					onlineWorld.Update(gameTime);
			}

			if (networkManager.quitGame)
			{
				changeMusic = false;
				networkManager.quitGame = false;
				ChangeState(EGameState.ONLINELOBBY);
			}
		}

        /// <summary>
        /// Updates the game list, sends B back to the menu, and tries to join when the player picks
        /// a listed session.
        /// </summary>
        public void UpdateFindGames(GameTime gameTime)
        {
            findGames.Update(gameTime);

            if (inputState.IsPadButtonHit(inputState.menuUser, PadButtons.B))
            {
                ChangeState(EGameState.MENU);
            }

            if (findGames.hasSelectedItem)
            {
                // Any earlier session is disposed first, so that joining starts from no session.
                if (networkManager.networkSession != null)
                {
                    networkManager.networkSession.Dispose();
                    networkManager.networkSession = null;
                }

                findGames.hasSelectedItem = false;

                AvailableNetworkSession session = findGames.GetSelectedSession();

                try
                {
					if (session != null)
						networkManager.JoinSession(session);
                }
                catch (Exception)
                {
					findGames.RefreshGameList(); //this is to catch full or already started games.
                    findGames.SetMessageText("Game not joinable.");
                }

                // Moves to the online lobby only if a session ended up set; otherwise the player
                // stays on the refreshed list.
                if (networkManager.networkSession != null)
                {
                    ChangeState(EGameState.ONLINELOBBY);
                }
            }
        }

        /// <summary>
        /// Lowers the category volume by a fixed step per call, so the fade length depends on frame
        /// rate. At zero the current music cue is stopped.
        /// </summary>
        public void FadeOutMusic(string catName)
        {
            musicVolume -= 0.03f;

            if (musicVolume <= 0.0f)
            {
                soundManager.StopSound(bgm);
                musicVolume = 0.0f;
            }
            else
                soundManager.ChangeCategoryVolume(catName, musicVolume);
        }
        
        /// <summary>
        /// Raises the category volume by a fixed step per call and caps it at 1.0.
        /// </summary>
        public void FadeInMusic(string catName)
        {
            musicVolume += 0.03f;

            if (musicVolume >= 1.0f)
            {
                soundManager.ChangeCategoryVolume(catName, 1.0f);
                musicVolume = 1.0f;
            }
            else
                soundManager.ChangeCategoryVolume(catName, musicVolume);
        }

        /// <summary>
        /// Moves to the main menu once the splash reports its last stage.
        /// </summary>
        private void UpdateSplash(GameTime gameTime)
        {
            splash.Update(gameTime);

            if (splash.currentStage == SplashStage.EndSplash)
            {
                ChangeState(EGameState.MENU);
            }
        }

		/// <summary>
		/// Runs every paused frame. It sets the Paused presence and handles the pause menu, but
		/// ignores menu input while the guide is visible.
		/// </summary>
		private void UpdatePause(GameTime gameTime)
		{
            foreach (SignedInGamer gamer in Gamer.SignedInGamers) {
                gamer.Presence.PresenceMode = GamerPresenceMode.Paused;
            }

			if (gameState != EGameState.ONLINEGAME)
			{
				if (!Guide.IsVisible)
				{
					pauseMenu.Update(gameTime);

					if (pauseMenu.hasSelectedItem)
					{
						pauseMenu.hasSelectedItem = false;

						switch (pauseMenu.currentSelection)
						{
							case EPauseMenuItems.Resume:
								// gameManager.gamePaused is left alone here. With manPause now
								// false, the automatic check at the start of the next Update sets
								// it back to false.
								pause = false;
								manPause = false;
								break;

							case EPauseMenuItems.Quit:
								// Quit only sets quitToMenu. The next Update turns that into the
								// transition, while the world is disposed here at once and
								// DrawGame's null check then draws nothing.
								manPause = false;
								quitToMenu = true;
                                gameManager.RemoveAIPlayers();

								world.Quit();
								world.Dispose();
								world = null;

								// A countdown sound that is still playing or paused is stopped, so
								// that it does not carry over into the lobby.
								if (gameManager.countdownSound != null)
								{
									if (gameManager.countdownSound.IsPlaying || gameManager.countdownSound.IsPaused)
                                        soundManager.StopSound(gameManager.countdownSound);
								}
								break;
						}

						// The selection is reset so that the next pause opens on Resume.
						pauseMenu.currentSelection = EPauseMenuItems.Resume;
					}
				}
			}
			else
			{
				//Pause on Online Game
				if (!Guide.IsVisible)
				{
					pauseMenu.Update(gameTime);

					if (pauseMenu.hasSelectedItem)
					{
						pauseMenu.hasSelectedItem = false;

						switch (pauseMenu.currentSelection)
						{
							case EPauseMenuItems.Resume:
								pause = false;
								manPause = false;
								break;

							case EPauseMenuItems.Quit:
								// The online quit works the same way but disposes onlineWorld and
								// stops the network manager's countdown sound.
								manPause = false;
								quitToMenu = true;

								onlineWorld.Quit();
								onlineWorld.Dispose();
								onlineWorld = null;

								if (networkManager.countdownSound != null)
								{
									if (networkManager.countdownSound.IsPlaying || networkManager.countdownSound.IsPaused)
                                        soundManager.StopSound(networkManager.countdownSound);
								}
								break;
						}

						pauseMenu.currentSelection = EPauseMenuItems.Resume;
					}
				}
			}
		}

		/// <summary>
		/// When an item has been selected, this acts on it and returns without updating the menu
		/// that frame; otherwise the menu handles input.
		/// </summary>
		private void UpdateMenu(GameTime gameTime)
		{
			if (menu.hasSelectedItem)
			{
                menu.hasSelectedItem = false;

                if (menu.onlineMode) {

                    switch (menu.onlineSelection) {
                        case OnlineItems.HostGame:
                            try {
                                // A GamerPrivilegeException from creating the session shows a
                                // message box instead. The screen only changes if a session was
                                // actually created.
                                networkManager.CreateNewSession(2, 4);
                            } catch (GamerPrivilegeException) {
                                if (!Guide.IsVisible)
                                    Guide.BeginShowMessageBox(InputState.instance.menuUser, "Avatar Bumper Cars", "To play online, you must sign out all players without Xbox LIVE privileges.", new List<string> { "OK" }, 0, MessageBoxIcon.Warning, null, null);
                            }
                            if (networkManager.networkSession != null) {
                                ChangeState(EGameState.ONLINELOBBY);
                            }
                            break;
                        case OnlineItems.FindGame:
                            try {
                                findGames.RefreshGameList();
                            } catch (GamerPrivilegeException) {
                                if (!Guide.IsVisible)
                                    Guide.BeginShowMessageBox(InputState.instance.menuUser, "Avatar Bumper Cars", "To play online, you must sign out all players without Xbox LIVE privileges.", new List<string> { "OK" }, 0, MessageBoxIcon.Warning, null, null);
								// Returns before the state change, so the menu stays put when
								// listing sessions is refused.
								return;
                            }
                            ChangeState(EGameState.FINDGAMES);
                            break;
                    }

                } else if (!menu.howToPlay) {
                					
                    switch (menu.currentSelection)
					{
						case EMenuItems.SetupGame:
							ChangeState(EGameState.LOBBY);
							break;

						case EMenuItems.Multiplayer:
                            // Multiplayer opens the online submenu inside the same screen instead
                            // of changing state.
                            menu.onlineMode = true;
                            menu.onlineSelection = OnlineItems.HostGame;
							break;

						case EMenuItems.HowToPlay:
							menu.howToPlay = true;
							menu.htpSelection = HTPItems.Controls;
							break;

						case EMenuItems.Credits:
							ChangeState(EGameState.CREDITS);
							break;

						case EMenuItems.Quit:
							quitGame = true;
							break;

						case EMenuItems.Purchase:
							GameManager.instance.PurchaseGame();
							// After a purchase request, the selection returns to the first item.
							menu.currentSelection = EMenuItems.SetupGame;
							break;
					}
                }

				return;
			}

			menu.Update(gameTime);
		}

		/// <summary>
		/// B disposes the session and returns to the menu. When the session reports that the game
		/// has started, every member moves to the online match.
		/// </summary>
		private void UpdateOnlineLobby(GameTime gameTime)
		{
			onlineLobby.Update(gameTime);

			if (inputState.IsPadButtonHit(inputState.menuUser, PadButtons.B))
			{
				networkManager.networkSession.Dispose();
				ChangeState(EGameState.MENU);
                soundManager.PlaySound("MenuSelect");
            }

			if (networkManager.HasGameStarted())
			{
				ChangeState(EGameState.ONLINEGAME);
			}
		}

		/// <summary>
		/// B returns to the menu, and once every player is ready the offline match starts through
		/// the fade.
		/// </summary>
		private void UpdateLobby(GameTime gameTime)
		{
			lobby.Update(gameTime);

			if (inputState.IsPadButtonHit(inputState.menuUser, PadButtons.B))
			{
				ChangeState(EGameState.MENU);
                soundManager.PlaySound("MenuSelect");
			}

			if (lobby.everyoneReady)
			{
				ChangeState(EGameState.GAME);
			}
		}

		/// <summary>
		/// Waits for the upsell screen to ask for the lobby; the flags are reset by the transition
		/// code.
		/// </summary>
		private void UpdateUpsell(GameTime gameTime)
		{
			upsellMenu.Update(gameTime);

			if (upsellMenu.returnToLobby)
			{
				ChangeState(EGameState.LOBBY);
			}
		}

		/// <summary>
		/// A or B skips the credits, and finishing them also returns to the menu. credits.Update
		/// still runs on the frame the transition starts.
		/// </summary>
		private void UpdateCredits(GameTime gameTime)
		{
			if (inputState.IsPadButtonHit(inputState.menuUser, PadButtons.A) ||
				inputState.IsPadButtonHit(inputState.menuUser, PadButtons.B))
			{
				ChangeState(EGameState.MENU);
                soundManager.PlaySound("MenuSelect");
			}

			if (credits.isFinished)
			{
				ChangeState(EGameState.MENU);
			}        

			credits.Update(gameTime);
		}

		/// <summary>
		/// Clears to black, draws the current screen, and then draws the fade overlay on top while
		/// a transition is running.
		/// </summary>
		protected override void Draw(GameTime gameTime)
		{
			GraphicsDevice.Clear(Color.Black);

			switch (gameState)
			{
				case EGameState.SPLASH:
					DrawSplash(gameTime);
					break;
				case EGameState.MENU:
					DrawMenu(gameTime);
					break;
				case EGameState.LOBBY:
					DrawLobby3D(gameTime);
					DrawLobby(gameTime);
					break;
				case EGameState.ONLINELOBBY:
					DrawOnlineLobby3D(gameTime);
					DrawOnlineLobby(gameTime);
					break;
				case EGameState.ONLINEGAME:
					DrawOnlineGame(gameTime);
					break;
				case EGameState.FINDGAMES:
					DrawFindGames(gameTime);
					break;
				case EGameState.GAME:
					DrawGame(gameTime);
					break;
				case EGameState.CREDITS:
					DrawCredits(gameTime);
					break;
				case EGameState.UPSELL:
					DrawUpsell(gameTime);
					break;
			}

			//Transition
			if (isChangingState)
			{
				// Convert.ToByte rounds the float alpha; Update keeps it within 0 to 255, so the
				// conversion fits a byte.
				Color fadeColour = new Color(Color.Black, Convert.ToByte(fadeAlpha));

				// SaveStateMode.SaveState restores the device state after End, so sprite drawing
				// does not disturb the 3D state the screens set.
				spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
				
				spriteBatch.Draw(blackTex, new Rectangle(0, 0, 1280, 720), fadeColour);
				
				spriteBatch.End();
			}

			base.Draw(gameTime);
		}

        /// <summary>
        /// Draws nothing while world is null, for example after the pause menu's Quit. A paused
        /// offline match shows only the pause menu, without the world behind it.
        /// </summary>
        private void DrawGame(GameTime gameTime)
        {
			if (world != null)
			{
				if (!pause)
				{
                    if (!onFeatures)
                    {
                        world.Draw(gameTime, spriteBatch);
                        gameManager.Draw(gameTime, spriteBatch);
                    }
                    else
                    {
                        spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
						spriteBatch.Draw(featuresScreen, Vector2.Zero, Color.White);
                        spriteBatch.End();
                    }
				}
				else
				{
					spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

					pauseMenu.Draw(gameTime, spriteBatch);

					spriteBatch.End();
				}
			}
        }

		/// <summary>
		/// Uses manPause rather than pause. The world is still drawn under the pause menu, but the
		/// network manager's overlay is left out while paused.
		/// </summary>
		private void DrawOnlineGame(GameTime gameTime)
		{
			if (onlineWorld != null)
			{
				if (!manPause)
				{
					onlineWorld.Draw(gameTime, spriteBatch);
					networkManager.Draw(gameTime, spriteBatch);
				}
				else
				{
					onlineWorld.Draw(gameTime, spriteBatch);

					spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

					pauseMenu.Draw(gameTime, spriteBatch);

					spriteBatch.End();
				}
			}
		}

        /// <summary>
        /// Each 2D screen is drawn inside its own sprite batch Begin and End, with immediate
        /// sorting and saved device state.
        /// </summary>
        private void DrawSplash(GameTime gameTime)
        {
			spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

            splash.Draw(gameTime, spriteBatch);

			spriteBatch.End();
        }

        private void DrawMenu(GameTime gameTime)
        {
			spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

            menu.Draw(gameTime, spriteBatch);

			spriteBatch.End();
        }

		private void DrawLobby(GameTime gameTime)
		{
			spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

			lobby.Draw(gameTime, spriteBatch);
			
			spriteBatch.End();
		}

		private void DrawOnlineLobby(GameTime gameTime)
		{
			spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

			onlineLobby.Draw(gameTime, spriteBatch);

			spriteBatch.End();
		}

		private void DrawUpsell(GameTime gameTime)
		{
			spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

			upsellMenu.Draw(gameTime, spriteBatch);

			spriteBatch.End();
		}

		/// <summary>
		/// Draws the sprite background first and then the 3D lobby models over it. DrawLobby then
		/// adds the 2D interface on top.
		/// </summary>
		private void DrawLobby3D(GameTime gameTime)
		{
			spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
			lobby.DrawBack(spriteBatch);
			spriteBatch.End();

			lobby.Draw3D(gameTime);
		}

		/// <summary>
		/// Same layering as the offline lobby: background sprites, then 3D models, then
		/// DrawOnlineLobby's interface.
		/// </summary>
		private void DrawOnlineLobby3D(GameTime gameTime)
		{
			spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
			onlineLobby.DrawBack(spriteBatch);
			spriteBatch.End();

			onlineLobby.Draw3D(gameTime);
		}

		/// <summary>
		/// Credits are drawn in a single sprite batch pass.
		/// </summary>
		private void DrawCredits(GameTime gameTime)
		{
			spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

			credits.Draw(gameTime, spriteBatch);

			spriteBatch.End();

		}

        /// <summary>
        /// The game list is drawn in a single sprite batch pass.
        /// </summary>
        private void DrawFindGames(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

            findGames.Draw(gameTime, spriteBatch);

            spriteBatch.End();
        }
	}
}
