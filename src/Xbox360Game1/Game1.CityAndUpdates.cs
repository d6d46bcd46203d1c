#define TRIAL_MODE
#define WINDOWS
#define FILE_IO

using System;
using Innovation;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System.Xml.Serialization;
using JigLibX.Collision;
using JigLibX.Physics;
using JigLibX.Geometry;
using Microsoft.Xna.Framework.Media;

namespace Xbox360Game1
{
    public partial class Game1 : Game
    {
        private GameObject CityPart(int z, int y,Texture2D ourTexture, Texture2D ourBump)
        {
            Vector3 boxPosition, faceRotation, preOffset, offset, rePosition, boxScale, cellScale;
            GameObject theBoxObject;
            int heightIndex = 0;
            int boxID = 100;
            int physics;
            int explosive;
            int avoid;
            int dmg;
            float partScale;

            boxScale = new Vector3(ourTerrain.cityScale);
            cellScale = new Vector3(ourTerrain.cityScale);
            offset = Vector3.Zero;
            preOffset = Vector3.Zero;
            rePosition = Vector3.Zero;
            theBoxObject = null;
            partScale = 1.0f;
            explosive = 0;
            dmg = 4;
            physics = 0;
            avoid = 1;

            if (ourTerrain.floorPlan[z, y] != 0)
            {
                
                if (ourTerrain.floorPlan[z, y] > 0)
                {
                    cellScale.Y = (float)ourTerrain.buildingHeights[ourTerrain.floorPlan[z, y]] * ourTerrain.cityScale;
                    boxScale = cellScale;
                    boxPosition = new Vector3(ourTerrain.cityPosition.X + ourTerrain.cityScale * 0.5f +z * 1.0f *cellScale.X,  ourTerrain.cityPosition.Y + cellScale.Y * 0.5f + heightIndex * cellScale.Y * 1.0f, ourTerrain.cityPosition.Z + ourTerrain.cityScale * 0.5f +  y * cellScale.Z);
                    boxID = 100;
                }
                else
                {
                    boxScale = ourTerrain.ourStructures[-ourTerrain.floorPlan[z, y] - 1].Scale * ourTerrain.cityScale;
                    cellScale.Y =  boxScale.Y;
                    boxPosition = new Vector3(ourTerrain.cityPosition.X  + z * 1.0f *cellScale.X, ourTerrain.cityPosition.Y + cellScale.Y * 0.5f + heightIndex * cellScale.Y * 1.0f, ourTerrain.cityPosition.Z + y * cellScale.Z);
                    for (int i = 0; i < ourTerrain.ourObjects.Count; i++)
                    {
                        if (ourTerrain.ourObjects[i].position.X == z && ourTerrain.ourObjects[i].position.Z == y)
                        {
                            preOffset = ourTerrain.ourObjects[i].rotation;
                            offset = ourTerrain.ourObjects[i].offset;
                            rePosition = ourTerrain.ourObjects[i].rePosition;
                            physics = ourTerrain.ourObjects[i].physics;
                            explosive = ourTerrain.ourObjects[i].explosive;
                            avoid = ourTerrain.ourObjects[i].avoid;
                            dmg = ourTerrain.ourObjects[i].damage;

                            if (ourTerrain.ourObjects[i].model.Contains("barrel") || ourTerrain.ourObjects[i].model.Contains("drum"))
                                physics = 1;
                        }
                    }
                    boxID = 500;
                    if (menuControl.pauseMenu.itemList[0].itemSelectionIndex == 1000)
                    {
                        Vector3 origin = boxPosition + offset + rePosition;
                        Matrix mr = Innovation.MathUtil.Vector3ToMatrix(preOffset);
                        Vector3 terrainScale = Vector3.Transform(boxScale, mr);

                        for (float dx = -terrainScale.X * 0.5f; dx < terrainScale.X * 0.5f; dx+=1.0f)
                        {
                            for (float dz = -terrainScale.Z * 0.5f; dz < terrainScale.Z * 0.5f; dz+=1.0f)
                            {
                                Vector2 vect = new Vector2(dx, dz);
                                vect = Vector2.Transform(vect, mr);

                                heightMapInfo.heights[(int)origin.X + (int)vect.X, (int)origin.Z + (int)vect.Y] += terrainScale.Y;
                            }
                        }
                    }
                }
                
                

                theBoxObject = new GameObject(this);

                theBoxObject.customModel.Model = null;
                theBoxObject.customModel.ourTexture = null;                
                theBoxObject.tankOverallStatus.initTankState((int)Tank.MobileState.Standing);
                if (physics == 0)
                {
                    theBoxObject.theBullet = new PhysicsActor((Model)null, new BoxObject(boxScale, boxPosition + rePosition, preOffset));
                    theBoxObject.theBullet.PhysicsObject.CollisionSkin.callbackFn += theBoxObject.theBullet.handleCollisionDetection;
                }
                else if (physics == 1)
                {
                    theBoxObject.theBullet = new PhysicsActor((Model)null, new CapsuleObject(boxScale.Y, boxScale.Z / 2.0f, boxPosition + rePosition, preOffset));
                    theBoxObject.theBullet.PhysicsObject.CollisionSkin.callbackFn += theBoxObject.theBullet.handleCollisionDetection;
                }
                else if (physics == 2)
                {
                    theBoxObject.theBullet = new PhysicsActor((Model)null, new DiamondObject(boxScale, boxPosition + rePosition, preOffset));
                    theBoxObject.theBullet.PhysicsObject.CollisionSkin.callbackFn += theBoxObject.theBullet.handleCollisionDetection;
                }
                else if (physics == 3)
                {
                    theBoxObject.theBullet = new PhysicsActor((Model)null, new SphereObject(boxScale.X, boxPosition + rePosition, preOffset));                    
                }
                if (ourTerrain.floorPlan[z, y] < 0)
                {
                    theBoxObject.theBullet.technique = ourTerrain.ourStructures[-ourTerrain.floorPlan[z, y] - 1].technique;
                    if (theBoxObject.theBullet.technique.Contains("PointLight"))
                        theBoxObject.theBullet.numEffect = 1;
                    if (theBoxObject.theBullet.technique == "BasicEffect")
                    {
                        theBoxObject.theBullet.model = ourTerrain.ourStructures[-ourTerrain.floorPlan[z, y] - 1].ourModels;
                        if (ourTerrain.ourStructures[-ourTerrain.floorPlan[z, y] - 1].target != null && ourTerrain.ourStructures[-ourTerrain.floorPlan[z, y] - 1].target.Contains("Radar facility"))
                        {
                            if (radarsBuilt == 0)
                                theBoxObject.theBullet.model.Bones["Cylinder01"].Transform *= Matrix.CreateRotationZ(45 * ((float)Math.PI / 180f));
                            radarsBuilt++;
                        }
                    }
                    else
                    {
                        theBoxObject.theBullet.model2 = ourTerrain.ourStructures[-ourTerrain.floorPlan[z, y] - 1].ourModels;
                    }
                    int index = 0;
                    theBoxObject.theBullet.tex = new Texture2D[ourTerrain.ourStructures[-ourTerrain.floorPlan[z, y] - 1].textureFiles.Length];
                    foreach (string name in ourTerrain.ourStructures[-ourTerrain.floorPlan[z, y] - 1].textureFiles)
                    {
                        theBoxObject.theBullet.tex[index] = Content.Load<Texture2D>(name);
                        index++;
                    }

                    theBoxObject.theBullet.bmp = ourTerrain.ourStructures[-ourTerrain.floorPlan[z, y] - 1].bumpTexture;
                    theBoxObject.theBullet.description = ourTerrain.ourStructures[-ourTerrain.floorPlan[z, y] - 1].target;
                    partScale = ourTerrain.ourStructures[-ourTerrain.floorPlan[z, y] - 1].modelScale;

                    if (tankIndex / numUnitsPerColumn != 0)
                    {
                        if (ourTerrain.ourStructures[-ourTerrain.floorPlan[z, y] - 1].target != null && ourTerrain.ourStructures[-ourTerrain.floorPlan[z, y] - 1].target.Length > 0 && !ourTerrain.ourStructures[-ourTerrain.floorPlan[z, y] - 1].target.Contains("!"))
                        {
                            if (!ourTerrain.ourStructures[-ourTerrain.floorPlan[z, y] - 1].target.Contains("?"))
                                theBoxObject.theBullet.description += "?";
                            else
                                theBoxObject.theBullet.description = theBoxObject.theBullet.description.Substring(0, theBoxObject.theBullet.description.Length - 1);
                        }
                    }

                    if(physics != float.NaN)
                        theBoxObject.theBullet.cyl = physics;

                    if (explosive != float.NaN)
                        theBoxObject.theBullet.explosivePower = explosive;
                    if (avoid != float.NaN && avoid != 0)
                        theBoxObject.theBullet.avoid = avoid;
                    if (dmg != float.NaN && dmg > 0)
                        theBoxObject.theBullet.maxDamage = dmg;
                                            
                    theBoxObject.theBullet.Changed += new PhysicsActor.ChangedEventHandler(detonate);

                    if (theBoxObject.theBullet.explosivePower == 0) theBoxObject.theBullet.explosivePower = 1000.0f;
                    

                    if (theBoxObject.theBullet.description != null && theBoxObject.theBullet.description != "")
                    {
                        if (theBoxObject.theBullet.description.Contains("Hull integrity!"))
                        {
                            theBoxObject.theBullet.avoid = -1;
                            theBoxObject.theBullet.distanceFactor = 5.0f;
                            theBoxObject.theBullet.maxDamage = 2;
                        }
                        if (theBoxObject.theBullet.description.Contains("Radio tower") || theBoxObject.theBullet.description.Contains("Tower Bridge"))
                        {                            
                            theBoxObject.theBullet.PhysicsObject.Body.Immovable = true;
                            theBoxObject.theBullet.isVisible = true;
                        }
                        if (theBoxObject.theBullet.description.Contains("Radar facility"))
                        {
                            theBoxObject.theBullet.PhysicsObject.Body.Immovable = true;
                            theBoxObject.theBullet.animate();

                        }
                        if (theBoxObject.theBullet.description.Contains("depots") || theBoxObject.theBullet.description.Contains("dump"))
                            theBoxObject.theBullet.explosivePower = 50000.0f;
                        if (theBoxObject.theBullet.description.Contains("Refinery"))
                            theBoxObject.theBullet.explosivePower = 100000.0f;
                        if (theBoxObject.theBullet.description.Contains("drum"))
                        {
                            theBoxObject.theBullet.explosivePower = 25000.0f;                            
                            theBoxObject.theBullet.PhysicsObject.Body.Orientation = Matrix.CreateRotationX(90f * MathHelper.Pi / 180f) * theBoxObject.theBullet.PhysicsObject.Body.Orientation;
                            theBoxObject.theBullet.tempRotation = Matrix.CreateRotationX(90f * MathHelper.Pi / 180f);
                        }
                        if (!theBoxObject.theBullet.description.Contains("!"))
                        {
                            theBoxObject.theBullet.PhysicsObject.Body.Immovable = true;
                           
                        }
                        if (theBoxObject.theBullet.description.Contains("Tire"))
                        {                            
                            theBoxObject.theBullet.tempRotation = Matrix.CreateRotationX(90f * MathHelper.Pi / 180f);
                        }
                    }
                }
                
                theBoxObject.theBullet.PhysicsObject.CollisionSkin.ID = 1000000* z + 1000 * y + boxID + ourGameObjects.Count;
                
                if (theBoxObject.theBullet.description.Contains("Tower Bridge"))
                {
                    theBoxObject.theBullet.PhysicsObject.CollisionSkin.ID = 3;
                }
                
                theBoxObject.theBullet.offset = offset;

                theBoxObject.theBullet.skyboxTexture = skyboxTexture;
                theBoxObject.theBullet.skyboxTextures2 = skyboxTextures2;
                theBoxObject.theBullet.brick = ourTexture;
                theBoxObject.theBullet.bump = ourBump;
                theBoxObject.theBullet.ourDetail = 0;
                theBoxObject.theBullet.ourEffect = null;
                theBoxObject.theBullet.Scale = boxScale;
                theBoxObject.theBullet.ourScale = Vector3.One * partScale;
                theBoxObject.theBullet.PhysicsObject.Mass = moveSpeed * boxScale.X * boxScale.Y * boxScale.Z + 10;                                
                theBoxObject.theBullet.PhysicsObject.Body.SetInactive();
                theBoxObject.theBullet.sunDirection = lensFlare.LightDirection;
                theBoxObject.theBullet.sunColor = new Vector4(lensFlare.sunColor, 1f);
                theBoxObject.Scale = boxScale;
                theBoxObject.ourIndex   = ourGameObjects.Count;                                 
                theBoxObject.tankOverallStatus.tankID = 0;


                theBoxObject.theBullet.theController = new Innovation.Controller2(); 
                JigLibX.Physics.PhysicsSystem.CurrentPhysicsSystem.AddController(theBoxObject.theBullet.theController);
                theBoxObject.theBullet.theController.Initialize(theBoxObject.theBullet.PhysicsObject.Body);
                theBoxObject.theBullet.notifyComplete += new PhysicsActor.Complete(notifyComplete);
                theBoxObject.tankOverallStatus.tankType = theBoxObject.theBullet.description;
                if (theBoxObject.theBullet.technique != "BasicEffect")
                    theBoxObject.theBullet.setParameters();
                
                if (ourTerrain.floorPlan[z, y] == -12 || ourTerrain.floorPlan[z, y] == -46 )
                {
                    theBoxObject.theBullet.PhysicsObject.Body.Immovable = true;

                    if (ourTerrain.floorPlan[z, y] == -12)
                        theBoxObject.theBullet.model2 = null;
                }

                string newStr = "";
                for (int c = 0; c < theBoxObject.theBullet.description.Length; c++)
                    if (char.IsLetterOrDigit(theBoxObject.theBullet.description[c]) || theBoxObject.theBullet.description[c] == ' ')
                        newStr = newStr + theBoxObject.theBullet.description[c];
                theBoxObject.theBullet.name = newStr;
                if (ourTerrain.floorPlan[z, y] < 0 && ourTerrain.ourStructures[-ourTerrain.floorPlan[z, y] - 1].target != null && ourTerrain.ourStructures[-ourTerrain.floorPlan[z, y] - 1].target.Length > 0 && !ourTerrain.ourStructures[-ourTerrain.floorPlan[z, y] - 1].target.Contains("!"))
                {
                    if (!theBoxObject.theBullet.description.Contains("?"))
                    {
                        for (int i = 0; i < numTanks; i++)
                            if (tanks[tankIndex].tankOverallStatus.team == tanks[i].tankOverallStatus.team)                            {
                                tanks[i].tankOverallStatus.theWeapons.theMainGun.allTargets.Add(ourGameObjects.Count);
                            }
                            else
                                theBoxObject.theBullet.team = tanks[i].tankOverallStatus.team;
                        OurContent.add(theBoxObject.theBullet.description, "Primary target", theBoxObject.theBullet.team);
                        theBoxObject.theBullet.name = OurContent.currentProfile[OurContent.currentProfile.Count - 1].name;
                    }
                    else
                    {

                        for (int i = 0; i < numTanks; i++)
                            if (tanks[tankIndex].tankOverallStatus.team != tanks[i].tankOverallStatus.team)
                            {
                                tanks[i].tankOverallStatus.theWeapons.theMainGun.allTargets.Add(ourGameObjects.Count);
                            }
                        theBoxObject.theBullet.team = tanks[tankIndex].tankOverallStatus.team;
                        OurContent.add(theBoxObject.theBullet.description, "Friendly target", theBoxObject.theBullet.team);
                        theBoxObject.theBullet.name = OurContent.currentProfile[OurContent.currentProfile.Count - 1].name;
                    }
                }
            }
            return theBoxObject;
        }        

