using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace madstick.Tests
{
    /// <summary>
    /// Runs one Game1 on a thread of its own, started as the program starts it, and drives it
    /// through the keyboard state that Game1.Update reads (controller 4) and a game time the test chooses.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        // Game1's private enums, by value
        public const int MAINMENU = 0, GAMEMENU = 1, GAME = 2;
        public const int PRIMARY4 = 3, SECONDARY4 = 7, COMPUTER = 8, OFF = 9;

        /// <summary>
        /// Every call into the game is queued here and runs on the one worker thread. The game is
        /// made on that thread, so it is also updated and drawn there, whatever thread xUnit runs a
        /// test on.
        /// </summary>
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private readonly Thread thread;
        private List<Keys> keys;
        private TimeSpan total;

        public Game1 Game;
        public bool StartedOnMenuWithSong;

        public GameHost()
        {
            thread = new Thread(() =>
            {
                // The loop ends only after CompleteAdding in Dispose, once the queue is empty.
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            thread.Start();
            Run(() =>
            {
                Game = new Game1();
                // One frame loads the content and runs a first Update, so the mode and the song
                // can be read as a fresh start leaves them.
                Game.RunOneFrame();
                // This is read here, before any test moves the menu, so the start-up check holds
                // whichever test runs first.
                StartedOnMenuWithSong = Number("mode") == MAINMENU && Get<Cue>("song").IsPlaying;
                // The keyboard's private list of held keys. Adding to it is what Update then sees,
                // so Hold and Press need no real keyboard.
                keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            });
        }

        /// <summary>Runs the action on the game's thread and hands on what it throws.</summary>
        public void Run(Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // The caller blocks until the action has run. Calling Run from inside an action
                // would wait on the busy worker forever, so tests call the other helpers directly
                // inside one Run.
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            // Rethrowing keeps the original stack trace, so a failed assert points into the test
            // rather than here.
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public T Get<T>(string field)
        {
            // A misspelt name gives a null FieldInfo, and the call then fails with a
            // NullReferenceException.
            return (T)typeof(Game1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
        }

        public int Number(string field)
        {
            // Convert turns enum fields into ints, so they compare with the constants above.
            return Convert.ToInt32(Get<object>(field));
        }

        internal Player[] Players { get { return Get<Player[]>("player"); } }
        internal Goalie[] Goalies { get { return Get<Goalie[]>("goalie"); } }
        internal Puck Puck { get { return Get<Puck>("puck"); } }
        public ContentManager Content { get { return Get<ContentManager>("content"); } }
        public SoundBank Sounds { get { return Get<SoundBank>("soundBank"); } }

        public void Step(double seconds = 1 / 60d)
        {
            // The total keeps growing across tests because the host is shared. Elapsed time is the
            // step alone.
            total += TimeSpan.FromSeconds(seconds);
            // Update is called directly, not through the game loop, so only the chosen time passes
            // between frames.
            typeof(Game1).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Game, new object[] { new GameTime(total, TimeSpan.FromSeconds(seconds)) });
        }

        /// <summary>Holds the keys down for some frames, then lets them go for one.</summary>
        public void Hold(int frames, params Keys[] pressed)
        {
            keys.AddRange(pressed);
            for (int i = 0; i < frames; i++)
                Step();
            // Only the keys pressed here are released. Keys held by an earlier call stay down.
            keys.RemoveAll(k => pressed.Contains(k));
            // One frame with the keys up, so two Presses of the same key read as two presses
            // rather than one hold.
            Step();
        }

        public void Press(params Keys[] pressed)
        {
            // Each key gets its own down frame and up frame, in the order given.
            foreach (Keys k in pressed)
                Hold(1, k);
        }

        /// <summary>Plays on while the cue in the field plays; returns how long that took.</summary>
        public double Wait(string cue)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // A null cue counts as finished. The wait gives up after ten seconds of real time.
            while (Get<Cue>(cue) != null && Get<Cue>(cue).IsPlaying && watch.Elapsed.TotalSeconds < 10)
            {
                // The sleep lets the audio, which runs in real time, move the cue on, while game
                // time advances one frame per pass.
                Thread.Sleep(10);
                Step();
            }
            // This is real seconds, not game time, and the tests' ranges are set in real seconds.
            return watch.Elapsed.TotalSeconds;
        }

        /// <summary>Stops the cue in the field, where the wait for it is not what the test is about.</summary>
        public void Silence(string cue)
        {
            Get<Cue>(cue).Stop(AudioStopOptions.Immediate);
        }

        /// <summary>How many cues of the name the audio engine plays now.</summary>
        public int Cues(string name)
        {
            AudioEngine engine = Get<AudioEngine>("audioEngine");
            // The engine's private list of live cues. Counting the playing ones by name shows
            // whether a play call started one.
            IEnumerable active = (IEnumerable)typeof(AudioEngine).GetField("ActiveCues", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(engine);
            return active.Cast<Cue>().Count(c => c.Name == name && c.IsPlaying);
        }

        /// <summary>Draws a frame, at the peak of the messages' pulse, and reads the back buffer.</summary>
        public Color[] Draw()
        {
            // The time is fixed rather than the stepped total, so every shot is taken at the same
            // point of the pulse.
            typeof(Game1).GetMethod("Draw", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Game, new object[] { new GameTime(TimeSpan.FromSeconds(Math.PI / 20), TimeSpan.Zero) });
            // The buffer is sized from the current back buffer, so it also fits after a resize.
            Color[] shot = new Color[Width * Game.GraphicsDevice.PresentationParameters.BackBufferHeight];
            Game.GraphicsDevice.GetBackBufferData(shot);
            return shot;
        }

        public int Width { get { return Game.GraphicsDevice.PresentationParameters.BackBufferWidth; } }

        /// <summary>How many pixels across the middle of the picture pass the test: the big messages stand there.</summary>
        public int Message(Func<Color, bool> test)
        {
            Color[] shot = Draw();
            int count = 0;
            // Row 360, from x 400 to 879, gives 480 pixels across the middle of a 1280 × 720
            // picture.
            for (int x = 400; x < 880; x++)
                if (test(shot[360 * Width + x]))
                    count++;
            return count;
        }

        /// <summary>Back to the main menu, with its first item and every setting as at the start, by the keyboard.</summary>
        public void MainMenu()
        {
            // Keys left down by a failed test are dropped first.
            keys.Clear();
            Step();
            // One Escape is expected to reach the main menu from the team screen or from a match.
            // The assert fails if it does not.
            if (Number("mode") != MAINMENU)
                Press(Keys.Escape);
            Assert.Equal(MAINMENU, Number("mode"));
            while (Number("selected") != 0)
                Press(Keys.Up);
            // Two Downs reach item 2, difficulty, which Enter cycles.
            Press(Keys.Down, Keys.Down);
            while (Number("difficulty") != 0)
                Press(Keys.Enter);
            Press(Keys.Down);
            // Vibration is on at the start, so it is switched only when found off.
            if (!Get<bool>("vibration"))
                Press(Keys.Enter);
            Press(Keys.Down);
            while (Number("safearea") != 0)
                Press(Keys.Enter);
            // Four Ups go from the safe-area item, index 4, back to item 0.
            Press(Keys.Up, Keys.Up, Keys.Up, Keys.Up);
        }

        /// <summary>One on One from the main menu; the keys pressed on the team screen join the keyboard.</summary>
        public void StartMatch(params Keys[] join)
        {
            MainMenu();
            // Enter on item 0 opens the team screen. The second Enter starts the match.
            Press(Keys.Enter);
            Press(join);
            Press(Keys.Enter);
            Assert.Equal(GAME, Number("mode"));
        }

        public void Dispose()
        {
            // This lets the worker drain the queue and end, then waits for it.
            work.CompleteAdding();
            thread.Join();
        }
    }

    /// <summary>
    /// One host, and so one game and one window, is shared by every test in the collection. xUnit
    /// runs them one at a time.
    /// </summary>
    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameHost>
    {
    }
}
