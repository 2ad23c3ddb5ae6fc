/*
 * Drives the whole game through the shared GameHost, one test per job a player sees: the menus and
 * their settings, the team screen, skating and shooting, goals, the clock, overtime and pause.
 * Each body runs on the game's thread through host.Run and begins by returning to the main menu by
 * keyboard with MainMenu or StartMatch, since every test in the "game" collection finds the one
 * Game1 as the last test left it. Keys go in through Press and Hold and time through Step.
 * Outcomes are read from Game1's private fields, from counts of playing cues, and from pixels of a
 * drawn frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static madstick.Tests.GameHost;

namespace madstick.Tests
{
    /// <summary>
    /// One test for each job of the game, played from the keyboard.
    /// </summary>
    [Collection("game")]
    public class JobTests
    {
        /// <summary>
        /// Background colour expected at sampled points that lie inside the picture but off any
        /// text.
        /// </summary>
        private static readonly Color TitleColor = new Color(24, 40, 72);
        /// <summary>
        /// Pixel tests for host.Message, which counts hits along row 360 from x 400 to 879, 480
        /// pixels, so a count above 240 means more than half that strip is strongly blue (Left),
        /// strongly red (Right) or near white (White).
        /// </summary>
        private static readonly Func<Color, bool> Left = c => c.B - c.R > 80;
        private static readonly Func<Color, bool> Right = c => c.R - c.B > 50;
        private static readonly Func<Color, bool> White = c => c.R > 235 && c.G > 235 && c.B > 235;

        private readonly GameHost host;

        /// <summary>
        /// xUnit injects the single GameHost of the "game" collection and runs that collection's
        /// tests one at a time, so no two tests drive the game together.
        /// </summary>
        public JobTests(GameHost host)
        {
            this.host = host;
        }

        [Fact]
        public void StartOpensTheMainMenuWithTheSong()
        {
            host.Run(() =>
            {
                Assert.True(host.StartedOnMenuWithSong);
                // The window opens at 1280 by 720, the size every index below assumes: pixel (x,
                // y) is shot[y * 1280 + x].
                Assert.Equal(new Point(1280, 720), host.Game.Window.ClientBounds.Size);
                Assert.True(host.Game.Window.AllowUserResizing);

                host.MainMenu();
                Color[] shot = host.Draw();
                Assert.Equal(TitleColor, shot[650 * 1280 + 1000]);
                Assert.Equal(Color.White, shot[60 * 1280 + 200]);
                Assert.Equal(Color.White, shot[170 * 1280 + 200]);
                // The menu column at x 195 is white every 60 pixels from y 300 to 600, and
                // background again at y 660.
                for (int y = 300; y <= 600; y += 60)
                    Assert.Equal(Color.White, shot[y * 1280 + 195]);
                Assert.Equal(TitleColor, shot[660 * 1280 + 195]);
            });
        }

        [Fact]
        public void MenuMovesAndWrapsWithItsCue()
        {
            host.Run(() =>
            {
                host.MainMenu();
                // Cues counts only cues playing now, so the test compares before and after rather
                // than expecting an absolute number.
                int moves = host.Cues("menumove");
                // Up from the first item wraps to the last, item 5, with one menumove cue; Down
                // from there wraps back to 0.
                host.Press(Keys.Up);
                Assert.Equal(5, host.Number("selected"));
                Assert.Equal(moves + 1, host.Cues("menumove"));
                host.Press(Keys.Down);
                Assert.Equal(0, host.Number("selected"));
                host.Press(Keys.Down);
                Assert.Equal(1, host.Number("selected"));
            });
        }

        [Fact]
        public void DifficultyCyclesAndTheComputerPlaysByIt()
        {
            host.Run(() =>
            {
                host.MainMenu();
                // MainMenu leaves item 0 selected at difficulty 0; two Downs reach the difficulty
                // item, and each Enter steps it 0, 1, 2 and back to 0.
                host.Press(Keys.Down, Keys.Down);
                foreach (int level in new[] { 1, 2, 0, 1, 2 })
                {
                    host.Press(Keys.Enter);
                    Assert.Equal(level, host.Number("difficulty"));
                }

                // Back to item 0, then two Enters open the team screen and start with no key
                // joined, so the computer plays every side at difficulty 2.
                host.Press(Keys.Up, Keys.Up, Keys.Enter, Keys.Enter);
                Assert.Equal(2, host.Number("difficulty"));
                // Silencing the whistle ends the faceoff hold, so the next Step already runs the
                // computer.
                host.Silence("whistle");
                host.Puck.Position = new Vector2(640, 650);
                host.Step();
                // 400 and 0.5 match the level 2 figures in
                // RuleTests.ComputerSpeedsFollowTheDifficulty: a goalie step of 10 from 390 toward
                // a puck below, and a player speed of 5 times 0.1.
                Assert.Equal(400, host.Goalies[0].Position.Y, 3);
                Assert.Equal(0.5f, host.Players[0].Speed.Length(), 3);
            });
        }

        [Fact]
        public void VibrationOffKeepsThePadsStill()
        {
            host.Run(() =>
            {
                // Once with vibration on and once off, switched off through the item three Downs
                // below item 0.
                foreach (bool on in new[] { true, false })
                {
                    host.MainMenu();
                    if (!on)
                    {
                        host.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
                        Assert.False(host.Get<bool>("vibration"));
                        host.Press(Keys.Up, Keys.Up, Keys.Up);
                    }
                    // Enter opens the team screen, Left joins the keyboard as player 0, Enter
                    // starts; the keyboard is controller 4, hence rumble[3].
                    host.Press(Keys.Enter, Keys.Left, Keys.Enter);
                    host.Silence("whistle");
                    // Player 0 just under the top board at speed 5 upward hits it within one step.
                    host.Players[0].Position = new Vector2(490, 98);
                    host.Players[0].Speed = new Vector2(0, -5);
                    host.Step();
                    float[] rumble = host.Get<float[]>("rumble");
                    Assert.Equal(on, rumble[3] > 0);
                    if (!on)
                        Assert.All(rumble, r => Assert.Equal(0f, r));
                }
            });
        }

        [Fact]
        public void SafeAreaShrinksAndAResizedWindowIsLetterboxed()
        {
            host.Run(() =>
            {
                host.MainMenu();
                // Four Downs reach the safe area item; one Enter shrinks the picture, blacking the
                // edges while the title colour starts by (70, 45).
                host.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
                Color[] shot = host.Draw();
                Assert.Equal(Color.Black, Rgb(shot[360 * 1280 + 30]));
                Assert.Equal(Color.Black, Rgb(shot[20 * 1280 + 640]));
                Assert.Equal(TitleColor, shot[45 * 1280 + 70]);
                Assert.Equal(Color.Black, Rgb(shot[700 * 1280 + 1250]));

                // A second Enter shrinks further, black out to x 100 and y 60; a third wraps the
                // setting back to 0, where the picture reaches pixel (2, 2).
                host.Press(Keys.Enter);
                shot = host.Draw();
                Assert.Equal(Color.Black, Rgb(shot[360 * 1280 + 100]));
                Assert.Equal(Color.Black, Rgb(shot[60 * 1280 + 640]));
                Assert.Equal(TitleColor, shot[80 * 1280 + 140]);

                host.Press(Keys.Enter);
                Assert.Equal(TitleColor, host.Draw()[2 * 1280 + 2]);

                // At 1000 by 1000 the 1280 by 720 picture is scaled to 1000 by 562.5, leaving bars
                // of about 219 above and below: y 100 and y 900 are black, y 750 is picture.
                GraphicsDeviceManager graphics = host.Get<GraphicsDeviceManager>("graphics");
                graphics.PreferredBackBufferWidth = 1000;
                graphics.PreferredBackBufferHeight = 1000;
                graphics.ApplyChanges();
                try
                {
                    shot = host.Draw();
                    Assert.Equal(Color.Black, Rgb(shot[100 * 1000 + 500]));
                    Assert.Equal(TitleColor, shot[750 * 1000 + 900]);
                    Assert.Equal(Color.Black, Rgb(shot[900 * 1000 + 500]));
                }
                finally
                {
                    // Restored even when an assertion fails, since later tests share this game and
                    // index shots as 1280 wide.
                    graphics.PreferredBackBufferWidth = 1280;
                    graphics.PreferredBackBufferHeight = 720;
                    graphics.ApplyChanges();
                }
            });
        }

        [Fact]
        public void ExitClosesTheGame()
        {
            host.Run(() =>
            {
                // The handler records the exit and cancels it, so the shared game survives for
                // later tests.
                bool exiting = false;
                EventHandler<ExitingEventArgs> keep = (sender, e) => { exiting = true; e.Cancel = true; };
                host.MainMenu();
                // Up from item 0 wraps to the last item; choosing it raises Exiting on the next
                // RunOneFrame.
                host.Press(Keys.Up, Keys.Enter);
                host.Game.Exiting += keep;
                host.Game.RunOneFrame();
                host.Game.Exiting -= keep;
                Assert.True(exiting);
            });
        }

        [Fact]
        public void TeamScreenJoinsLeavesDeniesAndStarts()
        {
            host.Run(() =>
            {
                host.MainMenu();
                // Item 1 opens a team screen of four computer slots; item 0, reached after Escape,
                // has two computer slots and two off.
                host.Press(Keys.Down, Keys.Enter);
                Assert.Equal(new[] { COMPUTER, COMPUTER, COMPUTER, COMPUTER }, Inputs());
                host.Press(Keys.Escape);
                Assert.Equal(MAINMENU, host.Number("mode"));

                host.Press(Keys.Up, Keys.Enter);
                Assert.Equal(new[] { COMPUTER, COMPUTER, OFF, OFF }, Inputs());
                // Right puts the keyboard's primary controls in slot 1; a further Right and then D
                // are each refused with a menudeny cue, and Left takes it back out.
                host.Press(Keys.Right);
                Assert.Equal(new[] { COMPUTER, PRIMARY4, OFF, OFF }, Inputs());
                int denied = host.Cues("menudeny");
                host.Press(Keys.Right);
                host.Press(Keys.D);
                Assert.Equal(denied + 2, host.Cues("menudeny"));
                host.Press(Keys.Left);
                Assert.Equal(new[] { COMPUTER, COMPUTER, OFF, OFF }, Inputs());
                // A puts the keyboard's secondary controls in slot 0 and Back clears it, so Enter
                // starts a computer-only match.
                host.Press(Keys.A);
                Assert.Equal(new[] { SECONDARY4, COMPUTER, OFF, OFF }, Inputs());
                host.Press(Keys.Back);
                Assert.Equal(new[] { COMPUTER, COMPUTER, OFF, OFF }, Inputs());
                host.Press(Keys.Enter);
                Assert.Equal(GAME, host.Number("mode"));
            });
        }

        [Fact]
        public void FaceoffWaitsForTheWhistle()
        {
            host.Run(() =>
            {
                host.StartMatch(Keys.Left);
                Assert.Equal(new Vector2(640, 390), host.Puck.Position);
                // Before the whistle ends, ten frames of Right leave player 0 at (490, 390) and
                // the 180 second clock untouched.
                host.Hold(10, Keys.Right);
                Assert.Equal(new Vector2(490, 390), host.Players[0].Position);
                Assert.Equal(180, host.Get<double>("time"));

                // Wait steps the game while the whistle plays, so the faceoff hold lasts half a
                // second to two.
                double whistle = host.Wait("whistle");
                Assert.InRange(whistle, 0.5, 2);
                host.Hold(10, Keys.Right);
                Assert.True(host.Players[0].Position.X > 490);
            });
        }

        [Fact]
        public void HumanSkatesCarriesShootsAndMovesTheGoalie()
        {
            host.Run(() =>
            {
                host.StartMatch(Keys.Left);
                host.Silence("whistle");
                Player human = host.Players[0];
                Puck puck = host.Puck;
                host.Hold(20, Keys.Right);
                Assert.Same(human, puck.Holder);
                // The carried puck sits sqrt(75² + 30²), about 80.8, from its holder.
                Assert.Equal(Math.Sqrt(75 * 75 + 30 * 30), (puck.Position - human.Position).Length(), 2);

                int shots = host.Cues("shot");
                // Space frees the puck at over 29 per frame with one shot cue; RuleTests sees a
                // fresh shot leave at 30.
                host.Press(Keys.Space);
                Assert.Null(puck.Holder);
                Assert.True(puck.Speed.Length() > 29);
                Assert.Equal(shots + 1, host.Cues("shot"));

                host.Hold(1, Keys.W);
                Assert.Equal(375, host.Goalies[0].Position.Y, 3);
            });
        }

        [Fact]
        public void GoalScoresForTheOtherSideThenFaceoff()
        {
            host.Run(() =>
            {
                host.StartMatch();
                host.Silence("whistle");
                // A puck in the right mouth scores score1 and shows the blue message; the goal cue
                // lasts 2.5 to 4 seconds, then the puck is back at centre with the whistle
                // playing.
                host.Puck.Position = new Vector2(1190, 300);
                host.Step();
                Assert.Equal(1, host.Number("score1"));
                Assert.True(host.Message(Left) > 240);
                Assert.InRange(host.Wait("goal"), 2.5, 4);
                Assert.Equal(new Vector2(640, 390), host.Puck.Position);
                Assert.True(host.Get<Cue>("whistle").IsPlaying);

                host.Silence("whistle");
                // A puck in the left mouth scores score2, shown by the red message, and the blue
                // one is gone.
                host.Puck.Position = new Vector2(90, 300);
                host.Step();
                Assert.Equal(1, host.Number("score2"));
                Assert.True(host.Message(Right) > 240);
                Assert.True(host.Message(Left) < 240);
            });
        }

        [Fact]
        public void ClockRunsDownTheIceFadesAndTheHornEndsTheMatch()
        {
            host.Run(() =>
            {
                host.StartMatch();
                host.Silence("whistle");
                host.Step(1);
                Assert.Equal(179, host.Get<double>("time"), 3);
                Color early = host.Draw()[650 * 1280 + 640];
                // After 90 seconds in all, the ice sample at (640, 650) has gained more than 10 in
                // red.
                host.Step(89);
                Color late = host.Draw()[650 * 1280 + 640];
                Assert.True(late.R > early.R + 10);

                host.Puck.Position = new Vector2(1190, 300);
                host.Step();
                host.Wait("goal");
                host.Silence("whistle");
                // With score1 ahead, 100 more seconds stop the clock at exactly 0, not below, and
                // the blue message names the winner.
                host.Step(100);
                Assert.Equal(0, host.Get<double>("time"));
                Assert.True(host.Message(Left) > 240);
                Assert.InRange(host.Wait("horn"), 2.5, 4);
                Assert.Equal(MAINMENU, host.Number("mode"));
            });
        }

        [Fact]
        public void TieGoesToOvertimeWhereTheNextGoalWinsOrItEndsATie()
        {
            host.Run(() =>
            {
                // Each pass ends regulation at 0 to 0 after 200 seconds, shows the white tie
                // message and, after the horn, stays in the match with a 60 second overtime.
                foreach (bool goal in new[] { true, false })
                {
                    host.StartMatch();
                    host.Silence("whistle");
                    host.Step(200);
                    Assert.True(host.Message(White) > 100);
                    host.Wait("horn");
                    Assert.Equal(GAME, host.Number("mode"));
                    Assert.True(host.Get<bool>("overtime"));
                    Assert.Equal(60, host.Get<double>("time"));
                    host.Silence("whistle");
                    if (goal)
                    {
                        host.Puck.Position = new Vector2(90, 300);
                        host.Step();
                        Assert.Equal(1, host.Number("score2"));
                        Assert.True(host.Message(Right) > 240);
                    }
                    else
                    {
                        // 61 seconds without a goal run overtime out and show the white message
                        // again.
                        host.Step(61);
                        Assert.True(host.Message(White) > 100);
                    }
                    host.Wait("horn");
                    Assert.Equal(MAINMENU, host.Number("mode"));
                }
            });
        }

        [Fact]
        public void PauseHoldsPlayAndEscapeQuits()
        {
            host.Run(() =>
            {
                host.StartMatch();
                host.Silence("whistle");
                // P pauses: five seconds of steps leave the clock as it was, under a white
                // message; a second P resumes it.
                host.Press(Keys.P);
                double time = host.Get<double>("time");
                host.Step(5);
                Assert.Equal(time, host.Get<double>("time"));
                Assert.True(host.Message(White) > 100);

                host.Press(Keys.P);
                host.Step(1);
                Assert.True(host.Get<double>("time") < time - 0.9);
                host.Press(Keys.Escape);
                Assert.Equal(MAINMENU, host.Number("mode"));
            });
        }

        /// <summary>
        /// Keeps only the colour channels, so black with any alpha compares equal to Color.Black.
        /// </summary>
        private static Color Rgb(Color c)
        {
            return new Color(c.R, c.G, c.B);
        }

        /// <summary>
        /// Reads Game1's private inputs array, whose element type is an enum, and turns each value
        /// into the int the GameHost constants name.
        /// </summary>
        private int[] Inputs()
        {
            Array inputs = host.Get<Array>("inputs");
            int[] result = new int[inputs.Length];
            for (int i = 0; i < inputs.Length; i++)
                result[i] = Convert.ToInt32(inputs.GetValue(i));
            return result;
        }
    }
}
