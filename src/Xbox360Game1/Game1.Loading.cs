/*
 * Sets up and tears down each battle for the partial Game1 class. LoadContent loads shared assets,
 * audio and the menu, and creates the loading timer; setReset wraps Reset with that timer and
 * turns a failure into a message box and a return to the options menu. Reset frees memory, waits
 * on the worker flags, reads the chosen level from the menu and calls newGame. It then applies the
 * profile's difficulty and crew orders to the player's tank and posts the goals counted by
 * stateObjectives. tanks2 builds one formation tank, EndGame sums hits and hands the player's tank
 * to the AI, and switchEvent and commitSettings copy settings between profile and menus in both
 * directions.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Innovation;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;
using System.Xml.Serialization;

namespace Xbox360Game1
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        #region Tank Group 2...

        /// <summary>
        /// Builds tank i of a formation whose columns are numUnitsPerColumn long. It places the
        /// tank on the heightmap and tilts it to the ground normal, then gives it a 2.8 by 0.8 by
        /// 5.5 physics box and a controller. It wires effects and events, assigns id and team, and
        /// links the tank to the unit ahead in its column. Only then does it load the tank and add
        /// it to ourGameObjects and Components.
        /// </summary>
        void tanks2(int i)
        {
            tanks[i] = new Tank(0, tankModel, bumpmapEffect3, ref ourGameObjects, "M1A1 Abrams tank", this, Content);
            TankObject theBulletSkin;
            // i / (2 * numUnitsPerColumn) is integer division, so the first two columns get +1 and
            // every later column gets -1. Together with inverseSign2, column 0 has (+1, -1),
            // column 1 (+1, +1), column 2 (-1, -1) and column 3 (-1, +1).
            int inverseSign1 = -Math.Sign(i / (2 * numUnitsPerColumn) - 0.5f);// Sign should negate each other for left and right of tank... as we progress through the normal indices
            // Even columns give -1 and odd columns +1; this sign picks the map side along z and,
            // through the Y rotation below, which way the tank faces.
            int inverseSign2 = Math.Sign(i / numUnitsPerColumn % 2 - 0.5f);
            // x sits 45% of the width from the centre, pulled 20 units back inward and 5 more for
            // each block of six indexes. For example, with a 512 wide map, tank 0 (product -1)
            // gets 256 - 230.4 + 20 + 5 = 50.6.
            float xpos = heightMapInfo.heightmapWidth / 2f + inverseSign2 * inverseSign1 * heightMapInfo.heightmapWidth * 0.45f - 20 * inverseSign2 * inverseSign1 - 5 * inverseSign2 * inverseSign1 * (i / 6 + 1);
            // z sits 40% of the height from the centre on the side given by inverseSign2, moved 35
            // units inward, and each unit steps numTreads outward by its column slot modulo 6. For
            // example, a 512 high map, numTreads of 8 and slot 2 of column 0 give 256 - 204.8 - 24
            // + 35 = 62.2.
            float zpos = heightMapInfo.heightmapHeight / 2f + inverseSign2 * heightMapInfo.heightmapHeight * 0.4f
                + ((float)(i % numUnitsPerColumn) % 6 + 1) * (float)numTreads * inverseSign2 - inverseSign2 * 35;
            tanks[i].initialPosition = new Vector3(xpos,
                0f, zpos);
            float height;
            Vector3 normal;
            // Samples the terrain under the x/z start point; the height goes to the motion
            // controller's start Y, while the tank's own start point is offset 0.75 units along
            // the surface normal.
            heightMapInfo.GetHeightAndNormal(tanks[i].initialPosition, out height, out normal);
            tanks[i].tankOverallStatus.theMotion.theControl.initialPosition.Y = height;
            tanks[i].initialPosition += normal * 0.75f;
            // Tilts the tank to the slope: each Acos takes the angle between a signed Left or
            // Forward axis and the normal projected onto the XY or YZ plane, less a right angle.
            // Flat ground (normal 0,1,0) gives dot 0, Acos π/2 and so no tilt; the last factor
            // turns odd columns by π.
            Matrix orientationMatrix = Matrix.CreateRotationZ(-(float)Math.PI / 2 + (float)Math.Acos(Vector3.Dot((float)inverseSign2 * Vector3.Left, Vector3.Normalize(normal * new Vector3(1, 1, 0))))) *
                Matrix.CreateRotationX(-(float)Math.PI / 2 + (float)Math.Acos(Vector3.Dot((float)inverseSign2 * Vector3.Forward, Vector3.Normalize(normal * new Vector3(0, 1, 1))))) *
                Matrix.CreateRotationY((i / numUnitsPerColumn % 2) * (float)Math.PI);

            theBulletSkin = new TankObject(new Vector3(2.8f, 0.8f, 5.5f), tanks[i].initialPosition, Vector3.Zero);
            tanks[i].theBullet = new PhysicsActor(null, theBulletSkin);
            tanks[i].Position = tanks[i].initialPosition;
            // Routes the box's collisions to the tank's handleCollisionDetection.
            tanks[i].theBullet.PhysicsObject.CollisionSkin.callbackFn += new CollisionCallbackFn(tanks[i].handleCollisionDetection);
            tanks[i].theBullet.Scale = new Vector3(2.8f, 0.8f, 5.5f);
            tanks[i].theBullet.PhysicsObject.Mass = 500;
            // ourGameObjects.Count is read here and again for ourIndex, both before the Add at the
            // end, so the skin ID is 400 plus the slot this tank will occupy.
            tanks[i].theBullet.PhysicsObject.CollisionSkin.ID = 400 + ourGameObjects.Count;
            tanks[i].theBullet.PhysicsObject.Velocity = Vector3.Zero;
            tanks[i].Position = tanks[i].initialPosition;
            tanks[i].Orientation = orientationMatrix;            
            tanks[i].Position2 = tanks[i].initialPosition;
            tanks[i].Orientation2 = orientationMatrix;
            // A fresh ObjectController is registered with the current JigLibX physics system and
            // bound to this tank's body, which must already exist.
            tanks[i].Controller = new ObjectController();
            PhysicsSystem.CurrentPhysicsSystem.AddController(tanks[i].Controller);
            tanks[i].Controller.Initialize(tanks[i].theBullet.PhysicsObject.Body);

            // Every main-gun shot raises fireMainGun, handled by pointLight in this class.
            tanks[i].fireMainGun += new Tank.FireEventHandler(pointLight);

            // Each tank is given the scene's sun direction and colour for reflections and
            // references to the game's particle systems and bullet effects.
            tanks[i].SunDirection = lensFlare.LightDirection;
            tanks[i].tankReflectionColor = new Vector4(lensFlare.sunColor, 1);
            tanks[i].dustG = dustG;
            tanks[i].mudG = mudG;
            tanks[i].fireParticles = fireParticles;
            tanks[i].powderG = powderG;
            tanks[i].smokePlumeParticles = smokePlumeParticles;
            tanks[i].explosionParticles = explosionParticles;
            tanks[i].explosionSmokeParticles = explosionSmokeParticles;
            tanks[i].openfire = bulletFire;
            tanks[i].openSmoke = bulletSmoke;

            // Tanks whose column group (i / numUnitsPerColumn) differs from the player's tankIndex
            // group are not the player's column; the hundreds digit of tankID is the team, as the
            // assignment after this if/else shows.
            if (i / numUnitsPerColumn != tankIndex / numUnitsPerColumn)
            {
                // With a chosen enemyTeam every such tank lands in that hundred; otherwise each
                // column gets its own hundred. For example, i = 14 with six per column gives 202
                // plus baseTankId.
                if (OurContent.enemyTeam > 0)
                    tanks[i].tankOverallStatus.tankID = (i % numUnitsPerColumn) + baseTankId + 100 * OurContent.enemyTeam;
                else
                    tanks[i].tankOverallStatus.tankID = 100 * (i / numUnitsPerColumn) + i % numUnitsPerColumn + baseTankId;

                // A tank whose hundred matches the player's is renumbered to baseTankId plus its
                // last two digits.
                if (tanks[i].tankOverallStatus.tankID / 100 == ourTankID / 100)
                    tanks[i].tankOverallStatus.tankID = baseTankId + tanks[i].tankOverallStatus.tankID % 100;

                // Registers the unit under the "Patrol unit" label that stateObjectives later
                // tallies, along with its team.
                OurContent.add(tanks[i].tankOverallStatus.tankType, "Patrol unit", tanks[i].tankOverallStatus.tankID / 100);
            }
            else
            {
                // Units in the player's column number upward from ourTankID by column slot and are
                // registered as "Friendly unit".
                tanks[i].tankOverallStatus.tankID = i % numUnitsPerColumn + ourTankID;
                OurContent.add(tanks[i].tankOverallStatus.tankType, "Friendly unit", tanks[i].tankOverallStatus.tankID / 100);
            }

            tanks[i].tankOverallStatus.team = tanks[i].tankOverallStatus.tankID / 100;


            // Set before the Add below, so ourIndex equals this tank's position in ourGameObjects.
            tanks[i].ourIndex = ourGameObjects.Count;

            // Columns are chains: every unit after the first follows the one before it (index i -
            // 1), while the column's first unit has lead -1 and no initial destination state.
            if (i % numUnitsPerColumn != 0)
            {
                tanks[i].leadIndex = i - 1;
                tanks[i].tankOverallStatus.theMotion.theControl.initialDestinationState = Tank.MobileState.FollowMe;
            }
            else
            {
                tanks[i].leadIndex = -1;
                tanks[i].tankOverallStatus.theMotion.theControl.initialDestinationState = Tank.MobileState.None;
            }

            // Load receives heightMapInfo by ref and runs only after position, id and lead are
            // set.
            tanks[i].Load(Content, ref heightMapInfo);

            tanks[i].isWater = ourTerrain.isWater;
            tanks[i].waterHeight = ourTerrain.waterHeight;
            // Activation notices from the tank go to notifyActive and its warnings to
            // missionData.Warn.
            tanks[i].notifyActive += new Tank.Activation(notifyActive);
            tanks[i].warning += new Tank.Warning(missionData.Warn);
            // Components.Add puts the tank into XNA's component list; powerUp runs last, once the
            // tank is registered everywhere.
            ourGameObjects.Add(tanks[i]);
            Components.Add(tanks[i]);
            tanks[i].powerUp();
        }

        #endregion

        #region End Game...

        /// <summary>
        /// Ends the mission; it returns at once while missionData.endGame is set. Otherwise it
        /// hides the HUD and totals hits over the player's team. It then picks the closing message,
        /// reports to missionData, and hands the player's tank to the AI if that tank is still
        /// active.
        /// </summary>
        void EndGame()
        {
            if (missionData.endGame)
                return;
            int tHits = 0;
            int eHits = 0;

            // Turning the HUD off here enables interfaceT2 in its place; interfaceT is disabled
            // either way.
            if (hudActive)
            {
                hudActive = !hudActive;
                interfaceT2.Enabled = true;
            }
            interfaceT.Enabled = false;
            // Only tanks on the player's team count, the player's own tank included; the two sums
            // go to missionData.EndGame with friendly hits first.
            for (int i = 0; i < numTanks; i++)
                if (tanks[i].tankOverallStatus.team == tanks[tankIndex].tankOverallStatus.team)
                {
                    eHits += tanks[i].enemyHits;
                    tHits += tanks[i].friendlyHits;
                }

            // When the selected mission is the last entry in its campaign's level list (index
            // Count - 1), the closing message is the campaign's item text; any earlier mission
            // gets null.
            if (menuControl.ourLevels[menuControl.menuOptions.selectedItem].Count - 1 ==
                menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex)
                missionData.finalMessage = menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemText;
            else
                missionData.finalMessage = null;

            missionData.EndGame(tHits, eHits);

            // A still-active player tank is set to auto drive, patrol and autofire with orderIndex
            // 1. The view turns π/2 sideways and tilts down π/24 (0.125 × π/3), about 7.5 degrees.
            if (tanks[tankIndex].tankOverallStatus.theTankState == Tank.MachineState.Active)
            {
                tanks[tankIndex].tankOverallStatus.theMotion.theOrders = Tank.DriverOrders.AutoDrive;

                tanks[tankIndex].tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.Patrol;
                tanks[tankIndex].tankOverallStatus.theWeapons.theMainGun.theOrders = Tank.GunnerOrders.Autofire;
                tanks[tankIndex].orderIndex = 1;

                leftrightRot = (float)Math.PI / 2;
                updownRot = -0.125f * (float)Math.PI / 3;
            }
        }

        #endregion

        #region Reset...

        /// <summary>
        /// Rebuilds the battle for the level chosen in the menu. It pauses the profile, waits on
        /// the threads' busy flags and stops the two managed threads. It reads the map, level file
        /// and city position from the menu, then calls GetTerrain and newGame. Finally it sets up
        /// the formation and the player's tank from the profile before stateObjectives posts the
        /// goals.
        /// </summary>
        void Reset()
        {
            GC.Collect();//decrease memory commitment
            GC.WaitForPendingFinalizers();//decrease memory commitment by beginning some finalization earlier... which should occur sooner than later anyway

            GC.Collect();

            profile.isPaused = true;

            // Each loop blocks until its thread clears the flag; there is no timeout, so Reset
            // waits as long as a flag stays set.
            while (Timer2.threadSwitch) { }//spin lock

            while (threadSwitch) { }//spin lock

            while (threadSwitch3) { }//spin lock

            // An index of -1 means no thread is running; each is set back to -1 after KillThread
            // so a later Reset skips it.
            if (threadIndex != -1)
            {
                tmgr2.KillThread(threadIndex);
                threadIndex = -1;
            }
            if (threadIndex3 != -1)
            {
                tmgr2.KillThread(threadIndex3);
                threadIndex3 = -1;
            }

            // All three values come from one entry: the campaign picked in menuOptions, at the
            // mission index stored in that campaign's item.
            levelMapFile = menuControl.ourLevels
                [menuControl.menuOptions.selectedItem]
                [menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].itemText;

            levelFile = menuControl.ourLevels
                [menuControl.menuOptions.selectedItem]
                [menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].itemList;

            cityPosition = menuControl.ourLevels
                [menuControl.menuOptions.selectedItem]
                [menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].position;

            menuControl.GetTerrain();

            newGame();

            // Team 47 tanks keep their state; for the rest, column leaders (i % numUnitsPerColumn
            // == 0) patrol and every other unit follows.
            for (int i = 0; i < numTanks; i++)
            {
                if (tanks[i].tankOverallStatus.team != 47)
                {
                    tanks[i].tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.FollowMe;

                    if (i % numUnitsPerColumn == 0)
                        tanks[i].tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.Patrol;
                }
            }
            // Difficulty is the index commitSettings takes from the gamePlay menu's sixth item.
            // Index 0 divides armor by 3 and lowers damageTotal by 1.5, index 1 halves armor with
            // no damage change, and index 2 keeps armor and adds 1.5.
            tanks[tankIndex].tankOverallStatus.theDamage.armor /= (3-profile.currentProfile.difficulty);
            tanks[tankIndex].tankOverallStatus.theDamage.damageTotal += (profile.currentProfile.difficulty-1) * 1.5f;

            // The profile's order indexes are cast straight to the Tank enums, so the menu entries
            // must stay in the same order as the enum members.
            tanks[tankIndex].orderIndex = profile.currentProfile.preferredCrewman;
            tanks[tankIndex].tankOverallStatus.theCommandState = (Tank.CommandState)profile.currentProfile.commanderOrder;


            if (profile.currentProfile.commanderOrder == 0)
                tanks[tankIndex].tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.FollowMe;
            else if (profile.currentProfile.commanderOrder == 1)
                tanks[tankIndex].tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.FollowMe;
            else
                tanks[tankIndex].tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.Patrol;

            tanks[tankIndex].tankOverallStatus.theWeapons.theMainGun.theOrders = (Tank.GunnerOrders)profile.currentProfile.gunnerOrder;

            // driverOrder 0 means patrol and any other value free movement; the same index is then
            // cast to DriverOrders.
            if (profile.currentProfile.driverOrder == 0)
                tanks[tankIndex].tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.Patrol;
            else
                tanks[tankIndex].tankOverallStatus.theMotion.theDestinationState = Tank .MobileState.Free;

            tanks[tankIndex].tankOverallStatus.theMotion.theOrders = (Tank.DriverOrders)profile.currentProfile.driverOrder;

            // The camera sits further forward the longer the columns are; six units per column
            // adds 60 forward and 1 up to CameraPositionOffsetConstant1.
            CameraPositionOffset = CameraPositionOffsetConstant1 + Vector3.Forward * 10 * numUnitsPerColumn + 1 * Vector3.Up;
            // The rumble cue is best effort; a missing cue or audio failure is swallowed so
            // loading goes on.
            try
            {
                OurContent.soundBank2.GetCue("rumble2").Play();
            }
            catch { }
            hudActive = false;
            panelScale = 0f;

            #region music setup	...
            // A music setting of 0 restarts the music player; other values leave it as it is.
            if (profile.currentProfile.music == 0)
            {
                theAudio.reset();
                theAudio.play();
            }
            #endregion

            menuControl.gameStatus.dead = false;


            // Clears pending profile requests so none raised before the reset, such as
            // switchEvent's filesRequest, is acted on.
            profile.filesRequest = false;
            profile.msgRequest = false;
            profile.textRequest = false;

            // Mission data gets a point one unit ahead of the player's tank, a camera point ten
            // units behind it, and the heightmap just built.
            missionData.tankPosition = tanks[tankIndex].Position + 1 * tanks[tankIndex].Orientation.Forward;
            missionData.cameraPosition = tanks[tankIndex].Position + 10 * tanks[tankIndex].Orientation.Backward;
            missionData.heightMapInfo = heightMapInfo;

            OurContent.audioCategory.SetVolume(.5f);
            // loadingText is the loading progress text, shown if the load fails. These lines are the
            // last status before setReset clears it.
            loadingText += " (Complete)";
            loadingText += "\nReady for combat.";

            // Counted after newGame, from the units registered in OurContent.currentProfile.
            stateObjectives();

            // A second collect and finalize pass frees garbage the rebuild produced before play
            // starts.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        #endregion

        
        /// <summary>
        /// Builds the goal list from OurContent.currentProfile and passes names and counts to
        /// missionData.BeginGame. MissionObjectives is a value type, since its fields are assigned
        /// without new. Slots 0 to 7 count fixed unit types and slots 8 to 19 hold up to twelve
        /// named target groups.
        /// </summary>
        void stateObjectives()
        {
            MissionObjectives ourObjectives;
            ourObjectives.targets = new int[20];
            ourObjectives.names = new string[20];

            // counter stays -1 until the first target entry, then starts at slot 8 and moves up
            // one slot per new name.
            int counter = -1;
            string currentTarget = "";
            int i;
            for (i = 0; i < ourObjectives.targets.Length; i++)
            {
                ourObjectives.targets[i] = 0;
                ourObjectives.names[i] = "";
            }
                

            for (i = 0; i < OurContent.currentProfile.Count; i++)
            {
                    #region objectives unique target...
                    // Each entry lands in at most one of slots 0 to 7; both enemy aircraft types
                    // share slot 5, whose name is the last one seen.
                    if (OurContent.currentProfile[i].type == "Friendly unit")
                    {
                        ourObjectives.targets[0]++;
                        ourObjectives.names[0] = OurContent.currentProfile[i].type;
                    }
                    else if (OurContent.currentProfile[i].type == "Friendly Attack Helicopter")
                    {
                        ourObjectives.targets[1]++;
                        ourObjectives.names[1] = OurContent.currentProfile[i].type;
                    }
                    else if (OurContent.currentProfile[i].type == "Friendly Mech unit")
                    {
                        ourObjectives.targets[2]++;
                        ourObjectives.names[2] = OurContent.currentProfile[i].type;
                    }
                    else if (OurContent.currentProfile[i].type == "Defence unit")
                    {
                        ourObjectives.targets[3]++;
                        ourObjectives.names[3] = OurContent.currentProfile[i].type;
                    }
                    else if (OurContent.currentProfile[i].type == "Patrol unit")
                    {
                        ourObjectives.targets[4]++;
                        ourObjectives.names[4] = OurContent.currentProfile[i].type;

                    }
                    else if (OurContent.currentProfile[i].type == "Enemy Attack Helicopter" || OurContent.currentProfile[i].type == "Enemy F-18 Hornet")
                    {
                        ourObjectives.targets[5]++;
                        ourObjectives.names[5] = OurContent.currentProfile[i].type;
                    }
                    else if (OurContent.currentProfile[i].type == "Enemy Mech unit")
                    {
                        ourObjectives.targets[6]++;
                        ourObjectives.names[6] = OurContent.currentProfile[i].type;
                    }
                    else if (OurContent.currentProfile[i].type.Contains("Abandoned"))
                    {
                        ourObjectives.targets[7]++;
                        ourObjectives.names[7] = OurContent.currentProfile[i].type;
                    }
                    #endregion

                    #region objectives non-unique...
                    // This test is separate from the chain above, so one entry can count in a
                    // fixed slot and as a target. Only consecutive entries with the same name
                    // share a slot: names A, A, B, A give slot 8 a count of 2 and slots 9 and 10 a
                    // count of 1 each.
                    if (OurContent.currentProfile[i].type.Contains("target"))
                    {
                        if (counter == -1)
                        {
                            counter = 8;
                            currentTarget = OurContent.currentProfile[i].name;
                        }

                        if(currentTarget != OurContent.currentProfile[i].name)                        
                        {
                            counter++;
                            currentTarget = OurContent.currentProfile[i].name;
                            ourObjectives.targets[counter]+= 1;
                            // A slot's caption is the target name, a line break and the type of
                            // the last entry counted in it.
                            ourObjectives.names[counter] = currentTarget + "\n" +OurContent.currentProfile[i].type;
                        }
                        else
                        {
                            ourObjectives.targets[counter] += 1;
                            ourObjectives.names[counter] = currentTarget + "\n" + OurContent.currentProfile[i].type;
                        }

                    }
                    #endregion

                
            }

            // Unused slots stay at zero count when the arrays are handed to BeginGame.
            missionData.BeginGame(ourObjectives.names, ourObjectives.targets, true);
        }

        #region UnloadContent...

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            // Removes the Camera and Physics services that LoadContent registers and clears the
            // engine's game screens.
            Engine.Services.RemoveService(typeof(Camera));
            Engine.Services.RemoveService(typeof(Physics));
            Engine.GameScreens.Clear();
        }

        #endregion

       
        /// <summary>
        /// Copies menu selections into the current profile by fixed position. audioVideo items 0 to
        /// 3 are HUD panel, verbal reports, music and vibrate. gamePlay items 0 to 5 are team,
        /// driver, gunner and commander orders, preferred crewman and difficulty. switchEvent's id
        /// 3 branch copies them back the same way.
        /// </summary>
        void commitSettings()
        {
            profile.currentProfile.hudPanel = menuControl.audioVideo.itemList[0].itemSelectionIndex;
            profile.currentProfile.verbalReports = menuControl.audioVideo.itemList[1].itemSelectionIndex;
            profile.currentProfile.music = menuControl.audioVideo.itemList[2].itemSelectionIndex;
            profile.currentProfile.vibrate = menuControl.audioVideo.itemList[3].itemSelectionIndex;
            profile.currentProfile.team = menuControl.gamePlay.itemList[0].itemSelectionIndex;
            profile.currentProfile.driverOrder = menuControl.gamePlay.itemList[1].itemSelectionIndex;
            profile.currentProfile.gunnerOrder = menuControl.gamePlay.itemList[2].itemSelectionIndex;
            profile.currentProfile.commanderOrder = menuControl.gamePlay.itemList[3].itemSelectionIndex;
            profile.currentProfile.preferredCrewman = menuControl.gamePlay.itemList[4].itemSelectionIndex;
            profile.currentProfile.difficulty = menuControl.gamePlay.itemList[5].itemSelectionIndex;
        }

        /// <summary>
        /// Thread doLoad...
        /// </summary>
        void Doload(Object source, Timer3.ElapsedEventArgs e)
        {
            try
            {
                // This runs on the timer thread and OpenGL only draws from the game's thread, so it
                // just advances the loading text; the game's Draw shows the "Loading" window.
                loadingTicks++;
                // With the 50 ms interval set in LoadContent, an underscore is added every eighth
                // tick, about every 400 ms.
                if (loadingTicks % 8 == 0)
                    loadingText += "_";
            }
            catch { }
        }

        /// <summary>
        /// Runs Reset with the loading timer on so Doload keeps extending loadingText meanwhile;
        /// success clears the text and stops the timer.
        /// </summary>
        void setReset()
        {
            try
            {
                Timer2.ourTimer.Enabled = true;
                loadingText += "Begin War Games Initialization.\n";
                Reset();
                loadingText = "";
                Timer2.ourTimer.Enabled = false;
            }
            catch (Exception e)
            {
                // On any failure, the accumulated loading text, the message and the full exception
                // go into messageBox. The active menu is ended and menuOptions woken so the player
                // can choose again; memory is collected and the timer stopped.
                messageBox = loadingText + "\nLoad Failed\n" + e.Message + "\n" + e.ToString();
                menuControl.activeMenu.runningState = WindowState.Ending;
                menuControl.activeMenu = menuControl.menuOptions;
                menuControl.activeMenu.WakeUp();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();

                Timer2.ourTimer.Enabled = false;
            }

        }

        /// <summary>
        /// Handles profile.notifyActive by id, in independent ifs so one id can run several
        /// branches. Id 0 checks storage and the first sign-in load, refreshes the storage text and
        /// raises filesRequest. Id 3 reloads profiles, returns to the main menu and copies the
        /// profile into the menus. The game exits when id equals numTreads.
        /// </summary>
        public void switchEvent(int id)
        {
            if (id == 0)
            {
                // With no connected device, or storage turned off, the save menu is marked dead.
                if (profile.device == null || !profile.device.IsConnected || profile.noStorage)
                {
                    menuControl.saveMenu.dead = true;
                }
                else
                {
                    // Only on the first id 0, and with a gamer present, the profile file is named
                    // after the gamertag and a load is requested behind the hold menu; firstLoad
                    // is cleared after any id 0.
                    if (menuControl.firstLoad)
                    {
                        if (profile.gamer != null)
                        {
                            profile.currentProfile.filename = profile.gamer.Gamertag;
                            profile.loadRequest = true;
                            menuControl.holdMenu.runningState = WindowState.Starting;
                        }
                    }
                    if (profile.profileLoaded && profile.signedIn)
                        menuControl.saveMenu.dead = false;
                }
                menuControl.firstLoad = false;
            }
            if (id == 1 || id == 3)
            {
                menuControl.loadProfiles();
            }

            if (id == numTreads)
            {
                Exit();
            }

            if (id == 0 && profile.device != null && profile.device.IsConnected)
            {
                MenuWindow.MenuItem pItem = menuControl.gameOptions.itemList[2];
                // Sizes are divided by 1,000,000, so they show in decimal megabytes; the all-#
                // format prints 512000000 bytes as 512 and prints nothing for zero.
                pItem.itemCampaign = String.Format("{0:###,###,###,###}", profile.device.TotalSpace / 1000000L) + " MegaBytes Total.\n" +
                    String.Format("{0:###,###,###,###}", profile.device.FreeSpace / 1000000L) + " MegaBytes Free.";
                menuControl.gameOptions.itemList[2] = pItem;
            }

            // The return to the main menu is skipped while the options or end-game menu is
            // showing; otherwise the first item reads "Resume Game" with a loaded profile and "New
            // Game" without.
            if (id == 4 && menuControl.activeMenu != menuControl.menuOptions && menuControl.activeMenu != menuControl.endGameMenu)
            {
                menuControl.holdMenu.runningState = WindowState.Ending;
                menuControl.activeMenu.runningState = WindowState.Ending;
                menuControl.activeMenu = menuControl.menuMain;
                menuControl.activeMenu.WakeUp();

                // Menu items are read, changed and written back into itemList, the pattern every
                // item edit here follows.
                MenuWindow.MenuItem pItem = menuControl.menuMain.itemList[0];
                if (profile.profileLoaded)
                {
                    pItem.itemText = "Resume Game";
                    menuControl.menuMain.itemList[0] = pItem;
                    menuControl.saveMenu.dead = false;
                }
                else
                {
                    pItem.itemText = "New Game";
                    menuControl.menuMain.itemList[0] = pItem;
                }
            }

            // Ids 0, 2 and 4 all raise filesRequest, which Reset clears again.
            if (id == 0 || id == 2 || id == 4)
            {
                profile.filesRequest = true;
            }

            if (id == 3)
            {
                menuControl.activeMenu.runningState = WindowState.Ending;
                menuControl.holdMenu.runningState = WindowState.Ending;

                menuControl.activeMenu = menuControl.menuMain;
                menuControl.activeMenu.WakeUp();

                MenuWindow.MenuItem pItem = menuControl.menuMain.itemList[0];
                if (profile.profileLoaded)
                {
                    pItem.itemText = "Resume Game";
                    menuControl.menuMain.itemList[0] = pItem;
                    menuControl.gameStatus.dead = false;
                }
                else
                {
                    pItem.itemText = "New Game";
                    menuControl.menuMain.itemList[0] = pItem;
                }


                menuControl.menuMain.selectedItem = 0;




                menuControl.menuOptions.dead = false;
                // Mission numbers are stored one-based, so a profile on mission 3 of its campaign
                // selects index 2 in that campaign's item.
                menuControl.menuOptions.selectedItem = profile.currentProfile.campaign;
                pItem = menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem];
                pItem.itemSelectionIndex = profile.currentProfile.mission[profile.currentProfile.campaign] - 1;
                menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem] = pItem;

                // Copies the saved settings back into the menus at the positions commitSettings
                // reads them from.
                pItem = menuControl.audioVideo.itemList[0];
                pItem.itemSelectionIndex = profile.currentProfile.hudPanel;
                menuControl.audioVideo.itemList[0] = pItem;

                pItem = menuControl.audioVideo.itemList[1];
                pItem.itemSelectionIndex = profile.currentProfile.verbalReports;
                menuControl.audioVideo.itemList[1] = pItem;

                pItem = menuControl.audioVideo.itemList[2];
                pItem.itemSelectionIndex = profile.currentProfile.music;
                menuControl.audioVideo.itemList[2] = pItem;

                pItem = menuControl.audioVideo.itemList[3];
                pItem.itemSelectionIndex = profile.currentProfile.vibrate;
                menuControl.audioVideo.itemList[3] = pItem;

                pItem = menuControl.gamePlay.itemList[0];
                pItem.itemSelectionIndex = profile.currentProfile.team;
                menuControl.gamePlay.itemList[0] = pItem;

                pItem = menuControl.gamePlay.itemList[1];
                pItem.itemSelectionIndex = profile.currentProfile.driverOrder;
                menuControl.gamePlay.itemList[1] = pItem;

                pItem = menuControl.gamePlay.itemList[2];
                pItem.itemSelectionIndex = profile.currentProfile.gunnerOrder;
                menuControl.gamePlay.itemList[2] = pItem;

                pItem = menuControl.gamePlay.itemList[3];
                pItem.itemSelectionIndex = profile.currentProfile.commanderOrder;
                menuControl.gamePlay.itemList[3] = pItem;

                pItem = menuControl.gamePlay.itemList[4];
                pItem.itemSelectionIndex = profile.currentProfile.preferredCrewman;
                menuControl.gamePlay.itemList[4] = pItem;

                pItem = menuControl.gamePlay.itemList[5];
                pItem.itemSelectionIndex = profile.currentProfile.difficulty;
                menuControl.gamePlay.itemList[5] = pItem;

                // The campaign and mission captions use the same one-based mission number, so
                // mission 3 takes itemSelection[2].
                profile.currentProfile.campaignText = menuControl.menuOptions.itemList[profile.currentProfile.campaign].itemText;
                profile.currentProfile.missionText = menuControl.menuOptions.itemList[profile.currentProfile.campaign].itemSelection[profile.currentProfile.mission[profile.currentProfile.campaign] - 1];

            }

        }

        /// <summary>
        /// Handler for menuControl.warning: tells missionData to shut down, does nothing before
        /// missionData exists, and swallows any error.
        /// </summary>
        public void killProfile()
        {
            try
            {
                if (missionData != null)
                    missionData.kill();
            }
            catch { }
        }

        #region LoadContent...

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Loads what every battle shares: font, menu, engine services, effects, textures,
            // models, tread models and audio. It then creates the loading timer, missionData and
            // the music player; the battle itself comes from Reset.
            hudActive = false;
            ourGameObjects.Clear();
            font = Content.Load<SpriteFont>("Font\\Pesca");

            profile.spriteFont = font;

            // Menu and profile events are wired here, so menu warnings go to killProfile and
            // profile notices to switchEvent.
            menuControl = new MenuControl(this, spriteBatch, font, Content);
            menuControl.warning += new MenuControl.Warning(killProfile);
            profile.notifyActive += new profile.Activation(switchEvent);

            // InnovationEngine class provides core components of the engine, for more details see the component
            Engine.SetupEngine(graphics, this);

            // Camera and Physics are registered as engine services here and removed again in
            // UnloadContent; ourPhysics is read back from the service container.
            camera = new FPSCamera();
            Engine.Services.AddService(typeof(Camera), camera);

            Engine.Services.AddService(typeof(Physics), new Physics());

            ourPhysics = Engine.Services.GetService<Physics>();

            camera.Position = cameraPosition;

            bumpmapEffect = Content.Load<Effect>(@"Effects\Shader");
            baseEffect = Content.Load<Effect>(@"Effects\NormalMapping");

            OurContent.LoadObjects();

            #region OurContent...

            OurContent.flameTexture = Content.Load<Texture2D>(@"Textures/flame");
            OurContent.noiseTexture = Content.Load<Texture3D>(@"Textures/noise4");
            OurContent.flameEffect = Content.Load<Effect>(@"Effects/BillboardFlame");
            target1 = Content.Load<Texture2D>(@"Textures/target1");
            target2 = Content.Load<Texture2D>(@"Textures/target2");
            buttonA = Content.Load<Texture2D>(@"Textures\commandY2"); // Load the texture (from binary)

            sphereModel = Content.Load<Model>(@"Models\sphere"); // Load the model (from binary)

            boxModel = Content.Load<Model>(@"Models\ig_box"); // Load the box model (from binary)
            skyboxModel = Content.Load<Model>(@"Skybox/skybox");
            viewBack = Content.Load<Texture2D>(@"Guages\viewBack");

            #endregion

            skyboxTextures = new Texture2D[1];
            skyboxTextures[0] = Content.Load<Texture2D>(@"Models\camo1");
            skyboxTextures2 = Content.Load<TextureCube>(@"Skybox/NormalizeCubeMap");

            #region Instrumentation Setup...

            needle = Content.Load<Texture2D>(@"Guages\needle");
            // The needle's origin is its centre, so it turns about its middle when drawn rotated.
            origin2.X = needle.Width / 2;
            origin2.Y = needle.Height / 2;

            bumpgrassTexture = Content.Load<Texture2D>(@"Bumpmaps\rockNormal");
            damageMeter = Content.Load<Texture2D>(@"Guages\damage");

            #endregion

            skyboxTexture = Content.Load<TextureCube>(@"Skybox/SkyCubeMap");
            // The normalising cube map and the sky cube map are bound to baseEffect's parameters
            // here.
            baseEffect.Parameters["NormalizeCubeTexture"].SetValue(skyboxTextures2);
            baseEffect.Parameters["reflectionCubeTexture"].SetValue(skyboxTexture);

            tankModel = LoadTank("Models\\carewm1", out skyboxTextures, Content.Load<Effect>(@"Effects\Shader"));
            sixlinks = Content.Load<Model>(@"Models\link");
            // The link model and every tread model are stretched 1.2 times along X at their root
            // transform.
            sixlinks.Root.Transform *= Matrix.CreateScale(new Vector3(1.2f, 1, 1));

            // Tread models t0 to t(numTreads - 1) fill treads, so the array must hold at least
            // numTreads slots.
            for (int i = 0; i < numTreads; i++)
            {
                treads[i] = Content.Load<Model>(@"Models\t" + i);
                treads[i].Root.Transform *= Matrix.CreateScale(new Vector3(1.2f, 1, 1));
            }

            #region Audio Setup...

            // Both sound banks are opened from the same .xsb file on one audio engine; soundBank2
            // plays the rumble cue here and in Reset.
            OurContent.audioEngine = new AudioEngine(@"Content\Audio\TutorialAudio.xgs");
            OurContent.waveBank = new WaveBank(OurContent.audioEngine, @"Content\Audio\Wave Bank.xwb");
            OurContent.soundBank = new SoundBank(OurContent.audioEngine, @"Content\Audio\Sound Bank.xsb");
            OurContent.soundBank2 = new SoundBank(OurContent.audioEngine, @"Content\Audio\Sound Bank.xsb");
            OurContent.audioCategory = OurContent.audioEngine.GetCategory("Default");
            OurContent.audioCategory.SetVolume(.5f);
            #endregion

            // The loading timer fires Doload every 50 ms but stays off until setReset enables it.
            Timer2.ourTimer = null;
            Timer2.ourTimer = new Timer3(50);
            Timer2.ourTimer.Elapsed += new Timer3.ElapsedEventHandler(Doload);

            Timer2.ourTimer.Interval = 50;
            Timer2.ourTimer.Enabled = false;

            #region Draw the card and load first scene, windmill park panning

            try
            {
                OurContent.soundBank2.GetCue("rumble2").Play();
            }
            catch { }

            #endregion

            #region Initialize 1st Scene

            base.LoadContent();
            // missionData receives heightMapInfo by ref; the music player is created only if none
            // exists yet and plays when the profile's music setting is 0.
            missionData = new Data(Content, spriteBatch, font, ref heightMapInfo);

            // An empty GameTime drives one base.Update so the components added so far run once.
            GameTime f = new GameTime();
            if (theAudio == null)
            {
                theAudio = new MusicPlayer(this, spriteBatch, font, Content);
                Components.Add(theAudio);
            }
            if (profile.currentProfile.music == 0)
            {
                theAudio.reset();
                theAudio.play();
            }
            base.Update(f);

            loadingText = "";
            #endregion
            
        }

        #endregion

        #region ProcessInput...

        /// <summary>
        /// ProcessInput lets the game respond to player input
        /// </summary>
        /// <param name="gameTime">Time passed since last called</param>
        private void ProcessInput(GameTime gameTime)
        {
            #region Delay...

            // Once the player's tank is running, the camera switches to
            // CameraPositionOffsetRunning; AddToCameraPosition is called on every pass with a zero
            // vector.
            if (tanks[tankIndex].tankOverallStatus.thePowerState == Tank.PowerState.Running)
            {
                CameraPositionOffset = CameraPositionOffsetRunning;
            }
            AddToCameraPosition(Vector3.Zero);

            #endregion
        }

        #endregion

       
    }
}
