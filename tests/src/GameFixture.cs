using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using DRARAVAN;
using DRARAVAN.Avatars;
using DRARAVAN.Drawing.UI;
using DRARAVAN.Games.AvatarLazerWars;
using DRARAVAN.Input;
using DRARAVAN.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCaseOrderer("DRARAVAN.Tests.DeclarationOrderer", "DRARAVAN.Tests")]

namespace DRARAVAN.Tests
{
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// Runs a class's tests in the order they are written in.
    /// </summary>
    public class DeclarationOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            return testCases.OrderBy(t => ((IReflectionMethodInfo)t.TestMethod.Method).MethodInfo.MetadataToken);
        }
    }

    /// <summary>
    /// The keyboard stand-in, fed by the tests instead of the real keyboard.
    /// </summary>
    public class ScriptedInput : InputManager
    {
        public Keys[] Keys = new Keys[0];

        protected override KeyboardState ReadKeyboard()
        {
            return new KeyboardState(Keys);
        }
    }

    /// <summary>
    /// One real game for all tests, made as Program makes it and stepped frame by frame on its own
    /// thread (MonoGame wants every graphics call on the thread that made the game).
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        private BlockingCollection<Action> _work = new BlockingCollection<Action>();
        private Thread _thread;

        public AvatarLazerWarsGame Game;
        public ScriptedInput Input;
        public string SaveFolder;

        // What the game had put up when loading ended, before any test reset the screens.
        public List<Screen> FirstScreens;
        public Screen FirstMenuScreen;

        // Sampled each loading frame: the countdown was heard, and whether the theme had been
        // played while it still played.
        public bool CountdownHeard;
        public bool ThemeDuringCountdown;

        public GameFixture()
        {
            SaveFolder = Path.Combine(Path.GetTempPath(), "alw-tests-" + Guid.NewGuid().ToString("N"));
            System.Environment.SetEnvironmentVariable(SaveManager.FolderSetting, SaveFolder);
            _thread = new Thread(delegate()
            {
                foreach (Action action in _work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            _thread.IsBackground = true;
            _thread.Start();
            Run(delegate
            {
                // As Program.Main does from the game's assembly, then the avatars library.
                ReflectionTools.RegisterAssembly(typeof(AvatarLazerWarsGame).Assembly);
                CommonAssembly.Initalize();
                AvatarsAssembly.Initalize();
                Game = new AvatarLazerWarsGame();
                Input = new ScriptedInput();
                Game.InputManager = Input;
                for (int frames = 0; Game.ScreenManager.CurrentScreen == null; frames++)
                {
                    Assert.True(frames < 3000, "the game did not finish loading");
                    Frame();
                    bool theme = Game._musicCue != null;
                    Cue countdown = Field<Cue>(Game, "_countDownCue");
                    if (countdown != null && countdown.IsPlaying)
                    {
                        CountdownHeard = true;
                        ThemeDuringCountdown |= theme;
                    }
                }
                FirstScreens = Screens(Game.ScreenManager);
                FirstMenuScreen = Game._menuGroup.CurrentScreen;
            });
        }

        /// <summary>
        /// Runs the action on the game's thread and waits for it.
        /// </summary>
        public void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                _work.Add(delegate
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                error.Throw();
            }
        }

        // MonoGame's own loop runs the graphics work that other threads (the loading thread) queue
        // after every frame; RunOneFrame does not, so the tests do it as that loop does.
        private static MethodInfo RunQueuedGraphicsWork = typeof(Game).Assembly
            .GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);

        public void Frame()
        {
            Game.RunOneFrame();
            RunQueuedGraphicsWork.Invoke(null, null);
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Frame();
            }
        }

        /// <summary>
        /// Steps frames for about this long; the game's clock runs no faster than the real one.
        /// </summary>
        public void Wait(TimeSpan time)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            while (watch.Elapsed < time)
            {
                Frame();
            }
        }

        /// <summary>
        /// Steps frames until the condition holds.
        /// </summary>
        public void Until(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; !condition(); i++)
            {
                Assert.True(i < maxFrames, "gave up waiting after " + maxFrames + " frames");
                Frame();
            }
        }

        /// <summary>
        /// Holds keys for a number of frames, then releases them for a frame.
        /// </summary>
        public void Press(int frames, params Keys[] keys)
        {
            Input.Keys = keys;
            Frames(frames);
            Input.Keys = new Keys[0];
            Frame();
        }

        public void Press(params Keys[] keys)
        {
            Press(1, keys);
        }

        /// <summary>
        /// Moves a menu's selection to the button with the text and picks it.
        /// </summary>
        public void Choose(MenuScreen menu, string text)
        {
            int target = menu.Controls.FindIndex(c => c.Text == text);
            Assert.True(target >= 0, text + " is not in the menu");
            FieldInfo selected = typeof(MenuScreen).GetField("_selected", BindingFlags.NonPublic | BindingFlags.Instance);
            while ((int)selected.GetValue(menu) != target)
            {
                Press((int)selected.GetValue(menu) < target ? Keys.Down : Keys.Up);
            }
            Press(Keys.Space);
        }

        /// <summary>
        /// The billing stand-in is unpaid; only a test may flip it, by reflection.
        /// </summary>
        public static void SetPaid(bool paid)
        {
            typeof(Guide).GetField("_isTrialMode", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, !paid);
        }

        public static T Field<T>(object owner, string name)
        {
            Type type = owner.GetType();
            FieldInfo field = null;
            for (; field == null && type != null; type = type.BaseType)
            {
                field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            }
            return (T)field.GetValue(owner);
        }

        /// <summary>
        /// A screen group's stack, bottom first.
        /// </summary>
        public static List<Screen> Screens(ScreenGroup group)
        {
            return new List<Screen>(Field<List<Screen>>(Field<object>(group, "_stack"), "_screens"));
        }

        /// <summary>
        /// Another profile, for a second machine in this process (the sign-in stand-in signs in
        /// only one, so a test makes another by reflection).
        /// </summary>
        public static SignedInGamer SecondProfile(string gamertag)
        {
            return (SignedInGamer)typeof(SignedInGamer).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { typeof(string), typeof(PlayerIndex) }, null).Invoke(new object[] { gamertag, PlayerIndex.One });
        }

        /// <summary>
        /// Raises a stand-in's static event, as the service would.
        /// </summary>
        public static void Raise(Type owner, string name, object sender, EventArgs e)
        {
            Delegate handler = (Delegate)owner.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (handler != null)
            {
                handler.DynamicInvoke(sender, e);
            }
        }

        /// <summary>
        /// Leaves any game and goes back to the start screen, unpaid.
        /// </summary>
        public void BackToStart()
        {
            SetPaid(false);
            Input.Keys = new Keys[0];
            if (Game.CurrentNetworkSession != null)
            {
                Game.EndCurrentGame();
            }
            // The game's own layout, which pushes onto the menu group as it stands.
            Game._menuGroup.Clear();
            typeof(AvatarLazerWarsGame).GetMethod("SetupInitalScreens", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Game, null);
            Frames(2);
        }

        /// <summary>
        /// From the start screen to the main menu with controller one.
        /// </summary>
        public void ToMainMenu()
        {
            BackToStart();
            Press(Keys.Enter);
            Assert.Same(Game._mainMenu, Game._menuGroup.CurrentScreen);
        }

        /// <summary>
        /// From the main menu into a practice round that is playing.
        /// </summary>
        public void ToPracticeRound()
        {
            ToMainMenu();
            Choose(Game._mainMenu, "Practice Mode");
            Until(() => Game.CurrentGameState is ReviewState && Game.ScreenManager.CurrentScreen == Game._gameGroup);
            ((ReviewState)Game.CurrentGameState).reviewTime = TimeSpan.Zero;
            Until(() => Game.CurrentGameState is PlayingState);
            Frames(2);
        }

        /// <summary>
        /// Captures what the stand-ins print while the action runs.
        /// </summary>
        public string Printed(Action action)
        {
            TextWriter original = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }
            return writer.ToString();
        }

        public void Dispose()
        {
            Run(delegate
            {
                Game.Dispose();
            });
            _work.CompleteAdding();
            if (Directory.Exists(SaveFolder))
            {
                Directory.Delete(SaveFolder, true);
            }
        }
    }
}
