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
    /// What the player does, played with the keyboard on the real game, headless.
    /// </summary>
    [Collection("Game statics")]
    public class PlayTests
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
            // A file cut short keeps the default record instead of ending the game.
            File.WriteAllText(Path.Combine(root, "userdata", "saveData.xml"), "<?xml version=\"1.0\"?><GameData><set_skill><int>1</int");
            using (GameRunner r = new GameRunner(root))
            {
                r.ToModeSelect();
                Assert.Equal("lorded", r.Get<string>("dataStatus"));
                Assert.Equal(0, Game.skillmaster.skill_line[0]);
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

        // Trial off by the test's own call; sessions listed in a folder of this test's own.
        static void NetworkPlay(System.Action<GameRunner> play)
        {
            Guide.IsTrialMode = false;
            System.Environment.SetEnvironmentVariable("XNA_SYSTEMLINK_DIR", Path.Combine(Path.GetTempPath(), "fighter-tests", System.Guid.NewGuid().ToString("N")));
            try
            {
                using (GameRunner r = new GameRunner())
                {
                    r.ToModeSelect();
                    r.Press(Keys.B, Keys.A);
                    Assert.True(r.Get<bool>("Network_mode"));
                    play(r);
                }
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }

        [Fact]
        public void SystemLinkGameHostsAndAnotherConsoleJoinsAndPlaysACard()
        {
            NetworkPlay(r =>
            {
                // No session is found, so A hosts one and waits (message 120).
                r.Press(Keys.A);
                Assert.True(r.Get<bool>("isHost"));
                r.Frames(3);
                Assert.Equal(typeof(Game).Assembly.GetType("FighterGame.MessageTable").GetMethod("Messages").Invoke(null, new object[] { 120 }), Game.mes_string);

                // The other console finds the game's session and joins.
                NetworkSession other;
                using (AvailableNetworkSessionCollection found = NetworkSession.Find(NetworkSessionType.SystemLink, 1, null))
                    other = NetworkSession.Join(Assert.Single(found));
                using (other)
                {
                    LocalNetworkGamer me = other.LocalGamers[0];
                    PacketReader reader = new PacketReader();
                    NetworkGamer sender;
                    // The game's start packet: who moves first (1: the host).
                    r.Until(() => me.IsDataAvailable);
                    other.Update();
                    Assert.Equal(4, me.ReceiveData(reader, out sender));
                    int atacker = reader.ReadInt32();
                    Assert.Same(other.RemoteGamers[0], sender);
                    Assert.False(sender.IsLocal);
                    Assert.Equal(r.Get<int>("atacker"), atacker);
                    Assert.Equal(me.Gamertag, r.Get<NetworkSession>("networkSession").RemoteGamers[0].Gamertag);
                    if (atacker == 1)
                    {
                        r.Until(() => Game.scene == Game.Scene.PLAYER_TURN);
                        r.Press(Keys.T, Keys.Q);
                    }
                    r.Until(() => Game.scene == Game.Scene.ENEMY_TURN);

                    // The other's turn, as the game packs it: action + 100 * mirrored tile + 10000 * card.
                    int turn = Game.turn_num;
                    PacketWriter writer = new PacketWriter();
                    void Send(int actions)
                    {
                        writer.Write(Microsoft.Xna.Framework.Vector3.Zero);
                        writer.Write(actions);
                        me.SendData(writer, SendDataOptions.ReliableInOrder);
                    }
                    // A supply draw (1000) from its trade tile 71 (odd column: sent as 91 - 71) uses
                    // up the game's trade tile 19.
                    Assert.True(Game.tilestate[19].Istrade);
                    Send(turn - 1 + 100 * 20 + 10000 * 1000);
                    r.Until(() => !Game.tilestate[19].Istrade);
                    // A card dropped on its own tile 36 (even column: sent as 90 - 36) lands on tile
                    // 53; then its turn ends and the game takes its own.
                    Assert.Equal(0, Game.tilestate[53].Paneltype);
                    Send(turn - 1 + 100 * 54 + 10000 * 101);
                    Send(turn);
                    r.Until(() => Game.scene == Game.Scene.PLAYER_TURN);
                    Assert.Equal(1, Game.tilestate[53].Paneltype);
                    Assert.Equal(turn + 1, Game.turn_num);
                }
                // The other console has left: the game goes back to mode select.
                r.Until(() => !r.Get<bool>("gamemode_selected"));

                // Y hosts a private session: its one free seat is for an invite, so it is not listed.
                r.Press(Keys.B, Keys.A, Keys.Y);
                Assert.NotNull(r.Get<NetworkSession>("networkSession"));
                Assert.Empty(NetworkSession.Find(NetworkSessionType.SystemLink, 1, null));
            });
        }

        [Fact]
        public void SystemLinkGameFindsAndJoinsAnotherConsolesSession()
        {
            NetworkPlay(r =>
            {
                using (NetworkSession other = NetworkSession.Create(NetworkSessionType.SystemLink, 1, 2))
                {
                    // The other console runs on its own: when the game joins, it says the game moves
                    // first (2). The game waits for that inside the frame that sees the host.
                    System.Threading.Tasks.Task host = System.Threading.Tasks.Task.Run(() =>
                    {
                        for (int i = 0; i < 3000 && other.RemoteGamers.Count == 0; i++)
                        {
                            other.Update();
                            System.Threading.Thread.Sleep(10);
                        }
                        PacketWriter start = new PacketWriter();
                        start.Write(2);
                        other.LocalGamers[0].SendData(start, SendDataOptions.ReliableInOrder);
                    });
                    r.Press(Keys.A);
                    host.Wait();
                    NetworkSession joined = r.Get<NetworkSession>("networkSession");
                    Assert.False(joined.IsHost);
                    Assert.Equal(other.LocalGamers[0].Gamertag, joined.RemoteGamers[0].Gamertag);
                    r.Until(() => Game.scene == Game.Scene.PLAYER_TURN);

                    // The game's turn packets reach the host from the game's gamer.
                    LocalNetworkGamer me = other.LocalGamers[0];
                    r.Until(() => me.IsDataAvailable);
                    PacketReader reader = new PacketReader();
                    NetworkGamer sender;
                    Assert.Equal(16, me.ReceiveData(reader, out sender));
                    Assert.Same(other.RemoteGamers[0], sender);
                    reader.ReadVector3();
                    Assert.Equal(Game.turn_num - 1, reader.ReadInt32() % 100);
                }
                // The host has gone: the session ends and the game goes back to mode select.
                r.Until(() => !r.Get<bool>("gamemode_selected"));
            });
        }

        [Fact]
        public void SystemLinkGameWaitingForTheFirstMoverSeesTheHostLeave()
        {
            NetworkPlay(r =>
            {
                bool rescued = false;
                using (System.Threading.ManualResetEventSlim pressed = new System.Threading.ManualResetEventSlim())
                using (NetworkSession other = NetworkSession.Create(NetworkSessionType.SystemLink, 1, 2))
                {
                    // The other console leaves once the game, having seen it, waits for its start
                    // packet; a game that never heard of it would wait for good, so after 20 s the
                    // test ends the wait itself.
                    System.Threading.Tasks.Task host = System.Threading.Tasks.Task.Run(() =>
                    {
                        for (int i = 0; i < 3000; i++)
                        {
                            other.Update();
                            NetworkSession game = r.Get<NetworkSession>("networkSession");
                            if (game != null && game.RemoteGamers.Count > 0) break;
                            System.Threading.Thread.Sleep(10);
                        }
                        other.Dispose();
                        if (!pressed.Wait(20000))
                        {
                            rescued = true;
                            typeof(Game).GetField("atacker", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(r.Game, 1);
                        }
                    });
                    r.Press(Keys.A);
                    pressed.Set();
                    host.Wait();
                }
                Assert.False(rescued);
                Assert.False(r.Get<bool>("gamemode_selected"));
            });
        }
    }
}
