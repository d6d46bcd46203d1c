using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;
using Game = FighterGame.Game;

namespace FighterGame.Tests
{
    /// <summary>
    /// Each of the player's jobs played with the keyboard on the real game, headless.
    /// </summary>
    [Collection("Game statics")]
    public class JobTests
    {
        [Fact]
        public void TitleClaimsTheKeyboardAndModeSelectKeepsTrialLocks()
        {
            using (GameRunner r = new GameRunner())
            {
                r.Frames(125);
                Assert.Equal(0, r.Get<int>("rallazo_timer"));
                Assert.False(r.Get<bool>("InputState.padnum_decided"));
                r.Press(Keys.A);
                Assert.True(r.Get<bool>("InputState.padnum_decided"));
                // Online (A) and system link (B) stay locked in trial.
                r.Press(Keys.A, Keys.B);
                Assert.False(r.Get<bool>("gamemode_selected"));
                r.Press(Keys.Y);
                Assert.True(r.Get<bool>("skill_build_mode"));
                Assert.False(r.Get<bool>("Network_mode"));
                r.Press(Keys.X);
                Assert.False(r.Get<bool>("gamemode_selected"));
                bool exiting = false;
                r.Game.Exiting += (sender, e) => exiting = true;
                r.Press(Keys.X);
                Assert.True(exiting);
            }
        }

        [Fact]
        public void SkillBuildSpendsThePointsOfExpAndGoesOn()
        {
            using (GameRunner r = new GameRunner())
            {
                r.ToModeSelect();
                r.Press(Keys.Y);
                // EXP 0 gives 3 points: level 1 costs 1, level 2 costs 2.
                r.Press(Keys.Right, Keys.Down, Keys.Right, Keys.Right, Keys.Down, Keys.Right, Keys.Left);
                Assert.Equal(new[] { 1, 1, 0 }, Game.skillmaster.skill_line.Take(3));
                Assert.Equal(1, Game.skillmaster.lest_point());
                r.Press(Keys.A);
                Assert.False(r.Get<bool>("skill_build_mode"));
                Assert.True(r.Get<bool>("gamemode_selected"));
                Assert.False(r.Get<bool>("selected_enemy"));
            }
        }

        [Fact]
        public void SinglePlayRunsAMatchAgainstTheCpuToItsResult()
        {
            using (GameRunner r = new GameRunner())
            {
                r.ToModeSelect();
                r.Press(Keys.Y, Keys.A);
                int[] scenarios = new int[5];
                for (int i = 0; i < 5; i++)
                {
                    r.Press(Keys.Down);
                    scenarios[i] = EnemyAI.AI_num;
                }
                Assert.Equal(new[] { 0, 1, 2, 3, 4 }, scenarios.OrderBy(n => n));
                r.Press(Keys.A);
                r.Until(() => Game.scene == Game.Scene.PLAYER_TURN);
                Assert.Equal(1, Game.turn_num);
                // Each side's castle holds its own first lord.
                Assert.Equal(new[] { 10, 10 }, new[] { Game.tilestate[49].Power, Game.tilestate[41].Power });

                // The extra card (slot R) asks first; W cancels, Q uses it.
                int ex = Game.Player_1.View_hand(3);
                r.Press(Keys.R);
                Assert.Equal(Game.Scene.Confirm, Game.scene);
                r.Press(Keys.W, Keys.R, Keys.Q);
                Assert.True(ex > 299);
                Assert.Equal(ex, Game.card_effecter_card_num);
                Assert.True(Game.card_effect_timer > 0);

                // The cursor moves, quick help stops it.
                float y = Game.fighter.PositionY;
                r.Hold(Keys.Up, 10);
                Assert.True(Game.fighter.PositionY > y);
                r.Press(Keys.Space);
                y = Game.fighter.PositionY;
                r.Hold(Keys.Up, 5);
                Assert.Equal(y, Game.fighter.PositionY);
                r.Press(Keys.Space);

                // The menu: W resumes, Q ends the turn; the CPU plays its turn.
                r.Press(Keys.T);
                Assert.Equal(Game.Scene.Menu, Game.scene);
                r.Press(Keys.W, Keys.T, Keys.Q);
                r.Until(() => Game.turn_num == 3 && Game.scene == Game.Scene.PLAYER_TURN);
                Assert.Contains(Game.tilestate, t => t.Faction == 2 || (t.Faction == 4 && t.Paneltype != 1));

                // Exit confirm: E stays.
                r.Press(Keys.T, Keys.E, Keys.E);
                Assert.Equal(Game.Scene.PLAYER_TURN, Game.scene);

                // The last turn: the score decides, and the result adds EXP and saves.
                Game.turn_num = 49;
                r.Press(Keys.T, Keys.Q);
                r.Until(() => Game.scene == Game.Scene.Win || Game.scene == Game.Scene.Lose || Game.scene == Game.Scene.Draw);
                r.Press(Keys.E);
                Assert.False(r.Get<bool>("gamemode_selected"));
                Assert.True(r.Get<int>("gamedate.EXP") >= 10);
                Assert.Equal("saved", r.Get<string>("dataStatus"));
            }
        }

