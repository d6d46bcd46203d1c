/*
 * Runs each frame's update and render, choosing between a menu or mission-briefing mode and an
 * in-mission mode, and launches missiles from a fixed pool. Update picks the mode from
 * menuControl.menusRunning and showData. In menu mode it kills the two tmgr2 worker threads and
 * starts them again once the menus stop. In play mode it calls Update3 and watches
 * missionData.endGame; after resetGame is set, it waits for three switch flags to clear and then
 * calls missionOver to move the profile and menu on. Draw follows the same split: it services
 * profile storage requests in menu mode, and in play mode it draws the world and then the HUD
 * across several viewports.
 */
using System;
using System.Collections.Generic;
using Innovation;
using JigLibX.Physics;
using JigLibX.Geometry;
using JigLibX.Collision;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace Xbox360Game1
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
       
        /// <summary>
        /// Runs once a successful mission has ended and moves progress on in three cases: the next
        /// mission in the same campaign, the first mission of the next campaign, or the end of the
        /// game. A failed mission only has its audio muted here.
        /// </summary>
        private void missionOver()
        {
            // The volume is set to zero before the success test, so a failed mission also leaves
            // this category silent.
            OurContent.audioCategory.SetVolume(0.0f);
            if(missionData.success)
            {
                // Tests for a later mission in the selected campaign. With a level count of 5 and
                // an itemSelectionIndex of 3, 4 > 3 holds and the index moves to 4. When the index
                // already equals count - 1, the else branch treats this as the campaign's last
                // mission.
                if (menuControl.ourLevels[menuControl.menuOptions.selectedItem].Count - 1 > menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex)
                {
                    // The item is read out, changed and stored back into itemList further down;
                    // the store keeps the list entry equal to the edited copy.
                    MenuWindow.MenuItem ourMenuItem = menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem];
                    ourMenuItem.itemSelectionIndex++;
                    // Progress moves on only when the new index equals the profile's counter for
                    // its current campaign. With mission[campaign] at 2, finishing mission 1 gives
                    // index 2, which matches, so the counter becomes 3. Replaying mission 0 gives
                    // index 1, which does not match, and the profile is left as it was.
                    if (profile.currentProfile.mission[profile.currentProfile.campaign] == ourMenuItem.itemSelectionIndex)
                    {
                        // The new mission's label is stored and commitRecord runs before the
                        // counter is incremented.
                        profile.currentProfile.missionText = ourMenuItem.itemSelection[ourMenuItem.itemSelectionIndex];
                        profile.commitRecord();
                        profile.currentProfile.mission[profile.currentProfile.campaign]++;
                        // Only a request is raised here; Draw's menu branch calls profile.Save
                        // when saveRequest is set. Nothing is requested when there is no storage
                        // or the profile is already complete.
                        if(!profile.noStorage && !profile.currentProfile.complete)
                            profile.saveRequest = true;
                    }
                    menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem] = ourMenuItem;
                    menuControl.nextMission();
                }
                else
                {
                    // Selected items 0 to 2 have a following campaign, which is reached through
                    // itemList[selectedItem + 1]; at 3 or above the game ends instead.
                    if (menuControl.menuOptions.selectedItem < 3)
                    {
                        // The next campaign is unlocked only when the finished campaign is the
                        // profile's current one and the finished mission is its last. The reads of
                        // itemList[campaign + 1] need campaign to be below the last list index.
                        if (menuControl.menuOptions.selectedItem == profile.currentProfile.campaign && menuControl.ourLevels[menuControl.menuOptions.selectedItem].Count - 1 == menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem].itemSelectionIndex)
                        {
                            profile.currentProfile.campaignText = menuControl.menuOptions.itemList[profile.currentProfile.campaign + 1].itemText;
                            profile.currentProfile.missionText = menuControl.menuOptions.itemList[profile.currentProfile.campaign + 1].itemSelection[0];
                            profile.commitRecord();
                            // Because campaign is raised first, the increment that follows changes
                            // the new campaign's mission counter, not the old one's.
                            profile.currentProfile.campaign++;
                            profile.currentProfile.mission[profile.currentProfile.campaign]++;
                            if(!profile.noStorage && !profile.currentProfile.complete)
                                profile.saveRequest = true;
                        }

                        // The menu moves to the next campaign even when an already unlocked
                        // campaign was replayed, and its selection index is reset to 0 so play
                        // resumes at its first mission.
                        menuControl.menuOptions.selectedItem++;
                        MenuWindow.MenuItem ourMenuItem = menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem];
                        ourMenuItem.itemSelectionIndex = 0;
                        menuControl.menuOptions.itemList[menuControl.menuOptions.selectedItem] = ourMenuItem;
                        OurContent.audioCategory.Pause();
                        menuControl.ourFloorPlan = ourTerrain.floorPlan;
                        menuControl.nextMission();
                    }
                    else
                    {
                        // complete is set only once. Later replays of the final mission skip the
                        // commit and save, and when noStorage is set the flag is never raised.
                        if (!profile.noStorage && !profile.currentProfile.complete)
                        {
                            profile.currentProfile.complete = true;
                            profile.commitRecord();
                            profile.saveRequest = true;
                        }

                        OurContent.audioCategory.Pause();
                        menuControl.endOfGame();
                    }
                }
            }
        }

        /// <summary>
        /// Each frame takes one of three paths: menus or mission data, play, or the reset path that
        /// calls missionOver. Any exception is swallowed, so the frame ends without rethrowing.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            try
            {
                // The paused state follows window focus. While the window is inactive only
                // base.Update runs, so menus and mission logic are not stepped.
                profile.isPaused = !IsActive;

                if (!profile.isPaused)
                {
                    if (menuControl.menusRunning || showData)
                    {
                        // Rumble on the profile's controller is cleared on every menu-mode frame.
                        GamePad.SetVibration(profile.ourControl, 0, 0);

                        // An index of -1 means no thread is registered. Setting it back after
                        // KillThread lets the restart below create a fresh thread.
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

                        if (missionData.runInterface)
                        {
                            // Calls interfaceT_Elapsed at most once per numTreads milliseconds of
                            // wall-clock time. If numTreads were 50 and frames came at 0, 16, 33,
                            // 50 and 66 ms, the call would come at 66, because 50 - 0 is not
                            // greater than 50.
                            startTime = System.DateTime.Now;

                            if ((startTime - stopTime).TotalMilliseconds > numTreads)
                            {
                                stopTime = startTime;
                                missionData.interfaceT_Elapsed();

                            }
                        }


                        // While showData is set, menu input is not processed; Draw shows the
                        // mission data and lets B dismiss it.
                        if (!showData) ProcessMenu(gameTime);

                        if(!threadSwitch4) base.Update(gameTime);

                        // Once the menus have stopped but this branch is still taken (for example
                        // while showData is set), both worker threads are started and the HUD and
                        // interfaceT2 are enabled.
                        if (!menuControl.menusRunning)
                        {
                            try
                            {
                                // The -1 checks stop repeated frames from adding duplicate
                                // threads. If AddThread2 throws, the index stays -1 and a later
                                // frame in this branch tries again.
                                if (threadIndex == -1) threadIndex = tmgr2.AddThread2(physicsCode, 0, 5);
                                if (threadIndex3 == -1) threadIndex3 = tmgr2.AddThread2(physicsCode3, numTreads, 3);

                                hudActive = true;
                                interfaceT2.Enabled = true;
                            }
                            catch { }
                        }

                        
                    }
                    else if (!resetGame)
                    {
                        // At mission end a failure hands over to menuControl.transition. A success
                        // sets resetGame, which sends the next frame down the branch that calls
                        // missionOver.
                        if (missionData.endGame && missionData.isMissionRunning)
                        {
                            OurContent.audioCategory.Pause();

                            if(!missionData.success)
                                menuControl.transition();
                            else
                                resetGame = true;
                        }

                        Update3(gameTime);
                        base.Update(gameTime);
                    }
                    else
                    {
                        // The three empty loops spin until Timer2.threadSwitch, threadSwitch and
                        // threadSwitch3 are all false, so missionOver never starts while any of
                        // them is raised.
                        while (Timer2.threadSwitch)
                        {
                        }
                        while (threadSwitch)
                        {
                        }
                        while (threadSwitch3)
                        {
                        }

                        missionOver();
                    }   
                }
                else
                {
                    // While paused only the base update runs, so registered game components keep
                    // updating.
                    base.Update(gameTime);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Draws a model whose meshes all use BasicEffect; the foreach cast throws
        /// InvalidCastException for any other effect type. Every effect gets the same lighting, fog
        /// and projectionMatrix, and the light direction comes from lensFlare.
        /// </summary>
        private void DrawModel(Model model, Matrix worldMatrix, Matrix view)
        {
            device.SamplerStates[0].AddressU = TextureAddressMode.Wrap;    // for wrap   
            device.SamplerStates[0].AddressV = TextureAddressMode.Wrap;    // for wrap    

            // Each mesh is placed by its bone's absolute transform followed by worldMatrix. A bone
            // translation of (0,2,0) with a world translation of (10,0,0) puts the mesh at
            // (10,2,0).
            Matrix[] modelTransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(modelTransforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.World = modelTransforms[mesh.ParentBone.Index] * worldMatrix;
                    effect.View = view;

                    effect.Projection = projectionMatrix;
                    effect.LightingEnabled = true; // turn on the lighting subsystem.
                    // 0.25 × CornflowerBlue (about 0.39, 0.58, 0.93) plus 0.25 × white gives an
                    // ambient of roughly (0.35, 0.40, 0.48).
                    effect.AmbientLightColor = new Vector3(0.25f) * Color.CornflowerBlue.ToVector3() + new Vector3(0.25f) * Color.White.ToVector3();
                    effect.PreferPerPixelLighting = true;

                    effect.DirectionalLight0.Enabled = true;
                    // The factor of 5 pushes specular channels above 1; the blue channel becomes
                    // about 4.6.
                    effect.DirectionalLight0.SpecularColor = 5 * Color.CornflowerBlue.ToVector3();
                    effect.DirectionalLight0.DiffuseColor = 2 * Color.Silver.ToVector3();

                    effect.DirectionalLight0.Direction = lensFlare.LightDirection;

                    // turn on the fog
                    effect.FogEnabled = true;
                    // Fog starts 2000 units from the camera and is full at 8000. Its colour is
                    // CornflowerBlue plus half white, roughly (0.89, 1.08, 1.43), which matches
                    // the colour the frame is cleared to.
                    effect.FogStart = 2000;
                    effect.FogEnd = 8000;
                    effect.FogColor = Color.CornflowerBlue.ToVector3() + 0.5f * Color.White.ToVector3();
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Draws a model through a custom effect using the PointLight technique. Every parameter
        /// name set below must exist in that effect.
        /// </summary>
        private void DrawBump(Model model, Texture2D tex, Texture2D bump, Matrix worldMatrix, Matrix view, Matrix projection, Vector3 Position)
        {
            Matrix[] modelTransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(modelTransforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.CurrentTechnique = effect.Techniques["PointLight"];

                    effect.Parameters["xTexture"].SetValue(tex);
                    effect.Parameters["xWorld"].SetValue(modelTransforms[mesh.ParentBone.Index] * worldMatrix);
                    effect.Parameters["xView"].SetValue(view);
                    effect.Parameters["xProjection"].SetValue(projection);
                    effect.Parameters["cameraPos"].SetValue(camera.Position);
                    // The point light sits 50 units back along the light direction from Position.
                    // With a direction of (0,-1,0) and a Position of (10,0,10), it lands at
                    // (10,50,10).
                    effect.Parameters["vecLightPos"].SetValue(Position - 50 * lensFlare.LightDirection);

                    effect.Parameters["xBumpMap"].SetValue(bump);
                    effect.Parameters["xLightDirection"].SetValue(lensFlare.LightDirection);
                    effect.Parameters["xTexStretch"].SetValue(1.0f);
                    effect.Parameters["xTexStretchBump"].SetValue(8f);
                    effect.Parameters["LightRange"].SetValue(150f);
                    // Both light colours come out equal: (0.7, 0.6, 0.5, 1) × 0.5 = (0.35, 0.3,
                    // 0.25, 0.5) for the directional colour and for LightColor.
                    effect.Parameters["LightColorDirectional"].SetValue(new Vector4(0.7f, 0.6f, 0.5f, 1.0f) * 2 * 0.25f);
                    effect.Parameters["LightColor"].SetValue(0.5f * new Vector4(0.7f, 0.6f, 0.5f, 1.0f));

                }
                mesh.Draw();
            }
        }

         /// <summary>
         /// Hands the given view and the shared projectionMatrix to each of the fourteen particle
         /// systems; nothing is drawn here.
         /// </summary>
         public void DrawPart(GameTime gameTime, Matrix view)
         {
             trailp.SetCamera(view, projectionMatrix);
             explosionParticles.SetCamera(view, projectionMatrix);
             explosionSmokeParticles.SetCamera(view, projectionMatrix);
             projectileTrailParticles.SetCamera(view, projectionMatrix);
             smokePlumeParticles.SetCamera(view, projectionMatrix);
             fireParticles.SetCamera(view, projectionMatrix);
             openfire.SetCamera(view, projectionMatrix);
             openSmoke.SetCamera( view, projectionMatrix);
             dustG.SetCamera(view, projectionMatrix);
             mudG.SetCamera( view, projectionMatrix);
             bulletFire.SetCamera( view, projectionMatrix);
             bulletSmoke.SetCamera( view, projectionMatrix);
             explosion2.SetCamera(view, projectionMatrix);
             powderG.SetCamera(view, projectionMatrix);
         }
        
         /// <summary>
         /// Draws the first numTanks entries of tanks with the camera's matrices, so numTanks must
         /// not exceed the array length.
         /// </summary>
         public void DrawTanks(GameTime gameTime)
         {
             for (int i = 0; i < numTanks; i++)
             {
                 tanks[i].Draw2(camera.View, camera.Projection);
                 
             }
         }

        private void  DrawSkyDome()
        {
            // DepthRead tests depth without writing it, so the dome never hides the terrain drawn
            // after it. Default is restored afterwards so later geometry writes depth again.
            device.DepthStencilState = DepthStencilState.DepthRead;

            foreach (ModelMesh mesh in skyboxModel.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.Parameters["Texture0"].SetValue(skyboxTexture);
                    effect.Parameters["matView"].SetValue(camera.View);
                    effect.Parameters["matProj"].SetValue(camera.Projection);
                }

                mesh.Draw();
            }

            device.DepthStencilState = DepthStencilState.Default;
        }


        /// <summary>
        /// Sets the draw order for the world: sky first, then terrain, optional billboards, and the
        /// particle cameras.
        /// </summary>
        public void DrawScene(GameTime gameTime)
        {
             DrawSkyDome();
             
             ourTerrain.DrawTerrain2(camera.View);

            if (ourTerrain.isBillboards)
                ourTerrain.billboard.DrawBillboards(gameTime);

             DrawPart(gameTime, camera.View);

            // The lens flare gets viewMatrix and projectionMatrix only after the mission has
            // begun.
            if (missionData.hasMissionBegun)
            {
                lensFlare.View = viewMatrix;
                lensFlare.Projection = projectionMatrix;
            }
        }
        
        protected override void Draw(GameTime gameTime)
        {
            try
            {

                // In menu mode each pending profile request is serviced in a fixed order: delete,
                // save, load, file names, message, keyboard, then the selector.
                if (menuControl.menusRunning || showData)
                {
                    if (profile.deleteRequest)
                    {
                        profile.Delete(profile.delete);
                    }

                    if (profile.saveRequest)
                    {
                        profile.Save();
                    }

                    if (profile.loadRequest)
                    {
                        profile.Load();
                    }

                    if (profile.filesRequest)
                    {
                        profile.Filenames();
                    }

                    if (profile.msgRequest)
                    {
                        profile.msg();
                    }

                    if (profile.textRequest)
                    {
                        profile.Keyboard();
                    }

                    if (profile.showSelector)
                    {
                        profile.Show();
                    }
                    
                    menuControl.Draw();

                    // When a mission is running, the data screen is switched off.
                    if (missionData.isMissionRunning)
                        showData = false;


                    if (showData && !missionData.isMissionRunning)
                    {
                        missionData.Draw();
                        // Pressing B on the profile's controller calls missionData.kill while the
                        // data screen is showing.
                        if (GamePad.GetState(profile.ourControl).Buttons.B == ButtonState.Pressed)
                            missionData.kill();
                    }
                    else if (!menuControl.menusRunning)
                    {
                        // The menus have closed with no data screen left, so showData is cleared
                        // and the game is paused through the menu controller.
                        showData = false;
                        menuControl.pauseGame();
                    }

                    // Any message text is drawn at (50,50) at 1.25 scale over the menus; a null or
                    // empty message draws nothing.
                    if (messageBox != null && messageBox != "")
                    {
                        spriteBatch.Begin();
                        spriteBatch.DrawString(font, messageBox, new Vector2(50, 50), Color.White, 0, Vector2.Zero, 1.25f, SpriteEffects.None, 1);
                        spriteBatch.End();
                    }
                }
                else
                {
                    if (!resetGame)
                    {
                        // The clear colour is the same CornflowerBlue that the fog colours are
                        // built from.
                        device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.CornflowerBlue, 1.0f, 0);

                        DrawScene(gameTime);

                        if (ourTerrain.isWater) ocean.Draw(gameTime, camera);

                        // The terrain HUD is drawn only while the player's tank is Active.
                        if (tanks[tankIndex].tankOverallStatus.theTankState == Tank.MachineState.Active)
                        {
                            ourTerrain.Hud();
                        }

                        base.Draw(gameTime);

                        // The full HUD appears only when hudActive is set, interfaceT2 is off and
                        // hudPanel is 0. When interfaceT2 is on, the else branch draws the panel
                        // alone at half alpha.
                        if ((hudActive && !interfaceT2.Enabled && profile.currentProfile.hudPanel == 0))
                        {
                            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                            spriteBatch.Draw(ourPanel, new Vector2(92, 512), null, new Color(new Vector4(Color.White.ToVector3(), 1.0f)), 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                            spriteBatch.End();

                            // The HUD is split across viewports: gunner for the sight view and its
                            // text, driver for the map, default for the gauges, and commander for
                            // the order menu. Sprite positions in each batch are relative to the
                            // viewport set before it.
                            graphics.GraphicsDevice.Viewport = gunnerViewport;

                            if (tanks[tankIndex].tankOverallStatus.theTankState == Tank.MachineState.Active)
                                ourTerrain.DrawTerrain3();

                            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                            spriteBatch.DrawString(font, gunnerData, new Vector2(10, 0), targetColor, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0);
                            spriteBatch.End();

                            graphics.GraphicsDevice.Viewport = driverViewport;
                            
                            // When orderIndex is above 0 the map turns with the turret. A hull yaw
                            // of 1.0 and a turret rotation of 0.3 give a map angle of 0.7.
                            if (tanks[tankIndex].orderIndex > 0)
                                ourTerrain.DrawMap(font, tanks[tankIndex].Yrotation - tanks[tankIndex].TurretRotation);
                            else
                                ourTerrain.DrawMap(font, tanks[tankIndex].Yrotation);

                            graphics.GraphicsDevice.Viewport = defaultViewport;
                            
                            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                            spriteBatch.Draw(needle, new Vector2(402, 583), null, Color.White, incr, origin2, 0.9f, SpriteEffects.None, 0);

                            // The A-button prompt needs a target index other than -1 that points
                            // into ourGameObjects at an Active object on the other team. Its
                            // position and scale grow with sizeCounter: at 20 it sits at (500,
                            // 488) with a scale of rotationSpeed + 0.05.
                            if (tanks[tankIndex].commandTarget != -1 && tanks[tankIndex].tankOverallStatus.team != ourGameObjects[tanks[tankIndex].commandTarget].tankOverallStatus.team)
                            {
                                if (ourGameObjects[tanks[tankIndex].commandTarget].tankOverallStatus.theTankState == Tank.MachineState.Active)
                                    spriteBatch.Draw(buttonA, new Vector2(510 - ourTerrain.sizeCounter * 0.5f, 490 - ourTerrain.sizeCounter * 0.1f), null, Color.White, 0, Vector2.Zero, rotationSpeed + ourTerrain.sizeCounter * 0.0025f, SpriteEffects.None, 0.1f);
                            }

                            // Damage of 1.5 gives 1.5 / 3 = 0.5, so the bar's x scale is 0.74 ×
                            // 0.5 = 0.37; values outside 0 to 3 are clamped.
                            theDamage = MathHelper.Clamp(tanks[tankIndex].tankOverallStatus.theDamage.damageTotal / 3f, 0, 1f);

                            spriteBatch.Draw(damageMeter, new Vector2(324, 660), null, Color.White, 0, Vector2.Zero, new Vector2(0.74f * theDamage, 0.8f), SpriteEffects.None, 0.5f);
                            // The percentage is moveSpeed scaled by the share of hull left. With a
                            // damageTotal of 1.5 the share is 0.5, and the result is truncated to
                            // an int.
                            theMeter = "Hull Integrity: " + (int)(moveSpeed * ((3 - tanks[tankIndex].tankOverallStatus.theDamage.damageTotal) / 3)) + "% ";

                            spriteBatch.DrawString(font, theMeter, new Vector2(422, 658), Color.White, 0, Vector2.Zero, 1.1f, SpriteEffects.None, 0);
                            spriteBatch.DrawString(font, theMeter, new Vector2(422, 658), Color.White, 0, Vector2.Zero, 1.1f, SpriteEffects.None, 0);

                            // Stores the total game time in milliseconds.
                            lastTime = (float)gameTime.TotalGameTime.TotalMilliseconds;
                            spriteBatch.End();

                            graphics.GraphicsDevice.Viewport = commanderViewport;

                            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                            // The command menu background is tinted by the tank's menuAlpha and
                            // scaled down to fit the commander viewport.
                            spriteBatch.Draw(menuImage, new Vector2(0, 0), null, tanks[tankIndex].menuAlpha, 0, Vector2.Zero, new Vector2(0.1726f, 0.215f), SpriteEffects.None, 0.25f);

                            // When commT2 is enabled, command lines are listed 30 px apart from y
                            // = 11, and the highlight sits at y = 36 + 30 × orderIndex, less the
                            // sizeCounter pulse. Deferred mode draws in call order, so the second
                            // DrawString puts each line on top of the highlight.
                            if (tanks[tankIndex].commT2.Enabled)
                            {
                                for (int j = 0; j < commandData.Length; j++)
                                {
                                    spriteBatch.DrawString(font, commandData[j], new Vector2(60, 11 + 30 * j), Color.White, 0, Vector2.Zero, 1.1f, SpriteEffects.None, 0);
                                    spriteBatch.Draw(choices, new Vector2(15 - ourTerrain.sizeCounter * 0.5f, 36 - ourTerrain.sizeCounter * 0.25f + 30 * tanks[tankIndex].orderIndex), null, new Color(new Vector4(Color.White.ToVector3(), 0.5f)), 0, Vector2.Zero, new Vector2(1.25f + ourTerrain.sizeCounter * SphereTurnSpeed, 0.75f + ourTerrain.sizeCounter * SphereTurnSpeed), SpriteEffects.None, 0.25f);
                                    spriteBatch.DrawString(font, commandData[j], new Vector2(60, 11 + 30 * j), Color.White, 0, Vector2.Zero, 1.1f, SpriteEffects.None, 1);
                                }
                            }
                            else
                                spriteBatch.DrawString(font, tanks[tankIndex].description2, new Vector2(15, 15), Color.White, 0, Vector2.Zero, 1.2f, SpriteEffects.None, 1);
                            spriteBatch.End();
                        }
                        else
                        {
                            if (interfaceT2.Enabled && profile.currentProfile.hudPanel == 0)
                            {
                                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                                spriteBatch.Draw(ourPanel, new Vector2(92, 512), null, new Color(new Vector4(Color.White.ToVector3(), 0.5f)), 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                                spriteBatch.End();
                            }

                        }

                        // The default viewport is restored before the reticle so it is placed in
                        // full-screen coordinates.
                        graphics.GraphicsDevice.Viewport = defaultViewport;

                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                        /* Draw Targeting Reticle */
                        if (tanks[tankIndex].orderIndex < 3)
                        {
                            // The reticle shows only for orderIndex below 3. With
                            // checkTargetRotation at 0 the inner ring has no rotation and a scale
                            // of 0.25; at 1 it has turned two full circles (4π) and has a scale of
                            // 1.
                            spriteBatch.Draw(target1, new Vector2(512, 366), null, Color.White, 0, new Vector2(moveSpeed, moveSpeed), 1f, SpriteEffects.None, 0);
                            spriteBatch.Draw(target2, new Vector2(512, 366), null, Color.White, checkTargetRotation*4.0f*MathHelper.Pi, new Vector2(moveSpeed, moveSpeed), 0.75f*checkTargetRotation + 0.25f, SpriteEffects.None, 0);
                        }
                        spriteBatch.End();

                        // While the mission is not yet running, the mission data is drawn over the
                        // scene.
                        if (!missionData.isMissionRunning)
                        {
                            missionData.Draw();
                        }
                        
                    }
                }
            
            }
            catch
            {
                // A throw between Begin and End leaves the batch begun, and every later Begin
                // would throw: it is ended here (End throws when no batch is begun).
                try { spriteBatch.End(); } catch { }
            }

           
        }


         /// <summary>
         /// Launches the first missile whose alive flag is false from the tank's barrel, and
         /// returns early when pool entries 0 to 2 are all alive. Unlike the other two fire
         /// methods, it detaches killDetection and detonate and takes the missile out of
         /// ourGameObjects.
         /// </summary>
         public void FireMissle(Tank ourTank)
         {
             if (missiles[0].alive && missiles[1].alive && missiles[2].alive)
                 return;

             for (int n = 0; n < missiles.Length; n++)
             {
                 if (!missiles[n].alive)
                 {
                     Vector3 axle;
                     Vector3 spinAxle;
                     ourTank.bulletPos(ourPhysics, out axle, out spinAxle, ourTank.Orientation.Backward);

                     // A zero axle from bulletPos aborts the shot before the missile is touched.
                     if(axle == Vector3.Zero)
                         return;

                    missiles[n].theBullet.PhysicsObject.Body.Immovable = false;

                    // A failure while getting or playing a sound cue is ignored and the launch
                    // goes on.
                    try
                    {
                        missiles[n].emitter.Position = camera.Position;
                        missiles[n].listener.Position = camera.Position;

                        missiles[n].fire = OurContent.soundBank.GetCue("fire");
                        missiles[n].fire.Apply3D(missiles[n].listener, missiles[n].emitter);
                        missiles[n].fire.Play();

                        missiles[n].fire2 = OurContent.soundBank.GetCue("fire2");
                        missiles[n].fire2.Apply3D(missiles[n].listener, missiles[n].emitter);
                        missiles[n].fire2.Play();
                    }
                    catch { }

                    // Removing a handler that is not attached does nothing, so these lines are
                    // harmless on a missile that was never armed.
                    missiles[n].theBullet.PhysicsObject.CollisionSkin.callbackFn -= missiles[n].theBullet.killDetection; 
                    missiles[n].theBullet.Changed -= detonate;
                    missiles[n].FireGun(ourTank.Position2 + spinAxle, axle, ourTank.Velocity);
                    missiles[n].theBullet.theController.instantPosition = ourTank.Position + spinAxle + axle;
                    // The speed is always 85 along the axle direction; an axle of (0,0,-2) gives a
                    // velocity of (0,0,-85).
                    missiles[n].theBullet.theController.instantVelocity = 85 * Vector3.Normalize(axle);
                    // The collision ID is 200 plus the firing tank's index, so tank 3's missile
                    // gets 203.
                    missiles[n].theBullet.PhysicsObject.CollisionSkin.ID = 200 + ourTank.ourIndex;
                    missiles[n].theBullet.PhysicsObject.Body.CollisionSkin.alive = true;
                    

                    if(ourGameObjects.Contains(missiles[n]))
                        ourGameObjects.Remove(missiles[n]);                   

                     break;
                 }
             }
         }

         /// <summary>
         /// Fires along the camera's look direction, starting 2 units in front of the camera at
         /// speed 85. The missile is armed with killDetection, detonate and an explosive power of
         /// 25000. When every pool entry is alive, the loop finds none and nothing fires.
         /// </summary>
         public void FireMissle2(Tank ourTank)
         {
             for (int n = 0; n < missiles.Length; n++)
             {
                 if (!missiles[n].alive)
                 {

                     missiles[n].theBullet.PhysicsObject.Body.Immovable = false;

                     try
                     {
                         missiles[n].emitter.Position = camera.Position;
                         missiles[n].listener.Position = camera.Position;

                         missiles[n].fire = OurContent.soundBank.GetCue("fire");
                         missiles[n].fire.Apply3D(missiles[n].listener, missiles[n].emitter);
                         missiles[n].fire.Play();
                     }
                     catch { }



                     missiles[n].FireGunHelo(camera.Target, Vector3.Normalize(camera.Target - camera.Position), ourTank.Velocity);
                     missiles[n].theBullet.theController.instantPosition = camera.Position + 2 * Vector3.Normalize(camera.Target - camera.Position);
                     missiles[n].theBullet.theController.instantVelocity = 85 * Vector3.Normalize(camera.Target - camera.Position);
                     missiles[n].theBullet.PhysicsObject.CollisionSkin.ID = 200 + ourTank.ourIndex;

                     missiles[n].theBullet.PhysicsObject.CollisionSkin.callbackFn += missiles[n].theBullet.killDetection;
                     missiles[n].theBullet.Changed += detonate;
                     missiles[n].theBullet.explosivePower = 25000f;
                     missiles[n].theBullet.PhysicsObject.Body.CollisionSkin.alive = true;
                     // ourIndex is set to the count before Add, which is the position Add gives
                     // the missile in ourGameObjects.
                     missiles[n].ourIndex = ourGameObjects.Count;

                     if (!ourGameObjects.Contains(missiles[n]))
                         ourGameObjects.Add(missiles[n]);  

                     break;
                 }
             }
         }


         /// <summary>
         /// Fires a missile out of the back of the helo, but only when its main gun can fire. Any
         /// exception, including one from a sound cue, ends the call where it occurs.
         /// </summary>
         public void FireMissleHelo(Helo ourTank)
         {
             try
             {

                 for (int n = 0; n < missiles.Length; n++)
                 {
                     if (!missiles[n].alive)
                     {

                         if (!ourTank.tankOverallStatus.theWeapons.theMainGun.canThisTankFire)
                             break;

                         Vector3 axle;
                         Vector3 spinAxle;
                         ourTank.bulletPos(out axle, out spinAxle,  ourTank.Orientation.Backward);

                         // The axle and spinAxle from bulletPos are overwritten with the backward
                         // vector. The spawn point becomes Position + 5.5 × Backward; with a
                         // Backward of (0,0,1) that is 5.5 units along +z, with a velocity of
                         // (0,0,85).
                         axle = ourTank.Orientation.Backward;
                         spinAxle = ourTank.Orientation.Backward*4.5f;

                         if (axle == Vector3.Zero)
                         {
                             break;
                         }


                         missiles[n].theBullet.PhysicsObject.Body.Immovable = false;

                         // The sound emitter is the helo's offset from the camera, rotated about Y
                         // by -(leftrightRot + Yrotation + TurretRotation + π/2).
                         missiles[n].emitter.Position = camera.Position + Vector3.Transform(ourTank.Position - camera.Position, Matrix.CreateRotationY(-leftrightRot - ourTank.Yrotation - ourTank.TurretRotation - MathHelper.PiOver2));
                         missiles[n].listener.Position = camera.Position;

                         missiles[n].fire = OurContent.soundBank.GetCue("fire");
                         missiles[n].fire.Apply3D(missiles[n].listener, missiles[n].emitter);
                         missiles[n].fire.Play();

                         missiles[n].FireGun(ourTank.Position + spinAxle, axle, ourTank.Velocity);
                         // Position and velocity are written straight to the physics body here,
                         // where the other fire methods set the controller's instant values.
                         missiles[n].theBullet.PhysicsObject.Body.Position = ourTank.Position + spinAxle + axle;
                         missiles[n].theBullet.PhysicsObject.Body.Velocity = 85 * Vector3.Normalize(axle);
                         missiles[n].theBullet.PhysicsObject.CollisionSkin.ID = 200 + ourTank.ourIndex;

                         missiles[n].theBullet.PhysicsObject.CollisionSkin.callbackFn += missiles[n].theBullet.killDetection;
                         missiles[n].theBullet.Changed += detonate;
                         missiles[n].theBullet.explosivePower = 25000f;
                         missiles[n].theBullet.PhysicsObject.Body.CollisionSkin.alive = true;
                         missiles[n].ourIndex = ourGameObjects.Count;
                         if (!ourGameObjects.Contains(missiles[n]))
                             ourGameObjects.Add(missiles[n]);


                         break;
                     }
                 }

             }
             catch
             {
                 
             }
         }

    }
}