        private void City()
        {            
            Texture2D[] ourTextures = new Texture2D[3];
            Texture2D[] ourBumps = new Texture2D[3];
           
            ourBumps[2] = Content.Load<Texture2D>("Bumpmaps/concrete_normal");
            ourTextures[2] = Content.Load<Texture2D>("Textures/concrete");
            
            for (int i = 0; i < numTanks; i++)
                if (tanks[tankIndex].tankOverallStatus.team == tanks[i].tankOverallStatus.team)
                {
                    tanks[i].tankOverallStatus.theWeapons.theMainGun.allTargets = null;
                    tanks[i].tankOverallStatus.theWeapons.theMainGun.allTargets = new List<int>(); ;
                }
            for (int i = 0; i < numHelos; i++)
            {
                helos[i].tankOverallStatus.theWeapons.theMainGun.allTargets = null;
                helos[i].tankOverallStatus.theWeapons.theMainGun.allTargets = new List<int>(); ;
            }
            for (int x = 0; x < ourTerrain.floorPlan.GetLength(0); x++)
                for (int z = 0; z < ourTerrain.floorPlan.GetLength(1); z++)
                {
                    if (menuControl.pauseMenu.itemList[2].itemSelectionIndex == 0)
                    {
                        int structIndex = ourTerrain.floorPlan[x, z];
                        if (tankIndex / numUnitsPerColumn != 0)
                            if (structIndex == -38)
                                structIndex = -39;
                            else if (structIndex == -39)
                                structIndex = -38;
                        if (structIndex == -33 || structIndex == -38 || structIndex == -39 || structIndex == -1||structIndex==-48)
                        {
                            if (structIndex == -33)
                            {
                                Vector3 preOffset = Vector3.Zero;
                                Vector3 boxScale = new Vector3(ourTerrain.cityScale);
                                Vector3 rePosition;
                                rePosition = new Vector3(ourTerrain.cityPosition.X + x * 1.0f * boxScale.X,
                                    ourTerrain.cityPosition.Y + boxScale.Y * 0.5f + 1 * boxScale.Y * 1.0f, ourTerrain.cityPosition.Z + z * boxScale.Z);
                                boxScale.Y = (ourTerrain.ourStructures[-structIndex - 1].Scale * ourTerrain.cityScale).Y;

                                for (int i = 0; i < ourTerrain.ourObjects.Count; i++)
                                    if (ourTerrain.ourObjects[i].position.X == x && ourTerrain.ourObjects[i].position.Z == z)
                                        preOffset = ourTerrain.ourObjects[i].rePosition;

                                createTank(4200, rePosition + preOffset);
                                tanks[numTanks - 1].newUnit+=new Tank.NotifyNewUnit(freeUnit);
                                OurContent.add(tanks[numTanks - 1].tankOverallStatus.tankType, "Abandoned tank", 42);
                            }
                            if (structIndex == -38 || structIndex == -39)
                            {
                                Vector3 preOffset = Vector3.Zero;
                                Vector3 rotations = Vector3.Zero;
                                Vector3 boxScale = new Vector3(ourTerrain.cityScale);
                                Vector3 rePosition;
                                rePosition = new Vector3(ourTerrain.cityPosition.X + x * 1.0f * boxScale.X,
                                    ourTerrain.cityPosition.Y + boxScale.Y * 0.5f + 1 * boxScale.Y * 1.0f, ourTerrain.cityPosition.Z + z * boxScale.Z);
                                boxScale.Y = (ourTerrain.ourStructures[-structIndex - 1].Scale * ourTerrain.cityScale).Y;

                                for (int i = 0; i < ourTerrain.ourObjects.Count; i++)
                                    if (ourTerrain.ourObjects[i].position.X == x && ourTerrain.ourObjects[i].position.Z == z)
                                    {
                                        preOffset = ourTerrain.ourObjects[i].rePosition;
                                        rotations = ourTerrain.ourObjects[i].rotation;
                                    }
                                int newTeam = 47;

                                for (int xx = 0; xx < numTanks; xx++)
                                    if (tanks[xx].tankOverallStatus.team != tanks[tankIndex].tankOverallStatus.team)
                                        newTeam = tanks[xx].tankOverallStatus.team;

                                if (structIndex == -38)
                                {
                                    createHelo(100*newTeam, rePosition + preOffset, rotations);
                                    OurContent.add(helos[numHelos - 1].tankOverallStatus.tankType, "Enemy " + helos[numHelos - 1].tankOverallStatus.tankType, helos[numHelos - 1].tankOverallStatus.team);
                                }
                                else if (structIndex == -39)
                                {
                                    createHelo(tanks[tankIndex].tankOverallStatus.team * 100, rePosition + preOffset, rotations);
                                    OurContent.add(helos[numHelos - 1].tankOverallStatus.tankType, "Friendly " + helos[numHelos - 1].tankOverallStatus.tankType, helos[numHelos - 1].tankOverallStatus.team);
                                }
                                helos[numHelos - 1].powerUp();
                                helos[numHelos - 1].tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.FollowMe;
                                
                                for (int i = 0; i < numTanks; i++)
                                {
                                    if (helos[numHelos - 1].tankOverallStatus.team != tanks[tankIndex].tankOverallStatus.team)
                                    {
                                        if (tanks[tankIndex].tankOverallStatus.team == tanks[i].tankOverallStatus.team)
                                            tanks[i].tankOverallStatus.theWeapons.theMainGun.allTargets.Add(ourGameObjects.Count - 1);
                                    }
                                    else
                                    {
                                        if (tanks[tankIndex].tankOverallStatus.team != tanks[i].tankOverallStatus.team)
                                            tanks[i].tankOverallStatus.theWeapons.theMainGun.allTargets.Add(ourGameObjects.Count - 1);
                                    }
                                    if (tanks[i].tankOverallStatus.team != helos[numHelos - 1].tankOverallStatus.team)
                                        helos[numHelos - 1].tankOverallStatus.theWeapons.theMainGun.allTargets.Add(tanks[i].ourIndex);
                                }
                                if (helos[numHelos - 1].tankOverallStatus.theWeapons.theMainGun.allTargets.Count > 0 && helos[numHelos - 1].tankOverallStatus.theWeapons.theMainGun.allTargets[0] == -1)
                                    helos[numHelos - 1].tankOverallStatus.theWeapons.theMainGun.allTargets.RemoveAt(0);
                            }
                            if (structIndex == -1)
                            {
                                
                                Vector3 preOffset = Vector3.Zero;
                                Vector3 rotations = Vector3.Zero;
                                Vector3 boxScale = new Vector3(ourTerrain.cityScale);
                                Vector3 rePosition;
                                rePosition = new Vector3(ourTerrain.cityPosition.X + x * 1.0f * boxScale.X,
                                    ourTerrain.cityPosition.Y + boxScale.Y * 0.5f + 1 * boxScale.Y * 1.0f, ourTerrain.cityPosition.Z + z * boxScale.Z);
                                boxScale.Y = (ourTerrain.ourStructures[-structIndex - 1].Scale * ourTerrain.cityScale).Y;

                                for (int i = 0; i < ourTerrain.ourObjects.Count; i++)
                                    if (ourTerrain.ourObjects[i].position.X == x && ourTerrain.ourObjects[i].position.Z == z)
                                    {
                                        preOffset = ourTerrain.ourObjects[i].rePosition;
                                        rotations = ourTerrain.ourObjects[i].rotation;
                                    }
                                rePosition.Y = heightMapInfo.GetHeight(rePosition) + 0.5f;
                                createHelo(4200,rePosition + preOffset, rotations);
                                helos[numHelos - 1].newUnit += new Helo.NotifyNewUnit(freeUnit);
                                OurContent.add(helos[numHelos - 1].tankOverallStatus.tankType, "Abandoned helo.", 42);
                            }
                            if (structIndex == -48)
                            {
                                Vector3 preOffset = Vector3.Zero;
                                Vector3 rotations = Vector3.Zero;
                                Vector3 boxScale = new Vector3(ourTerrain.cityScale);
                                Vector3 rePosition;
                                rePosition = new Vector3(ourTerrain.cityPosition.X + x * 1.0f * boxScale.X,
                                    ourTerrain.cityPosition.Y + boxScale.Y * 0.5f + 1 * boxScale.Y * 1.0f, ourTerrain.cityPosition.Z + z * boxScale.Z);
                                boxScale.Y = (ourTerrain.ourStructures[-structIndex - 1].Scale * ourTerrain.cityScale).Y;

                                for (int i = 0; i < ourTerrain.ourObjects.Count; i++)
                                    if (ourTerrain.ourObjects[i].position.X == x && ourTerrain.ourObjects[i].position.Z == z)
                                    {
                                        preOffset = ourTerrain.ourObjects[i].rePosition;
                                        rotations = ourTerrain.ourObjects[i].rotation;
                                    }
                                rePosition.Y = heightMapInfo.GetHeight(rePosition) + 0.5f;
                                createHelo(4100, rePosition + preOffset, rotations);
                                helos[numHelos - 1].tankOverallStatus.tankType = "F-18 Hornet";
                                OurContent.add(helos[numHelos - 1].tankOverallStatus.tankType, "Enemy " + helos[numHelos - 1].tankOverallStatus.tankType, 41);
                                helos[numHelos - 1].powerUp();

                                for (int i = 0; i < numTanks; i++)
                                {
                                    if (helos[numHelos - 1].tankOverallStatus.team != tanks[tankIndex].tankOverallStatus.team)
                                    {
                                        if (tanks[tankIndex].tankOverallStatus.team == tanks[i].tankOverallStatus.team)
                                            tanks[i].tankOverallStatus.theWeapons.theMainGun.allTargets.Add(ourGameObjects.Count - 1);
                                    }
                                    else
                                    {
                                        if (tanks[tankIndex].tankOverallStatus.team != tanks[i].tankOverallStatus.team)
                                            tanks[i].tankOverallStatus.theWeapons.theMainGun.allTargets.Add(ourGameObjects.Count - 1);
                                    }
                                    if (tanks[i].tankOverallStatus.team != helos[numHelos - 1].tankOverallStatus.team)
                                        helos[numHelos - 1].tankOverallStatus.theWeapons.theMainGun.allTargets.Add(tanks[i].ourIndex);
                                }
                                if (helos[numHelos - 1].tankOverallStatus.theWeapons.theMainGun.allTargets.Count > 0 && helos[numHelos - 1].tankOverallStatus.theWeapons.theMainGun.allTargets[0] == -1)
                                    helos[numHelos - 1].tankOverallStatus.theWeapons.theMainGun.allTargets.RemoveAt(0);
                            }
                            
                        }
                        else if (ourTerrain.floorPlan[x, z] != 0 && ourTerrain.floorPlan[x, z] < 0)
                        {
                            ourGameObjects.Add(CityPart(x, z, ourTextures[z % 3], ourBumps[z % 3]));
                            Components.Add(ourGameObjects[ourGameObjects.Count - 1]);
                        }
                        else if (ourTerrain.floorPlan[x, z] == 6)
                        {
                            Wall(ref ourGameObjects, ourTerrain.cityPosition.X + x * ourTerrain.cityScale,
                                ourTerrain.cityPosition.Z + z * ourTerrain.cityScale,
                                new Vector3(2f, 3f, 2f), 1.25f, 4f, ourTextures[2], ourBumps[2], new Vector3(1f), 8);
                        }
                        else if (ourTerrain.floorPlan[x, z] == 7)
                        {
                            Wall(ref ourGameObjects, ourTerrain.cityPosition.X + x * ourTerrain.cityScale,
                              ourTerrain.cityPosition.Z + z * ourTerrain.cityScale,
                              new Vector3(1f, 3f, 1f), 1.25f, 4f, ourTextures[2], ourBumps[2], new Vector3(1f), 8);
                        }
                        else if (ourTerrain.floorPlan[x, z] == 8)
                        {
                        }
                    }
                    else
                        if (ourTerrain.floorPlan[x, z] != 0 && ourTerrain.floorPlan[x, z] < 5)
                    {
                        ourGameObjects.Add(CityPart(x, z, ourTextures[z % 3], ourBumps[z % 3]));
                    }
                }

            for (int i = 0; i < numHelos; i++)
            {
                for (int j = 0; j < numHelos; j++)
                {
                    if (helos[i].tankOverallStatus.team != helos[j].tankOverallStatus.team)
                    {
                        helos[i].tankOverallStatus.theWeapons.theMainGun.allTargets.Add(helos[j].ourIndex);
                    }
                }
            }
        }
       
