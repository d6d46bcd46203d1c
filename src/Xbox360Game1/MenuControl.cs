/*
 * Builds and drives the game's menus. The constructor loads textures, creates the MenuWindow
 * fields, wires each row to the window it opens, and fills the mission selection menu from
 * campaign XML files in the content folder's DataTest directory. The caller runs MenuInput each
 * frame: it updates the listed windows, picks and signs in the controlling gamepad, and passes pad
 * input to the active window. When that window hands back one of several windows built with no
 * font, title or image, menusRunning drops to false and the game takes over. Sign-in, sign-out and
 * storage availability live in the shared profile state, and signin, loadProfiles and the sign-out
 * handler keep the menus' dead flags and titles matched to it. GetTerrain and SaveTerrain move the
 * selected mission's floor grid to and from ourFloorPlan, and Save writes the campaign back to
 * XML.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;
using System.Xml.Serialization;

namespace Xbox360Game1
{
    public class MenuControl
    {
        /// <summary>
        /// One list of missions per campaign, indexed the same way as ourDescriptions and as the
        /// campaign rows at the top of menuOptions; Load fills each entry from that campaign's XML
        /// file.
        /// </summary>
        public List<missionLevel>[] ourLevels;
        public List<descriptions> ourDescriptions;

        /// <summary>
        /// Campaign entry read from campaigns.xml; filename names the per-campaign XML file,
        /// campaign is the row text in the mission menu, and description is passed as that row's
        /// campaign image argument.
        /// </summary>
        public struct descriptions
        {
            public string filename;
            public string campaign;
            public string description;
        }

        /// <summary>
        /// One mission as stored in a campaign XML file and read back with XmlSerializer.
        /// Deserialization starts from the struct's zeroed default, not the constructor below, so a
        /// field missing from the file ends up null or zero rather than getting the defaults set
        /// there.
        /// </summary>
        public struct missionLevel
        {
            public string descrip;
            public string itemText, itemList;
            public Vector3 position;
            /// <summary>
            /// Tile grid as rows of columns; GetTerrain takes floor[0].Length as the width, so
            /// there must be a first row and every row must be at least that long.
            /// </summary>
            public int[][] floor;
            public string missionName;
            public Vector3 num;
            public string ourImage;
            public string skybox;
            public Vector3 sunPosition;
            public Vector3 sunColor;
            public string t1, t2, t3, t4;
            public string b1, b2, b3, b4;
            public float tileSizeMod;
            public float waterHeight;
            public int isBillboard;
            public string missionType, missionType2;
            public float groundWeight;

            /// <summary>
            /// Builds a level in code from a grid, item text, position and image; every other field
            /// gets a fixed starting value, such as the same terrain texture name in all four t
            /// slots and scale factors of 1.
            /// </summary>
            public missionLevel(int[][] fp, string item, Vector3 pos, string theImage)
            {
                itemText = item;
                itemList = "";
                position = pos;
                floor = fp;
                missionName = "";
                ourImage = theImage;
                num = Vector3.Zero;
                descrip = "";
                skybox = "";
                sunPosition = Vector3.Zero;
                sunColor = Vector3.Zero;
                t1 = "Desert01";
                t2 = "Desert01";
                t3 = "Desert01";
                t4 = "Desert01";
                b1 = "dirtNormal";
                b2 = "dirtNormal";
                b3 = "dirtNormal";
                b4 = "dirtNormal";
                tileSizeMod = 1;
                waterHeight = 0;
                isBillboard = 1;
                missionType = "all";
                missionType2 = "all";
                groundWeight = 1;
            }

        }

        /// <summary>
        /// Rectangular copy of the selected mission's floor with the row order reversed; GetTerrain
        /// fills it and SaveTerrain writes it back.
        /// </summary>
        public int[,] ourFloorPlan;
        Game game;
        /// <summary>
        /// True while the menus own input. MenuInput sets it false when the chosen row leads to an
        /// action window, and the navigation methods below set it back to true.
        /// </summary>
        public bool menusRunning;
        ContentManager Content;
        MenuWindow newActive;
        /// <summary>
        /// Windows this class updates and draws each frame, in the order added. Windows built with
        /// null arguments are left out and serve only as row targets and action markers.
        /// </summary>
        List<MenuWindow> menuList;
        /// <summary>
        /// Reused as a scratch slot in the constructor: each window receives whichever texture was
        /// loaded into it last.
        /// </summary>
        Texture2D backgroundImage, dot;
        SpriteBatch spriteBatch;
        SpriteFont font2;

        DateTime start, stop;

        /// <summary>
        /// activeMenu is the window that receives input; the rest are screens and action markers
        /// wired together in the constructor.
        /// </summary>
        public MenuWindow activeMenu,
            columnFreeRoamMode,
            pauseMenu,
            menuMain,
            resumeGameMenu,
            exitGame,
            menuOptions,
            gameOptions,
            gamePlay,
            menuDebug,
            resetLevel,
            restate,
            menuControls,
            menuGraphics,
            selectGraphics,
            selectController,
            selectButtons,
            controlHelp,
            controlHelp2,
            starting,
            loadMenu,
            saveMenu,
            loadProfile,
            titleScreen,
            selectDevice,
            storageDevice,
            purchaseGame,
            newGame,
            standingOrders,
            audioVideo,
            gameStatus,
            saveCompleteMenu,
            signInMenu,
            nullMenu,
            endGameMenu,
            holdMenu,
            confirmMenu,
            finalizeMenu,
            myProfiles;

        public delegate void Warning();
        /// <summary>
        /// Raised after a sign-in or sign-out has changed the profile state.
        /// </summary>
        public event Warning warning;

        public bool firstLoad = true;

        /// <summary>
        /// Constructors
        /// </summary>

        public MenuControl(Game game, SpriteBatch sprite, SpriteFont font, ContentManager cont)
        {
            // Every texture below is loaded through the supplied ContentManager, so a missing
            // asset makes Content.Load throw and construction stops there.
            font2 = font;
            ourDescriptions = new List<descriptions>();

            stop = System.DateTime.Now;
            start = System.DateTime.Now;
            this.game = game;

            spriteBatch = sprite;
            Content = cont;
            menuList = new List<MenuWindow>();
            menusRunning = true;

            // Small sprite that DrawDot moves back and forth while dotrun is set.
            dot = Content.Load<Texture2D>("Textures\\dot");

            backgroundImage = Content.Load<Texture2D>("Textures\\Battletanks2");
            // Loading screen that transition switches to.
            starting = new MenuWindow(font, "Loading", backgroundImage, cont);

            backgroundImage = Content.Load<Texture2D>("Textures\\controlHelp");
            controlHelp = new MenuWindow(font, "Controls", backgroundImage, cont);
            controlHelp2 = new MenuWindow(font, "Controls", backgroundImage, cont);

            backgroundImage = Content.Load<Texture2D>("Textures\\bg2");
            menuMain = new MenuWindow(font, "Main Menu", backgroundImage, cont);
            saveCompleteMenu = new MenuWindow(font, "Game Saved Successfully", backgroundImage, cont);
            signInMenu = new MenuWindow(font, "Your previous game has been restored.", backgroundImage, cont);
            finalizeMenu = new MenuWindow(font, "Exit Game?", backgroundImage, cont);

            backgroundImage = Content.Load<Texture2D>("Textures\\Battletanks3");
            loadMenu = new MenuWindow(font, "Saved Profiles: ", backgroundImage, cont);

            backgroundImage = Content.Load<Texture2D>("Textures\\Battletanks");
            menuOptions = new MenuWindow(font, "Mission Selection", backgroundImage, cont);
            holdMenu = new MenuWindow(font, "Accessing storage device.\nPlease Do not remove storage device\nor power down the console.", backgroundImage, cont);
            gameStatus = new MenuWindow(font, " ", backgroundImage, cont);
            restate = new MenuWindow(font, " ", backgroundImage, cont);
            confirmMenu = new MenuWindow(font, "Exit current mission?", backgroundImage, cont);

            backgroundImage = Content.Load<Texture2D>("Textures\\bg3");
            pauseMenu = new MenuWindow(font, "Pause Menu", backgroundImage, cont);

            backgroundImage = Content.Load<Texture2D>("Textures\\Battletanks3");
            // These three windows load their own textures inline, so the Battletanks3 image loaded
            // just above is not passed to any of them.
            gameOptions = new MenuWindow(font, "Options Menu", Content.Load<Texture2D>("Textures\\tt3"), cont);
            standingOrders = new MenuWindow(font, "Standing Orders", Content.Load<Texture2D>("Textures\\tt1"), cont);
            audioVideo = new MenuWindow(font, "Interface Menu", Content.Load<Texture2D>("Textures\\tt2"), cont);

            myProfiles = new MenuWindow(font, "Profiles Menu", Content.Load<Texture2D>("Textures\\Battletanks4"), cont);

            backgroundImage = Content.Load<Texture2D>("Textures\\titlescreen");
            titleScreen = new MenuWindow(font, "Delta Energy", backgroundImage, cont);

            backgroundImage = Content.Load<Texture2D>("Textures\\endscreen");
            endGameMenu = new MenuWindow(font, "Delta Energy", backgroundImage, cont);

            backgroundImage = Content.Load<Texture2D>("Textures\\bg3");
            menuGraphics = new MenuWindow(font, "Graphics Options", backgroundImage, cont);

            backgroundImage = Content.Load<Texture2D>("Textures\\bg3");
            menuControls = new MenuWindow(font, "Control Configuration", backgroundImage, cont);
            gamePlay = new MenuWindow(font, "Gameplay Options", Content.Load<Texture2D>("Textures\\tt1"), cont);

            // These windows get no font, title or image and are not added to menuList, so this
            // class never updates or draws them. They act as row targets, and MenuInput treats
            // several of them as actions that hand control back to the game.
            storageDevice = new MenuWindow(null, null, null, cont);

            columnFreeRoamMode = new MenuWindow(null, null, null, cont);
            resumeGameMenu = new MenuWindow(null, null, null, cont);
            exitGame = new MenuWindow(null, null, null, cont);
            menuDebug = new MenuWindow(null, null, null, cont);
            resetLevel = new MenuWindow(null, null, null, cont);
            selectGraphics = new MenuWindow(null, null, null, cont);
            selectController = new MenuWindow(null, null, null, cont);
            loadProfile = new MenuWindow(null, null, null, cont);
            purchaseGame = new MenuWindow(null, null, null, cont);
            newGame = new MenuWindow(null, null, null, cont);

            saveMenu = new MenuWindow(null, null, null, cont);
            nullMenu = new MenuWindow(null, null, null, cont);

            // PUBLIC MENU

            finalizeMenu.AddMenuItem("No", menuMain);
            finalizeMenu.AddMenuItem("Yes", exitGame);

            myProfiles.AddMenuItem("Create", newGame);
            myProfiles.AddMenuItem("Load", loadMenu);
            myProfiles.AddMenuItem("Save", saveMenu);
            myProfiles.AddMenuItem("Main Menu", menuMain);

            // Row order matters: the sign-out handler rewrites menuMain row 0, this New Game row,
            // by its index.
            menuMain.AddMenuItem("New Game", menuOptions);
            menuMain.AddMenuItem("My Profiles", myProfiles);
            menuMain.AddMenuItem("War Record", gameStatus);
            menuMain.AddMenuItem("View Controls", controlHelp2);
            menuMain.AddMenuItem("Options", gameOptions);
            menuMain.AddMenuItem("Exit", finalizeMenu);
            menuMain.selectedItem = 0;

            confirmMenu.AddMenuItem("No", pauseMenu);
            confirmMenu.AddMenuItem("Yes", menuOptions);
            
            // Each of these screens carries one unlabeled row that points back to the menu it
            // returns to.
            controlHelp2.AddMenuItem("", menuMain);
            controlHelp.AddMenuItem("", pauseMenu);
            saveCompleteMenu.AddMenuItem("OK", menuMain);
            holdMenu.AddMenuItem("", menuMain);
            signInMenu.AddMenuItem("OK", menuMain);

            titleScreen.AddMenuItem("", menuMain);
            endGameMenu.AddMenuItem("", menuMain);

            gameStatus.AddMenuItem("", menuMain);
            restate.AddMenuItem("", menuMain);

            // SETTINGS

            gameOptions.AddMenuItem("Game Play", gamePlay);
            gameOptions.AddMenuItem("Interface", audioVideo);
            // This is row index 2 of gameOptions. loadProfiles edits that row by position to
            // explain why storage is unavailable, so inserting a row before it would move that
            // text onto a different row.
            gameOptions.AddMenuItem("Storage Device", storageDevice);
            gameOptions.AddMenuItem("Main Menu", menuMain);

            menuControls.AddMenuItem("Options Menu", gameOptions);

            // Shared two-entry choice list for the interface toggles below.
            string[] options = { "On", "Off" };

            audioVideo.AddMenuItem("HUD Panel", gameOptions, options, 0);
            audioVideo.AddMenuItem("Verbal Reports", gameOptions, options, 0);
            audioVideo.AddMenuItem("Music", gameOptions, options, 0);
            audioVideo.AddMenuItem("Vibration", gameOptions, options, 1);
            audioVideo.AddMenuItem("Options Menu", gameOptions);

            // Team names, image keys and description texts are parallel arrays with one entry per
            // team, matched by index, so they must keep the same length and order.
            string[] Copper = { "Graze Anatomy", "The Copper Jackets", "Creme de la Fungi", "The Dark Templars" };
            string[] TImages = { "t1", "t2", "t3", "t4" };
            string[] teamOptions = {
                                   "Graze Anatomy is\ndedicated to the\nexploitation and\ndestruction of the\nentire Human race.\n \n"+
                                    "Armor: 100%\nFire power: 100%\nDrivetrain: 100%\nStrength: Balanced" ,
                                   "The Copper Jackets\nseek to control all\nremaining world\nresources: material,\nterrestrial, and ariel.\n \n"+
                                    "Armor: 75%\nFire power: 133%\nDrivetrain: 125%\nStrength: Agility" ,
                                   "Creme de la Fungi\nrepresent the sole\nHuman military\nstrength remaining\nin the entire world.\n \n"+
                                    "Armor: 125%\nFire power: 80%\nDrivetrain: 100%\nStrength: Nuclear" ,
                                   "The Dark Templars\nprimary interest is\nthe last remaining\noil and fuel reserves.\n''The Dark Energy''.\n \n" + 
                                    "Armor: 80%\nFire power: 125%\nDrivetrain: 90%\nStrength: Air power"
                               };

            gamePlay.AddMenuItem("Team", gameOptions, Copper, TImages, null, teamOptions, 0);

            string[] stateX = { "AutoDrive", "FreeDrive" };
            string[] dstate = {"AutoDrive means\nthe A.I. controls\nthe tank. It has \nthe same logic as\nthe enemy tanks. \nIt will pickup the\nhull integrity boxes, and activate abandoned units, \nbut will not pickup\nthe system upgrades.",
                "FreeDrive means\nthe player controls\nthe tank with the\nleft thumbstick. These\noptions can be \nchanged in-game \nwith the D-Pad."};

            string[] dImages = { "mi6", "mi6" };

            gamePlay.AddMenuItem("Driver State", gameOptions, stateX, dImages, null, dstate, 1);

            string[] stateY = { "AutoFire", "FreeFire" };
            string[] gstate = {"AutoFire means\nthe A.I. controls\nthe main-gun. You \ncan override it\nwith the Right\nthumbstick anytime.",
                "FreeFire means\nthe player controls\nthe main-gun with \nthe right thumbstick."};

            string[] gImages = { "mi3", "mi3" };

            gamePlay.AddMenuItem("Gunner State", gameOptions, stateY, gImages, null, gstate, 1);

            string[] State = { "FollowMe", "FireOnSite", "Patrol" };
            string[] options3 = {"FollowMe means\nall tanks will\nstay close to you\nat all times.\nThe units will move\nin a single tank\ncolumn.",
                "FirOnSite means\nthe tanks will\nkeep a minimum\ndistance from you,\nbut with greater\nfreedom of mobility\nin combat.",
                "Patrol means the\ntanks will split up\nand patrol around\nthe terrain looking\nfor targets."};

            string[] Images = {"mbg2", "mbg2", "mbg2" };

            gamePlay.AddMenuItem("Command State", gameOptions, State, Images, null, options3, 0);

            string[] Players = { "Driver", "Gunner", "Commander" };

            gamePlay.AddMenuItem("Default crewman", gameOptions, Players, 0);

            string[] Strengths = { "Easy", "Medium", "Hard" };

            gamePlay.AddMenuItem("Difficulty", gameOptions, Strengths, 0);

            gamePlay.AddMenuItem("Options Menu", gameOptions);

            string[] screenOptions = { "Windowed", "Full Screen" };

            menuGraphics.AddMenuItem("Screen", selectGraphics, screenOptions, null, null, null, 0);
            menuGraphics.AddMenuItem("Options Menu", gameOptions);

            // Campaign Data

            LoadCampaigns();

            // Campaigns must be read before this point, because ourLevels and the arrays below are
            // sized by the number of entries in campaigns.xml. An empty file leaves a mission menu
            // with only the Main Menu row.
            ourLevels = new List<missionLevel>[ourDescriptions.Count];

            string[] campaignOptions = new string[ourDescriptions.Count];
            string[] campaignLevelImages = new string[ourDescriptions.Count];

            for (int cc = 0; cc < ourDescriptions.Count; cc++)
            {
                // Load then assigns ourLevels[cc] a newly deserialized list, replacing this empty
                // one.
                ourLevels[cc] = new List<missionLevel>();
                Load(ourDescriptions[cc].filename, cc);

                // Parallel arrays with one entry per mission, so option j of the campaign row
                // names, pictures and describes level j of ourLevels[cc].
                string[] missions = new string[ourLevels[cc].Count];
                string[] imageDescrips = new string[ourLevels[cc].Count];
                string[] textDescrips = new string[ourLevels[cc].Count];

                campaignOptions[cc] = ourDescriptions[cc].campaign;
                campaignLevelImages[cc] = ourDescriptions[cc].description;

                for (int j = 0; j < ourLevels[cc].Count; j++)
                {
                    missions[j] = ourLevels[cc][j].missionName;
                    imageDescrips[j] = ourLevels[cc][j].ourImage;
                    textDescrips[j] = ourLevels[cc][j].descrip;
                }

                // Campaign rows are added in ourLevels order, so the row index in menuOptions
                // equals the campaign index and the row's option index equals the mission index.
                // GetTerrain, SaveTerrain and Save depend on this. Choosing a mission leads to
                // columnFreeRoamMode, which MenuInput treats as leaving the menus.
                menuOptions.AddMenuItem(campaignOptions[cc], columnFreeRoamMode, missions, imageDescrips, campaignLevelImages[cc], textDescrips, 0);
            }

            // Added after all campaign rows, so its index equals the campaign count.
            menuOptions.AddMenuItem("Main Menu", menuMain);

            //PAUSE MENU

            pauseMenu.AddMenuItem("Resume Game", resumeGameMenu);
            pauseMenu.AddMenuItem("Restate Objectives", restate);
            pauseMenu.AddMenuItem("Reset Mission", resetLevel);
            pauseMenu.AddMenuItem("View Controls", controlHelp);
            pauseMenu.AddMenuItem("Mission Menu", confirmMenu);

            // The loading screen's single row has no target window.
            starting.AddMenuItem("", null);
            // ADD MENU TO MENU LIST

            menuList.Add(menuMain);
            // Windows are drawn in the order they are added here, inside one Deferred sprite
            // batch, so later entries paint over earlier ones where they overlap.
            menuList.Add(menuOptions);
            menuList.Add(pauseMenu);
            menuList.Add(gameOptions);
            menuList.Add(menuControls);
            menuList.Add(gamePlay);
            menuList.Add(menuGraphics);
            menuList.Add(controlHelp);
            menuList.Add(controlHelp2);
            menuList.Add(starting);
            menuList.Add(loadMenu);
            menuList.Add(titleScreen);
            menuList.Add(endGameMenu);
            menuList.Add(audioVideo);
            menuList.Add(saveCompleteMenu);
            menuList.Add(signInMenu);
            menuList.Add(holdMenu);
            menuList.Add(gameStatus);
            menuList.Add(confirmMenu);
            menuList.Add(restate);
            menuList.Add(finalizeMenu);
            menuList.Add(myProfiles);

            // The shared profile state keeps its own reference to the main menu.
            profile.menuMain = menuMain;

            menuOptions.dead = false;
            loadMenu.dead = false;

            // loadProfiles can enable saveMenu and gameStatus when a profile is already loaded.
            // The two assignments after it disable both again, so construction always ends with
            // them dead.
            loadProfiles();

            saveMenu.dead = true;

            gameStatus.dead = true;
            // The title screen is the first active window, and MenuInput stays on it until a pad
            // presses Start or A.
            activeMenu = titleScreen;
            titleScreen.WakeUp();
        }

        /// <summary>
        /// Load Player Data
        /// </summary>

        public void loadProfiles()
        {
            // Enabled at the start of every call; only the branch that has storage but no save
            // names disables it again.
            loadProfile.dead = false;

            // Storage counts as available only when a device is set, is connected and noStorage is
            // false. Loading is enabled from that alone, saving and the war record also need a
            // loaded profile, and the storage device row needs a signed-in gamer.
            if (profile.device != null && profile.device.IsConnected && !profile.noStorage)
            {
                loadMenu.dead = false;
                if (profile.profileLoaded)
                {
                    gameStatus.dead = false;
                    saveMenu.dead = false;
                }
                if (profile.signedIn)
                    storageDevice.dead = false;

                // The load list is rebuilt from scratch on every call and ends with a row back to
                // the Profiles Menu, so two saved names give three rows.
                loadMenu.itemList.Clear();
                theFiles = profile.profileNames;
                if (theFiles != null && theFiles.Length > 0)
                {
                    for (int i = 0; i < theFiles.Length; i++)
                    {
                        // One row per save name from profile.profileNames. With no names, an "<empty>"
                        // row is shown and loading is disabled.
                        loadMenu.AddMenuItem(theFiles[i], loadProfile, null, null, "", null, 0);
                    }
                }
                else
                {
                    loadProfile.dead = true;
                    loadMenu.AddMenuItem("<empty>", loadProfile);
                }
                loadMenu.AddMenuItem("Profiles Menu", myProfiles);
            }
            else
            {
                loadMenu.dead = true;

                saveMenu.dead = true;

                // If the load list is on screen when storage disappears, it is closed and the
                // profiles menu is shown in its place.
                if (activeMenu == loadMenu)
                {
                    loadMenu.runningState = WindowState.Ending;
                    activeMenu = myProfiles;
                    activeMenu.WakeUp();
                }

                // The Storage Device row is read out by position, changed and stored back; with a
                // value-type item, changing only the copy would leave the list unchanged.
                // itemCampaign carries the text explaining why storage is unavailable.
                MenuWindow.MenuItem temp = gameOptions.itemList[2];
                if (!profile.signedIn)
                {
                    storageDevice.dead = true;
                    temp.itemCampaign = "Storage device(s) unavailable\nSign in for storage access.";
                }
                else
                {
                    storageDevice.dead = false;
                    temp.itemCampaign = "No Storage Device Selected";
                }
                gameOptions.itemList[2] = temp;
            }
        }

        /// <summary>
        /// Each navigation method below follows the same steps: end the current window, make the
        /// target active, give input back to the menus and wake the new window. The current window
        /// must be ended first, because its reference is lost once activeMenu is reassigned.
        /// </summary>
        public void pauseGame()
        {
            activeMenu.runningState = WindowState.Ending;
            activeMenu = pauseMenu;
            menusRunning = true;
            activeMenu.WakeUp();
        }

        public void transition()
        {
            activeMenu.runningState = WindowState.Ending;
            activeMenu = starting;
            menusRunning = true;
            activeMenu.WakeUp();
        }

        /// <summary>
        /// Returns to the mission selection menu.
        /// </summary>
        public void nextMission()
        {
            activeMenu.runningState = WindowState.Ending;
            activeMenu = menuOptions;
            menusRunning = true;
            activeMenu.WakeUp();
        }

        public void endOfGame()
        {
            activeMenu.runningState = WindowState.Ending;
            activeMenu = endGameMenu;
            menusRunning = true;
            activeMenu.WakeUp();
        }

        /// <summary>
        /// Returns to the main menu; MenuInput and the sign-in and sign-out code also call this
        /// after a pad is picked or the player changes.
        /// </summary>
        public void endGame()
        {
            activeMenu.runningState = WindowState.Ending;
            activeMenu = menuMain;
            
            menusRunning = true;
            activeMenu.WakeUp();
        }


        /// <summary>
        /// The campaign is menuOptions.selectedItem and the mission is that row's
        /// itemSelectionIndex, so the selected row must be a campaign row. Rows are copied in
        /// reverse: for a 3-row floor, floor[0] becomes ourFloorPlan[2,*] and floor[2] becomes
        /// ourFloorPlan[0,*], while columns keep their order.
        /// </summary>
        public void GetTerrain()
        {
            ourFloorPlan = new int[ourLevels[menuOptions.selectedItem][menuOptions.itemList[menuOptions.selectedItem].itemSelectionIndex].floor.Length,
                ourLevels[menuOptions.selectedItem][menuOptions.itemList[menuOptions.selectedItem].itemSelectionIndex].floor[0].Length];
            for (int i = 0; i < ourFloorPlan.GetLength(0); i++)
            {
                for (int j = 0; j < ourFloorPlan.GetLength(1); j++)
                    ourFloorPlan[ourFloorPlan.GetLength(0) - 1 - i, j] = ourLevels[menuOptions.selectedItem][menuOptions.itemList[menuOptions.selectedItem].itemSelectionIndex].floor[i][j];
            }
        }

        /// <summary>
        /// Menu Control
        /// </summary>

        public MenuWindow MenuInput(GameTime gameTime)
        {
            // Every window in menuList gets the elapsed milliseconds each frame, not only the
            // active one.
            foreach (MenuWindow window in menuList)
                window.Update(gameTime.ElapsedGameTime.TotalMilliseconds);

                // Read from the controller recorded in the profile; before a pad is chosen this is
                // whatever ourControl already holds.
                currentGamePadState = GamePad.GetState(profile.ourControl);

                PlayerIndex p;

                // Until a controller is chosen, all four player slots are polled while the title
                // screen is active. A connected pad pressing Start or A becomes the controlling
                // pad, and the main menu opens.
                if (titleScreen.runningState == WindowState.Active && profile.connected == false)
                {

                    for (p = PlayerIndex.One; p <= PlayerIndex.Four; p++)
                    {
                        if (GamePad.GetState(p).IsConnected && (
                            GamePad.GetState(p).Buttons.Start == ButtonState.Pressed ||
                            GamePad.GetState(p).Buttons.A == ButtonState.Pressed))
                        {
                            profile.ourControl = p;
                            // Both states are set to the same snapshot, so ProcessInput sees no
                            // change between them for the press that picked the pad.
                            currentGamePadState = GamePad.GetState(profile.ourControl);
                            previousGamePadState = GamePad.GetState(profile.ourControl);

                            profile.connected = true;
                            titleScreen.runningState = WindowState.Ending;

                            endGame();
                        }
                    }

                }
                // Once a pad is chosen, the signed-in gamer on that controller is looked up on
                // every frame for as long as no gamer is known.
                if (profile.connected == true)
                    if (profile.gamer == null)
                    {
                        profile.gamer = Gamer.SignedInGamers[profile.ourControl];
                        if (profile.gamer != null)
                        {
                            profile.signedIn = false;
                            // signin resets the profile for this gamer, rebuilds the load list and
                            // returns to the main menu.
                            signin();

                            profile.currentProfile.userName = profile.gamer.Gamertag;
                           
                            // Title example: a supported gamertag Tank1 gives loadMenu the title
                            // "Tank1 Saved Games" and myProfiles "Tank1  Profiles". When
                            // unsupported returns true, the titles become "Saved Games" and "
                            // Profiles".
                            loadMenu.menuTitle = "";
                            if (!profile.unsupported(profile.gamer.Gamertag))
                                loadMenu.menuTitle += profile.currentProfile.userName + " ";
                            myProfiles.menuTitle = loadMenu.menuTitle + " Profiles";
                            loadMenu.menuTitle += "Saved Games";

                            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
                            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);
                            try
                            {
                                // Any exception from setting presence is swallowed, so menu input
                                // carries on.
                                Gamer.SignedInGamers[profile.ourControl].Presence.PresenceMode = (GamerPresenceMode)47;
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // With no gamer on the controller, the sign-in guide opens once
                            // (newCount goes from 0 to 1). On a later frame with the guide closed
                            // and still no gamer, newCount goes to 2 and play continues signed
                            // out. At 2 neither branch runs again, though the lookup above still
                            // picks up a later sign-in.
                            if (!Guide.IsVisible)
                            {
                                if (newCount == 0)
                                {
                                    newCount++;
                                    Guide.ShowSignIn(1, false);
                                }
                                else if (newCount == 1)
                                {
                                    newCount++;
                                    profile.signedIn = false;

                                    titleScreen.runningState = WindowState.Ending;
                                    activeMenu = menuMain;
                                    activeMenu.WakeUp();

                                    profile.killRequests();
                                    loadProfiles();
                                    profile.currentProfile.userName = "";
                                    loadMenu.menuTitle = "";
                                    loadMenu.dead = true;

                                    if (profile.gamer != null && !profile.unsupported(profile.gamer.Gamertag))
                                        loadMenu.menuTitle += profile.currentProfile.userName + " ";
                                    myProfiles.menuTitle = loadMenu.menuTitle + " Profiles";
                                    loadMenu.menuTitle += "Saved Games";

                                    SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
                                    SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);
                                    // profile.gamer is null here, and the handler compares e.Gamer
                                    // with profile.gamer, so null equals null and the full
                                    // signed-out reset runs.
                                    SignedInGamer_SignedOut(new object(), new SignedOutEventArgs(profile.gamer));
                                }
                            }
                        }
                    }
                // Until a pad is chosen, no input reaches the menus and nullMenu is returned every
                // frame.
                if (profile.connected == false)
                    return nullMenu;

            // previousGamePadState is updated after the call, so the next frame compares against
            // this frame's state.
            newActive = activeMenu.ProcessInput(previousGamePadState, currentGamePadState);
            previousGamePadState = currentGamePadState;

            // Entering the mission menu from another window loads the floor of the currently
            // selected campaign and mission into ourFloorPlan. The guard checks the row index
            // against maxCampaigns, which is 3.
            if (newActive == menuOptions && newActive != activeMenu)
            {
                if (menuOptions.selectedItem < maxCampaigns)
                    GetTerrain();
            }

            // These windows stand for actions rather than screens: the menus stop running, and the
            // window is still returned and stored as activeMenu.
            if (newActive == columnFreeRoamMode)
            {
                menusRunning = false;
            }
            else if (newActive == resumeGameMenu)
            {
                menusRunning = false;
            }
            else if (newActive == restate)
            {
            }
            else if (newActive == selectGraphics)
            {
                menusRunning = false;
            }
            else if (newActive == selectController)
            {
                menusRunning = false;
            }
            else if (newActive == exitGame)
            {
                menusRunning = false;
            }
            else if (newActive == resetLevel)
            {
                menusRunning = false;
            }
            else if (newActive != activeMenu)
                newActive.WakeUp();
           
            // Every screen change except restate wakes the new window before this assignment;
            // restate and the action windows are assigned without WakeUp.
            activeMenu = newActive;
            return newActive;
        }

        /// <summary>
        /// Event Handlers
        /// </summary>

        void signin()
        {
            // Runs whenever a gamer becomes the active player. Profile, device, save names and
            // pending requests are cleared before signedIn is set, so the new gamer keeps nothing
            // from the previous one.
            gameStatus.dead = true;
            firstLoad = true;
            profile.currentProfile = new profile.playerProfile("");
            profile.profileLoaded = false;
            profile.noStorage = false;
            profile.killRequests();
            profile.device = null;
            profile.resetVariables();
            profile.signedIn = true;
            profile.profileNames = null;

            // The storage device row is enabled for any signed-in gamer. With the device just
            // cleared, loadProfiles takes its no-storage branch, disables loading and saving, and
            // labels the row "No Storage Device Selected".
            storageDevice.dead = false;

            profile.currentProfile.userName = profile.gamer.Gamertag;
            profile.currentProfile.filename = profile.gamer.Gamertag;

            loadMenu.menuTitle = "";
            if (!profile.unsupported(profile.gamer.Gamertag))
                loadMenu.menuTitle += profile.currentProfile.userName + " ";
            myProfiles.menuTitle = loadMenu.menuTitle + " Profiles";
            loadMenu.menuTitle += "Saved Games";

            // loadProfiles, called next, sets this back to dead, because no device is set right
            // after the reset above.
            loadMenu.dead = false;

            loadProfiles();
            endGame();
            profile.showSelector = true;
        }

        void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            // A sign-in while a gamer is already active is ignored, so the first gamer stays the
            // player.
            if (profile.signedIn)
                return;

            profile.gamer = e.Gamer;
            signin();
            warning();
        }

        int newCount = 0;
        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            // Only the current gamer's sign-out is acted on; sign-outs by other gamers are
            // ignored.
            if (e.Gamer == profile.gamer)
            {
                gameStatus.dead = true;
                // Setting newCount to 2 keeps MenuInput from opening the sign-in guide again.
                newCount = 2;
                // Resets the mission menu to the first campaign and its first mission, using the
                // same copy and write-back of the row.
                menuOptions.selectedItem = 0;
                MenuWindow.MenuItem temp = menuOptions.itemList[0];
                temp.itemSelectionIndex = 0;
                menuOptions.itemList[0] = temp;

                // Restores the text of the first main menu row to New Game.
                temp = menuMain.itemList[0];
                temp.itemText = "New Game";
                menuMain.itemList[0] = temp;

                profile.currentProfile = new profile.playerProfile("");
                loadMenu.dead = true;
                saveMenu.dead = true;

                myProfiles.menuTitle = "Profiles";
                loadMenu.menuTitle = "Saved Games";
                // noStorage stays true until signin clears it, so loadProfiles treats storage as
                // unavailable until then.
                profile.noStorage = true;
                profile.device = null;
                profile.profileLoaded = false;
                profile.killRequests();
                profile.resetVariables();
                profile.signedIn = false;
                storageDevice.dead = true;
                profile.currentProfile.userName = "";
                profile.currentProfile.filename = "";
                // The player is sent back to the main menu before listeners are warned.
                profile.filesRequest = true;
                endGame();

                warning();
            }
        }
        /// <summary>
        /// Writes ourFloorPlan back into the selected campaign and mission, then saves that whole
        /// campaign. GetTerrain must have run for the same selection first, so that ourFloorPlan
        /// exists and matches that floor's size.
        /// </summary>
        public void SaveTerrain()
        {
            for (int i = 0; i < ourFloorPlan.GetLength(0); i++)
            {
                // Reverses the flip done in GetTerrain, so a load followed by a save leaves the
                // floor rows in their original order.
                for (int j = 0; j < ourFloorPlan.GetLength(1); j++)
                    ourLevels[menuOptions.selectedItem][menuOptions.itemList[menuOptions.selectedItem].itemSelectionIndex].floor[i][j] = ourFloorPlan[ourFloorPlan.GetLength(0) - 1 - i, j];
            }

            Save();
        }

        /// <summary>
        /// Drawing
        /// </summary>

        GamePadState previousGamePadState;
        GamePadState currentGamePadState;

        /// <summary>
        /// Clears color to black and depth to 1, then draws every listed window and the optional
        /// moving dot in one sprite batch with non-premultiplied alpha. The dot is drawn last, so
        /// it appears above the windows.
        /// </summary>
        public void Draw()
        {
            game.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            foreach (MenuWindow window in menuList)
                window.Draw(spriteBatch);


            if (dotrun)
                DrawDot();
            spriteBatch.End();
        }

        /// <summary>
        /// Dot x position, kept between 493 and 763.
        /// </summary>
        public int xpos = 493;
        int xdir = 1;
        public bool dotrun = false;

        /// <summary>
        /// Draws at the current x on row 190, then steps 15 pixels in the current direction.
        /// Starting at 493 and moving right, it reaches 763 after 18 calls (270 / 15), is clamped
        /// there and reverses; the same happens at 493.
        /// </summary>
        public void DrawDot()
        {
            spriteBatch.Draw(dot, new Vector2(xpos, 190), Color.White);
            xpos += 15 * xdir;
            if (xpos >= 493 + 270)
            {
                xpos = 493 + 270;
                xdir *= -1;
            }
            if (xpos <= 493)
            {
                xpos = 493;
                xdir *= -1;
            }
        }

        float countBy = 0;
        /// <summary>
        /// Upper bound on the menuOptions row index for which entering the mission menu loads
        /// terrain.
        /// </summary>
        int maxCampaigns = 3;
        float oldTime = 0;

        /// <summary>
        /// Saving and Loading
        /// </summary>

        public void Save()
        {
            // Paths are built with backslashes, converted to forward slashes, and then joined to
            // the application base directory.
            if (!Directory.Exists(Path.Combine(AppContext.BaseDirectory, (Content.RootDirectory + "\\DataTest").Replace('\\', '/'))))
            {
                Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, (Content.RootDirectory + "\\DataTest").Replace('\\', '/')));
            }

            FileStream fs;
            XmlSerializer serializer;
            // The file number is the campaign row plus one, so row 0 is written to myfile1.xml.
            // FileMode.Create replaces any existing file, and the selected campaign's whole
            // mission list is serialized.
            fs = File.Open(Path.Combine(AppContext.BaseDirectory, (Content.RootDirectory + "\\DataTest\\myfile" + (menuOptions.selectedItem + 1) + ".xml").Replace('\\', '/')), FileMode.Create);
            serializer = new XmlSerializer(typeof(List<missionLevel>));
            serializer.Serialize(fs, ourLevels[menuOptions.selectedItem]);
            fs.Close();
        }

        /// <summary>
        /// Reads the named XML file from the DataTest folder and stores its mission list at index
        /// cc. A missing file makes the FileStream constructor throw, which also aborts the
        /// MenuControl constructor.
        /// </summary>
        public void Load(string campaign, int cc)
        {
            FileStream fs = new FileStream(Path.Combine(AppContext.BaseDirectory, (Content.RootDirectory + "\\DataTest\\" + campaign + ".xml").Replace('\\', '/')), FileMode.Open, FileAccess.Read);
            XmlSerializer xs = new XmlSerializer(typeof(List<missionLevel>));
            ourLevels[cc] = (List<missionLevel>)xs.Deserialize(fs);
            fs.Close();
        }

        /// <summary>
        /// Replaces ourDescriptions with the list from campaigns.xml; the constructor calls this
        /// before sizing ourLevels.
        /// </summary>
        public void LoadCampaigns()
        {
            Stream TextStream = new FileStream(Path.Combine(AppContext.BaseDirectory, (Content.RootDirectory + "\\DataTest\\campaigns.xml").Replace('\\', '/')), FileMode.Open, FileAccess.Read);
            XmlSerializer xs2 = new XmlSerializer(typeof(List<descriptions>));
            ourDescriptions = (List<descriptions>)xs2.Deserialize(TextStream);
            TextStream.Close();
        }

        /// <summary>
        /// Last array of save names that loadProfiles read from profile.profileNames.
        /// </summary>
        string[] theFiles = null;
    }
}
