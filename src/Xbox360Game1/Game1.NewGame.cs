/*
 * Sets up and tears down a mission. newGame reads the level picked in the menu and calls
 * killOldGame to clear the previous mission. It then rebuilds the camera and physics services,
 * terrain, ocean, the tanks, a reusable projectile pool and two interface timers, and finishes
 * with City. killOldGame takes missiles, tanks, helicopters and every leftover entry of
 * ourGameObjects out of Components and the physics system, catching errors one object at a time so
 * teardown keeps going. createHelo appends a helicopter at helos[numHelos] whose ourIndex is its
 * position in ourGameObjects, and freeUnit credits the profile when a unit of the player's team is
 * freed.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace Xbox360Game1
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Builds the helicopter at slot numHelos, ties it to an earlier unit of team ID / 100,
        /// gives it a physics box and controller, and registers it; numHelos is raised only at the
        /// end, so helos[numHelos] must be an empty, allocated slot on entry.
        /// </summary>
        private void createHelo(int ID, Vector3 tankPosition, Vector3 rotation)
        {
            int index = numHelos;

            // Content2 is replaced by a fresh ContentManager on each call; the same instance is
            // passed to the Helo below.
            Content2 = new ContentManager(base.Services);
            Content2.RootDirectory = "Content";

            Model newModel;

            // ID 4100 alone gets the Hornet model; every other ID gets the gunship.
            if (ID != 4100)
                newModel = LoadModel("Models\\GunshipWhole", out skyboxTextures,
                    Content2.Load<Effect>("Effects\\Shader"));
            else
                newModel = LoadModel("Models\\Hornet", out skyboxTextures,
                    Content2.Load<Effect>("Effects\\Shader"));
            // Multiplies into the root bone transform, so the model is drawn at 0.625 of its
            // authored size.
            newModel.Root.Transform *= Matrix.CreateScale(0.625f);

            helos[index] = new Helo(1, numHelos, newModel, bumpmapEffect2, ref ourGameObjects,
                "Attack Helicopter", this, Content2);

            // Scans earlier helicopters from newest to oldest. With index 0 the loop never runs,
            // and tankID, team and leadIndex keep whatever the Helo constructor set.
            for (int i = index - 1; i >= 0; i--)
            {
                // is a team is found, use corresponding team leader as lead unit
                if (helos[i].tankOverallStatus.team == (ID / 100))
                {
                    // Numbers this unit one past the newest same-team helicopter, e.g. a match
                    // with tankID 4101 gives 4102, and leads it by that helicopter's ourIndex.
                    helos[index].tankOverallStatus.tankID = helos[i].tankOverallStatus.tankID+1;
                    helos[index].tankOverallStatus.team = helos[i].tankOverallStatus.team;
                    helos[index].leadIndex = helos[i].ourIndex;
                    helos[index].tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.Patrol;
                    break;
                }
                else if (i == 0)
                {
                    // Reached only when i is 0 and no match was found at any index, so this
                    // helicopter starts its own team with the requested ID and no leader.
                    helos[index].tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.Patrol;
                    helos[index].tankOverallStatus.tankID = ID;
                    helos[index].tankOverallStatus.team = ID / 100;
                    helos[index].leadIndex = -1;
                }
            }

            // If not team leader, grab formation leader instead
            if (helos[index].tankOverallStatus.tankID % 100 == 0)
            {
                // Runs when tankID is a multiple of 100, e.g. ID 4100 with no earlier team-41
                // helicopter. It then looks for the newest tank on team ID / 100.
                for (int i = numTanks - 1; i >= 0; i--)
                {
                    // is a team is found, use corresponding team leader as lead unit
                    if (tanks[i].tankOverallStatus.team == (ID / 100))
                    {
                        // A matching tank with tankID 4103 gives this helicopter 4104, led by that
                        // tank's ourIndex in FollowMe mode rather than Patrol.
                        helos[index].tankOverallStatus.tankID = tanks[i].tankOverallStatus.tankID +1;
                        helos[index].tankOverallStatus.team = tanks[i].tankOverallStatus.team;
                        helos[index].leadIndex = tanks[i].ourIndex;
                        helos[index].tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.FollowMe;
                        break;
                    }
                    else if (i == 0)
                    {
                        // No tank on the team either, so the helicopter stays a patrolling leader
                        // with the requested ID.
                        helos[index].tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.Patrol;
                        helos[index].tankOverallStatus.tankID = ID;
                        helos[index].tankOverallStatus.team = ID / 100;
                        helos[index].leadIndex = -1;
                    }
                }
            }

            // unitKind 1 is what freeUnit counts as a helicopter.
            helos[index].tankOverallStatus.unitKind = 1;

            // determine tank position based on height map, add half the height of the tank for 
            // good measure
            tankPosition.Y = heightMapInfo.GetHeight(tankPosition) + .5f;
            // Y is taken from the height map first, so the physics box below spawns relative to
            // the ground height at this point.
            helos[index].initialPosition = tankPosition;

            // Box extents match the Scale set below; it sits at the model's centre offset plus the
            // spawn point, with the given rotation.
            Innovation.BoxObject testBox = new Innovation.BoxObject(new Vector3(2.8f, 1.5f, 5.5f), helos[index].theCenter + helos[index].initialPosition, rotation);
            helos[index].theBullet = new Innovation.PhysicsActor(null, testBox);
            // Collisions on this box are routed to the helicopter's own handler.
            helos[index].theBullet.PhysicsObject.CollisionSkin.callbackFn += helos[index].handleCollisionDetection;
            helos[index].theBullet.Scale = new Vector3(2.8f, 1.5f, 5.5f);
            helos[index].theBullet.PhysicsObject.Mass = 500.0f;
            // The collision ID is 400 plus the list count read before the Add below, so it equals
            // 400 + ourIndex.
            helos[index].theBullet.PhysicsObject.CollisionSkin.ID = 400 + ourGameObjects.Count;
            helos[index].theBullet.PhysicsObject.Velocity = Vector3.Zero;
            // The controller is added to the current JigLibX physics system and then bound to this
            // body, in that order.
            helos[index].Controller = new HeloController();
            JigLibX.Physics.PhysicsSystem.CurrentPhysicsSystem.AddController(helos[index].Controller);
            helos[index].Controller.Initialize(helos[index].theBullet.PhysicsObject.Body);
            helos[index].theBullet.avoid = 10.0f; // this is time interval that unit goes foward when being told to get away
            // Explosions raised by the unit go to detonate, and completion notices go to
            // notifyComplete.
            helos[index].Changed += new Helo.ChangedEventHandler(detonate);
            helos[index].theBullet.explosivePower = 100000.0f;
            helos[index].notifyComplete += new Helo.Complete(notifyComplete);
            helos[index].SunDirection = lensFlare.LightDirection;
            helos[index].tankReflectionColor = new Vector4(lensFlare.sunColor, 1);
            // Loads with the height map of the current terrain; the particle systems are assigned
            // after this call.
            helos[index].Load(base.Content, ref heightMapInfo);
            helos[index].dustG = dustG;
            helos[index].mudG = mudG;
            helos[index].fireParticles = fireParticles;
            helos[index].smokePlumeParticles = smokePlumeParticles;
            helos[index].explosionParticles = explosionParticles;
            helos[index].explosionSmokeParticles = projectileTrailParticles;
            helos[index].openfire = bulletFire;
            helos[index].openSmoke = bulletSmoke;
            helos[index].powderG = powderG;
            // Read before the Add two lines down, so ourIndex is the index this helicopter will
            // have in ourGameObjects.
            helos[index].ourIndex = ourGameObjects.Count;


            helos[index].isWater = ourTerrain.isWater;
            helos[index].waterHeight = ourTerrain.waterHeight;
            ourGameObjects.Add(helos[index]);
            Components.Add(helos[index]);

            // Advancing the count last keeps index and the constructor argument equal to the slot
            // just filled.
            numHelos++;
        }


        /// <summary>
        /// Marks a freed unit's objective as complete and raises the profile counter for its kind,
        /// but only when the unit at ourGameObjects[id] is on the same team as the player's tank,
        /// tanks[tankIndex].
        /// </summary>
        private void freeUnit(int id, string text)
        {
            // Any exception, such as an id outside ourGameObjects or a null entry, is swallowed
            // and nothing is credited.
            try
            {
                if (ourGameObjects[id].tankOverallStatus.team == tanks[tankIndex].tankOverallStatus.team)
                {
                    missionData.Complete(text);
                    // unitKind 0 counts as a tank, 1 as a helicopter and 2 as a mech; other values
                    // count as none.
                    if (ourGameObjects[id].tankOverallStatus.unitKind == 0)
                        profile.numTanks++;
                    else if (ourGameObjects[id].tankOverallStatus.unitKind == 1)
                        profile.numHelos++;
                    else if (ourGameObjects[id].tankOverallStatus.unitKind == 2)
                        profile.numMechs++;
                }

            }
            catch { }
        }

        /// <summary>
        /// Releases everything the previous mission put into Components and the physics system. It
        /// uses ourPhysics, so newGame calls it before the physics service is replaced.
        /// </summary>
        private void killOldGame()
        {
            // Timer2 is paused for the whole teardown and killed at the end.
            threadIndex = -1;
            Timer2.TimerPause();

            try
            {
                // Each missile has its own try, so one failing missile does not stop the rest from
                // being released.
                foreach (Bullet el in missiles)
                {
                    try
                    {
                        if (el != null)
                        {
                            if (Components.Contains(el))
                                Components.Remove(el);
                            // The body is removed from the physics system before it is disabled
                            // and before the actor and bullet are disposed.
                            ourPhysics.PhysicsSystem.RemoveBody(el.theBullet.PhysicsObject.Body);
                            el.theBullet.PhysicsObject.Body.DisableBody();
                            el.theBullet.DisableComponent();
                            el.theBullet.Dispose();
                            el.theBullet.PhysicsObject.Body = null;
                            el.theBullet = null;
                            el.Dispose();
                        }
                    }
                    catch { }
                }
                // Stops all sounds in the category at once instead of letting them fade.
                OurContent.audioCategory.Stop(AudioStopOptions.Immediate);
                // Tanks are released only when ourGameObjects still has entries; the helicopter
                // pass below has no such check.
                if (ourGameObjects.Count > 0)
                {
                    for (int i = 0; i < numTanks; i++)
                    {
                        try
                        {
                            if (tanks[i] != null)
                            {
                                // The using block disposes the tank again on exit, after the
                                // explicit Unload and Dispose.
                                using (tanks[i])
                                {
                                    if (tanks[i].fireEffect != null)
                                    {
                                        Components.Remove(tanks[i].fireEffect);
                                        tanks[i].fireEffect.Dispose();
                                        tanks[i].fireEffect = null;
                                    }
                                    if (Components.Contains(tanks[i]))
                                        Components.Remove(tanks[i]);
                                    // Both the body and its collision skin leave the physics
                                    // system before the references are cleared and the controller
                                    // is detached.
                                    ourPhysics.PhysicsSystem.RemoveBody(tanks[i].theBullet.PhysicsObject.Body);
                                    ourPhysics.PhysicsSystem.CollisionSystem.RemoveCollisionSkin(tanks[i].theBullet.PhysicsObject.CollisionSkin);
                                    tanks[i].theBullet.PhysicsObject.CollisionSkin = null;
                                    tanks[i].theBullet.PhysicsObject.Body.DisableBody();
                                    tanks[i].theBullet.DisableComponent();
                                    tanks[i].theBullet.PhysicsObject.Body = null;
                                    tanks[i].theBullet.Dispose();
                                    tanks[i].theBullet = null;
                                    tanks[i].Controller.Unload();
                                    tanks[i].Controller.body0 = null;
                                    tanks[i].Controller.DisableController();
                                    tanks[i].Controller = null;
                                    tanks[i].Unload();
                                    tanks[i].Dispose();
                                }
                                // Clearing the slot lets later null checks skip it; numTanks
                                // itself is reset in newGame.
                                tanks[i] = null;
                            }
                        }
                        catch { }
                    }
                }
                // Same release order as the tanks, without a Controller.Unload call.
                for (int i = 0; i < numHelos; i++)
                {
                    try
                    {
                        if (helos[i] != null)
                        {
                            using (helos[i])
                            {
                                if (helos[i].fireEffect != null)
                                {
                                    Components.Remove(helos[i].fireEffect);
                                    helos[i].fireEffect.Dispose();
                                    helos[i].fireEffect = null;
                                }
                                if (Components.Contains(helos[i]))
                                    Components.Remove(helos[i]);
                                ourPhysics.PhysicsSystem.RemoveBody(helos[i].theBullet.PhysicsObject.Body);
                                ourPhysics.PhysicsSystem.CollisionSystem.RemoveCollisionSkin(helos[i].theBullet.PhysicsObject.CollisionSkin);
                                helos[i].theBullet.PhysicsObject.CollisionSkin = null;
                                helos[i].theBullet.PhysicsObject.Body.DisableBody();
                                helos[i].theBullet.DisableComponent();
                                helos[i].theBullet.PhysicsObject.Body = null;
                                helos[i].theBullet.Dispose();
                                helos[i].theBullet = null;
                                helos[i].Controller.body0 = null;
                                helos[i].Controller.DisableController();
                                helos[i].Controller = null;
                                helos[i].Unload();
                                helos[i].Dispose();
                            }
                            helos[i] = null;
                        }
                    }
                    catch { }
                }

                // Drains the list from the front and removes whatever physics objects remain,
                // including units already released above.
                while (ourGameObjects.Count > 0)
                {
                    // The inner catch makes sure the RemoveAt below still runs, so the loop always
                    // makes progress even if an entry's teardown throws.
                    try
                    {
                        if (ourGameObjects[0].theBullet != null)
                        {
                            using (ourGameObjects[0].theBullet)
                            {
                                if (Components.Contains(ourGameObjects[0]))
                                    Components.Remove(ourGameObjects[0]);
                                ourPhysics.PhysicsSystem.RemoveBody(ourGameObjects[0].theBullet.PhysicsObject.Body);
                                ourPhysics.PhysicsSystem.CollisionSystem.RemoveCollisionSkin(ourGameObjects[0].theBullet.PhysicsObject.CollisionSkin);
                                ourGameObjects[0].theBullet.PhysicsObject.CollisionSkin = null;
                                ourGameObjects[0].theBullet.PhysicsObject.Body.DisableBody();
                                ourGameObjects[0].theBullet.DisableComponent();
                                ourGameObjects[0].theBullet.PhysicsObject.Body = null;
                                if (ourGameObjects[0].theBullet.theController != null)
                                {
                                    ourGameObjects[0].theBullet.theController.DisableController();
                                    ourGameObjects[0].theBullet.theController = null;
                                }
                                ourGameObjects[0].theBullet.Dispose();
                                ourGameObjects[0].theBullet = null;
                            }
                        }
                    }
                    catch { }
                    ourGameObjects[0] = null;
                    ourGameObjects.RemoveAt(0);
                }
            }
            catch
            {
                // If anything outside the per-object guards throws, the list is simply emptied.
                ourGameObjects.Clear();
            }

            // Kills the timers; newGame later gets new ones from Timer2.TimerGet.
            Timer2.TimerKill();
        }

        /// <summary>
        /// Builds a mission from the selected level entry,
        /// menuControl.ourLevels[selectedItem][itemSelectionIndex], and appends progress text to
        /// loadingText for each stage.
        /// </summary>
        private void newGame()
        {
            // Each stage appends its name and then " (Complete)", so loadingText grows into a
            // progress log for the loading screen.
            loadingText += "\nPreparing game arena. ";

            loadingText += "\n\nConfiguring mission ";
            profile.resetRecord();

            OurContent.clear();
            // The level's num vector packs three counts: Z is the enemy team, X the number of
            // teams and Y the units per column.
            OurContent.enemyTeam = (int)menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].num.Z;
            commitSettings();

            // When the enemy team is the player's own team, the level's second mission type is
            // used.
            if(OurContent.enemyTeam == profile.currentProfile.team)
                OurContent.missionType = menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].missionType2;
            else
                OurContent.missionType = menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].missionType;

            // Player tank IDs are offset by 100 per team, e.g. team 3 gives baseTankId + 300.
            ourTankID = baseTankId + 100 * profile.currentProfile.team;
            numTeams = (int)menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].num.X;
            numUnitsPerColumn = (int)menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].num.Y;
            resetGame = false;

            loadingText += " (Complete)";

            loadingText += "\nRemove obsolete data";

            // The old mission must be torn down here, while ourPhysics still refers to the system
            // its bodies live in.
            killOldGame();
            if (ourTerrain != null)
                ourTerrain.killTerrain();

            loadingText += " (Complete)";

            loadingText += "\nSetup Objectives ";
            OurContent.running = false;
            // Cleared again even though killOldGame normally empties the list.
            ourGameObjects.Clear();

            // The using also disposes missionData on exit, after the explicit Dispose.
            if (missionData != null)
            {
                using (missionData)
                {
                    missionData.Dispose();
                }
            }
            missionData = null;
            missionData = new Data(base.Content, spriteBatch, font, ref heightMapInfo);
            // numTanks starts at the full grid of player-side tanks that tanks2 builds below.
            numTanks = (numTeams * numUnitsPerColumn);
            numHelos =  0;

            freeFlight = false;
            mouseActive = false;
            // Resets the camera to a 45-degree yaw and a slight downward pitch of pi/24 with free
            // flight and mouse look off.
            leftrightRot = MathHelper.PiOver4;
            updownRot = -MathHelper.Pi / 24;

            // Picks the player's tank by treating tanks as numTeams blocks of numUnitsPerColumn.
            // With no enemy team and player team 2 with 5 units per column, tankIndex is 10. When
            // the enemy is the player's own team, it is the first tank of the second block;
            // otherwise it is 0.
            if (numTeams == 1)
                tankIndex=0;
            else if (OurContent.enemyTeam == 0 && profile.currentProfile.team <= numTeams-1)
                tankIndex = (profile.currentProfile.team) * numUnitsPerColumn;
            else if (OurContent.enemyTeam == profile.currentProfile.team)
                tankIndex = numUnitsPerColumn;
            else
                tankIndex = 0;

            threadIndex = -1;

            loadingText += " (Complete)";

            loadingText += "\nSetting up physics. ";
            // Both services are removed and the physics system is cleared before new ones are
            // registered, so no body from the old mission stays simulated.
            Innovation.Engine.Services.RemoveService(typeof(Innovation.Camera));
            Innovation.Engine.Services.RemoveService(typeof(Innovation.Physics));
            ourPhysics.PhysicsSystem = null;
            JigLibX.Physics.PhysicsSystem.CurrentPhysicsSystem = null;
            Innovation.Engine.GameScreens.Clear();
            camera = null;
            camera = new Innovation.FPSCamera();
            Innovation.Engine.Services.AddService(typeof(Innovation.Camera), camera);
            Innovation.Engine.Services.AddService(typeof(Innovation.Physics), new Innovation.Physics());
            ourPhysics = null;
            // ourPhysics is fetched back from the service container, so it is the instance
            // registered above.
            ourPhysics = Innovation.Engine.Services.GetService<Innovation.Physics>();

            loadingText += " (Complete)";

            loadingText += "\nInitializing Terrain. ";

            // The previous terrain is unloaded and disposed before a new Content2 is created for
            // the next one.
            if (ourTerrain != null)
            {
                ourTerrain.Unload();
                ourTerrain.Dispose();
            }
            ourTerrain = null;

            Content2 = null;
            Content2 = new ContentManager(base.Services);
            Content2.RootDirectory = "Content";

            lensFlare.sunColor = menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].sunColor;
            lensFlare.LightDirection = Vector3.Normalize((menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].sunPosition));
            // Fog is the sun colour at half strength, e.g. a sun of (1, 0.8, 0.6) gives fog (0.5,
            // 0.4, 0.3) with full alpha.
            Vector3 fogColor = lensFlare.sunColor;
            fogColor.X = fogColor.X * .5f;
            fogColor.Y = fogColor.Y * .5f;
            fogColor.Z = fogColor.Z * .5f;
            GlobalShaderFog.FogColor = new Color(new Vector4(fogColor, 1.0f));

            // for some reason, failure to use sky cube map below yielded 
            // null exception
            if (menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].skybox != null)
                skyboxTexture = Content.Load<TextureCube>("Skybox\\" +  menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].skybox);
            else
                skyboxTexture = Content.Load<TextureCube>("Skybox\\SkyCubeMap");
             // The terrain also hands back heightData and heightMapInfo through out parameters.
             // Every later placement, the ocean size and the missiles use this new height map.
             ourTerrain = new TerrainMap(device, skyboxTexture, Content2, out heightData, out heightMapInfo, bumpmapEffect,
                 "Terrain\\" + levelMapFile, "Terrain\\" + levelFile, lensFlare.LightDirection * absoluteWorldScale, cityPosition, 6.0f, menuControl.ourFloorPlan, spriteBatch, ourGameObjects,
                 new Vector4(lensFlare.sunColor, 1), 
                 menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].t1,
                 menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].t2,
                 menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].t3,
                 menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].t4,
                 menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].b1,
                 menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].b2,
                 menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].b3,
                 menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].b4,
                 menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].tileSizeMod,
                 menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].waterHeight,
                 menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].isBillboard,
                 menuControl.ourLevels[menuControl.menuOptions.selectedItem][menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex].groundWeight);
             ocean = null;
             // The ocean is built only for levels with water. It sits at the terrain's water
             // height and is sized to the height map.
             if (ourTerrain.isWater)
             {
                 ocean = new Ocean();
                 ocean.LoadContent(graphics.GraphicsDevice, base.Content.Load<Effect>("Effects/oceanwater"),
                     base.Content.Load<Texture2D>("Textures/waterbumps"), null, skyboxTexture,
                     Matrix.CreateTranslation(0, ourTerrain.waterHeight, 0), (int)heightMapInfo.Width, (int)heightMapInfo.Height);
             }
            loadingText += " (Complete)";

            loadingText += "\nConstructing Tanks. ";
            // Builds the player-side grid of tanks at indices 0 to numTeams * numUnitsPerColumn -
            // 1.
            for (int j = 0; j < (numTeams * numUnitsPerColumn); j++) {
                tanks2(j);
            }

            // **** CREATE ENEMY TANKS
            Vector3 cityScale2 = new Vector3(ourTerrain.cityScale);
            // Each floor-plan cell with a value from 1 to 5 gets a tank.
            for (int i = 0; i < ourTerrain.floorPlan.GetLength(0); i++)
            {
                for (int j = 0; j < ourTerrain.floorPlan.GetLength(1); j++)
                {
                    if ((ourTerrain.floorPlan[i, j] > 0) && (ourTerrain.floorPlan[i, j] <= 5))
                    {
                        // Puts the tank at the centre of cell (i, j). The X and Z offsets are half
                        // a cell plus i or j whole cells from cityPosition; the 0.0f term adds
                        // nothing to Y.
                        Vector3 tankPosition = new Vector3(ourTerrain.cityPosition.X + ourTerrain.cityScale * 0.5f + i * 1.0f * cityScale2.X, 
                            ourTerrain.cityPosition.Y + cityScale2.Y * 0.5f + 0.0f * cityScale2.Y * 1.0f,
                            ourTerrain.cityPosition.Z + ourTerrain.cityScale * 0.5f + j * cityScale2.Z);
                        // The Y from the cell formula is replaced by the ground height plus 0.5.
                        tankPosition.Y = heightMapInfo.GetHeight(tankPosition) + .5f;
                        // A value of 1 is rewritten from the player tank's team. With baseTankId
                        // 100 and team 2 it becomes (200 - 100) / 100 + 1 = 2. The rewrite is
                        // stored back into floorPlan.
                        if(ourTerrain.floorPlan[i, j] == 1)
                            ourTerrain.floorPlan[i, j] = ((tanks[tankIndex].tankOverallStatus.team * 100 - baseTankId) / 100)+1;
                        // Cell value v yields tank ID baseTankId + 100 * (v - 1), e.g. v = 2 gives
                        // baseTankId + 100.
                        createTank(baseTankId + 100*ourTerrain.floorPlan[i, j]-100, tankPosition);
                        // For value 5 cells, the tank at index numTanks - 1 is registered with
                        // OurContent as a "Defence unit".
                        if(ourTerrain.floorPlan[i, j] == 5)
                            OurContent.add(tanks[numTanks-1].tankOverallStatus.tankType, "Defence unit", tanks[numTanks-1].tankOverallStatus.team);
                    }
                }
            }

            // LOAD MISSILES
            loadingText += " (Complete)";

            loadingText += "\nSetting up projectiles. ";
            // A fixed pool of 24 projectiles is created once per mission and reused; slot i is
            // parked at height 1000 + i so the spheres do not overlap before use, over the map
            // corner (1, 1): Bullet.Update kills a bullet off the map before its launch teleport.
            for (int i = 0; i < numMissiles; i++)
            {
                // Each slot has its own try, so a failed slot is skipped and the others are still
                // built.
                try
                {
                    if (missiles[i] != null)
                    {
                        missiles[i].Dispose();
                        missiles[i] = null;
                    }
                    missiles[i] = new Bullet(this, ref heightMapInfo);
                    // The spawn point is the map corner (1, 1000 + i, 1) with no rotation; the
                    // sphere radius is 0.2.
                    missiles[i].theBullet = new Innovation.PhysicsActor(null, new Innovation.SphereObject(.2f, (float)i * Vector3.Up + Vector3.Up * 1000f + new Vector3(1, 0, 1), Vector3.Zero));
                    // The collision sphere keeps radius 0.2; only the actor's scale is shrunk to
                    // 0.001.
                    missiles[i].theBullet.Scale = new Vector3(0.001f);
                    missiles[i].theBullet.PhysicsObject.Mass = 0.1f;
                    // All missiles share missileCollisionDetection, and the skin's missile field
                    // carries slot i so the handler can tell which missile hit.
                    missiles[i].theBullet.PhysicsObject.CollisionSkin.callbackFn += missileCollisionDetection;
                    missiles[i].theBullet.theController = new Innovation.Controller2();
                    JigLibX.Physics.PhysicsSystem.CurrentPhysicsSystem.AddController(missiles[i].theBullet.theController);
                    missiles[i].alive = false;
                    missiles[i].theBullet.PhysicsObject.CollisionSkin.missile = i;
                    missiles[i].theBullet.theController.Initialize(missiles[i].theBullet.PhysicsObject.Body);

                    // add particle effects
                    missiles[i].Projectile(explosionParticles, trailp, explosionSmokeParticles, smokePlumeParticles,
                        projectileTrailParticles, dustG, openfire, openSmoke, mudG, explosion2);

                    // The body starts inactive with alive false until the missile is fired.
                    missiles[i].theBullet.PhysicsObject.Body.SetInactive();
                    Components.Add(missiles[i]);
                }
                catch { }
            }

            // The first timer ticks every 5000 ms and the second every numTreads; both are left
            // disabled after their handlers are attached.
            interfaceT = null;
            interfaceT = Timer2.TimerGet(5000);
            interfaceT.Elapsed += new Timer3.ElapsedEventHandler(interfaceT_Elapsed);
            interfaceT.Interval = 5000;
            interfaceT.Enabled = false;
            interfaceT2 = null;
            interfaceT2 = Timer2.TimerGet(numTreads);
            interfaceT2.Elapsed += new Timer3.ElapsedEventHandler(interfaceT2_Elapsed);
            interfaceT2.Interval = numTreads;
            interfaceT2.Enabled = false;

            loadingText += " (Complete)";

            loadingText += "\nCreating world objects. ";

            // CREATE MISSION OBJECTIVES
            City();
            // Starts the camera moveSpeed units ahead of the player's tank along its forward
            // vector and 25 units up.
            camera.Position = tanks[tankIndex].Orientation.Forward * moveSpeed + Vector3.Up * 25;

            loadingText += " (Complete)";
            loadingText += "\nApplying player settings. ";
        }
    }
}
