// Stand-in for XNA 3.1's Xbox LIVE networking (Microsoft.Xna.Framework.Net): sessions inside one process, other consoles played by tests.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        PlayerMatch
    }

    public enum NetworkSessionState
    {
        Lobby,
        Playing
    }

    public enum SendDataOptions
    {
        None
    }

    /// <summary>The game only passes null to Find; no properties are kept.</summary>
    public class NetworkSessionProperties
    {
        internal NetworkSessionProperties() { }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }

        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        internal GamerLeftEventArgs() { }
    }

    public class GameStartedEventArgs : EventArgs
    {
        internal GameStartedEventArgs() { }
    }

    public class GameEndedEventArgs : EventArgs
    {
        internal GameEndedEventArgs() { }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        internal NetworkSessionEndedEventArgs() { }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
        internal InviteAcceptedEventArgs(SignedInGamer gamer, bool isCurrentSession)
        {
            Gamer = gamer;
            IsCurrentSession = isCurrentSession;
        }

        public SignedInGamer Gamer { get; private set; }
        public bool IsCurrentSession { get; private set; }
    }

    public class PacketWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;

        public PacketWriter() { writer = new BinaryWriter(stream); }

        public void Write(bool value) { writer.Write(value); }
        public void Write(int value) { writer.Write(value); }
        public void Write(float value) { writer.Write(value); }
        public void Write(string value) { writer.Write(value); }
        public void Write(byte[] buffer) { writer.Write(buffer); }

        public void Write(Vector3 value)
        {
            writer.Write(value.X);
            writer.Write(value.Y);
            writer.Write(value.Z);
        }

        /// <summary>The bytes written so far; the writer is left empty, as SendData leaves it.</summary>
        internal byte[] Take()
        {
            writer.Flush();
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            stream.Position = 0;
            return data;
        }
    }

    public class PacketReader
    {
        BinaryReader reader = new BinaryReader(new MemoryStream(new byte[0]));

        public PacketReader() { }

        public bool ReadBoolean() { return reader.ReadBoolean(); }
        public int ReadInt32() { return reader.ReadInt32(); }
        public float ReadSingle() { return reader.ReadSingle(); }
        public string ReadString() { return reader.ReadString(); }
        public byte[] ReadBytes(int count) { return reader.ReadBytes(count); }

        public Vector3 ReadVector3()
        {
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            return new Vector3(x, y, reader.ReadSingle());
        }

        internal void Fill(byte[] data) { reader = new BinaryReader(new MemoryStream(data, false)); }
    }

    internal sealed class Packet
    {
        internal Packet(byte[] data, NetworkGamer sender)
        {
            Data = data;
            Sender = sender;
        }

        internal byte[] Data { get; private set; }
        internal NetworkGamer Sender { get; private set; }
    }

    public class NetworkGamer : Gamer
    {
        internal readonly NetworkSession.Live live;
        internal readonly Queue<Packet> inbox = new Queue<Packet>();

        internal NetworkGamer(NetworkSession.Live live, string gamertag, byte id, bool isHost) : base(gamertag)
        {
            this.live = live;
            Id = id;
            IsHost = isHost;
        }

        public byte Id { get; private set; }

        /// <summary>True for one gamer only: the first gamer of the hosting console.</summary>
        public bool IsHost { get; private set; }

        public bool IsLocal { get { return this is LocalNetworkGamer; } }
        public bool IsReady { get; internal set; }

        internal int Receive(PacketReader data, out NetworkGamer sender)
        {
            if (inbox.Count == 0)
                throw new InvalidOperationException("No packet is waiting for this gamer.");

            Packet packet = inbox.Dequeue();
            data.Fill(packet.Data);
            sender = packet.Sender;
            return packet.Data.Length;
        }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        internal LocalNetworkGamer(NetworkSession.Live live, SignedInGamer signedInGamer, byte id, bool isHost)
            : base(live, signedInGamer.Gamertag, id, isHost)
        {
            SignedInGamer = signedInGamer;
        }

        public SignedInGamer SignedInGamer { get; private set; }

        public new bool IsReady
        {
            get { return base.IsReady; }
            set { base.IsReady = value; }
        }

        public bool IsDataAvailable { get { return inbox.Count > 0; } }

        /// <summary>Fills data with the next packet sent to this gamer; throws when none is waiting.</summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender) { return Receive(data, out sender); }

        /// <summary>Every other gamer in the session gets a copy, in the order sent. The writer is emptied.</summary>
        public void SendData(PacketWriter data, SendDataOptions options) { live.Deliver(this, data.Take()); }
    }

    public class AvailableNetworkSession
    {
        internal readonly NetworkSession.Live live;
        internal readonly int maxLocalGamers;

        internal AvailableNetworkSession(NetworkSession.Live live, int maxLocalGamers)
        {
            this.live = live;
            this.maxLocalGamers = maxLocalGamers;
            HostGamertag = live.gamers[0].Gamertag;
            CurrentGamerCount = live.gamers.Count;
        }

        /// <summary>As when Find ran.</summary>
        public string HostGamertag { get; private set; }

        /// <summary>As when Find ran.</summary>
        public int CurrentGamerCount { get; private set; }
    }

    public class AvailableNetworkSessionCollection
    {
        readonly List<AvailableNetworkSession> sessions;

        internal AvailableNetworkSessionCollection(List<AvailableNetworkSession> sessions) { this.sessions = sessions; }

        public int Count { get { return sessions.Count; } }
        public AvailableNetworkSession this[int index] { get { return sessions[index]; } }
    }

    /// <summary>
    /// This console's place in a session. Its local gamers are its signed-in profiles. What other
    /// consoles do (see RemoteConsole) reaches it on its next Update, and events are raised only from Update.
    /// </summary>
    public class NetworkSession : IDisposable
    {
        /// <summary>A session on LIVE, as every console sees it.</summary>
        internal sealed class Live
        {
            internal readonly List<NetworkGamer> gamers = new List<NetworkGamer>();
            internal readonly RemoteConsole host;
            internal readonly int maxGamers;
            internal NetworkSessionState state = NetworkSessionState.Lobby;
            internal bool ended;
            /// <summary>This console's session while it is in this one.</summary>
            internal NetworkSession view;
            byte nextId;

            /// <summary>A null host means this console hosts.</summary>
            internal Live(RemoteConsole host, int maxGamers)
            {
                this.host = host;
                this.maxGamers = maxGamers;
                sessions.Add(this);
            }

            internal byte NextId() { return nextId++; }

            internal void CheckJoinable(int count)
            {
                if (ended || state != NetworkSessionState.Lobby)
                    throw new InvalidOperationException("The session is not joinable: it has ended or its game is in progress.");
                if (gamers.Count + count > maxGamers)
                    throw new InvalidOperationException("The session is full.");
            }

            internal void Deliver(NetworkGamer sender, byte[] data)
            {
                if (!gamers.Contains(sender))
                    return;
                foreach (NetworkGamer gamer in gamers)
                    if (gamer != sender)
                        gamer.inbox.Enqueue(new Packet(data, sender));
            }

            /// <summary>A change made by another console: this console sees it on its next Update, or at once if it is not in the session.</summary>
            internal void Post(Action change)
            {
                if (view != null)
                    view.pending.Enqueue(change);
                else
                    change();
            }

            internal void AddRemote(NetworkGamer gamer)
            {
                gamers.Add(gamer);
                if (view != null)
                {
                    view.remoteGamers.Add(gamer);
                    view.Raise(view.GamerJoined, new GamerJoinedEventArgs(gamer));
                }
            }

            internal void RemoveRemote(NetworkGamer gamer)
            {
                gamers.Remove(gamer);
                gamer.inbox.Clear();
                if (view != null)
                {
                    view.remoteGamers.Remove(gamer);
                    view.Raise(view.GamerLeft, new GamerLeftEventArgs());
                }
            }

            internal void StartGame()
            {
                state = NetworkSessionState.Playing;
                if (view != null)
                    view.Raise(view.GameStarted, new GameStartedEventArgs());
            }

            /// <summary>As in XNA, the end of a game clears every gamer's ready flag.</summary>
            internal void EndGame()
            {
                state = NetworkSessionState.Lobby;
                foreach (NetworkGamer gamer in gamers)
                    gamer.IsReady = false;
                if (view != null)
                    view.Raise(view.GameEnded, new GameEndedEventArgs());
            }

            internal void End()
            {
                ended = true;
                sessions.Remove(this);
                if (view != null)
                    view.Raise(view.SessionEnded, new NetworkSessionEndedEventArgs());
            }
        }

        static readonly List<Live> sessions = new List<Live>();
        static Live invitedSession;

        internal readonly Live live;
        readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        readonly List<NetworkGamer> remoteGamers = new List<NetworkGamer>();
        readonly Queue<Action> pending = new Queue<Action>();

        NetworkSession(Live live, List<SignedInGamer> profiles)
        {
            this.live = live;
            live.view = this;
            AllGamers = new GamerCollection<NetworkGamer>(live.gamers);
            LocalGamers = new GamerCollection<LocalNetworkGamer>(localGamers);
            RemoteGamers = new GamerCollection<NetworkGamer>(remoteGamers);

            // As in XNA, GamerJoined is raised for the gamers already there too.
            foreach (NetworkGamer gamer in live.gamers)
            {
                remoteGamers.Add(gamer);
                QueueGamerJoined(gamer);
            }
            foreach (SignedInGamer profile in profiles)
                AddLocal(profile);
        }

        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameStartedEventArgs> GameStarted;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        public GamerCollection<NetworkGamer> AllGamers { get; private set; }
        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }
        public GamerCollection<NetworkGamer> RemoteGamers { get; private set; }

        public bool IsHost { get { return live.host == null; } }
        public bool IsDisposed { get; private set; }
        public NetworkSessionState SessionState { get { return live.state; } }

        public bool IsEveryoneReady
        {
            get
            {
                foreach (NetworkGamer gamer in live.gamers)
                    if (!gamer.IsReady)
                        return false;
                return true;
            }
        }

        /// <summary>
        /// This console hosts, with its signed-in profiles (up to maxLocalGamers) as local gamers. Throws
        /// GamerPrivilegeException when none is signed in or one of them lacks online privileges.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers)
        {
            List<SignedInGamer> profiles = Profiles(maxLocalGamers);
            return new NetworkSession(new Live(null, maxGamers), profiles);
        }

        /// <summary>
        /// Sessions hosted by other consoles, in the lobby, with room for this console's profiles (up to
        /// maxLocalGamers). Throws GamerPrivilegeException as Create does.
        /// </summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties)
        {
            int count = Profiles(maxLocalGamers).Count;
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            foreach (Live session in sessions)
            {
                if (session.host != null && session.view == null && session.state == NetworkSessionState.Lobby &&
                    session.gamers.Count + count <= session.maxGamers)
                    found.Add(new AvailableNetworkSession(session, maxLocalGamers));
            }
            return new AvailableNetworkSessionCollection(found);
        }

        /// <summary>Joins with this console's profiles; throws InvalidOperationException when the session is full, playing or gone.</summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            return Join(availableSession.live, Profiles(availableSession.maxLocalGamers));
        }

        /// <summary>Joins the session of the last invite raised, with these profiles.</summary>
        public static NetworkSession JoinInvited(IEnumerable<SignedInGamer> localGamers)
        {
            if (invitedSession == null)
                throw new InvalidOperationException("No invite has been accepted.");

            List<SignedInGamer> profiles = new List<SignedInGamer>(localGamers);
            CheckPrivileges(profiles);
            return Join(invitedSession, profiles);
        }

        static NetworkSession Join(Live session, List<SignedInGamer> profiles)
        {
            session.CheckJoinable(profiles.Count);
            return new NetworkSession(session, profiles);
        }

        static List<SignedInGamer> Profiles(int maxLocalGamers)
        {
            List<SignedInGamer> profiles = new List<SignedInGamer>();
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                if (profiles.Count < maxLocalGamers)
                    profiles.Add(gamer);
            CheckPrivileges(profiles);
            return profiles;
        }

        static void CheckPrivileges(List<SignedInGamer> profiles)
        {
            if (profiles.Count == 0)
                throw new GamerPrivilegeException();
            foreach (SignedInGamer profile in profiles)
                if (!profile.Privileges.AllowOnlineSessions)
                    throw new GamerPrivilegeException();
        }

        public void AddLocalGamer(SignedInGamer gamer)
        {
            CheckNotDisposed();
            CheckPrivileges(new List<SignedInGamer> { gamer });
            if (live.gamers.Count >= live.maxGamers)
                throw new InvalidOperationException("The session is full.");
            AddLocal(gamer);
        }

        void AddLocal(SignedInGamer profile)
        {
            LocalNetworkGamer gamer = new LocalNetworkGamer(live, profile, live.NextId(), IsHost && live.gamers.Count == 0);
            live.gamers.Add(gamer);
            localGamers.Add(gamer);
            QueueGamerJoined(gamer);
        }

        void QueueGamerJoined(NetworkGamer gamer) { pending.Enqueue(() => Raise(GamerJoined, new GamerJoinedEventArgs(gamer))); }

        void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null && !IsDisposed)
                handler(this, args);
        }

        void CheckNotDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("NetworkSession");
        }

        public void StartGame()
        {
            CheckNotDisposed();
            if (!IsHost || live.state != NetworkSessionState.Lobby)
                throw new InvalidOperationException("Only the host can start the game, from the lobby.");
            live.state = NetworkSessionState.Playing;
            pending.Enqueue(() => Raise(GameStarted, new GameStartedEventArgs()));
        }

        public void EndGame()
        {
            CheckNotDisposed();
            if (!IsHost || live.state != NetworkSessionState.Playing)
                throw new InvalidOperationException("Only the host can end the game, while it is playing.");
            live.state = NetworkSessionState.Lobby;
            foreach (NetworkGamer gamer in live.gamers)
                gamer.IsReady = false;
            pending.Enqueue(() => Raise(GameEnded, new GameEndedEventArgs()));
        }

        /// <summary>Takes in what other consoles did and raises the events queued since the last Update, in order.</summary>
        public void Update()
        {
            CheckNotDisposed();
            for (int count = pending.Count; count > 0 && !IsDisposed; count--)
                pending.Dequeue()();
        }

        /// <summary>This console leaves; if it hosted, the session ends for everyone.</summary>
        public void Dispose()
        {
            if (IsDisposed)
                return;

            IsDisposed = true;
            live.view = null;
            // What other consoles did still happens; this console just raises no more events.
            while (pending.Count > 0)
                pending.Dequeue()();

            if (IsHost)
            {
                live.ended = true;
                sessions.Remove(live);
            }
            else
            {
                foreach (LocalNetworkGamer gamer in localGamers)
                    live.gamers.Remove(gamer);
            }
        }

        /// <summary>For tests: LIVE starts over, with no sessions and no InviteAccepted handlers.</summary>
        public static void ResetLive()
        {
            sessions.Clear();
            invitedSession = null;
            InviteAccepted = null;
        }

        internal static void RaiseInviteAccepted(Live session, SignedInGamer gamer)
        {
            invitedSession = session;
            if (InviteAccepted != null)
                InviteAccepted(null, new InviteAcceptedEventArgs(gamer, session.view != null));
        }
    }

    /// <summary>
    /// For tests: another console on LIVE. Its gamers are remote gamers to this console, and the test
    /// speaks for them. What it does reaches this console's session on that session's next Update;
    /// what this console's gamers send reaches its gamers at once.
    /// </summary>
    public sealed class RemoteConsole
    {
        NetworkSession.Live live;
        readonly List<NetworkGamer> gamers = new List<NetworkGamer>();
        bool left;

        RemoteConsole() { }

        /// <summary>For tests: hosts a PlayerMatch session for up to maxGamers, with gamers of these gamertags, the first being the host.</summary>
        public static RemoteConsole HostSession(int maxGamers, params string[] gamertags)
        {
            if (gamertags.Length == 0)
                throw new ArgumentException("A session needs a host gamer.", "gamertags");
            RemoteConsole console = new RemoteConsole();
            console.live = new NetworkSession.Live(console, maxGamers);
            foreach (string gamertag in gamertags)
                console.AddGamer(gamertag);
            return console;
        }

        /// <summary>For tests: joins the session this console is in, with gamers of these gamertags. Throws as Join does.</summary>
        public static RemoteConsole JoinSession(NetworkSession session, params string[] gamertags)
        {
            session.live.CheckJoinable(gamertags.Length);
            RemoteConsole console = new RemoteConsole();
            console.live = session.live;
            foreach (string gamertag in gamertags)
                console.AddGamer(gamertag);
            return console;
        }

        /// <summary>For tests: this console's gamers.</summary>
        public GamerCollection<NetworkGamer> Gamers { get { return new GamerCollection<NetworkGamer>(gamers); } }

        /// <summary>For tests: one more gamer on this console joins the session.</summary>
        public NetworkGamer AddGamer(string gamertag)
        {
            CheckInSession();
            if (live.gamers.Count >= live.maxGamers)
                throw new InvalidOperationException("The session is full.");
            NetworkGamer gamer = new NetworkGamer(live, gamertag, live.NextId(), live.host == this && gamers.Count == 0);
            gamers.Add(gamer);
            live.Post(() => live.AddRemote(gamer));
            return gamer;
        }

        /// <summary>For tests: sender, one of this console's gamers, sends the packet to every other gamer. The writer is emptied.</summary>
        public void SendData(NetworkGamer sender, PacketWriter data)
        {
            CheckOwn(sender);
            byte[] bytes = data.Take();
            live.Post(() => live.Deliver(sender, bytes));
        }

        /// <summary>For tests: reads the next packet sent to recipient, one of this console's gamers; false when none is waiting.</summary>
        public bool ReceiveData(NetworkGamer recipient, PacketReader data, out NetworkGamer sender)
        {
            CheckOwn(recipient);
            sender = null;
            if (recipient.inbox.Count == 0)
                return false;
            recipient.Receive(data, out sender);
            return true;
        }

        /// <summary>For tests: sets the ready flag of one of this console's gamers.</summary>
        public void SetReady(NetworkGamer gamer, bool isReady)
        {
            CheckOwn(gamer);
            live.Post(() => gamer.IsReady = isReady);
        }

        /// <summary>For tests: as the host, starts the game.</summary>
        public void StartGame()
        {
            CheckHost(NetworkSessionState.Lobby);
            live.Post(live.StartGame);
        }

        /// <summary>For tests: as the host, ends the game; everyone's ready flag is cleared.</summary>
        public void EndGame()
        {
            CheckHost(NetworkSessionState.Playing);
            live.Post(live.EndGame);
        }

        /// <summary>For tests: this console leaves the session; if it hosts, the session ends for everyone.</summary>
        public void Leave()
        {
            CheckInSession();
            left = true;
            if (live.host == this)
            {
                live.Post(live.End);
            }
            else
            {
                foreach (NetworkGamer gamer in gamers)
                {
                    NetworkGamer leaving = gamer;
                    live.Post(() => live.RemoveRemote(leaving));
                }
            }
        }

        /// <summary>
        /// For tests: raises NetworkSession.InviteAccepted as if gamer, signed in on the game's console, accepted
        /// an invite to this console's session. IsCurrentSession tells whether the game is in it already.
        /// </summary>
        public void Invite(SignedInGamer gamer)
        {
            CheckInSession();
            NetworkSession.RaiseInviteAccepted(live, gamer);
        }

        void CheckInSession()
        {
            if (left || live.ended)
                throw new InvalidOperationException("This console is not in a session.");
        }

        void CheckOwn(NetworkGamer gamer)
        {
            CheckInSession();
            if (!gamers.Contains(gamer))
                throw new ArgumentException("Not a gamer of this console.", "gamer");
        }

        void CheckHost(NetworkSessionState state)
        {
            CheckInSession();
            if (live.host != this || live.state != state)
                throw new InvalidOperationException("Only the host can do that, and not in this session state.");
        }
    }
}
