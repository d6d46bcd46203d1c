using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Xbox360Game1.Tests
{
    // The main menu screens, driven through the pad stand-in as a player would.
    [Collection("Game statics")]
    public class MenuTests
    {
        // Waits for the screen to finish opening, then presses the key.
        internal static void PressOnActive(GameRunner run, MenuControl menus, Keys key)
        {
            // On timeout, the failure message names the stuck screen, its state and whether the
            // Guide box is up.
            Assert.True(run.Until(() => menus.activeMenu.runningState == WindowState.Active && !Guide.IsVisible),
                menus.activeMenu.menuTitle + " " + menus.activeMenu.runningState + " guide " + Guide.IsVisible);
            run.Press(key);
        }

        // Moves to row `row` of the active screen (screens keep their last row) and accepts with A.
        internal static void Pick(GameRunner run, MenuControl menus, int row)
        {
            // Screens keep their last selected row, so each pick moves from wherever the selection
            // stands.
            MoveTo(run, menus, row);
            PressOnActive(run, menus, Keys.Enter);
        }

        static void MoveTo(GameRunner run, MenuControl menus, int row)
        {
            // A negative row, as FindIndex gives for a missing name, would loop forever below, so
            // it fails here instead.
            Assert.True(row >= 0);
            Assert.True(run.Until(() => menus.activeMenu.runningState == WindowState.Active));
            while (menus.activeMenu.selectedItem != row)
                PressOnActive(run, menus, menus.activeMenu.selectedItem > row ? Keys.I : Keys.K);
        }

        // A game at its main menu, with the gamertag's profile made and saved by the start-up load.
        internal static MenuControl ToMainMenu(GameRunner run)
        {
            // One frame lets the game load and build its components before the field is read by
            // name.
            run.Frames(1);
            MenuControl menus = run.Get<MenuControl>("menuControl");
            Assert.Same(menus.titleScreen, menus.activeMenu);
            // P leaves the title screen. The test then waits for the main menu and for profile
            // storage to settle: no pending device choice, no save request and no file listing.
            PressOnActive(run, menus, Keys.P);
            Assert.True(run.Until(() => menus.activeMenu == menus.menuMain && profile.devicePending == 0 && !profile.saveRequest && !profile.filesRequest));
            return menus;
        }

        static string Saved(GameRunner run, string name)
        {
            // Profiles are .sav files named after the profile, in the game's own folder under the
            // runner's save root.
            return Path.Combine(run.SaveRoot, "Delta Energy", name + ".sav");
        }

        static profile.playerProfile Read(string file)
        {
            // Deserializes the file as XML of profile.playerProfile, so a field missing from the
            // file shows its default.
            using (Stream stream = File.OpenRead(file))
                return (profile.playerProfile)new XmlSerializer(typeof(profile.playerProfile)).Deserialize(stream);
        }

        [Fact]
        public void StartFromTitleReachesMainMenuAndSavesGamertagProfile()
        {
            using (GameRunner run = new GameRunner())
            {
                MenuControl menus = ToMainMenu(run);
                // The start-up load is expected to have written a profile named after the
                // gamertag.
                Assert.True(File.Exists(Saved(run, profile.gamer.Gamertag)));
                Assert.True(run.Until(() => menus.activeMenu.runningState == WindowState.Active));
                // Row 0 of the main menu opens menuOptions, the mission selection, while menus
                // keep running.
                Pick(run, menus, 0);
                Assert.Same(menus.menuOptions, menus.activeMenu);
                Assert.True(menus.menusRunning);
            }
        }
    
        [Fact]
        public void NormalMappingEffectHasItsCubeMapsFromTheStart()
        {
            using (GameRunner run = new GameRunner())
            {
                run.Frames(1);
                Effect effect = run.Get<Effect>("baseEffect");
                // Both cube maps should already be bound after the first frame, before any mission
                // is drawn.
                Assert.NotNull(effect.Parameters["NormalizeCubeTexture"].GetValueTextureCube());
                Assert.NotNull(effect.Parameters["reflectionCubeTexture"].GetValueTextureCube());
            }
        }

        [Fact]
        public void ProfileCreateLoadAndDeleteKeepSavFiles()
        {
            using (GameRunner run = new GameRunner())
            {
                MenuControl menus = ToMainMenu(run);
                string gamertag = profile.gamer.Gamertag;
                Pick(run, menus, 1);                            // My Profiles
                Pick(run, menus, 0);                            // Create: the keyboard box opens
                Assert.True(run.Until(() => Guide.IsVisible));
                // Typed into the on-screen keyboard box. Enter confirms, and Ace is then expected
                // saved, made current, and the main menu shown.
                run.Type("Ace");
                run.Press(Keys.Enter);
                Assert.True(run.Until(() => File.Exists(Saved(run, "Ace")) && profile.devicePending == 0));
                Assert.Equal("Ace", profile.currentProfile.filename);
                Assert.Same(menus.menuMain, menus.activeMenu);

                Pick(run, menus, 1);                            // My Profiles
                Pick(run, menus, 1);                            // Load: the list of .sav names
                Assert.Same(menus.loadMenu, menus.activeMenu);
                // The load list holds the saved names. Picking the gamertag makes that profile
                // current again.
                Pick(run, menus, menus.loadMenu.itemList.FindIndex(item => item.itemText == gamertag));
                Assert.True(run.Until(() => menus.activeMenu == menus.menuMain && profile.devicePending == 0));
                Assert.Equal(gamertag, profile.currentProfile.filename);

                Pick(run, menus, 1);                            // My Profiles
                Pick(run, menus, 1);                            // Load
                MoveTo(run, menus, menus.loadMenu.itemList.FindIndex(item => item.itemText == "Ace"));
                PressOnActive(run, menus, Keys.Y);              // delete: the box asks Yes / No
                Assert.True(Guide.IsVisible);
                // D1 answers the box's first button. Only Ace's file should go, and the gamertag's
                // file must stay.
                run.Press(Keys.D1);
                Assert.True(run.Until(() => !File.Exists(Saved(run, "Ace")) && profile.devicePending == 0));
                Assert.True(File.Exists(Saved(run, gamertag)));
            }
        }
    
        [Fact]
        public void OptionsAreCommittedIntoTheSavedProfile()
        {
            using (GameRunner run = new GameRunner())
            {
                MenuControl menus = ToMainMenu(run);
                Pick(run, menus, 4);                            // Options
                Pick(run, menus, 0);                            // Game Play
                MoveTo(run, menus, 5);                          // Difficulty: Easy -> Hard
                // Two L presses step the difficulty twice, giving the 2 checked in the saved
                // profile.
                PressOnActive(run, menus, Keys.L);
                PressOnActive(run, menus, Keys.L);
                Pick(run, menus, 6);                            // Options Menu
                Pick(run, menus, 1);                            // Interface
                PressOnActive(run, menus, Keys.L);              // HUD Panel: On -> Off
                PressOnActive(run, menus, Keys.Back);
                Pick(run, menus, 2);                            // Storage Device: chosen again at once
                // The storage device choice is complete once its entry shows free space.
                Assert.True(run.Until(() => menus.gameOptions.itemList[2].itemCampaign.Contains("MegaBytes Free")));
                PressOnActive(run, menus, Keys.Back);
                Pick(run, menus, 1);                            // My Profiles
                Pick(run, menus, 2);                            // Save
                string file = Saved(run, profile.gamer.Gamertag);
                Assert.True(run.Until(() => profile.devicePending == 0 && !profile.saveRequest && menus.activeMenu == menus.menuMain));
                profile.playerProfile saved = Read(file);
                // The difficulty and HUD values come from the presses above. Music is left
                // untouched and is expected to be saved as 0.
                Assert.Equal(2, saved.difficulty);
                Assert.Equal(1, saved.hudPanel);
                Assert.Equal(0, saved.music);
            }
        }

        [Fact]
        public void SongsPlayInTurnAndMusicOffStopsThem()
        {
            using (GameRunner run = new GameRunner())
            {
                MenuControl menus = ToMainMenu(run);
                MusicPlayer player = run.Get<MusicPlayer>("theAudio");
                // playing is the index of the current song, -1 when none. The wait sees it move on
                // to a different song while MediaPlayer plays.
                int first = player.playing;
                Assert.NotEqual(-1, first);
                Assert.True(run.Until(() => player.playing != first && player.playing != -1 && MediaPlayer.State == MediaState.Playing));
                Pick(run, menus, 4);                            // Options
                Pick(run, menus, 1);                            // Interface
                MoveTo(run, menus, 2);                          // Music: On -> Off
                PressOnActive(run, menus, Keys.L);
                // Turning music off should stop MediaPlayer at once, and the long wait shows no
                // next song starts on its own.
                Assert.Equal(MediaState.Stopped, MediaPlayer.State);
                run.Until(() => false, 3);                      // longer than a song
                Assert.Equal(MediaState.Stopped, MediaPlayer.State);
            }
        }

        [Fact]
        public void ViewControlsWarRecordAndExitScreens()
        {
            using (GameRunner run = new GameRunner())
            {
                MenuControl menus = ToMainMenu(run);
                Pick(run, menus, 3);                            // View Controls
                Assert.Same(menus.controlHelp2, menus.activeMenu);
                PressOnActive(run, menus, Keys.Back);
                Assert.Same(menus.menuMain, menus.activeMenu);

                Pick(run, menus, 0);                            // Mission Selection opens War Record
                PressOnActive(run, menus, Keys.Back);
                Pick(run, menus, 2);                            // War Record
                // War Record shows its data through showData until B clears it.
                Assert.True(run.Get<bool>("showData"));
                run.Press(Keys.Back);
                Assert.True(run.Until(() => !run.Get<bool>("showData")));

                Pick(run, menus, 5);                            // Exit?
                Assert.Same(menus.finalizeMenu, menus.activeMenu);
                Pick(run, menus, 0);                            // No
                Assert.Same(menus.menuMain, menus.activeMenu);
                // No keeps the game running; Yes after it sets Exiting.
                Assert.False(run.Exiting);
                Pick(run, menus, 5);
                Pick(run, menus, 1);                            // Yes
                Assert.True(run.Until(() => run.Exiting));
            }
        }

        // An entry naming a preview image that is not there: its screen fails to draw, and the
        // menus' sprite batch is still open for the screens after it and for its own end.
        [Fact]
        public void MenusStillDrawWhenAScreenFailsToDraw()
        {
            using (GameRunner run = new GameRunner())
            {
                MenuControl menus = ToMainMenu(run);
                MenuWindow.MenuItem item = menus.menuMain.itemList[0];
                // The edited item is stored back into the list so the menu draws it with a preview
                // image that does not exist.
                item.itemTexture = new[] { "missing" };
                menus.menuMain.itemList[0] = item;

                // The whole menu draw must not throw, even though one screen's draw fails.
                Assert.Null(Record.Exception(() => menus.Draw()));
            }
        }

        // The floor edited for the second campaign's second mission is stored into that mission
        // and saved to the campaign's file.
        [Fact]
        public void SaveTerrainStoresTheFloorInTheSelectedMission()
        {
            using (GameRunner run = new GameRunner())
            {
                run.Frames(1);
                MenuControl menus = run.Get<MenuControl>("menuControl");
                string file = Path.Combine(System.AppContext.BaseDirectory, "Content", "DataTest", "myfile2.xml");
                // The shipped campaign file is read first and written back in finally, because
                // SaveTerrain overwrites it.
                byte[] shipped = File.ReadAllBytes(file);
                try
                {
                    // Campaign row 1, mission 1 (the second campaign's second mission) is selected
                    // before GetTerrain loads its floor.
                    menus.menuOptions.selectedItem = 1;
                    MenuWindow.MenuItem campaign = menus.menuOptions.itemList[1];
                    campaign.itemSelectionIndex = 1;
                    menus.menuOptions.itemList[1] = campaign;
                    menus.GetTerrain();
                    menus.ourFloorPlan[0, 0] = 99;              // the floor's last row, flipped
                    menus.SaveTerrain();

                    List<MenuControl.missionLevel> saved;
                    using (Stream stream = File.OpenRead(file))
                        saved = (List<MenuControl.missionLevel>)new XmlSerializer(typeof(List<MenuControl.missionLevel>)).Deserialize(stream);
                    // Index [0, 0] of the plan is stored in the last row of the mission's floor.
                    // Mission 1 should hold 99 there, and mission 0 must not.
                    Assert.Equal(99, saved[1].floor[saved[1].floor.Length - 1][0]);
                    Assert.NotEqual(99, saved[0].floor[saved[0].floor.Length - 1][0]);
                }
                finally
                {
                    File.WriteAllBytes(file, shipped);
                }
            }
        }

        [Fact]
        public void ExceptionGameShowsTheErrorThroughTheMessageBox()
        {
            // GameRunner can start a different game: here, one that is handed an exception to
            // show.
            using (GameRunner run = new GameRunner(() => new ExceptionGame(new System.InvalidOperationException("boom"))))
            {
                Assert.True(run.Until(() => Guide.IsVisible));
                run.Press(Keys.D2);                             // View Error Details
                // Read from the running game instance, not the default Game1 the other tests use.
                Assert.True(GameRunner.Get<bool>(run.Running, "displayException"));
                Assert.False(run.Exiting);
                run.Press(Keys.Back);                           // B
                // B closes the error details and the game exits.
                Assert.True(run.Exiting);
            }
        }
    }
}
