/*
 * Runs one helicopter unit in a shared battle scene: it hovers over a height-mapped terrain on a
 * JigLibX body, picks and tracks targets, flies attack runs, fires missiles and a ray-cast machine
 * gun, and reacts to physics contacts. The constructor stores the model, effect and shared unit
 * list, and Load must run before any update, because it sets the height map, sound cues, effect
 * parameters and every timer. Each frame Update2 calls UpdateTank, which runs AttackTarget and
 * turretAquire while powered, then Sounds, controlTank and followColumn. Timer callbacks run
 * alongside and change the same status. All state lives in tankOverallStatus and its
 * HeloController, and other units are reached by index into ourGameObjects, usually a skin ID
 * modulo 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Innovation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using JigLibX.Geometry;
using JigLibX.Collision;
using JigLibX.Physics;

namespace Xbox360Game1
{
    /// <summary>
    /// Position, Orientation, Velocity, camera, emitter, listener, heightMapInfo, theBullet,
    /// tankIndex, ourIndex and orderIndex are inherited members, not fields declared here. Most
    /// public properties below forward into tankOverallStatus, so the helicopter's real state sits
    /// in that status object and not in this class.
    /// </summary>
    public class Helo : GameObject
    {
        /// <summary>
        /// Taken from the constructor's nt argument.
        /// </summary>
        public int numTanks;
        public float tankTemp = 0;

        /// <summary>
        /// Scale factor returned by sizeOfTank. It is also the damage one machine-gun hit adds to a
        /// unit, and it sets the smoke radius in RandomPointOnCircle (50 × 0.05 = 2.5).
        /// </summary>
        private const float worldScale = 0.05f;
        private const float SphereRadius = 0.6f;
        /// <summary>
        /// Returned by Mass and added to slowHover on each controlTank call, so ground lift grows
        /// by 500 per frame.
        /// </summary>
        private const float tankMass = 500f;
        private const float theFrictionZ = 0.001f;
        private const float theFrictionX = 0.002f;
        private const int numTreads = 10;

        private readonly Vector3 CameraPositionOffsetConstant1 =
            new Vector3(0, 2f, -5);
        private readonly Vector3 CameraPositionOffsetConstant2 =
            new Vector3(0, 1.65f, -0f);
        private readonly Vector3 CameraPositionOffsetConstant3 =
            new Vector3(0, 0.45f, 2.3f);
        /// <summary>
        /// Camera offset grid filled by the constructor. Column 0 holds three different offsets;
        /// every entry in column 1 holds the same second offset.
        /// </summary>
        public Vector3[,] theCamera = new Vector3[3, 2];

        private ContentManager content;
        private List<GameObject> ourGameObjects;
        private Matrix[] boneTransforms;
        private Vector3 sunDirection;
        /// <summary>
        /// Translation built in controlTank from Position plus the rotated heightOffset. Both draw
        /// paths multiply it last into the world matrix.
        /// </summary>
        private Matrix tankPositionM;

        /// <summary>
        /// Output targets for the physics segment test in fireMachineGun. gunPos is reused as the
        /// emitter position for the hit sound in handleCollisionDetection.
        /// </summary>
        private float gunDist;
        private CollisionSkin gunSkin;
        private Vector3 gunPos;
        private Vector3 gunNormal;
        private Segment gunSeg;

        public ParticleSystem dustG = null;
        public ParticleSystem mudG = null;
        public ParticleSystem smokePlumeParticles;
        public ParticleSystem fireParticles;
        public ParticleSystem explosionParticles;
        public ParticleSystem explosionSmokeParticles;
        public ParticleSystem openfire;
        public ParticleSystem openSmoke;
        public ParticleSystem powderG;
        private const int numExplosionParticles = 20;
        private const int numExplosionSmokeParticles = 10;

        /// <summary>
        /// Each timer is created in Load through Timer2.TimerGet and is null until then. Unload
        /// dereferences them, so it expects Load to have run first.
        /// </summary>
        Timer3 fireT = null;
        Timer3 attackRunTimeout = null;
        Timer3 ignitionT = null;
        Timer3 gunTimeout = null;
        Timer3 commT = null;
        Timer3 particlesT = null;
        Timer3 UpdateStatesT = null;
        /// <summary>
        /// A flag, not a timer. Sounds sets it when the start cue plays, and bladeT_Elapsed only
        /// spins the rotor while it is true.
        /// </summary>
        public bool bladeT = false;

        private Texture2D bumpTankTexture;
        private Texture2D m1Texture;
        private Vector3 targetDirection;
        private float targetLeftAngle;
        private float targetDownAngle;
        public Effect bumpmapEffect = null;

        /// <summary>
        /// Rotor bones and their bind transforms. They are only looked up when the team is not 41,
        /// so every use is guarded by the same team test.
        /// </summary>
        private ModelBone rotabladeBone;
        private ModelBone tailbladeBone;
        private Matrix rotabladeMatrix;
        private Matrix tailbladeMatrix;

        private Model tankModel;
        private Cue tankSound;
        private Cue engineRunning;
        private Cue engineStart;
        private Cue gunFire;
        private Cue gunHit;
        private Random random = new Random();

        public float XRotation = 0;
        public float YRotation = 0;
        public float ZRotation = 0;
        public Vector3 theCenter;
        private Vector3 dustPosition = new Vector3(0, -0.25f, 0);

        private Vector3 groundPosition;
        private Vector3 heightOffset;
        private float turret2;
        /// <summary>
        /// Scratch values for vectorToTarget, kept as fields so that bulletLoc and trajectory stay
        /// readable after the call.
        /// </summary>
        private Matrix rotX3;
        private Vector3 tempI;
        private Vector3 tempF;

        public Vector3 bulletLoc;
        public Vector3 trajectory;
        /// <summary>
        /// Unrotated offset from the last RandomPointOnCircle call. UpdateSmoke reads it directly
        /// instead of the rotated return value.
        /// </summary>
        private Vector3 pointLocation;

        private Vector3 gunRay = new Vector3(0, 0, 0);
        private ImmovableSkinPredicate gunPred = new ImmovableSkinPredicate();
        private float bladeRotation = 0;
        private Cue bullets = null;
        /// <summary>
        /// autoGun is set by turretAquire when the aim is close enough and cleared at the end of
        /// fireMachineGun. UpdateStates turns it into clearToFire, which fireMachineGun clears
        /// again.
        /// </summary>
        public bool autoGun = false;
        public bool clearToFire = false;
        /// <summary>
        /// Destination state saved when the player takes FreeDrive, restored when the orders leave
        /// FreeDrive.
        /// </summary>
        private Tank.MobileState saveMobileState = Tank.MobileState.None;
        public float waterHeight = 0, TurretRotation, CannonRotation;
        public bool isWater = false;
        public int[] tankOrders = new int[3];

        public float maxAttackDistance = 150;
        public FireEmitterBase fireEffect = null;
        public float centerRot = 0;
        public int hits = 0;
        /// <summary>
        /// Works out to (0.175, 0.15, 0.125, 0.25). Load and both draw methods pass it to the
        /// effect as the light color.
        /// </summary>
        public Vector4 tankReflectionColor = new Vector4(0.7f, 0.6f, 0.5f, 1.0f) * 0.25f;

        /// <summary>
        /// Snapshot from the last time AttackTarget's change block ran. Comparing against it
        /// decides whether that block runs again.
        /// </summary>
        private int oldTargetIndex = -1;
        private Tank.TargetState oldTargetState = Tank.TargetState.None;
        private bool oldIsTargetVisible = false;

        public bool isTargetVisible = true;

        /// <summary>
        /// Gain that turns the aim angles into the controller's attack-run torque. powerUp
        /// multiplies it by 4 for team 41, giving 1,600,000.
        /// </summary>
        private float attackFactor = 400000;
        private float slowHover = 0;
        public Vector3 currentBodyPosition = Vector3.Zero;
        /// <summary>
        /// Hover height band around which controlTank switches lift modes. Strong lift below chop -
        /// 5, the airborne flag above chop, and the hover target at chop + 10.
        /// </summary>
        private float chop = 15;
        /// <summary>
        /// Squared distance to the camera, so the limits in controlTank are squares: 300 × 300 for
        /// far, 100 for near (10 units).
        /// </summary>
        private float farDist = 0;

        /// <summary>
        /// Model-space correction applied before Orientation in every world matrix: -90° about X,
        /// then -90° about Y. Load replaces it with a 0.075 scale and a 180° Y turn for team 41.
        /// </summary>
        private Matrix rotOff =
             Matrix.CreateRotationX(MathHelper.ToRadians(-90)) * Matrix.CreateRotationY(MathHelper.ToRadians(-90));

        private bool notVisible = false;

        private Vector3 collisionVector = Vector3.Zero;
        /// <summary>
        /// Sign of the sideways ignition impulse, flipped on each ignitionT tick so the pushes
        /// alternate left and right.
        /// </summary>
        private int randomImpulse = 1;
        /// <summary>
        /// collisionCount decays by 1% toward zero each controlTank call and rises by one for each
        /// contact with an ID of 100 or more outside 400–499. collisionReset counts how many stuck
        /// resets have fired.
        /// </summary>
        private float collisionCount = 0;
        private float collisionReset = 0;

        public int enemyHits = 0;
        public int friendlyHits = 0;
        private int positionCounter = 0;
        private Vector3 oldTankPosition = Vector3.Zero;
        private int tankCollision = 0;
        private float bladeAcceleration = 0;
        /// <summary>
        /// Used as a flag as well as a vector. turretAquire sets it to Vector3.One when aligned
        /// with the target and to zero otherwise, and fireMachineGun replaces the non-zero value
        /// with the real direction to the target.
        /// </summary>
        private Vector3 flightPath = Vector3.Zero;
        /// <summary>
        /// Return value of handleCollisionDetection. Set true at the start of each call and false
        /// only for a live hit in the 200–299 ID range.
        /// </summary>
        private bool bulletAlive = true;
        /// <summary>
        /// Local offset added to the muzzle point in vectorToTarget before it is rotated by
        /// Orientation.
        /// </summary>
        public Vector3 adjust = new Vector3(0.025f, -3.318f, -0.22f);
        /// <summary>
        /// Counts fireMachineGun calls so that only odd-numbered calls do work.
        /// </summary>
        private int gunCallCount = 0;

        /// <summary>
        /// This property and the ones down to maxVelocity2 read and write the HeloController stored
        /// in tankOverallStatus.theMotion, the same object that Controller and tankController
        /// expose.
        /// </summary>
        public float collisionAlert
        {
            get { return tankController.collisionAlert; }
            set { tankController.collisionAlert = value; }
        }

        public float minRange
        {
            get { return tankController.minRange; }
            set { tankController.minRange = value; }
        }

        public bool userDrive
        {
            get { return tankController.userDrive; }
            set { tankController.userDrive = value; }
        }

        public Vector3 force0
        {
            get { return tankController.force0; }
            set { tankController.force0 = value; }
        }

        public Vector3 torque0
        {
            get { return tankController.torque0; }
            set { tankController.torque0 = value; }
        }

        public Vector3 destinationPosition
        {
            get { return tankController.destinationPosition; }
            set { tankController.destinationPosition = value; }
        }

        public float maxVelocity
        {
            get { return tankController.maxVelocity; }
            set { tankController.maxVelocity = value; }
        }

        public float maxVelocity2
        {
            get { return tankController.maxVelocity2; }
            set { tankController.maxVelocity2 = value; }
        }

        public string description2
        {
            get { return tankOverallStatus.description2; }
            set { tankOverallStatus.description2 = value; }
        }

        public int leadIndex
        {
            get { return tankOverallStatus.theMotion.theControl.leadIndex; }
            set { tankOverallStatus.theMotion.theControl.leadIndex = value; }
        }

        public Vector3 followPoint
        {
            get { return tankOverallStatus.theMotion.theControl.followPoint; }
            set { tankOverallStatus.theMotion.theControl.followPoint = value; }
        }

        public Vector3 initialPosition
        {
            get { return tankOverallStatus.theMotion.theControl.initialPosition; }
            set { tankOverallStatus.theMotion.theControl.initialPosition = value; }
        }

        public int amunition
        {
            get { return tankOverallStatus.theWeapons.theMainGun.amunition; }
            set { tankOverallStatus.theWeapons.theMainGun.amunition = value; }
        }

        public Vector3 targetPosition
        {
            get { return tankOverallStatus.theWeapons.theMainGun.targetPosition; }
            set { tankOverallStatus.theWeapons.theMainGun.targetPosition = value; }
        }

        /// <summary>
        /// Chooses which target slot to use from the main gun's theTargetState: Closest, Attacking
        /// or Assigned. Secondary and None read as -1 and ignore writes, so the catch blocks that
        /// set -1 only clear the current slot. In the Assigned case, if the assigned object has
        /// tankID 0, reading this property also copies that object's theBullet.Position into its
        /// Position before returning the index.
        /// </summary>
        public int targetIndex
        {
            get
            {
                switch (tankOverallStatus.theWeapons.theMainGun.theTargetState)
                {
                    case Tank.TargetState.Closest:
                        return tankOverallStatus.theWeapons.theMainGun.targetClosest;
                    case Tank.TargetState.Attacking:
                        return tankOverallStatus.theWeapons.theMainGun.targetAttacking;
                    case Tank.TargetState.Assigned:
                        if ((tankOverallStatus.theWeapons.theMainGun.targetAssigned != -1)
                           && (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetAssigned].tankOverallStatus.tankID == 0))
                        {
                            ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetAssigned].Position = ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetAssigned].theBullet.Position;
                        }
                        return tankOverallStatus.theWeapons.theMainGun.targetAssigned;
                    default:
                        return -1;
                }
            }
            set
            {
                switch (tankOverallStatus.theWeapons.theMainGun.theTargetState)
                {
                    case Tank.TargetState.Closest:
                        tankOverallStatus.theWeapons.theMainGun.targetClosest = value;
                        break;
                    case Tank.TargetState.Attacking:
                        tankOverallStatus.theWeapons.theMainGun.targetAttacking = value;
                        break;
                    case Tank.TargetState.Assigned:
                        tankOverallStatus.theWeapons.theMainGun.targetAssigned = value;
                        break;
                    default: break;
                }
            }
        }

		public int targetLockCount
		{
			get { return tankOverallStatus.theWeapons.theMainGun.targetLockCount; }
			set { tankOverallStatus.theWeapons.theMainGun.targetLockCount = value; }
		}

		public bool targetLocked
		{
			get { return tankOverallStatus.theWeapons.theMainGun.targetLocked; }
			set { tankOverallStatus.theWeapons.theMainGun.targetLocked = value; }
		}

        /// <summary>
        /// Controller and the private tankController are two names for the same storage in
        /// tankOverallStatus.theMotion.
        /// </summary>
        public HeloController Controller
        {
            get { return tankOverallStatus.theMotion.heloController; }
            set { tankOverallStatus.theMotion.heloController = value; }
        }

        private HeloController tankController
        {
            get { return tankOverallStatus.theMotion.heloController; }
            set { tankOverallStatus.theMotion.heloController = value; }
        }

        /// <summary>
        /// Xrotation, Yrotation and Zrotation are property aliases of the public fields XRotation,
        /// YRotation and ZRotation.
        /// </summary>
        public float Xrotation
        {
            get { return XRotation; }
            set { XRotation = value; }
        }

        public float Yrotation
        {
            get { return YRotation; }
            set { YRotation = value; }
        }

        public float Zrotation
        {
            get { return ZRotation; }
            set { ZRotation = value; }
        }

        public float sizeOfTank
        {
            get
            {
                return worldScale;
            }
        }
        public float Mass
        {
            get
            {
                return tankMass;
            }
        }

        public Vector3 SunDirection
        {
            get { return sunDirection; }
            set { sunDirection = value; }
        }

        /// <summary>
        /// Reads and writes the controller's physics body orientation directly. Orientation2 only
        /// follows it over time through UpdatePosition.
        /// </summary>
        public Matrix actorOrientation
        {
            get { return tankController.body0.Orientation; }
            set { tankController.body0.Orientation = value; }
        }

        /// <summary>
        /// initTankState runs before tankType is set, so tankType overrides whatever that call
        /// sets. The unit starts in MasterBattery, the only power state in which
        /// handleCollisionDetection lets a touching unit recruit it. The theCamera grid is filled
        /// here from the three offset constants.
        /// </summary>
        public Helo(int unitKind, int nt,
            Model ourModel, Effect thisEffect, ref List<GameObject> ours, string tankType,
            Game game, ContentManager cont)
            : base(game)
        {
            numTanks = nt;
            tankModel = ourModel;
            tankOverallStatus.initTankState(unitKind);
            ourGameObjects = ours;
            content = cont;
            tankOverallStatus.tankType = tankType;
            this.bumpmapEffect = thisEffect;
            tankOverallStatus.thePowerState = Tank.PowerState.MasterBattery;
            theCamera[0, 0] = CameraPositionOffsetConstant3;
            theCamera[1, 0] = CameraPositionOffsetConstant1;
            theCamera[2, 0] = CameraPositionOffsetConstant2;
            theCamera[0, 1] = CameraPositionOffsetConstant2;
            theCamera[1, 1] = CameraPositionOffsetConstant2;
            theCamera[2, 1] = CameraPositionOffsetConstant2;
        }

        /// <summary>
        /// Loads a model and assigns the given effect to every mesh part. The textures array is
        /// sized by mesh count, but its entries are left null.
        /// </summary>
        private Model LoadModel(string assetName, out Texture2D[] textures, Effect ourEffect)
        {
            Model newModel = content.Load<Model>(assetName);

            textures = new Texture2D[newModel.Meshes.Count];
            foreach (ModelMesh mesh in newModel.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = ourEffect;
                }
            }
            return newModel;
        }

        /// <summary>
        /// Detaches the fire effect from the game components and disables the timers before
        /// dropping references. Disposing content unloads every asset that manager loaded,
        /// including the model and textures.
        /// </summary>
        public override void Unload()
        {
            if (fireEffect != null)
            {
                game.Components.Remove(fireEffect);
                fireEffect = null;
            }
            fireT.Enabled = false;
            ignitionT.Enabled = false;
            gunTimeout.Enabled = false;
            bladeT = false;
            commT.Enabled = false;
            attackRunTimeout.Enabled = false;
            particlesT.Enabled = false;
            UpdateStatesT.Enabled = false;

            tankModel = null;
            bumpmapEffect = null;
            content.Dispose();
            content = null;

            bumpTankTexture = null;
            dustG = null;
            mudG = null;
            smokePlumeParticles = null;
            fireParticles = null;
            explosionParticles = null;
            explosionSmokeParticles = null;
            openfire = null;
            openSmoke = null;
            powderG = null;

            tankOrders = null;

            ourGameObjects = null;
            tankModel = null;

            tankSound = null;
            engineRunning = null;
            engineStart = null;
            gunFire = null;
            gunHit = null;
            bullets = null;

            rotabladeBone = null;
            boneTransforms = null;
            tailbladeBone = null;

            gunSkin = null;
            gunPred = null;
            random = null;
            bladeT = false;
            fireT = null;
            ignitionT = null;
            gunTimeout = null;
            commT = null;
            m1Texture = null;

            blowSound = null;
            terrainSound = null;

            game = null;
            listener = null;
            emitter = null;
            heightMapInfo = null;
            camera = null;

            base.Unload();
        }

        /// <summary>
        /// Teams 43 through 46 each get their own gun-map texture, and any other team gets camo.
        /// The texture is set on bumpmapEffect, so every model drawn with the same Effect instance
        /// sees the last texture chosen. This uses the content field, not Load's parameter.
        /// </summary>
        public void chooseColor()
        {
            if (tankOverallStatus.team == 43)
                m1Texture = content.Load<Texture2D>("Models\\gunmap");
            else if (tankOverallStatus.team == 44)
                m1Texture = content.Load<Texture2D>("Models\\gunmap2");
            else if (tankOverallStatus.team == 45)
                m1Texture = content.Load<Texture2D>("Models\\gunmap3");
            else if (tankOverallStatus.team == 46)
                m1Texture = content.Load<Texture2D>("Models\\gunmap4");
            else
                m1Texture = content.Load<Texture2D>("Models\\camo");
            bumpmapEffect.Parameters["xTexture"].SetValue(m1Texture);
        }

        /// <summary>
        /// The parameter named content hides the field: the bump texture here comes from the
        /// caller's manager, while chooseColor loads through the field. A null height map throws
        /// InvalidOperationException before any timer exists.
        /// </summary>
        public void Load(ContentManager content, ref HeightMapInfo heightMap)
        {
            tankController.minRange = 15;

            tankSound = OurContent.soundBank.GetCue("running");
            engineRunning = OurContent.soundBank.GetCue("helo");
            engineStart = OurContent.soundBank.GetCue("start");
            bullets = OurContent.soundBank.GetCue("bullets");

            camera = Engine.Services.GetService<Camera>();

            heightMapInfo = heightMap;
            if (heightMapInfo == null)
            {
                string message = "The terrain model did not have a HeightMapInfo object attached. Are you sure you are using the TerrainProcessor?";
                throw new InvalidOperationException(message);
            }

            // Integer arithmetic on tankID. For example, 4300 gives 3 - 2 = 1, which is kept,
            // while 4150 gives 1 - 2 = -1, which is out of range. An out-of-range value becomes 6
            // and sets damageTotal to -10, so UpdateStates only destroys the unit after 13 more
            // damage instead of 3.
            int TankType = (tankOverallStatus.tankID - 4000) / 100 - 2;
            if ((TankType < 1) || (TankType > 5))
            {
                TankType = 6;
                tankOverallStatus.theDamage.damageTotal = -10;
            }

            chooseColor();

            bumpTankTexture = content.Load<Texture2D>("Bumpmaps\\rockNormal");
            bumpmapEffect.CurrentTechnique = bumpmapEffect.Techniques["PointLight"];
            bumpmapEffect.Parameters["xBumpMap"].SetValue(bumpTankTexture);
            bumpmapEffect.Parameters["xLightDirection"].SetValue(sunDirection);
            bumpmapEffect.Parameters["xTexStretch"].SetValue(1f);
            bumpmapEffect.Parameters["xTexStretchBump"].SetValue(16f);
            bumpmapEffect.Parameters["LightRange"].SetValue(15f);
            bumpmapEffect.Parameters["LightColorDirectional"].SetValue(tankReflectionColor * .50f);
            bumpmapEffect.Parameters["LightColor"].SetValue(tankReflectionColor);

            heightOffset = new Vector3(0, -1.0f, 0);

            boneTransforms = new Matrix[tankModel.Bones.Count];

            // Team 41 gets no rotor bones, a different engine cue and a scaled, turned model.
            // UpdateTank and bladeT_Elapsed skip the bones for that team, so both checks must stay
            // in step with this one.
            if (tankOverallStatus.team != 41)
            {
                rotabladeBone = tankModel.Bones["rotablade"];
                tailbladeBone = tankModel.Bones["tailblade"];
                rotabladeMatrix = rotabladeBone.Transform;
                tailbladeMatrix = rotabladeBone.Transform;
            }
            else
            {
                engineRunning = OurContent.soundBank.GetCue("Cabin");
                rotOff =
                Matrix.CreateScale(.075f) * Matrix.CreateRotationY(MathHelper.Pi);
            }

            // Each timer is created with the same interval it is given. fireT, ignitionT,
            // gunTimeout and attackRunTimeout start disabled and are switched on by gameplay,
            // while commT, particlesT and UpdateStatesT run from the start.
            fireT = Timer2.TimerGet(3000);
            fireT.Elapsed += new Timer3.ElapsedEventHandler(fireT_Elapsed);
            fireT.Interval = 3000;
            fireT.Enabled = false;

            ignitionT = Timer2.TimerGet(250);
            ignitionT.Elapsed += new Timer3.ElapsedEventHandler(ignitionT_Elapsed);
            ignitionT.Interval = 250;
            ignitionT.Enabled = false;

            gunTimeout = Timer2.TimerGet(2000);
            gunTimeout.Elapsed += new Timer3.ElapsedEventHandler(gunTimeout_t);
            gunTimeout.Interval = 2000;
            gunTimeout.Enabled = false;

            commT = Timer2.TimerGet(3000);
            commT.Elapsed += new Timer3.ElapsedEventHandler(commT_t);
            commT.Interval = 3000;
            commT.Enabled = true;

            attackRunTimeout = Timer2.TimerGet(3000);
            attackRunTimeout.Elapsed += new Timer3.ElapsedEventHandler(attackRunTimeout_Elapsed);
            attackRunTimeout.Interval = 3000;
            attackRunTimeout.Enabled = false;

            particlesT = Timer2.TimerGet(250);
            particlesT.Elapsed += new Timer3.ElapsedEventHandler(particlesT_Elapsed);
            particlesT.Interval = 250;
            particlesT.Enabled = true;

            UpdateStatesT = Timer2.TimerGet(100);
            UpdateStatesT.Elapsed += new Timer3.ElapsedEventHandler(UpdateStates);
            UpdateStatesT.Interval = 100;
            UpdateStatesT.Enabled = true;
        }

        /// <summary>
        /// Returns false beyond maxAttackDistance (150). Otherwise it checks 25 points along the
        /// straight line to the target, at fractions 0/25 to 24/25, and fails if any point is below
        /// the terrain. At 100 units the samples are 4 units apart. The target's own point is not
        /// tested, and the loop does not stop at the first blocked sample.
        /// </summary>
        public bool targetVisible(int target)
        {
            Vector3 viewVector = ourGameObjects[target].Position - Position;
            if (viewVector.Length() > maxAttackDistance)
                return false;

            bool visible = true;
            for (int k = 0; k < 25; k++)
            {
                if ((Position + (viewVector * (float)k / 25.0f)).Y < heightMapInfo.GetTerrainHeight(Position + (viewVector * (float)k / 25.0f)))
                    visible = false;
            }
            return visible;
        }

        /// <summary>
        /// Same idea as targetVisible, but it tests 26 points including the target's position,
        /// starts one unit higher, and compares against GetTargetHeight with the target's position
        /// instead of plain terrain height.
        /// </summary>
        public bool buildingVisible(int target)
        {
            Vector3 viewVector = ourGameObjects[target].Position - Position;
            if (viewVector.Length() > maxAttackDistance)
                return false;

            bool visible = true;
            for (int k = 0; k <= 25; k++)
            {
                if ((Position + Vector3.Up + (viewVector * (float)k / 25.0f)).Y <
                    heightMapInfo.GetTargetHeight(Position + Vector3.Up + (viewVector * (float)k / 25.0f), ourGameObjects[target].Position))
                    visible = false;
            }
            return visible;
        }

        public void AttackTarget()
        {
            try
            {
                // Each call starts with no target state and visible, then walks the slots in
                // priority order: secondary closest, closest, attacking (skipped while the unit is
                // Free), and assigned. A slot whose object is no longer active is reset to -1, but
                // that takes effect only on the next call, since this call stays at state None.
                tankOverallStatus.theWeapons.theMainGun.theTargetState = Tank.TargetState.None;
                isTargetVisible = true;

                if (tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest == -1)
                    if (tankOverallStatus.theWeapons.theMainGun.targetClosest == -1)
                        if ((tankOverallStatus.theWeapons.theMainGun.targetAttacking == -1) ||
                            (tankOverallStatus.theMotion.theDestinationState == Tank.MobileState.Free))
                            if (tankOverallStatus.theWeapons.theMainGun.targetAssigned == -1)
                            {
                                isTargetVisible = false;
                            }
                            else if (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetAssigned].tankOverallStatus.tankID != 0)
                                if (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetAssigned].tankOverallStatus.theTankState == Tank.MachineState.Active)
                                {
                                    tankOverallStatus.theWeapons.theMainGun.theTargetState = Tank.TargetState.Assigned;
                                    isTargetVisible = targetVisible(tankOverallStatus.theWeapons.theMainGun.targetAssigned);
                                    // Only on the step where an assigned target becomes visible,
                                    // every unit on this team, including this one, gets the target
                                    // as its attacking target and a message.
                                    if (isTargetVisible && !oldIsTargetVisible)
                                    {
                                        for (int i = 0; i < ourGameObjects.Count; i++)
                                            if (ourGameObjects[i].tankOverallStatus.team == tankOverallStatus.team)
                                            {
                                                ourGameObjects[i].displayComm("Helo. " + tankOverallStatus.tankID + ": Target");
                                                ourGameObjects[i].tankOverallStatus.theWeapons.theMainGun.targetAttacking =
                                                    tankOverallStatus.theWeapons.theMainGun.targetAssigned;
                                            }
                                    }
                                }
                                else
                                {
                                    // An inactive assigned unit is dropped, and the head of
                                    // allTargets is removed with it, so the list works as a queue
                                    // of pending assignments.
                                    tankOverallStatus.theWeapons.theMainGun.targetAssigned = -1;
                                    if (tankOverallStatus.theWeapons.theMainGun.allTargets.Count > 0)
                                    {
                                        tankOverallStatus.theWeapons.theMainGun.allTargets.RemoveAt(0);
                                        displayComm("Target destroyed.");
                                    }
                                }
                            else
                                if (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetAssigned].theBullet.alive == true)
                                {
                                    // Assigned objects with tankID 0 are judged by whether their
                                    // theBullet is alive, and their visibility uses
                                    // buildingVisible.
                                    tankOverallStatus.theWeapons.theMainGun.theTargetState = Tank.TargetState.Assigned;
                                    isTargetVisible = buildingVisible(tankOverallStatus.theWeapons.theMainGun.targetAssigned);
                                }
                                else
                                {
                                    tankOverallStatus.theWeapons.theMainGun.targetAssigned = -1;
                                    if (tankOverallStatus.theWeapons.theMainGun.allTargets.Count > 0)
                                    {
                                        tankOverallStatus.theWeapons.theMainGun.allTargets.RemoveAt(0);
                                        displayComm("Target destroyed.");
                                    }
                                }
                        else
                            if (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetAttacking].tankOverallStatus.theTankState == Tank.MachineState.Active)
                            {
                                tankOverallStatus.theWeapons.theMainGun.theTargetState = Tank.TargetState.Attacking;
                                isTargetVisible = targetVisible(tankOverallStatus.theWeapons.theMainGun.targetAttacking);
                            }
                            else
                            {
                                tankOverallStatus.theWeapons.theMainGun.targetAttacking = -1;
                            }
                    else
                        if (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetClosest].tankOverallStatus.theTankState == Tank.MachineState.Active)
                        {
                            tankOverallStatus.theWeapons.theMainGun.theTargetState = Tank.TargetState.Closest;
                            // In water, a closest target more than 1 unit below the water height
                            // is treated as hidden.
                            if ((isWater) && (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetClosest].Position.Y < waterHeight - 1.0f))
                                isTargetVisible = false;
                        }
                        else
                        {
                            tankOverallStatus.theWeapons.theMainGun.targetClosest = -1;
                        }
                else
                    if (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest].tankOverallStatus.team != 0)
                        if (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest].tankOverallStatus.theTankState == Tank.MachineState.Active)
                        {
                            // A live secondary target on this unit's own team leaves the state at
                            // None. Objects on team 0 are judged by theBullet.alive instead.
                            if (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest].tankOverallStatus.team != tankOverallStatus.team)
                            {
                                tankOverallStatus.theWeapons.theMainGun.theTargetState = Tank.TargetState.Secondary;
                                isTargetVisible = buildingVisible(tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest);
                            }
                        }
                        else
                        {
                            tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest = -1;
                        }
                    else
                        if (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest].theBullet.alive == true)
                        {
                            tankOverallStatus.theWeapons.theMainGun.theTargetState = Tank.TargetState.Secondary;
                            isTargetVisible = buildingVisible(tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest);
                        }
                        else
                        {
                            tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest = -1;
                        }

                // The change block runs when the target index, its state or its visibility
                // changed, or when the attack state has fallen back to None while a target exists.
                // This keeps destination changes and messages from repeating every frame.
                if ((oldTargetIndex != targetIndex) ||
                    (oldTargetState != tankOverallStatus.theWeapons.theMainGun.theTargetState) ||
                    (oldIsTargetVisible != isTargetVisible) ||
                    ((tankOverallStatus.theAttackState == Tank.AttackState.None) && (targetIndex != -1)))
                {
                    tankOverallStatus.theAttackState = Tank.AttackState.None;
                    if (!isTargetVisible)
                    {
                        targetLocked = false;
						targetLockCount = 0;
                    }
                    // With no target and an empty queue the unit rejoins its column and returns
                    // before the snapshot is updated, so this block runs again on the next call.
                    if ((targetIndex == -1) && (tankOverallStatus.theWeapons.theMainGun.allTargets.Count == 0))
                    {
                        rejoinColumn();
                        return;
                    }
                    tankOverallStatus.theAttackState = Tank.AttackState.Attack;

                    // Movement orders change only when the unit is not Free, a command is set, and
                    // it is not following. A FollowMe unit keeps its column position while still
                    // aiming.
                    if ((tankOverallStatus.theMotion.theDestinationState != Tank.MobileState.Free) &&
                        (tankOverallStatus.theCommandState != Tank.CommandState.None) &&
                        (tankOverallStatus.theMotion.theDestinationState != Tank.MobileState.FollowMe))
                    {
                        switch (tankOverallStatus.theWeapons.theMainGun.theTargetState)
                        {
                            case Tank.TargetState.Closest:
                                tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.Persue;
                                tankController.destinationPosition = Vector3.Zero;
                                if (oldTargetState != Tank.TargetState.Closest)
                                    displayComm("Enemy target!");
                                break;
                            case Tank.TargetState.Secondary:
                                tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.Persue;
                                tankController.destinationPosition = Vector3.Zero;
                                break;
                            case Tank.TargetState.Attacking:
                                tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.Persue;
                                tankController.destinationPosition = Vector3.Zero;
                                break;
                            case Tank.TargetState.Assigned:
                                if ((isTargetVisible) || (leadIndex == -1))
                                {
                                    tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.Persue;
                                }
                                if ((isTargetVisible) && (!oldIsTargetVisible))
                                {
                                    displayComm("Target sir!");
                                }
                                break;
                            default: break;
                        }
                    }
                    // The gun only locks on visible targets, and MainGunLock writes the index back
                    // through targetIndex into the same slot.
                    if (isTargetVisible)
                        MainGunLock(targetIndex);
                    oldTargetIndex = targetIndex;
                    oldTargetState = tankOverallStatus.theWeapons.theMainGun.theTargetState;
                    oldIsTargetVisible = isTargetVisible;
                }

                // The controller's fire permission is copied from the main gun only while a
                // visible target exists. A blocked controller clears any lock progress.
                if (isTargetVisible && (targetIndex != -1))
                {
                    tankController.canThisTankFire = tankOverallStatus.theWeapons.theMainGun.canThisTankFire;
                }
                if (tankController.canThisTankFire == false)
                {
					targetLocked = false;
					targetLockCount = 0;
				}
            }
            catch
            {
                // Any exception here, such as an out-of-range index into ourGameObjects, clears
                // the current target slot and the next call starts over.
                targetIndex = -1;
            }
        }

        public override void displayComm(string text)
        {
            try
            {
                // Voice cues play only when tankIndex equals ourIndex and the text is not already
                // in the current HUD text. The text is appended either way, so repeated messages
                // can stack until commT resets description2.
                if (tankIndex == ourIndex)
                    if (!description2.Contains(text))
                    {
                        switch (text)
                        {
                            case "Radar contact!":
                                OurContent.soundBank.GetCue("radar").Play();
                                break;
                            case "Target sir!":
                                OurContent.soundBank.GetCue("target").Play();
                                break;
                            case "Enemy target!":
                                OurContent.soundBank.GetCue("enemy").Play();
                                break;
                            default:
                                // The "Taking fire!" cue plays only for the first such message in
                                // the current HUD text.
                                if ((!description2.Contains("Taking fire!")) && (text.Contains("Taking fire!")))
                                    OurContent.soundBank.GetCue("takingfire").Play();
                                break;
                        }
                    }
                description2 = description2 + "\n" + text;
            }
            catch { }
        }

        public void giveOrders(Vector2 theOrder)
        {
            // theOrder.Y moves the selected row within 0..Command, and theOrder.X steps the value
            // in that row. A step that would leave the enum's range is ignored, so pressing +1 at
            // AutoDrive leaves AutoDrive unchanged.
            orderIndex = (int)MathHelper.Clamp(orderIndex + theOrder.Y, 0, (int)Tank.SelectState.Command);
            description2 = "     Unit:  " + tankOverallStatus.tankID;
            commT.Enabled = false;
            commT.Enabled = true;
            switch (orderIndex)
            {
                case (int)Tank.SelectState.Driver:
                    Tank.DriverOrders lastDriverOrders = tankOverallStatus.theMotion.theOrders;
                    if ((theOrder.X + (int)tankOverallStatus.theMotion.theOrders >= (int)Tank.DriverOrders.FreeDrive)
                        && (theOrder.X + (int)tankOverallStatus.theMotion.theOrders <= (int)Tank.DriverOrders.AutoDrive))
                        tankOverallStatus.theMotion.theOrders = (Tank.DriverOrders)((int)theOrder.X +
                           (int)tankOverallStatus.theMotion.theOrders);

                    // Entering FreeDrive saves the AI destination state and zeroes force and
                    // torque. Leaving it restores that state, and a saved None becomes Patrol.
                    if ((tankOverallStatus.theMotion.theOrders == Tank.DriverOrders.FreeDrive) &&
                        (lastDriverOrders != Tank.DriverOrders.FreeDrive))
                    {
                        saveMobileState = tankOverallStatus.theMotion.theDestinationState;
                        tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.Free;
                        tankController.force0 = Vector3.Zero;
                        tankController.torque0 = Vector3.Zero;
                    }
                    else if ((tankOverallStatus.theMotion.theOrders != Tank.DriverOrders.FreeDrive) &&
                        (lastDriverOrders == Tank.DriverOrders.FreeDrive))
                    {
                        tankOverallStatus.theMotion.theDestinationState = saveMobileState;  //  If entered "Free Drive", clear orders then go back.
                        if (saveMobileState == Tank.MobileState.None)
                        {
                            tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.Patrol;
                        }
                    }

                    if (tankOverallStatus.theMotion.theOrders == Tank.DriverOrders.FreeDrive)
                    {
                        displayComm("Player drives the tank");
                    }
                    else if (tankOverallStatus.theMotion.theOrders == Tank.DriverOrders.AutoDrive)
                    {
                        displayComm("A.I. drives the tank");
                    }
                    break;
                case (int)Tank.SelectState.Gunner:
                    if ((theOrder.X + (int)tankOverallStatus.theWeapons.theMainGun.theOrders >= (int)Tank.GunnerOrders.FreeFire)
                        && (theOrder.X + (int)tankOverallStatus.theWeapons.theMainGun.theOrders <= (int)Tank.GunnerOrders.Autofire))
                        tankOverallStatus.theWeapons.theMainGun.theOrders = (Tank.GunnerOrders)((int)theOrder.X +
                           (int)tankOverallStatus.theWeapons.theMainGun.theOrders);

                    if (tankOverallStatus.theWeapons.theMainGun.theOrders == Tank.GunnerOrders.FreeFire)
                    {
                        displayComm("Player controls main gun");
                    }
                    else if (tankOverallStatus.theWeapons.theMainGun.theOrders == Tank.GunnerOrders.Autofire)
                    {
                        displayComm("A.I. Controls main gun");
                    }
                    break;
                case (int)Tank.SelectState.Command:
                    if ((theOrder.X + (int)tankOverallStatus.theCommandState >= (int)Tank.CommandState.None)
                        && (theOrder.X + (int)tankOverallStatus.theCommandState <= (int)Tank.CommandState.FireOnSite))
                        tankOverallStatus.theCommandState = (Tank.CommandState)((int)theOrder.X +
                           (int)tankOverallStatus.theCommandState);

                    // Command changes apply to every teammate except the object at ourIndex % 100.
                    // displayComm is called once per teammate, so the message appears once for
                    // each of them.
                    if (tankOverallStatus.theCommandState == Tank.CommandState.FollowMe)
                    {
                        for (int i = 0; i < ourGameObjects.Count; i++)
                            if ((ourGameObjects[i].tankOverallStatus.team == tankOverallStatus.team) &&
                                (i != (ourIndex % 100)))
                            {
                                ourGameObjects[i].tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.FollowMe;
                                ourGameObjects[i].tankOverallStatus.theCommandState = Tank.CommandState.FollowMe;
                                displayComm("Units attack as a single\ntank column");
                            }
                    }
                    if (tankOverallStatus.theCommandState == Tank.CommandState.Patrol)
                    {
                        for (int i = 0; i < ourGameObjects.Count; i++)
                            if ((ourGameObjects[i].tankOverallStatus.team == tankOverallStatus.team) &&
                                (i != (ourIndex % 100)))
                            {
                                ourGameObjects[i].tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.Patrol;
                                ourGameObjects[i].tankOverallStatus.theCommandState = Tank.CommandState.Patrol;
                                displayComm("Units seek and \ndestroy targets");
                            }
                    }
                    if (tankOverallStatus.theCommandState == Tank.CommandState.FireOnSite)
                    {
                        for (int i = 0; i < ourGameObjects.Count; i++)
                            if ((ourGameObjects[i].tankOverallStatus.team == tankOverallStatus.team) &&
                                (i != (ourIndex % 100)))
                            {
                                ourGameObjects[i].tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.FollowMe;
                                ourGameObjects[i].tankOverallStatus.theCommandState = Tank.CommandState.FireOnSite;
                                displayComm("Units attack on visual\ncontact with the enemy");
                            }
                    }
                    break;
                default: break;
            }
        }

        public void powerUp()
        {
            // A fresh start cue is fetched so Sounds can play it again. Ignition is the state
            // Sounds waits for before starting the engine. Clearing the old target snapshot makes
            // the next AttackTarget treat any target as new.
            engineStart = OurContent.soundBank.GetCue("start");
            tankOverallStatus.thePowerState = Tank.PowerState.Ignition;
            tankOverallStatus.theTankState = Tank.MachineState.Active;
            tankOverallStatus.theDamage.damageTotal = 0;
            tankOverallStatus.theDamage.damageLevel = 0;
            tankOverallStatus.theWeapons.theMainGun.canThisTankFire = true;
            oldTargetIndex = -1;
            oldTargetState = Tank.TargetState.None;
            oldIsTargetVisible = false;
            displayComm("Driver crank it up: ");
            commT.Enabled = false;
            commT.Enabled = true;
            // Team 41 multiplies controller settings in place, so each extra powerUp call scales
            // them again.
            if (tankOverallStatus.team == 41)
            {
                tankController.tankInertia *= 2;
                tankController.maxRot = .15f;
                tankController.maxVelocity *= 2;
                attackFactor *= 4;
                tankController.minRange *= 2;
                tankController.upOffset *= -.1f;
                tankController.turnOffset *= 7;
                chop = 15;
            }
        }

        public void throttleUp()
        {
            // Throttle steps by one enum value within None..Max. Reaching None also zeroes the
            // controller's force.
            if (tankOverallStatus.theMotion.theThrottleState < Tank.ThrottleState.Max)
            {
                tankOverallStatus.theMotion.theThrottleState++;
                displayComm("Throttle up: " + tankOverallStatus.theMotion.theThrottleState);
            }
        }

        public void throttleDown()
        {
            if (tankOverallStatus.theMotion.theThrottleState > Tank.ThrottleState.None)
            {
                tankOverallStatus.theMotion.theThrottleState--;
                displayComm("Throttle Down: " + tankOverallStatus.theMotion.theThrottleState);
            }
            if (tankOverallStatus.theMotion.theThrottleState == Tank.ThrottleState.None)
                tankController.force0 = Vector3.Zero;
        }

        public void rejoinColumn()
        {
            // With a lead, the unit follows it and appends the lead's whole target queue, so
            // repeated calls can add the same targets more than once. Without a lead it patrols.
            if (tankOverallStatus.theMotion.theDestinationState != Tank.MobileState.Free) // "Free Drive" (used to be "Free Roam")
                if (leadIndex != -1)
                {
                    tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.FollowMe;
                    for (int i = 0; i < ourGameObjects[leadIndex].tankOverallStatus.theWeapons.theMainGun.allTargets.Count; i++)
                        tankOverallStatus.theWeapons.theMainGun.allTargets.Add(ourGameObjects[leadIndex].tankOverallStatus.theWeapons.theMainGun.allTargets[i]);
                }
                else
                {
                    tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.Patrol;
                }
        }
        public void patrolColumn()
        {
            tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.Patrol;
            // Picks a random point over the whole map: centered on the middle, range half the
            // width and height, then held 75 units inside the edges by randomPoint.
            tankController.destinationPosition = randomPoint(new Vector3(heightMapInfo.heightmapWidth / 2f, 0, heightMapInfo.heightmapHeight / 2f),
                heightMapInfo.heightmapWidth / 2f, heightMapInfo.heightmapHeight / 2f);
        }

        /// <summary>
        /// The rest vector points 25 units back and 0.65 up in the unit's local frame. turretAquire
        /// later rotates it by Orientation.
        /// </summary>
        public void leaveColumn()
        {
            tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.Free;
            MainGunStandDown(25.0f * Vector3.Backward + 0.65f * Vector3.Up);
        }

        /// <summary>
        /// Only an active gun accepts a manual aim point.
        /// </summary>
        public void MainGunTarget(Vector3 target)
        {
            if (tankOverallStatus.theWeapons.theMainGun.theWeaponsMachineState == Tank.MachineState.Active)
            {
                tankOverallStatus.theWeapons.theMainGun.theWeaponsState = Tank.WeaponsState.GunAim;
                targetPosition = target;
            }
        }

        /// <summary>
        /// Stops any pending gunTimeout stand-down before locking.
        /// </summary>
        public void MainGunLock(int target)
        {
            gunTimeout.Enabled = false;
            if (tankOverallStatus.theWeapons.theMainGun.theWeaponsMachineState == Tank.MachineState.Active)
            {
                tankOverallStatus.theWeapons.theMainGun.theWeaponsState = Tank.WeaponsState.GunLock;
                targetIndex = target;
            }
        }

        /// <summary>
        /// Picks a point uniformly within ±range of the target on X and Z, keeps it 75 units inside
        /// the map, and sets Y to the terrain height. For example, with width 512, target X 256 and
        /// range 256, X falls in 0..512 and is clamped to 75..437. Callers clamp again at 50 units,
        /// which cannot move a point already inside 75.
        /// </summary>
        public Vector3 randomPoint(Vector3 target, float XmaxRange, float ZmaxRange)    // For Patrol
        {
            Vector3 m_Targetnew = new Vector3(
                (float)random.NextDouble() * 2 * XmaxRange - XmaxRange + target.X,
                0,
                (float)random.NextDouble() * 2 * ZmaxRange - ZmaxRange + target.Z);

            m_Targetnew.X = MathHelper.Clamp(m_Targetnew.X, 75, heightMapInfo.heightmapWidth - 75);
            m_Targetnew.Z = MathHelper.Clamp(m_Targetnew.Z, 75, heightMapInfo.heightmapHeight - 75);

            float terrainHeight = heightMapInfo.GetHeight(m_Targetnew);
            m_Targetnew.Y = terrainHeight;
            return m_Targetnew;
        }

        /// <summary>
        /// Does nothing when the gun is already idle. Otherwise it ends the attack and sends
        /// turretAquire toward the rest vector.
        /// </summary>
        public void MainGunStandDown(Vector3 rest)
        {
            if (tankOverallStatus.theWeapons.theMainGun.theWeaponsState != Tank.WeaponsState.None)
            {
                tankOverallStatus.theAttackState = Tank.AttackState.None;
                tankOverallStatus.theWeapons.theMainGun.restVector = rest;
                tankOverallStatus.theWeapons.theMainGun.theWeaponsState = Tank.WeaponsState.GunStandDown;
                targetLocked = false;
            }
        }

        public void turretAquire()
        {
            float targetDistance, uScale = .000525f, dScale = .012f, aScale = .4f;
            try
            {
                // The aim point is the locked target's position, or a point fixed to the airframe
                // while standing down. In any other state the previous targetPosition is kept.
                if (tankOverallStatus.theWeapons.theMainGun.theWeaponsState == Tank.WeaponsState.GunLock && targetIndex != -1)
                    targetPosition = ourGameObjects[targetIndex].Position;
                else if (tankOverallStatus.theWeapons.theMainGun.theWeaponsState == Tank.WeaponsState.GunStandDown)
                    targetPosition = Position + Vector3.Transform(tankOverallStatus.theWeapons.theMainGun.restVector, Orientation);

                Vector3 targetPositionGround = targetPosition;
                targetPositionGround.Y = Position.Y;   // translate to mainGun level

                targetDistance = Vector3.Distance(Position, targetPosition);
                // Raises the aim point by 0.4 plus 0.000525 × distance². At 100 units that is 0.4
                // + 5.25 = 5.65. For units with a nonzero tankID, it also leads by velocity ×
                // distance × 0.012, so at 100 units it aims 1.2 seconds' worth of velocity ahead.
                Vector3 lockPosition = targetPosition +
                    Vector3.Up * aScale + Vector3.Up * targetDistance * targetDistance * uScale;

                if (targetIndex != -1)
                    if (ourGameObjects[targetIndex].tankOverallStatus.tankID != 0)
                        lockPosition += ourGameObjects[targetIndex].Velocity * targetDistance * dScale;

                // targetDirection points from the aim point back toward this unit, so a dot
                // product with Orientation.Backward near -1 means the Backward axis, the same axis
                // the gun ray uses, is pointing at the target.
                targetDirection = Vector3.Normalize(Position - lockPosition);

                targetLeftAngle = Vector3.Dot(Orientation.Left, targetDirection);
                targetDownAngle = Vector3.Dot(Orientation.Up, targetDirection);

                // The lock is cleared on every call and rebuilt below, so targetLocked stays true
                // only until the next call. The direction and angles are computed before the early
                // return, so they stay current even with the gun idle.
                targetLocked = false;
                if ((tankOverallStatus.theWeapons.theMainGun.theWeaponsState == Tank.WeaponsState.None) ||
                    (tankOverallStatus.theWeapons.theMainGun.theOrders == Tank.GunnerOrders.FreeFire) ||
                    (tankOverallStatus.theWeapons.theMainGun.theWeaponsMachineState == Tank.MachineState.Inactive))
                {
                    return;
                }

                // Within minRange + 10 of the target, measured at this unit's height, the unit
                // breaks off. It drops its destination, stops the attack run, and blocks firing
                // until fireT runs out and re-enables it.
                if (Vector3.Distance(Position, targetPositionGround) < tankController.minRange + 10)
                {
                    tankController.destinationPosition = Vector3.Zero;
                    tankOverallStatus.theWeapons.theMainGun.canThisTankFire = false;
                    fireT.Enabled = true;
                    tankController.attackRun = false;
                }

                if ((tankController.canThisTankFire == true) && (targetIndex != -1))
                {
                    tankController.destinationPosition = targetPosition;
                    // An attack run starts when the target is within about 107° of the Backward
                    // axis (dot < -0.3). The torque turns the nose using the up and left
                    // components of the target direction, scaled by attackFactor. attackRunTimeout
                    // ends the run after its interval.
                    if (Vector3.Dot(targetDirection, Orientation.Backward) < -0.3)
                    {
                        tankController.torque1 = Vector3.Left * -targetDownAngle * attackFactor +
                                                 Vector3.Up * targetLeftAngle * attackFactor +
                                                 Vector3.Forward * targetLeftAngle * attackFactor;
                        // The "* Incoming *" warning goes to the target only when this unit's
                        // tankIndex equals the target's ourIndex, and only when no attack run is
                        // already timing.
                        if ((attackRunTimeout.Enabled == false) &&
                            (tankIndex == ourGameObjects[targetIndex].ourIndex))
                        {
                            ourGameObjects[targetIndex].displayComm("* Incoming *");
                        }

                        tankController.attackRun = true;
                        attackRunTimeout.Enabled = true;
                    }
                }

                float aimAlignment = Vector3.Dot(targetDirection, Orientation.Backward);
                // Autofire is armed at about 25° off axis (dot < -0.9). The small term 0.015 /
                // (distance + 1) loosens the limit for close targets, for example by 0.0075 at 1
                // unit.
                if ((tankOverallStatus.theWeapons.theMainGun.theOrders == Tank.GunnerOrders.Autofire) &&
                    (tankOverallStatus.theWeapons.theMainGun.theWeaponsState == Tank.WeaponsState.GunLock) &&
                    (aimAlignment < -0.9f + .015f / (targetDistance + 1)))
                {
                    autoGun = true;
                }
				// A tighter cone, dot < -0.99 or about 8°, counts toward a lock and marks
				// flightPath so the machine gun aims straight at the target.
				if (aimAlignment < -0.99f + .015f / (targetDistance + 1))
				{
					flightPath = Vector3.One;
					if (!targetLocked)
					{
						targetLockCount++;
					}
					// Lock time scales with distance: at 132 units the count must pass 10 × 132 /
					// 66 = 20. After that the count is set back to 10, and it only reaches locked
					// under Autofire outside stand-down. A completed stand-down returns the gun to
					// idle.
					if (targetLockCount > (10.0f * (targetDistance / 66.0f)))
					{
						if ((tankOverallStatus.theWeapons.theMainGun.theWeaponsState != Tank.WeaponsState.GunStandDown)
						   && (tankOverallStatus.theWeapons.theMainGun.theOrders == Tank.GunnerOrders.Autofire))
							targetLocked = true;
						targetLockCount = 10;
						if (tankOverallStatus.theWeapons.theMainGun.theWeaponsState != Tank.WeaponsState.GunLock)
						{
							tankOverallStatus.theWeapons.theMainGun.theWeaponsState = Tank.WeaponsState.None;
							targetLockCount = 0;
						}
					}
				}
				else
				{
					// Losing alignment makes the count decay by one per call instead of resetting,
					// so brief wobbles only slow the lock.
					flightPath = Vector3.Zero;
					if (targetLockCount > 0)
						targetLockCount--;
					targetLocked = false;
				}
			}
			catch
			{
				// Any exception clears the current target and all lock progress.
				targetIndex = -1;
				targetLocked = false;
				targetLockCount = 0;
			}
        }

        private void followColumn()
        {
            try
            {
                // A drive train that is inactive (see UpdateStates) freezes all route planning.
                if (tankOverallStatus.theMotion.theDriveTrainState == Tank.MachineState.Inactive)
                {
                    return;
                }
                // A dead lead is replaced by its own lead, one step per call, so a column closes
                // up through chains of losses.
                if (leadIndex != -1)
                {
                    if (ourGameObjects[leadIndex].tankOverallStatus.theTankState == Tank.MachineState.Inactive)
                    {
                        leadIndex = ourGameObjects[leadIndex].tankOverallStatus.theMotion.theControl.leadIndex;
                    }
                }
                // A secondary target takes over navigation: the unit wanders to random points
                // within 0.1 × 150 = 15 units of it, and the switch below is skipped.
                if (tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest != -1)
                {
                    if (tankController.reachedDestination || tankController.destinationPosition == Vector3.Zero)
                    {
                        tankController.destinationPosition = randomPoint(ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest].Position,
                            0.1f * maxAttackDistance, 0.1f * maxAttackDistance);
                        tankController.destinationPosition.X = MathHelper.Clamp(tankController.destinationPosition.X, 50, heightMapInfo.heightmapWidth - 50);
                        tankController.destinationPosition.Z = MathHelper.Clamp(tankController.destinationPosition.Z, 50, heightMapInfo.heightmapHeight - 50);
                    }
                    return;
                }
                switch (tankOverallStatus.theMotion.theDestinationState)
                {
                    case Tank.MobileState.Persue:
                        // New waypoints are picked only when the old one is reached or cleared.
                        // Vector3.Zero is the "no destination" value that many other methods set.
                        // With no target, pursuit falls back to Patrol.
                        if (tankController.reachedDestination || tankController.destinationPosition == Vector3.Zero)
                        {
                            if (targetIndex != -1)
                            {
                                tankController.destinationPosition = randomPoint(ourGameObjects[targetIndex].Position,
                                    0.1f * maxAttackDistance, 0.1f * maxAttackDistance);
                                tankController.destinationPosition.X = MathHelper.Clamp(tankController.destinationPosition.X, 50, heightMapInfo.heightmapWidth - 50);
                                tankController.destinationPosition.Z = MathHelper.Clamp(tankController.destinationPosition.Z, 50, heightMapInfo.heightmapHeight - 50);
                            }
                            else
                                tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.Patrol;
                        }
                        tankController.destination(tankController.minRange);
                        break;

                    case Tank.MobileState.Patrol:
                        if (tankController.reachedDestination || tankController.destinationPosition == Vector3.Zero)
                        {
                            tankController.destinationPosition = randomPoint(new Vector3(heightMapInfo.heightmapWidth / 2f, 0, heightMapInfo.heightmapHeight / 2f),
                                heightMapInfo.heightmapWidth / 2f, heightMapInfo.heightmapHeight / 2f);
                            tankController.destinationPosition.X = MathHelper.Clamp(tankController.destinationPosition.X, 50, heightMapInfo.heightmapWidth - 50);
                            tankController.destinationPosition.Z = MathHelper.Clamp(tankController.destinationPosition.Z, 50, heightMapInfo.heightmapHeight - 50);
                        }
                        tankController.destination(tankController.minRange);
                        break;

                    case Tank.MobileState.FollowMe:
                        // Followers steer to the lead's followPoint, which controlTank sets to the
                        // lead's position each frame. They run at three-quarter throttle and count
                        // as arrived at half minRange.
                        if (leadIndex != -1)
                        {
                            tankController.destinationPosition = ourGameObjects[leadIndex].tankOverallStatus.theMotion.theControl.followPoint;
                        }
                        tankOverallStatus.theMotion.theThrottleState = Tank.ThrottleState.ThreeQuarters;
                        tankController.destination(tankController.minRange * .5f);
                        break;

                    case Tank.MobileState.Proceed:
                        // Proceed aims near the target's theBullet position rather than its
                        // Position.
                        if ((tankController.reachedDestination || tankController.destinationPosition == Vector3.Zero) &&
                            (targetIndex != -1))
                        {
                            tankController.destinationPosition = randomPoint(ourGameObjects[targetIndex].theBullet.Position,
                                0.1f * maxAttackDistance, 0.1f * maxAttackDistance);
                            tankController.destinationPosition.X = MathHelper.Clamp(tankController.destinationPosition.X, 50, heightMapInfo.heightmapWidth - 50);
                            tankController.destinationPosition.Z = MathHelper.Clamp(tankController.destinationPosition.Z, 50, heightMapInfo.heightmapHeight - 50);
                        }
                        tankController.destination(tankController.minRange);
                        break;

                    default:
                        break;
                }
            }
            catch
            {
                targetIndex = -1;
            }
        }

        public void controlTank()
        {
            try
            {
                // The model is culled when it is more than 300 units away, or when the dot product
                // of the direction to it with the camera's target offset is below 0.8. Anything
                // within 10 units (100 squared) is always drawn.
                farDist = Vector3.DistanceSquared(Position, camera.Position);
                if (((Vector3.Dot(Vector3.Normalize(Position - camera.Position), camera.Target - camera.Position)) < 0.8 || (farDist > 300 * 300)) && farDist > 100)
                    notVisible = true;
                else
                    notVisible = false;

                // Translation used by the draw methods; heightOffset (1 unit down) is rotated with
                // the airframe.
                tankPositionM = Matrix.CreateTranslation(Position + Vector3.Transform(heightOffset, Orientation));
                collisionCount = MathHelper.Lerp(collisionCount, 0, .01f);
                UpdatePosition();
                // Publishes this unit's position as the point its followers steer to.
                followPoint = Position;

                Vector3 samplePoint;
                // In the air, height is sampled ahead along Backward by the current speed, so lift
                // reacts to terrain before the unit reaches it.
                if (tankController.isInAir)
                    samplePoint = Position + Orientation.Backward * Velocity.Length();
                else
                    samplePoint = Position;
                float heightDifference = samplePoint.Y - heightMapInfo.GetHeight(samplePoint);
                // Below chop - 5 (10 units) lift falls off with the square of height: 400000 at 0,
                // about 15385 at 5, and about 4878 at 9. Above that it is zero.
                if (heightDifference < (chop - 5))
                {
                    tankController.verticalVelocity = 400000.0f / (heightDifference * heightDifference + 1);
                }
                else
                {
                    tankController.verticalVelocity = 0.0f;
                }

                // This method only ever sets isInAir to true. Once above chop (15), the unit stays
                // in airborne mode.
                if (heightDifference > chop)
                {
                    tankController.isInAir = true;
                }

                // On the ground, hover rises by tankMass each call and is held near 150000 (150500
                // at most). In the air, hover targets chop + 10: at 20 units it gives (25 - 20) ×
                // 25000 = 125000, and at 30 units it gives -5 × 15000 = -75000, pulling the unit
                // down.
                slowHover = MathHelper.Clamp(slowHover, 0, 150000);
                slowHover += tankMass;
                if (tankController.isInAir)
                {
                    if (heightDifference < chop + 10)
                        tankController.hover = (chop + 10 - heightDifference) * 25000;
                    else
                        tankController.hover = (chop + 10 - heightDifference) * 15000;
                }
                else
                    tankController.hover = slowHover;
                tankController.Position = Position;

                // The controller's isOnGround flag means powered and active here, not touching the
                // ground.
                if ((tankOverallStatus.thePowerState == Tank.PowerState.Running) && (tankOverallStatus.theTankState == Tank.MachineState.Active))
                    tankController.isOnGround = true;
                else
                    tankController.isOnGround = false;

                tankController.maxThrottleSpeed = tankController.maxVelocity;

                if (fireEffect != null)
                {
                    fireEffect.ourOffset = Position;
                    fireEffect.myRotation = Orientation;
                }

                // Within maxVelocity of a map edge, collisionAlert is set from the heading against
                // that edge and firing pauses under fireT. Only the low-X edge also clears the
                // destination. The branches are tested in order, so in a corner only the first
                // matching edge applies.
                if ((Position.X < tankController.maxVelocity) && (Vector3.Dot(Orientation.Backward, Vector3.Left) > -5))
                {
                    tankController.collisionAlert = 2 * Vector3.Dot(Orientation.Backward, Vector3.Backward);
                    tankController.destinationPosition = Vector3.Zero;
                    tankOverallStatus.theWeapons.theMainGun.canThisTankFire = false;
                    fireT.Enabled = true;
                    tankController.attackRun = false;
                }
                else if ((Position.X > (heightMapInfo.Width - tankController.maxVelocity)) && (Vector3.Dot(Orientation.Backward, Vector3.Right) > -5))
                {
                    tankController.collisionAlert = 2 * Vector3.Dot(Orientation.Backward, Vector3.Forward);
                    tankOverallStatus.theWeapons.theMainGun.canThisTankFire = false;
                    fireT.Enabled = true;
                    tankController.attackRun = false;
                }
                else if ((Position.Z < tankController.maxVelocity) && (Vector3.Dot(Orientation.Backward, Vector3.Forward) > -5))
                {
                    tankController.collisionAlert = 2 * Vector3.Dot(Orientation.Backward, Vector3.Left);
                    tankOverallStatus.theWeapons.theMainGun.canThisTankFire = false;
                    fireT.Enabled = true;
                    tankController.attackRun = false;
                }
                else if ((Position.Z > (heightMapInfo.Height - tankController.maxVelocity)) && (Vector3.Dot(Orientation.Backward, Vector3.Backward) > -5))
                {
                    tankController.collisionAlert = 2 * Vector3.Dot(Orientation.Backward, Vector3.Right);
                    tankOverallStatus.theWeapons.theMainGun.canThisTankFire = false;
                    fireT.Enabled = true;
                    tankController.attackRun = false;
                }
            }
            catch
            { }
        }

        public void UpdatePosition()
        {
            // Moves the smoothed pose a quarter of the way toward the physics body on each call,
            // so after three calls about 58% (1 - 0.75³) of a jump has been covered.
            Orientation2 = Matrix.Lerp(Orientation2, tankController.body0.Orientation, .25f);
            Position2 = Vector3.Lerp(Position2, tankController.body0.Position, .25f);
        }

        public void CreateDust()
        {
            // Within 5 units of the ground, each call adds four dust particles at the ground point
            // below the unit, with random sideways velocities. Higher up, team 41 instead adds ten
            // smoke particles along its sides.
            if ((Position.Y - heightMapInfo.GetHeight(Position)) < 5)
                for (int j = 0; j < 2; ++j)
                {
                    dustPosition.Z = (float)random.NextDouble() * 5 + 0.1f;
                    groundPosition = Position;
                    groundPosition.Y = heightMapInfo.GetHeight(groundPosition) + 0.1f;
                    dustG.AddParticle(groundPosition, (random.Next(6) - 3) * Orientation.Forward + random.Next(3) * Orientation.Right);
                    dustG.AddParticle(groundPosition, (random.Next(6) - 3) * Orientation.Forward + random.Next(3) * Orientation.Left);
                }
            else if (tankOverallStatus.team == 41)
                for (int j = 0; j < 5; ++j)
                {
                    explosionSmokeParticles.AddParticle(Position + Orientation.Left + 4 * Orientation.Forward * (float)random.NextDouble(),
                        Orientation.Forward);
                    explosionSmokeParticles.AddParticle(Position + Orientation.Right + 4 * Orientation.Forward * (float)random.NextDouble(),
                        Orientation.Forward);
                }
        }

        public void Sounds()
        {
            if (tankOverallStatus.theTankState == Tank.MachineState.Active)
            {
                // Engine pitch is speed × the cosine between Backward and the direction to the
                // camera, divided by 20, so it changes with heading relative to the viewer as well
                // as speed.
                engineRunning.SetVariable("Pitch", Velocity.Length() *
                    Vector3.Dot(Orientation.Backward, Vector3.Normalize(camera.Position - Position)) / 20);
                engineRunning.Apply3D(listener, emitter);

                // The start cue plays with a 5% chance per call while in Ignition, and only while
                // the cue is neither playing nor stopped. That also starts the ignition kicks and
                // the rotor spin-up.
                if ((tankOverallStatus.thePowerState == Tank.PowerState.Ignition) && (!engineStart.IsPlaying)
                    && (!engineStart.IsStopped) && (random.NextDouble() < .05f))
                {
                    if (OurContent.running)
                    {
                        engineStart.Apply3D(listener, emitter);
                        engineStart.Play();
                        ignitionT.Enabled = true;
                        bladeT = true;
                    }
                }
                // When the start cue finishes, a fresh engine loop is fetched and played, and
                // power moves to Running, the state that turns on targeting in UpdateTank.
                if ((tankOverallStatus.thePowerState == Tank.PowerState.Ignition) && (engineStart.IsStopped))
                {
                    if (tankOverallStatus.team != 41)
                        engineRunning = OurContent.soundBank.GetCue("helo");
                    else
                        engineRunning = OurContent.soundBank.GetCue("Cabin");
                    engineRunning.Apply3D(listener, emitter);
                    engineRunning.Play();
                    tankOverallStatus.thePowerState = Tank.PowerState.Running;
                    ignitionT.Enabled = false;
                }
            }
            else if (engineRunning.IsPlaying)
            {
                // An inactive unit silences its engine and is marked Off.
                engineRunning.Stop(AudioStopOptions.Immediate);
                tankOverallStatus.thePowerState = Tank.PowerState.Off;
            }
        }

        public void UpdateTank()
        {
            try
            {
                // Changed is set to null after a crash in handleCollisionDetection, so a crashed
                // unit stops updating from then on.
                if (Changed == null)
                    return;
                // Targeting runs only while Running. Otherwise tankIndex and the current target
                // slot are cleared and the controller's force and torque are zeroed.
                if (tankOverallStatus.thePowerState == Tank.PowerState.Running)
                {
                    AttackTarget();
                    turretAquire();
                }
                else
                {
                    tankIndex = -1;
                    targetIndex = -1;
                    tankController.force0 = Vector3.Zero;
                    tankController.torque0 = Vector3.Zero;
                }

                Sounds();

                // The rotor angle is advanced by bladeT_Elapsed and applied to the bone here,
                // before drawing reads the bone transforms.
                if (tankOverallStatus.team != 41) 
                {
                    rotabladeBone.Transform = rotabladeMatrix
                        * Matrix.CreateRotationZ(bladeRotation);
                }

                controlTank();

                // followColumn is skipped only in Free state, leaving the player's inputs in
                // control.
                switch (tankOverallStatus.theMotion.theDestinationState)
                {
                    case Tank.MobileState.Free:
                        break;
                    default:
                        followColumn();
                        break;
                }
            }
            catch { }
        }

        public void Update2(GameTime gameTime)
        {
            try
            {
                UpdateTank();
            }
            catch { }

            // base.Update runs even when UpdateTank throws.
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            Draw2(camera.View, camera.Projection);
            base.Draw(gameTime);
        }

        public override void DrawBump2()
        {
            try
            {
                // Uses the camera's second view, projection and position (View2, Projection2,
                // Position2). The world matrix order is bone × rotOff × Orientation × translation,
                // the same as Draw2.
                tankModel.CopyAbsoluteBoneTransformsTo(boneTransforms);
                foreach (ModelMesh mesh in tankModel.Meshes)
                {
                    foreach (Effect currentEffect in mesh.Effects)
                    {
                        currentEffect.CurrentTechnique = currentEffect.Techniques["PointLight"];
                        // Exceptions here are swallowed, so a missing effect parameter skips the
                        // rest of this draw without reporting it.
                        currentEffect.Parameters["xWorld"].SetValue(
                                    boneTransforms[mesh.ParentBone.Index] * rotOff * Orientation * tankPositionM);
                        currentEffect.Parameters["xView"].SetValue(camera.View2);
                        currentEffect.Parameters["xProjection"].SetValue(camera.Projection2);
                        currentEffect.Parameters["cameraPos"].SetValue(camera.Position2);
                        currentEffect.Parameters["vecLightPos"].SetValue(Position - sunDirection*10);
                        currentEffect.Parameters["LightColor"].SetValue(tankReflectionColor);
                    }
                    mesh.Draw();
                }
            }
            catch { }
        }

        private void DrawBump(Model model, Matrix worldMatrix, Matrix view, Matrix projection)
        {
            // Shared by Draw2. The light is placed 10 units from this unit, opposite sunDirection.
            model.CopyAbsoluteBoneTransformsTo(boneTransforms);
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect currentEffect in mesh.Effects)
                {
                    currentEffect.CurrentTechnique = currentEffect.Techniques["PointLight"];
                    currentEffect.Parameters["xWorld"].SetValue(
                                boneTransforms[mesh.ParentBone.Index] * worldMatrix);
                    currentEffect.Parameters["xView"].SetValue(view);
                    currentEffect.Parameters["xProjection"].SetValue(projection);
                    currentEffect.Parameters["cameraPos"].SetValue(camera.Position);
                    currentEffect.Parameters["vecLightPos"].SetValue(Position - sunDirection*10);
                    currentEffect.Parameters["LightColor"].SetValue(tankReflectionColor);
                }
                mesh.Draw();
            }
        }

        public void Draw2(Matrix view, Matrix projection)  
        {
            try
            {
                // Culled or crashed units are not drawn.
                if (notVisible || Changed == null)
                    return;

                DrawBump(tankModel, rotOff * Orientation * tankPositionM, view, projection);
            }
            catch { }
        }

        /// <summary>
        /// Changed is raised once when the unit hits ID 2 while airborne and is then cleared. While
        /// it is null, updates, drawing and collision handling stop.
        /// </summary>
        public delegate void ChangedEventHandler(CollisionSkin collidee);
        public event ChangedEventHandler Changed;

        public delegate void NotifyNewUnit(int id, string text);
        /// <summary>
        /// Raised when another unit's touch recruits this one into its team.
        /// </summary>
        public event NotifyNewUnit newUnit;

        public delegate void Complete(int id);
        /// <summary>
        /// Raised once from UpdateStates when damage destroys the unit, and cleared after.
        /// </summary>
        public event Complete notifyComplete;

        public void detonation(CollisionSkin owner, CollisionSkin collidee)
        {
            // The shown number is damageTotal × 33, truncated to an integer: 1.5 shows as 49.
            enemyHits++;
            displayComm("Detonation! " + (int)(tankOverallStatus.theDamage.damageTotal * 33.0f));
        }

        public bool handleCollisionDetection(CollisionSkin owner, CollisionSkin collidee)
        {
            try
            {
                // After a crash, contacts are ignored and the call returns false.
                if (Changed == null)
                    return false;

                bulletAlive = true;
                if ((collidee.ID >= 400) && (collidee.ID < 500))
                {  //  Checks if touching a tank.  This section is only for atttack helos, see collision conditions
                    //  below for effect on all other units.
                    if ((tankOverallStatus.thePowerState == Tank.PowerState.MasterBattery) &&
                        (tankOverallStatus.theDamage.damageTotal < 3))
                    {   //  If not turned on and not functioning, then returns control to the touching tank
                        /* Conditions for an attack helo joining a unit flying nearby */
                        tankOverallStatus.team = ourGameObjects[collidee.ID % 100].tankOverallStatus.team;
                        // The new ID is one more than the first teammate with a different ID,
                        // found by scanning ourGameObjects from the end.
                        for (int i = ourGameObjects.Count - 1; i >= 0; i--)
                            if ((ourGameObjects[i].tankOverallStatus.team == tankOverallStatus.team) &&
                               (ourGameObjects[i].tankOverallStatus.tankID != tankOverallStatus.tankID))
                            {
                                tankOverallStatus.tankID = ourGameObjects[i].tankOverallStatus.tankID + 1;
                                break;
                            }

                        // The target queue is rebuilt: first the recruiting unit's queue, then
                        // every unit on another team with a nonzero tankID, by its ourIndex. A
                        // leading -1 copied from the recruiter is dropped.
                        tankOverallStatus.theWeapons.theMainGun.allTargets = new List<int>();

                        for (int i = 0; i < ourGameObjects[collidee.ID % 100].tankOverallStatus.theWeapons.theMainGun.allTargets.Count; i++)
                            tankOverallStatus.theWeapons.theMainGun.allTargets.Add(
                                ourGameObjects[collidee.ID % 100].tankOverallStatus.theWeapons.theMainGun.allTargets[i]);
                        for (int i = ourGameObjects.Count - 1; i >= 0; i--)
                            if ((ourGameObjects[i].tankOverallStatus.tankID != 0) && (ourGameObjects[i].tankOverallStatus.team != tankOverallStatus.team))
                                tankOverallStatus.theWeapons.theMainGun.allTargets.Add(ourGameObjects[i].ourIndex);

                        // The recruit follows the unit that touched it, then gets its team texture
                        // and starts its power-up sequence.
                        leadIndex = ourGameObjects[collidee.ID % 100].ourIndex;
                        tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.FollowMe;

                        if ((tankOverallStatus.theWeapons.theMainGun.allTargets.Count > 0) &&
                            (tankOverallStatus.theWeapons.theMainGun.allTargets[0] == -1))
                            tankOverallStatus.theWeapons.theMainGun.allTargets.RemoveAt(0);

                        if (newUnit != null)
                            newUnit(ourIndex, "New attack helicopter unit.");

                        chooseColor();
                        powerUp();
                    }
                    // Each contact in the 400–499 range counts toward the stuck check below,
                    // whether or not a recruit happened.
                    tankCollision++;
                }
                else if (collidee.ID >= 100)
                    collisionCount++;

                // When contacts pile up (80 general or 40 unit contacts) while speed truncates to
                // below 2, the counters reset. Every second such reset also clears the
                // destination, so followColumn picks a new waypoint.
                if ((collisionCount > 80 ||
                    tankCollision > 40) &&
                    (int)Velocity.Length() < 2)
                {
                    collisionCount = 0;
                    collisionReset++;
                    tankCollision = 0;
                    if (collisionReset > 1)
                    {
                        tankController.destinationPosition = Vector3.Zero;
                        collisionReset = 0;
                    }
                }

                // A live contact in the 200–299 range costs 0.75 damage to both the level and the
                // total and is consumed: it is marked dead, its owner is deactivated, and the call
                // returns false.
                if (collidee.ID >= 200 && collidee.ID < 300)
                {
                    if (collidee.alive)
                    {
                        Cue snd = OurContent.soundBank.GetCue("HIT_Phantom_Melee");
                        emitter.Position = gunPos;
                        snd.SetVariable("Pitch", random.Next(2) - 1);
                        snd.Apply3D(listener, emitter);
                        snd.Play();
                        tankOverallStatus.theDamage.damageLevel += .75f;
                        tankOverallStatus.theDamage.damageTotal += .75f;
                        if (tankOverallStatus.theTankState == Tank.MachineState.Active)
                        {
                            // A hit from another team makes that object's index (from ID % 100)
                            // the team's attacking target, unless the other team is 0. The result
                            // is copied to every unit on this team.
                            if (ourGameObjects[collidee.ID % 100].tankOverallStatus.team != tankOverallStatus.team)
                            {
                                if (ourGameObjects[collidee.ID % 100].tankOverallStatus.team != 0)
                                    tankOverallStatus.theWeapons.theMainGun.targetAttacking = collidee.ID % 100;
                                enemyHits++;
                                if ((tankIndex == ourIndex) && (!description2.Contains("Taking fire!")))
                                    displayComm("Taking fire!");
                                for (int i = 0; i < ourGameObjects.Count; i++)
                                    if (ourGameObjects[i].tankOverallStatus.team == tankOverallStatus.team)
                                        ourGameObjects[i].tankOverallStatus.theWeapons.theMainGun.targetAttacking =
                                            tankOverallStatus.theWeapons.theMainGun.targetAttacking;
                            }
                            else
                            {
                                friendlyHits++;
                                displayComm("Friendly fire!");
                            }
                        }

                        collidee.alive = false;
                        collidee.Owner.SetInactive();
                    }
                    bulletAlive = false;
                }
                else if ((collidee.ID % 1000 >= 500) && (collidee.ID % 1000 < 600))
                {
                    // Only an object whose description is "Hull integrity!" repairs: it removes 2
                    // damage, then is marked empty, stripped of its model, moved 1000 units up and
                    // frozen, so it can be used only once.
                    if (ourGameObjects[collidee.ID % 100].theBullet.description == "Hull integrity!")
                    {
                        tankOverallStatus.theDamage.damageTotal -= 2;

                        ourGameObjects[collidee.ID % 100].theBullet.description = "Empty crate!";
                        ourGameObjects[collidee.ID % 100].theBullet.avoid = 1;
                        displayComm("Damage repaired " + tankOverallStatus.theDamage.damageTotal);
                        ourGameObjects[collidee.ID % 100].theBullet.model2 = null;
                        for (int i = 0; i < 10; i++)
                            explosionParticles.AddParticle(ourGameObjects[collidee.ID % 100].theBullet.Position, Vector3.Zero);
                        for (int i = 0; i < 5; i++)
                            explosionSmokeParticles.AddParticle(ourGameObjects[collidee.ID % 100].theBullet.Position, Vector3.Zero);
                        ourGameObjects[collidee.ID % 100].theBullet.Position += Vector3.Up * 1000;
                        ourGameObjects[collidee.ID % 100].theBullet.PhysicsObject.Body.SetInactive();
                        ourGameObjects[collidee.ID % 100].theBullet.PhysicsObject.Body.Immovable = true;
                    }
                }
                else if (collidee.ID == 2)
                {
                    // Touching ID 2 only matters while airborne. It raises Changed once, kills
                    // this unit's own bullet object, and sets damageTotal to 4, which passes the
                    // destroy threshold of 3 that UpdateStates checks.
                    if (tankController.isInAir)
                    {
                        if (Changed != null)
                        {
                            Changed(owner);
                            Changed = null;
                            this.theBullet.alive = false;
                        }
                        tankOverallStatus.theDamage.damageTotal = 4;
                    }
                }

                // True means the contact stands. It is false only for a consumed 200–299 hit or
                // after an exception.
                return bulletAlive;
            }
            catch
            {
                return false;
            }
        }

        public void bladeT_Elapsed()
        {
            if (tankOverallStatus.team != 41)
            {
                if (bladeT)
                {
                    // Rotor speed moves 1% per call toward 0.377 while active, or toward 0 after,
                    // so the blade spins up and winds down smoothly.
                    if (tankOverallStatus.theTankState == Tank.MachineState.Active)
                        bladeAcceleration = MathHelper.Lerp(bladeAcceleration, .377f, .01f);
                    else
                        bladeAcceleration = MathHelper.Lerp(bladeAcceleration, 0, .01f);
                    bladeRotation += bladeAcceleration;
                }
            }
        }

        private void fireT_Elapsed(object source, Timer3.ElapsedEventArgs e)
        {
            // End of the fire cooldown: firing is allowed again and the timer stops itself, so
            // each enable acts once.
            tankOverallStatus.theWeapons.theMainGun.canThisTankFire = true;
            fireT.Enabled = false;
        }

        public void UpdateStates(object source, Timer3.ElapsedEventArgs e)
        {
            try
            {
                // Runs on each UpdateStatesT tick (interval 100) beside the per-frame update and
                // touches the same status fields.
                if ((tankOverallStatus.theTankState == Tank.MachineState.Active) &&
                    (tankOverallStatus.thePowerState == Tank.PowerState.Running))
                    CreateDust();

                // positionCounter counts ticks while the AI flies airborne and powered. Every 11th
                // tick it records the current position in oldTankPosition.
                if ((tankOverallStatus.theMotion.theOrders != Tank.DriverOrders.FreeDrive) &&
                    (tankOverallStatus.thePowerState == Tank.PowerState.Running) &&
                    (tankController.isInAir))
                    positionCounter++;
                if (positionCounter > 10)
                {
                    positionCounter = 0;
                    oldTankPosition = Position;
                }

                // At damageTotal 3 or more the unit is destroyed: the damage level is raised to
                // match, notifyComplete fires once, and the unit goes Inactive and Off on every
                // tick after that.
                if (tankOverallStatus.theDamage.damageTotal >= 3)
                {
                    if ((tankOverallStatus.theDamage.damageLevel < tankOverallStatus.theDamage.damageTotal) &&
                        (tankOverallStatus.theTankState == Tank.MachineState.Active))
                        tankOverallStatus.theDamage.damageLevel = tankOverallStatus.theDamage.damageTotal;
                    if (((tankOverallStatus.theTankState == Tank.MachineState.Active) ||
                        (tankOverallStatus.thePowerState == Tank.PowerState.MasterBattery)) && (notifyComplete != null))
                    {
                        notifyComplete(ourIndex);
                        notifyComplete = null;
                    }
                    tankOverallStatus.theTankState = Tank.MachineState.Inactive;
                    tankOverallStatus.thePowerState = Tank.PowerState.Off;
                }
                // The particle state is the damage level truncated to an enum value, so 2.7 gives
                // state 2.
                tankOverallStatus.theDamage.theParticlesState = (Tank.ParticleState)((int)tankOverallStatus.theDamage.damageLevel);
                // The drive-train state is the integer product of tank state and power state
                // divided by Running (3), so it depends on both enum values. If either is zero the result is
                // zero. Reordering either enum changes the result.
                tankOverallStatus.theMotion.theDriveTrainState = (Tank.MachineState)
                    ((int)tankOverallStatus.theTankState * (int)tankOverallStatus.thePowerState / (int)Tank.PowerState.Running);
                // Weapons follow the airframe: an inactive unit's gun is inactive too, which
                // blocks MainGunTarget, MainGunLock and firing.
                tankOverallStatus.theWeapons.theMainGun.theWeaponsMachineState = tankOverallStatus.theTankState;

                // The fire effect is removed from the game components on every tick it is present.
                if (fireEffect != null)
                {
                    game.Components.Remove(fireEffect);
                    fireEffect = null;
                }

                // Arms the machine gun for the next fireMachineGun call. Without a visible armed
                // target the gun's loop cue is paused rather than stopped, so it can resume.
                if (autoGun && targetIndex != -1 && isTargetVisible)
                {
					clearToFire = true;
                }
                else if (bullets.IsPlaying)
                    bullets.Pause();

                // A single pass that swaps any closer entry into slot 0, so slot 0 ends up holding
                // the nearest queued target, measured from its theBullet position. The rest of the
                // order is not sorted.
                if ((tankOverallStatus.theWeapons.theMainGun.allTargets.Count > 1) &&
                    (tankOverallStatus.theWeapons.theMainGun.allTargets[0] != -1))
                {
                    float lastDistance = (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.allTargets[0]].theBullet.Position - Position).LengthSquared();
                    for (int j = 1; j < tankOverallStatus.theWeapons.theMainGun.allTargets.Count; j++)
                    {
                        if ((ourGameObjects[tankOverallStatus.theWeapons.theMainGun.allTargets[j]].theBullet.Position - Position).LengthSquared() < lastDistance)
                        {
                            lastDistance = (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.allTargets[j]].theBullet.Position - Position).LengthSquared();
                            int closestTarget = tankOverallStatus.theWeapons.theMainGun.allTargets[j];
                            tankOverallStatus.theWeapons.theMainGun.allTargets[j] = tankOverallStatus.theWeapons.theMainGun.allTargets[0];
                            tankOverallStatus.theWeapons.theMainGun.allTargets[0] = closestTarget;
                        }
                    }
                }
            }
            catch { }
        }

        private void ignitionT_Elapsed(object source, Timer3.ElapsedEventArgs e)
        {
            // Each ignition tick pushes the body sideways at a point 10 units up and 1.75 forward.
            // The strength equals the current interval, so a run from 250 gives pushes of 250,
            // -200, 150, -100 and 50. At 50 the timer stops.
            tankController.impulsePosition = Position + 10 * Orientation.Up + 1.75f * Orientation.Forward;
            tankController.impulseVelocity = Orientation.Left * (float)randomImpulse * (float)ignitionT.Interval;
            tankController.body0.SetActive();
            randomImpulse *= -1;
            if (ignitionT.Interval > 50)
            {
                ignitionT.Interval -= 50;
            }
            else
                ignitionT.Enabled = false;
        }

        public void particlesT_Elapsed(object source, Timer3.ElapsedEventArgs e)
        {
            if (tankOverallStatus.theDamage.damageLevel > 4)  //  No more than (int)damageLevel*3 particles (see next line)
                tankOverallStatus.theDamage.damageLevel = 4;
            // Up to three smoke puffs per unit of damage level per tick, capped at level 4 (12
            // puffs). A level of 2.5 gives 7.
            for (int i = 0; i < (int)(tankOverallStatus.theDamage.damageLevel * 3); i++)
                UpdateSmoke(Position);

            // Damage level decays by damageRepairValue each tick, so smoke fades on its own while
            // damageTotal stays unchanged.
            if (tankOverallStatus.theDamage.damageLevel > 0)
            {
                tankOverallStatus.theDamage.damageLevel -= tankOverallStatus.theDamage.damageRepairValue;
            }
            if (tankOverallStatus.theDamage.damageLevel < 2)  // Fire runs out after a few seconds
            {
                if (fireEffect != null)
                {
                    game.Components.Remove(fireEffect);
                    fireEffect = null;
                }
            }
        }

        private void gunTimeout_t(object source, Timer3.ElapsedEventArgs e)
        {
            // A stand-down here rests the gun 100 units back and 0.65 up, farther than
            // leaveColumn's 25.
            MainGunStandDown(100.0f * Vector3.Backward + 0.65f * Vector3.Up);
            gunTimeout.Enabled = false;
        }

        private void commT_t(object source, Timer3.ElapsedEventArgs e)
        {
            // Clears the HUD text back to the unit line every commT interval (3000). giveOrders
            // and powerUp switch commT off and on.
            description2 = "     Unit:  " + tankOverallStatus.tankID + "\n";
        }

        private void attackRunTimeout_Elapsed(object source, Timer3.ElapsedEventArgs e)
        {
            // Ends an attack run: firing waits for fireT and the destination is cleared so
            // followColumn picks a new point.
            tankController.attackRun = false;
            fireT.Enabled = true;
            tankOverallStatus.theWeapons.theMainGun.canThisTankFire = false;
            tankController.destinationPosition = Vector3.Zero;
            attackRunTimeout.Enabled = false;
        }

        public void vectorToTarget(out Vector3 velocity, out Vector3 position, Vector3 firePoint)
        {
            // turret2 is fixed at 0 and rotX3 is the identity, so tempI is Orientation.Forward
            // turned 90° about Y and tempF is just firePoint.
            turret2 = 0;

            rotX3 = Matrix.CreateRotationX(0);

            tempI = Vector3.Transform(Orientation.Forward, Matrix.CreateRotationY(turret2 + MathHelper.PiOver2));
            tempF = Vector3.Transform(Vector3.Transform(firePoint, rotX3), Matrix.CreateRotationY(turret2));
            // The launch point is 19.35 units along -tempI plus adjust, rotated into world axes by
            // Orientation. trajectory sits 2.4 × the rotated firePoint beyond it, and the output
            // velocity is the unit vector between the two.
            bulletLoc = Vector3.Transform(-19.35f * tempI + adjust, Orientation);
            trajectory = bulletLoc + 2.4f * Vector3.Transform(tempF, Orientation);
            position = trajectory;
            velocity = Vector3.Normalize(trajectory - bulletLoc);
        }
        public void bulletPos(out Vector3 velocity, out Vector3 position, Vector3 firePoint)
        {
            // Fire permission is rebuilt on each call: allowed unless fireT is still counting, and
            // blocked when the unit is more than 1 unit below waterHeight.
            if (!fireT.Enabled)
                tankOverallStatus.theWeapons.theMainGun.canThisTankFire = true;
            if ((isWater) && (Position.Y < waterHeight - 1.0f))
                tankOverallStatus.theWeapons.theMainGun.canThisTankFire = false;

            if ((tankOverallStatus.theWeapons.theMainGun.canThisTankFire == true) &&
                (tankOverallStatus.theWeapons.theMainGun.theWeaponsMachineState == Tank.MachineState.Active))
            {
                // Ammunition stops at zero.
                if (amunition > 0)
                    amunition--;

                vectorToTarget(out velocity, out position, firePoint);

                // Each shot starts the fireT cooldown, clears the destination and ends any attack
                // run.
                tankOverallStatus.theWeapons.theMainGun.canThisTankFire = false;
                fireT.Enabled = true;
                tankController.destinationPosition = Vector3.Zero;
                tankController.attackRun = false;
                // The missile warning shows only to a player-controlled tank (unitKind 0) target on a
                // nonzero team.
                if (targetIndex != -1)
                    if (ourGameObjects[targetIndex].tankOverallStatus.team != 0)
						if (ourGameObjects[targetIndex].tankOverallStatus.unitKind == 0)
							if (ourGameObjects[targetIndex].tankIndex == ourGameObjects[targetIndex].ourIndex)
							{
								ourGameObjects[targetIndex].displayComm("* Incoming missile! *");
							}
            }
            else
            {
                // A zero position and velocity are the caller's signal that nothing was fired.
                velocity = Vector3.Zero;
                position = Vector3.Zero;
            }
        }

        private Vector3 RandomPointOnCircle()
        {
            // radius is 2.5, so height spans ±0.25 and angle spans ±4.125. outerRadius is 0.1 ×
            // the length of (2.5, height, angle), between 0.25 and about 0.48. The point (height,
            // outerRadius, angle) is moved 1.5 forward and rotated by Orientation.
            float radius = 50 * sizeOfTank;
            double height = .1f * (random.NextDouble() * 2 * radius - radius);
            double angle = 1.65f * (random.NextDouble() * 2 * radius - radius);
            double outerRadius = .1 * Math.Sqrt((radius) * (radius) + (height * height) + (angle * angle));
            pointLocation = new Vector3((float)height, (float)outerRadius, (float)angle) + 1.5f * Vector3.Forward;
            return Vector3.Transform(pointLocation, Orientation);
        }
        private void UpdateFire(Vector3 position)
        {
            // Two fire particles and two smoke particles, each at its own random offset from
            // position.
            fireParticles.AddParticle(RandomPointOnCircle() + position, Vector3.Zero);
            fireParticles.AddParticle(RandomPointOnCircle() + position, Vector3.Zero);
            smokePlumeParticles.AddParticle(RandomPointOnCircle() + position, Vector3.Zero);
            smokePlumeParticles.AddParticle(RandomPointOnCircle() + position, Vector3.Zero);
        }
        private void UpdateSmoke(Vector3 position)
        {
            // Called only for its effect on pointLocation. The smoke uses that unrotated offset
            // plus 2 forward and 1 up, and rises at 0.5.
            RandomPointOnCircle();
            smokePlumeParticles.AddParticle(this.pointLocation + position + 2 * Orientation.Forward + Vector3.Up,
                Vector3.Up * .5f);
        }
        private void UpdateExplosions(Vector3 position)
        {
            // One smoke puff each call. With a 10% chance per call, adds a burst of 10 explosion
            // and 5 smoke particles and plays a blast sound at a random offset.
            smokePlumeParticles.AddParticle(RandomPointOnCircle() + position, Vector3.Zero);
            position += RandomPointOnCircle();
            if (random.NextDouble() < .1)
            {
                for (int j = 0; j < 10; j++)
                    explosionParticles.AddParticle(position, Vector3.Zero);
                for (int k = 0; k < 5; k++)
                    explosionSmokeParticles.AddParticle(position, Vector3.Zero);
                blowSound = OurContent.soundBank.GetCue("blow3");
                emitter.Position = position;
                listener.Position = camera.Position;
                blowSound.Apply3D(listener, emitter);
                blowSound.Play();
            }
        }

        public void fireMachineGun(ref Physics ourPhysics)
        {
            // The counter is incremented before the test, so only the 1st, 3rd, 5th and later odd
            // calls fire.
            gunCallCount++;
            if (gunCallCount % 2 == 0)
                return;
            // An inactive unit only stops the gun's loop cue.
            if (tankOverallStatus.theTankState == Tank.MachineState.Inactive)
            {
                if (bullets.IsPlaying)
                    bullets.Stop(AudioStopOptions.Immediate);
            }
            else
            {
                clearToFire = false;
                try
                {
                    // The ray starts 4.5 units along Backward. When turretAquire has marked
                    // alignment, it aims straight at the target; otherwise it follows Backward. It
                    // reaches 10000 units. With targetIndex -1 the target lookup throws and the
                    // catch skips the rest of the shot.
                    gunRay = Position + Orientation.Backward * 4.5f;
                    if (flightPath != Vector3.Zero)
                        flightPath = Vector3.Normalize(ourGameObjects[targetIndex].Position - gunRay);
                    else
                        flightPath = Orientation.Backward;

                    gunSeg.Origin = gunRay;
                    gunSeg.Delta = flightPath * 10000;

                    // Finds the nearest skin the predicate accepts, giving the hit distance, skin,
                    // point and normal.
                    ourPhysics.PhysicsSystem.CollisionSystem.SegmentIntersect(out gunDist, out gunSkin, out gunPos, out gunNormal,
                        gunSeg, gunPred);

                    if (gunSkin != null)
                    {
                        if (gunSkin.ID != 2)
                        {
                            // The current target's team decides the damage type: a nonzero team
                            // adds 0.05 to the hit object's damage level and total, while team 0
                            // calls addDamage(0.2) on its theBullet. The object hit is found by ID
                            // % 100.
                            if (ourGameObjects[targetIndex].tankOverallStatus.team != 0)
                            {
                                ourGameObjects[gunSkin.ID % 100].tankOverallStatus.theDamage.damageLevel += worldScale;
                                ourGameObjects[gunSkin.ID % 100].tankOverallStatus.theDamage.damageTotal += worldScale;
                            }
                            else
                            {
                                ourGameObjects[gunSkin.ID % 100].theBullet.addDamage(.2f);
                            }
                            gunHit = OurContent.soundBank.GetCue("HIT_MachineGun");
                            emitter.Position = gunPos;
                            listener.Position = camera.Position;
                            gunHit.SetVariable("Pitch", random.Next(3) - 1.5f);
                            gunHit.Apply3D(listener, emitter);
                            gunHit.Play();
                            openfire.AddParticle(gunPos, gunNormal + flightPath);
                            powderG.AddParticle(gunPos, gunNormal + flightPath);
                            powderG.AddParticle(gunPos, gunNormal + flightPath);
                            dustG.AddParticle(gunPos, gunNormal + flightPath);
                            openSmoke.AddParticle(gunPos, gunNormal + flightPath);
                        }
                        else
                        {
                            // A hit on ID 2 puts the impact point on the terrain surface and
                            // resumes or starts the loop cue instead of playing a single hit.
                            gunPos.Y = heightMapInfo.GetHeight(gunPos);
                            emitter.Position = gunPos;
                            bullets.SetVariable("Pitch", random.Next(4) - 2);
                            bullets.Apply3D(listener, emitter);
                            if (bullets.IsPaused)
                                bullets.Resume();
                            else if (!bullets.IsPlaying)
                            {
                                bullets.Play();
                            }
                            openSmoke.AddParticle(gunPos + .5f * Orientation.Left,
                               gunNormal * 2 + flightPath);
                            openSmoke.AddParticle(gunPos + .5f * Orientation.Right,
                               gunNormal * 2 + flightPath);
                            openfire.AddParticle(gunPos + .5f * Orientation.Left,
                               gunNormal * 2 + flightPath);
                            openfire.AddParticle(gunPos + .5f * Orientation.Right,
                               gunNormal * 2 + flightPath);
                            dustG.AddParticle(gunPos + .5f * Orientation.Right, gunNormal * 2 + flightPath);
                        }
                    }
                    // The firing cue and muzzle flashes play on every odd call, hit or miss. They
                    // sit 2.25 left and right, 0.35 down and 3 forward of the ray start, and the
                    // flashes inherit the unit's velocity.
                    gunFire = OurContent.soundBank.GetCue("Fire_PM42");
                    emitter.Position = gunRay;
                    gunFire.Apply3D(listener, emitter);
                    gunFire.Play();
                    openfire.AddParticle(gunRay + Orientation.Down * .35f + 2.25f * Orientation.Left + 3 * Orientation.Forward, flightPath + Velocity);
                    openfire.AddParticle(gunRay + Orientation.Down * .35f + 2.25f * Orientation.Right + 3 * Orientation.Forward, flightPath + Velocity);
                    openSmoke.AddParticle(gunRay + Orientation.Down * .35f + 2.25f * Orientation.Left + 3 * Orientation.Forward, Vector3.Zero);
                    openSmoke.AddParticle(gunRay + Orientation.Down * .35f + 2.25f * Orientation.Right + 3 * Orientation.Forward, Vector3.Zero);
                }
                catch { }
                // autoGun is cleared after every odd call that reaches this point, so each burst
                // needs turretAquire to arm it again.
                autoGun = false;
            }
        }
    }
}
