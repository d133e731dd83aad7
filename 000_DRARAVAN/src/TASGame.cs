/*
 * Runs the game loop around a background load and an optional network session. LoadContent starts
 * a worker thread for SecondaryLoad; Update and Draw call the loading hooks until it finishes,
 * then rethrow any load failure, run OnFirstFrame once and drive the screens. Every frame, input,
 * sound and dialogs update first, whether loading or not. Host and join calls only store an async
 * handle; CompleteNetworkOperations polls it on later frames, and TakeSession swaps in the new
 * session and hooks its events, which LeaveGame unhooks. UpdateSession then drains incoming
 * packets into OnMessage before screens update and SendNetworkUpdates runs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DRARAVAN.Audio;
using DRARAVAN.Drawing.UI;
using DRARAVAN.Input;
using DRARAVAN.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace DRARAVAN
{
    public enum ScreenModes
    {
        Windowed
    }

    /// <summary>
    /// The base of a game: after LoadContent, SecondaryLoad runs on a worker thread while
    /// LoadingUpdate and LoadingDraw run each frame; when it returns, OnFirstFrame runs once and
    /// from then on the screens update and draw. Each frame it also updates input, sound and the
    /// network session, hands every received message to OnMessage and calls SendNetworkUpdates.
    /// </summary>
    public class TASGame : Game
    {
        /// <summary>
        /// Assigned in the constructor, so it refers to the most recently constructed game.
        /// </summary>
        internal static TASGame Instance;

        private GraphicsDeviceManager _graphics;
        /// <summary>
        /// Written last by the loader thread and read by the game thread each frame; because it is
        /// volatile, once Update sees true it also sees any _loadError stored before it.
        /// </summary>
        private volatile bool _loaded;
        private Exception _loadError;
        /// <summary>
        /// Guards OnFirstFrame so it runs once, and keeps Draw from drawing screens if _loaded
        /// turns true between an Update and the following Draw.
        /// </summary>
        private bool _firstFrameDone;
        /// <summary>
        /// Pending async handles, null when nothing is in flight; _joiningInvited records which End
        /// method matches _joining.
        /// </summary>
        private IAsyncResult _hosting;
        private IAsyncResult _joining;
        private bool _joiningInvited;
        /// <summary>
        /// One reader reused for every packet: ReceiveData fills it and Message.Receive reads it.
        /// </summary>
        private PacketReader _packetReader = new PacketReader();

        public TASGame(ScreenModes mode, string title)
        {
            Instance = this;
            _graphics = new GraphicsDeviceManager(this);
            _graphics.PreferredBackBufferWidth = 1280;
            _graphics.PreferredBackBufferHeight = 720;
            _graphics.IsFullScreen = false;
            Content.RootDirectory = "Content";
            Window.Title = title;

            // Created here because Update uses them unconditionally from the first frame, even
            // during loading.
            ScreenManager = new ScreenManager();
            DialogManager = new DialogManager();
            InputManager = new InputManager();
            // SignedOut is static and would keep this game referenced, so Dispose removes the
            // handler.
            SignedInGamer.SignedOut += SignedInGamer_SignedOut;
        }

        /// <summary>
        /// Creates the game and runs it until it exits.
        /// </summary>
        public static void Run<T>(string url) where T : TASGame, new()
        {
            // Disposing the game leaves any session and unhooks the static sign-out handler.
            using (T game = new T())
            {
                game.Run();
            }
        }

        public ScreenManager ScreenManager { get; private set; }

        public DialogManager DialogManager { get; private set; }

        /// <summary>
        /// Settable so another InputManager, such as one overriding ReadKeyboard, can replace the
        /// default.
        /// </summary>
        public InputManager InputManager { get; set; }

        public SpriteBatch SpriteBatch { get; private set; }

        /// <summary>
        /// When true the screens do not update while the Guide is showing.
        /// </summary>
        public bool PauseDuringGuide { get; set; }

        public NetworkSession CurrentNetworkSession { get; private set; }

        #region Loading

        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            base.LoadContent();

            // SecondaryLoad's exception is caught and stored so the failure surfaces on the game
            // thread, inside Update, rather than on the worker.
            Thread loader = new Thread(delegate()
            {
                try
                {
                    SecondaryLoad();
                }
                catch (Exception e)
                {
                    _loadError = e;
                }
                // Set whether or not SecondaryLoad threw, so a failed load is reported instead of
                // loading forever.
                _loaded = true;
            });
            // A background thread does not keep the process alive if the game closes mid-load.
            loader.IsBackground = true;
            loader.Name = "SecondaryLoad";
            loader.Start();
        }

        /// <summary>
        /// Loads the rest of the game on a worker thread.
        /// </summary>
        protected virtual void SecondaryLoad()
        {
        }

        protected virtual void LoadingUpdate(GameTime gameTime)
        {
        }

        protected virtual void LoadingDraw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Runs once on the game thread when loading is done.
        /// </summary>
        protected virtual void OnFirstFrame()
        {
        }

        #endregion

        #region Update and Draw

        protected override void Update(GameTime gameTime)
        {
            // Updated every frame, loading included, so each controller's last state stays one
            // frame old and presses are detected correctly once screens start.
            InputManager.Update();
            SoundManager.Instance.Update();
            DialogManager.Update();

            if (!_loaded)
            {
                LoadingUpdate(gameTime);
            }
            else
            {
                if (_loadError != null)
                {
                    // The worker's exception becomes the InnerException.
                    throw new InvalidOperationException("Loading failed", _loadError);
                }
                if (!_firstFrameDone)
                {
                    // Set before the call, so OnFirstFrame is not retried if it throws.
                    _firstFrameDone = true;
                    OnFirstFrame();
                }

                // Runs before UpdateSession so a session created this frame is updated and read in
                // the same frame.
                CompleteNetworkOperations();
                UpdateSession();

                // Screens skip only when both hold: with PauseDuringGuide false they update even
                // while the Guide shows.
                if (!PauseDuringGuide || !Guide.IsVisible)
                {
                    ScreenManager.Update(this, InputManager, gameTime);
                }

                // Copied to a local because screen code may call LeaveGame, which clears the
                // property.
                NetworkSession session = CurrentNetworkSession;
                if (session != null && !session.IsDisposed)
                {
                    SendNetworkUpdates(session);
                }
            }
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            if (!_loaded)
            {
                LoadingDraw(gameTime);
            }
            else if (_firstFrameDone)
            {
                ScreenManager.Draw(GraphicsDevice, SpriteBatch, gameTime);
            }
            base.Draw(gameTime);
        }

        #endregion

        #region Network

        protected void BeginHostGame(NetworkSessionType type, NetworkSessionProperties properties,
            IEnumerable<SignedInGamer> gamers, int maxGamers)
        {
            // No callback is passed; the handle is polled in CompleteNetworkOperations.
            _hosting = NetworkSession.BeginCreate(type, gamers, maxGamers, 0, properties, null, null);
        }

        protected void BeginJoinGame(AvailableNetworkSession session)
        {
            // Set together with _joining so completion calls EndJoin rather than EndJoinInvited.
            _joiningInvited = false;
            _joining = NetworkSession.BeginJoin(session, null, null);
        }

        protected void BeginJoinInvitedGame(IEnumerable<SignedInGamer> gamers)
        {
            _joiningInvited = true;
            _joining = NetworkSession.BeginJoinInvited(gamers, null, null);
        }

        /// <summary>
        /// Leaves the current session, if any.
        /// </summary>
        public void LeaveGame()
        {
            NetworkSession session = CurrentNetworkSession;
            // Cleared first, and handlers removed before disposal, so the old session's events no
            // longer reach the OnGamer and OnSessionEnded hooks.
            CurrentNetworkSession = null;
            if (session != null)
            {
                session.GamerJoined -= Session_GamerJoined;
                session.GamerLeft -= Session_GamerLeft;
                session.SessionEnded -= Session_SessionEnded;
                if (!session.IsDisposed)
                {
                    session.Dispose();
                }
            }
        }

        /// <summary>
        /// Finishes a host or join begun earlier, on the frame after it completes.
        /// </summary>
        private void CompleteNetworkOperations()
        {
            if (_hosting != null && _hosting.IsCompleted)
            {
                // The handle is cleared before End runs, so a Begin call made inside OnEndHostGame
                // stores a new handle that is not overwritten.
                IAsyncResult result = _hosting;
                _hosting = null;
                OnEndHostGame(TakeSession(delegate { return NetworkSession.EndCreate(result); }));
            }
            if (_joining != null && _joining.IsCompleted)
            {
                IAsyncResult result = _joining;
                _joining = null;
                if (_joiningInvited)
                {
                    OnJoinGameEnd(TakeSession(delegate { return NetworkSession.EndJoinInvited(result); }));
                }
                else
                {
                    OnJoinGameEnd(TakeSession(delegate { return NetworkSession.EndJoin(result); }));
                }
            }
        }

        /// <summary>
        /// On failure the exception message is logged and false returned, leaving any current
        /// session in place; on success the old session is left and disposed, then the new one is
        /// installed with its three handlers.
        /// </summary>
        private bool TakeSession(Func<NetworkSession> end)
        {
            NetworkSession session;
            try
            {
                session = end();
            }
            catch (Exception e)
            {
                GameConsole.WriteLine(e.Message);
                return false;
            }
            LeaveGame();
            CurrentNetworkSession = session;
            session.GamerJoined += Session_GamerJoined;
            session.GamerLeft += Session_GamerLeft;
            session.SessionEnded += Session_SessionEnded;
            return true;
        }

        /// <summary>
        /// Updates the session (raising its events) and hands every waiting packet to OnMessage.
        /// </summary>
        private void UpdateSession()
        {
            NetworkSession session = CurrentNetworkSession;
            if (session == null || session.IsDisposed)
            {
                return;
            }
            // Update may raise GamerJoined, GamerLeft or SessionEnded, whose hooks can leave the
            // session.
            session.Update();
            // Rechecked each pass because OnMessage may leave or replace the session; the loop
            // ends when no local gamer has data.
            while (CurrentNetworkSession == session && !session.IsDisposed)
            {
                // One packet per pass from the first local gamer with data, so with two local
                // gamers every waiting packet on both is drained.
                LocalNetworkGamer receiver = null;
                foreach (LocalNetworkGamer gamer in session.LocalGamers)
                {
                    if (gamer.IsDataAvailable)
                    {
                        receiver = gamer;
                        break;
                    }
                }
                if (receiver == null)
                {
                    break;
                }
                NetworkGamer sender;
                receiver.ReceiveData(_packetReader, out sender);
                // An unknown id gives null and the packet is dropped; it was still read out of the
                // queue.
                Message message = Message.Receive(_packetReader, sender);
                if (message != null)
                {
                    OnMessage(message);
                }
            }
        }

        private void Session_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            OnGamerJoined(e.Gamer);
        }

        private void Session_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            OnGamerLeft(e.Gamer);
        }

        private void Session_SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            OnSessionEnded(e.EndReason);
        }

        private void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            OnPlayerSignedOut(e.Gamer);
        }

        protected virtual void OnEndHostGame(bool success)
        {
        }

        protected virtual void OnJoinGameEnd(bool success)
        {
        }

        protected virtual void OnGamerJoined(NetworkGamer gamer)
        {
        }

        protected virtual void OnGamerLeft(NetworkGamer gamer)
        {
        }

        /// <summary>
        /// By default the ended session is dropped through LeaveGame.
        /// </summary>
        public virtual void OnSessionEnded(NetworkSessionEndReason reason)
        {
            LeaveGame();
        }

        protected virtual void OnPlayerSignedOut(SignedInGamer gamer)
        {
        }

        protected virtual void OnMessage(Message message)
        {
        }

        protected virtual void SendNetworkUpdates(NetworkSession session)
        {
        }

        #endregion

        #region Guide

        public void ShowSignIn()
        {
            // One sign-in pane, with offline profiles allowed.
            Guide.ShowSignIn(1, false);
        }

        public void ShowMarketPlace(PlayerIndex player)
        {
            DialogManager.ShowMarketPlace(player);
        }

        /// <summary>
        /// Tells the player that this needs the full game and offers to buy it.
        /// </summary>
        public void ShowTrialWarning(PlayerIndex player)
        {
            DialogManager.ShowMessageBox(player, "Full Game Required",
                "This feature is only available in the full version of the game. Would you like to purchase it now?",
                new string[] { "Purchase Now", "Not Now" }, 0, MessageBoxIcon.Alert,
                delegate(int? result)
                {
                    // result is null when the box is dismissed, and null == 0 is false, so only
                    // choosing Purchase Now (index 0) opens the marketplace.
                    if (result == 0)
                    {
                        ShowMarketPlace(player);
                    }
                }, null);
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // Unhooks the static event and leaves any session before the base disposes the game.
            SignedInGamer.SignedOut -= SignedInGamer_SignedOut;
            LeaveGame();
            base.Dispose(disposing);
        }
    }
}