        private void cycle(GameTime gameTime)
        {
            try
            {
                threadSwitch3 = true;

                collisionAlertT(gameTime);

                threadSwitch3 = false;
            }
            catch
            {

            }
        }

        private void instanceUpdate(GameTime gameTime)
        {
            for (int i = 0; i < numTanks; i++)
            {
                tanks[i].animate();
            }
        }

        private void Update3(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            
            if (!OurContent.running)
            {
                
                OurContent.running = missionData.hasMissionBegun;
                if (OurContent.panel && OurContent.running)
                {
                    
                }
            }

            JoystickInput();



            ourTerrain.thisTeam = tanks[tankIndex].ourIndex;

            ourTerrain.UpdateTerrain();
            ourCamera = tanks[tankIndex].orderIndex != 1;
            CameraPositionOffsetRunning = tanks[tankIndex].theCamera[tanks[tankIndex].orderIndex, cameraToggle];



            UpdateTanks(gameTime);
            OurContent.audioEngine.Update();
            UpdateInterface(gameTime);
            if (ourTerrain.commanderTarget >= 0 || tanks[tankIndex].fireGun)
                checkTargetRotation = MathHelper.Lerp(checkTargetRotation, 0f, 0.2f);
            else checkTargetRotation = MathHelper.Lerp(checkTargetRotation, 1f, 0.2f);

            ProcessInput(gameTime);

            ourTerrain.tanks = tanks;
            ourTerrain.tankIndex = tankIndex;
            ourTerrain.numTanks = numTanks;

        }

        private void Update2(GameTime gameTime)
        {
            threadSwitch = true;

            if (!resetGame && !profile.isPaused)
            {
                try
                {
                    
#if true
                    for (int i = 0; i < (1f); i++)
                    {
                        
                        for (int j = 0; j < numTanks; j++)
                        {
                            if (tanks[j].clearToFire)
                                tanks[j].fireMachineGun(ref ourPhysics);
                        }
                        for (int j = 0; j < numHelos; j++ )
                        {
                            if(helos[j].clearToFire)
                                helos[j].fireMachineGun(ref ourPhysics);
                        }
                        ourTerrain.checkTarget(ref ourPhysics);
                        startTime = System.DateTime.Now;
                        ourPhysics.PhysicsSystem.Integrate(oldTime);
                        stopTime = System.DateTime.Now;

                        oldTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }
#endif
                }
                catch
                {
                   
                }
            }

            threadSwitch = false;
        }
    }
}
