/*
 * Runs the game's top level: it builds the menus and in-game screens, loads content, finds or
 * hosts network sessions, and applies each incoming network message to the player entities and
 * game items. Control moves from the start screen (StartPressed) to the main menu, then through
 * JoinGame, which starts an asynchronous find, join or host. The completion handlers OnEndFind,
 * OnJoinGameEnd and OnEndHostGame then either retry, fall back to hosting, or build the game
 * screen group. Shared state ties the steps together: _currentConnectInfo and CurrentNetworkState
 * carry a connection attempt across callbacks, and _netPlayers maps every session gamer, the local
 * one included, to its PlayerEntity. StartRound, EndRound and OnMessage keep the host-created
 * items in _environment._gameItems in step across machines, and player stats and high scores are
 * saved to and loaded from one binary save file.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DRARAVAN.Audio;
using DRARAVAN.Avatars;
using DRARAVAN.Avatars.Actions;
using DRARAVAN.Collections;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.Animation;
using DRARAVAN.Drawing.Collision;
using DRARAVAN.Drawing.UI;
using DRARAVAN.Drawing.UI.Controls;
using DRARAVAN.Games.AvatarLazerWars.GameModes;
using DRARAVAN.Games.AvatarLazerWars.Network.Messages;
using DRARAVAN.Games.AvatarLazerWars.Screens;
using DRARAVAN.Input;
using DRARAVAN.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
#endregion

namespace DRARAVAN.Games.AvatarLazerWars
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class AvatarLazerWarsGame : TASGame
    {
        /// <summary>
        /// IDs given to the main menu buttons in SecondaryLoad; _mainMenu_MenuItemSelected casts
        /// the selected control's ID back to this type to pick the action.
        /// </summary>
        public enum MainMenuItems
        {
            PracticeOffline,
            PlayOnline,
            Controls,
            Purchase,
            Highscores,
            Invite
        }

        /// <summary>
        /// IDs for the in-game menu buttons, read back by _inGameMenu_MenuItemSelected.
        /// </summary>
        public enum InGameMenuItems
        {
            Purchase,
            ReturnToGame,
            Controls,
            ExitGame,
            Invite
        }

        /// <summary>
        /// Indices into NetworkSessionProperties; JoinGame writes Version and GameType under these
        /// slots, so finding only matches sessions carrying the same values.
        /// </summary>
        enum NetProperties
        {
            Version,
            GameType
        }

        /// <summary>
        /// Stage of the current connection attempt, which lives across several asynchronous
        /// callbacks. Canceling is set by the join screen's input handler and is checked by the
        /// find and join completion handlers, which then back out.
        /// </summary>
        enum NetworkConnectionState
        {
            Idle,
            Canceling,
            Finding,
            Joining,
            Hosting,
            JoiningInvited,
            Playing
        }

        /// <summary>
        /// Holds one find/join/host attempt: the sessions found, the queue still to try, the retry
        /// count and the start time that OnJoinGameEnd uses to decide when to give up and host. It
        /// also holds the session type and the search properties.
        /// </summary>
        class NetworkConnectInfo : IDisposable
        {
            /// <summary>
            /// Result of NetworkSession.EndFind; it is the only resource Dispose releases.
            /// </summary>
            public AvailableNetworkSessionCollection SessionCollection;
            /// <summary>
            /// Found sessions in shuffled order; TryNextSession dequeues one per join attempt and
            /// hosts once the queue is empty.
            /// </summary>
            public Queue<AvailableNetworkSession> NetworkSessions = new Queue<AvailableNetworkSession>();
            /// <summary>
            /// Incremented by TryNextSession before each join, so it counts attempts made, not
            /// failures.
            /// </summary>
            public int Retries;
            public NetworkSessionType SessionType;
            public NetworkSessionProperties Properties = new NetworkSessionProperties();
            public bool AllowOnline;
            public bool JoinInvited;
            /// <summary>
            /// Taken with DateTime.Now in JoinGame; OnJoinGameEnd stops retrying once 10 seconds
            /// have passed since this time.
            /// </summary>
            public DateTime StartTime;
            #region IDisposable Members

            bool disposed;

            /// <summary>
            /// The finalizer only calls Dispose; all the cleanup lives in Dispose.
            /// </summary>
            ~NetworkConnectInfo()
            {
                if (!disposed)
                    Dispose();
            }

            /// <summary>
            /// Disposes the session collection at most once. If SessionCollection is still null
            /// (find not finished), it does nothing and leaves disposed false, so a later call can
            /// still release the collection.
            /// </summary>
            public void Dispose()
            {
                if (!disposed && SessionCollection != null)
                {
                    SessionCollection.Dispose();
                    disposed = true;
                }
            }

            #endregion
        }


        /// <summary>
        /// Countdown before the avatar description is broadcast; it is set by
        /// SendDelayedAvatarDescription and counted down in _gameScreen_Updating. Zero or less
        /// means nothing is pending.
        /// </summary>
        TimeSpan _sendAvatarDescTimer = TimeSpan.Zero;
        /// <summary>
        /// Same countdown scheme as _sendAvatarDescTimer, but for the high score broadcast.
        /// </summary>
        TimeSpan _sendHighScoresDescTimer = TimeSpan.Zero;

        
        /// <summary>
        /// Non-null only while a connection attempt is in progress; the completion handlers dispose
        /// it and set it back to null.
        /// </summary>
        private NetworkConnectInfo _currentConnectInfo;
        private NetworkConnectionState CurrentNetworkState = NetworkConnectionState.Idle;



        /// <summary>
        /// Set once per player in Draw after the avatar renderer is ready; when false,
        /// SendAvatarDescription sends nothing.
        /// </summary>
        public bool IsAvatarVisible = true;
        /// <summary>
        /// The round's current phase (PlayingState or ReviewState); _gameScreen_Updating calls its
        /// Update each frame, and input and some messages check its type.
        /// </summary>
        public GameState CurrentGameState;

        public bool IsBaned;
        /// <summary>
        /// Reset to false in StartPressed so the avatar visibility check in Draw runs again for a
        /// newly chosen player.
        /// </summary>
        public bool IsAvatarChecked = false;

        /// <summary>
        /// Set in the constructor so other code can reach the single game object, as SpawnDummies
        /// and LoadPlayerData do here.
        /// </summary>
        public static AvatarLazerWarsGame Instance;

        #region Play Enums

        /// <summary>
        /// Values come in negative-to-positive order; what the drawing code does with them is set
        /// where they are consumed.
        /// </summary>
        public enum DrawPriorities
        {
            Player = -4,
            Environment = -3,
            EnvironmentAlpha = -2,
            Effects = -1,
            Shield = 3
        }

        #endregion

        #region Field Region

        public AvatarAnimationManager _avatarAnimations;

        public Random _rand = new Random();

        /// <summary>
        /// The local player's entity; StartPressed replaces it, and StartRound re-points it at the
        /// local gamer's entry in _netPlayers.
        /// </summary>
        public PlayerEntity _player;
        public Environment _environment;
        
        public List<Model> _gunModels = new List<Model>();
        public List<Model> _powerUpModels = new List<Model>();

        public Model _shadowModel;
        public Model _praxisModel;
        public Model _shieldBubbleModel;

        /// <summary>
        /// Every gamer in the session, local and remote, mapped to its entity by AddNetworkGamer.
        /// OnMessage drops any message whose sender has no entry here.
        /// </summary>
        public Dictionary<NetworkGamer, PlayerEntity> _netPlayers = new Dictionary<NetworkGamer, PlayerEntity>();        
        public SinglePlayerStartScreen _startScreen = new SinglePlayerStartScreen(false);
        public JoinScreen _joinScreen;
        public PerspectiveCamera _overheadCamera = new PerspectiveCamera();

        public AudioListener Listener = new AudioListener();
        public SpriteBatch _spriteBatch;
        public SpriteFont _gameFont;
        public SpriteFont _consoleFont;
        public SpriteFont _UIFont;

        /// <summary>
        /// Scoring rules for the round; OnMessage hands each PlayerHitMessage to its ScoreHit.
        /// </summary>
        public GameMode _gameMode;

        public SceneScreen _gameScreen = new SceneScreen(true, false);
        public MenuScreen _mainMenu = new MenuScreen(false);

        public Cue _ambient;
        public Cue _heartBeat;
        public Cue _musicCue;
        
        /// <summary>
        /// True when the player started in trial mode. _gameScreen_Updating clears it once the
        /// player buys during a round, after upgrading the gun; until then Update stamps
        /// TimeOfPurchase.
        /// </summary>
        public bool _startInTrial;
        /// <summary>
        /// Set by the main menu before JoinGame; SpawnDummies reads it to pick the on-screen
        /// message.
        /// </summary>
        public bool PracticeMode = false;

        public InGameUI _gameUI;

        public MenuBackgroundScreen _menuBack;

        public ScreenGroup _menuGroup;
        public ScreenGroup _gameGroup;
        /// <summary>
        /// Group pushed on top of the game screen; it holds the in-game UI and, when opened, the
        /// in-game menu and controls screen.
        /// </summary>
        public ScreenGroup _gameUIGRoup = new ScreenGroup(true);
        public MenuScreen _inGameMenu = new MenuScreen(false);
        /// <summary>
        /// Kept in fields so the menu Updating handlers can grey them out or remove them as trial
        /// and privilege state change.
        /// </summary>
        private ButtonControl playOnlineControl;
        private ButtonControl highSchoresControl;
        private ButtonControl purchaseControl;
        private ButtonControl inGamePurchaseControl;
        
        public Screen _upSellScreen;
        public Screen _adScreen;
        public Screen _controlsScreen;
        public Screen _controlsScreenInGame;

        public ALWHighScoreManager HighScores = new ALWHighScoreManager();

        public Texture2D _startImage;
        public Texture2D _menuLogo;
        Texture2D LoadScreen;
        
        /// <summary>
        /// Replaced wholesale by GenerateSpawnPoints from the level model, so the final length
        /// follows the model's bones rather than SpawnPointTotal.
        /// </summary>
        public Vector3[] _spawnPoints = new Vector3[SpawnPointTotal];
        public Vector3[] _powerUpSpawnPoints = new Vector3[PowerUpSpawnPointTotal];
        /// <summary>
        /// Sixteen colours, one per possible player (MaxPlayers is 16); GetPaintColor hands out the
        /// first one not already used in _netPlayers.
        /// </summary>
        public Color[] _paintColors = new Color[]  { 
            Color.Lime, Color.Magenta, Color.Yellow, Color.Cyan, Color.Blue,Color.Red,Color.Purple,Color.HotPink,
            Color.YellowGreen, Color.Olive, Color.OrangeRed, Color.White, Color.Gray, Color.SeaGreen, Color.Gold,Color.Black  };

        private const int MaxPlayers = 16;
        public const int TotalPowerUps = 30;
        public const int TotalDummies = 15;
        public const int SpawnPointTotal = 50;
        public const int PowerUpSpawnPointTotal = 200;
        const float scale = 0.05f;

        /// <summary>
        /// Remaining loading-screen time; LoadingUpdate counts it down from 10 seconds and
        /// LoadingDraw turns it into a fade level.
        /// </summary>
        TimeSpan timeToLoad = TimeSpan.FromSeconds(10.0);
        Cue _countDownCue;
        ButtonControl inGameInviteControl;
        /// <summary>
        /// Gamer who accepted an invite; NetworkSession_InviteAccepted sets it, and JoinGame or
        /// _mainMenu_Updating clears it.
        /// </summary>
        private SignedInGamer inviteGamer;
        #endregion

        #region Initialization

        /// <summary>
        /// Wires the screen events that drive the game. Screens are created as field initialisers,
        /// except those that need loaded content, which SecondaryLoad builds.
        /// </summary>
        public AvatarLazerWarsGame()
            : base(ScreenModes.Windowed, "Avatar Laser Wars")
        {
            IsFixedTimeStep = true;
            // Keeps updating while the system Guide is open.
            PauseDuringGuide = false;
            // Publishes this object through the static Instance before any screen code can use it.
            Instance = this;
            // Create our gamer services component.
            Components.Add(new GamerServicesComponent(this));
            
            _startScreen.OnStartPressed +=new EventHandler(_startScreen_OnStartPressed);
            _startScreen.BeforeDraw += new EventHandler<DrawEventArgs>(_startScreen_Drawing);

            _gameScreen.ProcessingPlayerInput += new EventHandler<ControllerInputEventArgs>(_gameScreen_ProcessingPlayerInput);

            _gameScreen.BackgroundColor = Color.Black;
            _gameScreen.Updating += new EventHandler<UpdateEventArgs>(_gameScreen_Updating);

            _mainMenu.MenuItemSelected += new EventHandler<SelectedControlArgs>(_mainMenu_MenuItemSelected);
            _mainMenu.Updating += new EventHandler<UpdateEventArgs>(_mainMenu_Updating);
            _mainMenu.DeActivated += new EventHandler(_mainMenu_DeActivated);
        }

        #endregion

        #region Main Menu Methods

        /// <summary>
        /// On the join screen, B or Back only marks the attempt as Canceling. The pending find or
        /// join still finishes, and its completion handler then tears the attempt down and pops the
        /// join screen.
        /// </summary>
        void _joinScreen_ProcessingPlayerInput(object sender, ControllerInputEventArgs e)
        {
            if (e.Controller.PressedButtons.B == ButtonState.Pressed || e.Controller.PressedButtons.Back == ButtonState.Pressed)
            {
                CurrentNetworkState = NetworkConnectionState.Canceling;
            }
            
        }

        /// <summary>
        /// Reacts only when the gamer who signed out is the one who pressed Start. In that case it
        /// leaves any session, removes the game screen, and unwinds the menu group back to the
        /// start screen.
        /// </summary>
        protected override void OnPlayerSignedOut(SignedInGamer gamer)
        {
            if (_startScreen.SelectedPlayer == gamer.PlayerIndex)
            {
                if (this.CurrentNetworkSession != null)
                    this.EndCurrentGame();

                if (ScreenManager.CurrentScreen == _gameScreen)
                    ScreenManager.PopScreen();

                while (_menuGroup.CurrentScreen != _startScreen)
                    _menuGroup.PopScreen();
            }
        }

        /// <summary>
        /// Runs each frame on the main menu. It first finishes a pending invite join:
        /// NetworkSession_InviteAccepted leaves inviteGamer set when StartPressed could not finish
        /// at once (for example while storage is being chosen). The checks below then run here once
        /// the menu is reached.
        /// </summary>
        void _mainMenu_Updating(object sender, UpdateEventArgs e)
        {
            if (inviteGamer != null)
            {
                inviteGamer = null;
                if (Guide.IsTrialMode)
                {
                    this.ShowTrialWarning(_startScreen.SelectedPlayer);
                }
                else if (!SignedInGamer.Privileges.AllowOnlineSessions || SignedInGamer.IsGuest)
                {
                    ShowLiveWarning(_startScreen.SelectedPlayer);
                }
                else
                {
                    JoinGame(true, true);
                }
            }
            // Once the game is bought, the Purchase button is removed (only once, since the field
            // is then null) and the online and high score buttons are re-enabled. Play Online
            // stays grey unless the gamer may play online and is not a guest.
            if (!Guide.IsTrialMode)
            {
                if (purchaseControl != null)
                {
                    _mainMenu.Controls.Remove(purchaseControl);
                    purchaseControl = null;
                }
                highSchoresControl.Color = Color.White;
                highSchoresControl.Text = "Top Players";
                if (SignedInGamer != null && SignedInGamer.Privileges.AllowOnlineSessions && !SignedInGamer.IsGuest)
                {
                    playOnlineControl.Color = Color.White;
                }
                else
                {
                    playOnlineControl.Color = Microsoft.Xna.Framework.Color.Gray;
                }
            }
            else
            {
                playOnlineControl.Color = Color.Gray;
                highSchoresControl.Color = Microsoft.Xna.Framework.Color.Gray;
            }
            // Time spent in the menu accumulates into the player's stats every frame.
            _player.Stats.TimeInMenu += e.GameTime.ElapsedGameTime;
        }

        /// <summary>
        /// Leaving the main menu clears the save manager.
        /// </summary>
        void _mainMenu_DeActivated(object sender, EventArgs e)
        {
            SaveManager.Clear();
        }

        /// <summary>
        /// Per-frame logic of the game screen: it handles a purchase made during play, counts trial
        /// versus full play time, advances the current state, and counts down the delayed network
        /// broadcasts.
        /// </summary>
        void _gameScreen_Updating(object sender, UpdateEventArgs e)
        {
            
            // Only in PlayingState: a player who started in trial and has now bought gets the
            // improved gun once, because _startInTrial is then cleared.
            if (!Guide.IsTrialMode && _startInTrial && CurrentGameState is PlayingState)
            {
                _gameUI.ShowScreenMessage("Thank you for purchasing");
                _gameUI.ShowScreenMessage2("Gun Upgraded");
                _player.Gun.SetupGun(Gun.GunTypes.Improved);
                _startInTrial = false;
            }

            if (Guide.IsTrialMode)
            {
                _player.Stats.TimeInTrial += e.GameTime.ElapsedGameTime;
            }
            else
            {
                _player.Stats.TimeInFull += e.GameTime.ElapsedGameTime;
            }
            if (CurrentGameState != null)
            {
                CurrentGameState.Update(e.GameTime);
                // The delayed-send countdowns only run inside a network session, because both
                // sends use the session's first local gamer.
                if (CurrentNetworkSession!=null)
                {
                    if (_sendAvatarDescTimer > TimeSpan.Zero)
                    {
                        // In ReviewState the timer is forced to zero, so the check below fires on
                        // this same frame and the description is sent at once instead of waiting
                        // out the delay.
                        if (CurrentGameState is ReviewState)
                        {
                            _sendAvatarDescTimer = TimeSpan.Zero;
                        }
                        else
                        {
                            _sendAvatarDescTimer -= e.GameTime.ElapsedGameTime;
                        }
                        if (_sendAvatarDescTimer <= TimeSpan.Zero)
                        {
                            _sendAvatarDescTimer = TimeSpan.Zero;
                            // The timer is left at zero after sending, which lets
                            // SendDelayedAvatarDescription arm it again for the next joiner.
                            SendAvatarDescription();
                        }
                    }

                    // Same countdown as the avatar description above, but for high scores; again
                    // ReviewState makes the send immediate.
                    if (_sendHighScoresDescTimer > TimeSpan.Zero)
                    {
                        if (CurrentGameState is ReviewState)
                        {
                            _sendHighScoresDescTimer = TimeSpan.Zero;
                        }
                        else
                        {
                            _sendHighScoresDescTimer -= e.GameTime.ElapsedGameTime;
                        }
                        if (_sendHighScoresDescTimer <= TimeSpan.Zero)
                        {
                            _sendHighScoresDescTimer = TimeSpan.Zero;
                            SendHighScores();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hosts with the attempt's session type, which drops to SystemLink when the gamer lacks
        /// online privileges or is a guest, for up to MaxPlayers gamers. It needs
        /// _currentConnectInfo to be set, which JoinGame does.
        /// </summary>
        private void BeginHostGame()
        {
            if (!_player.SignedInGamer.Privileges.AllowOnlineSessions || SignedInGamer.IsGuest)
            {
                _currentConnectInfo.SessionType = NetworkSessionType.SystemLink;
            }
            CurrentNetworkState = NetworkConnectionState.Hosting;
            this.BeginHostGame(_currentConnectInfo.SessionType, _currentConnectInfo.Properties, new SignedInGamer[] { _player.SignedInGamer }, MaxPlayers);
        }

        /// <summary>
        /// A host that started successfully goes down the same path as a successful join, and then
        /// starts the session. A failed host only pops the join screen.
        /// </summary>
        protected override void OnEndHostGame(bool success)
        {
            base.OnEndHostGame(success);
            if (success)
            {
                this.OnJoinGameEnd(success);
                CurrentNetworkSession.StartGame();
            }
            else if (_menuGroup.CurrentScreen == _joinScreen)
                _menuGroup.PopScreen();
            // OnJoinGameEnd already disposes and clears the info on success, so this only finds a
            // non-null value on failure or cancel. The null check keeps it from being disposed
            // twice.
            if (_currentConnectInfo != null)
            {
                _currentConnectInfo.Dispose();
                _currentConnectInfo = null;
            }
        }

        /// <summary>
        /// Tries the next queued session, or hosts a new one when none are left. Each call counts
        /// one retry before the join starts.
        /// </summary>
        private void TryNextSession()
        {
            if (_currentConnectInfo.NetworkSessions.Count == 0)
            {
                BeginHostGame();
            }
            else
            {
                _currentConnectInfo.Retries++;
                AvailableNetworkSession availableNetworkSession = _currentConnectInfo.NetworkSessions.Dequeue();
                CurrentNetworkState = NetworkConnectionState.Joining;
                this.BeginJoinGame(availableNetworkSession);
            }
        }

        public void ShowInGameMenu()
        {
            this._gameUIGRoup.PushScreen(_inGameMenu);
        }

        /// <summary>
        /// Completion of a join, and also of a successful host through OnEndHostGame. A cancel
        /// pending from the join screen wins over the result: the session is left and the state
        /// goes back to Idle.
        /// </summary>
        protected override void OnJoinGameEnd(bool success)
        {
            if (CurrentNetworkState == NetworkConnectionState.Canceling)
            {
                EndCurrentGame();

                if (_menuGroup.CurrentScreen == _joinScreen)
                    _menuGroup.PopScreen();
                CurrentNetworkState = NetworkConnectionState.Idle;
                return;
            }

            try
            {
                // On success the game screen group is rebuilt from scratch: the scene gets only
                // the environment, the overhead camera and a ReviewState. A fresh in-game UI goes
                // into a cleared UI group. The round itself starts later through StartRound.
                if (success)
                {
                    CurrentNetworkState = NetworkConnectionState.Playing;
                    if (_musicCue != null && _musicCue.IsPlaying)
                        _musicCue.Stop(AudioStopOptions.Immediate);

                    _gameScreen.Scene.Children.Clear();

                    _gameScreen.Scene.Children.Add(_environment);

                    _gameScreen.Scene.ActiveCamera = _overheadCamera;


                    CurrentGameState = new ReviewState(this);

                    _player.SignedInGamer.Presence.PresenceMode = GamerPresenceMode.CoOpLevel;

                    _gameMode = new DeathMatchGameMode();
                    _gameGroup = new ScreenGroup(false);
                    _gameGroup.PushScreen(_gameScreen);
                    _gameGroup.PushScreen(_gameUIGRoup);
                    _gameUIGRoup.Clear();
                    _gameUI = new InGameUI(this,_UIFont,_consoleFont);
                    _gameUI.SelectedPlayer = _startScreen.SelectedPlayer;
                    _gameUIGRoup.PushScreen(_gameUI);

                    if (_menuGroup.CurrentScreen == _joinScreen)
                        _menuGroup.PopScreen();
                    ScreenManager.PushScreen(_gameGroup);
                    _currentConnectInfo.Dispose();
                    _currentConnectInfo = null;
                }
                else
                {
                    // Failure retries the next found session until more than 3 attempts have been
                    // made or 10 seconds have passed, then hosts instead. Retries counts attempts,
                    // so after the 4th failed join it is 4 and the game hosts.
                    TimeSpan span = DateTime.Now - _currentConnectInfo.StartTime;
                    if (_currentConnectInfo.Retries > 3 || span > TimeSpan.FromSeconds(10.0))
                    {
                        BeginHostGame();
                    }
                    else
                    {
                        TryNextSession();
                    }
                }
            }
            catch (Exception)
            {
                this.EndCurrentGame();

                if (_menuGroup.CurrentScreen == _joinScreen)
                    _menuGroup.PopScreen();
                CurrentNetworkState = NetworkConnectionState.Idle;
            }
        }



        /// <summary>
        /// Callback for NetworkSession.BeginFind. The collection is stored before the cancel check,
        /// so Dispose can release it on either path.
        /// </summary>
        private void OnEndFind(IAsyncResult result)
        {
            _currentConnectInfo.SessionCollection = NetworkSession.EndFind(result);
            if (CurrentNetworkState == NetworkConnectionState.Canceling)
            {
                CurrentNetworkState = NetworkConnectionState.Idle;
                if (_menuGroup.CurrentScreen == _joinScreen)
                    _menuGroup.PopScreen();
                _currentConnectInfo.Dispose();
                _currentConnectInfo = null;
            }
            else
            {
                // The found sessions are shuffled before being queued, so retries go through them
                // in random order rather than the order returned.
                List<AvailableNetworkSession> list = new List<AvailableNetworkSession>(_currentConnectInfo.SessionCollection);
                list.Randomize();
                _currentConnectInfo.NetworkSessions = new Queue<AvailableNetworkSession>(list);
                TryNextSession();
            }

        }

        /// <summary>
        /// Starts a connection attempt: a new NetworkConnectInfo, search properties, the join
        /// screen, and then one of three routes. With online allowed and an invite it joins the
        /// invited game; with online allowed it finds sessions; otherwise it hosts.
        /// </summary>
        private void JoinGame(bool allowOnline, bool joinInvited)
        {
            inviteGamer = null;
            _currentConnectInfo = new NetworkConnectInfo();
            _currentConnectInfo.AllowOnline = allowOnline;
            _currentConnectInfo.JoinInvited = joinInvited;
            _currentConnectInfo.StartTime = DateTime.Now;
            _currentConnectInfo.SessionType = NetworkSessionType.PlayerMatch;
            // Practice, missing online privileges or a guest account all force a SystemLink
            // session and turn off the online routes below.
            if (!_currentConnectInfo.AllowOnline || !_player.SignedInGamer.Privileges.AllowOnlineSessions || SignedInGamer.IsGuest)
            {
                allowOnline = false;
                _currentConnectInfo.SessionType = NetworkSessionType.SystemLink;
            }
       
            _currentConnectInfo.Properties = new NetworkSessionProperties();
            // Version 3 and GameType 0 are both search filters and the properties of any session
            // this gamer hosts, so only peers using the same values find each other.
            _currentConnectInfo.Properties[(int)NetProperties.Version] = 3;
            _currentConnectInfo.Properties[(int)NetProperties.GameType] = 0;

            _player.Points = 0;

            SignedInGamer[] signedInGamers = new SignedInGamer[] { _player.SignedInGamer };
      
            // The join screen is pushed before any asynchronous call, so every completion path can
            // check whether it is on top and pop it.
            _menuGroup.PushScreen(_joinScreen);

            if (allowOnline)
            {

                if (joinInvited)
                {
                    // Invite joins skip the find; completion arrives through OnJoinGameEnd.
                    this.CurrentNetworkState = NetworkConnectionState.JoiningInvited;
                    this.BeginJoinInvitedGame(signedInGamers);
                    return;
                }
            }

            if (allowOnline)
            {
                // A find started while not Idle first disposes any session still open, so the new
                // attempt does not run beside an old one.
                if (CurrentNetworkState != NetworkConnectionState.Idle)
                {
                    if (CurrentNetworkSession != null)
                    {
                        if (!CurrentNetworkSession.IsDisposed)
                            CurrentNetworkSession.Dispose();
                    }
                }

                CurrentNetworkState = NetworkConnectionState.Finding;

                // _currentConnectInfo is passed as the async state; OnEndFind reads the field
                // directly.
                NetworkSession.BeginFind(_currentConnectInfo.SessionType, signedInGamers, _currentConnectInfo.Properties, new AsyncCallback(this.OnEndFind), _currentConnectInfo);
            }
            else
            {
                BeginHostGame();
            }
   
        }

        /// <summary>
        /// Maps the selected button's ID to its action. Play Online and Top Players first show a
        /// trial warning or a sign-in prompt when those checks fail.
        /// </summary>
        private void _mainMenu_MenuItemSelected(object sender, SelectedControlArgs e)
        {
            switch ((MainMenuItems)(e.Control.ID))
            {
                case MainMenuItems.PracticeOffline:
                    PracticeMode = true;
                    JoinGame(false,false);
                    break;
                case MainMenuItems.PlayOnline:
                    PracticeMode = false;
                    if (Guide.IsTrialMode)
                    {
                        this.ShowTrialWarning(_startScreen.SelectedPlayer);
                    }
                    else if (!SignedInGamer.Privileges.AllowOnlineSessions || SignedInGamer.IsGuest)
                    {
                        ShowLiveWarning(_startScreen.SelectedPlayer);
                    }
                    else
                    {
                        JoinGame(true, false);
                    }
                    break;
                case MainMenuItems.Highscores:
                    if (Guide.IsTrialMode)
                    {
                        this.ShowTrialWarning(_startScreen.SelectedPlayer);
                    }
                    else
                    {
                        _menuGroup.PushScreen(new HighScoresScreen(this) { SelectedPlayer = _startScreen.SelectedPlayer});
                    }
                    break;
                case MainMenuItems.Invite:
                    Guide.ShowGameInvite(_startScreen.SelectedPlayer, null);
                    break;
                case MainMenuItems.Controls:
                    _menuGroup.PushScreen(_controlsScreen);
                    break;
                case MainMenuItems.Purchase:
                    ShowMarketPlace(_startScreen.SelectedPlayer);
                    break;
            }
        }

        /// <summary>
        /// Handles what happens at the end of a round
        /// </summary>
        public void EndRound()
        {
            // Ends a round: switches to review, picks a winner, merges high scores, plays a
            // celebration or gesture, clears items and saves. The winner must have strictly more
            // points than every gamer before it and more than 0, so if all scores are 0 there is
            // no winner, and on a tie the first gamer in AllGamers order wins.
            CurrentGameState = new ReviewState(this);
            PlayerEntity winner = null;
            int topscore = 0;

            _player.IsActive = false;
            List<PaintballPlayerStats> stats = new List<PaintballPlayerStats>();
            foreach (NetworkGamer gamer in CurrentNetworkSession.AllGamers)
            {
                PlayerEntity p;
                if (this._netPlayers.TryGetValue(gamer, out p))
                {
                    p.ClearPowerUps();
                    stats.Add(p.Stats);
                    if (p.Points > topscore)
                    {
                        topscore = p.Points;
                        winner = p;
                    }
                }
            }
            if (winner != null)
                winner.ShowStars(true);
            // Merges every player's stats into the high score table and broadcasts the result to
            // the other machines.
            this.HighScores.UpdateScores(stats, _player.Stats);
            SendHighScores();
            if (winner == _player)
            {
                // The winning local player plays one of four poses at random, _rand.Next(4) giving
                // 0 to 3, and the camera switches to face them. The LoopDance02 default is only a
                // starting value that every case overwrites.
                AnimationID animationID = AnimationID.LoopDance02;
               
                switch (_rand.Next(4))
                {
                    case 0:
                        animationID = AnimationID.FlairUp;
                        break;
                    case 1:
                        animationID = AnimationID.LoopPose02;
                        break;
                    case 2:
                        animationID = AnimationID.Flair01;
                        break;
                    case 3:
                        animationID = AnimationID.LoopDance02;
                        break;
                }

                PlayAnimationAction action = new PlayAnimationAction(animationID, true, true);
                // Actions are reset and velocity zeroed before the animation is queued, so the
                // pose is not cut off by whatever the player was doing.
                _player.ResetActions();
                _player.AnimationSpeed = 1.0f;
                _player.PlayerPhysics.LocalVelocity = Vector3.Zero;
                _player.ActionQueue.Enqueue(action);
                DRARAVAN.Audio.SoundManager.Instance.PlayInstance("Applause");
                _gameScreen.Scene.ActiveCamera = winner.CameraFront;
            }
            else
            {
                // A local player who did not win plays one of four gestures instead. The camera
                // faces the winner when there is one, and shows the overhead view when nobody
                // scored.
                AnimationID animationID = AnimationID.LoopDance02;

                switch (_rand.Next(4))
                {
                    case 0:
                        animationID = AnimationID.LoopGesticulate1;
                        break;
                    case 1:
                        animationID = AnimationID.LoopGesticulate2;
                        break;
                    case 2:
                        animationID = AnimationID.LoopGesticulate3;
                        break;
                    case 3:
                        animationID = AnimationID.LoopGesticulate4;
                        break;
                }

                PlayAnimationAction action = new PlayAnimationAction(animationID, true, true);
                _player.ResetActions();
                _player.AnimationSpeed = 1.0f;
                _player.PlayerPhysics.LocalVelocity = Vector3.Zero;
                _player.ActionQueue.Enqueue(action);
                if (winner == null)
                {
                    _gameScreen.Scene.ActiveCamera = _overheadCamera;
                }
                else
                {
                    DRARAVAN.Audio.SoundManager.Instance.PlayInstance("Applause");
                    _gameScreen.Scene.ActiveCamera = winner.CameraFront;
                }
            }
            // Game items do not carry over between rounds; the host spawns them again in
            // StartRound.
            RemoveGameItems();
            SavePlayerData();
        }

        /// <summary>
        /// Removes every power-up and dummy from the scene and empties the item dictionary. It
        /// changes only this machine and sends no messages.
        /// </summary>
        void RemoveGameItems()
        {
            foreach (KeyValuePair<int, GameItemEntity> item in _environment._gameItems)
            {
                item.Value.RemoveFromParent();
            }
            _environment._gameItems.Clear();
        }

        /// <summary>
        /// Handles what happens at the start of a round
        /// </summary>
        public void StartRound()
        {
            // Starting a round in trial arms _startInTrial, so a purchase made during the round
            // triggers the gun upgrade in _gameScreen_Updating.
            if (Guide.IsTrialMode)
            {
                _startInTrial = true;
            }
            CurrentGameState = new PlayingState(this);
            _gameMode = new DeathMatchGameMode();
            if (_heartBeat != null && _heartBeat.IsPlaying)
                _heartBeat.Stop(AudioStopOptions.Immediate);
            _player.Points = 0;
            _player.Stats.Kills = 0;
            _player.Stats.GamesPlayed += 1;
            _player.Stats.LastGameTime = DateTime.UtcNow;
            // Resets the local player's round data and broadcasts the zero score before the
            // session loop below.
            _player.Gun.Ammo = _player.Gun.MaxAmmo;
            SendScore();
            _player.IsActive = true;
            _player.ResetActions();
            // Clears every gamer's round state and makes sure each entity is in the scene. The
            // local gamer's entry becomes _player, gets a random spawn and rotation, and
            // broadcasts that pose through TeleportToRandomSpawn with stayinplace true.
            foreach (NetworkGamer gamer in CurrentNetworkSession.AllGamers)
            {
                PlayerEntity p;
                if (this._netPlayers.TryGetValue(gamer, out p))
                {
                    p.ShowStars(false);
                    p.Points = 0;
                    p.Stats.Kills = 0;
                    p.ClearPowerUps();
                    if (!_gameScreen.Scene.Children.Contains(p))
                        _gameScreen.Scene.Children.Add(p);
                    if (gamer.IsLocal)
                    {
                        _player = p;
                        _player.LocalPosition = GetRandomSpawnPoint();
                        _player.LocalRotation = GetRandomRotation();
                        TeleportToRandomSpawn(p, false, true);
                        _gameScreen.Scene.ActiveCamera = p.ActiveCamera;
                    }
                }
            }                       
            // Only the host creates power-ups; other machines receive them through
            // ItemCreatedMessage.
            if (_player.Gamer.IsHost)
            {
                for (int i = 0; i < TotalPowerUps; i++)
                {
                    CreatePowerUp();
                }
            }
            // A host playing alone gets practice targets; OnGamerJoined removes them when someone
            // joins.
            if (this.CurrentNetworkSession.IsHost && this.CurrentNetworkSession.AllGamers.Count == 1)
            {
                SpawnDummies();
            }
        }

        #endregion

        #region Drawing And Updating

        /// <summary>
        /// Draws the start image scaled to the screen height and centred across the width. At a
        /// 720-line screen the scale is 720/1080 ≈ 0.667, so an image 1920 pixels wide is drawn
        /// 1280 wide at X = (1280 − 1280)/2 = 0.
        /// </summary>
        void _startScreen_Drawing(object sender, DrawEventArgs e)
        {
            Viewport screen = e.Device.Viewport;
            Rectangle theSafeArea = screen.TitleSafeArea;

            float scale = screen.Height / 1080.0f;
            int width = (int)(scale * _startImage.Width);
            int X = (screen.Width - width) / 2;
            _spriteBatch.Begin();
            _spriteBatch.Draw(_startImage, new Rectangle(X, 0, width, (int)(_startImage.Height*scale)), Color.White);
            DrawingTools.DrawOutlinedText(_spriteBatch, _consoleFont, "Version 1.2", new Vector2(theSafeArea.Left, theSafeArea.Top), Color.White, Color.Black, 1);
            
            _spriteBatch.End();
        }

        protected override void Draw(GameTime gameTime)
        {
            // Checks the local avatar's visibility once per player, and only after its renderer
            // reports Ready. The result decides whether SendAvatarDescription broadcasts it.
            if (!IsBaned && !IsAvatarChecked && _player != null)
            {
                //Gamer won't load synchronously, so we need to wait until it loads first;
                if (_player.AvatarState == Microsoft.Xna.Framework.GamerServices.AvatarRendererState.Ready)
                {
                    IsAvatarVisible = _player.IsVisibleAvatar(this.GraphicsDevice);
                    IsAvatarChecked = true;
                }
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Returns the first palette colour no entry in _netPlayers is using, or White if all 16
        /// are taken. It reads _netPlayers before the caller stores the new entry, so a rejoining
        /// gamer's old colour still counts as taken.
        /// </summary>
        private Color GetPaintColor()
        {
            {
                for (int i = 0; i < _paintColors.Length; i++)
                    if (!IsColorTaken(_paintColors[i]))
                        return _paintColors[i];
            }

            return Color.White;
        }

        private bool IsColorTaken(Color color)
        {
            foreach (KeyValuePair<NetworkGamer, PlayerEntity> pair in _netPlayers)
            {
                if (pair.Value.PaintColor == color)
                    return true;
            }
            return false;
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Stamps the purchase time each frame while a trial-started player has bought but
            // _gameScreen_Updating has not yet cleared _startInTrial.
            if (_startInTrial && !Guide.IsTrialMode && _player != null)
            {
                _player.Stats.TimeOfPurchase = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// True only while the game screen group is the top screen.
        /// </summary>
        bool InGame
        {
            get
            {
                return ScreenManager.CurrentScreen == _gameGroup;
            }
        }

        /// <summary>
        /// Prompts the given player to sign in with an account that allows online play. Only choice
        /// 0 acts (it opens sign-in); continuing or dismissing does nothing.
        /// </summary>
        private void ShowLiveWarning(PlayerIndex player)
        {
            DialogManager.ShowMessageBox(player, "Xbox LIVE Gold Account Required",
                "Avatar Laser Wars is primarily an online game. This requires an Xbox LIVE "
                  + "Gold Account. Without an Xbox LIVE Gold Account you will not be able to experience the online features.\n\nWould you like to sign in with an Xbox Live Gold Account Now?",
                 new string[] { "Log In Now", "Continue Without Online Features" }, 0, MessageBoxIcon.Warning,
                new DialogManager.MessageCallback(delegate(int? index)
                {
                    if (index.HasValue)
                    {
                        switch (index.Value)
                        {
                            case 0:
                                this.ShowSignIn();
                                break;
                            case 1:
                                break;
                            default:
                                break;
                        }
                    }

                }), player);
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Binds every screen to the controller that pressed Start and then prepares the local
        /// player. It returns true only when the main menu was pushed. A missing or guest gamer
        /// gets a sign-in prompt and false.
        /// </summary>
        private bool StartPressed(PlayerIndex player)
        {
            _startScreen.SelectedPlayer = player;
            _controlsScreenInGame.SelectedPlayer = player;
            _joinScreen.SelectedPlayer = player;
            _controlsScreen.SelectedPlayer = player;
            _gameScreen.SelectedPlayer = player;
            _mainMenu.SelectedPlayer = player;
            _inGameMenu.SelectedPlayer = player;

            if (Gamer.SignedInGamers[player] == null || Gamer.SignedInGamers[player].IsGuest)
            {
                this.ShowSignIn();
                return false;
            }
            IsAvatarChecked = false;
            // A new PlayerEntity is created on every call, including the repeat call made from the
            // storage callback below.
            _player = new PlayerEntity(_avatarAnimations,player);
            // Without a storage device, it asks the player to pick one and returns false. The
            // callback runs StartPressed again with the chosen player, and that call then reaches
            // the menu and loads the save.
            if (!SaveManager.StorageReady)
            {
                SaveManager.SelectStorageDevice(player, delegate(PlayerIndex playersel)
                {
                    StartPressed(playersel);
                });
                return false;
            }
            else
            {
                _menuGroup.PushScreen(_mainMenu);
                
                // The gamertag is set before LoadPlayerData. A successful load replaces the whole
                // Stats object with the saved one.
                _player.Stats.GamerTag = Gamer.SignedInGamers[player].Gamertag;
                LoadPlayerData();
                if (Gamer.SignedInGamers[player] != null)
                {
                   
                    Microsoft.Xna.Framework.GamerServices.GameDefaults controllerSetting = Gamer.SignedInGamers[player].GameDefaults;
                    _player.InvertYControls = controllerSetting.InvertYAxis;
                }
                return true;
            }
        }

        void _startScreen_OnStartPressed(object sender, EventArgs e)
        {
            // Records whether play started in trial before the player is set up.
            _startInTrial = Guide.IsTrialMode;
            StartPressed(_startScreen.SelectedPlayer);
        }

        /// <summary>
        /// In trial, X or B opens the marketplace. Start opens the in-game menu, and only in
        /// PlayingState is other input passed to the player; this check runs even after the
        /// marketplace check.
        /// </summary>
        private void _gameScreen_ProcessingPlayerInput(object sender, ControllerInputEventArgs e)
        {
            if (Guide.IsTrialMode)
            {
                if (e.Controller.PressedButtons.X == ButtonState.Pressed || e.Controller.PressedButtons.B == ButtonState.Pressed)
                {
                    this.ShowMarketPlace(e.Controller.PlayerIndex);
                }
            }
            if (e.Controller.PressedButtons.Start == ButtonState.Pressed)
            {
                ShowInGameMenu();
            }
            else if (CurrentGameState is PlayingState)
                _player.ProcessInput(e.Controller, e.GameTime);
        }
        #endregion

        #region Network

        /// <summary>
        /// Leaves the session and resets the local game: clears power-ups on all entities, removes
        /// items, sets Idle, pops the game group if it is on top, and forgets all network players.
        /// </summary>
        public void EndCurrentGame()
        {
            foreach (KeyValuePair<NetworkGamer, PlayerEntity> pair in _netPlayers)
            {
                pair.Value.ClearPowerUps();
            }
            RemoveGameItems();
            CurrentNetworkState = NetworkConnectionState.Idle;
            LeaveGame();
            if (ScreenManager.CurrentScreen == _gameGroup)
                ScreenManager.PopScreen();
            _netPlayers.Clear();
        }
        /// <summary>
        /// Reads spawn points from the level model's bones: names starting with "PS_" give player
        /// spawns and "IS_" give item spawns. Each point is the origin moved by the bone's own
        /// Transform, which is relative to its parent bone. The arrays are replaced, so their
        /// length is the number of matching bones.
        /// </summary>
        void GenerateSpawnPoints(Model model)
        {

            List<Vector3> positions = new List<Vector3>();
            foreach (ModelBone bone in model.Bones)
            {
                if (bone.Name.StartsWith("PS_"))
                {
                    positions.Add(Vector3.Transform(Vector3.Zero, bone.Transform));
                }
            }
            this._spawnPoints = positions.ToArray();

            List<Vector3> Powerpositions = new List<Vector3>();
            foreach (ModelBone bone in model.Bones)
            {
                if (bone.Name.StartsWith("IS_"))
                {
                    Powerpositions.Add(Vector3.Transform(Vector3.Zero, bone.Transform));
                }
            }
            this._powerUpSpawnPoints = Powerpositions.ToArray();
        }

        /// <summary>
        /// Loads power-up, gun, avatar animation and prop models. The list order gives the index
        /// each model has in _powerUpModels and _gunModels.
        /// </summary>
        private void LoadPlayContent()
        {
            _powerUpModels.Add(Content.Load<Model>("PaintBallPowerUp"));
            _powerUpModels.Add(Content.Load<Model>("SpeedPowerUp"));
            _powerUpModels.Add(Content.Load<Model>("AccuracyPowerup"));
            _powerUpModels.Add(Content.Load<Model>("TeleportPowerup"));
            _powerUpModels.Add(Content.Load<Model>("ShieldPowerup"));
            _powerUpModels.Add(Content.Load<Model>("StealthPowerup"));
            _powerUpModels.Add(Content.Load<Model>("BouncePowerup"));

            _gunModels.Add(Content.Load<Model>("GunBasic"));
            _gunModels.Add(Content.Load<Model>("Gun1"));
            _gunModels.Add(Content.Load<Model>("Shotgun"));
            _gunModels.Add(Content.Load<Model>("AutoGun"));
           

            _avatarAnimations = AvatarAnimationManager.Load(Content);
            

            _praxisModel = Content.Load<Model>("Praxis");
            _shieldBubbleModel = Content.Load<Model>("SheildBubble");
            _shadowModel = Content.Load<Model>("Shadow");
        }

        protected override void LoadContent()
        {
            // The load screen texture is loaded before base.LoadContent so it is ready when
            // LoadingDraw first runs.
            LoadScreen = Content.Load<Texture2D>("LoadScreen");
            
            base.LoadContent();
        }

        /// <summary>
        /// Load your graphics content.
        /// </summary>
        protected override void SecondaryLoad()
        {
            SoundManager.Instance.Load("Sounds");
            _countDownCue = SoundManager.Instance.PlayInstance("Countdown");
            _ambient = SoundManager.Instance.PlayInstance("Birds");


            
            Model visualModel = Content.Load<Model>("BaseVisual");
            // Spawn points must be read before anything calls GetRandomSpawnPoint or creates
            // items.
            GenerateSpawnPoints(visualModel);
            Model alphaModel = Content.Load<Model>("BaseAlpha");
            BSPTree collision = Content.Load<BSPTree>("BaseCol");
            _environment = new Environment(visualModel, alphaModel, collision);

            Model cameraModel = Content.Load<Model>("CameraPath1");

            _overheadCamera.LocalPosition = new Vector3(-7.014838f,12.27572f,-5.108698f);
            _overheadCamera.LocalRotation = new Quaternion(-0.04076703f, 0.7061424f, 0.04079157f, 0.7057175f);

            // Uses the 1080-line fonts only when the back buffer is exactly 1080 high, and the 720
            // fonts otherwise. The menu font also serves as the UI font.
            if (GraphicsDevice.PresentationParameters.BackBufferHeight == 1080)
            {
                _UIFont = _gameFont = Content.Load<SpriteFont>(@"Fonts\1080\MenuFont");
                _consoleFont = Content.Load<SpriteFont>(@"Fonts\1080\ConsoleFont");
            }
            else
            {
                _UIFont = _gameFont = Content.Load<SpriteFont>(@"Fonts\720\MenuFont");
                _consoleFont = Content.Load<SpriteFont>(@"Fonts\720\ConsoleFont");
            }
           
            _joinScreen = new JoinScreen();
            // The join screen exists only after this point, so the cancel handler is attached here
            // and not in the constructor.
            _joinScreen.ProcessingPlayerInput += new EventHandler<ControllerInputEventArgs>(_joinScreen_ProcessingPlayerInput);
            _menuGroup = new ScreenGroup(true);

            _upSellScreen = new UpSellScreen();
            _adScreen = new AdScreen();

            _menuBack = new MenuBackgroundScreen(visualModel, alphaModel, cameraModel);
            _controlsScreen = new ControlsScreen(this);
            _controlsScreenInGame = new ControlsScreen(this);

            _startImage = Content.Load<Texture2D>("StartScreen");
            _menuLogo = Content.Load<Texture2D>("MenuBack");
            // Main menu buttons are added in display order: Practice, Play Online, Controls,
            // Purchase, Top Players. Each ID is the matching MainMenuItems value.
            ButtonControl newbutton = new ButtonControl("Practice Mode", _gameFont);
            newbutton.ID = (int)MainMenuItems.PracticeOffline;
            newbutton.Color = Color.White;
            newbutton.SelectedColor = Color.Red;
            _mainMenu.Controls.Add(newbutton);

            playOnlineControl = new ButtonControl("Play Online",_gameFont);
            playOnlineControl.ID = (int)MainMenuItems.PlayOnline;
            playOnlineControl.Color = Color.White;
            playOnlineControl.SelectedColor = Color.Red;
            _mainMenu.Controls.Add(playOnlineControl);

            newbutton = new ButtonControl("Controls", _gameFont);
            newbutton.ID = (int)MainMenuItems.Controls;
            newbutton.Color = Color.White;
            newbutton.SelectedColor = Color.Red;
            _mainMenu.Controls.Add(newbutton);

            purchaseControl = new ButtonControl("Purchase Now", _gameFont);
            purchaseControl.ID = (int)MainMenuItems.Purchase;
            purchaseControl.Color = Color.White;
            purchaseControl.SelectedColor = Color.Red;
            _mainMenu.Controls.Add(purchaseControl);

            highSchoresControl = new ButtonControl("Top Players", _gameFont);
            highSchoresControl.ID = (int)MainMenuItems.Highscores;
            highSchoresControl.Color = Color.White;
            highSchoresControl.SelectedColor = Color.Red;
            _mainMenu.Controls.Add(highSchoresControl);

            /// In Game Controls

            inGamePurchaseControl = new ButtonControl("Purchase Now", _gameFont);
            inGamePurchaseControl.ID = (int)InGameMenuItems.Purchase;
            inGamePurchaseControl.Color = Color.White;
            inGamePurchaseControl.SelectedColor = Color.Red;
            
            _inGameMenu.Controls.Add(inGamePurchaseControl);

            newbutton = new ButtonControl("Return To Game", _gameFont);
            newbutton.ID = (int)InGameMenuItems.ReturnToGame;
            newbutton.Color = Color.White;
            newbutton.SelectedColor = Color.Red;
            _inGameMenu.Controls.Add(newbutton);
            

            newbutton = new ButtonControl("Controls", _gameFont);
            newbutton.ID = (int)InGameMenuItems.Controls;
            newbutton.Color = Color.White;
            newbutton.SelectedColor = Color.Red;
            _inGameMenu.Controls.Add(newbutton);

            inGameInviteControl = new ButtonControl("Invite Friends", _gameFont);
            inGameInviteControl.ID = (int)InGameMenuItems.Invite;
            inGameInviteControl.Color = Color.White;
            inGameInviteControl.SelectedColor = Color.Red;
            _inGameMenu.Controls.Add(inGameInviteControl);

            newbutton = new ButtonControl("Exit To Menu", _gameFont);
            newbutton.ID = (int)InGameMenuItems.ExitGame;
            newbutton.Color = Color.White;
            newbutton.SelectedColor = Color.Red;
            _inGameMenu.Controls.Add(newbutton);

            _inGameMenu.MenuItemSelected += new EventHandler<SelectedControlArgs>(_inGameMenu_MenuItemSelected);
            _inGameMenu.Updating += new EventHandler<UpdateEventArgs>(_inGameMenu_Updating);

            _inGameMenu.ClickSound = "MenuAccept";
            _inGameMenu.SelectSound = "Click";

            _mainMenu.BackgroundColor = null;
            _mainMenu.BackgroundImage = _menuLogo;

            LoadPlayContent();


            _mainMenu.ClickSound = "MenuAccept";
            _mainMenu.SelectSound = "Click";

            _startScreen.ClickSound = "MenuAccept";

            // Blocking poll until the countdown cue stops; only after that does the theme music
            // start.
            while (_countDownCue.IsPlaying)
            {
                Thread.Sleep(250);
            }
            _musicCue = SoundManager.Instance.PlayInstance("Theme");
            Thread.Sleep(2000);

            base.SecondaryLoad();
        }

        /// <summary>
        /// Fades the load screen in and out from the remaining load time. Above 7 s it stays black;
        /// from 7 to 6.5 s it ramps up as (7 − t)·2; from 6.5 to 3 s it is at full brightness; from
        /// 3 to 2.5 s it ramps down as (t − 2.5)·2; below that it stays black. At t = 6.75 s, fade
        /// = 0.5.
        /// </summary>
        protected override void LoadingDraw(GameTime gameTime)
        {

            float fade = 0.0f;
            float time = (float)timeToLoad.TotalSeconds;
                if (time > 7.0f)
                fade = 0.0f;    
                else if (time > 6.5f)
                fade = (7.0f - time) * 2.0f;
            else if (time > 3.0f)
                fade = 1.0f;
            else if (time > 2.5f)
                fade = (time - 2.5f) * 2.0f;


            this.GraphicsDevice.Clear(Color.Black);
            Viewport screen = GraphicsDevice.Viewport;
            Rectangle safeArea = screen.TitleSafeArea;

            // Scales the image by screen height against 1080 and centres it on both axes.
            float scale = screen.Height / 1080.0f;
            SpriteBatch.Begin();
            int width = (int)(LoadScreen.Width * scale);
            int height = (int)(LoadScreen.Height * scale);

            SpriteBatch.Draw(LoadScreen, new Rectangle((screen.Width - width) / 2, (screen.Height - height) / 2, width, height), 
                Color.Lerp(Color.Black, Color.White, fade));
            SpriteBatch.End();
        }

        protected override void LoadingUpdate(GameTime gameTime)
        {
            timeToLoad -= gameTime.ElapsedGameTime;
            base.LoadingUpdate(gameTime);
        }


        /// <summary>
        /// Greys out Invite when no gamer is signed in, communication is blocked, or the gamer is a
        /// guest. The Purchase button is removed the first frame the game is no longer in trial.
        /// </summary>
        void _inGameMenu_Updating(object sender, UpdateEventArgs e)
        {
            if (SignedInGamer == null || this.SignedInGamer.Privileges.AllowCommunication == GamerPrivilegeSetting.Blocked || SignedInGamer.IsGuest)
            {
                inGameInviteControl.Color = Color.Gray;
            }
            else
            {
                inGameInviteControl.Color = Color.White;
            }
            if (!Guide.IsTrialMode)
            {
                if (inGamePurchaseControl != null)
                {
                    _inGameMenu.Controls.Remove(inGamePurchaseControl);
                    inGamePurchaseControl = null;
                }
            }
        }

        /// <summary>
        /// Handles the in-game menu. Exit first pops the menu, merges the local stats into the high
        /// scores with no other players, saves, and only then ends the session.
        /// </summary>
        void _inGameMenu_MenuItemSelected(object sender, SelectedControlArgs e)
        {

            switch ((InGameMenuItems)(e.Control.ID))
            {
                case InGameMenuItems.Controls:
                    _gameUIGRoup.PushScreen(_controlsScreenInGame);
                    break;
                case InGameMenuItems.Invite:
                    if (SignedInGamer != null && this.SignedInGamer.Privileges.AllowCommunication != GamerPrivilegeSetting.Blocked && !SignedInGamer.IsGuest)
                    {
                        // Any exception from the invite dialog is ignored, so the menu stays
                        // usable.
                        try { Guide.ShowGameInvite(_startScreen.SelectedPlayer, null); }
                        catch { }
                    }
                    break;
                case InGameMenuItems.ExitGame:
                    _gameUIGRoup.PopScreen();
                    this.HighScores.UpdateScores(new List<PaintballPlayerStats>(), _player.Stats);
                     SavePlayerData();
                    this.EndCurrentGame();
                    break;
                case InGameMenuItems.Purchase:
                    ShowMarketPlace(_startScreen.SelectedPlayer);
                    break;
                case InGameMenuItems.ReturnToGame:
                    _gameUIGRoup.PopScreen();
                    break;
              
            }

        }

        #endregion

        #region Coordinate Methods

        /// <summary>
        /// Accepting an invite saves and ends any running game, then rebuilds the start screens and
        /// runs StartPressed for the accepting gamer. inviteGamer is set first, so that if
        /// StartPressed stops for storage selection, _mainMenu_Updating completes the join later.
        /// </summary>
        void NetworkSession_InviteAccepted(object sender, Microsoft.Xna.Framework.GamerServices.InviteAcceptedEventArgs e)
        {
            if (this.InGame)
            {
                this.HighScores.UpdateScores(new List<PaintballPlayerStats>(), _player.Stats);
                SavePlayerData();
                EndCurrentGame();
            }
            inviteGamer = e.Gamer;
            this.ScreenManager.Clear();
            SetupInitalScreens();
            if (this.StartPressed(e.Gamer.PlayerIndex))
            {
                if (Guide.IsTrialMode)
                {
                    this.ShowTrialWarning(_startScreen.SelectedPlayer);
                }
                else if (!SignedInGamer.Privileges.AllowOnlineSessions || SignedInGamer.IsGuest)
                {
                    ShowLiveWarning(_startScreen.SelectedPlayer);
                }
                else
                {
                    JoinGame(true, true);
                }
            }
        }

        /// <summary>
        /// Picks a uniform random entry from _spawnPoints, which GenerateSpawnPoints fills.
        /// </summary>
        public Vector3 GetRandomSpawnPoint()
        {
            int i = _rand.Next(_spawnPoints.Length);
            return _spawnPoints[i];
        }

        public Quaternion GetRandomRotation()
        {
            // Random heading: an angle in [0, 2π) around the down axis.
            return Quaternion.CreateFromAxisAngle(Vector3.Down, (float)(Math.PI * 2.0 * _rand.NextDouble()));
        }

        /// <summary>
        /// Only the local gamer's entity broadcasts a TeleportMessage; calls for remote players do
        /// nothing. With stayinplace, the entity's current position and rotation are sent;
        /// otherwise a new random spawn is used.
        /// </summary>
        public void TeleportToRandomSpawn(PlayerEntity player, bool playLeaveEffect, bool stayinplace)
        {
            if (player.Gamer is LocalNetworkGamer)
            {
                if (stayinplace)
                {
                    TeleportMessage.Send((LocalNetworkGamer)player.Gamer, player.LocalPosition, player.LocalRotation, playLeaveEffect);
                }
                else
                {
                    TeleportMessage.Send((LocalNetworkGamer)player.Gamer, GetRandomSpawnPoint(), GetRandomRotation(), playLeaveEffect);
                }
            }
        }



        #endregion

        #region Screens/Content/Initilaze

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // The sprite batch needs the graphics device, so it is created before base.Initialize.
            _spriteBatch = new SpriteBatch(GraphicsDevice);

            base.Initialize();

        }

        /// <summary>
        /// Resets the screen stack to the menu background and menu group. The ad, upsell and start
        /// screens are pushed in that order, so the start screen is on top.
        /// </summary>
        void SetupInitalScreens()
        {
            ScreenManager.Clear();
            ScreenManager.PushScreen(_menuBack);
            ScreenManager.PushScreen(_menuGroup);
            _menuGroup.PushScreen(_adScreen);
            _menuGroup.PushScreen(_upSellScreen);
            _menuGroup.PushScreen(_startScreen);
        }

        protected override void OnFirstFrame()
        {

            SetupInitalScreens();

            // The invite handler is attached on the first frame together with the initial screens.
            NetworkSession.InviteAccepted += NetworkSession_InviteAccepted;

            

            base.OnFirstFrame();
        }

        #endregion

        #region Network Messages Handling

        /// <summary>
        /// Arms the avatar broadcast after a delay staggered by this gamer's position in the
        /// session: 0.1 s + 0.5 s × index, so index 2 waits 1.1 s. A countdown already running is
        /// left as it is, so several joins close together cause one send.
        /// </summary>
        private void SendDelayedAvatarDescription()
        {
            if (_sendAvatarDescTimer <= TimeSpan.Zero)
            {
                int index = GetGamerNetworkIndex();
                _sendAvatarDescTimer = TimeSpan.FromSeconds(0.1 + (0.5 * index));
            }
        }

        /// <summary>
        /// Same staggered delay as SendDelayedAvatarDescription, for the high score broadcast.
        /// </summary>
        private void SendDelayedHighScores()
        {
            if (_sendHighScoresDescTimer <= TimeSpan.Zero)
            {
                int index = GetGamerNetworkIndex();
                _sendHighScoresDescTimer = TimeSpan.FromSeconds(0.1 + (0.5 * index));
            }
        }
        /// <summary>
        /// Broadcasts from the first local gamer, and only when Draw found the avatar visible.
        /// </summary>
        private void SendAvatarDescription()
        {
            if (IsAvatarVisible)
            {
                AvatarDescriptionMessage.Send(CurrentNetworkSession.LocalGamers[0]);
            }
        }

    
        public void SendGunState()
        {
            GunChangeMessage.Send(CurrentNetworkSession.LocalGamers[0], this._player.Gun.GunType);
        }

        public void SendGameState()
        {
            GameStateMessage.Send(CurrentNetworkSession.LocalGamers[0], this);
        }

        private void SendScore()
        {
            ScoreMessage.Send(CurrentNetworkSession.LocalGamers[0], _player);
        }

        private void SendHighScores()
        {
            HighScoreMessage.Send(CurrentNetworkSession.LocalGamers[0], HighScores);
        }

        /// <summary>
        /// When a gamer joins, it registers their entity and catches them up. For a remote joiner,
        /// the local player sends its avatar (delayed), gun, score and high scores. The host also
        /// sends the game state and every existing item. A null entity means a local gamer other
        /// than the selected player, who is ignored.
        /// </summary>
        protected override void OnGamerJoined(NetworkGamer gamer)
        {
            PlayerEntity p = AddNetworkGamer(gamer);
            if (p == null)
                return;
            GameConsole.WriteLine(gamer.Gamertag + " Has Joined");
            if (!gamer.IsLocal)
            {
                SendDelayedAvatarDescription();
                SendGunState();
                SendScore();
                SendHighScores();
            }
            if (CurrentNetworkSession.LocalGamers[0].IsHost)
            {
                SendGameState();
                foreach (KeyValuePair<int, GameItemEntity> item in _environment._gameItems)
                {
                    ItemCreatedMessage.Send(_player.Gamer as LocalNetworkGamer, item.Value);
                }
            }
            // Someone joining mid-round is added to the scene at once; otherwise StartRound adds
            // them.
            if (this.CurrentGameState is PlayingState)
            {
                if (p.Parent != null)
                    p.RemoveFromParent();
                _gameScreen.Scene.Children.Add(p);
            }

            // The host removes practice targets once a real opponent is present.
            if (this.CurrentNetworkSession.IsHost && this.CurrentNetworkSession.AllGamers.Count > 1)
            {
                KillDummies();
            }


        }

        /// <summary>
        /// Sends a non-consuming ItemConsumedMessage for each dummy. The dummies are removed when
        /// that message is handled in OnMessage through ConsumeItem(id, null).
        /// </summary>
        public void KillDummies()
        {
            foreach (KeyValuePair<int, GameItemEntity> item in _environment._gameItems)
            {
                if (item.Value is DummyAvatar)
                {
                    ItemConsumedMessage.Send((LocalNetworkGamer)_player.Gamer, item.Value, false);
                }
            }
        }

        /// <summary>
        /// Shows a message and then creates TotalDummies (15) targets. The message is "Shoot the
        /// Targets" for offline, trial or non-online play, and "Waiting for Players" otherwise.
        /// </summary>
        public void SpawnDummies()
        {   
            LocalNetworkGamer gamer = (LocalNetworkGamer)Instance._player.Gamer;
            if (PracticeMode || Guide.IsTrialMode || gamer == null || !gamer.SignedInGamer.Privileges.AllowOnlineSessions || SignedInGamer.IsGuest)
                _gameUI.ShowScreenMessage2("Shoot the Targets");    
            else
            {
                _gameUI.ShowScreenMessage("Waiting for Players");
                _gameUI.ShowScreenMessage2("Shoot Targets for extra points");
            }
            for (int i = 0; i < TotalDummies; i++)
            {
                CreateDummy();
            }
        }

        /// <summary>
        /// Every end reason is handled the same way: merge the local stats into the high scores,
        /// save, and tear down the local game before the base handler runs.
        /// </summary>
        public override void OnSessionEnded(NetworkSessionEndReason reason)
        {
            switch (reason)
            {
                case NetworkSessionEndReason.ClientSignedOut:
                    break;
                case NetworkSessionEndReason.HostEndedSession:
                    break;
                case NetworkSessionEndReason.RemovedByHost:
                    break;
                case NetworkSessionEndReason.Disconnected:
                    break;
            }
            this.HighScores.UpdateScores(new List<PaintballPlayerStats>(), _player.Stats);
            SavePlayerData();
            EndCurrentGame();
            base.OnSessionEnded(reason);
        }

        /// <summary>
        /// Removes the leaver's entity. If only one gamer remains, practice targets are spawned
        /// again.
        /// </summary>
        protected override void OnGamerLeft(NetworkGamer gamer)
        {
            if (gamer != null)
            {
                GameConsole.WriteLine(gamer.Gamertag + " Has Left");
                RemoveNetworkGamer(gamer);
            }
            if (this.CurrentNetworkSession.AllGamers.Count == 1)
            {
                SpawnDummies();
            }
        }

        /// <summary>
        /// Removes the entity from the scene and from _netPlayers; a gamer with no entry is
        /// ignored.
        /// </summary>
        private void RemoveNetworkGamer(NetworkGamer gamer)
        {
            PlayerEntity p;
            if (_netPlayers.TryGetValue(gamer, out p))
            {
                _gameScreen.Scene.Children.Remove(p);
                _netPlayers.Remove(gamer);
            }
        }

        private int GetPlayerIndex(NetworkGamer gamer)
        {
            return CurrentNetworkSession.AllGamers.IndexOf(gamer);
        }

        /// <summary>
        /// Creates or reuses the entity for a joining gamer. A local gamer is accepted only if it
        /// is the selected player and reuses _player. Remote gamers get a new entity placed at a
        /// fixed distant point; their real pose comes from later messages handled in OnMessage. The
        /// entity is detached from any parent, and callers add it to the scene when needed.
        /// </summary>
        private PlayerEntity AddNetworkGamer(NetworkGamer gamer)
        {
            PlayerEntity player;
            Color paintColor = GetPaintColor();
            if (gamer.IsLocal)
            {
                LocalNetworkGamer localgamer = (LocalNetworkGamer)gamer;
                if (localgamer.SignedInGamer != _player.SignedInGamer)
                {
                    return null;
                }
                player = _player;
            }
            else
            {
                player = new PlayerEntity(_avatarAnimations); ;
            }
            player.Connect(gamer, paintColor);
            if (_player != player)
                player.LocalPosition = new Vector3(1000.0f, 1000.0f, 1000.0f);
            else
            {
                player.LocalPosition = GetRandomSpawnPoint();
                player.LocalRotation = GetRandomRotation();
            }
            _netPlayers[gamer] = player;
            if (player.Parent != null)
                player.RemoveFromParent();
            return player;
        }

        /// <summary>
        /// Looks up the entity for a gamer ID sent over the network, returning null when the gamer
        /// or their entity is unknown.
        /// </summary>
        private PlayerEntity GetPlayerFromID(byte id)
        {
            NetworkGamer gamer = CurrentNetworkSession.FindGamerById(id);
            if (gamer == null)
                return null;
            PlayerEntity pl;
            if (_netPlayers.TryGetValue(gamer, out pl))
            {
                return pl;
            }
            return null;
        }

        /// <summary>
        /// Places a new dummy on an item spawn point that is not already taken, adds it locally,
        /// and broadcasts it. The walk starts at a random index and moves forward with wrap-around.
        /// A point counts as taken when an existing item is within a squared distance of 25, that
        /// is 5 units.
        /// </summary>
        private void CreateDummy()
        {
            DummyAvatar dummy = DummyAvatar.Create(_rand);

            bool conflict = false;
            int stop;
            int spawn = _rand.Next(_powerUpSpawnPoints.Length);
            stop = spawn;
            Vector3 spawnpoint = Vector3.Zero;
            do
            {
                conflict = false;
                spawnpoint = _powerUpSpawnPoints[spawn];
                foreach (KeyValuePair<int, GameItemEntity> pair in _environment._gameItems)
                {
                    Vector3 start = pair.Value.LocalPosition;
                    if (Vector3.DistanceSquared(start, spawnpoint) < 25)
                    {
                        conflict = true;
                        break;
                    }
                }
                if (conflict)
                {
                    // With 200 points and a start at 198, the walk checks 198, 199, 0, 1 and so
                    // on. If it returns to 198 with every point taken, it uses 198 anyway, so the
                    // loop always ends.
                    spawn = (spawn + 1) % _powerUpSpawnPoints.Length;
                    if (stop == spawn)
                    {
                        spawnpoint = _powerUpSpawnPoints[spawn];
                        break;
                    }
                }
            } while (conflict);

            dummy.LocalPosition = spawnpoint;
            _environment._gameItems[dummy.ID] = dummy;
            _gameScreen.Scene.Children.Add(dummy);
            ItemCreatedMessage.Send((LocalNetworkGamer)_player.Gamer, dummy);

        }

        /// <summary>
        /// Same free-spot search as CreateDummy, used for a random power-up. It is called by the
        /// host at round start and whenever a power-up is consumed.
        /// </summary>
        private void CreatePowerUp()
        {
            Powerup powerup = Powerup.CreateRandom(_rand);

            bool conflict = false;
            int stop;
            int spawn = _rand.Next(_powerUpSpawnPoints.Length);
            stop = spawn;
            Vector3 spawnpoint = Vector3.Zero;
            do
            {
                conflict = false;
                spawnpoint = _powerUpSpawnPoints[spawn];
                foreach (KeyValuePair<int, GameItemEntity> pair in _environment._gameItems)
                {
                    Vector3 start = pair.Value.LocalPosition;
                    if (Vector3.DistanceSquared(start, spawnpoint) < 25)
                    {
                        conflict = true;
                        break;
                    }
                }
                if (conflict)
                {
                    spawn = (spawn + 1) % _powerUpSpawnPoints.Length;
                    if (stop == spawn)
                    {
                        spawnpoint = _powerUpSpawnPoints[spawn];
                        break;
                    }
                }

            } while (conflict);

            powerup.LocalPosition = spawnpoint;
            _environment._gameItems[powerup.ID] = powerup;
            _gameScreen.Scene.Children.Add(powerup);
            ItemCreatedMessage.Send((LocalNetworkGamer)_player.Gamer, powerup);
        }

        /// <summary>
        /// Applies one network message to the sender's entity. Messages from senders not in
        /// _netPlayers are dropped. Each message type is handled in its own branch below.
        /// </summary>
        protected override void OnMessage(Message message)
        {
            PlayerEntity player = null;
            if (!_netPlayers.TryGetValue(message.Sender, out player))
            {
                return;
            }

            if (message is PlayAnimationMessage)
            {
                // Remote animation requests are ignored while that player has a TeleportAction
                // queued, so the teleport is not wiped by ResetActions.
                if (!player.IsLocal)
                {
                    foreach (State state in player.ActionQueue)
                    {
                        if (state is Actions.TeleportAction)
                            return;
                    }
                    PlayAnimationMessage am = (PlayAnimationMessage)message;
                     
                    player.AnimationSpeed = 1f;
                    player.PlayerPhysics.LocalVelocity = Vector3.Zero;
                   player.ResetActions();
                    player.ActionQueue.Enqueue(new PlayAnimationAction(am.AnimID, true, true));
                    
                }
            }
            else if (message is GunChangeMessage)
            {
                GunChangeMessage gcm = (GunChangeMessage)message;
                player.Gun.SetupGun(gcm.GunType);
                player.Stats.LastGun = gcm.GunType;

            }
            else if (message is HighScoreMessage)
            {
                if(player != _player)
                {
                    HighScoreMessage hm = (HighScoreMessage)message;
                    this.HighScores.UpdateScores(hm.HighScores.Scores, _player.Stats);
                }
            }
            else if (message is ItemConsumedMessage)
            {
                ItemConsumedMessage cm = (ItemConsumedMessage)message;
                GameItemEntity item = null;
                // Consumed means a player took the item and it goes to them. Otherwise the item is
                // removed with no owner, as KillDummies does.
                if (cm.Consumed)
                {
                    item = _environment.ConsumeItem(cm.ItemID, player);
                }
                else
                {
                    item = _environment.ConsumeItem(cm.ItemID,null);
                }
                // The host keeps the item counts up: every consumed power-up is replaced, and a
                // consumed dummy is replaced only while the host is alone.
                if (_player.Gamer.IsHost)
                {
                    if (item is Powerup)
                    {
                        CreatePowerUp();
                    }
                    if (item is DummyAvatar && CurrentNetworkSession.AllGamers.Count == 1)
                    {
                        CreateDummy();
                    }
                }
             }
            else if (message is ItemCreatedMessage)
            {
                ItemCreatedMessage cm = (ItemCreatedMessage)message;
                GameItemEntity item = cm.CreateItem();
                // An item already in the dictionary under this ID is not added again, so the same
                // item is never in the scene twice.
                if (!_environment._gameItems.ContainsKey(item.ID))
                {
                    _environment._gameItems[item.ID] = item;
                    _gameScreen.Scene.Children.Add(item);
                }
            }
            else if (message is ScoreMessage)
            {
                ScoreMessage smessage = (ScoreMessage)message;
                // The local player's own score and high score messages are skipped, because its
                // values are already current here.
                if (player != _player)
                {
                    smessage.ApplyScore(player);
                }
            }
            else if (message is GameStateMessage)
            {
                GameStateMessage gmessage = (GameStateMessage)message;
                // Only non-host machines take the host's game state.
                if (_player.Gamer != null && !_player.Gamer.IsHost)
                    gmessage.ApplyStateChanges(this);
            }
            else if (message is ShootMessage)
            {
                ShootMessage sm = (ShootMessage)message;
                player.Gun.ProcessShootMessage(sm.Seed, sm.Shots, sm.ShootingAt);
            }
            else if (message is TeleportMessage)
            {
                TeleportMessage tm = (TeleportMessage)message;
                tm.Apply(player);
                if (!message.Sender.IsLocal)
                {                    
                    // A remote player becomes active when their teleport arrives, for example the
                    // spawn TeleportMessage each player sends in StartRound.
                    player.IsActive = true;
                }
            }
            else if (message is PlayerUpdateMessage)
            {
                if (!message.Sender.IsLocal)
                {
                    PlayerUpdateMessage pum = (PlayerUpdateMessage)message;
                    pum.Apply(player);
                }
            }
            else if (message is PlayerHitMessage)
            {
                // A hit clears the hit player's power-ups, lets the game mode score the hit, and
                // makes the hit player inactive. If the local player was active when hit, it plays
                // one of four random gestures and then queues a TeleportAction to respawn.
                PlayerHitMessage pum = (PlayerHitMessage)message;
                PlayerEntity hitplayer = GetPlayerFromID(pum.HitGamerID);
                if (hitplayer == null)
                    return;
                PlayerEntity shotplayer = player;
                
                hitplayer.ClearPowerUps();
                
                _gameMode.ScoreHit(shotplayer, hitplayer);

                if (hitplayer != null)
                {
                    bool wasactive = hitplayer.IsActive;
                    hitplayer.IsActive = false;
                    if (hitplayer == _player && wasactive)
                    {
                        AnimationID animationID = AnimationID.LoopGesticulate4;

                        switch (Instance._rand.Next(4))
                        {
                            case 0:
                                animationID = AnimationID.LoopGesticulate1;
                                break;
                            case 1:
                                animationID = AnimationID.LoopGesticulate2;
                                break;
                            case 2:
                                animationID = AnimationID.LoopGesticulate3;
                                break;
                            case 3:
                                animationID = AnimationID.LoopGesticulate4;
                                break;
                        }
                        _player.AnimationSpeed = 1.0f;
                        _player.PlayerPhysics.LocalVelocity = Vector3.Zero;
                        // Current animations are cleared as well as actions, so the gesture starts
                        // at once.
                        this._player.CurrentAnimations.Clear();
                        _player.ResetActions();
                        _player.ActionQueue.Enqueue(new PlayAnimationAction(animationID, true, true));
                        
                        _player.ActionQueue.Enqueue(new Actions.TeleportAction());
                    }
                }
            }
            else if (message is AvatarDescriptionMessage)
            {
                if (!message.Sender.IsLocal)
                {
                    AvatarDescriptionMessage adm = (AvatarDescriptionMessage)message;
                    player.SetDescription(adm.AvatarDescriptionData);
                }
            }
        }

        /// <summary>
        /// Position of the first local gamer in AllGamers, or 0 if there is none. It sets the
        /// staggered send delays.
        /// </summary>
        private int GetGamerNetworkIndex()
        {
            NetworkSession session = this.CurrentNetworkSession;
            for (int i = 0; i < session.AllGamers.Count; i++)
            {
                if (session.AllGamers[i].IsLocal)
                {
                    return i;
                }
            }
            return 0;
        }
        /// <summary>
        /// Frame counter used by SendNetworkUpdates to spread player updates across frames.
        /// </summary>
        int _currentFrameNumber;

        /// <summary>
        /// Sends a player update only on frames where the counter equals a local gamer's index. The
        /// counter takes the values 0 to AllGamers.Count in turn. With 3 gamers and the local one
        /// at index 1, it runs 1, 2, 3, 0, 1…, so an update goes out once every 4 calls. Nothing is
        /// sent while the player is inactive.
        /// </summary>
        protected override void SendNetworkUpdates(NetworkSession session)
        {
            _currentFrameNumber++;
            if (_currentFrameNumber > session.AllGamers.Count)
            {
                _currentFrameNumber = 0;
            }
            for (int i = 0; i < session.AllGamers.Count; i++)
            {
                if (session.AllGamers[i].IsLocal && i != _currentFrameNumber)
                {
                    return;
                }
            }
            if (_player != null && session.LocalGamers.Count > 0 && _player.IsActive)
            {
                PlayerUpdateMessage.Send(session.LocalGamers[0], _player, InputManager.Controllers[(int)_gameScreen.SelectedPlayer]);
            }
        }
        #endregion


        #region SaveData Methods


        /// <summary>
        /// The gamer signed in on the controller that pressed Start; null when that controller has
        /// no one signed in.
        /// </summary>
        public SignedInGamer SignedInGamer
        {
            get
            {
                return Gamer.SignedInGamers[_startScreen.SelectedPlayer];
            }
        }

        /// <summary>
        /// Saves only for a signed-in, non-guest gamer who may play online. It writes the player's
        /// stats first and the high scores second into one buffer, and LoadPlayerData reads them
        /// back in that same order.
        /// </summary>
        public void SavePlayerData()
        {
            if (SignedInGamer != null && !SignedInGamer.IsGuest && SignedInGamer.Privileges.AllowOnlineSessions)
            {

                MemoryStream stats = new MemoryStream(8126);
                BinaryWriter writer = new BinaryWriter(stats);
                _player.Stats.Save(writer);
                HighScores.Save(writer);
                writer.Flush();

                byte[] rdata = stats.ToArray();
            
                SaveManager.SaveData(SignedInGamer, "savegame.sav", rdata);
            }
        }

        /// <summary>
        /// Reads the stats and then the high scores from the save file. The gun and stats are
        /// applied from the loaded data. If anything fails (no file, bad data), the exception is
        /// ignored and the current values stay. A table with no entries then gets the player's own
        /// stats as its first row.
        /// </summary>
        public void LoadPlayerData()
        {
            try
            {
                byte[] rdata = SaveManager.LoadData("savegame.sav");

                MemoryStream stats = new MemoryStream(rdata);
                BinaryReader reader = new BinaryReader(stats);
                PaintballPlayerStats player = new PaintballPlayerStats();
                player.Load(reader);
                _player.Gun.SetupGun(player.LastGun);
                ALWHighScoreManager newscores = new ALWHighScoreManager();
                newscores.Load(reader);
                this.HighScores = newscores;
                _player.Stats = player;
            }
            catch { }
            if (this.HighScores.Scores.Count == 0)
                this.HighScores.Scores.Add(Instance._player.Stats);
        }

        #endregion
    }

}
