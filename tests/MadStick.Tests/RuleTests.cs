/*
 * Checks the rules under the game's jobs by building Puck, Player, Goalie and Font objects
 * straight from the running game's ContentManager and SoundBank and calling their collision,
 * catch, input, computer and measuring methods one at a time, outside the game's update loop. Each
 * body runs on the game's thread through host.Run and asserts the exact positions and speeds a
 * call leaves. Sounds are checked by comparing host.Cues counts before and after a call, so cues
 * already playing do not matter.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace madstick.Tests
{
    /// <summary>
    /// The rules the jobs rest on, built from the game's own content and sound bank.
    /// </summary>
    [Collection("game")]
    public class RuleTests
    {
        private readonly GameHost host;

        /// <summary>
        /// xUnit injects the one GameHost shared by the "game" collection.
        /// </summary>
        public RuleTests(GameHost host)
        {
            this.host = host;
        }

        // The puck against the goal mouths, boards and posts.
        [Fact]
        public void GoalMouthsScoreAndTheBoardsBounce()
        {
            host.Run(() =>
            {
                host.MainMenu();
                Puck puck = new Puck(host.Content, host.Sounds);
                // Moving into the right mouth at x 1181 returns 1 and stops the puck; into the
                // left mouth at x 99 it returns 2, the side JobTests sees score2 for.
                puck.Position = new Vector2(1181, 390);
                puck.Speed = new Vector2(4, 0);
                Assert.Equal(1, puck.Collide());
                Assert.Equal(Vector2.Zero, puck.Speed);
                puck.Position = new Vector2(99, 390);
                puck.Speed = new Vector2(-4, 0);
                Assert.Equal(2, puck.Collide());

                int borders = host.Cues("border");
                // Off the mouths the boards reflect: x 99 becomes 101, mirrored across 100, and y
                // 682 becomes 678, mirrored across 680, each flipping that speed component and
                // playing one border cue.
                puck.Position = new Vector2(99, 600);
                puck.Speed = new Vector2(-4, 1);
                Assert.Equal(0, puck.Collide());
                Assert.Equal(new Vector2(101, 600), puck.Position);
                Assert.Equal(new Vector2(4, 1), puck.Speed);
                puck.Position = new Vector2(640, 682);
                puck.Speed = new Vector2(1, 3);
                Assert.Equal(0, puck.Collide());
                Assert.Equal(new Vector2(640, 678), puck.Position);
                Assert.Equal(new Vector2(1, -3), puck.Speed);
                Assert.Equal(borders + 2, host.Cues("border"));
            });
        }

        [Fact]
        public void PostsReflectThePuckAndRingOnlyWhenItIsLoose()
        {
            host.Run(() =>
            {
                host.MainMenu();
                Puck puck = new Puck(host.Content, host.Sounds);
                int posts = host.Cues("post");
                // A loose puck hitting the post at (1170, 283) is sent back and rings one post
                // cue.
                puck.Position = new Vector2(1170, 283);
                puck.Speed = new Vector2(5, 0);
                Assert.Equal(0, puck.Collide());
                Assert.Equal(new Vector2(-5, 0), puck.Speed);
                Assert.Equal(posts + 1, host.Cues("post"));

                // a slow puck still within the post's radius the next frame goes on leaving it
                puck.Position = new Vector2(1165, 283);
                puck.Speed = new Vector2(1, 0);
                // The first Collide turns the speed to -1; after Update it is still negative,
                // -0.99, so the second Collide did not turn it back and only one more post cue
                // played.
                puck.Collide();
                puck.Update();
                puck.Collide();
                Assert.Equal(new Vector2(-0.99f, 0), puck.Speed);
                Assert.Equal(posts + 2, host.Cues("post"));

                // With a holder the post still reflects the puck but plays no cue.
                puck.Holder = new Player(host.Content, host.Sounds, true);
                puck.Position = new Vector2(1170, 283);
                puck.Speed = new Vector2(5, 0);
                puck.Collide();
                Assert.Equal(new Vector2(-5, 0), puck.Speed);
                Assert.Equal(posts + 2, host.Cues("post"));
            });
        }

        [Fact]
        public void AHeldPuckScoresNothingAndPushesItsHolderBack()
        {
            host.Run(() =>
            {
                Puck puck = new Puck(host.Content, host.Sounds);
                Player holder = new Player(host.Content, host.Sounds, true);
                puck.Holder = holder;
                // A held puck in the goal mouth scores 0, and puck and holder both move back 10,
                // to 1180 and 1090.
                holder.Position = new Vector2(1100, 390);
                puck.Position = new Vector2(1190, 390);
                Assert.Equal(0, puck.Collide());
                Assert.Equal(new Vector2(1090, 390), holder.Position);
                Assert.Equal(new Vector2(1180, 390), puck.Position);

                holder.Position = new Vector2(600, 170);
                // At the top board the held puck at y 95 is put at 100 and its holder moves down
                // the same 5.
                puck.Position = new Vector2(640, 95);
                puck.Collide();
                Assert.Equal(new Vector2(600, 175), holder.Position);
                Assert.Equal(new Vector2(640, 100), puck.Position);
            });
        }

        // A player's stick and puck, and what a player bounces off.
        [Fact]
        public void StickCatchesCarriesShootsAndCatchesAgain()
        {
            host.Run(() =>
            {
                host.MainMenu();
                Player player = new Player(host.Content, host.Sounds, true);
                Puck puck = new Puck(host.Content, host.Sounds);
                player.Position = new Vector2(400, 400);
                // A puck at (475, 403) is missed and one at (475, 400) caught; once caught it is
                // carried at y 370.
                puck.Position = new Vector2(475, 403);
                player.Puck(puck);
                Assert.Null(puck.Holder);
                puck.Position = new Vector2(475, 400);
                player.Puck(puck);
                Assert.Same(player, puck.Holder);
                Assert.Equal(370, puck.Position.Y, 3);

                // Downward input and two Puck calls swing the carried puck to (430, 475.5), below
                // the player.
                player.Input(new Vector2(0, 5), false);
                player.Puck(puck);
                player.Puck(puck);
                Assert.Same(player, puck.Holder);
                Assert.Equal(430, puck.Position.X, 3);
                Assert.Equal(475.5f, puck.Position.Y, 3);

                int shots = host.Cues("shot");
                // Shooting with no stick input fires the puck at 30 along the downward heading
                // with one shot cue, and the next Puck call does not catch it back.
                player.Input(Vector2.Zero, true);
                Assert.Null(puck.Holder);
                Assert.Equal(new Vector2(0, 30), puck.Speed);
                Assert.Equal(shots + 1, host.Cues("shot"));
                player.Puck(puck);
                Assert.Null(puck.Holder);

                // One call with the puck out of reach lets the next call catch it again.
                Vector2 stick = puck.Position;
                puck.Position = new Vector2(900, 600);
                player.Puck(puck);
                puck.Position = stick;
                player.Puck(puck);
                Assert.Same(player, puck.Holder);

                Player other = new Player(host.Content, host.Sounds, false);
                // Another player, with the puck 75 to its right and 30 above it, takes the puck
                // from its holder.
                other.Position = stick - new Vector2(75, -30);
                other.Puck(puck);
                Assert.Same(other, puck.Holder);
            });
        }

        [Fact]
        public void PlayersBounceOffEachOther()
        {
            host.Run(() =>
            {
                host.MainMenu();
                Player a = new Player(host.Content, host.Sounds, true);
                Player b = new Player(host.Content, host.Sounds, false);
                a.Position = new Vector2(400, 400);
                a.Speed = new Vector2(5, 0);
                b.Position = new Vector2(450, 400);
                b.Speed = new Vector2(-3, 0);
                int hits = host.Cues("hit");
                // Closing at 5 and -3 from 50 apart, a leaves at -8, its closing speed of 8 turned
                // back, b heads right, and one hit cue plays.
                Assert.True(a.Collide(b));
                Assert.Equal(new Vector2(-8, 0), a.Speed);
                Assert.True(b.Speed.X > 0);
                Assert.Equal(hits + 1, host.Cues("hit"));

                // At 61 apart the players do not touch.
                b.Position = new Vector2(461, 400);
                Assert.False(a.Collide(b));
            });
        }

        [Fact]
        public void GoaliesAndBoardsPushThePlayerBack()
        {
            host.Run(() =>
            {
                host.MainMenu();
                Player player = new Player(host.Content, host.Sounds, true);
                Goalie goalie = new Goalie(host.Content, host.Sounds, true);
                goalie.Position = new Vector2(115, 390);
                player.Position = new Vector2(150, 390);
                player.Speed = new Vector2(-4, 0);
                // A player 35 from the goalie is pushed out to 80 from it, x 195, with its speed
                // reversed; the next call finds no contact.
                Assert.True(player.Collide(goalie));
                Assert.Equal(new Vector2(195, 390), player.Position);
                Assert.Equal(new Vector2(4, 0), player.Speed);
                Assert.False(player.Collide(goalie));

                int boards = host.Cues("board");
                // The boards mirror a player across x 100 and y 680 as they do the puck: (95, 690)
                // becomes (105, 670), both speed components flip and one board cue plays.
                player.Position = new Vector2(95, 690);
                player.Speed = new Vector2(-3, 2);
                Assert.True(player.Collide());
                Assert.Equal(new Vector2(105, 670), player.Position);
                Assert.Equal(new Vector2(3, -2), player.Speed);
                Assert.Equal(boards + 1, host.Cues("board"));
                Assert.False(player.Collide());
            });
        }

        // The goalie's saves and range, and the computer's speeds.
        [Fact]
        public void SavesBounceALoosePuckAndClearACarriedOne()
        {
            host.Run(() =>
            {
                host.MainMenu();
                Goalie goalie = new Goalie(host.Content, host.Sounds, false);
                Puck puck = new Puck(host.Content, host.Sounds);
                // A loose puck 35 in front of the goalie, coming at 10, is put at 1097.5, 67.5
                // out, and sent back at -10 with a pads cue.
                goalie.Position = new Vector2(1165, 390);
                puck.Position = new Vector2(1130, 390);
                puck.Speed = new Vector2(10, 0);
                int pads = host.Cues("pads");
                goalie.Puck(puck);
                Assert.Equal(new Vector2(1097.5f, 390), puck.Position);
                Assert.Equal(new Vector2(-10, 0), puck.Speed);
                Assert.Equal(pads + 1, host.Cues("pads"));

                int shots = host.Cues("shot");
                // A carried puck reaching the goalie is taken from its holder, set on the goalie's
                // spot and cleared at -30 with a shot cue.
                puck.Holder = new Player(host.Content, host.Sounds, true);
                puck.Position = new Vector2(1190, 390);
                goalie.Puck(puck);
                Assert.Null(puck.Holder);
                Assert.Equal(new Vector2(1165, 390), puck.Position);
                Assert.Equal(new Vector2(-30, 0), puck.Speed);
                Assert.Equal(shots + 1, host.Cues("shot"));

                // 90 above the goalie the puck is out of reach and keeps its speed.
                puck.Position = new Vector2(1165, 300);
                goalie.Puck(puck);
                Assert.Equal(new Vector2(-30, 0), puck.Speed);
            });
        }

        [Fact]
        public void GoalieStaysBetweenThePosts()
        {
            host.Run(() =>
            {
                Goalie goalie = new Goalie(host.Content, host.Sounds, true);
                // However far it is pushed, the goalie's y stays between 323 and 456.
                goalie.Input(-1000);
                Assert.Equal(323, goalie.Position.Y);
                goalie.Input(1000);
                Assert.Equal(456, goalie.Position.Y);
            });
        }

        [Fact]
        public void ComputerSpeedsFollowTheDifficulty()
        {
            host.Run(() =>
            {
                Puck puck = new Puck(host.Content, host.Sounds);
                puck.Position = new Vector2(640, 650);
                // One Computer call per difficulty moves the goalie 2, 5 or 10 toward the puck
                // below and gives the player a speed of 3, 4 or 5 times 0.1, aimed at the puck.
                float[] goalieSteps = { 2, 5, 10 };
                float[] playerSpeeds = { 3, 4, 5 };
                for (int level = 0; level < 3; level++)
                {
                    Game1.Difficulty difficulty = (Game1.Difficulty)level;
                    Goalie goalie = new Goalie(host.Content, host.Sounds, true);
                    goalie.Position = new Vector2(115, 390);
                    goalie.Computer(puck, difficulty);
                    Assert.Equal(390 + goalieSteps[level], goalie.Position.Y, 3);

                    Player player = new Player(host.Content, host.Sounds, true);
                    player.Position = new Vector2(490, 390);
                    player.Computer(puck, goalie, difficulty);
                    Assert.Equal(playerSpeeds[level] * 0.1f, player.Speed.Length(), 3);
                    Assert.True(Vector2.Dot(Vector2.Normalize(puck.Position - new Vector2(490, 390)), player.Direction) > 0.999f);
                }

                // On expert the goalie ends exactly at the puck's y of 361.
                Goalie near = new Goalie(host.Content, host.Sounds, true);
                puck.Position = new Vector2(640, 361);
                near.Computer(puck, Game1.Difficulty.EXPERT);
                Assert.Equal(361, near.Position.Y);
            });
        }

        // The bitmap font's measuring and its character set.
        [Fact]
        public void MeasureAddsGlyphWidthsAndSpaces()
        {
            host.Run(() =>
            {
                Font font = new Font(host.Content);
                // The width is the three characters' widths, 36 + 40 + 54 = 130, times the 0.5
                // scale, 65; the height of 69 is not scaled.
                Assert.Equal(new Vector2((36 + 40 + 54) * 0.5f, 69), font.MeasureText("1 A", 0.5f));
            });
        }

        [Fact]
        public void CharacterOutsideTheSetIsUnavailable()
        {
            host.Run(() =>
            {
                Font font = new Font(host.Content);
                // A character outside the set throws with its name in the message, from
                // MeasureText after the known "Tie" and from DrawText alike.
                Exception e = Assert.Throws<Exception>(() => font.MeasureText("Tie?", 1f));
                Assert.Equal("Character ? is unavailable.", e.Message);
                e = Assert.Throws<Exception>(() => font.DrawText(Vector2.Zero, "?", host.Get<SpriteBatch>("sprites")));
                Assert.Equal("Character ? is unavailable.", e.Message);
            });
        }
    }
}
