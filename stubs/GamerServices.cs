// Stand-in for XNA 3.1's gamer services (Microsoft.Xna.Framework.GamerServices): profiles, Guide, trial, presence and avatars, without Xbox LIVE.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException() { }
    }

    public class GamerCollection<T> : IEnumerable<T> where T : Gamer
    {
        readonly List<T> gamers;

        /// <summary>A live view: later changes to the list show in the collection.</summary>
        internal GamerCollection(List<T> gamers) { this.gamers = gamers; }

        public int Count { get { return gamers.Count; } }
        public T this[int index] { get { return gamers[index]; } }

        public IEnumerator<T> GetEnumerator() { return gamers.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class Gamer
    {
        GamerProfile profile;

        internal Gamer(string gamertag) { Gamertag = gamertag; }

        public string Gamertag { get; private set; }
        public object Tag { get; set; }

        /// <summary>The profiles signed in on this console, in pad order.</summary>
        public static SignedInGamerCollection SignedInGamers { get { return SignedInGamerCollection.Instance; } }

        public GamerProfile GetProfile()
        {
            if (profile == null)
                profile = new GamerProfile();
            return profile;
        }
    }

    public class GamerProfile
    {
        internal GamerProfile() { GamerPicture = new Texture2D(64, 64); }

        /// <summary>A blank 64 x 64 picture.</summary>
        public Texture2D GamerPicture { get; private set; }
    }

    public class GamerPrivileges
    {
        public bool AllowOnlineSessions { get; internal set; }
        public bool AllowPurchaseContent { get; internal set; }
    }

    public enum GamerPresenceMode
    {
        None,
        AtMenu,
        DifficultyEasy,
        DifficultyMedium,
        DifficultyHard,
        LookingForGames,
        Multiplayer,
        OnlineVersus,
        Paused,
        WaitingInLobby,
        WatchingCredits
    }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
    }

    public class SignedInEventArgs : EventArgs
    {
        internal SignedInEventArgs(SignedInGamer gamer) { Gamer = gamer; }

        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        internal SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }

        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedInGamerCollection : GamerCollection<SignedInGamer>
    {
        internal static readonly SignedInGamerCollection Instance = new SignedInGamerCollection(new List<SignedInGamer>());

        internal readonly List<SignedInGamer> gamers;

        SignedInGamerCollection(List<SignedInGamer> gamers) : base(gamers) { this.gamers = gamers; }

        /// <summary>The profile signed in on the pad, or null.</summary>
        public SignedInGamer this[PlayerIndex index] { get { return gamers.Find(g => g.PlayerIndex == index); } }
    }

    /// <summary>A local profile: its gamertag is "Player" and the pad's number.</summary>
    public class SignedInGamer : Gamer
    {
        internal SignedInGamer(PlayerIndex playerIndex) : base("Player" + ((int)playerIndex + 1))
        {
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges { AllowOnlineSessions = true, AllowPurchaseContent = true };
            Presence = new GamerPresence();
            Avatar = AvatarDescription.CreateRandom();
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public GamerPrivileges Privileges { get; private set; }
        public GamerPresence Presence { get; private set; }
        public AvatarDescription Avatar { get; private set; }

        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        /// <summary>For tests: what the profile may do; both are allowed at sign-in.</summary>
        public void SetPrivileges(bool allowOnlineSessions, bool allowPurchaseContent)
        {
            Privileges.AllowOnlineSessions = allowOnlineSessions;
            Privileges.AllowPurchaseContent = allowPurchaseContent;
        }

        /// <summary>For tests: signs the profile out at once and raises SignedOut.</summary>
        public void SignOut()
        {
            if (!SignedInGamers.gamers.Remove(this))
                return;
            if (SignedOut != null)
                SignedOut(null, new SignedOutEventArgs(this));
        }

        internal static void SignIn(PlayerIndex playerIndex)
        {
            SignedInGamer gamer = new SignedInGamer(playerIndex);
            List<SignedInGamer> gamers = SignedInGamers.gamers;
            int at = gamers.FindIndex(g => g.PlayerIndex > playerIndex);
            gamers.Insert(at < 0 ? gamers.Count : at, gamer);
            if (SignedIn != null)
                SignedIn(null, new SignedInEventArgs(gamer));
        }

        internal static void Reset()
        {
            SignedInGamers.gamers.Clear();
            SignedIn = null;
            SignedOut = null;
        }
    }

    /// <summary>Drives sign-in and the Guide: both answer to pads only in this component's Update.</summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }

        /// <summary>
        /// First the sign-ins asked for by ShowSignIn, each raising SignedIn; then the Guide hides if the
        /// A that closed it is released; then the open message box or marketplace closes if its pad
        /// pressed A since the last update.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            Guide.Update();
        }

        /// <summary>
        /// For tests: a fresh console. Nobody is signed in, the Guide is closed, the game is in trial
        /// mode, and the SignedIn and SignedOut handlers of earlier games are dropped.
        /// </summary>
        public static void Reset()
        {
            SignedInGamer.Reset();
            Guide.Reset();
        }
    }

    public enum MessageBoxIcon
    {
        Warning
    }

    public static class Guide
    {
        static bool bought;
        static int signInPanes;
        static PlayerIndex? shownTo;
        static PlayerIndex? closedBy;
        static GuideResult messageBox;
        static AsyncCallback callback;
        static readonly bool[] aWasPressed = new bool[4];

        /// <summary>
        /// True while a sign-in waits for the next update, while a message box or the marketplace is
        /// open, and after it closes until the A that closed it is released, so that the game does
        /// not also take that press.
        /// </summary>
        public static bool IsVisible { get { return signInPanes > 0 || shownTo.HasValue || closedBy.HasValue; } }

        /// <summary>True until a test calls SetBought: the marketplace buys nothing.</summary>
        public static bool IsTrialMode { get { return !bought; } }

        /// <summary>For tests: the open message box's title, or null.</summary>
        public static string MessageBoxTitle { get; private set; }

        /// <summary>For tests: the game is bought, so IsTrialMode is false.</summary>
        public static void SetBought() { bought = true; }

        /// <summary>
        /// On the next update, signs in a local profile on each connected pad without one, in pad
        /// order, up to paneCount of them. Every profile may play online.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            signInPanes = Math.Max(signInPanes, paneCount);
        }

        /// <summary>Opens the box until the player's pad presses A; the callback, if any, is then called.</summary>
        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Open(player);
            MessageBoxTitle = title;
            messageBox = new GuideResult(state);
            Guide.callback = callback;
            return messageBox;
        }

        /// <summary>Opens the Guide until the player's pad presses A. Nothing is bought.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            Open(player);
        }

        // As in XNA, which throws GuideAlreadyVisibleException.
        static void Open(PlayerIndex player)
        {
            if (shownTo.HasValue)
                throw new InvalidOperationException("The Guide is already showing a message box or the marketplace.");
            shownTo = player;
        }

        internal static void Update()
        {
            int panes = signInPanes;
            signInPanes = 0;
            for (PlayerIndex pad = PlayerIndex.One; pad <= PlayerIndex.Four && panes > 0; pad++)
            {
                if (GamePad.GetState(pad).IsConnected && Gamer.SignedInGamers[pad] == null)
                {
                    SignedInGamer.SignIn(pad);
                    panes--;
                }
            }

            bool[] aPressed = new bool[4];
            for (int i = 0; i < 4; i++)
                aPressed[i] = GamePad.GetState((PlayerIndex)i).Buttons.A == ButtonState.Pressed;

            if (closedBy.HasValue && !aPressed[(int)closedBy.Value])
                closedBy = null;

            if (shownTo.HasValue && aPressed[(int)shownTo.Value] && !aWasPressed[(int)shownTo.Value])
            {
                closedBy = shownTo;
                shownTo = null;
                Close();
            }

            aPressed.CopyTo(aWasPressed, 0);
        }

        static void Close()
        {
            GuideResult result = messageBox;
            AsyncCallback closed = callback;
            messageBox = null;
            callback = null;
            MessageBoxTitle = null;
            if (result != null)
            {
                result.Complete();
                if (closed != null)
                    closed(result);
            }
        }

        internal static void Reset()
        {
            bought = false;
            signInPanes = 0;
            shownTo = null;
            closedBy = null;
            messageBox = null;
            callback = null;
            MessageBoxTitle = null;
            Array.Clear(aWasPressed, 0, aWasPressed.Length);
        }
    }

    class GuideResult : IAsyncResult
    {
        readonly ManualResetEvent done = new ManualResetEvent(false);

        internal GuideResult(object state) { AsyncState = state; }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return done; } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get; private set; }

        internal void Complete()
        {
            IsCompleted = true;
            done.Set();
        }
    }

    public enum AvatarAnimationPreset
    {
        FemaleConfused,
        FemaleCry,
        FemaleLaugh,
        FemaleShocked,
        FemaleYawn,
        MaleIdleLookAround,
        MaleIdleShiftWeight,
        MaleIdleStretch
    }

    /// <summary>A face is not modelled: every expression is the default one.</summary>
    public struct AvatarExpression
    {
    }

    public class AvatarDescription
    {
        internal const int Size = 1021;

        /// <summary>Any 1021 bytes make a valid description; the height comes from the first byte.</summary>
        public AvatarDescription(byte[] data) { Description = data; }

        public static AvatarDescription CreateRandom()
        {
            byte[] data = new byte[Size];
            Random.Shared.NextBytes(data);
            return new AvatarDescription(data);
        }

        public byte[] Description { get; private set; }
        public bool IsValid { get { return Description.Length == Size; } }

        /// <summary>In metres, from 1.3 to 1.7.</summary>
        public float Height { get { return 1.3f + Description[0] / 255f * 0.4f; } }
    }

    /// <summary>Draws nothing.</summary>
    public class AvatarRenderer
    {
        /// <summary>The number of bones in an avatar's skeleton.</summary>
        internal const int BoneCount = 71;

        public AvatarRenderer(AvatarDescription avatarDescription, bool useLoadingEffect) { }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }

        public void Draw(IList<Matrix> bones, AvatarExpression expression) { }
    }

    /// <summary>Every preset lasts 4 seconds and holds every bone at Identity.</summary>
    public class AvatarAnimation
    {
        static readonly ReadOnlyCollection<Matrix> identityBones = CreateIdentityBones();

        public AvatarAnimation(AvatarAnimationPreset animationPreset) { Length = TimeSpan.FromSeconds(4); }

        static ReadOnlyCollection<Matrix> CreateIdentityBones()
        {
            Matrix[] bones = new Matrix[AvatarRenderer.BoneCount];
            for (int i = 0; i < bones.Length; i++)
                bones[i] = Matrix.Identity;
            return new ReadOnlyCollection<Matrix>(bones);
        }

        public TimeSpan Length { get; private set; }
        public TimeSpan CurrentPosition { get; set; }
        public ReadOnlyCollection<Matrix> BoneTransforms { get { return identityBones; } }
        public AvatarExpression Expression { get { return new AvatarExpression(); } }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            CurrentPosition = Advance(CurrentPosition, elapsedAnimationTime, Length, loop);
        }

        /// <summary>
        /// A clip's position moved on by the elapsed time. At or past the end, a loop wraps round (a clip
        /// of no length stays at zero); otherwise it stops at the end.
        /// </summary>
        internal static TimeSpan Advance(TimeSpan position, TimeSpan elapsed, TimeSpan length, bool loop)
        {
            position += elapsed;
            if (position < length)
                return position;
            if (!loop)
                return length;
            return length > TimeSpan.Zero ? TimeSpan.FromTicks(position.Ticks % length.Ticks) : TimeSpan.Zero;
        }
    }
}
