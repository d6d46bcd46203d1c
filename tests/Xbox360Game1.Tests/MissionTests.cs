/*
 * End-to-end mission tests. Each runs the game under GameRunner, goes through the title, the main
 * menu and Mission Selection into a level, and dismisses the briefing. Each then either drives the
 * player's tank with keys or sets game state directly, and checks the result. Private fields of
 * the game are read by name through GameRunner.Get and reflection, so a renamed field fails these
 * tests at run time rather than at build time. Physics and objective handling run on the game's
 * own threads, so checks poll with run.Until rather than asserting after a fixed frame count.
 * Tests that write Content/DataTest files or change statics such as OurContent.missionType or
 * Guide.IsTrialMode put them back in finally blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Innovation;
using Xunit;

namespace Xbox360Game1.Tests
{
    // A mission from the Mission Selection, played through the game's own input, physics thread and
    // objective handlers.
    [Collection("Game statics")]
    public class MissionTests
    {
        static MenuControl Menus(GameRunner run)
        {
            return run.Get<MenuControl>("menuControl");
        }

        static bool Flag(GameRunner run, string name)
        {
            // Reads a boolean field of the mission state object by name, such as hasMissionBegun,
            // endGame or success.
            return GameRunner.Get<bool>(run.Get<object>("missionData"), name);
        }

        static int Objective(GameRunner run, string name)
        {
            // obs is read as a field of the mission state, but its counters are read as
            // properties. A missing name fails with a null reference rather than a clear
            // assertion.
            object obs = GameRunner.Get<object>(run.Get<object>("missionData"), "obs");
            return (int)obs.GetType().GetProperty(name).GetValue(obs);
        }

        static Tank PlayerTank(GameRunner run)
        {
            // tankIndex indexes the tanks array to give the player's own tank.
            return run.Get<Tank[]>("tanks")[run.Get<int>("tankIndex")];
        }

        static void PressOnActive(GameRunner run, MenuControl menus, Keys key)
        {
            // Unlike the menu tests' helper, this one does not wait for the Guide box to close.
            Assert.True(run.Until(() => menus.activeMenu.runningState == WindowState.Active));
            run.Press(key);
        }

        // Title, main menu, Mission Selection, the selected mission (its level record given to
        // level first, when given); then the briefing.
        static void StartMission(GameRunner run, System.Func<MenuControl.missionLevel, MenuControl.missionLevel> level = null)
        {
            run.Frames(1);
            MenuControl menus = Menus(run);
            PressOnActive(run, menus, Keys.P);
            PressOnActive(run, menus, Keys.Enter);
            Assert.Same(menus.menuOptions, menus.activeMenu);
            if (level != null)
            {
                // ourLevels is indexed by campaign row, then by mission index. Replacing the entry
                // before Enter makes the mission load the changed record.
                List<MenuControl.missionLevel> levels = menus.ourLevels[menus.menuOptions.selectedItem];
                int mission = menus.menuOptions.itemList[menus.menuOptions.selectedItem].itemSelectionIndex;
                levels[mission] = level(levels[mission]);
            }
            PressOnActive(run, menus, Keys.Enter);
            PlayAfterBriefing(run);
        }

        // The loaded mission waits under its briefing until B closes it.
        static void PlayAfterBriefing(GameRunner run)
        {
            MenuControl menus = Menus(run);
            // The menus stop running once the level has loaded. The 20 frames after that show the
            // mission does not begin until B is pressed.
            Assert.True(run.Until(() => !menus.menusRunning, 300));
            run.Frames(20);
            Assert.False(Flag(run, "hasMissionBegun"));
            // B closes the briefing, and hasMissionBegun should then be set.
            run.Press(Keys.Back);
            Assert.True(run.Until(() => Flag(run, "hasMissionBegun")));
        }

        // B, held two frames so the menus that follow do not take it too, once the debriefing's
        // window is open (pressed again if the physics thread was still building it).
        static void CloseDebriefing(GameRunner run)
        {
            MenuControl menus = Menus(run);
            // B is pressed on every poll while runInterface is set, which covers a window that was
            // still being built when an earlier press came.
            Assert.True(run.Until(() => { if (Flag(run, "runInterface")) run.Press(Keys.Back, 2); return menus.menusRunning; }));
        }

        static List<GameObject> Objects(GameRunner run)
        {
            return run.Get<List<GameObject>>("ourGameObjects");
        }

        // Enemy structures counted as objectives: team 0, destructible, a description without ! or ?.
        static bool IsTarget(GameObject o)
        {
            // Team 0 and a positive maxDamage keep out friendly and indestructible objects. A ! or
            // ? in the description marks items such as the "Missiles!" pickup.
            return o.tankOverallStatus.team == 0 && o.theBullet != null && o.theBullet.maxDamage > 0 &&
                o.theBullet.description.Length > 1 && !o.theBullet.description.Contains("!") && !o.theBullet.description.Contains("?");
        }

        [Fact]
        public void LeftStickDrivesThePlayersTankOverTheTerrain()
        {
            using (GameRunner run = new GameRunner())
            {
                StartMission(run);
                Tank tank = PlayerTank(run);
                Vector3 start = tank.Position;

                // W is held until the tank has moved more than 20 units from where it started.
                run.Hold(Keys.W, () => Vector3.Distance(start, tank.Position) > 20);

                Vector3 end = tank.Position;
                Assert.True(Vector3.Distance(start, end) > 20, start + " -> " + end);
                // The tank must stay on the ground: its height above the height map should be
                // between -1 and 3.
                Assert.InRange(end.Y - run.Get<HeightMapInfo>("heightMapInfo").GetHeight(end), -1f, 3f);
            }
        }

        [Fact]
        public void MainGunShellsDestroyATargetAndItIsCounted()
        {
            using (GameRunner run = new GameRunner())
            {
                StartMission(run);
                Tank tank = PlayerTank(run);
                PhysicsActor target = Objects(run).Find(IsTarget).theBullet;
                int targets = Objective(run, "enemyTargets");
                Vector3 direction, muzzle;
                // The target is placed 15 units out along the gun's aim from the muzzle, so the
                // first shell meets it.
                tank.vectorToTarget(out direction, out muzzle, tank.Orientation.Backward);
                target.Position = tank.Position + muzzle + 15 * direction;

                run.Press(Keys.Enter);
                // The first shell should count exactly one damage.
                Assert.True(run.Until(() => target.damage == 1));
                // Up to eight more shots. Each waits for the gun to be able to fire (or for its
                // fire timer to stop), then allows 40 frames of flight.
                for (int shot = 0; shot < 8 && target.alive; shot++)
                {
                    run.Until(() => tank.tankOverallStatus.theWeapons.theMainGun.canThisTankFire || !tank.fireT.Enabled);
                    run.Press(Keys.Enter);
                    run.Frames(40);
                }

                Assert.True(run.Until(() => !target.alive));
                // The destroyed target should lower the enemy target objective by one.
                Assert.Equal(targets - 1, Objective(run, "enemyTargets"));
            }
        }

        [Fact]
        public void AnEnemyInThePlayersSightStaysVisible()
        {
            using (GameRunner run = new GameRunner())
            {
                StartMission(run);
                Tank tank = PlayerTank(run);
                Tank enemy = System.Array.Find(run.Get<Tank[]>("tanks"), t => t != null && t.tankOverallStatus.team != tank.tankOverallStatus.team && t.tankOverallStatus.team < 47);
                // Held above the player's tank, so no ground is between them; the tanks after the
                // player's in the list look at it too.
                int seen = 0;
                Assert.True(run.Until(() =>
                {
                    // The enemy is set in place on every poll so it stays above the player's tank.
                    // seen goes back to 0 on any poll it is not visible, so 20 visible polls in a
                    // row are needed.
                    enemy.Position = tank.Position + 6 * Vector3.Up;
                    seen = enemy.tankOverallStatus.isVisible ? seen + 1 : 0;
                    return seen == 20;
                }));
            }
        }

        [Fact]
        public void BGivesTheCommandedTargetToTheWholeTeam()
        {
            using (GameRunner run = new GameRunner())
            {
                StartMission(run);
                Tank tank = PlayerTank(run);
                Tank mate = System.Array.Find(run.Get<Tank[]>("tanks"), t => t != null && t != tank && t.tankOverallStatus.team == tank.tankOverallStatus.team);
                GameObject target = Objects(run).Find(IsTarget);
                target.theBullet.Position = mate.Position + 6 * Vector3.Up;      // in the teammate's sight
                // commandTarget takes the target's index in ourGameObjects. One frame of B should
                // pass it to the team, leaving the teammate's secondary target at that same index.
                tank.commandTarget = Objects(run).IndexOf(target);

                run.Press(Keys.Back, 1);
                Assert.Equal(Objects(run).IndexOf(target), mate.tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest);
            }
        }

        [Fact]
        public void AMissionWithoutTankColumnsGivesTheFirstFloorPlanTankItsTeam()
        {
            using (GameRunner run = new GameRunner())
            {
                // With num.X set to 0, the first tank from the floor plan should be the player's.
                // Its team should be tankID / 100 and not zero (ID 205 gives team 2), and it
                // should have no leader (leadIndex -1).
                StartMission(run, level => { level.num.X = 0; return level; });
                Tank first = run.Get<Tank[]>("tanks")[0];
                Assert.Same(first, PlayerTank(run));
                Assert.Equal(first.tankOverallStatus.tankID / 100, first.tankOverallStatus.team);
                Assert.NotEqual(0, first.tankOverallStatus.team);
                Assert.Equal(-1, first.leadIndex);
            }
        }

        [Fact]
        public void AFailedDrawLeavesTheSpriteBatchFreeForTheNextFrames()
        {
            using (GameRunner run = new GameRunner())
            {
                StartMission(run);
                // Without its texture the targeting reticle's draw throws between Begin and End.
                System.Reflection.FieldInfo reticle = typeof(Game1).GetField("target1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                object texture = reticle.GetValue(run.Game);
                // Set to null for one frame so that frame's draw throws, then put back for the
                // next frame.
                reticle.SetValue(run.Game, null);
                run.Frames(1);
                reticle.SetValue(run.Game, texture);
                run.Frames(1);

                SpriteBatch batch = run.Get<SpriteBatch>("spriteBatch");
                // SpriteBatch.Begin throws while a batch is still begun, so this pair only
                // succeeds if the failed frame's batch was ended.
                batch.Begin();
                batch.End();
            }
        }

        [Fact]
        public void MissilesPickupGivesMissilesAndYFiresOne()
        {
            using (GameRunner run = new GameRunner())
            {
                StartMission(run);
                Tank tank = PlayerTank(run);
                // Y with no missiles fires nothing, and the count stays 0.
                run.Press(Keys.Y);
                Assert.Equal(0, tank.tankOverallStatus.theWeapons.theMissiles);

                PhysicsActor pickup = Objects(run).Find(o => o.theBullet != null && o.theBullet.description == "Missiles!").theBullet;
                // The pickup is moved onto the tank. Holding W wakes the tank until the pickup
                // gives three missiles.
                pickup.Position = tank.Position;
                run.Hold(Keys.W, () => tank.tankOverallStatus.theWeapons.theMissiles == 3);   // driving wakes a tank that has settled
                Assert.Equal(3, tank.tankOverallStatus.theWeapons.theMissiles);

                Bullet missile = run.Get<Bullet[]>("missiles")[0];
                // parked is the missile's spot before launch. eye is the camera position the
                // launch should start from.
                Vector3 parked = missile.theBullet.Position;
                Vector3 eye = run.Get<Camera>("camera").Position;
                bool blasted = false;
                missile.theBullet.Changed += skin => blasted = true;
                // Y is held until one missile is used, taking the count from 3 to 2.
                run.Hold(Keys.Y, () => tank.tankOverallStatus.theWeapons.theMissiles < 3);
                Assert.Equal(2, tank.tankOverallStatus.theWeapons.theMissiles);
                // The missile leaves from just before the eye, and its muzzle flash starts there too,
                // not where the missile last stood.
                Assert.Contains(GameRunner.Get<Array>(GameRunner.Get<ParticleSystem>(missile, "Openfire"), "particles").Cast<object>(),
                    p => Vector3.Distance((Vector3)p.GetType().GetField("Position").GetValue(p), eye) < 10);
                // The launch arms the missile; on a slow machine the physics threads may already have set it off.
                Assert.True(missile.theBullet.PhysicsObject.CollisionSkin.alive || blasted);
                // More than 100 units from its parked spot shows the missile really left.
                Assert.True(run.Until(() => Vector3.Distance(missile.theBullet.Position, parked) > 100), parked + " -> " + missile.theBullet.Position);
            }
        }

        // Supply Run, the campaign's second mission, has helicopters.
        [Fact]
        public void UnloadedHeloAndTankStopTheirTimers()
        {
            using (GameRunner run = new GameRunner())
            {
                run.Frames(1);
                MenuControl menus = Menus(run);
                PressOnActive(run, menus, Keys.P);
                PressOnActive(run, menus, Keys.Enter);
                // Raises the first campaign's unlocked mission value to 2, so L can step the
                // selection to the second mission.
                profile.currentProfile.mission[0] = 2;
                PressOnActive(run, menus, Keys.L);
                PressOnActive(run, menus, Keys.Enter);
                PlayAfterBriefing(run);
                // The game's threads stop first, so none runs on the units being unloaded.
                ThreadManager threads = run.Get<ThreadManager>("tmgr2");
                for (int i = 0; i < threads.Count; i++)
                    threads.KillThread(i);
                List<Timer3> timers = new List<Timer3>();
                // For the first helicopter and the first tank, both timers are captured before
                // Unload. UpdateStatesT must be running beforehand, so the check afterwards shows
                // Unload stopped them.
                foreach (GameObject unit in new GameObject[] { run.Get<Helo[]>("helos")[0], run.Get<Tank[]>("tanks")[0] })
                {
                    timers.Add(GameRunner.Get<Timer3>(unit, "particlesT"));
                    timers.Add(GameRunner.Get<Timer3>(unit, "UpdateStatesT"));
                    Assert.True(timers[timers.Count - 1].Enabled);
                    unit.Unload();
                }
                Assert.All(timers, t => Assert.False(t.Enabled));
            }
        }

        // A wreck's fire dies down to nothing, and its draw leaves the device as it found it.
        [Fact]
        public void FireEmitterShrinksToNothingAndSetsDrawStatesBack()
        {
            using (GameRunner run = new GameRunner())
            {
                run.Frames(1);
                Vector3[] locations = new Vector3[4];
                // Four emitter locations. 800 updates are enough for its scale to reach exactly 0.
                FireEmitterBase fire = new FireEmitterBase(run.Game, 4, ref locations, Vector3.Zero, Color.Red);
                run.Game.Components.Add(fire);
                for (int i = 0; i < 800; i++)
                    fire.Update(new GameTime());
                Assert.Equal(0f, fire.myScale);

                fire.Draw(new GameTime());
                // After Draw, the device must hold the built-in opaque blend state and default
                // depth state objects again.
                Assert.Same(BlendState.Opaque, run.Game.GraphicsDevice.BlendState);
                Assert.Same(DepthStencilState.Default, run.Game.GraphicsDevice.DepthStencilState);
            }
        }

        [Fact]
        public void DestroyingAllObjectivesWinsUnlocksTheNextMissionAndSaves()
        {
            using (GameRunner run = new GameRunner())
            {
                StartMission(run);
                MenuControl menus = Menus(run);
                int campaign = menus.menuOptions.selectedItem;
                int mission = menus.menuOptions.itemList[campaign].itemSelectionIndex;
                // The campaign's unlocked mission value before the win; the win should raise it by
                // one.
                int unlocked = profile.currentProfile.mission[campaign];
                int team = PlayerTank(run).tankOverallStatus.team;
                // An enemy tank that touches the idle defence unit takes it to its side; the win
                // still follows.
                Tank[] tanks = run.Get<Tank[]>("tanks");
                // The tank on team 47 is the idle defence unit. An enemy is any other team below
                // 47 that is not the player's.
                Tank defence = System.Array.Find(tanks, t => t != null && t.tankOverallStatus.team == 47);
                Tank enemy = System.Array.Find(tanks, t => t != null && t.tankOverallStatus.team != team && t.tankOverallStatus.team < 47);
                // The enemy is put beside the defence unit on every poll until the defence unit
                // takes the enemy's team.
                Assert.True(run.Until(() => { enemy.Position = defence.Position + new Vector3(2, 0.5f, 0); return defence.tankOverallStatus.team == enemy.tankOverallStatus.team; }));
                // Every non-player tank gets damageTotal 3 and every target gets its full
                // maxDamage, leaving no objective standing.
                foreach (GameObject o in Objects(run))
                {
                    if (o is Tank && o.tankOverallStatus.team != team)
                        o.tankOverallStatus.theDamage.damageTotal = 3;
                    else if (IsTarget(o))
                        o.theBullet.addDamage(o.theBullet.maxDamage);
                }

                Assert.True(run.Until(() => Flag(run, "endGame")));
                Assert.True(Flag(run, "success"));
                CloseDebriefing(run);
                Assert.True(run.Until(() => menus.menusRunning && menus.activeMenu == menus.menuOptions));
                // A win should select the next mission, raise the unlocked value and, once the
                // profile is saved, leave a .sav file.
                Assert.Equal(mission + 1, menus.menuOptions.itemList[campaign].itemSelectionIndex);
                Assert.Equal(unlocked + 1, profile.currentProfile.mission[campaign]);
                Assert.True(run.Until(() => Directory.GetFiles(run.SaveRoot, "*.sav", SearchOption.AllDirectories).Length > 0));
            }
        }

        [Fact]
        public void LosingAllFriendlyTanksFailsAndRestartsTheMission()
        {
            using (GameRunner run = new GameRunner())
            {
                StartMission(run);
                MenuControl menus = Menus(run);
                int team = PlayerTank(run).tankOverallStatus.team;
                // All of the player's team get damageTotal 3, which should end the mission as a
                // failure.
                foreach (Tank tank in run.Get<Tank[]>("tanks"))
                    if (tank != null && tank.tankOverallStatus.team == team)
                        tank.tankOverallStatus.theDamage.damageTotal = 3;

                Assert.True(run.Until(() => Flag(run, "endGame")));
                Assert.False(Flag(run, "success"));
                CloseDebriefing(run);
                // A loss returns to the briefing screen of the same mission. Played again, its
                // friendly count is 2 and endGame is clear.
                Assert.True(run.Until(() => menus.menusRunning && menus.activeMenu == menus.starting));
                PlayAfterBriefing(run);
                Assert.Equal(2, Objective(run, "friendlyUnits"));
                Assert.False(Flag(run, "endGame"));
            }
        }

        [Fact]
        public void PauseMenuResumesRestatesShowsControlsResetsAndLeaves()
        {
            using (GameRunner run = new GameRunner())
            {
                StartMission(run);
                MenuControl menus = Menus(run);

                // P opens the pause menu. Enter on its first row resumes and closes the menus.
                run.Press(Keys.P);
                Assert.Same(menus.pauseMenu, menus.activeMenu);
                PressOnActive(run, menus, Keys.Enter);
                Assert.False(menus.menusRunning);

                run.Press(Keys.P);
                // K, then Enter, shows the mission data through showData until B clears it.
                PressOnActive(run, menus, Keys.K);
                run.Press(Keys.Enter);
                Assert.True(run.Get<bool>("showData"));
                run.Press(Keys.Back);
                Assert.True(run.Until(() => !run.Get<bool>("showData")));

                // Two more K presses reach the controls help. B returns to the pause menu.
                PressOnActive(run, menus, Keys.K);
                run.Press(Keys.K);
                run.Press(Keys.Enter);
                Assert.Same(menus.controlHelp, menus.activeMenu);
                PressOnActive(run, menus, Keys.Back);
                Assert.Same(menus.pauseMenu, menus.activeMenu);

                PressOnActive(run, menus, Keys.I);
                run.Press(Keys.Enter);
                Assert.Same(menus.starting, menus.activeMenu);
                PlayAfterBriefing(run);

                // After the restart, K, K, Enter, then K, Enter leaves the mission for Mission
                // Selection.
                run.Press(Keys.P);
                PressOnActive(run, menus, Keys.K);
                run.Press(Keys.K);
                run.Press(Keys.Enter);
                PressOnActive(run, menus, Keys.K);
                run.Press(Keys.Enter);
                Assert.Same(menus.menuOptions, menus.activeMenu);
            }
        }

        // DrawTerrain sends the whole strip the terrain's index buffer holds.
        [Fact]
        public void DrawTerrainDrawsTheWholeTerrainStrip()
        {
            using (GameRunner run = new GameRunner())
            {
                StartMission(run);
                TerrainMap terrain = run.Get<TerrainMap>("ourTerrain");
                GraphicsDevice device = run.Game.GraphicsDevice;
                // PrimitiveCount is read before and after, so only this draw's triangles are
                // counted.
                long drawn = device.Metrics.PrimitiveCount;

                terrain.DrawTerrain(Matrix.Identity);

                // A strip of n indices gives n - 2 triangles: 10 indices draw 8.
                Assert.Equal(GameRunner.Get<IndexBuffer>(terrain, "terrainIndexBuffer").IndexCount - 2, device.Metrics.PrimitiveCount - drawn);
            }
        }

        // The debriefing of a won mission, with abandoned units a primary objective and then a
        // secondary one: 1 of 3 survived, and 1 was activated.
        [Fact]
        public void DebriefingCountsAbandonedSurvivorsAndItsPointsAddUpToTheTotal()
        {
            using (GameRunner run = new GameRunner())
            {
                run.Frames(1);
                object data = run.Get<object>("missionData");
                // The counters are set on the obs value, which is then stored back into the
                // mission state before EndGame reads it.
                FieldInfo obsField = data.GetType().GetField("obs");
                object obs = obsField.GetValue(data);
                // numAbandoned1 of 1 and numAbandoned2 of 3 should read in the debriefing as "1 of
                // 3" abandoned units surviving.
                foreach (KeyValuePair<string, int> count in new Dictionary<string, int> { { "friendlyUnits1", 2 }, { "friendlyUnits2", 2 }, { "numAbandoned1", 1 }, { "numAbandoned2", 3 } })
                    obs.GetType().GetField(count.Key).SetValue(obs, count.Value);
                obsField.SetValue(data, obs);
                // profile.numTanks is set to 1 for the debriefing.
                profile.numTanks = 1;
                try
                {
                    foreach (string missionType in new[] { "all", "abandoned" })
                    {
                        OurContent.missionType = missionType;
                        // EndGame(0, 0) builds the debriefing list for each mission type in turn.
                        data.GetType().GetMethod("EndGame").Invoke(data, new object[] { 0, 0 });
                        List<string> lines = new List<string>();
                        int listed = 0;
                        foreach (object line in GameRunner.Get<IEnumerable>(data, "theList"))
                        {
                            string text = GameRunner.Get<string>(line, "text1"), points = GameRunner.Get<string>(line, "text2");
                            lines.Add(text);
                            // Only lines ending in " pts." are summed. The total line must match
                            // that sum: 100 and 50 pts. give Total Mission Score: 150.
                            if (points.EndsWith(" pts."))
                                listed += int.Parse(points.Replace(" pts.", ""));
                        }

                        Assert.Contains("Total Mission Score: " + listed, lines);
                        if (missionType == "all")
                            Assert.Contains("1 of 3 Abandoned units survived.", lines);
                    }
                }
                finally
                {
                    // Puts the mission type back for the tests that follow.
                    OurContent.missionType = "";
                }
            }
        }

        [Fact]
        public void MissionRecordIsWritten()
        {
            using (GameRunner run = new GameRunner())
            {
                run.Frames(1);
                object data = run.Get<object>("missionData");
                string record = Path.Combine(System.AppContext.BaseDirectory, "Content", "DataTest", "record.xml");
                try
                {
                    // Save writes record.xml under Content/DataTest, which is deleted afterwards.
                    // A fresh mission should record friendlyUnits1 as 0.
                    data.GetType().GetMethod("Save").Invoke(data, null);
                    Assert.Contains("<friendlyUnits1>0</friendlyUnits1>", File.ReadAllText(record));
                }
                finally
                {
                    File.Delete(record);
                }
            }
        }

        [Fact]
        public void TrialKeepsMissionsPastTheThirdLocked()
        {
            using (GameRunner run = new GameRunner())
            {
                try
                {
                    run.Frames(1);
                    MenuControl menus = Menus(run);
                    PressOnActive(run, menus, Keys.P);
                    PressOnActive(run, menus, Keys.Enter);
                    // The second campaign is reached, so only the trial can hold its mission back.
                    profile.currentProfile.campaign = 1;
                    profile.currentProfile.mission[1] = 1;
                    // K selects the second campaign row.
                    PressOnActive(run, menus, Keys.K);
                    Assert.Equal(1, menus.menuOptions.selectedItem);

                    // In trial mode, Enter stays on Mission Selection. With trial mode off, the
                    // same press opens the briefing.
                    run.Press(Keys.Enter);
                    Assert.Same(menus.menuOptions, menus.activeMenu);

                    Guide.IsTrialMode = false;
                    run.Press(Keys.Enter);
                    Assert.Same(menus.starting, menus.activeMenu);
                }
                finally
                {
                    // Trial mode is set back to true for the tests that run after this one.
                    Guide.IsTrialMode = true;
                }
            }
        }
    }
}
