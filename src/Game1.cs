/*
 * Runs a two-team stick-and-puck match on XNA. Each frame, Update turns four gamepads plus the
 * keyboard into per-pad InputState records and passes them to one of three modes: main menu,
 * team-assignment menu, or match. The inputs array maps four rink slots to a pad stick, the
 * computer, or nothing; slots 0 and 2 start on the left of the rink and slots 1 and 3 on the
 * right. UpdateGame reads that mapping to drive the Player, Goalie and Puck objects. The whistle,
 * goal and horn cues act as timers that hold play until they finish. Draw renders each mode into a
 * fixed 1280x720 render target, then scales it onto the window with letterboxing and an optional
 * inset.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace madstick
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Game
    {
        /// <summary>
        /// Current and previous pad states, indexed by PlayerIndex order. Every "just pressed" flag
        /// is built by comparing the two.
        /// </summary>
        private GamePadState[] states = new GamePadState[4];
        private GamePadState[] prevStates = new GamePadState[4];
        /// <summary>
        /// Keyboard snapshots kept the same way, so keyboard edges can be detected too.
        /// </summary>
        private KeyboardState keyState;
        private KeyboardState prevKeyState = new KeyboardState();

        /// <summary>
        /// Inputs for one pad for one frame. Stick vectors are raw values. Every bool except
        /// leftWasZero and rightWasZero is true only on the frame a button goes from released to
        /// pressed.
        /// </summary>
        struct InputState
        {
            public Vector2 left;
            public Vector2 right;
            public bool shoot;
            public bool up;
            public bool down;
            public bool select;
            public bool cancel;
            public bool reset;
            public bool pause;
            public bool quit;
            /// <summary>
            /// True when the stick's X axis was exactly 0 on the previous frame. The team menu uses
            /// this so that a held push triggers only one move.
            /// </summary>
            public bool leftWasZero;
            public bool rightWasZero;
        }

        /// <summary>
        /// One record per pad index. Slot 3 also receives the keyboard, so the keyboard acts as pad
        /// four.
        /// </summary>
        private InputState[] keys = new InputState[4];

        /// <summary>
        /// Declaration order matters: the menu cycles by adding 1, and the value indexes
        /// safeareaNames.
        /// </summary>
        public enum SafeArea
        {
            NONE,
            SMALL,
            LARGE
        }

        /// <summary>
        /// Declaration order matters: the menu cycles by adding 1, and the value indexes
        /// difficultyNames.
        /// </summary>
        public enum Difficulty
        {
            NOVICE,
            NORMAL,
            EXPERT
        }

        private enum Mode
        {
            MAINMENU,
            GAMEMENU,
            GAME
        }

        /// <summary>
        /// Declaration order matches the on-screen order of entries. UpdateMainMenu moves the
        /// selection by adding or subtracting 1 and wraps at ONEONONE and EXIT.
        /// </summary>
        private enum MainMenu
        {
            ONEONONE,
            TWOONTWO,
            DIFFICULTY,
            VIBRATION,
            SAFEAREA,
            EXIT
        }

        /// <summary>
        /// PRIMARY1..PRIMARY4 have the values 0..3, so casting one of them to int gives its pad
        /// index. SECONDARYn minus SECONDARY1 also gives 0..3. A primary mode drives a player with
        /// the pad's right stick, and a secondary mode uses the left stick.
        /// </summary>
        private enum InputMode
        {
            PRIMARY1,
            PRIMARY2,
            PRIMARY3,
            PRIMARY4,
            SECONDARY1,
            SECONDARY2,
            SECONDARY3,
            SECONDARY4,
            COMPUTER,
            OFF
        }

        /// <summary>
        /// Controller for each rink slot. Index i drives player[i], and for i of 0 and 1 it also
        /// drives goalie[i]. OFF marks slots that are unused in a one-on-one game.
        /// </summary>
        private InputMode[] inputs = new InputMode[4];
        /// <summary>
        /// Indexed by InputMode, so the order must match that enum. OFF has no entry, and
        /// DrawGameMenu never looks it up.
        /// </summary>
        private string[] inputNames = { "Player1R", "Player2R", "Player3R", "Player4R", "Player1L", "Player2L", "Player3L", "Player4L", "Computer" };

        private string[] difficultyNames = { "Novice", "Normal", "Expert" };

        /// <summary>
        /// Vibration strength per pad, from 0 to 1. UpdateGame raises it on collisions, and Update
        /// applies it and then decays it every frame.
        /// </summary>
        float[] rumble = new float[4];

        private bool vibration = true;

        private string[] safeareaNames = { "None", "Small", "Large" };

        GraphicsDeviceManager graphics;
        ContentManager content;

        private AudioEngine audioEngine;
        private WaveBank waveBank;
        private SoundBank soundBank;
        private Cue song;
        private Cue goal;
        private Cue whistle;
        private Cue horn;
        private SpriteBatch sprites;
        private RenderTarget2D renderTarget;
        private Texture2D title, rink1, rink2;
        private Font font;
        private Goalie[] goalie;
        private Player[] player;
        private Puck puck;

        /// <summary>
        /// score1 is shown on the left and counts puck.Collide results of 1. score2 is shown on the
        /// right and counts results of 2.
        /// </summary>
        private int score1, score2;
        /// <summary>
        /// Seconds left in the current period. It starts at 180 for regulation and is reset to 60
        /// for overtime.
        /// </summary>
        private double time;
        /// <summary>
        /// Set once a regulation draw sends the match to overtime. After that, the next goal sounds
        /// the horn and ends the match.
        /// </summary>
        private bool overtime;

        private bool pause;

        private Mode mode = Mode.MAINMENU;
        private MainMenu selected = MainMenu.ONEONONE;
        private Difficulty difficulty = Difficulty.NOVICE;
        private SafeArea safearea = SafeArea.NONE;

        /// <summary>
        /// Requests a 1280x720 back buffer, the same size as the render target. Because the window
        /// can be resized, Draw rescales the target to whatever viewport it gets.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            content = new ContentManager(Services);
            Window.AllowUserResizing = true;
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.ApplyChanges();

            // Reads pad states here so the first Update's copy into prevStates holds real data
            // rather than defaults.
            states[0] = GamePad.GetState(PlayerIndex.One);
            states[1] = GamePad.GetState(PlayerIndex.Two);
            states[2] = GamePad.GetState(PlayerIndex.Three);
            states[3] = GamePad.GetState(PlayerIndex.Four);

            keyState = Keyboard.GetState();
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            LoadGraphicsContent(true);
        }

        /// <summary>
        /// When loadAllContent is true, creates the audio engine and banks, sprite batch, textures,
        /// font and every game entity. The 1280x720 render target is created regardless of the
        /// flag.
        /// </summary>
        protected void LoadGraphicsContent(bool loadAllContent)
        {
            if (loadAllContent)
            {
                audioEngine = new AudioEngine(@"content\madstick.xgs");
                waveBank = new WaveBank(audioEngine, @"content\Wave Bank.xwb");
                soundBank = new SoundBank(audioEngine, @"content\Sound Bank.xsb");

                sprites = new SpriteBatch(graphics.GraphicsDevice);
                title = content.Load<Texture2D>("content/title");
                rink1 = content.Load<Texture2D>("content/rink1");
                rink2 = content.Load<Texture2D>("content/rink2");
                font = new Font(content);

                // Two goalies, and below them four players. The boolean is true for goalie 0 and
                // players 0 and 2, which Faceoff places on the left of the rink.
                goalie = new Goalie[2];
                goalie[0] = new Goalie(content, soundBank, true);
                goalie[1] = new Goalie(content, soundBank, false);

                player = new Player[4];
                player[0] = new Player(content, soundBank, true);
                player[1] = new Player(content, soundBank, false);
                player[2] = new Player(content, soundBank, true);
                player[3] = new Player(content, soundBank, false);

                puck = new Puck(content, soundBank);
            }

            renderTarget = new RenderTarget2D(graphics.GraphicsDevice, 1280, 720,
                                              false, SurfaceFormat.Color, DepthFormat.None);
        }


        protected override void UnloadContent()
        {
            UnloadGraphicsContent(true);
        }

        /// <summary>
        /// When unloadAllContent is true, releases the assets loaded through the ContentManager.
        /// </summary>
        protected void UnloadGraphicsContent(bool unloadAllContent)
        {
            if (unloadAllContent)
            {
                content.Unload();
            }
        }

        /// <summary>
        /// Resets the rink for a new play: goalies at their creases, a free puck at centre ice, and
        /// still players facing the opposite end. It places four players only when slot 2 is in
        /// use, so a one-on-one game leaves players 2 and 3 where they were. It then starts the
        /// whistle cue, and UpdateGame waits for that cue to finish before play resumes.
        /// </summary>
        private void Faceoff()
        {
            goalie[0].Position = new Vector2(115, 390);
            goalie[1].Position = new Vector2(1165, 390);
            puck.Position = new Vector2(640, 390);
            puck.Speed = Vector2.Zero;
            puck.Holder = null;

            player[0].Speed = Vector2.Zero;
            player[1].Speed = Vector2.Zero;
            player[2].Speed = Vector2.Zero;
            player[3].Speed = Vector2.Zero;

            player[0].Direction = Vector2.UnitX;
            player[1].Direction = -Vector2.UnitX;
            player[2].Direction = Vector2.UnitX;
            player[3].Direction = -Vector2.UnitX;

            // Slot 2 is OFF only in one-on-one. Two-on-two places each team's pair 100 pixels
            // above and below the centre line.
            if (inputs[2] != InputMode.OFF)
            {
                player[0].Position = new Vector2(490, 290);
                player[1].Position = new Vector2(790, 290);
                player[2].Position = new Vector2(490, 490);
                player[3].Position = new Vector2(790, 490);
            }
            else
            {
                player[0].Position = new Vector2(490, 390);
                player[1].Position = new Vector2(790, 390);
            }

            whistle = soundBank.GetCue("whistle");
            whistle.Play();
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // The XACT audio engine must be updated every frame for cues to play and report
            // IsPlaying correctly.
            audioEngine.Update();

            // Saves the last frame's state before reading new state. Reversing this order would
            // make every edge test compare a state with itself.
            for (int i = 0; i < 4; i++)
                prevStates[i] = states[i];

            states[0] = GamePad.GetState(PlayerIndex.One);
            states[1] = GamePad.GetState(PlayerIndex.Two);
            states[2] = GamePad.GetState(PlayerIndex.Three);
            states[3] = GamePad.GetState(PlayerIndex.Four);

            for (int i = 0; i < 4; i++)
            {
                keys[i].left = states[i].ThumbSticks.Left;
                keys[i].right = states[i].ThumbSticks.Right;
                // Counts a trigger as a shot only on the frame it leaves 0. Holding a trigger
                // fires one shot, not one per frame.
                keys[i].shoot = (states[i].Triggers.Left > 0f && prevStates[i].Triggers.Left <= 0f);
                keys[i].shoot |= (states[i].Triggers.Right > 0f && prevStates[i].Triggers.Right <= 0f);
                keys[i].up = (states[i].DPad.Up == ButtonState.Pressed && prevStates[i].DPad.Up == ButtonState.Released);
                keys[i].down = (states[i].DPad.Down == ButtonState.Pressed && prevStates[i].DPad.Down == ButtonState.Released);
                keys[i].select = (states[i].Buttons.A == ButtonState.Pressed && prevStates[i].Buttons.A == ButtonState.Released);
                keys[i].cancel = (states[i].Buttons.B == ButtonState.Pressed && prevStates[i].Buttons.B == ButtonState.Released);
                keys[i].reset = (states[i].Buttons.X == ButtonState.Pressed && prevStates[i].Buttons.X == ButtonState.Released);
                keys[i].pause = (states[i].Buttons.Start == ButtonState.Pressed && prevStates[i].Buttons.Start == ButtonState.Released);
                keys[i].quit = (states[i].Buttons.Back == ButtonState.Pressed && prevStates[i].Buttons.Back == ButtonState.Released);
                // Tests only the X axis, because the team menu reacts only to horizontal stick
                // pushes.
                keys[i].leftWasZero = (prevStates[i].ThumbSticks.Left.X == 0);
                keys[i].rightWasZero = (prevStates[i].ThumbSticks.Right.X == 0);
            }

            prevKeyState = keyState;
            keyState = Keyboard.GetState();

            // Keyboard input overwrites pad four's record. Arrow keys act as the right stick and
            // WASD as the left stick. An axis with no key held keeps the value the pad reported.
            // Up sets Y to +1 and Down to -1, the same sign as the thumbsticks, because UpdateGame
            // flips Y for screen space.
            if (keyState.IsKeyDown(Keys.Left))
            {
                keys[3].right.X = -1;
                // Counts as a fresh push only if neither horizontal arrow was down on the previous
                // frame. Switching directly from Left to Right does not register a new menu move.
                keys[3].rightWasZero = (prevKeyState.IsKeyUp(Keys.Left) && prevKeyState.IsKeyUp(Keys.Right));
            }
            if (keyState.IsKeyDown(Keys.Right))
            {
                keys[3].right.X = 1;
                keys[3].rightWasZero = (prevKeyState.IsKeyUp(Keys.Left) && prevKeyState.IsKeyUp(Keys.Right));
            }
            if (keyState.IsKeyDown(Keys.Down))
            {
                keys[3].right.Y = -1;
            }
            if (keyState.IsKeyDown(Keys.Up))
            {
                keys[3].right.Y = 1;
            }

            if (keyState.IsKeyDown(Keys.A))
            {
                keys[3].left.X = -1;
                keys[3].leftWasZero = (prevKeyState.IsKeyUp(Keys.A) && prevKeyState.IsKeyUp(Keys.D));
            }
            if (keyState.IsKeyDown(Keys.D))
            {
                keys[3].left.X = 1;
                keys[3].leftWasZero = (prevKeyState.IsKeyUp(Keys.A) && prevKeyState.IsKeyUp(Keys.D));
            }
            if (keyState.IsKeyDown(Keys.S))
            {
                keys[3].left.Y = -1;
            }
            if (keyState.IsKeyDown(Keys.W))
            {
                keys[3].left.Y = 1;
            }
            if (keyState.IsKeyDown(Keys.Space) && prevKeyState.IsKeyUp(Keys.Space))
            {
                keys[3].shoot = true;
            }
            if (keyState.IsKeyDown(Keys.Enter) && prevKeyState.IsKeyUp(Keys.Enter))
            {
                keys[3].select = true;
            }
            if (keyState.IsKeyDown(Keys.Escape) && prevKeyState.IsKeyUp(Keys.Escape))
            {
                // Escape sets both flags: cancel steps back in the team menu, and quit leaves a
                // match.
                keys[3].cancel = true;
                keys[3].quit = true;
            }
            if (keyState.IsKeyDown(Keys.Back) && prevKeyState.IsKeyUp(Keys.Back))
            {
                keys[3].reset = true;
            }
            if (keyState.IsKeyDown(Keys.P) && prevKeyState.IsKeyUp(Keys.P))
            {
                keys[3].pause = true;
            }
            // The arrow keys also set the menu up and down flags, but only on the frame each key
            // is first pressed.
            if (keyState.IsKeyDown(Keys.Up) && prevKeyState.IsKeyUp(Keys.Up))
            {
                keys[3].up = true;
            }
            if (keyState.IsKeyDown(Keys.Down) && prevKeyState.IsKeyUp(Keys.Down))
            {
                keys[3].down = true;
            }

            // Only one mode handler runs per frame. A mode change made inside a handler takes
            // effect on the next frame.
            if (mode == Mode.MAINMENU)
                UpdateMainMenu(gameTime);
            else if (mode == Mode.GAMEMENU)
                UpdateGameMenu(gameTime);
            else if (mode == Mode.GAME)
                UpdateGame(gameTime);

            // With vibration off, the levels are cleared before they are sent, so the pads are
            // still told to stop rumbling every frame.
            if (!vibration)
            {
                rumble[0] = 0f;
                rumble[1] = 0f;
                rumble[2] = 0f;
                rumble[3] = 0f;
            }
            GamePad.SetVibration(PlayerIndex.One, rumble[0], rumble[0]);
            GamePad.SetVibration(PlayerIndex.Two, rumble[1], rumble[1]);
            GamePad.SetVibration(PlayerIndex.Three, rumble[2], rumble[2]);
            GamePad.SetVibration(PlayerIndex.Four, rumble[3], rumble[3]);
            // Exponential decay of 5% per frame. A hit at full strength of 1.0 falls to about 0.60
            // after 10 frames and about 0.36 after 20 frames, unless a new collision sets it
            // again.
            rumble[0] *= 0.95f;
            rumble[1] *= 0.95f;
            rumble[2] *= 0.95f;
            rumble[3] *= 0.95f;

            base.Update(gameTime);
        }

        private void UpdateMainMenu(GameTime gameTime)
        {
            // Starts the menu music once. Starting a match stops it and sets the cue to null, so
            // returning to the menu starts it again.
            if (song == null)
            {
                song = soundBank.GetCue("song");
                song.Play();
            }

            bool select = false;
            // Every pad can move the selection in the same frame, so two pads pressing down
            // together move it two places.
            for (int i = 0; i < 4; i++)
            {
                if (keys[i].down)
                {
                    selected = selected + 1;
                    soundBank.PlayCue("menumove");
                }
                if (keys[i].up)
                {
                    selected = selected - 1;
                    soundBank.PlayCue("menumove");
                }
                if (keys[i].select)
                {
                    select = true;
                    soundBank.PlayCue("menumove");
                }
            }
            // Wraps after all pads have been read. Any value past either end jumps to the opposite
            // end. For example, down on EXIT gives EXIT+1, which becomes ONEONONE.
            if (selected < MainMenu.ONEONONE) selected = MainMenu.EXIT;
            if (selected > MainMenu.EXIT) selected = MainMenu.ONEONONE;

            if (select)
            {
                // Both match choices start with computer control in every active slot. One-on-one
                // turns slots 2 and 3 OFF, which Faceoff, the game menu and DrawGame all check.
                if (selected == MainMenu.ONEONONE)
                {
                    inputs[0] = InputMode.COMPUTER;
                    inputs[1] = InputMode.COMPUTER;
                    inputs[2] = InputMode.OFF;
                    inputs[3] = InputMode.OFF;
                    mode = Mode.GAMEMENU;
                }
                else if (selected == MainMenu.TWOONTWO)
                {
                    inputs[0] = InputMode.COMPUTER;
                    inputs[1] = InputMode.COMPUTER;
                    inputs[2] = InputMode.COMPUTER;
                    inputs[3] = InputMode.COMPUTER;
                    mode = Mode.GAMEMENU;
                }
                else if (selected == MainMenu.DIFFICULTY)
                {
                    difficulty = difficulty + 1;
                    if (difficulty > Difficulty.EXPERT) difficulty = Difficulty.NOVICE;
                }
                else if (selected == MainMenu.VIBRATION)
                {
                    vibration = !vibration;
                }
                else if (selected == MainMenu.SAFEAREA)
                {
                    safearea = safearea + 1;
                    if (safearea > SafeArea.LARGE) safearea = SafeArea.NONE;
                }
                else if (selected == MainMenu.EXIT)
                {
                    this.Exit();
                }
            }
        }

        /// <summary>
        /// Team-assignment screen. Each pad's two sticks can each join a side, leave a side, or be
        /// refused. A is then used to start, B to go back, and X to return all humans to computer
        /// control.
        /// </summary>
        private void UpdateGameMenu(GameTime gameTime)
        {
            bool select = false;
            bool cancel = false;
            bool reset = false;

            // Collects confirm, back and reset presses from all pads first. Stick moves are still
            // applied this frame before those actions run.
            for (int i = 0; i < 4; i++)
            {
                if (keys[i].select)
                {
                    select = true;
                    soundBank.PlayCue("menumove");
                }
                if (keys[i].cancel)
                {
                    cancel = true;
                    soundBank.PlayCue("menumove");
                }
                if (keys[i].reset)
                {
                    reset = true;
                    soundBank.PlayCue("menumove");
                }
            }

            // Pushing a stick toward a side moves it one step that way: from the far side back to
            // the computer, or from neutral into a computer-held slot on that side. A pad's two
            // sticks may not sit on opposite teams, so each join test also looks at the other
            // stick. A join is refused with the deny cue if the stick is already on that side or
            // the side has no computer slot. In one-on-one, slot 2 is OFF, so only slot 0 or 1 can
            // be taken.
            for (int i = 0; i < 4; i++)
            {
                // Right stick pushed left: the pad's primary entry leaves the right team (slots 1
                // and 3) or joins the left team (slots 0 and 2).
                if (keys[i].right.X < 0 && keys[i].rightWasZero)
                {
                    bool deny = false;

                    if (inputs[1] == InputMode.PRIMARY1 + i)
                    {
                        inputs[1] = InputMode.COMPUTER;
                    }
                    else if (inputs[3] == InputMode.PRIMARY1 + i)
                    {
                        inputs[3] = InputMode.COMPUTER;
                    }
                    else if (inputs[0] != InputMode.PRIMARY1 + i && inputs[2] != InputMode.PRIMARY1 + i
                        && inputs[1] != InputMode.SECONDARY1 + i && inputs[3] != InputMode.SECONDARY1 + i)
                    {
                        if (inputs[0] == InputMode.COMPUTER)
                        {
                            inputs[0] = InputMode.PRIMARY1 + i;
                        }
                        else if (inputs[2] == InputMode.COMPUTER)
                        {
                            inputs[2] = InputMode.PRIMARY1 + i;
                        }
                        else
                        {
                            deny = true;
                        }
                    }
                    else
                    {
                        deny = true;
                    }

                    if (deny)
                    {
                        soundBank.PlayCue("menudeny");
                    }
                    else
                    {
                        soundBank.PlayCue("menumove");
                    }
                }
                else if (keys[i].right.X > 0 && keys[i].rightWasZero)
                {
                    bool deny = false;

                    if (inputs[0] == InputMode.PRIMARY1 + i)
                    {
                        inputs[0] = InputMode.COMPUTER;
                    }
                    else if (inputs[2] == InputMode.PRIMARY1 + i)
                    {
                        inputs[2] = InputMode.COMPUTER;
                    }
                    else if (inputs[1] != InputMode.PRIMARY1 + i && inputs[3] != InputMode.PRIMARY1 + i
                        && inputs[0] != InputMode.SECONDARY1 + i && inputs[2] != InputMode.SECONDARY1 + i)
                    {
                        if (inputs[1] == InputMode.COMPUTER)
                        {
                            inputs[1] = InputMode.PRIMARY1 + i;
                        }
                        else if (inputs[3] == InputMode.COMPUTER)
                        {
                            inputs[3] = InputMode.PRIMARY1 + i;
                        }
                        else
                        {
                            deny = true;
                        }
                    }
                    else
                    {
                        deny = true;
                    }

                    if (deny)
                    {
                        soundBank.PlayCue("menudeny");
                    }
                    else
                    {
                        soundBank.PlayCue("menumove");
                    }
                }

                // Left stick pushed left: the same rules for the pad's secondary entry. The join
                // test now checks that the pad's primary entry is not on the right team.
                if (keys[i].left.X < 0 && keys[i].leftWasZero)
                {
                    bool deny = false;

                    if (inputs[1] == InputMode.SECONDARY1 + i)
                    {
                        inputs[1] = InputMode.COMPUTER;
                    }
                    else if (inputs[3] == InputMode.SECONDARY1 + i)
                    {
                        inputs[3] = InputMode.COMPUTER;
                    }
                    else if (inputs[0] != InputMode.SECONDARY1 + i && inputs[2] != InputMode.SECONDARY1 + i
                        && inputs[1] != InputMode.PRIMARY1 + i && inputs[3] != InputMode.PRIMARY1 + i)
                    {
                        if (inputs[0] == InputMode.COMPUTER)
                        {
                            inputs[0] = InputMode.SECONDARY1 + i;
                        }
                        else if (inputs[2] == InputMode.COMPUTER)
                        {
                            inputs[2] = InputMode.SECONDARY1 + i;
                        }
                        else
                        {
                            deny = true;
                        }
                    }
                    else
                    {
                        deny = true;
                    }

                    if (deny)
                    {
                        soundBank.PlayCue("menudeny");
                    }
                    else
                    {
                        soundBank.PlayCue("menumove");
                    }
                }
                else if (keys[i].left.X > 0 && keys[i].leftWasZero)
                {
                    bool deny = false;

                    if (inputs[0] == InputMode.SECONDARY1 + i)
                    {
                        inputs[0] = InputMode.COMPUTER;
                    }
                    else if (inputs[2] == InputMode.SECONDARY1 + i)
                    {
                        inputs[2] = InputMode.COMPUTER;
                    }
                    else if (inputs[1] != InputMode.SECONDARY1 + i && inputs[3] != InputMode.SECONDARY1 + i
                        && inputs[0] != InputMode.PRIMARY1 + i && inputs[2] != InputMode.PRIMARY1 + i)
                    {
                        if (inputs[1] == InputMode.COMPUTER)
                        {
                            inputs[1] = InputMode.SECONDARY1 + i;
                        }
                        else if (inputs[3] == InputMode.COMPUTER)
                        {
                            inputs[3] = InputMode.SECONDARY1 + i;
                        }
                        else
                        {
                            deny = true;
                        }
                    }
                    else
                    {
                        deny = true;
                    }

                    if (deny)
                    {
                        soundBank.PlayCue("menudeny");
                    }
                    else
                    {
                        soundBank.PlayCue("menumove");
                    }
                }
            }
            // Confirm has priority over back and reset, because both branches return before the
            // reset test.
            if (select)
            {
                score1 = 0;
                score2 = 0;
                // A regulation period lasts 180 seconds. All cue fields are cleared so that a
                // stale goal, whistle or horn from the last match cannot hold up this one.
                time = 180;
                overtime = false;
                pause = false;
                mode = Mode.GAME;
                if (song != null) song.Stop(AudioStopOptions.AsAuthored);
                song = null;
                whistle = null;
                goal = null;
                horn = null;
                Faceoff();
                return;
            }
            else if (cancel)
            {
                mode = Mode.MAINMENU;
                return;
            }
            if (reset)
            {
                // OFF slots stay OFF, so a one-on-one setup stays one-on-one after a reset.
                for (int i = 0; i < inputs.Length; i++)
                {
                    if (inputs[i] != InputMode.OFF) inputs[i] = InputMode.COMPUTER;
                }
            }

        }

        /// <summary>
        /// One match step. Quitting and pausing are handled first. The pending cues then gate play:
        /// while a goal, whistle or horn cue is playing, nothing moves and the clock stops.
        /// Otherwise it applies input or AI to players and goalies, moves the puck, resolves
        /// collisions and vibration, scores goals and runs down the clock.
        /// </summary>
        private void UpdateGame(GameTime gameTime)
        {
            if (keys[0].quit || keys[1].quit || keys[2].quit || keys[3].quit)
            {
                mode = Mode.MAINMENU;
                return;
            }

            // The presses from all pads are combined with OR, so pads pressing Start in the same
            // frame toggle the pause only once.
            if (keys[0].pause || keys[1].pause || keys[2].pause || keys[3].pause)
                pause = !pause;

            if (pause) return;

            // The goal check comes before the whistle check because Faceoff starts a new whistle
            // cue. Play then waits for that whistle on the following frames.
            if (goal != null)
            {
                if (goal.IsPlaying) return;
                goal = null;
                Faceoff();
            }

            if (whistle != null)
            {
                if (whistle.IsPlaying) return;
            }

            // When the horn finishes, a tie in regulation starts a 60-second overtime. Any other
            // result, including a tie at the end of overtime, returns to the main menu.
            if (horn != null)
            {
                if (horn.IsPlaying) return;
                if (score1 == score2 && !overtime)
                {
                    horn = null;
                    overtime = true;
                    time = 60;
                    Faceoff();
                }
                else
                {
                    horn = null;
                    mode = Mode.MAINMENU;
                }
                return;
            }

            // Converts each slot's stick to a player velocity. Y is negated because stick up is
            // positive but screen Y grows downward, and the value is scaled by 5, so a full push
            // gives a length of up to about 5. A computer player is given the opposing goalie:
            // slots 0 and 2 get goalie[1], and slots 1 and 3 get goalie[0].
            for (int i = 0; i < 4; i++)
            {
                InputMode input = inputs[i];
                if (input >= InputMode.PRIMARY1 && input <= InputMode.PRIMARY4)
                {
                    // PRIMARY1..PRIMARY4 equal pad indices 0..3, so the enum value indexes keys
                    // directly.
                    InputState state = keys[(int)input];
                    player[i].Input(new Vector2(state.right.X, -state.right.Y) * 5, state.shoot);
                }
                else if (input >= InputMode.SECONDARY1 && input <= InputMode.SECONDARY4)
                {
                    InputState state = keys[input - InputMode.SECONDARY1];
                    player[i].Input(new Vector2(state.left.X, -state.left.Y) * 5, state.shoot);
                }
                else if (input == InputMode.COMPUTER)
                {
                    player[i].Computer(puck, goalie[(i + 1) % 2], difficulty);
                }
            }

            // Each goalie follows the controller of slot 0 or 1 but uses the stick that slot's
            // player does not use, moving vertically at 15 times the stick's Y. A pad driving
            // player 0 with its right stick therefore steers goalie 0 with its left stick.
            for (int i = 0; i < goalie.Length; i++)
            {
                InputMode input = inputs[i];
                if (input >= InputMode.PRIMARY1 && input <= InputMode.PRIMARY4)
                {
                    InputState state = keys[(int)input];
                    goalie[i].Input(-state.left.Y * 15);
                }
                else if (input >= InputMode.SECONDARY1 && input <= InputMode.SECONDARY4)
                {
                    InputState state = keys[input - InputMode.SECONDARY1];
                    goalie[i].Input(-state.right.Y * 15);
                }
                else if (input == InputMode.COMPUTER)
                {
                    goalie[i].Computer(puck, difficulty);
                }
            }
            puck.Update();

            // Collision pass for active slots only. Each player pair is tested once, because j
            // starts at i + 1. Players are then tested against both goalies and through the
            // parameterless Collide. Each player's Puck call comes after its collisions are
            // resolved.
            bool[] rumbleSet = new bool[4];
            for (int i = 0; i < 4; i++)
            {
                if (inputs[i] != InputMode.OFF)
                {
                    for (int j = i + 1; j < player.Length; j++)
                    {
                        if (inputs[j] != InputMode.OFF && player[i].Collide(player[j]))
                        {
                            rumbleSet[i] = true;
                            rumbleSet[j] = true;
                        }
                    }
                    for (int j = 0; j < goalie.Length; j++)
                        rumbleSet[i] |= player[i].Collide(goalie[j]);
                    rumbleSet[i] |= player[i].Collide();
                    player[i].Puck(puck);
                }
            }
            for (int i = 0; i < 4; i++)
            {
                if (rumbleSet[i])
                {
                    // Rumble grows with the player's speed and is capped at 1. A speed of 5 gives
                    // 0.5, and any speed of 10 or more gives full strength.
                    float amount = Math.Min(1f, player[i].Speed.Length() / 10f);
                    // Sends the rumble to the pad that controls this slot with either stick.
                    // Computer slots match no branch and cause no vibration.
                    if (inputs[i] == InputMode.PRIMARY1 || inputs[i] == InputMode.SECONDARY1)
                        rumble[0] = amount;
                    else if (inputs[i] == InputMode.PRIMARY2 || inputs[i] == InputMode.SECONDARY2)
                        rumble[1] = amount;
                    else if (inputs[i] == InputMode.PRIMARY3 || inputs[i] == InputMode.SECONDARY3)
                        rumble[2] = amount;
                    else if (inputs[i] == InputMode.PRIMARY4 || inputs[i] == InputMode.SECONDARY4)
                        rumble[3] = amount;
                }
            }

            for (int i = 0; i < goalie.Length; i++)
                goalie[i].Puck(puck);
            // A result of 1 credits score1 and 2 credits score2; any other value means no goal. In
            // overtime any goal sounds the horn at once and ends the match.
            int result = puck.Collide();
            if (result == 1)
            {
                score1++;
                if (overtime)
                {
                    horn = soundBank.GetCue("horn");
                    horn.Play();
                }
                else
                {
                    goal = soundBank.GetCue("goal");
                    goal.Play();
                }
            }
            else if (result == 2)
            {
                score2++;
                if (overtime)
                {
                    horn = soundBank.GetCue("horn");
                    horn.Play();
                }
                else
                {
                    goal = soundBank.GetCue("goal");
                    goal.Play();
                }
            }

            // The clock only counts down on frames that got past the pause and cue gates. Once the
            // horn is set, the horn gate returns early on later frames, so it is not started
            // again.
            time -= gameTime.ElapsedGameTime.TotalSeconds;
            if (time < 0)
            {
                time = 0;
                horn = soundBank.GetCue("horn");
                horn.Play();
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Every mode draws at a fixed 1280x720 into the render target. The result is then
            // scaled to the real window.
            graphics.GraphicsDevice.SetRenderTarget(renderTarget);

            if (mode == Mode.MAINMENU)
                DrawMainMenu(gameTime);
            else if (mode == Mode.GAMEMENU)
                DrawGameMenu(gameTime);
            else if (mode == Mode.GAME)
                DrawGame(gameTime);

            // Draw the render target
            graphics.GraphicsDevice.SetRenderTarget(null);
            graphics.GraphicsDevice.Clear(Color.Black);
            // Opaque blending is used for the final copy, so the target's alpha has no effect on
            // the window.
            sprites.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
            {
                Vector2 p = new Vector2(
                    graphics.GraphicsDevice.Viewport.Width,
                    graphics.GraphicsDevice.Viewport.Height);
                Rectangle area;
                // Fits the largest 16:9 rectangle in the viewport and centres it. For a 1920x1200
                // window, the ratio 1.6 is below 16/9, so the area is 1920x1080 starting 60 pixels
                // down.
                if (p.X / p.Y < 16f / 9f)
                    area = new Rectangle(0, (int)((p.Y - p.X * 720f / 1280f) * 0.5f), (int)p.X, (int)(p.X * 720f / 1280f));
                else
                    area = new Rectangle((int)((p.X - p.Y * 1280f / 720f) * 0.5f), 0, (int)(p.Y * 1280f / 720f), (int)p.Y);
                // The safe-area settings inset that rectangle by 5% (SMALL) or 10% (LARGE) on each
                // side. For the 1920-wide example this gives widths of 1728 or 1536, offset by 96
                // or 192 pixels.
                if (safearea == SafeArea.SMALL)
                    area = new Rectangle((int)(area.Left + area.Width * 0.05f), (int)(area.Top + area.Height * 0.05f),
                        (int)(area.Width * 0.9f), (int)(area.Height * 0.9f));
                else if (safearea == SafeArea.LARGE)
                    area = new Rectangle((int)(area.Left + area.Width * 0.1f), (int)(area.Top + area.Height * 0.1f),
                        (int)(area.Width * 0.8f), (int)(area.Height * 0.8f));
                sprites.Draw(renderTarget, area, Color.White);
            }
            sprites.End();

            base.Draw(gameTime);
        }

        private void DrawMainMenu(GameTime gameTime)
        {
            sprites.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            sprites.Draw(title, new Rectangle(0, 0, 1280, 720), Color.White);
            font.DrawText(new Vector2(190, 40), "Mad Stick", 1f, Color.White, sprites);
            font.DrawText(new Vector2(190, 160), "Assembly 2007", 0.3f, Color.White, sprites);
            float c0 = 0.4f;
            // The highlighted entry uses a value that swings between 0.59 and 0.61 about 1.6 times
            // a second. The other entries use 0.4.
            float c = 0.6f + (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 10d) * 0.01f;
            font.DrawLeft(new Vector2(190, 300), "One on One", selected == MainMenu.ONEONONE ? c : c0, sprites);
            font.DrawLeft(new Vector2(190, 360), "Two on Two", selected == MainMenu.TWOONTWO ? c : c0, sprites);
            
            font.DrawLeft(new Vector2(190, 420), "Difficulty: " + difficultyNames[(int)difficulty], selected == MainMenu.DIFFICULTY ? c : c0, sprites);
            font.DrawLeft(new Vector2(190, 480), "Vibration: " + (vibration ? "On" : "Off"), selected == MainMenu.VIBRATION ? c : c0, sprites);
            font.DrawLeft(new Vector2(190, 540), "Safe area: " + safeareaNames[(int)safearea], selected == MainMenu.SAFEAREA ? c : c0, sprites);
            font.DrawLeft(new Vector2(190, 600), "Exit", selected == MainMenu.EXIT ? c : c0, sprites);
            sprites.End();
        }

        private void DrawGameMenu(GameTime gameTime)
        {
            sprites.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            sprites.Draw(title, new Rectangle(0, 0, 1280, 720), Color.White);
            font.DrawText(new Vector2(190, 40), "Mad Stick", 1f, Color.White, sprites);
            font.DrawText(new Vector2(190, 160), "Assembly 2007", 0.3f, Color.White, sprites);
            font.DrawLeft(new Vector2(190, 300), "Select the teams by moving", 0.4f, sprites);
            font.DrawLeft(new Vector2(190, 360), "thumb sticks left or right", 0.4f, sprites);

            // Two-on-two draws two rows at 480 and 540. One-on-one draws a single row at 510, the
            // same height as the "vs" label.
            int y = 510;
            if (inputs[2] != InputMode.OFF)
                y = 480;
            // Slots 0 and 2 go in the left column at x 190 and slots 1 and 3 in the right column
            // at x 540, matching the team sides.
            Vector2[] p = {
                new Vector2(190, y),
                new Vector2(540, y),
                new Vector2(190, y + 60),
                new Vector2(540, y + 60) };
            for (int i = 0; i < p.Length; i++)
            {
                if (inputs[i] != InputMode.OFF)
                {
                    string s = inputNames[(int)inputs[i]];
                    font.DrawLeft(p[i], s, 0.4f, sprites);
                }
            }

            font.DrawLeft(new Vector2(420, 510), "vs", 0.4f, sprites);

            font.DrawLeft(new Vector2(190, 660), "A: start", 0.4f, sprites);
            font.DrawLeft(new Vector2(390, 660), "X: reset", 0.4f, sprites);
            font.DrawLeft(new Vector2(590, 660), "B: back", 0.4f, sprites);

            sprites.End();
        }

        private void DrawGame(GameTime gameTime)
        {
            // The rink2 texture is drawn first as an opaque background.
            sprites.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
            sprites.Draw(rink2, new Rectangle(0, 0, 1280, 720), Color.White);
            sprites.End();

            sprites.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // rink1 fades in step with the clock: full alpha 255 at 180 seconds, 127 at 90 seconds
            // and 0 at zero. It is kept fully transparent throughout overtime.
            int fade = (byte)((time / 180) * 255);
            if (overtime) fade = 0;
            sprites.Draw(rink1, new Rectangle(0, 0, 1280, 720), new Color(255, 255, 255, fade));
            for (int i = 0; i < player.Length; i++)
            {
                if (inputs[i] != InputMode.OFF)
                    player[i].Draw(sprites);
            }
            for (int i = 0; i < goalie.Length; i++)
                goalie[i].Draw(sprites);
            puck.Draw(sprites);

            // rink2 is drawn a second time, after the players, goalies and puck, so it sits above
            // them in this batch.
            sprites.Draw(rink2, new Rectangle(0, 0, 1280, 720), Color.White);

            font.DrawCentered(new Vector2(440, 50), "" + score1, 0.5f, sprites);
            font.DrawCentered(new Vector2(840, 50), "" + score2, 0.5f, sprites);

            // Minutes and whole seconds, with the seconds zero-padded. For example, 125.7 seconds
            // left shows as "2:05".
            string timeText = string.Format("{0}:{1:00}", (int)(time / 60), (int)(time % 60));
            font.DrawCentered(new Vector2(640, 50), timeText, 0.5f, sprites);

            // The banner alpha swings around 136 by up to 64, giving values from 72 to 200.
            int c0 = (byte)((Math.Sin(gameTime.TotalGameTime.TotalSeconds * 10d) * 64) + 136);
            Color neutral = new Color(255, 255, 255, c0);
            Color left = new Color(134, 147, 255, c0);
            Color right = new Color(255, 225, 125, c0);

            if (goal != null && goal.IsPlaying)
            {
                // Picks the scoring side from where the puck lies when the goal cue is playing,
                // using 360 as the threshold on its X position.
                if (puck.Position.X > 360)
                    font.DrawCentered(new Vector2(640, 360), "Left scores!", 1f, left, sprites);
                else
                    font.DrawCentered(new Vector2(640, 360), "Right scores!", 1f, right, sprites);

            }
            // Mirrors the outcomes in UpdateGame: a winner, "Overtime" for a regulation tie, or
            // "Tie!" when overtime also ends level.
            if (horn != null && horn.IsPlaying)
            {
                if (score1 > score2)
                    font.DrawCentered(new Vector2(640, 360), "Left wins!", 1f, left, sprites);
                else if (score2 > score1)
                    font.DrawCentered(new Vector2(640, 360), "Right wins!", 1f, right, sprites);
                else if (!overtime)
                    font.DrawCentered(new Vector2(640, 360), "Overtime", 1f, neutral, sprites);
                else
                    font.DrawCentered(new Vector2(640, 360), "Tie!", 1f, neutral, sprites);
            }
            if (pause) font.DrawCentered(new Vector2(640, 360), "Paused", 1f, neutral, sprites);
            sprites.End();
        }
    }
}