        [Fact]
        public void RecordsAreSavedForTheGamerAndLoadedAtTheNextStart()
        {
            string root;
            using (GameRunner r = new GameRunner())
            {
                r.ToModeSelect();
                r.Press(Keys.Y, Keys.Right, Keys.A);
                root = r.SaveRoot;
            }
            Assert.True(File.Exists(Path.Combine(root, "userdata", "saveData.xml")));
            using (GameRunner r = new GameRunner(root))
            {
                Assert.Equal(0, Game.skillmaster.skill_line[0]);
                r.ToModeSelect();
                Assert.Equal("lorded", r.Get<string>("dataStatus"));
                Assert.Equal(1, Game.skillmaster.skill_line[0]);
                Assert.Equal(50, r.Get<int[]>("gamedate.turns")[0]);
            }
        }

        [Fact]
        public void TutorialStartsFromModeSelectLeavesByTheMenuAndEscapeQuits()
        {
            using (GameRunner r = new GameRunner())
            {
                r.ToModeSelect();
                r.Press(Keys.T);
                Assert.True(Game.tutorial.istutorial);
                r.Until(() => Game.scene == Game.Scene.PLAYER_TURN);
                Assert.Equal(0, Game.tutorial.step_num);
                Assert.Equal(0, EnemyAI.AI_num);
                // The menu's exit confirm: Q leaves to mode select.
                r.Press(Keys.T, Keys.E, Keys.Q);
                Assert.False(Game.tutorial.istutorial);
                Assert.False(r.Get<bool>("gamemode_selected"));
                bool exiting = false;
                r.Game.Exiting += (sender, e) => exiting = true;
                r.Press(Keys.Escape);
                Assert.True(exiting);
            }
        }

        [Fact]
        public void SystemLinkHostsAndWaitsWhenTrialIsOff()
        {
            Guide.IsTrialMode = false;
            try
            {
                using (GameRunner r = new GameRunner())
                {
                    r.ToModeSelect();
                    r.Press(Keys.B, Keys.A);
                    Assert.True(r.Get<bool>("Network_mode"));
                    // No session is found, so A hosts one.
                    r.Press(Keys.A);
                    Assert.NotNull(r.Get<NetworkSession>("networkSession"));
                    Assert.True(r.Get<bool>("isHost"));
                    r.Frames(3);
                    // The waiting message (message 120).
                    Assert.Equal(typeof(Game).Assembly.GetType("FighterGame.MessageTable").GetMethod("Messages").Invoke(null, new object[] { 120 }), Game.mes_string);
                    r.Press(Keys.X);
                    Assert.False(r.Get<bool>("gamemode_selected"));
                    // Y hosts a private session.
                    r.Press(Keys.B, Keys.A, Keys.Y);
                    Assert.NotNull(r.Get<NetworkSession>("networkSession"));
                }
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }
    }
}
