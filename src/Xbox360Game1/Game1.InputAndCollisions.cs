/*
 * Reads the player's gamepad each frame to drive, aim and command the selected tank. It also runs
 * a per-frame pass that shares gunnery targets among teammates, tests line of sight over the
 * heightmap, and builds steering pressure in collisionAlert for tanks and helos. Missile hits
 * arrive through missileCollisionDetection and detonate, which spread blast damage, impulses,
 * craters, particles and sound over ourGameObjects. notifyComplete and notifyActive keep the
 * mission counters in missionData.obs and call Complete or EndGame as those counters reach zero.
 * notifyComplete, notifyActive and detonate serialize on _locker, and resetGame, set by the
 * interface timer, makes the frame pass and detonate stand down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

using Innovation;

namespace Xbox360Game1
{
  // XNA Framework imports
  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Audio;
  using Microsoft.Xna.Framework.Content;
  using Microsoft.Xna.Framework.GamerServices;
  using Microsoft.Xna.Framework.Graphics;
  using Microsoft.Xna.Framework.Input;
  using Microsoft.Xna.Framework.Storage;

  using JigLibX.Geometry;
  using JigLibX.Collision;
  using JigLibX.Physics;

  public partial class Game1 : Microsoft.Xna.Framework.Game
  {
    /// <summary>
    /// Handles the pad once per frame. Most actions fire on an edge, where the button was released
    /// in lastGamePadState and is pressed now. That only works because lastGamePadState is
    /// overwritten at the very end, on every path through the method.
    /// </summary>
    void JoystickInput()
    {
      // profile.ourControl picks which controller slot is read, so only that pad drives the game.
      currentGamePadState = GamePad.GetState(profile.ourControl);
      //To exit the game
      if (lastGamePadState.Buttons.B == ButtonState.Released &&
          currentGamePadState.Buttons.B == ButtonState.Pressed)
      {
        // Outside a running mission, B ends the mission through kill(). Inside one, the same press
        // is consumed further down as the attack-target command, and that check only runs while
        // the selected tank can still be controlled.
        if (!missionData.isMissionRunning) missionData.kill();
      }

      //to pause the game
      if ((lastGamePadState.Buttons.Back == ButtonState.Released &&
      currentGamePadState.Buttons.Back == ButtonState.Pressed) ||
      (lastGamePadState.Buttons.Start == ButtonState.Released &&
      currentGamePadState.Buttons.Start == ButtonState.Pressed) ||
      (lastGamePadState.IsConnected && !currentGamePadState.IsConnected))
      {
        // Pausing runs on a Back or Start press or when the pad goes from connected to
        // disconnected. It stops the clock, mutes and pauses the audio category, and hands the
        // terrain floor plan to the menu before it opens.
        Timer2.TimerPause();
        OurContent.audioCategory.SetVolume(0f);
        OurContent.audioCategory.Pause();
        menuControl.ourFloorPlan = this.ourTerrain.floorPlan;
        menuControl.pauseGame();
      }

      // A dead selected tank or a finished game drops both user flags, so nothing the pad does
      // below reaches the tank. The state is still remembered at the end for edge detection.
      if (tanks[tankIndex].tankOverallStatus.theTankState == Tank.MachineState.Inactive ||
        missionData.endGame)
      {
        tanks[tankIndex].isUserControl = false;
        tanks[tankIndex].userDrive = false;
      }
      else                                                 //actual controls
      {
        // theLeft and theRight chase the left stick with a factor of 0.1, closing 10% of the gap
        // each frame. A jump from 0 to 1 gives 0.1, 0.19, 0.271 and so on. Only the camera mode
        // uses these smoothed values; driving reads the raw stick.
        theLeft = MathHelper.Lerp(theLeft, currentGamePadState.ThumbSticks.Left.X, 0.1f);
        theRight = MathHelper.Lerp(theRight, currentGamePadState.ThumbSticks.Left.Y, 0.1f);
        // Dead zone on the squared length, so a stick deflection under about 0.032 counts as
        // released and clears userDrive.
        if (currentGamePadState.ThumbSticks.Left.LengthSquared() > 0.001f)
        {
          // With orderIndex 2, the left stick turns the camera instead of the tank. The yaw steps
          // by -theLeft/45 and the pitch by theRight/55 each frame.
          if (tanks[tankIndex].orderIndex == 2)
          {
            tanks[tankIndex].isUserControl = false;
            leftrightRot += -theLeft / 45f;
            updownRot += theRight / 55f;
          }
          else
          {
            tanks[tankIndex].userDrive = true;
            // Direct drive. The speed cap follows the stick's Y, so pulling back gives a negative
            // cap. Force runs along Vector3.Backward scaled by Y, and turning torque about Up is
            // -2 times the stick's X.
            tanks[tankIndex].maxVelocity2 = currentGamePadState.ThumbSticks.Left.Y * tanks[tankIndex].maxVelocity;
            tanks[tankIndex].force0 = Vector3.Backward * currentGamePadState.ThumbSticks.Left.Y;
            tanks[tankIndex].torque0 = 2.0f * -currentGamePadState.ThumbSticks.Left.X * Vector3.Up;
          }
        }
        else tanks[tankIndex].userDrive = false;

        // In every mode but orderIndex 2, the camera angles are pinned back to these fixed values
        // each frame. Any turning done in that mode is lost on leaving it.
        if (tanks[tankIndex].orderIndex != 2)
        {
          leftrightRot = MathHelper.PiOver2;
          updownRot = -0.1308997f;
        }

        // SphereTurnSpeed acts here as a threshold on the right stick's squared length. Above it,
        // and outside camera mode, turret and cannon accelerations accumulate each frame, -0.02
        // per unit of X and -0.01 per unit of Y.
        if (currentGamePadState.ThumbSticks.Right.LengthSquared() > SphereTurnSpeed)
        {
          if (tanks[tankIndex].orderIndex != 2)
          {
            tanks[tankIndex].isUserControl = true;
            tanks[tankIndex].UserTurretRotationAcceleration -= 0.02f * currentGamePadState.ThumbSticks.Right.X;
            tanks[tankIndex].UserCannonRotationAcceleration -= 0.01f * currentGamePadState.ThumbSticks.Right.Y; //update tank values... rotate x and y
          }
        }
        else tanks[tankIndex].isUserControl = false;

        //change view
        if (lastGamePadState.Triggers.Right > 0.5f && currentGamePadState.Triggers.Right < 0.5f)
        {
          // The view changes when the right trigger is let go past 0.5, not when it is pressed.
          // cameraToggle cycles 0, 1, 2, 0.
          cameraToggle++;
          if (cameraToggle > 2) cameraToggle = 0;
        }
        // Held, not edge-triggered, so fireGun is set on every frame X or the left stick stays
        // down. checkTargetRotation is only armed while clearToFire is set.
        if (currentGamePadState.Buttons.X == ButtonState.Pressed ||
          currentGamePadState.Buttons.LeftStick == ButtonState.Pressed)
        {
          if (tanks[tankIndex].clearToFire) checkTargetRotation = 0.25f;
          tanks[tankIndex].fireGun = true;
        }

        if (lastGamePadState.Buttons.B == ButtonState.Released &&
          currentGamePadState.Buttons.B == ButtonState.Pressed)  //attack target
        {
          // Copies the selected tank's commandTarget into targetSecondaryClosest of every object
          // in ourGameObjects on the same team, the selected tank included. A commandTarget of -1
          // means there is nothing to order.
          if (missionData.isMissionRunning && tanks[tankIndex].commandTarget != -1)
          {
            for (int i = 0; i < ourGameObjects.Count; i++)
            {
              if (ourGameObjects[i].tankOverallStatus.team == tanks[tankIndex].tankOverallStatus.team)
              {
                ourGameObjects[i].tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest =
            tanks[tankIndex].commandTarget;
              }
            }
          }
        }

        if ((lastGamePadState.Buttons.A == ButtonState.Released &&
          currentGamePadState.Buttons.A == ButtonState.Pressed) || (lastGamePadState.Buttons.RightStick == ButtonState.Released &&
          currentGamePadState.Buttons.RightStick == ButtonState.Pressed))
        {
          // A or a right-stick click fires FireMissle with no ammunition check, while the Y path
          // below spends a counted missile.
          FireMissle(tanks[tankIndex]);
        }

        // Y, or releasing the left trigger past 0.25, fires FireMissle2. Each launch decrements
        // theMissiles, and at zero only a message is shown.
        if ((lastGamePadState.Buttons.Y == ButtonState.Released &&
        currentGamePadState.Buttons.Y == ButtonState.Pressed) || ((lastGamePadState.Triggers.Left > 0.25f) &&
        (currentGamePadState.Triggers.Left < 0.25f)))
        {
          if (tanks[tankIndex].tankOverallStatus.theWeapons.theMissiles > 0)
          {
            FireMissle2(tanks[tankIndex]);
            tanks[tankIndex].tankOverallStatus.theWeapons.theMissiles--;
          }
          else tanks[tankIndex].displayComm("No missiles.");
        }

        // The four D-pad edges send unit vectors to giveOrders: down (0,1), up (0,-1), right (1,0)
        // and left (-1,0).
        if (lastGamePadState.DPad.Down == ButtonState.Released &&
          currentGamePadState.DPad.Down == ButtonState.Pressed)
        {
          //this will increase the accell/decell level
          tanks[tankIndex].giveOrders(new Vector2(0f, 1f));
        }

        if (lastGamePadState.DPad.Up == ButtonState.Released &&
          currentGamePadState.DPad.Up == ButtonState.Pressed)
        {
          //this will increase the accell/decell level
          tanks[tankIndex].giveOrders(new Vector2(0f, -1f));
        }

        if (lastGamePadState.DPad.Right == ButtonState.Released &&
          currentGamePadState.DPad.Right == ButtonState.Pressed)
        {
          //this will increase the accell/decell level
          tanks[tankIndex].giveOrders(new Vector2(1f, 0f));
        }

        if (lastGamePadState.DPad.Left == ButtonState.Released &&
          currentGamePadState.DPad.Left == ButtonState.Pressed)
        {
          //this will increase the accell/decell level
          tanks[tankIndex].giveOrders(new Vector2(-1f, 0f));
        }

        if (lastGamePadState.Buttons.LeftShoulder == ButtonState.Released &&
          currentGamePadState.Buttons.LeftShoulder == ButtonState.Pressed)//change tank control
        {
          // Steps to the nearest lower-index tank on the same team, with no wrap-around. From
          // index 3, with allies only at 0 and 5, the selection becomes 0. If there is none below,
          // tankIndex stays put.
          for (int t = tankIndex - 1; t >= 0; t--)
          {
            if (tanks[t].tankOverallStatus.team == tanks[tankIndex].tankOverallStatus.team)
            {
              tankIndex = t; break;
            }
          }
        }

        if (lastGamePadState.Buttons.RightShoulder == ButtonState.Released &&
          currentGamePadState.Buttons.RightShoulder == ButtonState.Pressed)
        {
          // Same search upward, bounded by numTanks. From index 3 with allies at 0 and 5, the
          // selection becomes 5.
          for (int t = tankIndex + 1; t < numTanks; t++)
          {
            if (tanks[t].tankOverallStatus.team == tanks[tankIndex].tankOverallStatus.team)
            {
              tankIndex = t; break;
            }
          }
        }
      }
      // Saved for the next frame's edge tests. Skipping this would make every held button fire
      // again each frame.
      lastGamePadState = currentGamePadState;
    }

    /// <summary>
    /// Per-frame pass over all tanks and helos. It shares targets, decides visibility, records the
    /// closest enemy and ally, and adds steering pressure to collisionAlert. Any exception ends the
    /// pass for that frame and is swallowed by the catch at the end.
    /// </summary>
    void collisionAlertT(GameTime gameTime)
    {
      try
      {
        //update clock.

        if (missionData.runInterface)
        {
          // The mission interface clock ticks before the early return below, so it keeps running
          // while menus are open or a reset is pending.
          missionData.interfaceT_Elapsed();
        }

        if (menuControl.menusRunning || resetGame) return;

        // incr eases 10% per frame toward 2.356 plus pi times speed over SphereRadius. At a speed
        // equal to SphereRadius the target is about 5.498.
        incr = MathHelper.Lerp(incr, 2.356f + 3.1415927f * tanks[tankIndex].Velocity.Length() / SphereRadius, 0.1f); 
        int tIndex;
        Vector3 ClosestTankPosition, closestAlly, t;
        float dist, backwardDot;

        //alert tanks/helos that are near edge of collisions... very sloppy..but then we wouldnt need to change too much
        //and in here we can only send to controller if a change is made... say per second.
        for (int x = 0; x < numTanks; x++)
        {
          tIndex = -1;
          int tIndexAlly = -1;
          // The closest-enemy and closest-ally markers start at 10000 on every axis, about 17320
          // units away. In practice the first qualifying candidate always wins.
          ClosestTankPosition = Vector3.One * 10000; //initial
          closestAlly = Vector3.One * 10000;
          // collisionDetect is pulled toward 1 each frame by the fraction sizeOfTank.
          tanks[x].collisionDetect = MathHelper.Lerp(tanks[x].collisionDetect, 1.0f, sizeOfTank);

          // Every tank is told the ourIndex of the player's selected tank.
          tanks[x].tankIndex = tanks[tankIndex].ourIndex;

          for (int y = 0; y < numTanks; y++)
          {
            // Nothing below runs for an inactive observer x. Its targetClosest and closestTank
            // keep their old values because the write-back further down is also gated on Active.
            if ((x != y) && tanks[x].tankOverallStatus.theTankState == Tank.MachineState.Active)
            {
              t = tanks[y].Position - tanks[x].Position;
              dist = t.Length();

              //priority number one, determine target for gunnery!
              if ((tanks[x].tankOverallStatus.theWeapons.theMainGun.targetAttacking != -1) &&
                (tanks[y].tankOverallStatus.theWeapons.theMainGun.targetAttacking == -1) &&
                ourGameObjects[tanks[x].tankOverallStatus.theWeapons.theMainGun.targetAttacking].tankOverallStatus.theTankState == Tank.MachineState.Active &&
                tanks[x].tankOverallStatus.team == tanks[y].tankOverallStatus.team)
              {
                // Target sharing. An active teammate without a target of its own adopts x's
                // current attack target.
                tanks[y].tankOverallStatus.theWeapons.theMainGun.targetAttacking = tanks[x].tankOverallStatus.theWeapons.theMainGun.targetAttacking;
              }

              if ((tanks[x].tankOverallStatus.theWeapons.theMainGun.targetClosest != -1) &&
                (tanks[y].tankOverallStatus.theWeapons.theMainGun.targetAttacking == -1) &&
                ourGameObjects[tanks[x].tankOverallStatus.theWeapons.theMainGun.targetClosest].tankOverallStatus.theTankState == Tank.MachineState.Active &&
                tanks[x].tankOverallStatus.team == tanks[y].tankOverallStatus.team)
              {
                // Failing that, it adopts x's closest enemy, which is the value written at the end
                // of x's own scan in the previous frame. It also announces x's tankID when it has
                // no closest target itself.
                tanks[y].tankOverallStatus.theWeapons.theMainGun.targetAttacking = tanks[x].tankOverallStatus.theWeapons.theMainGun.targetClosest;

                if (tanks[y].tankOverallStatus.theWeapons.theMainGun.targetClosest == -1) tanks[y].displayComm(tanks[x].tankOverallStatus.tankID + " enemy target");
              }

              bool visable = true;
              // Line of sight uses 25 samples from half a unit above x toward y, at fractions 0,
              // 1/25 up to 24/25. For example, j = 10 tests 40% of the way. Any sample below the
              // terrain height hides y, and y's own position is never sampled.
              for (int j = 0; j < 25; j++)
                if ((tanks[x].Position + 0.5f * Vector3.Up + t * j / 25.0f).Y <
                      heightMapInfo.GetTerrainHeight(tanks[x].Position + 0.5f * Vector3.Up + t * j / 25.0f))
                  visable = false;

              // Only the player's tank decides what is shown as visible; the other observers set
              // the flag false only while the player's tank is not active to decide it.
              if (x == tankIndex) tanks[y].tankOverallStatus.isVisible = visable;
              else if (tanks[tankIndex].tankOverallStatus.theTankState != Tank.MachineState.Active) tanks[y].tankOverallStatus.isVisible = false;


              // Targets must be visible, inside maxAttackDistance and active. Enemies compete only
              // on distance.
              if (visable && dist < tanks[x].maxAttackDistance && tanks[y].tankOverallStatus.theTankState == Tank.MachineState.Active)
              {
                if (tanks[x].tankOverallStatus.team != tanks[y].tankOverallStatus.team)
                if (dist < Vector3.Distance(ClosestTankPosition, tanks[x].Position))
                {
                  ClosestTankPosition = tanks[y].Position;
                  tIndex = tanks[y].ourIndex;
                }
                else
                {
                }
                //friendly
                else
                if (dist < Vector3.Distance(closestAlly, tanks[x].Position) && dist <= 0.4f * tanks[x].minRange &&
                  tanks[x].ourIndex > tanks[y].ourIndex && tanks[x].Velocity.Length() > 1f)
                {
                  closestAlly = tanks[y].Position;
                  tIndexAlly = tanks[y].ourIndex;
                }
              }

              // A positive backwardDot puts y in the half-space along x's Orientation.Backward.
              // Only tanks on that side push on x's steering.
              backwardDot = Vector3.Dot(Vector3.Normalize(t), tanks[x].Orientation.Backward);

              if (dist < 1f * tanks[x].minRange && backwardDot > -0f && t != Vector3.Zero)
              {
                // The sign of the summed sideways components picks the direction of the push. A
                // neighbour on MasterBattery power flips it.
                intermediate = Vector3.Dot(Vector3.Normalize(t), tanks[x].Orientation.Left) + Vector3.Dot(Vector3.Normalize(-t), tanks[y].Orientation.Left);

                if (tanks[y].tankOverallStatus.thePowerState == Tank.PowerState.MasterBattery)
                  intermediate = -intermediate;

                // The speed is truncated to int, so below 1 unit it adds nothing. At speed 4.7 (4)
                // and distance 2, the push is 15 × 4 / 4 = 15 toward the sign of intermediate.
                tanks[x].collisionAlert += 15 * System.Math.Sign(intermediate) * (int)tanks[x].Velocity.Length() / (dist * dist);
              }
            }
          }

          if (tanks[x].tankOverallStatus.theTankState == Tank.MachineState.Active)
          {
            //do tank collision avoidance afterwards.
            for (int y = numTanks; y < ourGameObjects.Count; y++)
            {
              if ((ourGameObjects[y].theBullet != null && ourGameObjects[y].tankOverallStatus.tankID == 0) || ourGameObjects[y].tankOverallStatus.unitKind > 0)
              {
                // Distance is measured to a point half the object's height below its position,
                // less the mean of its X and Z scale. That treats the object roughly as a cylinder
                // of that radius.
                t = ourGameObjects[y].theBullet.Position - ourGameObjects[y].theBullet.Scale.Y * 0.5f * Vector3.Up - tanks[x].Position;
                dist = t.Length() - (ourGameObjects[y].theBullet.Scale.X + ourGameObjects[y].theBullet.Scale.Z) * 0.5f;

                backwardDot = Vector3.Dot(Vector3.Normalize(t), tanks[x].Orientation.Backward);


                if (dist < ourGameObjects[y].theBullet.distanceFactor * tanks[x].minRange && backwardDot > -0f &&
                  ourGameObjects[y].theBullet.PhysicsObject.CollisionSkin.alive && t != Vector3.Zero)
                {
                  // A negative avoid reverses t before projection, turning the push around.
                  intermediate = Vector3.Dot(Vector3.Normalize(ourGameObjects[y].theBullet.avoid * t), tanks[x].Orientation.Left);

                  // For avoid ≥ 0 the push is sign(i) − i, which is strongest for obstacles nearly
                  // straight ahead. At i = 0.2 it is 0.8, at i = 0.9 only 0.1. For avoid < 0 the
                  // push is proportional to i itself.
                  if (ourGameObjects[y].theBullet.avoid >= 0f)
                    tanks[x].collisionAlert += ourGameObjects[y].theBullet.distanceFactor *
                      (System.Math.Sign(intermediate) - intermediate) * (int)tanks[x].Velocity.Length() / (dist * dist);
                  else
                    tanks[x].collisionAlert += ourGameObjects[y].theBullet.distanceFactor * intermediate *
                      (int)tanks[x].Velocity.Length() / (dist * dist);
                }
              }
            }

            // targetClosest becomes -1 when no visible enemy was in range this frame. closestTank
            // is only replaced when an ally was found, so the previous value otherwise stands.
            tanks[x].tankOverallStatus.theWeapons.theMainGun.targetClosest = tIndex;

            if (tanks[x].tankOverallStatus.theMotion.theControl.closestTank != tIndexAlly && tIndexAlly != -1)
              tanks[x].tankOverallStatus.theMotion.theControl.closestTank = tIndexAlly;
          }
        }

        for (int x = 0; x < numHelos; x++)//do this first
        {
          // Each helo's blade timer advances every frame, even for helos that are not active.
          helos[x].bladeT_Elapsed();

          for (int y = 0; y < numHelos; y++)
          {
            if ((x != y) && helos[y].tankOverallStatus.theTankState == Tank.MachineState.Active)
            {
              t = helos[y].Position - helos[x].Position;
              backwardDot = Vector3.Dot(Vector3.Normalize(t), helos[x].Orientation.Backward);
              dist = t.Length();

              // Helos use a wider cone than tanks (backwardDot > -0.25) and a gentler falloff. At
              // speed 10 and distance 4, the push is 0.5 × 10 / 5 = 1.
              if (helos[y].tankOverallStatus.theTankState == Tank.MachineState.Active && dist < helos[x].minRange && backwardDot > -0.25f && t != Vector3.Zero)
              {
                intermediate = Vector3.Dot(Vector3.Normalize(t), helos[x].Orientation.Left) + Vector3.Dot(Vector3.Normalize(-t), helos[y].Orientation.Left);
                helos[x].collisionAlert += 0.5f * System.Math.Sign(intermediate) * (int)helos[x].Velocity.Length() / (dist + 1f);
              }
            }
          }
        }

        if (tanks[tankIndex].tankOverallStatus.theTankState == Tank.MachineState.Inactive)
        {
          // When the selected tank is dead, the downward scan reassigns tankIndex at each active
          // ally. It ends on the lowest-index one, and the cue plays only when verbalReports is 0.
          for (int x = numTanks - 1; x >= 0; x--)
          {
            if (tanks[tankIndex].tankOverallStatus.team == tanks[x].tankOverallStatus.team &&
              tanks[x].tankOverallStatus.theTankState == Tank.MachineState.Active)
            {
              tankIndex = x;
              if (profile.currentProfile.verbalReports == 0) OurContent.soundBank2.GetCue("pointunitdestroyed").Play();
            }
          }
        }
      }
      catch { }
    }

    /// <summary>
    /// Mission bookkeeping when object id finishes. Team 0 entries with a description are friendly
    /// or enemy targets. Units of any other team but the player's count against the helo and mech
    /// tallies. Early returns skip the final end check, but a caught exception does not.
    /// </summary>
    public void notifyComplete(int id)
    {
      lock (_locker)
      {
        int team;
        int unitKind;

        try
        {
          if (missionData.endGame) return;
          // id indexes ourGameObjects directly, so an id at or past Count is ignored.
          if (ourGameObjects == null || ourGameObjects.Count <= id) return;

          team = ourGameObjects[id].tankOverallStatus.team; //assume array order - n^3 is too much!
          unitKind = ourGameObjects[id].tankOverallStatus.unitKind;

          if (team == 0)
          {
            // Descriptions that are empty or contain '!' take no part in target counting.
            if (ourGameObjects[id].theBullet.description != null && ourGameObjects[id].theBullet.description != "" && 
              !ourGameObjects[id].theBullet.description.Contains("!"))
            {
              // A dead object whose description has '?' is a lost friendly target. In "defend"
              // missions each loss also costs a secondary objective.
              if (ourGameObjects[id].theBullet.description.Contains("?") && !ourGameObjects[id].theBullet.alive)
              {
                if (missionData.obs.friendlyTargets > 0)
                {
                  missionData.obs.friendlyTargets--;

                  if (OurContent.missionType.Contains("defend")) missionData.obs.numSecondaryObjectives--;
                }
                // The else binds to the inner if. When friendly targets reach zero, a "defend"
                // mission completes "Defend" and any other type ends the game.
                if (missionData.obs.friendlyTargets == 0)
                  if (OurContent.missionType.Contains("defend")) missionData.Complete("Defend");
                  else
                  {
                    EndGame();
                  }
              }
              else if (!ourGameObjects[id].theBullet.alive && ourGameObjects[id].theBullet.description.Length > 1)
              {
                if (missionData.obs.enemyTargets > 0)
                {
                  missionData.obs.enemyTargets--;
                  if (!OurContent.missionType.Contains("target")) missionData.obs.numMissionObjectives--;
                  else missionData.obs.numSecondaryObjectives--;
                }
                if (missionData.obs.enemyTargets == 0)
                  if (!OurContent.missionType.Contains("target")) missionData.Complete("Assigned");
                  else missionData.Complete("Secondary");
              }
            }
          }
          else
        if (team != tanks[tankIndex].tankOverallStatus.team)
          {
            // unitKind 1 counts as a helo and unitKind 2 as a mech.
            if ((unitKind == 1 && missionData.obs.EheloUnits > 0) || (unitKind == 2 && missionData.obs.EmechUnits > 0))
            {
              // Each tally is decremented only while above zero, so repeated reports of the same
              // kind cannot drive it negative.
              if (unitKind == 1 && missionData.obs.EheloUnits > 0) missionData.obs.EheloUnits--;
              if (unitKind == 2 && missionData.obs.EmechUnits > 0) missionData.obs.EmechUnits--;


              if (!OurContent.missionType.Contains("support")) missionData.obs.numMissionObjectives--;
              else missionData.obs.numSecondaryObjectives--;
            }
            // Checked on every enemy report, so once both tallies are zero, Complete("Support")
            // runs again for each later report.
            if (missionData.obs.EheloUnits + missionData.obs.EmechUnits == 0) missionData.Complete("Support");
          }
        }
        catch
        {
        }
        // The game ends once no mission objectives remain and either all defence and enemy units
        // are gone or the mission type contains "enemy".
        if ((missionData.obs.defenceUnits + missionData.obs.enemyUnits == 0 ||
          OurContent.missionType.Contains("enemy")) && missionData.obs.numMissionObjectives == 0)
        {
          EndGame();
        }
      }
    }

    /// <summary>
    /// Keeps unit counts as objects become active or inactive. Player-team units feed
    /// friendlyUnits, teams 47 and up feed defenceUnits, and all others feed enemyUnits. Either the
    /// hostile side clearing or the friendly side emptying ends the game.
    /// </summary>
    public void notifyActive(int id, Tank.MachineState state)
    {
      lock (_locker)
      {
        int team;
        if (missionData.endGame) return;

        if (ourGameObjects == null || ourGameObjects.Count <= id) return;

        team = ourGameObjects[id].tankOverallStatus.team; //assume array order - n^3 is too much!

        if (tanks[tankIndex].tankOverallStatus.team == team)
        {
          if (state == Tank.MachineState.Active) missionData.obs.friendlyUnits++;
          else
          {
            // An ally going inactive on MasterBattery power is not subtracted from friendlyUnits.
            // Instead it is scored by damage.
            if (ourGameObjects[id].tankOverallStatus.thePowerState != Tank.PowerState.MasterBattery)
              missionData.obs.friendlyUnits--;
            else
            {
              // Under 3 total damage, the unit costs a mission objective, or a secondary one in
              // "abandoned" missions, floored at zero. Otherwise numAbandoned drops and
              // "abandoned" is completed.
              if (ourGameObjects[id].tankOverallStatus.theDamage.damageTotal < 3)
              {
                if (!OurContent.missionType.Contains("abandoned"))
                {
                  if (missionData.obs.numMissionObjectives > 0)
                    missionData.obs.numMissionObjectives--;
                }
                else
                {
                  if (missionData.obs.numSecondaryObjectives > 0)
                    missionData.obs.numSecondaryObjectives--;
                }
              }
              else
              {
                missionData.obs.numAbandoned--;
                missionData.Complete("abandoned");
              }
            }
          }
        }
        else 
        if (team >= 47)
        {
          if (state == Tank.MachineState.Active) missionData.obs.defenceUnits++;
          else missionData.obs.defenceUnits--;

          if (missionData.obs.defenceUnits == 0) missionData.Complete("Defence");
        }
        else
        {
          if (state == Tank.MachineState.Active) missionData.obs.enemyUnits++;
          else missionData.obs.enemyUnits--;

          if (missionData.obs.enemyUnits == 0) missionData.Complete("Patrol");
        }

        // Unlike notifyComplete, this path ends the game only when the mission type does not
        // contain "enemy". It also ends once friendlyUnits hits zero.
        if ((missionData.obs.defenceUnits + missionData.obs.enemyUnits == 0 &&
          !OurContent.missionType.Contains("enemy") && missionData.obs.numMissionObjectives == 0) ||
          missionData.obs.friendlyUnits == 0)
        {
          if (missionData.obs.enemyTargets == 0 && missionData.obs.enemyTargets2 != 0)
          {
            // When enemyTargets is cleared but enemyTargets2 is not, the objective count is zeroed
            // just before EndGame.
            missionData.obs.numMissionObjectives = 0;
          }

          EndGame();
        }
      }
    }

    /// <summary>
    /// Explosion handler, also hooked to a bullet's Changed event. collidee.ID encodes a kind in
    /// its hundreds and a position in ourGameObjects in the remainder, where 2xx marks a missile.
    /// It does nothing during a reset.
    /// </summary>
    public void detonate(JigLibX.Collision.CollisionSkin collidee)
    {
      try
      {
        if (!resetGame)
        {
          lock (_locker)
          {
            if (ourGameObjects == null || ourGameObjects.Count == 0) return;
            Vector3 l;
            float myDamage, myBlast;
            if (collidee.Owner != null)
            {
              if (collidee.ID / 100 == 2)
              {
                // A missile is removed from ourGameObjects at the end of this method, which shifts
                // later entries. Its index is therefore looked up again and re-encoded. A missile
                // now at position 37 gets ID 237: 237 / 100 = 2 and 237 % 100 = 37.
                missiles[collidee.missile].ourIndex = ourGameObjects.IndexOf(missiles[collidee.missile]);

                collidee.ID = 200 + missiles[collidee.missile].ourIndex;

                // Unhooking both callbacks, stopping the body and clearing alive keep the same
                // missile from detonating twice.
                missiles[collidee.missile].theBullet.PhysicsObject.CollisionSkin.callbackFn -=
                  missiles[collidee.missile].theBullet.killDetection;

                missiles[collidee.missile].theBullet.Changed -=
                  new PhysicsActor.ChangedEventHandler(detonate);

                missiles[collidee.missile].theBullet.PhysicsObject.Body.Velocity = Vector3.Zero;

                missiles[collidee.missile].theBullet.PhysicsObject.Body.ClearForces();

                missiles[collidee.missile].alive = false;
              }

              for (int x = 0; x < ourGameObjects.Count; x++)
              {
                l = ourGameObjects[x].Position - ourGameObjects[collidee.ID % 100].Position;
                // The blast reaches every other object within 25 units, except one at exactly the
                // same position.
                if (x != ourGameObjects[collidee.ID % 100].ourIndex && l != Vector3.Zero && l.Length() < 25f)
                {
                  if (ourGameObjects[x].tankOverallStatus.tankID == 0)
                  {
                    if (ourGameObjects[x].theBullet.theController != null)
                    {
                      // Damage falls off with the squared distance. With power 150000, d = 2 gives
                      // about 5.0, d = 10 about 0.2, and d = 15 about 0.089, which is under the
                      // 0.1 cutoff and dropped.
                      myBlast = 2.0f * ourGameObjects[collidee.ID % 100].theBullet.explosivePower/ (15000.0f * l.LengthSquared() + 1);

                      if (myBlast >= 0.1f) ourGameObjects[x].theBullet.addDamage(myBlast);

                      ourGameObjects[x].theBullet.collisionTimerStart(collidee.Owner.Position, 25, 25f, ourGameObjects[collidee.ID % 100].theBullet.explosivePower / 50000f);

                      // Bullet-type objects get a push of power / (d² + 1) along the blast
                      // direction, applied 0.75 above their position.
                      ourGameObjects[x].theBullet.theController.impulseVelocity = Vector3.Normalize(l) *
                        (ourGameObjects[collidee.ID % 100].theBullet.explosivePower / (l.LengthSquared() + 1.0f));

                      ourGameObjects[x].theBullet.theController.impulsePosition = ourGameObjects[x].theBullet.Position + Vector3.Up * 0.75f;
                    }
                  }
                  else
                  {
                    myBlast = 2.0f * ourGameObjects[collidee.ID % 100].theBullet.explosivePower / (15000.0f * l.LengthSquared() + 1);

                    if (myBlast >= 0.1f)
                    {
                      ourGameObjects[x].tankOverallStatus.theDamage.damageTotal += myBlast;
                      ourGameObjects[x].tankOverallStatus.theDamage.damageLevel += myBlast;
                    }
                    // Other units take the same damage into both damageTotal and damageLevel.
                    // Their push is 2·power / (d + 1), applied at the blast centre.
                    myDamage = 2.0f * ourGameObjects[collidee.ID % 100].theBullet.explosivePower / (l.Length() + 1);

                    ourGameObjects[x].tankOverallStatus.theMotion.impulseVelocity = Vector3.Normalize(l) * myDamage;

                    ourGameObjects[x].tankOverallStatus.theMotion.impulsePosition = ourGameObjects[collidee.ID % 100].Position;

                  }
                }
              }

              // Crater size scales with power / 150000 and is divided by a tenth of the height
              // above ground, clamped to 1–50. Anything within 10 units of the ground counts in
              // full, while 100 units up divides it by 10.
              myDamage = ourGameObjects[collidee.ID % 100].theBullet.explosivePower / 150000.0f;
              myDamage /= MathHelper.Clamp(
                (ourGameObjects[collidee.ID % 100].Position.Y - heightMapInfo.GetHeight(ourGameObjects[collidee.ID % 100].Position)) * 0.1f, 1f, 50.0f);

              // With power 150000 at ground level, myDamage is 1 and the terrain is hit with size
              // 6.
              ourTerrain.hitTerrain((int)ourGameObjects[collidee.ID % 100].Position.X, (int)ourGameObjects[collidee.ID % 100].Position.Z, (int)(5f * myDamage) + 1);

              // That same case runs 11 bursts of 15 particles each. Velocities span ±5·myDamage
              // sideways and 0 to 5·myDamage upward, and smoke moves at a quarter of that speed.
              for (int y = 0; y < 10f * myDamage + 1; y++)
              {
                l = new Vector3(
                    10f * myDamage * (float)random.NextDouble() - 5f * myDamage,
                    5f * myDamage * (float)random.NextDouble(),
                    10f * myDamage * (float)random.NextDouble() - 5f * myDamage);

                for (int x = 0; x < 5; x++)
                  explosionParticles.AddParticle(ourGameObjects[collidee.ID % 100].theBullet.Position, l);

                for (int x = 0; x < 5; x++)
                  smokePlumeParticles.AddParticle(ourGameObjects[collidee.ID % 100].theBullet.Position, l * 0.25f);

                for (int x = 0; x < 5; x++)
                  explosion2.AddParticle(ourGameObjects[collidee.ID % 100].theBullet.Position, l);
              }

              Cue soundEffect3 = OurContent.soundBank2.GetCue("explosion2");

              AudioEmitter emitter = new AudioEmitter();
              AudioListener listener = new AudioListener();

              emitter.Position = ourGameObjects[collidee.ID % 100].theBullet.Position;
              // The explosion sound is placed in 3D relative to the camera position.
              listener.Position = camera.Position;

              soundEffect3.Apply3D(listener, emitter);
              soundEffect3.Play();

              if (collidee.ID / 100 == 2)
              {
                ourGameObjects.Remove(ourGameObjects[collidee.ID % 100]);
              }
            }
          }
        }
      }
      catch { }
    }

    /// <summary>
    /// Collision callback for a missile skin (owner). It returns false for ID 2 hits and when
    /// either skin is already dead, true for hits on anything else, and true if an exception is
    /// thrown.
    /// </summary>
    public bool missileCollisionDetection(JigLibX.Collision.CollisionSkin owner, JigLibX.Collision.CollisionSkin collidee)
    {
      try
      {
        if (owner.alive && collidee.alive)
        {
          // ID 2 is handled as a ground hit. The missile lights nearby bullets, marks the terrain,
          // throws debris off the surface and is parked out of play.
          if (collidee.ID == 2)
          {
            pointLight(owner.Owner.Position, 5, 15f, 0.25f);
            ourTerrain.hitTerrain((int)owner.Owner.Position.X, (int)owner.Owner.Position.Z, 1);
            Vector3 normal, debrisDirection, pos = owner.Owner.Position, vel = owner.Owner.Velocity;

            // The 0.01666 scale does not change the direction, since the vector is normalized
            // next. Debris leaves along the terrain normal plus the flight direction.
            debrisDirection = vel * 0.01666f;

            float tHeight;
            heightMapInfo.GetHeightAndNormal(pos, out tHeight, out normal);
            pos.Y = tHeight;
            debrisDirection.Normalize();
            debrisDirection = normal + debrisDirection;
            debrisDirection.Normalize();

            missiles[owner.missile].KillTerrain(debrisDirection, pos);
            missiles[owner.missile].emitter.Position = pos;
            missiles[owner.missile].listener.Position = camera.Position;
            missiles[owner.missile].blowSound = OurContent.soundBank2.GetCue("blow3");
            missiles[owner.missile].blowSound.Apply3D(missiles[owner.missile].listener, missiles[owner.missile].emitter);
            missiles[owner.missile].blowSound.Play();

            // The missile is moved 1000 units up and frozen there, and its skin is marked dead so
            // no further callbacks act on it.
            missiles[owner.missile].theBullet.theController.instantPosition =
              missiles[owner.missile].Position + Vector3.Up * 1000f;

            owner.alive = false;
            owner.Owner.Immovable = true;
            missiles[owner.missile].alive = false;

            return false;
          }
          else
          {
            // A hit on anything else gives a larger, brighter light than a ground hit.
            pointLight(owner.Owner.Position, 25, 25f, 0.5f);
            try
            {
              // A bullet-type target is pushed with 1000 times the missile's velocity at the
              // missile's position. A failure here is caught so that the kill below still runs.
              if (ourGameObjects[collidee.ID % 100].tankOverallStatus.tankID == 0)
              {
                ourGameObjects[collidee.ID % 100].theBullet.theController.impulsePosition = owner.Owner.Position;
                ourGameObjects[collidee.ID % 100].theBullet.theController.impulseVelocity = 1000f * owner.Owner.Velocity;
              }
            }
            catch { }

            // Debris velocity is the missile's reversed velocity scaled by 0.01666, plus the
            // target's own velocity.
            missiles[owner.missile].Kill(-owner.Owner.Velocity * 0.01666f + collidee.Owner.Velocity, owner.Owner.Position);
            missiles[owner.missile].emitter.Position = owner.Owner.Position;
            missiles[owner.missile].listener.Position = camera.Position;
            missiles[owner.missile].blowSound = OurContent.soundBank2.GetCue("blow3");
            missiles[owner.missile].blowSound.Apply3D(missiles[owner.missile].listener, missiles[owner.missile].emitter);
            missiles[owner.missile].blowSound.Play();

            return true;
          }
        }
        return false;
      }
      catch { return true; }
    }

    /// <summary>
    /// Starts a light timer on every bullet-type object (tankID 0), with the amplitude raised by
    /// half. pointLight(pos, 5, 15f, 0.25f) passes 0.375.
    /// </summary>
    public void pointLight(Vector3 pos, int time, float range, float amp)
    {
      if (ourGameObjects == null || ourGameObjects.Count == 0) return;
      try
      {
        for (int x = 0; x < ourGameObjects.Count; x++)
        {
          if ((ourGameObjects[x].theBullet != null) && ourGameObjects[x].tankOverallStatus.tankID == 0)
          {
            ourGameObjects[x].theBullet.collisionTimerStart(pos, time, range, amp * 1.5f);
          }
        }
      }
      catch { }
    }

    /// <summary>
    /// Timer callback. Outside the menus, it pauses audio and sets resetGame, which makes
    /// collisionAlertT and detonate stop working. It always disables interfaceT, so each enabling
    /// gives at most one firing.
    /// </summary>
    void interfaceT_Elapsed(object source, Timer3.ElapsedEventArgs e)
    {
      //UPDATE STATE
      if (!menuControl.menusRunning)
      {
        OurContent.audioCategory.Pause();
        resetGame = true;
      }
      interfaceT.Enabled = false;
    }

  }
}
