/*
 * Runs the online match for up to four players over an XNA network session and draws its on-screen
 * overlay. It creates, finds, joins and accepts invites to sessions. Session events keep each
 * gamer's Tag holding an OnlinePlayer, with an ID and start position taken from the gamer's index
 * in AllGamers. Update drives the match through lobby, countdown, round timer, sudden death and
 * winner. UpdatePlayers exchanges per-frame game packets, and Draw renders the HUD from the same
 * shared state. Lobby packets start with a string tag and game packets start with an int code, so
 * each reader must match the sender's write order exactly.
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
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System.IO;

namespace BalloonCars
{
    /// <summary>
    /// A game component that Update calls once per frame. Other classes reach it through the static
    /// instance and read its public flags, such as quitToMainMenu and quitGame, to decide when to
    /// change screens.
    /// </summary>
    class NetworkManager : GameComponent
    {
        /// <summary>
        /// Set by the constructor, so it always points at the most recently built manager.
        /// </summary>
        public static NetworkManager instance;

        /// <summary>
        /// A content manager separate from the game's own, rooted at "Content". It loads the
        /// empty-slot HUD image and is passed to players, avatars and the pickup manager.
        /// </summary>
        ContentManager content;

        public NetworkSession networkSession;

        /// <summary>
        /// One reader and one writer are reused for every packet. A send method must write every
        /// field of a packet before calling SendData.
        /// </summary>
        PacketReader packetReader = new PacketReader();
        PacketWriter packetWriter = new PacketWriter();

        /// <summary>
        /// One-shot flag, set after an invited join succeeds and cleared by the first
        /// HasJoinedFromInvite call.
        /// </summary>
        bool inviteAccepted;
        bool gameStarted;
        public bool quitToMainMenu;
        SpriteFont font;

        /// <summary>
        /// Round length in seconds. It counts down only once startRoundTimer is set, and Reset puts
        /// it back to 120.
        /// </summary>
        float roundTimer = 120;
        /// <summary>
        /// Seconds of pre-round countdown. Draw shows "3" above 3, then "2", "1" and "GO!", and
        /// Update resets it to 4 when it reaches zero.
        /// </summary>
        float countdownTimer = 4;

        public bool gamePaused;
        public bool suddenDeath;
        bool startRoundTimer;
        bool countdown;
        bool showHUD;
        bool gameEnded;
        public bool quitGame;
        float gameEndTimer;
        string winnerGamertag;

        /// <summary>
        /// Captured from PickupManager.instance when this object is built, so that instance must
        /// already exist by then.
        /// </summary>
        public PickupManager pickupManager = PickupManager.instance;

		/// <summary>
		/// Anchor for centred text. Each string is drawn in black at screenCentreOffset, two pixels
		/// down and right of this point, then in white here, which gives it a drop shadow.
		/// </summary>
		public Vector2 screenCentre = new Vector2(640, 360);
		public Vector2 screenCentreOffset = new Vector2(642, 362);

        /// <summary>
        /// While set, Draw shows the gamertag at AllGamers[playerToDraw]. A playerToDraw of -1
        /// shows "CPU Player" instead.
        /// </summary>
        public bool playerIntro;
        public int playerToDraw;

        Texture2D hudImage;
        Texture2D canImage;
        Texture2D noPlayerImage;

        /// <summary>
        /// Latch that lets the host spawn only one pickup during each whole second that matches a
        /// chosen spawn time.
        /// </summary>
        bool spawnedPickup;
        /// <summary>
        /// Spawn times as whole seconds left on the round clock. Only the host fills them, in
        /// GeneratePickups.
        /// </summary>
        int randomPickup1;
        int randomPickup2;
        int randomPickup3;

        /// <summary>
        /// Cleared at the start of UpdatePlayers and set when a pickup packet is applied. Every
        /// local gamer receives the same packet, so only the first copy spawns a pickup each frame.
        /// </summary>
        bool pickupSpawnedThisFrame;

        /// <summary>
        /// Map index chosen in the lobby. A "mapdata" packet overwrites it, and MapChange sends it
        /// to gamers who join later.
        /// </summary>
        public int currentMap;

        public Cue countdownSound;

        public ContentManager Content
        {
            get { return content; }
        }

        /// <summary>
        /// Subscribes to the static invite and sign-in events, so those handlers can run before any
        /// session exists.
        /// </summary>
        public NetworkManager(Game game, GameServiceContainer serv)
            : base(game)
        {
            NetworkSession.InviteAccepted += new EventHandler<InviteAcceptedEventArgs>(NetworkSession_InviteAccepted);
            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);

            instance = this;
            //create our own content manager    
            content = new ContentManager(serv, "Content");
        }

        /// <summary>
        /// Adds a gamer who signs in mid-session as a second local player. It does this only when
        /// that gamer has online privileges, isn't already in the session, the session holds fewer
        /// than four gamers and fewer than two of them are local.
        /// </summary>
        void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            if (networkSession != null && e.Gamer.Privileges.AllowOnlineSessions && PlayerExistsInSession(e.Gamer) == false && networkSession.AllGamers.Count < 4 && networkSession.LocalGamers.Count < 2)
            {
                networkSession.AddLocalGamer(e.Gamer);
            }
        }

        /// <summary>
        /// Uses the font and HUD images held by GameManager.instance, so that manager must be
        /// initialised first.
        /// </summary>
        public override void Initialize()
        {
            font = GameManager.instance.font;

            pickupManager.Initialise(content);
            hudImage = GameManager.instance.hudImage;
            canImage = GameManager.instance.canImage;
            noPlayerImage = Content.Load<Texture2D>("HUD/No_Player");

            base.Initialize();
        }

        /// <summary>
        /// Puts the match back to its start-of-round state on this machine. The session must be
        /// open and every gamer's Tag must already hold an OnlinePlayer, because each is cast and
        /// reset without a null check. The countdown timer and pause flag are left as they are.
        /// </summary>
        public void Reset()
        {
            gameEnded = false;
            quitGame = false;
            gameEndTimer = 0.0f;

            roundTimer = 120;
            startRoundTimer = false;
            suddenDeath = false;
            showHUD = false;

            pickupManager.Reset();

            // Only the host picks new spawn times here. Other machines keep their old values,
            // because only the host's Update spawns pickups.
            GeneratePickups();

            foreach (NetworkGamer g in networkSession.AllGamers)
            {
                OnlinePlayer p = (g.Tag as OnlinePlayer);
                p.Reset();
            }
        }

        /// <summary>
        /// Turns on the countdown and HUD and keeps the countdown cue so other code can stop it.
        /// Update then runs the 4-second countdown and starts the round timer when it ends.
        /// </summary>
        public void StartCountdown()
        {
            countdown = true;
            showHUD = true;
            countdownSound = SoundManager.instance.PlaySound("CountDown");
        }

        public void StartRoundTimer()
        {
            startRoundTimer = true;
        }

        #region network session stuff
        /// <summary>
        /// Disposes any open session and creates a player-match session for the given local and
        /// maximum player counts.
        /// </summary>
        public void CreateNewSession(int localPlayers, int maxPlayers)
        {
            if (networkSession != null)
            {
                networkSession.Dispose();
                networkSession = null;
            }

            // If a signed-in gamer lacks online privileges, Create throws, networkSession stays
            // null and the menu user is shown a warning. Guide.IsVisible is checked first because
            // the Guide shows only one message box at a time.
            try
            {
                networkSession = NetworkSession.Create(NetworkSessionType.PlayerMatch, localPlayers, maxPlayers);
                HookSessionEvents();
            }
            catch (GamerPrivilegeException)
            {
                if (Guide.IsVisible == false)
                {
                    Guide.BeginShowMessageBox(InputState.instance.menuUser, "Avatar Bumper Cars", "To play online, you must sign out all players without Xbox LIVE privileges.", new[] { "OK" }, 0, MessageBoxIcon.Warning, null, null);
                }
            }
        }

        /// <summary>
        /// Looks only at local gamers in the session and matches them by controller index. It
        /// returns false when no session is open.
        /// </summary>
        public bool PlayerExistsInSession(PlayerIndex playerIndex)
        {
            if (networkSession != null)
            {
                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                {
                    if (gamer.SignedInGamer.PlayerIndex == playerIndex)
                    {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Same check as the PlayerIndex overload, but it compares the SignedInGamer objects
        /// themselves. The sign-in handler uses this form.
        /// </summary>
        public bool PlayerExistsInSession(SignedInGamer signedInGamer)
        {
            if (networkSession != null)
            {
                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                {
                    if (gamer.SignedInGamer == signedInGamer)
                    {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Returns the OnlinePlayer on the local gamer using the given controller. It returns null
        /// when no session is open, no local gamer uses that controller or the Tag is not yet set.
        /// </summary>
        public OnlinePlayer GetGamerInSession(PlayerIndex playerIndex)
        {
            if (networkSession != null)
            {
                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                {
                    if (gamer.SignedInGamer.PlayerIndex == playerIndex)
                    {
                        return gamer.Tag as OnlinePlayer;
                    }
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetGamerInSession, but it returns the LocalNetworkGamer itself, which is
        /// what the send methods take.
        /// </summary>
        public LocalNetworkGamer GetLocalNetworkGamer(PlayerIndex playerIndex)
        {
            if (networkSession != null)
            {
                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                {
                    if (gamer.SignedInGamer.PlayerIndex == playerIndex)
                    {
                        return gamer;
                    }
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Searching always disposes any open session first. A caller that searches is therefore
        /// left with no session until it calls JoinSession or CreateNewSession.
        /// </summary>
        public AvailableNetworkSessionCollection FindSessions(int localPlayers)
        {
            if (networkSession == null)
            {
                return NetworkSession.Find(NetworkSessionType.PlayerMatch, localPlayers, null);
            }
            else
            {
                networkSession.Dispose();
                networkSession = null;
                return NetworkSession.Find(NetworkSessionType.PlayerMatch, localPlayers, null);
            }
        }

        /// <summary>
        /// A null session argument does nothing and keeps any current session. Otherwise the old
        /// session is disposed before joining, and events are hooked only when the join returns a
        /// session.
        /// </summary>
        public void JoinSession(AvailableNetworkSession session)
        {
            if (session != null)
            {
                if (networkSession != null)
                {
                    networkSession.Dispose();
                }

                networkSession = NetworkSession.Join(session);

                if (networkSession != null)
                {
                    HookSessionEvents();
                }
            }
        }

        /// <summary>
        /// Hook session events
        /// </summary>
        public void HookSessionEvents()
        {
            // Each call adds another set of handlers, so it runs once for each new session object,
            // right after Create, Join or JoinInvited.
            networkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(networkSession_GamerJoined);
            networkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(networkSession_GamerLeft);
            networkSession.GameStarted += new EventHandler<GameStartedEventArgs>(networkSession_GameStarted);
            networkSession.GameEnded += new EventHandler<GameEndedEventArgs>(networkSession_GameEnded);
            networkSession.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(networkSession_SessionEnded);
        }

        /// <summary>
        /// Runs when a local gamer accepts an invite from the Guide. It either adds that gamer to
        /// the open session or leaves it and joins the inviting session instead.
        /// </summary>
        void NetworkSession_InviteAccepted(object sender, InviteAcceptedEventArgs e)
        {
            //the invide is a request to join the current session - so we should just add the local gamer into the existing session
            if (e.IsCurrentSession)
            {
                // Unlike the sign-in handler, this path does not check the session's player limits
                // before adding the gamer.
                if (networkSession != null && e.Gamer.Privileges.AllowOnlineSessions && PlayerExistsInSession(e.Gamer.PlayerIndex) == false)
                {
                    networkSession.AddLocalGamer(e.Gamer);
                }
            }
            else
            {
                //here the invite is for a different game... so we leave any current session...
                if (networkSession != null)
                {
                    networkSession.Dispose();
                    networkSession = null;
                }

                //now check to see if the incoming gamer can play online...if so join the session otherwise just return to menu
                if (e.Gamer.Privileges.AllowOnlineSessions)
                {
                    // List of players who are interested in joining the session     
                    List<SignedInGamer> players = new List<SignedInGamer>();

                    // Add the player who accepted the invitation       
                    players.Add(e.Gamer);

                    //Check for any other players on this xbox profile and add them    
                    foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers)
                    {
                        // Every other signed-in gamer with online privileges joins along with the
                        // one who accepted, so all local players move to the new session together.
                        if (((gamer != e.Gamer) && (gamer.Privileges.AllowOnlineSessions)))
                        {
                            players.Add(gamer);
                        }
                    }

                    //Now we join the network session     
                    try
                    {
                        // If any gamer in the list lacks privileges, the exception is swallowed.
                        // networkSession then stays null and inviteAccepted stays false, so
                        // HasJoinedFromInvite reports no join.
                        networkSession = NetworkSession.JoinInvited(players);
                        HookSessionEvents();
                        inviteAccepted = true;
                    }
                    catch (GamerPrivilegeException)
                    {
                    }
                }
                //we always set the invited player to be the menuUser so that we know who went to the blade and we can show them avatar lobby first           
                if (InputState.instance.menuUserSet == false)
                {
                    InputState.instance.menuUser = e.Gamer.PlayerIndex;
                    InputState.instance.menuUserSet = true;
                }
            }
        }

        /// <summary>
        /// Returns true once per successful invited join, then clears the flag, so only the first
        /// caller each time sees it.
        /// </summary>
        public bool HasJoinedFromInvite()
        {
            if (inviteAccepted)
            {
                inviteAccepted = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// One-shot read of the GameStarted event, following the same rule as HasJoinedFromInvite.
        /// </summary>
        public bool HasGameStarted()
        {
            if (gameStarted == true)
            {
                gameStarted = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Event handler for leaving a networksession - called when a player host/players leaves
        /// </summary>
        void networkSession_SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            // Reset runs before the flag is raised, so the menu-return code sees a reset match.
            Reset();

            quitToMainMenu = true;
        }


        /// <summary>
        /// Event handler when the game finishes - called on all machines.
        /// </summary>
        void networkSession_GameEnded(object sender, GameEndedEventArgs e)
        {
            // Raised on every machine. quitGame is also set locally five seconds after a winner is
            // found, whichever comes first.
            Reset();

            quitGame = true;
        }


        /// <summary>
        /// Event handler for when the game starts - called on all machines
        /// </summary>
        void networkSession_GameStarted(object sender, GameStartedEventArgs e)
        {
            gameStarted = true;
        }

        /// <summary>
        /// Event handler when a gamer leaves the session
        /// </summary>
        void networkSession_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            // Leaving shifts the later gamers down in AllGamers, so every remaining player gets
            // its ID from its new index. For example, if gamer 1 of 0–3 leaves, the old gamers 2
            // and 3 become IDs 1 and 2.
            for (int i = 0; i < networkSession.AllGamers.Count; i++)
            {
                OnlinePlayer gamer = networkSession.AllGamers[i].Tag as OnlinePlayer;
                if (gamer != null)
                {
                    gamer.SetID(i);

                    // Start positions are moved only in the lobby. During play, players keep their
                    // current places on the track.
                    if (networkSession.SessionState == NetworkSessionState.Lobby)
                    {
                        gamer.SetPosOnline(i);
                        gamer.vehicle.SetPosOnline(i);
                        gamer.avatar.SetPosOnline(i);
                    }
                }
            }
        }

        /// <summary>
        /// Event Handler when a gamer joins the session
        /// </summary>
        void networkSession_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            // Every joining gamer gets a new OnlinePlayer, whether local or remote. The Tag is set
            // last, after the player is set up.
            OnlinePlayer newPlayer = new OnlinePlayer(e.Gamer);
            newPlayer.Initialise(Content);

            //get the avatar description and set it for local gamers
            if (e.Gamer.IsLocal)
            {
                // Every local gamer resends its avatar, not just the new one, so remote machines
                // hold current data for all of them.
                foreach (LocalNetworkGamer localPlayer in networkSession.LocalGamers)
                {
                    //send the avatar Data and control type data
                    SendAvatarData(localPlayer);

                    //now attach the avatarinformation to the gamer
                    if (localPlayer.Id == e.Gamer.Id)
                    {
                        // A local gamer's avatar comes straight from its signed-in profile. Remote
                        // gamers' avatars arrive later through "avatardata" packets.
                        newPlayer.avatar.SetDescription(localPlayer.SignedInGamer.Avatar);
                        newPlayer.avatar.Initialise(content);

                        //set the ID and Pos of this player
                        for (int j = 0; j < networkSession.AllGamers.Count; j++)
                        {
                            // The new gamer's index in AllGamers becomes its ID and its lobby slot
                            // for player, vehicle and avatar.
                            if (networkSession.AllGamers[j].Id == localPlayer.Id)
                            {
                                newPlayer.SetID(j);
                                newPlayer.SetPosOnline(j);
                                newPlayer.vehicle.SetPosOnline(j);
                                newPlayer.avatar.SetPosOnline(j);
                                break;
                            }
                        }
                        break;
                    }
                }

                //now that we have the avatar description we can set player tag
                e.Gamer.Tag = newPlayer;

                // The local branch returns here, so IDs of other players are not recomputed when a
                // local gamer joins.
                return;
            }
            else
            {
                //if this player is not local then send this info about our local players
                foreach (LocalNetworkGamer locGamer in networkSession.LocalGamers)
                {
                    // The remote newcomer learns this machine's avatars and colours from these
                    // packets. Colour is sent only for local gamers whose Tag is already set.
                    SendAvatarData(locGamer);
                    SendLobbyControls(locGamer);
                }

                // Tells the newcomer the current map, since it missed any earlier "mapdata"
                // packet.
                MapChange(currentMap);

               //now that we have the avatar description we can set player tag
                e.Gamer.Tag = newPlayer;

                //set the ID and Pos of this player
                for (int i = 0; i < networkSession.AllGamers.Count; i++)
                {
                    // Tags are set before this pass, so the newcomer is placed too. Gamers whose
                    // Tag is still null are skipped.
                    OnlinePlayer gamer = networkSession.AllGamers[i].Tag as OnlinePlayer;
                    if (gamer != null)
                    {
                        gamer.SetID(i);
                        gamer.SetPosOnline(i);
                        gamer.vehicle.SetPosOnline(i);
                        gamer.avatar.SetPosOnline(i);
                    }
                }
            }
        }

        #endregion


        #region send and recieve network packets
        /// <summary>
        /// Drains every queued lobby packet for one local gamer. Packets sent by any local gamer
        /// are skipped, because this machine already holds that state. Each packet starts with a
        /// string tag that picks how the rest is read, and an unknown tag is ignored.
        /// </summary>
        public void ReceiveLobbyData(LocalNetworkGamer gamer)
        {
            // Keep reading as long as incoming data is available.
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;
                // Read a single packet from the network.
                gamer.ReceiveData(packetReader, out sender);

                // Discard the packet if this gamer sent it, 
                // as we already know what local position is.
                if (!sender.IsLocal)
                {
                    // Read this packet's message type.  
                    string packetType = packetReader.ReadString();

                    switch (packetType)
                    {

                        case ("colourdata"):
                            {
                                // The colour packet is applied to the sender's Tag without a null
                                // check, so it expects the Tag to be set.
                                OnlinePlayer p = sender.Tag as OnlinePlayer;

                                // The int is the UsableColour value cast by SendLobbyControls.
                                // Each value maps to the matching XNA Color for the vehicle, and a
                                // value outside the listed colours leaves the vehicle colour
                                // unchanged.
                                p.playerColour = (UsableColour)packetReader.ReadInt32();
                                switch (p.playerColour)
                                {
                                    case (UsableColour.Black):
                                        {
                                            p.vehicle.actualColour = Color.Black;
                                            break;
                                        }
                                    case (UsableColour.DarkBlue):
                                        {
                                            p.vehicle.actualColour = Color.DarkBlue;
                                            break;
                                        }
                                    case (UsableColour.Green):
                                        {
                                            p.vehicle.actualColour = Color.Green;
                                            break;
                                        }
                                    case (UsableColour.LightBlue):
                                        {
                                            p.vehicle.actualColour = Color.LightBlue;
                                            break;
                                        }
                                    case (UsableColour.Orange):
                                        {
                                            p.vehicle.actualColour = Color.Orange;
                                            break;
                                        }
                                    case (UsableColour.Pink):
                                        {
                                            p.vehicle.actualColour = Color.Pink;
                                            break;
                                        }
                                    case (UsableColour.Purple):
                                        {
                                            p.vehicle.actualColour = Color.Purple;
                                            break;
                                        }
                                    case (UsableColour.Red):
                                        {
                                            p.vehicle.actualColour = Color.Red;
                                            break;
                                        }
                                    case (UsableColour.White):
                                        {
                                            p.vehicle.actualColour = Color.White;
                                            break;
                                        }
                                    case (UsableColour.Yellow):
                                        {
                                            p.vehicle.actualColour = Color.Yellow;
                                            break;
                                        }
                                }              
                                break;
                            }
                        case ("avatardata"):
                            {
                                // Reads a fixed block of 1021 bytes and builds the sender's avatar
                                // description from it.
                                byte[] avatarData = packetReader.ReadBytes(1021);
                                OnlinePlayer p = sender.Tag as OnlinePlayer;
                                if (p != null)
                                {
                                    p.avatar.SetDescription(new AvatarDescription(avatarData));
                                    p.avatar.Initialise(content);

                                    //update the ID and Pos of this player
                                    for (int j = 0; j < networkSession.AllGamers.Count; j++)
                                    {
                                        // The sender's ID is taken again from its current index in
                                        // AllGamers, because joins and leaves can shift indexes
                                        // between packets.
                                        if (networkSession.AllGamers[j].Id == sender.Id)
                                        {
                                            p.SetID(j);
                                            break;
                                        }
                                    }
                                }
                                break;
                            }
                        case ("mapdata"):
                            {
                                // Overwrites the local map choice with the sender's, so the last
                                // "mapdata" received wins.
                                currentMap = packetReader.ReadInt32();
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Drains every queued game packet for one local gamer, skipping packets from local
        /// senders. Each packet starts with an int code: 0 gas can hit, 1 vehicle state, 2 pickup
        /// spawn and 3 pickup collected. An unknown code is ignored.
        /// </summary>
        public void ReceiveGameData(LocalNetworkGamer gamer)
        {
            // Keep reading as long as incoming data is available.
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;
                // Read a single packet from the network.
                gamer.ReceiveData(packetReader, out sender);

                // Discard the packet if this gamer sent it,              
                // as we already know what their position is.
                if (!sender.IsLocal)
                {
                    // recieve their position information.  
                    int dataType = packetReader.ReadInt32();

                    // A gas-can hit carries no further data. It only tells the sender's
                    // OnlinePlayer on this machine that it was hit.
                    if (dataType == 0)
                    {
                        OnlinePlayer gamerSender = sender.Tag as OnlinePlayer;
                        gamerSender.HitGasCan();
                    }
                    else if (dataType == 1)
                    {
                        OnlinePlayer gamerSender = sender.Tag as OnlinePlayer;

                        // These fields are read in the order SendGameData writes them: position,
                        // rotation, dead flag and can count.
                        Vector3 pos = packetReader.ReadVector3();
                        float rot = packetReader.ReadSingle();
                        bool dead = packetReader.ReadBoolean();
                        int cans = packetReader.ReadInt32();
                        gamerSender.UpdateRemoteDetails(pos, rot, dead, cans);
                    }
                    else if (dataType == 2)
                    {
                        // When a pickup has already spawned this frame, the rest of this packet is
                        // left unread. That is harmless, because the next ReceiveData call refills
                        // the reader.
                        if (!pickupSpawnedThisFrame)
                        {
                            Vector3 pos = packetReader.ReadVector3();
                            int type = packetReader.ReadInt32();
                            pickupManager.GeneratePickup(pos, type);
                            pickupSpawnedThisFrame = true;
                        }
                    }
                    else if (dataType == 3)
                    {
                        OnlinePlayer gamerSender = sender.Tag as OnlinePlayer;
                        AddCanToRemotePlayer(gamerSender);
                    }
                }
            }
        }

        #region generate shared data
        /// <summary>
        /// On the host, picks one spawn time in each of three windows of the 120-second round.
        /// Next(30) gives 0–29, so the windows are 91–120, 61–90 and 31–60 seconds left; for
        /// example, a draw of 12 for the first gives a spawn at 108.
        /// </summary>
        public void GeneratePickups()
        {
            if (networkSession.IsHost)
            {
                Random r = new Random();
                randomPickup1 = 120 - r.Next(30);
                randomPickup2 = 90 - r.Next(30);
                randomPickup3 = 60 - r.Next(30);
            }
        }
        #endregion

        #region send Data

        /// <summary>
        /// Sends the "avatardata" tag and then the gamer's avatar description bytes.
        /// ReceiveLobbyData reads these back with a fixed-length ReadBytes.
        /// </summary>
        public void SendAvatarData(LocalNetworkGamer gamer)
        {
            packetWriter.Write("avatardata");
            packetWriter.Write(gamer.SignedInGamer.Avatar.Description);
            // SendData sends what has been written so far and empties the writer, ready for the
            // next packet.
            gamer.SendData(packetWriter, SendDataOptions.None);
        }

        /// <summary>
        /// Sends the local player's colour as an int. It sends nothing while the gamer's Tag is not
        /// yet set.
        /// </summary>
        public void SendLobbyControls(LocalNetworkGamer gamer)
        {
            OnlinePlayer gamerSender = gamer.Tag as OnlinePlayer;
            if (gamerSender != null)
            {
                packetWriter.Write("colourdata");
                packetWriter.Write((int)gamerSender.playerColour);
                gamer.SendData(packetWriter, SendDataOptions.None);
            }
        }

        /// <summary>
        /// Per-frame state packet with code 1. The Tag must hold an OnlinePlayer, and the field
        /// order must match the code-1 branch of ReceiveGameData.
        /// </summary>
        public void SendGameData(LocalNetworkGamer g)
        {
            OnlinePlayer p = g.Tag as OnlinePlayer;

            packetWriter.Write(1);
            packetWriter.Write(p.vehicle.position);
            packetWriter.Write(p.vehicle.rotation);
            packetWriter.Write(p.vehicle.dead);
            packetWriter.Write(p.noOfGasCans);
    
            g.SendData(packetWriter, SendDataOptions.None);
        }

        /// <summary>
        /// Code-0 packet telling the other machines that this gamer hit a gas can.
        /// </summary>
        public void HitCan(LocalNetworkGamer g)
        {
            packetWriter.Write(0);

            g.SendData(packetWriter, SendDataOptions.None);
        }

        /// <summary>
        /// Code-3 packet. Receivers add a can to the sender's OnlinePlayer, with the same three-can
        /// cap as here.
        /// </summary>
        public void SendHitPickup(LocalNetworkGamer g)
        {
            packetWriter.Write(3);

            g.SendData(packetWriter, SendDataOptions.None);
        }


        /// <summary>
        /// Code-2 packet with a pickup's position and type. It is sent through the first local
        /// gamer only, so each remote machine gets one copy from this machine.
        /// </summary>
        public void SendPickupData(Vector3 pos, int type)
        {
            packetWriter.Write(2);
            packetWriter.Write(pos);
            packetWriter.Write(type);

            networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.None);
        }

        /// <summary>
        /// Tells everyone the chosen map. It uses the first local gamer, so the session must hold
        /// at least one local gamer.
        /// </summary>
        public void MapChange(int map)
        {
            packetWriter.Write("mapdata");
            packetWriter.Write(map);

            networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.None);
        }

        #endregion
        #region receive data

        /// <summary>
        /// Speeds up the local player driving this vehicle by 1.5 times. A vehicle that is already
        /// speeding is left unchanged, so the boost never stacks; for example, 10 becomes 15 once
        /// and stays 15 on a second pickup.
        /// </summary>
        public void HitSpeedPickup(OnlineVehicle v)
        {
            foreach (LocalNetworkGamer g in networkSession.LocalGamers)
            {
                OnlinePlayer p = g.Tag as OnlinePlayer;
                if (p.vehicle == v)
                {
                    if (p.isSpeeding == false)
                    {
                        p.vehicle.moveSpeed *= 1.5f;
                        p.isSpeeding = true;
                        p.speedTimer = 0.0f;
                    }
                    else
                    {
                        return;
                    }
                    break;
                }
            }

        }

        /// <summary>
        /// Adds a can to the local player driving this vehicle, up to three. The player count and
        /// the vehicle's count both go up, so they stay equal.
        /// </summary>
        public void HitGasPickup(OnlineVehicle v)
        {
            foreach (LocalNetworkGamer g in networkSession.LocalGamers)
            {
                OnlinePlayer p = g.Tag as OnlinePlayer;
                if (p.vehicle == v)
                {
                    if (p.noOfGasCans < 3)
                    {
                        p.noOfGasCans++;
                        p.vehicle.noOfCans++;
                    }
                }
            }
        }

        /// <summary>
        /// Remote version of HitGasPickup. It applies the same three-can cap when a code-3 packet
        /// arrives.
        /// </summary>
        public void AddCanToRemotePlayer(OnlinePlayer p)
        {
            if (p.noOfGasCans < 3)
            {
                p.noOfGasCans++;
                p.vehicle.noOfCans++;
            }
        }
        #endregion
        #endregion

        #region update stuff
        public override void Update(GameTime gameTime)
        {
            //get elapsed time
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            //only do all of this if we're in a network game.
            if (networkSession != null && networkSession.IsDisposed == false)
            {
                // A failed session update disposes the session and sends the game back to the
                // menu. The flag check below then keeps this frame from touching the null session.
                try
                {
                    //Update our network session.
                    networkSession.Update();
                }
                catch (Exception)
                {
                    networkSession.Dispose();
                    networkSession = null;

                    quitToMainMenu = true;
                }

                if (quitToMainMenu == false)
                {
                    //Are we in the lobby?
                    if (networkSession.SessionState == NetworkSessionState.Lobby)
                    {
                        //get the latest lobby data
                        foreach (LocalNetworkGamer g in networkSession.LocalGamers)
                        {
                            ReceiveLobbyData(g);
                        }

                        // A match needs at least two gamers who are all ready. Reset runs on every
                        // machine each frame until the session leaves the lobby, and only the host
                        // calls StartGame.
                        if (networkSession.IsEveryoneReady && networkSession.AllGamers.Count > 1)
                        {
                            //do any first time reset setup stuff here
                            Reset();

                            //Will !always! Start the game and skip the pregame lobby
                            if (networkSession.IsHost)
                            {
                                networkSession.StartGame();
                            }
                        }
                    }
                    else if (networkSession.SessionState == NetworkSessionState.Playing)
                    {
                        //do the countdown if required
                        if (countdown == true)
                        {
                            // Counts down from 4, and the countdown ends at zero. For example, at
                            // 60 frames a second it lasts about 240 frames, and the round timer
                            // starts on the frame it ends.
                            countdownTimer -= elapsed;
                            if (countdownTimer <= 0.0f)
                            {
                                countdown = false;
                                // Reset to 4 so the next StartCountdown begins a full countdown.
                                countdownTimer = 4.0f;

                                //turn on round timer
                                startRoundTimer = true;
                            }
                        }

                        //update the round timer
                        if (startRoundTimer == true)
                        {
                            roundTimer -= elapsed;

                            //should we spawn a power up
                            if (networkSession.IsHost)
                            {
                                // Compares whole seconds left with the host's spawn times. For
                                // example, with randomPickup1 at 108, every frame from 108.99 down
                                // to 108.0 matches, and the latch lets only the first of them
                                // spawn. The latch clears on the first frame that doesn't match.
                                if ((int)roundTimer == randomPickup1 || (int)roundTimer == randomPickup2 || (int)roundTimer == randomPickup3)
                                {
                                    if (spawnedPickup == false)
                                    {
                                        int type;
                                        Vector3 pos;
                                        pickupManager.SpawnPickupOnline(out type, out pos);

                                        spawnedPickup = true;
                                        // Only the host spawns pickups itself. Other machines get
                                        // the position and type through this code-2 packet.
                                        SendPickupData(pos, type);
                                    }
                                }
                                else
                                    spawnedPickup = false;
                            }

                            // The timer is clamped at zero and sudden death starts once. Every
                            // player not yet out drops to exactly one can, whatever they held.
                            if (roundTimer <= 0.0f)
                            {
                                roundTimer = 0.0f;

                                //set sudden death - once per round
                                if (suddenDeath == false)
                                {
                                    //first time this has been executed so play sound
                                    suddenDeath = true;
                                    roundTimer = 0.0f;
                                    SoundManager.instance.PlaySound("SuddenDeath");

                                    // Sudden death changes can counts on each machine for every
                                    // gamer, local and remote, so all machines apply the same rule
                                    // without sending a packet.
                                    foreach (NetworkGamer g in networkSession.AllGamers)
                                    {
                                        OnlinePlayer p = g.Tag as OnlinePlayer;

                                        if (p.playerOut == false)
                                        {
                                            p.noOfGasCans = 1;
                                            p.vehicle.noOfCans = 1;
                                        }
                                    }
                                }
                            }
                        }

                        //do we have a winner?
                        if (gameEnded == false)
                        {
                            // Runs every frame until a result is found. Each gamer's Tag must hold
                            // an OnlinePlayer, since the dead flag is read without a null check.
                            int count = 0;
                            foreach (NetworkGamer g in networkSession.AllGamers)
                            {
                                OnlinePlayer p = g.Tag as OnlinePlayer;
                                if (p.vehicle.dead == false)
                                    count++;
                            }

                            //one left wins; none left, when the last two die on the same frame, is no winner
                            if (count <= 1)
                            {
                                // Stopping the round timer freezes the clock shown on the HUD, and
                                // gameEnded starts the five-second end timer on the next frame.
                                startRoundTimer = false;
                                gameEnded = true;
                                // Cleared first so that a round where nobody survives leaves no
                                // winner, and Draw then shows no winner text.
                                winnerGamertag = null;

                                foreach (NetworkGamer g in networkSession.AllGamers)
                                {
                                    OnlinePlayer p = g.Tag as OnlinePlayer;

                                    // The one surviving vehicle, if any, is the winner. Wheel
                                    // motion is zeroed for every vehicle so they stop turning on
                                    // the end screen.
                                    if (p.vehicle.dead == false)
                                    {
                                        winnerGamertag = g.Gamertag;
                                        p.HasWon();
                                    }

                                    p.vehicle.wheelRotation = 0;
                                    p.vehicle.wheelTurn = 0;
                                }
                            }
                        }
                        else
                        {
                            //update game end timer
                            gameEndTimer += elapsed;
                            // Five seconds after the result, the game quits the match on this
                            // machine.
                            if (gameEndTimer > 5)
                            {
                                quitGame = true;
                            }
                        }

                        // Pickups update only while playing, after the timers and winner check for
                        // this frame.
                        pickupManager.Update(gameTime);
                    }
                }
            }

            //update the base
            base.Update(gameTime);
        }

        /// <summary>
        /// Runs the per-frame play step. For each local gamer it drains incoming packets, runs
        /// collisions against the boundary, updates the player from its controller and sends its
        /// state. It then runs collisions and timers for remote players. The session must be open
        /// and every Tag set.
        /// </summary>
        public void UpdatePlayers(GameTime gameTime, VertexPositionColor[] boundary)
        {
            // Cleared before any packet is read this frame, so one pickup may spawn per frame.
            pickupSpawnedThisFrame = false;

            //update our local players within the session
            foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
            {
                // Packets are read before the local update, so collisions use the latest remote
                // positions.
                ReceiveGameData(gamer);

                OnlinePlayer localGamer = gamer.Tag as OnlinePlayer;

                //check for collisions before we update local players vehicles		
                localGamer.DoCollisions(boundary);

                //update the local player
                localGamer.UpdateOnline(gameTime, gamer.SignedInGamer.PlayerIndex);

                //send this players game data
                SendGameData(gamer);
            }

            //check for remote collisions
            foreach (NetworkGamer gamer in networkSession.RemoteGamers)
            {
                // Remote players are moved by the packets read above, so here they only get
                // collision checks and timer updates.
                OnlinePlayer remoteGamer = gamer.Tag as OnlinePlayer;
                remoteGamer.DoRemoteCollisions();
                remoteGamer.UpdateRemoteTimers(gameTime);
            }
        }
        #endregion

        #region Draw Stuff

        /// <summary>
        /// Chooses which player's name the intro shows. The index counts into AllGamers, or is -1
        /// for the CPU label.
        /// </summary>
        public void PlayerToDraw(int p)
        {
            playerToDraw = p;
        }

        /// <summary>
        /// Draws the intro name, countdown, HUD and winner text in one sprite batch. Each text item
        /// is drawn in black two pixels off and then in white on top.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch sb)
        {
            // SaveState makes End restore the device state that Begin changed, so any 3D drawing
            // that follows is not affected.
            sb.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

            if (playerIntro == true)
            {
                Vector2 offset;
                switch (playerToDraw)
                {
                    case (0):
                        {
                            // The name is drawn only when the index is inside AllGamers. For
                            // example, with two gamers a playerToDraw of 2 draws nothing. The four
                            // cases draw the same way.
                            if (networkSession.AllGamers.Count >= playerToDraw + 1 && networkSession.AllGamers[playerToDraw] != null)
                            {
                                offset = font.MeasureString(networkSession.AllGamers[playerToDraw].Gamertag);
                                sb.DrawString(font, networkSession.AllGamers[playerToDraw].Gamertag, new Vector2(642, 502) - offset / 2, Color.Black);
                                sb.DrawString(font, networkSession.AllGamers[playerToDraw].Gamertag, new Vector2(640, 500) - offset / 2, Color.White);
                            }
                            break;
                        }
                    case (1):
                        {
                            if (networkSession.AllGamers.Count >= playerToDraw + 1 && networkSession.AllGamers[playerToDraw] != null)
                            {
                                offset = font.MeasureString(networkSession.AllGamers[playerToDraw].Gamertag);
                                sb.DrawString(font, networkSession.AllGamers[playerToDraw].Gamertag, new Vector2(642, 502) - offset / 2, Color.Black);
                                sb.DrawString(font, networkSession.AllGamers[playerToDraw].Gamertag, new Vector2(640, 500) - offset / 2, Color.White);
                            }
                            break;
                        }
                    case (2):
                        {
                            if (networkSession.AllGamers.Count >= playerToDraw + 1 && networkSession.AllGamers[playerToDraw] != null)
                            {
                                offset = font.MeasureString(networkSession.AllGamers[playerToDraw].Gamertag);
                                sb.DrawString(font, networkSession.AllGamers[playerToDraw].Gamertag, new Vector2(642, 502) - offset / 2, Color.Black);
                                sb.DrawString(font, networkSession.AllGamers[playerToDraw].Gamertag, new Vector2(640, 500) - offset / 2, Color.White);
                            }
                            break;
                        }
                    case (3):
                        {
                            if (networkSession.AllGamers.Count >= playerToDraw + 1 && networkSession.AllGamers[playerToDraw] != null)
                            {
                                offset = font.MeasureString(networkSession.AllGamers[playerToDraw].Gamertag);
                                sb.DrawString(font, networkSession.AllGamers[playerToDraw].Gamertag, new Vector2(642, 502) - offset / 2, Color.Black);
                                sb.DrawString(font, networkSession.AllGamers[playerToDraw].Gamertag, new Vector2(640, 500) - offset / 2, Color.White);
                            }
                            break;
                        }
                    case (-1):
                        {
                            offset = font.MeasureString("CPU Player");
                            sb.DrawString(font, "CPU Player", new Vector2(642, 502) - offset / 2, Color.Black);
                            sb.DrawString(font, "CPU Player", new Vector2(640, 500) - offset / 2, Color.White);
                            break;
                        }
                }
            }

            if (countdown == true)
            {
                // Each number shows while the timer is inside its one-second band. For example, at
                // 2.4 seconds left it shows "2".
                if (countdownTimer > 3.0f)
                {
                    Vector2 offset = font.MeasureString("3");
                    sb.DrawString(font, "3", screenCentreOffset - offset / 2, Color.Black);
                    sb.DrawString(font, "3", screenCentre - offset / 2, Color.White);
                }
                else if (countdownTimer > 2.0f && countdownTimer < 3.0f)
                {
                    Vector2 offset = font.MeasureString("2");
                    sb.DrawString(font, "2", screenCentreOffset - offset / 2, Color.Black);
                    sb.DrawString(font, "2", screenCentre - offset / 2, Color.White);
                }
                else if (countdownTimer > 1.0f && countdownTimer < 2.0f)
                {
                    Vector2 offset = font.MeasureString("1");
                    sb.DrawString(font, "1", screenCentreOffset - offset / 2, Color.Black);
                    sb.DrawString(font, "1", screenCentre - offset / 2, Color.White);
                }
                else if (countdownTimer > 0.0f && countdownTimer < 1.0f)
                {
                    Vector2 offset = font.MeasureString("GO!");
                    sb.DrawString(font, "GO!", screenCentreOffset - offset / 2, Color.Black);
                    sb.DrawString(font, "GO!", screenCentre - offset / 2, Color.White);
                }
            }

            if (showHUD == true)
            {
                sb.Draw(hudImage, Vector2.Zero, Color.White);

                // Splits the remaining seconds into minutes and a zero-padded seconds part. For
                // example, 75.4 becomes "1:15" and 65.0 becomes "1:05".
                int min = (int)roundTimer / 60;
                int sec = (int)roundTimer % 60;
                string secString = sec.ToString();
                if (sec < 10)
                    secString = "0" + sec.ToString();
                Vector2 pos = new Vector2(640, 127);
                Vector2 offset = font.MeasureString(min.ToString() + ":" + secString);
                sb.DrawString(font, min.ToString() + ":" + secString, pos - offset / 2 + new Vector2(2, 2), Color.Black);
                sb.DrawString(font, min.ToString() + ":" + secString, pos - offset / 2, Color.White);

                if (suddenDeath == true)
                {
                    offset = font.MeasureString("Sudden Death!");
                    sb.DrawString(font, "Sudden Death!", new Vector2(642, 162) - offset / 2, Color.Black);
                    sb.DrawString(font, "Sudden Death!", new Vector2(640, 160) - offset / 2, Color.White);
                }

                foreach (NetworkGamer g in networkSession.AllGamers)
                {
                    OnlinePlayer player = (g.Tag as OnlinePlayer);
                    // Each player's HUD slot comes from its index. Index 0 is top-left, 1
                    // top-right, 2 bottom-left and 3 bottom-right, and the slot shows the gamer
                    // picture and one can image for each can, 36 pixels apart.
                    if (player.index == 0)
                    {
                        sb.Draw(player.gamerPic, new Vector2(152, 105), Color.White);

                        // Only counts of 1 to 3 draw cans, so a player with no cans shows an empty
                        // can row.
                        if (player.noOfGasCans == 3)
                        {
                            sb.Draw(canImage, new Vector2(149, 173), Color.White);
                            sb.Draw(canImage, new Vector2(149 + 36, 173), Color.White);
                            sb.Draw(canImage, new Vector2(149 + 72, 173), Color.White);
                        }
                        else if (player.noOfGasCans == 2)
                        {
                            sb.Draw(canImage, new Vector2(149, 173), Color.White);
                            sb.Draw(canImage, new Vector2(149 + 36, 173), Color.White);
                        }
                        else if (player.noOfGasCans == 1)
                        {
                            sb.Draw(canImage, new Vector2(149, 173), Color.White);
                        }
                    }
                    else if (player.index == 1)
                    {
                        sb.Draw(player.gamerPic, new Vector2(1045, 105), Color.White);

                        if (player.noOfGasCans == 3)
                        {
                            sb.Draw(canImage, new Vector2(1042, 173), Color.White);
                            sb.Draw(canImage, new Vector2(1042 + 36, 173), Color.White);
                            sb.Draw(canImage, new Vector2(1042 + 72, 173), Color.White);
                        }
                        else if (player.noOfGasCans == 2)
                        {
                            sb.Draw(canImage, new Vector2(1042, 173), Color.White);
                            sb.Draw(canImage, new Vector2(1042 + 36, 173), Color.White);
                        }
                        else if (player.noOfGasCans == 1)
                        {
                            sb.Draw(canImage, new Vector2(1042, 173), Color.White);
                        }
                    }
                    else if (player.index == 2)
                    {
                        sb.Draw(player.gamerPic, new Vector2(152, 510), Color.White);

                        if (player.noOfGasCans == 3)
                        {
                            sb.Draw(canImage, new Vector2(149, 578), Color.White);
                            sb.Draw(canImage, new Vector2(149 + 36, 578), Color.White);
                            sb.Draw(canImage, new Vector2(149 + 72, 578), Color.White);
                        }
                        else if (player.noOfGasCans == 2)
                        {
                            sb.Draw(canImage, new Vector2(149, 578), Color.White);
                            sb.Draw(canImage, new Vector2(149 + 36, 578), Color.White);
                        }
                        else if (player.noOfGasCans == 1)
                        {
                            sb.Draw(canImage, new Vector2(149, 578), Color.White);
                        }
                    }
                    else if (player.index == 3)
                    {
                        sb.Draw(player.gamerPic, new Vector2(1045, 510), Color.White);

                        if (player.noOfGasCans == 3)
                        {
                            sb.Draw(canImage, new Vector2(1042, 578), Color.White);
                            sb.Draw(canImage, new Vector2(1042 + 36, 578), Color.White);
                            sb.Draw(canImage, new Vector2(1042 + 72, 578), Color.White);
                        }
                        else if (player.noOfGasCans == 2)
                        {
                            sb.Draw(canImage, new Vector2(1042, 578), Color.White);
                            sb.Draw(canImage, new Vector2(1042 + 36, 578), Color.White);
                        }
                        else if (player.noOfGasCans == 1)
                        {
                            sb.Draw(canImage, new Vector2(1042, 578), Color.White);
                        }
                    }
                }

                //For network games do this
                if (networkSession.AllGamers.Count == 2)
                {
                    // Slots with no gamer get the empty-slot image. Two gamers fill the top slots,
                    // so both bottom slots are empty, and three gamers leave only bottom-right
                    // empty.
                    sb.Draw(noPlayerImage, new Vector2(152, 510), Color.White);
                    sb.Draw(noPlayerImage, new Vector2(1045, 510), Color.White);
                }
                else if (networkSession.AllGamers.Count == 3)
                {
                    sb.Draw(noPlayerImage, new Vector2(1045, 510), Color.White);
                }
            }

            //the winner's gamertag is kept, as the winner may leave before the end screen closes
            if (gameEnded == true && winnerGamertag != null)
            {
                // Shown from the frame a winner is found until the match is left. It is drawn
                // centred with the same shadow as the other text.
                Vector2 offset = font.MeasureString(winnerGamertag + " Wins!");
                sb.DrawString(font, winnerGamertag + " Wins!", screenCentreOffset - offset / 2, Color.Black);
                sb.DrawString(font, winnerGamertag + " Wins!", screenCentre - offset / 2, Color.White);
            }

            sb.End();
        }
        #endregion
    }
}
