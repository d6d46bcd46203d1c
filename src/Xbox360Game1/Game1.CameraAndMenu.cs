/*
 * Places the camera and builds its view matrices, updates every tank and helicopter each frame
 * (sound positions and firing), fills the HUD text for the player's tank, reacts to menu
 * selections, and builds brick walls out of physics objects. AddToCameraPosition moves the camera
 * and then calls UpdateViewMatrix. The next move is rotated by the cameraRotation that
 * UpdateViewMatrix stored. The state they share is tanks[tankIndex], the player's look angles
 * leftrightRot and updownRot, the freeFlight and ourCamera flags, and the camera object.
 * ProcessMenu compares the window returned by menuControl.MenuInput against each known window by
 * reference. It then changes profile, timer, audio and mission state to suit that window.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using Innovation;

#endregion Using Statements

namespace Xbox360Game1
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// In free flight, vectorToAdd is turned into world space and scaled by moveSpeed.
        /// Otherwise vectorToAdd is ignored and the camera is pinned to the player's tank, then
        /// pushed above the terrain and the water.
        /// </summary>
        void AddToCameraPosition(Vector3 vectorToAdd)
        {
            // cameraRotation is the value stored by the previous UpdateViewMatrix call, so the
            // move follows the current view.
            Vector3 rotatedVector = Vector3.Transform(vectorToAdd, cameraRotation);
            if (freeFlight)
            {
                // For example, with moveSpeed 2 and a rotated vector (0,0,-1), the camera moves 2
                // units along world -Z.
                camera.Position += moveSpeed * rotatedVector;
            }
            else
            {
                // When ourCamera is false, the offset follows the tank's orientation, its turret
                // yaw and 0.75 of its cannon pitch, so the view tracks the gun. When ourCamera is
                // true, only the tank's orientation is used, with a slightly longer forward shift
                // of 1.5 instead of 1.25.
                if (!ourCamera) camera.Position = tanks[tankIndex].Position2 + Vector3.Transform(1.25f * Vector3.Forward, tanks[tankIndex].Orientation2) + Vector3.Transform(CameraPositionOffset, Matrix.CreateRotationX(tanks[tankIndex].CannonRotation * .75f) * Matrix.CreateRotationY(tanks[tankIndex].oldTurretRotation) * tanks[tankIndex].Orientation2);
                else camera.Position = tanks[tankIndex].Position2 + Vector3.Transform(1.5f * Vector3.Forward, tanks[tankIndex].Orientation2) + Vector3.Transform(CameraPositionOffset, tanks[tankIndex].Orientation2);
                // The height clamps only apply over the heightmap; off the map the camera may go
                // below ground level.
                if (heightMapInfo.IsOnHeightmap(camera.Position))
                {
                    float height = heightMapInfo.GetHeight(camera.Position);
                    // The position is copied out, its Y is changed, and the whole vector is
                    // written back.
                    if (camera.Position.Y < height + 0.5f)
                    {
                        cameraPosition = camera.Position;
                        cameraPosition.Y = height + 0.5f;
                        camera.Position = cameraPosition;
                    }
                    // The water check runs second, so the final Y is the higher of the two floors.
                    // For example, ground at 3 and water at 5 give a floor of 5.75.
                    if (camera.Position.Y < ourTerrain.waterHeight + 0.75f)
                    {
                        cameraPosition = camera.Position;
                        cameraPosition.Y = ourTerrain.waterHeight + 0.75f;
                        camera.Position = cameraPosition;
                    }
                }
            }
            // The view is rebuilt after every move so the matrices never lag behind
            // camera.Position.
            UpdateViewMatrix();
        }
        /// <summary>
        /// Picks the camera rotation from the current mode, then builds View, ViewProj, the HUD
        /// view View2 and Target from camera.Position. Before a mission starts, it overrides the
        /// position and view with the mission's overview shot.
        /// </summary>
        void UpdateViewMatrix()
        {

            // The nested if/else picks one of four rotations. Free flight and orderIndex 2 (shown
            // as COMMAND in UpdateInterface) ignore the tank's orientation. The other two ride on
            // Orientation2.
            if (!freeFlight)
                if (tanks[tankIndex].orderIndex == 2)
                {
                    // The extra PI/2 on the yaw is added in every branch, so a leftrightRot of
                    // zero faces the same way in each mode.
                    cameraRotation = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot + (float)Math.PI / 2);
                }
                else if (!ourCamera)
                    cameraRotation = Matrix.CreateRotationX(updownRot - tanks[tankIndex].CannonRotation * 1f) * Matrix.CreateRotationY(leftrightRot + tanks[tankIndex].oldTurretRotation + (float)Math.PI / 2) * tanks[tankIndex].Orientation2;
                else cameraRotation = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot + (float)Math.PI / 2) * tanks[tankIndex].Orientation2;
            else cameraRotation = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot + (float)Math.PI / 2);
            Vector3 cameraOriginalTarget = new Vector3(0, 0, -1);
            Vector3 cameraOriginalUpVector = new Vector3(0, 1, 0);
            // The camera looks down -Z with +Y up; both vectors are turned by the same rotation so
            // they stay perpendicular.
            Vector3 cameraRotatedTarget = Vector3.Transform(cameraOriginalTarget, cameraRotation);
            Vector3 cameraFinalTarget = camera.Position + cameraRotatedTarget;
            // cameraRotatedUpVector is kept in a field so other code can read the current up
            // direction.
            cameraRotatedUpVector = Vector3.Transform(cameraOriginalUpVector, cameraRotation);
            viewMatrix = Matrix.CreateLookAt(camera.Position, cameraFinalTarget, cameraRotatedUpVector);
            // View2 is a second camera placed at ourTerrain.hudPosition that looks along the
            // tank's shot direction (trajectory minus bulletLoc).
            camera.Position2 = ourTerrain.hudPosition;
            camera.View = viewMatrix;
            camera.ViewProj = viewMatrix * projectionMatrix;
            camera.View2 = Matrix.CreateLookAt(ourTerrain.hudPosition, ourTerrain.hudPosition + Vector3.Normalize(tanks[tankIndex].trajectory - tanks[tankIndex].bulletLoc), Vector3.Up);
            // Projection must be set before the pre-mission block, which builds ViewProj from
            // camera.Projection.
            camera.Projection = projectionMatrix;
            camera.Projection2 = projectionMatrix2;
            camera.Target = cameraFinalTarget;
            camera.Rotation = cameraRotation;
            // Only Position, Target, View and ViewProj are replaced. Rotation and View2 keep their
            // tank-based values.
            if (!missionData.hasMissionBegun) //camera movement for floating above the stage
            {
                // This also overwrites the position set by AddToCameraPosition, so a free-flight
                // move made before the mission starts begins from missionData.camPosition.
                camera.Position = missionData.camPosition;
                camera.Target = missionData.tankPosition;
                camera.View = Matrix.CreateLookAt(missionData.camPosition, missionData.tankPosition, Vector3.Up);
                camera.ViewProj = camera.View * camera.Projection;
            }
        }
        /// <summary>
        /// Returns a point whose x and z are uniform in [-r, r], with r = 40 * sizeOfTank, and
        /// whose y is 2r - sqrt(r² + x² + z²). With r = 40, the centre gives y = 40 and the corner
        /// (40, 40) gives y ≈ 10.72.
        /// </summary>
        Vector3 RandomPointOnCircle()
        {
            float radius = 40 * tanks[tankIndex].sizeOfTank;
            double x = random.NextDouble() * 2 * radius - radius;
            double z = random.NextDouble() * 2 * radius - radius;
            double yValuePosative = Math.Sqrt(radius * radius + x * x + z * z);
            return new Vector3((float)x, (float)-yValuePosative + (2 * radius), (float)z);
        }

        /// <summary>
        /// Runs the per-frame update for every helicopter, then every tank, including the player's
        /// own. Each unit whose target is locked and whose attack state is active fires a missile.
        /// </summary>
        void UpdateTanks(GameTime gameTime)
        {
            for (int i = 0; i < numHelos; i++)
            {
                helos[i].emitter.Position = helos[i].Position;
                helos[i].emitter.Velocity = helos[i].Velocity;
                // The listener starts at the camera and is swung around the unit by a Y rotation
                // built from the view yaw, the player tank's heading and its turret angle. With no
                // rotation, the listener would sit exactly at the camera.
                helos[i].listener.Position = helos[i].Position - Vector3.Transform(helos[i].Position - camera.Position, Matrix.CreateRotationY(-leftrightRot + tanks[tankIndex].Yrotation - tanks[tankIndex].TurretRotation - (float)(Math.PI / 2)));
                // All listeners move with the player's tank, not with the unit, so Doppler is
                // relative to the player.
                helos[i].listener.Velocity = tanks[tankIndex].Velocity;
                // Tells each unit which index belongs to the player before UpdateTank runs.
                helos[i].tankIndex = tanks[tankIndex].ourIndex;
                helos[i].UpdateTank();
                // Firing needs a locked target, an Active machine state, and an attack state that
                // is neither NA nor Standby.
                if (helos[i].targetLocked && helos[i].tankOverallStatus.theTankState == Tank.MachineState.Active && (helos[i].tankOverallStatus.theAttackState != Tank.AttackState.NA && helos[i].tankOverallStatus.theAttackState != Tank.AttackState.Standby))
                {
                    FireMissleHelo(helos[i]);
                }
            }
            // Same sequence as the helicopter loop, but firing uses FireMissle instead of
            // FireMissleHelo.
            for (int i = 0; i < numTanks; i++)
            {
                tanks[i].emitter.Position = tanks[i].Position;
                tanks[i].emitter.Velocity = tanks[i].Velocity;
                tanks[i].listener.Position = tanks[i].Position - Vector3.Transform(tanks[i].Position - camera.Position, Matrix.CreateRotationY(-leftrightRot + tanks[tankIndex].Yrotation - tanks[tankIndex].TurretRotation - (float)(Math.PI / 2)));
                tanks[i].listener.Velocity = tanks[tankIndex].Velocity;
                tanks[i].tankIndex = tanks[tankIndex].ourIndex;
                tanks[i].UpdateTank();
                if (tanks[i].targetLocked && tanks[i].tankOverallStatus.theTankState == Tank.MachineState.Active && (tanks[i].tankOverallStatus.theAttackState != Tank.AttackState.NA && tanks[i].tankOverallStatus.theAttackState != Tank.AttackState.Standby))
                {
                    FireMissle(tanks[i]);
                }
            }
        }
        /// <summary>
        /// Fills commandData with the player's role label and the ToString of their motion orders,
        /// gun orders and command state. It also chooses the gunner status text in gunnerData.
        /// </summary>
        void UpdateInterface(GameTime gameTime)
        {
            // Any exception inside is caught and dropped, leaving the strings already assigned in
            // place.
            try
            {
                // orderIndex 0 is DRIVER, 1 is GUNNER and any other value is COMMAND; the labels
                // carry leading spaces that pad them.
                if (tanks[tankIndex].orderIndex == 0) commandData[0] = "  DRIVER";
                else if (tanks[tankIndex].orderIndex == 1) commandData[0] = " GUNNER";
                else commandData[0] = "COMMAND";
                {
                    commandData[1] = tanks[tankIndex].tankOverallStatus.theMotion.theOrders.ToString();
                    commandData[2] = tanks[tankIndex].tankOverallStatus.theWeapons.theMainGun.theOrders.ToString();
                    commandData[3] = tanks[tankIndex].tankOverallStatus.theCommandState.ToString();
                    // The checks run in priority order: Firing, then Reloading, then Target
                    // Aquired, then Tracking or Scanning mode, then No Target.
                    if (tanks[tankIndex].targetLockCount > 1 || tanks[tankIndex].afterFireT.Enabled)
                    {
                        gunnerData = "      Target Aquired";
                        // While afterFireT is enabled, Firing wins even when the lock count is
                        // low.
                        if (tanks[tankIndex].afterFireT.Enabled) gunnerData = "              Firing! ";
                        else if (!tanks[tankIndex].tankOverallStatus.theWeapons.theMainGun.canThisTankFire)
                        {
                            if (tanks[tankIndex].fireT.Enabled) gunnerData = "           Reloading ";
                        }
                    }
                    else if (tanks[tankIndex].tankOverallStatus.theWeapons.theMainGun.theWeaponsState == Tank.WeaponsState.GunLock || tanks[tankIndex].tankOverallStatus.theWeapons.theMainGun.theOrders == Tank.GunnerOrders.FreeFire)
                    {
                        // Reached with GunLock or FreeFire. FreeFire orders show Scanning mode
                        // even when the gun is also locked.
                        if (!(tanks[tankIndex].tankOverallStatus.theWeapons.theMainGun.theOrders == Tank.GunnerOrders.FreeFire))
                        {
                            gunnerData = "            Tracking";
                        }
                        else
                        {
                            gunnerData = "       Scanning mode";
                        }
                    }
                    else
                    {
                        gunnerData = "           No Target";
                    }
                    // targetColor is set to DarkBlue whenever the try block gets this far,
                    // whatever the text.
                    targetColor = Color.DarkBlue;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Runs every frame while menus are up. MenuInput returns the window chosen this frame, and
        /// the matching block updates state. Several blocks end the active window, point activeMenu
        /// at another one and call WakeUp. The old window must be marked Ending before activeMenu
        /// is reassigned, or the new window would be ended instead.
        /// </summary>
        private void ProcessMenu(GameTime gameTime)
        {
            MenuWindow menuSelection = menuControl.MenuInput(gameTime);
            // The hold window started by a load or save closes on a later frame, once
            // profile.devicePending drops to 0.
            if (profile.devicePending == 0 && menuControl.holdMenu.runningState == WindowState.Active)
            {
                menuControl.holdMenu.runningState = WindowState.Ending;
            }
            // Item 2 of the audio/video menu is a toggle: selection 0 plays audio, anything else
            // stops it.
            if (menuSelection == menuControl.audioVideo)
            {
                if (menuControl.audioVideo.itemList[2].itemSelectionIndex == 0) theAudio.play();
                else theAudio.stop();
            }
            // An empty filename is filled from the signed-in gamer's tag and saved at once; with
            // no gamer, nothing is saved.
            if (menuSelection == menuControl.menuOptions)
            {
                //autosave if there is not directory name
                if (profile.currentProfile.filename == "")
                    if (profile.gamer != null)
                    {
                        {
                            profile.currentProfile.filename = profile.gamer.Gamertag;
                            profile.profileLoaded = true;
                            commitSettings();
                        }
                    }
                // The item is read into a local, changed and stored back, so the list holds the
                // new text.
                MenuWindow.MenuItem temp;
                temp = menuControl.menuMain.itemList[0]; temp.itemText = "Resume Game"; menuControl.menuMain.itemList[0] = temp;
                menuControl.gameStatus.dead = false;
            }
            // Clears all storage state and asks for the device selector again, then returns to the
            // game options window.
            if (menuSelection == menuControl.storageDevice)
            {
                profile.noStorage = false;
                profile.killRequests();
                profile.device = null;
                profile.resetVariables();
                profile.showSelector = true;
                menuControl.activeMenu.runningState = WindowState.Ending;
                menuControl.activeMenu = menuControl.gameOptions;
                menuControl.activeMenu.WakeUp();
            }
            // With no connected device, a message box is shown; the file list is requested only
            // when the load menu is empty.
            if (menuSelection == menuControl.loadMenu)
            {
                if (profile.device == null || !profile.device.IsConnected)
                {
                    profile.messageBox();
                }
                // Both null and empty item lists trigger a new file request.
                if (menuControl.loadMenu.itemList == null || menuControl.loadMenu.itemList.Count == 0) profile.filesRequest = true;
            }
            if (menuSelection == menuControl.gameStatus)
            {
                missionData.gameStatus();
                showData = true;
                menuControl.activeMenu.runningState = WindowState.Ending;
                menuControl.activeMenu = menuControl.menuMain;
                menuControl.activeMenu.WakeUp();
            }
            if (menuSelection == menuControl.purchaseGame)
            {
                // Opens the XNA Guide marketplace for the controller stored in profile.ourControl.
                Guide.ShowMarketplace(profile.ourControl);
                menuControl.activeMenu.runningState = WindowState.Ending;
                menuControl.activeMenu = menuControl.menuMain;
                menuControl.activeMenu.WakeUp();

            }
            // Resets the options window to its first item and that item's choice to 0. It then
            // ends the newGame window itself rather than activeMenu.
            if (menuSelection == menuControl.newGame)
            {
                profile.textRequest = true;
                menuControl.menuOptions.selectedItem = 0;
                MenuWindow.MenuItem temp;
                temp = menuControl.menuOptions.itemList[0];
                temp.itemSelectionIndex = 0;
                menuControl.menuOptions.itemList[0] = temp;

                menuControl.newGame.runningState = WindowState.Ending;
                menuControl.activeMenu = menuControl.menuMain;
                menuControl.activeMenu.WakeUp();
            }
            // The profile name is the text of the selected load-menu item; the hold window is
            // shown only when a device is connected.
            if (menuSelection == menuControl.loadProfile)
            {
                profile.currentProfile.filename = menuControl.loadMenu.itemList[(menuControl.loadMenu.selectedItem)].itemText;
                profile.loadRequest = true;
                if (profile.device != null && profile.device.IsConnected) menuControl.holdMenu.runningState = WindowState.Starting;
            }
            // closeWindow stays set across frames until the starting window has finished closing.
            if (menuControl.activeMenu == menuControl.starting)
            {
                if (menuControl.starting.runningState == WindowState.Active)
                {
                    closeWindow = true;
                }
            }
            // On the frame closeWindow is set, this runs at once. It records the sign-in state,
            // calls setReset with dotrun true, then starts closing the starting window.
            if (closeWindow && menuControl.starting.runningState == WindowState.Active)
            {
                menuControl.dotrun = true;
                menuControl.xpos = 493;
                // lastSign is compared against profile.signedIn once the window goes Inactive.
                lastSign = profile.signedIn;
                setReset();
                menuControl.starting.runningState = WindowState.Ending;
                threadSwitch4 = false;
                menuControl.dotrun = false;
            }
            // Runs on a later frame, after the starting window has reached Inactive.
            if (closeWindow && menuControl.starting.runningState == WindowState.Inactive)
            {
                closeWindow = false;
                // If the sign-in state is unchanged, the menus simply close. If it changed, the
                // game is ended and the mission is killed, with any exception from kill ignored.
                if (lastSign == profile.signedIn) menuControl.menusRunning = false;
                else
                {
                    menuControl.activeMenu.runningState = WindowState.Ending;
                    menuControl.endGame();

                    try
                    {
                        missionData.kill();
                    }
                    catch
                    {
                    }
                }
            }
            if (menuSelection == menuControl.resetLevel)
            {

                menuControl.transition();
            }
            if (menuSelection == menuControl.resumeGameMenu)
            {
                // Resuming sets game audio to half volume. If item 2 of the pause menu is set to
                // 1, Timer2 is paused again right after being resumed.
                Timer2.TimerResume();
                OurContent.audioCategory.SetVolume(0.5f);
                OurContent.audioCategory.Resume();

                if (menuControl.pauseMenu.itemList[2].itemSelectionIndex == 1)
                {
                    Timer2.TimerPause();
                }
                else
                {
                }
            }
            if (menuSelection == menuControl.restate)
            {
                // Only runs when showData is false, so it cannot run again while data is being
                // shown.
                if (!showData)
                {
                    missionData.reState();
                    missionData.stay = true;
                    showData = true;
                    menuControl.activeMenu.runningState = WindowState.Ending;
                    menuControl.activeMenu = menuControl.pauseMenu;
                    menuControl.activeMenu.WakeUp();
                }
            }
            // commitSettings and saveRequest run even with no device; only the hold window depends
            // on a connected device.
            if (menuSelection == menuControl.saveMenu)
            {
                if (profile.device != null && profile.device.IsConnected)
                {
                    menuControl.saveMenu.runningState = WindowState.Inactive;
                    menuControl.holdMenu.runningState = WindowState.Starting;
                }
                commitSettings();
                profile.saveRequest = true;
            }
            // Revives the options and status windows before the transition.
            if (menuSelection == menuControl.columnFreeRoamMode)
            {
                menuControl.menuOptions.dead = false;
                menuControl.gameStatus.dead = false;
                menuControl.transition();
            }
            // Thread 5 is killed first, then the timer, then every thread index below tmgr2.Count,
            // and after an empty loop the game exits.
            if (menuSelection == menuControl.exitGame)
            {
                tmgr2.KillThread(5);
                Timer2.TimerKill();
                for (int i = 0; i < tmgr2.Count; i++)
                    tmgr2.KillThread(i);
                for (int i = 0; i < 1000000; i++) { }
                Exit();
            }
            // Stores this frame's selection so later frames can compare against it.
            oldMenuSelection = menuSelection;
        }

        /// <summary>
        /// Builds a grid of physics bricks dimension.X by Y by Z. posx is used as the world X
        /// coordinate and posz as world Z. Each brick is added both to ourObjects and to
        /// Components.
        /// </summary>
        void Wall(ref List<GameObject> ourObjects, float posx, float posz, Vector3 dimension, float size, float size2, Texture2D ourTexture, Texture2D ourBump, Vector3 ourscale, int detail)
        {
            Vector3 Position;
            // Every brick's Y is offset from the terrain height at (posx, posz) minus the
            // sizeOfTank field, so the whole wall follows that one point.
            float ypos = heightMapInfo.GetHeight(new Vector3(posx, 0, posz)) - sizeOfTank;
            for (int x = 0; x < dimension.X; x++)
                for (int y = 0; y < dimension.Y; y++)
                    for (int z = 0; z < dimension.Z; z++)
                    {
                        // Boxes are centred, so row y sits at (y + 0.5) * scale.Y. With scale.Y 2,
                        // rows 0 and 1 are centred at 1 and 3 above ypos.
                        Position = new Vector3(posx + x * size2 * ourscale.X, ourscale.Y * 0.5f + (float)y * ourscale.Y, posz + z * size * ourscale.Z);
                        Position.Y += ypos;
                        BoxObject oBox = new BoxObject(ourscale, Position, new Vector3(0, 0, 0));
                        GameObject oActor = new GameObject(this);
                        oActor.customModel.Model = null;
                        oActor.customModel.ourTexture = null;
                        oActor.theBullet = new PhysicsActor(null, oBox);
                        oActor.theBullet.avoid = 0.1f;
                        // The collision ID and ourIndex both come from the list count before Add,
                        // so they match the object's index in ourObjects.
                        oActor.theBullet.PhysicsObject.CollisionSkin.ID = 100 + ourObjects.Count;
                        // Only the bottom row starts as an inactive body; upper rows stay active.
                        if (y == 0) oActor.theBullet.PhysicsObject.Body.SetInactive();
                        oActor.theBullet.PhysicsObject.Body.Immovable = false;
                        oActor.theBullet.brick = ourTexture;
                        oActor.theBullet.bump = ourBump;
                        oActor.theBullet.ourDetail = detail;
                        // Each brick clones the effect so its parameters stay separate from the
                        // other bricks'.
                        oActor.theBullet.ourEffect = bumpmapEffect.Clone();
                        oActor.theBullet.Scale = ourscale * 1f;
                        // With scale (1,1,1), this gives 10 * 1 + 1000 = 1010.
                        oActor.theBullet.PhysicsObject.Mass = 10 * ourscale.X * ourscale.Y * ourscale.Z + 1000;
                        oActor.theBullet.sunDirection = lensFlare.LightDirection;
                        oActor.theBullet.description = "Column Segment!";
                        oActor.theBullet.name = "Column Segment";
                        oActor.ourIndex = ourObjects.Count;
                        oActor.Scale = ourscale;
                        oActor.tankOverallStatus.tankID = 0;
                        // Each body gets its own Controller2, which is registered with the physics
                        // system and then initialised with that body.
                        oActor.theBullet.theController = new Controller2();
                        PhysicsSystem.CurrentPhysicsSystem.AddController(oActor.theBullet.theController);
                        oActor.theBullet.theController.Initialize(oActor.theBullet.PhysicsObject.Body);
                        ourObjects.Add(oActor);
                        Components.Add(oActor);
                    }

            // A cap is half a brick high and size * scale.Z long.
            Vector3 ourScale = new Vector3(ourscale.X, ourscale.Y * 0.5f, size * ourscale.Z);
            // && binds tighter than ||, so this returns when size and dimension.X are both 1, or
            // when size2 and dimension.Z are both 1.
            if (size == 1 && dimension.X == 1 || size2 == 1 && dimension.Z == 1) return;
            // One layer of caps, one for each pair of neighbouring columns along Z, so dimension.Z
            // columns get dimension.Z - 1 caps.
            for (int x = 0; x < dimension.X; x++)
                for (int y = 0; y < 1; y++)
                    for (int z = 0; z < dimension.Z - 1; z++)
                    {
                        // The cap sits on top of the stack, centred halfway between columns z and
                        // z+1. With scale.Y 2 and 3 rows, the top is at 6, so a cap of height 1 is
                        // centred at 6.5.
                        Position = new Vector3(posx + x * ourScale.X * size2, ourScale.Y * 0.5f + ourscale.Y * dimension.Y, posz + z * ourScale.Z + 0.5f * ourScale.Z);
                        Position.Y += ypos;
                        BoxObject oBox = new BoxObject(ourScale, Position, new Vector3(0, 0, 0));
                        GameObject oActor = new GameObject(this);
                        oActor.customModel.Model = null;
                        oActor.customModel.ourTexture = null;
                        oActor.theBullet = new PhysicsActor(null, oBox);
                        oActor.theBullet.avoid = 0.1f;
                        oActor.theBullet.PhysicsObject.CollisionSkin.ID = 100 + ourObjects.Count;
                        oActor.theBullet.PhysicsObject.Body.Immovable = false;
                        oActor.theBullet.brick = ourTexture;
                        oActor.theBullet.bump = ourBump;
                        // Caps use detail 0 and are never set inactive, unlike the bottom row of
                        // bricks.
                        oActor.theBullet.ourDetail = 0;
                        oActor.theBullet.ourEffect = bumpmapEffect.Clone();
                        oActor.theBullet.Scale = ourScale;
                        // The mass uses the full brick scale, not the halved cap scale, so a cap
                        // has a brick's density (PhysicsObject.Mass is a density).
                        oActor.theBullet.PhysicsObject.Mass = 10 * ourscale.X * ourscale.Y * ourscale.Z + 1000;
                        oActor.theBullet.sunDirection = lensFlare.LightDirection;
                        oActor.theBullet.description = "Column Segment!";
                        oActor.theBullet.name = "Column Segment";
                        oActor.ourIndex = ourObjects.Count;
                        oActor.Scale = ourScale;
                        oActor.tankOverallStatus.tankID = 0;
                        oActor.theBullet.theController = new Controller2();
                        PhysicsSystem.CurrentPhysicsSystem.AddController(oActor.theBullet.theController);
                        oActor.theBullet.theController.Initialize(oActor.theBullet.PhysicsObject.Body);
                        ourObjects.Add(oActor);
                        Components.Add(oActor);
                    }
        }
    }
}
