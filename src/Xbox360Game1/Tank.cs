/*
 * Controls and draws one ground unit on a heightmap terrain. It picks targets, turns the turret
 * and cannon toward them, steers by team orders, traces machine-gun fire with JigLibX, takes
 * damage and pickups from collisions, and draws the hull, the tread models and the track marks.
 * Load must run once after construction, with Controller, SunDirection and tankID already set.
 * Update2 runs UpdateTank, which calls AttackTarget, turretAquire, controlTank, drawLinks, Sounds
 * and followColumn in that order. Timer callbacks such as UpdateStates change the same fields
 * between frames. State is shared through tankOverallStatus and the ourGameObjects list, which
 * collision IDs index by ID % 100.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using Innovation;
using JigLibX.Geometry;
using JigLibX.Collision;
#endregion

namespace Xbox360Game1
{
    /// <summary>
    /// This class draws and controls a tank model.  To use this class you must give it
    /// a model that has already been loaded by the Content Pipeline.
    /// </summary>
    public class Tank : GameObject
    {
        // Create the custom vertex type for the tank tracks that uses a normal map 
        // for determining the surface light interaction.  
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct VertPosTexNormTan : IVertexType
        {
            /// <summary>
            /// Field order must match the VertexDeclaration offsets below. Position takes 12 bytes
            /// at offset 0, TexCoords 8 bytes at 12, Normal starts at 20, Tangent at 32 and
            /// Binormal at 44, ending at 56. DrawUserPrimitives copies these structs in sequential
            /// layout, so reordering fields without moving the offsets would hand the shader the
            /// wrong data.
            /// </summary>
            public Vector3 Position;
            public Vector2 TexCoords;
            public Vector3 Normal;
            public Vector3 Tangent;
            public Vector3 Binormal;
            /// <summary>
            /// Fourteen floats of 4 bytes each: (3+2+3+3+3)*4 = 56. This is the same stride at
            /// which the last element ends (offset 44 plus 12).
            /// </summary>
            public static readonly int SizeInBytes = (3 + 2 + 3 + 3 + 3) * 4;
            /// <summary>
            /// One declaration is shared by every vertex of this type. The explicit IVertexType
            /// property below returns it, so DrawUserPrimitives can learn the layout from the type
            /// alone.
            /// </summary>
            public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
            (
                    new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                    new VertexElement(12, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                    new VertexElement(20, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
                    new VertexElement(32, VertexElementFormat.Vector3, VertexElementUsage.Tangent, 0),
                    new VertexElement(44, VertexElementFormat.Vector3, VertexElementUsage.Binormal, 0)
            );

            /// <summary>
            /// The parameters shadow the fields, so each assignment needs this. The track-mark code
            /// passes zero normal and binormal vectors, with Vector3.Up as the tangent.
            /// </summary>
            public VertPosTexNormTan(Vector3 Position, Vector2 TexCoords, Vector3 Normal, Vector3 Tangent, Vector3 Binormal)
            {
                this.Position = Position;
                this.TexCoords = TexCoords;
                this.Normal = Normal;
                this.Tangent = Tangent;
                this.Binormal = Binormal;
            }

            /// <summary>
            /// Explicit interface implementation, so the static field and the interface property
            /// can share the name VertexDeclaration.
            /// </summary>
            VertexDeclaration IVertexType.VertexDeclaration
            {
                get { return VertexDeclaration; }
            }
        }

        /// <summary>
        /// Scales model-space offsets into world units; for example (0, 25, -25) becomes (0, 1.25,
        /// -1.25). It is also the lerp rate that decays collisionCount and the lift of track marks
        /// above the terrain, and sizeOfTank returns it.
        /// </summary>
        private const float worldScale = 0.05f;
        /// <summary>
        /// These five offsets are placed into the 3x3 theCamera table by the constructor. This
        /// class only stores them there for readers of the public array.
        /// </summary>
        private readonly Vector3 CameraPositionOffsetConstant1 = new Vector3(0, 2f, -5);
        private readonly Vector3 CameraPositionOffsetConstant2 = new Vector3(0, 1.65f, -0);
        private readonly Vector3 CameraPositionOffsetConstant3 = new Vector3(0, 0.45f, 2.3f);
        private readonly Vector3 CameraPositionOffsetConstant4 = new Vector3(-0.03f, 1.2f, 1.6f);
        private readonly Vector3 CameraPositionOffsetConstant5 = new Vector3(0, .15f, 3);
        /// <summary>
        /// Filled in the constructor. Column 1 holds the same offset in all three rows.
        /// </summary>
        public Vector3[,] theCamera = new Vector3[3, 3];
        /// <summary>
        /// Added to the rear wheel offsets in leftWheel and rightWheel. CreateDust sets its Z to a
        /// random value between 0.1 and 5.1 before each pair of particles, so with the rear offset
        /// of -3 the dust spawns between Z -2.9 and 2.1 along the hull.
        /// </summary>
        private Vector3 dustPosition = new Vector3(0f, -0.25f, 0f);
        // Game Stuff
        const float SphereRadius = 0.6f;
        /// <summary>
        /// Returned by Mass. DrawModel3 also reuses the value 500 as FogStart.
        /// </summary>
        const float tankMass = 500f;

        private float gunLeft = 0;
        private float gunUp = 0;
        /// <summary>
        /// Start of the machine-gun segment, set by fireMachineGun. It is reused as the position of
        /// the muzzle cue and of the flash particles.
        /// </summary>
        private Vector3 gunRay = new Vector3(0, 0, 0);
        /// <summary>
        /// Passed to every SegmentIntersect call in fireMachineGun as the skin filter for the
        /// machine-gun ray.
        /// </summary>
        private ImmovableSkinPredicate gunPred = new ImmovableSkinPredicate();

        /// <summary>
        /// Wheel angles in radians, one per side. controlTank adds a twentieth of the matching side
        /// speed on each visible frame, and drawLinks turns them into Z rotations for the wheel
        /// bones.
        /// </summary>
        private float WheelRotation = 0.0f;
        private float WheelRotation2 = 0.0f;
        /// <summary>
        /// Side speeds per frame: the forward speed along Orientation.Backward, minus the yaw rate
        /// for the first value and plus it for the second. Turning in place therefore drives the
        /// two sides in opposite directions. They also advance the tread frames tankTreadMesh2 and
        /// tankTreadMesh1.
        /// </summary>
        private float wheelRotationValue;
        private float wheelRotationValue2;
        private Random random = new Random();

        public event FireEventHandler fireMainGun;
        /// <summary>
        /// notifyActive reports activation changes: joining a side through conversion, and
        /// destruction. warning shows pickup and radiation messages with an optional icon. newUnit
        /// announces a converted unit.
        /// </summary>
        public event Activation notifyActive;
        public event Warning warning;
        public event NotifyNewUnit newUnit;

        /// <summary>
        /// Working wheel points in world space. currenttankPosition rebuilds them from the Iw
        /// offsets and snaps their Y to the terrain. controlTank rebuilds them from the smoothed
        /// Position2 and Orientation2, lowered by SphereRadius. animate and drawLinks sample the
        /// terrain between them.
        /// </summary>
        private Vector3 wfl = Vector3.Zero;
        private Vector3 wfr = Vector3.Zero;
        private Vector3 wbl = Vector3.Zero;
        private Vector3 wbr = Vector3.Zero;
        /// <summary>
        /// theFrictionZ scales the random velocity share of the mud particles thrown by a boulder
        /// hit.
        /// </summary>
        const float theFrictionZ = 0.001f;
        const float theFrictionX = 0.002f;
        /// <summary>
        /// Ten tread models, t0 through t9, are loaded. tankTreadMesh1 and tankTreadMesh2 wrap
        /// within [0, 9], so their integer part always indexes this array.
        /// </summary>
        const int numTreads = 10;
        /// <summary>
        /// Number of fire-emitter points generated in UpdateStates when the unit is destroyed.
        /// </summary>
        const int numExplosionParticles = 20;
        const int numExplosionSmokeParticles = 10;

        ContentManager content;           // Content pipeline

        /// <summary>
        /// Shared list received by reference in the constructor. Every target, lead and collider
        /// index in this class points into it, so its order must stay stable while units refer to
        /// each other by index.
        /// </summary>
        List<GameObject> ourGameObjects;

        Model tankModel;
        Model sixlinks;
        Model[] treads;

        ModelBone m240Bone;     // M240 Machine gun in front of turret
        ModelBone m2Bone;       // Machine gun on the turret     
        ModelBone turretBone;   // Turret (main controller for M1)
        ModelBone cannonBone;   // Main gun bone

        /// <summary>
        /// Captured once in Load. Every frame, drawLinks rebuilds the turret and gun entries of
        /// tankTransforms from these base matrices, so the rotations do not accumulate from frame
        /// to frame.
        /// </summary>
        Matrix m240Transform;
        Matrix m2Transform;
        Matrix turretTransform;
        Matrix cannonTransform;

        /// <summary>
        /// Scratch array sized from tankModel's bone count in Load. DrawLinks reuses it for each
        /// tread model's absolute bone transforms.
        /// </summary>
        Matrix[] boneTransforms;
        /// <summary>
        /// Per-bone matrices that DrawBump and DrawBump2 use as each mesh's local transform. Load
        /// fills them with the model's absolute transforms, then drawLinks overwrites the turret,
        /// gun and wheel entries every frame.
        /// </summary>
        public Matrix[] tankTransforms;

        // variables associated with local lighting and such
        // 3DRacer Stuff
        private Vector3 sunDirection;

        // Support the game physics

        #region Physics Stuff

        private float gunDist = 0;
        /// <summary>
        /// Outputs of the last machine-gun SegmentIntersect: the hit skin (null on a miss), the
        /// distance, the hit point and the surface normal. gunPos also places the impact cues in
        /// handleCollisionDetection.
        /// </summary>
        private CollisionSkin gunSkin = null;
        private Vector3 gunPos = new Vector3(0, 0, 0);
        private Vector3 gunNormal = new Vector3(0, 0, 0);
        private Segment gunSeg;

        #endregion

        #region DEFINITIONS

        // Vertex Data Stuff
        private List<VertPosTexNormTan> verticesList = new List<VertPosTexNormTan>();
        /// <summary>
        /// Fixed 730-slot copy of verticesList that is passed to DrawUserPrimitives. UpdateStates
        /// trims the list to 708 vertices once it reaches 720 and only then copies it, so the copy
        /// always fits. Slots beyond the list count keep stale data but are not drawn.
        /// </summary>
        private VertPosTexNormTan[] vertices = new VertPosTexNormTan[365 * 2];
        #endregion
        #region Tank Variables

        /// <summary>
        /// Value-type bundle of the AI, weapon, motion and damage state. Because it is a struct,
        /// changes must be written through the full field path, as the properties below do; changes
        /// made to a copied local would be lost.
        /// </summary>
        public struct TankStatus
        {
            /// <summary>
            /// Puts the unit in its pre-activation state: inactive, power off, FireOnSite, with the
            /// nested init methods run. The constructor calls this first and then raises power to
            /// MasterBattery. tankID is not touched here.
            /// </summary>
            public void initTankState(int unitKind)
            {
                theTankState = MachineState.Inactive;
                thePowerState = PowerState.Off;
                theAttackState = AttackState.None;
                theCommandState = CommandState.FireOnSite;
                theWeapons.init();
                theDamage.init();
                theMotion.init(unitKind);
                isVisible = false;
                this.unitKind = unitKind;
                description2 = "";
                description3 = "";
                tankType = "";
                team = 0;
            }

            //----------------------------------------------
            //  String descriptors
            //-----------------------------------------------
            public string description2;
            public string description3;
            public string tankType;

            public bool isVisible;

            //----------------------------------------------
            //  State variables
            //-----------------------------------------------
            public MachineState theTankState;
            public PowerState thePowerState;

            public AttackState theAttackState;
            public CommandState theCommandState;

            //-------------------------------------------------
            //  Power and drive variables
            //-------------------------------------------------
            public MoveStatus theMotion;
            //-------------------------------------------------
            //  Damage and Durability variables
            //-------------------------------------------------
            public DamageStatus theDamage;
            //-------------------------------------------------
            //  Weapons variables
            //-------------------------------------------------
            public WeaponsStatus theWeapons;
            /// <summary>
            /// 0 routes the MoveStatus impulses to tankController, and any other value routes them
            /// to heloController. UpdateStates also lets autofire take targets whose unitKind is
            /// above 0.
            /// </summary>
            public int unitKind;
            /// <summary>
            /// Also selects the camouflage texture in Load, so it must be set before Load. A
            /// converted unit takes a new tankID one above a teammate's.
            /// </summary>
            public int tankID;
            /// <summary>
            /// Objects with team 0 take the theBullet paths in AttackTarget and fireMachineGun
            /// instead of the damage paths. Specific team numbers change stats in powerUp.
            /// </summary>
            public int team;
        }

        public struct DamageStatus
        {
            /// <summary>
            /// damageRepairValue is 0.0625/4 = 0.015625. particlesT subtracts twice that from
            /// damageLevel on each tick. UpdateStates subtracts a quarter of it from damageTotal on
            /// each tick while repair is active. armor multiplies incoming cannon damage, so 0.5
            /// halves it, and firePower multiplies the damage this unit deals.
            /// </summary>
            public void init()
            {
                theParticlesState = ParticleState.None;
                theDamageRepairSystemState = MachineState.Inactive;
                damageRepairValue = .0625f / 4f;
                damageLevel = 0.0f;
                damageTotal = 0.0f;
                armor = 0.5f;
                firePower = 1.0f;
            }

            //----------------------------------------------
            //  State variables
            //-----------------------------------------------
            public ParticleState theParticlesState;
            public MachineState theDamageRepairSystemState;

            //----------------------------------------------
            //  State variable values
            //-----------------------------------------------
            public float damageRepairValue;
            /// <summary>
            /// damageLevel drives smoke and fire and is capped at 4 by particlesT. damageTotal is
            /// the lasting damage, and UpdateStates destroys the unit once it reaches 3.
            /// </summary>
            public float damageLevel;
            public float damageTotal;
            public float armor;
            
            public float firePower;
        }

        //-------------------------------------------------
        //  Power and drive variables
        //-------------------------------------------------
        public struct MoveStatus
        {
            /// <summary>
            /// Sets the drive train active at full throttle under AutoDrive and clears closestTank
            /// to -1. The controller references are left as they are, so a controller assigned
            /// earlier survives this call.
            /// </summary>
            public void init(int unitKind)
            {
                theDriveTrainState = MachineState.Active;
                theDestinationState = MobileState.None;
                theThrottleState = ThrottleState.Full;
                theControl.initialDestinationState = MobileState.None;
                theOrders = DriverOrders.AutoDrive;
                theControl.closestTank = -1;
                this.unitKind = unitKind;
            }

            //----------------------------------------------
            //  State variable values
            //-----------------------------------------------
            public struct ControlStatus
            {
                public MobileState initialDestinationState;
                public Vector3 initialPosition;
                /// <summary>
                /// Written each frame by controlTank with this unit's own position. Followers steer
                /// toward the followPoint of their leader.
                /// </summary>
                public Vector3 followPoint;
                /// <summary>
                /// Index in ourGameObjects of the unit this one follows, or -1 for none. When the
                /// leader goes inactive, followColumn moves this value one step up the chain.
                /// </summary>
                public int leadIndex;
                /// <summary>
                /// -1 means no unit is crowding this one. Otherwise followColumn steers with
                /// destination2 around that unit until the controller reports tooClose false.
                /// </summary>
                public int closestTank;
            }

            /// <summary>
            /// Routes to tankController when unitKind is 0 and to heloController otherwise. The
            /// other controller is not touched.
            /// </summary>
            public Vector3 impulseVelocity
            {
                set
                {
                    if (unitKind == 0)
                    {
                        tankController.impulseVelocity = value;
                    }
                    else
                    {
                        heloController.impulseVelocity = value;
                    }
                }
                get
                {
                    if (unitKind == 0)
                    {
                        return tankController.impulseVelocity;
                    }
                    else
                    {
                        return heloController.impulseVelocity;
                    }
                }
            }

            /// <summary>
            /// Same routing by unitKind as impulseVelocity.
            /// </summary>
            public Vector3 impulsePosition
            {
                set
                {
                    if (unitKind == 0)
                    {
                        tankController.impulsePosition = value;
                    }
                    else
                    {
                        heloController.impulsePosition = value;
                    }
                }
                get
                {
                    if (unitKind == 0)
                    {
                        return tankController.impulsePosition;
                    }
                    else
                    {
                        return heloController.impulsePosition;
                    }
                }
            }

            public MachineState theDriveTrainState;
            public ThrottleState theThrottleState;
            public MobileState theDestinationState;
            public DriverOrders theOrders;
            public ControlStatus theControl;

            public int unitKind;
            public ObjectController tankController;
            public HeloController heloController;

        }

        //-------------------------------------------------
        //  Weapons variables
        //-------------------------------------------------
        public struct WeaponsStatus
        {
            /// <summary>
            /// Only theMainGun is set up here. allTargets starts as [-1], so targetAssigned reads
            /// -1 until a real target is stored, and UpdateStates removes a leading -1 when it
            /// finds one.
            /// </summary>
            public void init()
            {
                // Defaults
                theMainGun.theWeaponsMachineState = MachineState.Active;
                theMainGun.theWeaponsState = WeaponsState.None;
                theMainGun.theTargetState = TargetState.None;
                theMainGun.theOrders = GunnerOrders.Autofire;
                theMainGun.allTargets = new List<int>();
                theMainGun.allTargets.Add(-1);
                theMainGun.targetPosition = Vector3.Zero;
                // Rest aim point in hull space: 25 units along Vector3.Backward and 0.65 up. When
                // the gun stands down, turretAquire adds this vector, rotated by Orientation, to
                // Position.
                theMainGun.restVector = Vector3.Backward * 25 + 0.65f * Vector3.Up;
                theMainGun.aimVector = Vector3.Backward;
                theMainGun.amunition = 50;
                theMainGun.targetClosest = -1;
                theMainGun.targetSecondaryClosest = -1;
                theMainGun.targetAssigned = -1;
                theMainGun.targetAttacking = -1;
                theMainGun.targetLockCount = 0;
                theMainGun.targetLocked = false;
                theMainGun.canThisTankFire = true;
                theMissiles = 0;
            }

            //----------------------------------------------
            //  State variables
            //-----------------------------------------------
            public struct GunStatus
            {
                public MachineState theWeaponsMachineState;
                public WeaponsState theWeaponsState;

                public TargetState theTargetState;
                public GunnerOrders theOrders;
                public List<int> allTargets;
                //----------------------------------------------
                //  State variable values
                //-----------------------------------------------
                public Vector3 targetPosition;
                public Vector3 restVector;
                public Vector3 aimVector;
                public int amunition;
                public int targetClosest;
                public int targetSecondaryClosest;
                public int targetAttacking;
                public int targetLockCount;
                public bool targetLocked;
                public bool canThisTankFire;

                /// <summary>
                /// Element 0 of allTargets doubles as the assigned target. Reading an empty list
                /// gives -1. Writing to an empty list appends, so writing -1 to an empty list
                /// leaves [-1].
                /// </summary>
                public int targetAssigned
                {
                    get
                    {
                        if (allTargets.Count == 0)
                            return -1;
                        else
                            return allTargets[0];
                    }
                    set
                    {
                        if (allTargets.Count > 0)
                            allTargets[0] = value;
                        else
                            allTargets.Add(value);
                    }
                }
            }

            public GunStatus theMainGun, theM2, theM240;
            public int theMissiles;
        }

        #endregion

        #region Tank Fields
        /// <summary>
        /// This and the following controller-backed properties dereference tankController directly,
        /// so they throw if Controller has not been assigned.
        /// </summary>
        public float collisionAlert
        {
            get { return tankController.collisionAlert; }
            set { tankController.collisionAlert = value; }
        }

        public float collisionDetect
        {
            get { return tankController.collisionDetect; }
            set { tankController.collisionDetect = value; }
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

        /// <summary>
        /// The unit's message log. displayComm appends lines and checks it to skip repeats, and
        /// commT and commT2 clear it.
        /// </summary>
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
        /// Reads and writes the target slot chosen by theTargetState. In state None the getter
        /// returns -1 and the setter changes nothing, so writing -1 while the state is None leaves
        /// every slot as it was.
        /// </summary>
        public int targetIndex
        {
            get
            {
                switch (tankOverallStatus.theWeapons.theMainGun.theTargetState)
                {
                    case TargetState.Secondary:
                        return tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest; 
                    case TargetState.Closest:
                        return tankOverallStatus.theWeapons.theMainGun.targetClosest;
                    case TargetState.Attacking:
                        return tankOverallStatus.theWeapons.theMainGun.targetAttacking;
                    case TargetState.Assigned:
                        return tankOverallStatus.theWeapons.theMainGun.targetAssigned;
                }
                return -1;
            }
            set
            {
                switch (tankOverallStatus.theWeapons.theMainGun.theTargetState)
                {
                    case TargetState.Secondary:
                        tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest = value;
                        break;
                    case TargetState.Closest:
                        tankOverallStatus.theWeapons.theMainGun.targetClosest = value;
                        break;
                    case TargetState.Attacking:
                        tankOverallStatus.theWeapons.theMainGun.targetAttacking = value;
                        break;
                    case TargetState.Assigned:
                        tankOverallStatus.theWeapons.theMainGun.targetAssigned = value;
                        break;
                }
            }
        }

        public int targetLockCount
        {
            set { tankOverallStatus.theWeapons.theMainGun.targetLockCount = value; }
            get { return tankOverallStatus.theWeapons.theMainGun.targetLockCount; }
        }

        public bool targetLocked
        {
            set { tankOverallStatus.theWeapons.theMainGun.targetLocked = value; }
            get { return tankOverallStatus.theWeapons.theMainGun.targetLocked; }
        }

        /// <summary>
        /// UpdateStates sets this when the manual trigger or the autofire conditions hold, and
        /// fireMachineGun clears it. fireGun is the manual trigger. autoGun is armed by
        /// turretAquire when alignment is reached under Autofire with a locked-on target.
        /// </summary>
        public bool clearToFire = false;
        public bool fireGun = false;
        public bool autoGun = false;
        /// <summary>
        /// The destination state saved when the driver switches to FreeDrive. It is restored on
        /// leaving FreeDrive, with Patrol used when it was None.
        /// </summary>
        private MobileState saveMobileState = MobileState.None;

        public ObjectController Controller
        {
            get { return tankOverallStatus.theMotion.tankController; }
            set { tankOverallStatus.theMotion.tankController = value; }
        }

        private ObjectController tankController
        {
            get { return tankOverallStatus.theMotion.tankController; }
            set { tankOverallStatus.theMotion.tankController = value; }
        }

        /// <summary>
        /// Aliases of the XRotation, YRotation and ZRotation fields. currenttankPosition sets X and
        /// Z from the terrain, and controlTank sets Y for the controlled unit.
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

        /// <summary>
        /// Returns worldScale, 0.05. RandomPointOnCircle multiplies it by 50, giving its radius of
        /// 2.5.
        /// </summary>
        public float sizeOfTank
        {
            get { return worldScale; }
        }

        /// <summary>
        /// This is an offset from Position, not a world point: the rear wheel offset plus
        /// dustPosition, rotated by Orientation. CreateDust adds Position itself.
        /// </summary>
        public Vector3 leftWheel
        {
            get { return Vector3.Transform(Iwbl + dustPosition, Orientation); }
        }

        public Vector3 rightWheel
        {
            get { return Vector3.Transform(Iwbr + dustPosition, Orientation); }
        }

        public float Mass
        {
            get { return tankMass; }
        }

        public Vector3 SunDirection
        {
            get { return sunDirection; }
            set { sunDirection = value; }
        }

        /// <summary>
        /// Turret yaw is stored as theTurret.PositionVector.Y and cannon pitch as
        /// theCannon.PositionVector.X. The Acceleration properties below set the matching
        /// AccelerationVector component.
        /// </summary>
        public float TurretRotation
        {
            get { return theTurret.PositionVector.Y; }
            set { theTurret.PositionVector.Y = value; }
        }

        public float GunLEft
        {
            get { return gunLeft; }
            set { gunLeft = value; }
        }

        public float GunUp
        {
            get { return gunUp; }
            set { gunUp = value; }
        }

        public bool isUserControl = false;

        public float TurretRotationAcceleration
        {
            get { return theTurret.AccelerationVector.Y; }
            set { theTurret.AccelerationVector.Y = value; }
        }

        /// <summary>
        /// The setter writes the turret angle itself and sets isUserControl. While isUserControl is
        /// true, turretAquire holds callsSinceUserControl at 1 and applies no automatic turret or
        /// cannon acceleration.
        /// </summary>
        public float UserTurretRotationAcceleration
        {
            get { return theTurret.PositionVector.Y; }
            set
            {
                theTurret.PositionVector.Y = value;
                isUserControl = true;
            }
        }

        public float CannonRotation
        {
            get { return theCannon.PositionVector.X; }
            set { theCannon.PositionVector.X = value; }
        }

        public float CannonRotationAcceleration
        {
            get { return theCannon.AccelerationVector.X; }
            set { theCannon.AccelerationVector.X = value; }
        }

        /// <summary>
        /// Writes the cannon angle directly and sets isUserControl, with the same effect on
        /// automatic aiming as the turret version.
        /// </summary>
        public float UserCannonRotationAcceleration
        {
            get { return theCannon.PositionVector.X; }
            set
            {
                theCannon.PositionVector.X = value;
                isUserControl = true;
            }
        }

        public float HatchRotation
        {
            get { return hatchRotationValue; }
            set { hatchRotationValue = value; }
        }

        /// <summary>
        /// Reset to -1 by commT_t when the message window times out.
        /// </summary>
        public int commandTarget = -1;
        #endregion

        #region TANK_DECLARATIONS
        // Sound stuff
        Cue tankSound;
        /// <summary>
        /// Cue instances from the sound bank. Before replaying, powerUp, Sounds and the fire code
        /// fetch new cues with GetCue rather than restarting cues that have already played.
        /// </summary>
        Cue engineSound;
        Cue turretSound;
        Cue cannonSound;

        Cue engineRunning;
        Cue engineStart;
        Cue gunFire;
        Cue gunHit;
        Cue bullets = null;

        /// <summary>
        /// Translation built in drawLinks from the smoothed Position2. DrawBump and DrawBump2 apply
        /// it last, so the hull is drawn at the smoothed position.
        /// </summary>
        Matrix tankPositionM;
        /// <summary>
        /// Factors to optimize tank rotation, tilt turret and cannon
        /// </summary>
        public Matrix treadPosition1;
        public Matrix treadPosition2;

        /// <summary>
        /// All timers are created by Timer2.TimerGet in Load and disabled in Unload. fireT is the
        /// cannon reload, afterFireT the reload-sound delay and ignitionT the engine-start rocking.
        /// collisionT runs the hit flash, and gunTimeout stands the gun down after a target is
        /// lost. commT and commT2 control the messages, particlesT emits damage smoke and
        /// UpdateStatesT runs the periodic state tick.
        /// </summary>
        public Timer3 afterFireT;
        public Timer3 fireT;
        private Timer3 ignitionT;
        private Timer3 collisionT;
        private Timer3 gunTimeout;
        private Timer3 commT;
        public Timer3 commT2;
        private Timer3 particlesT;
        private Timer3 UpdateStatesT;

        Matrix rotX3;

        /// <summary>
        /// The values AttackTarget last planned for. A change in any of them triggers the
        /// re-planning block, so powerUp resets them to force one pass.
        /// </summary>
        int oldTargetIndex = -1;
        TargetState oldTargetState = TargetState.None;
        bool oldIsTargetVisible = false;
        /// <summary>
        /// Set on every AttackTarget call by the line-of-sight tests. It is forced false for
        /// targets more than 1 unit below waterHeight when isWater is set. Autofire in UpdateStates
        /// needs it true.
        /// </summary>
        public bool isTargetVisible = true;

        public Motion theTurret;
        public Motion theCannon;

        public Vector3 turretPosition;
        public Vector3 cannonPosition;
        public Vector3 cannonLength;
        public float hatchRotationValue;
        public float tankTemp;

        Model sphere;

        /// <summary>
        /// Number of lines appended to description2 since the last clear. commT_t and the team
        /// command broadcasts reset it.
        /// </summary>
        public int numTexts = 0;

        public Vector3 currentBodyPosition = Vector3.Zero;
        public Vector3 oldBodyPosition = Vector3.Zero;

        int oldOrderIndex = 0;

        int callsSinceUserControl = 0;


        /// <summary>
        /// When isWater is set, a unit below waterHeight emits no dust or smoke and gets no fire
        /// emitter. Targets more than 1 unit below waterHeight count as not visible.
        /// </summary>
        public float waterHeight = 0;
        public bool isWater = false;

        public int[] tankOrders = new int[3];

        /// <summary>
        /// Range limit for the line-of-sight tests: targets farther than 150 are never visible. It
        /// is also the base for pursuit radii; for example, Persue picks points within 0.15*150 =
        /// 22.5 of the target.
        /// </summary>
        public float maxAttackDistance = 150;
        /// <summary>
        /// None of these particle systems are created in this class. The dust, smoke, explosion and
        /// gunfire methods call AddParticle on them directly, so they must be assigned before
        /// updates begin.
        /// </summary>
        public ParticleSystem dustG;
        public ParticleSystem mudG;
        public ParticleSystem smokePlumeParticles;
        public ParticleSystem fireParticles;
        public ParticleSystem explosionParticles;
        public ParticleSystem explosionSmokeParticles;

        public ParticleSystem openfire;
        public ParticleSystem openSmoke;
        public ParticleSystem powderG;

        /// <summary>
        /// Burning effect that UpdateStates creates on destruction and adds to game.Components.
        /// particlesT removes it once damageLevel falls below 2, and Unload removes and disposes
        /// it.
        /// </summary>
        public FireEmitterBase fireEffect = null;

        public Texture2D m1Texture;
        Texture2D trackTexture;
        Texture2D bumpTankTexture;
        Texture2D treadTexture;
        Texture2D warnTexture;
        Texture2D warnTexture2;
        Texture2D brick;
        #endregion
        #region Effects

        /// <summary>
        /// Received from the constructor and used by the hull meshes. Load sets its bump map and
        /// light parameters, and every draw method writes vecLightPos2 and LightColor to it for the
        /// hit flash.
        /// </summary>
        public Effect bumpmapEffect;
        Effect bumpmapEffect2;
        Effect trackEffect;
        #endregion

        #region Tank Input Fields

        /// <summary>
        /// Euler angles that currenttankPosition passes to CreateFromYawPitchRoll: Y as yaw, X as
        /// pitch and Z as roll.
        /// </summary>
        public float XRotation;
        public float YRotation;
        public float ZRotation;

        /// <summary>
        /// Midpoint of the Iwbl to Iwfr diagonal, computed in Load. UpdatePosition subtracts it,
        /// rotated, from the physics body position to place the drawn model.
        /// </summary>
        public Vector3 theCenter;
        /// <summary>
        /// Hull axes with Y removed, used by controlTank to derive the yaw.
        /// </summary>
        Vector3 flatBackward;
        Vector3 flatRight;

        // Wheel positions relative to the tank
        Vector3 Iwbr;
        /// <summary>
        /// Set in Load: one pair at Z -3 and the other at Z 0.63, each at X ±1.08. The Z gap of
        /// 3.63 and the X gap of 2.16 are the run lengths in the slope angles of
        /// currenttankPosition.
        /// </summary>
        Vector3 Iwbl;
        Vector3 Iwfr;
        Vector3 Iwfl;

        /// <summary>
        /// Depth of each rear wheel point below the terrain, computed as terrain height minus point
        /// height. currenttankPosition takes the pitch from the side with the smaller depth.
        /// </summary>
        float rightDepth;
        float leftDepth;
        float Xrot2;
        float Zrot2;
        /// <summary>
        /// currenttankPosition stores the terrain height here. controlTank overwrites it with 0.25
        /// before UpdatePosition, which uses it to lift the model along the hull's up axis.
        /// </summary>
        float currentSurface;

        // Draw Stuff

        Matrix[,] linksArray = new Matrix[18, 2];
        /// <summary>
        /// Scales by 0.15/20 = 0.0075, then turns a quarter turn about X and a half turn about Y.
        /// This is applied first to every tread and link model.
        /// </summary>
        Matrix treadTransform = Matrix.CreateScale(.15f / 20) * Matrix.CreateRotationX(MathHelper.Pi / 2) * Matrix.CreateRotationY(MathHelper.Pi);

        // By this digit one can tell which row the transform matrix will be placed
        ModelBone[,] wheelBone;
        /// <summary>
        /// Absolute transforms of bones Lw0, Lw8, Rw0 and Rw8, captured once in Load.
        /// </summary>
        ModelBone lbwBone;
        ModelBone lsw8Bone;
        ModelBone rbwBone;
        ModelBone rsw8Bone;

        /// <summary>
        /// Bone indices of the seven road wheels per side, Lw in column 0 and Rw in column 1.
        /// drawLinks writes tankTransforms through them without looking up names each frame.
        /// </summary>
        int[,] wheelMatrix;
        Matrix lbw, lsw8, rbw, rsw8;

        /// <summary>
        /// Working values of turretAquire, kept as fields between calls.
        /// </summary>
        Vector3 targetDirection;
        Vector3 targetCorrect;
        float targetLeftAngle;
        float targetDownAngle;
        Vector3 gunVector;
        Vector3 bulletSpot;

        Matrix wheelRotationMatrix;
        Matrix wheelRotationMatrix2;

        Matrix turretRotation;
        Matrix cannonRotation;

        /// <summary>
        /// Side offsets of the two track runs: X -1.075 for apos2 and 1.125 for apos3, both at Y
        /// -3.15 and Z -2.6 after scaling by 0.05.
        /// </summary>
        Vector3 apos2 = new Vector3(-21.5f, -63, -52) * .05f;
        Vector3 apos3 = new Vector3(22.5f, -63f, -52) * .05f;

        /// <summary>
        /// m1Offset is (0, 2.3, 0) and turretoffset is (0.1, 0, 0) after scaling. m2offset is left
        /// unscaled.
        /// </summary>
        Vector3 m1Offset = new Vector3(0f, 46f, 0f) * .05f;
        Vector3 turretoffset = new Vector3(2f, 0f, 0f) * .05f;
        Vector3 m2offset = new Vector3(-26.5f, 19f, -6.5f);
        Vector3 carewm1offset;

        /// <summary>
        /// Frame selectors for the tread animation, kept within [0, 9] by the wrap in controlTank.
        /// Draw2 uses treads[(int)value], and animate shifts the links by value/80.
        /// </summary>
        float tankTreadMesh1 = 0;
        float tankTreadMesh2 = 0;

        public float oldTurretRotation = 0;

        Vector3 wheelVectorLeft;
        Vector3 wheelVectorRight;
        Vector3 linkOffset;
        Vector3 heightOffset;

        /// <summary>
        /// Terrain-following lifts, clamped to [-0.05, 0.4]. animate and drawLinks reuse these
        /// fields as scratch space.
        /// </summary>
        float multiplierLeft = 0;
        float multiplierRight = 0;
        float treadHeightLeft = 0;
        float treadHeightRight = 0;

        Vector3 multLeft;
        Vector3 multRight;

        /// <summary>
        /// Squared camera distance, computed by controlTank. notVisible skips the wheel updates,
        /// drawLinks and most of Draw2.
        /// </summary>
        float farDist = 0;
        bool notVisible = false;

        #endregion

        #region Collision Stuff

        /// <summary>
        /// State of the hit-flash animation run by collisionT_Elapsed and started by
        /// collisionTimerStart.
        /// </summary>
        int collisionTime = 10;
        int collisionElapsed = 0;
        bool collisionReverse = false;
        Vector3 collisionVector = Vector3.Zero;

        /// <summary>
        /// Sign of the next ignition impulse. It flips after each ignitionT tick, so the hull rocks
        /// from side to side.
        /// </summary>
        int randomImpulse = 1;
        /// <summary>
        /// Counts contacts with skin IDs of 100 and up outside the 400s. It decays by 5% per
        /// controlTank call, and above 50 it triggers a steering flip.
        /// </summary>
        float collisionCount = 0f;
        /// <summary>
        /// Counts steering flips. The second flip clears the destination and resets this count.
        /// </summary>
        float collisionReset = 0f;
        public int enemyHits = 0;
        public int friendlyHits = 0;

        /// <summary>
        /// Stuck detection in UpdateStates compares the position with oldTankPosition every 26
        /// ticks.
        /// </summary>
        int positionCounter = 0;
        Vector3 oldTankPosition = Vector3.Zero;

        /// <summary>
        /// Last track-mark point on each side, and the sideways vector used to close each quad.
        /// </summary>
        Vector3 oldTrackPosition = Vector3.Zero;
        Vector3 newTrackPosition = Vector3.Zero;
        Vector3 oldTrackOrientation = Vector3.Zero;

        Vector3 oldTrackPosition2 = Vector3.Zero;
        Vector3 newTrackPosition2 = Vector3.Zero;
        Vector3 oldTrackOrientation2 = Vector3.Zero;

        /// <summary>
        /// Latch so the radiation warning is shown once per approach. It clears when the toxic
        /// target is 50 units or more away.
        /// </summary>
        bool radiationWarning = false;
        public Color menuAlpha = new Color(new Vector4(Color.White.ToVector3(), 1));
        public Color menuAlpha2 = new Color(new Vector4(Color.White.ToVector3(), 32));

        /// <summary>
        /// Counts contacts with skins in the 400s. Above 30 it triggers the same steering flip as
        /// collisionCount.
        /// </summary>
        int tankCollision = 0;
        bool bulletAlive = true;

        /// <summary>
        /// Rumble strengths, 0 to 2 from the hit direction and up to 10 for cannon hits.
        /// UpdateStates halves them on every tick and passes a tenth to SetVibration.
        /// </summary>
        float leftVib = 0;
        float rightVib = 0;
        #endregion


        /// <summary>
        /// Working values for aiming and the machine-gun ray.
        /// </summary>
        Vector3 flightPath;
        float turret2;
        Vector3 tempI;
        Vector3 tempF;
        /// <summary>
        /// Muzzle position relative to Position, not world space, rotated by Orientation2 and set
        /// by vectorToTarget. trajectory is the point 2.4 units from it along the barrel.
        /// </summary>
        public Vector3 bulletLoc;
        public Vector3 trajectory;

        /// <summary>
        /// The last point RandomPointOnCircle produced, before rotation. UpdateSmoke and the
        /// fire-emitter setup read it directly, so their offsets do not turn with the hull.
        /// </summary>
        Vector3 pointLocation;

        #region Tank Constructor

        /// <summary>
        /// Constructor initializes the 3DRacer model Class
        /// </summary>
        public Tank(int unitKind, Model ourModel, Effect thisEffect, ref List<GameObject> ours, string tankType, Game game, ContentManager cont)
            : base(game)
        {
            // Only references and status are set up here; content, bones and timers wait for Load.
            // Power ends at MasterBattery, the only power state in which handleCollisionDetection
            // lets another side's unit convert this one.
            tankModel = ourModel;
            tankOverallStatus.initTankState(unitKind);
            ourGameObjects = ours;
            content = cont;
            tankOverallStatus.tankType = tankType;
            bumpmapEffect = thisEffect;
            tankOverallStatus.thePowerState = PowerState.MasterBattery;

            // Rows are the first index, columns the second. Columns 0 and 2 vary by row, and
            // column 1 repeats one offset.
            theCamera[0, 0] = CameraPositionOffsetConstant3;
            theCamera[1, 0] = CameraPositionOffsetConstant1;
            theCamera[2, 0] = CameraPositionOffsetConstant2;

            theCamera[0, 1] = CameraPositionOffsetConstant2;
            theCamera[1, 1] = CameraPositionOffsetConstant2;
            theCamera[2, 1] = CameraPositionOffsetConstant2;

            theCamera[0, 2] = CameraPositionOffsetConstant5;
            theCamera[1, 2] = CameraPositionOffsetConstant4;
            theCamera[2, 2] = CameraPositionOffsetConstant2;
        }

        #endregion

        #region Tank TANK_LOAD_MODEL

        /// <summary>
        /// This method loads our models and assigns the given effect to every mesh part.
        /// </summary>
        private Model LoadModel(string assetName, out Texture2D[] textures, Effect ourEffect)
        {
            // ContentManager returns its cached instance for a repeated asset name, so assigning
            // ourEffect to every mesh part changes the model for every holder of that asset.
            // textures gets one slot per mesh but is never filled here, so callers receive null
            // entries.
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
        #endregion


        #region Tank Unload
        /// <summary>
        /// Removes the fire emitter from game.Components before disposing it, disables all nine
        /// timers and then drops references. base.Unload runs last.
        /// </summary>
        public override void Unload()
        {
            if (fireEffect != null)
            {
                game.Components.Remove(fireEffect);
                fireEffect.Dispose();
                fireEffect = null;
            }
            // Load must have created the timers. Before Load they are null, and this line throws.
            fireT.Enabled = false;
            ignitionT.Enabled = false;
            collisionT.Enabled = false;
            gunTimeout.Enabled = false;
            commT.Enabled = false;
            commT2.Enabled = false;
            afterFireT.Enabled = false;
            particlesT.Enabled = false;
            UpdateStatesT.Enabled = false;
            tankModel = null;
            
            bumpmapEffect = null;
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

            theTurret = null;
            theCannon = null;

            ourGameObjects = null;

            brick = null;

            treadTexture = null;
            warnTexture = null;
            warnTexture2 = null;
            sixlinks = null;
            tankModel = null;
            trackEffect = null;

            tankSound = null;
            engineSound = null;
            turretSound = null;
            cannonSound = null;

            engineRunning = null;
            engineStart = null;
            gunFire = null;
            gunHit = null;
            bullets = null;
            verticesList = null;
            vertices = null;
            m240Bone = null;
            m2Bone = null;
            turretBone = null;
            cannonBone = null;
            boneTransforms = null;
            tankTransforms = null;
            gunSkin = null;
            gunPred = null;
            random = null;
            afterFireT = null;
            fireT = null;
            ignitionT = null;
            collisionT = null;
            gunTimeout = null;
            commT = null;
            commT2 = null;
            sphere = null;
            m1Texture = null;
            trackTexture = null;
            wheelBone = null;
            lbwBone = null;
            lsw8Bone = null;
            rbwBone = null;
            rsw8Bone = null;
            wheelMatrix = null;
            blowSound = null;
            terrainSound = null;
            game = null;
            listener = null;
            emitter = null;
            heightMapInfo = null;
            camera = null;

            base.Unload();
        }
        #endregion

        #region Initialize Graphics

        /// <summary>
        /// Load your graphics content.  
        /// </summary>
        public void Load(ContentManager content, ref HeightMapInfo heightMap)
        {
            // Create the Motion classes
            theTurret = new Motion(Vector3.Zero, Vector3.Zero, Vector3.Zero, 0f, 0.015f, new Vector3(0f, turretAccelerationValue * .8f, 0f), new Vector3(0f, 0f, 0f));
            // The acceleration arguments are 0.0012*0.8 = 0.00096 about Y for the turret and
            // 0.0012*SphereRadius = 0.00072 about X for the cannon. turretAccelerationValue and
            // cannonAccelerationValue must therefore be set before Load to affect these Motion
            // objects.
            theCannon = new Motion(Vector3.Zero, Vector3.Zero, Vector3.Zero, 0f, 0.00750f, new Vector3(cannonAccelerationValue * SphereRadius, 0f, 0f), new Vector3(0f, 0f, 0f));
            // The controller must already be assigned through Controller, because it is
            // dereferenced here. sunDirection is copied into the effects below, so SunDirection
            // must also be set first.
            tankController.minRange = 15f;
            tankSound = OurContent.soundBank.GetCue("tanks2");
            turretSound = OurContent.soundBank.GetCue("turret");
            cannonSound = OurContent.soundBank.GetCue("cannon");

            engineSound = OurContent.soundBank.GetCue("EngineIdle");
            engineRunning = OurContent.soundBank.GetCue("running");
            engineStart = OurContent.soundBank.GetCue("start");
            gunFire = OurContent.soundBank.GetCue("Fire_PM42");
            gunHit = OurContent.soundBank.GetCue("Fire_PM42");
            bullets = OurContent.soundBank.GetCue("bullets");


            warnTexture = content.Load<Texture2D>(@"Textures\s_2e");
            warnTexture2 = content.Load<Texture2D>(@"Textures\tools");

            // Taken from the engine's service registry. controlTank, fireMachineGun and all the
            // draw methods read it.
            camera = Engine.Services.GetService<Camera>();

            Iwbr = new Vector3(-1.08f, -0f, -3f);
            Iwbl = new Vector3(1.08f, -0f, -3f);
            Iwfr = new Vector3(-1.08f, -0f, 0.63f);
            Iwfl = new Vector3(1.08f, -0f, 0.63f);
            // (1.08, 0, -3) + ((-1.08, 0, 0.63) - (1.08, 0, -3)) * 0.5 = (0, 0, -1.185).
            theCenter = Iwbl + (Iwfr - Iwbl) * .5f;
            heightMapInfo = heightMap;

            // The check comes after the assignment. A missing height map therefore aborts Load
            // with InvalidOperationException after the Motion objects, cues and camera are set,
            // but before any texture, model or timer is created.
            if (heightMapInfo == null)
            {
                string message = "The terrain model did not have a HeightMapInfo " +
                                 "object attached. Are you sure you are using " +
                                 "the TerrainProcessor?";

                throw new InvalidOperationException(message);
            }


            // Texture number from tankID with integer division. 4300 gives 3-2 = 1 (camo1), and
            // 4700 gives 5. Anything outside 1 to 5 uses camo6 and sets damageTotal to -10; tankID
            // 0, for example, gives -40-2 = -42. That -10 holds until powerUp resets damage to 0.
            int t = (tankOverallStatus.tankID - 4000) / 100 - 2;
            if ((t < 1) || (t > 5))
            {
                t = 6;
                tankOverallStatus.theDamage.damageTotal = -10f;
            }
            m1Texture = content.Load<Texture2D>(@"Models\camo" + t);
            bumpTankTexture = content.Load<Texture2D>(  @"Bumpmaps\camoBump");
            // LightColorDirectional is half of tankReflectionColor: (0.7,0.6,0.5,1)*2*0.5 = (0.7,
            // 0.6, 0.5, 1).
            bumpmapEffect.Parameters["xBumpMap"].SetValue(bumpTankTexture);
            bumpmapEffect.Parameters["xLightDirection"].SetValue(sunDirection);
            bumpmapEffect.Parameters["xTexStretch"].SetValue(1.0f);
            bumpmapEffect.Parameters["xTexStretchBump"].SetValue(1.0f);
            bumpmapEffect.Parameters["LightRange"].SetValue(15f);
            bumpmapEffect.Parameters["LightColorDirectional"].SetValue(tankReflectionColor * .5f);
            bumpmapEffect.Parameters["LightColor"].SetValue(tankReflectionColor);
            treadTexture = content.Load<Texture2D>(  @"Models\metal_06");
            trackTexture = content.Load<Texture2D>(  @"Textures\tanktrack");
            brick = content.Load<Texture2D>(  @"Skybox\skyv2");
            // ContentManager returns the cached effect for this asset name, so tanks that share
            // the content manager share this effect and the parameters set on it.
            bumpmapEffect2 = content.Load<Effect>(  @"Effects\Shader");
            bumpmapEffect2.Parameters["xTexture"].SetValue(treadTexture);
            bumpmapEffect2.Parameters["LightColorDirectional"].SetValue(Color.White.ToVector4() * .1f);
            bumpmapEffect2.Parameters["LightColor"].SetValue(Color.White.ToVector4() * .25f);

            // trackEffect receives the negated sun direction, while bumpmapEffect receives
            // sunDirection itself.
            trackEffect = content.Load<Effect>(@"Effects\NormalMapping");
            trackEffect.Parameters["diffuseTexture"].SetValue(trackTexture);
            trackEffect.Parameters["normalTexture"].SetValue(bumpTankTexture);
            trackEffect.Parameters["lightDir"].SetValue(-sunDirection);
            trackEffect.Parameters["ambientColor"].SetValue(Color.White.ToVector4() * .25f);
            trackEffect.Parameters["diffuseColor"].SetValue(Color.White.ToVector4() * .5f);
            trackEffect.Parameters["specularColor"].SetValue(Color.White.ToVector4());
            trackEffect.Parameters["alphaFactor"].SetValue(.25f);
            // Resting values of the hit-flash light. collisionT_Elapsed animates them and restores
            // these values when it finishes.
            vecPos = sunDirection;
            vecColor = tankReflectionColor;
            Texture2D[] empty;
            // empty receives the unfilled texture arrays and is discarded.
            sixlinks = LoadModel("Models\\link", out empty, bumpmapEffect2);

            treads = new Model[numTreads];
            // Loads t0 through t9 with the tread effect. The tread frames cycle through these.
            for (int i = 0; i < numTreads; i++)
            {
                treads[i] = LoadModel("Models\\t" + i, out empty, bumpmapEffect2);
            }

            treads[2] = treads[1];

            // Get the wheel bones
            wheelBone = new ModelBone[7, 2];
            wheelMatrix = new int[7, 2];

            // Absolute bone transforms of the unanimated model. The road-wheel and turret matrices
            // below are read from this snapshot before drawLinks starts overwriting entries.
            tankTransforms = new Matrix[tankModel.Bones.Count];
            tankModel.CopyAbsoluteBoneTransformsTo(tankTransforms);

            // Bones Lw1 to Lw7 and Rw1 to Rw7 must exist in the model, or the name lookup throws
            // and Load stops here.
            for (int i = 0; i < 7; i++)
            {
                wheelBone[i, 0] = tankModel.Bones["Lw" + (i + 1)];
                wheelBone[i, 1] = tankModel.Bones["Rw" + (i + 1)];
                wheelMatrix[i, 0] = tankModel.Bones["Lw" + (i + 1)].Index;
                wheelMatrix[i, 1] = tankModel.Bones["Rw" + (i + 1)].Index;
            }

            lbwBone = tankModel.Bones["Lw0"];
            lsw8Bone = tankModel.Bones["Lw8"];
            rbwBone = tankModel.Bones["Rw0"];
            rsw8Bone = tankModel.Bones["Rw8"];
            m240Bone = tankModel.Bones["M2"];
            m2Bone = tankModel.Bones["M240"];

            lbw = tankTransforms[tankModel.Bones["Lw0"].Index];
            lsw8 = tankTransforms[tankModel.Bones["Lw8"].Index];
            rbw = tankTransforms[tankModel.Bones["Rw0"].Index];
            rsw8 = tankTransforms[tankModel.Bones["Rw8"].Index];

            turretBone = tankModel.Bones["Turret"];
            cannonBone = tankModel.Bones["MainGun"];
            // The turret's absolute transform is shifted back by turretoffset here. drawLinks adds
            // turretoffset again after rotating it by the turret yaw.
            turretTransform = tankTransforms[tankModel.Bones["Turret"].Index] * Matrix.CreateTranslation(-turretoffset);
            m240Transform = Matrix.CreateScale(.001f) * m240Bone.Transform;
            m2Transform = m2Bone.Transform;
            cannonTransform = tankTransforms[tankModel.Bones["MainGun"].Index];

            // Model units times worldScale: (0, 25, -25)*0.05 = (0, 1.25, -1.25). The cannon point
            // is (0, 0, 0.75) and the cannon length (0, 0, 0.25).
            turretPosition = new Vector3(0, 25, -25) * worldScale;
            cannonPosition = new Vector3(0, 0, 15) * worldScale;
            cannonLength = new Vector3(0, 0, 5) * worldScale;
            // Vertical drop of 1.58. drawLinks applies it to the hull translation and Draw2 to the
            // tread model positions.
            heightOffset = new Vector3(0, -1.58f, 0);
            boneTransforms = new Matrix[tankModel.Bones.Count];
            // (0, -1.53, -1.8) + m1Offset (0, 2.3, 0) = (0, 0.77, -1.8), where animate starts the
            // link runs.
            linkOffset = new Vector3(0f, -1.53f, -1.8f) + m1Offset;
            // (0, 33, -25)*0.05 = (0, 1.65, -1.25). Both the hull translation and the muzzle
            // offset in vectorToTarget use it.
            carewm1offset = new Vector3(0, 33, -25) * worldScale;

            // Each timer is created with its interval and then assigned it again. All except
            // particlesT and UpdateStatesT start disabled and are enabled by the events that need
            // them. fireT is the cannon reload.
            fireT = Timer2.TimerGet(1500);
            fireT.Elapsed += new Timer3.ElapsedEventHandler(fireT_Elapsed);
            fireT.Interval = 1500;
            fireT.Enabled = false;

            // 250 is the starting interval. ignitionT_Elapsed shortens it by 50 per tick and does
            // not restore it.
            ignitionT = Timer2.TimerGet(250);
            ignitionT.Elapsed += new Timer3.ElapsedEventHandler(ignitionT_Elapsed);
            ignitionT.Interval = 250;
            ignitionT.Enabled = false;

            // collisionTimerStart replaces this interval with its time argument, which is 16 for
            // cannon hits.
            collisionT = Timer2.TimerGet(25);
            collisionT.Elapsed += new Timer3.ElapsedEventHandler(collisionT_Elapsed);
            collisionT.Interval = 25;
            collisionT.Enabled = false;

            // Enabled when a target is lost from sight; when it elapses the gun stands down.
            // MainGunLock disables it.
            gunTimeout = Timer2.TimerGet(2000);
            gunTimeout.Elapsed += new Timer3.ElapsedEventHandler(gunTimeout_t);
            gunTimeout.Interval = 2000;
            gunTimeout.Enabled = false;

            commT = Timer2.TimerGet(5000);
            commT.Elapsed += new Timer3.ElapsedEventHandler(commT_t);
            commT.Interval = 5000;
            commT.Enabled = false;

            commT2 = Timer2.TimerGet(5000);
            commT2.Elapsed += new Timer3.ElapsedEventHandler(commT2_t);
            commT2.Interval = 5000;
            commT2.Enabled = false;

            afterFireT = Timer2.TimerGet(500);
            afterFireT.Elapsed += new Timer3.ElapsedEventHandler(afterFireT_t);
            afterFireT.Interval = 500;
            afterFireT.Enabled = false;

            particlesT = Timer2.TimerGet(250);
            particlesT.Elapsed += new Timer3.ElapsedEventHandler(particlesT_Elapsed);
            particlesT.Interval = 250;
            particlesT.Enabled = true;

            // The periodic state tick, independent of Update2. It handles damage, destruction,
            // fire clearance, stuck detection, track marks and target ordering from Load onward.
            UpdateStatesT = Timer2.TimerGet(100);
            UpdateStatesT.Elapsed += new Timer3.ElapsedEventHandler(UpdateStates);
            UpdateStatesT.Interval = 100;
            UpdateStatesT.Enabled = true;
        }

        #endregion

        #region Tank Target 
        /// <summary>
        /// Line-of-sight test for units. It fails beyond maxAttackDistance. Otherwise it samples 25
        /// points from 0.5 above this unit toward the target, at fractions 0/25 to 24/25 (the
        /// target point itself is not sampled), and reports hidden if any point lies below the
        /// terrain. Example: for a target 100 units away, points are checked every 4 units up to
        /// 96.
        /// </summary>
        public bool targetVisible(int target)
        {
            Vector3 distance = ourGameObjects[target].Position - Position;

            if (distance.Length() > maxAttackDistance)
            {
                return false;
            }
            bool visible = true;
            for (int i = 0; i < 25; i++)
            {

                if ((Position + .5f * Vector3.Up + distance * i / 25f).Y < heightMapInfo.GetTerrainHeight(Position + .5f * Vector3.Up + distance * (float)i / 25f))
                    visible = false;
            }
            return visible;
        }

        /// <summary>
        /// Same test for objects such as structures. It starts 1 unit up, compares squared lengths,
        /// samples 26 points including the target position, and uses GetTargetHeight, which also
        /// receives the target position, instead of the plain terrain height.
        /// </summary>
        public bool buildingVisible(int target)
        {
            Vector3 distance = ourGameObjects[target].Position - Position;

            if (distance.LengthSquared() > maxAttackDistance * maxAttackDistance)
            {
                return false;
            }
            bool visible = true;
            for (int i = 0; i <= 25; i++)
            {
                if ((Position + Vector3.Up + distance * (float)i / 25f).Y < heightMapInfo.GetTargetHeight(Position + Vector3.Up + distance * (float)i / 25f, ourGameObjects[target].Position))
                    visible = false;
            }
            return visible;
        }

        /// <summary>
        /// Chooses which target slot drives the gun, in priority order: targetSecondaryClosest,
        /// targetClosest, targetAttacking (skipped in Free state), then allTargets[0]. Slots found
        /// dead are set to -1, and the choice falls to the next slot on a later call. When the
        /// choice or its visibility changes, the method re-plans movement and locks the main gun.
        /// An exception, such as a stale index, clears the target and the lock.
        /// </summary>
        public void AttackTarget()
        {
            try
            {
                // The state starts at None on every call, so if every slot is skipped targetIndex
                // reads -1.
                tankOverallStatus.theWeapons.theMainGun.theTargetState = TargetState.None;
                isTargetVisible = true;

                // Each else below pairs with the nearest unmatched if. A slot is considered only
                // when every higher-priority slot holds -1.
                if (tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest == -1)
                    if (tankOverallStatus.theWeapons.theMainGun.targetClosest == -1)
                        if (tankOverallStatus.theWeapons.theMainGun.targetAttacking == -1 || tankOverallStatus.theMotion.theDestinationState == MobileState.Free)
                            if (tankOverallStatus.theWeapons.theMainGun.targetAssigned == -1)
                            {
                                // All four slots are empty, so the unit has no target and the rest
                                // of the method re-plans toward rejoinColumn.
                                isTargetVisible = false;
                            }
                            else if (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetAssigned].tankOverallStatus.team != 0)
                                if (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetAssigned].tankOverallStatus.theTankState == MachineState.Active || ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetAssigned].tankOverallStatus.thePowerState == PowerState.MasterBattery)
                                {
                                    // An assigned target with a nonzero team counts as alive while
                                    // it is Active or at MasterBattery. A team-0 target counts as
                                    // alive while its theBullet is alive.
                                    tankOverallStatus.theWeapons.theMainGun.theTargetState = TargetState.Assigned;
                                    isTargetVisible = buildingVisible(tankOverallStatus.theWeapons.theMainGun.targetAssigned);
                                    // Announces the target only on the change from hidden to
                                    // visible, using the visibility stored at the last re-plan.
                                    if (isTargetVisible && !oldIsTargetVisible)
                                        displayComm("Primary target!");
                                }
                                else
                                {
                                    // Writing -1 puts it in slot 0, and RemoveAt then drops that
                                    // slot, so the next queued target becomes the assigned one.
                                    tankOverallStatus.theWeapons.theMainGun.targetAssigned = -1;
                                    if (tankOverallStatus.theWeapons.theMainGun.allTargets.Count > 0)
                                    {
                                        tankOverallStatus.theWeapons.theMainGun.allTargets.RemoveAt(0);
                                        displayComm("Target destroyed.");
                                    }
                                }
                            else if (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetAssigned].theBullet.alive)
                            {
                                tankOverallStatus.theWeapons.theMainGun.theTargetState = TargetState.Assigned;
                                isTargetVisible = buildingVisible(tankOverallStatus.theWeapons.theMainGun.targetAssigned);
                                if (isTargetVisible && !oldIsTargetVisible)
                                    displayComm("Primary target!");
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
                        else if (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetAttacking].tankOverallStatus.theTankState == MachineState.Active)
                        {
                            // An attacker is followed only while it is Active. When isWater is
                            // set, one more than 1 unit below waterHeight is treated as hidden.
                            tankOverallStatus.theWeapons.theMainGun.theTargetState = TargetState.Attacking;
                            isTargetVisible = targetVisible(tankOverallStatus.theWeapons.theMainGun.targetAttacking);
                            if (isWater && ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetAttacking].Position.Y < waterHeight - 1.0f)
                                isTargetVisible = false;
                        }
                        else
                        {
                            tankOverallStatus.theWeapons.theMainGun.targetAttacking = -1;
                        }
                    else if (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetClosest].tankOverallStatus.theTankState == MachineState.Active || ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetClosest].tankOverallStatus.thePowerState == PowerState.MasterBattery)
                    {
                        // Unlike the other slots, the closest target's visibility is not re-tested
                        // here. It stays true unless the water rule applies.
                        if (!(oldTargetState == TargetState.Closest))
                            displayComm("Enemy target!");
                        tankOverallStatus.theWeapons.theMainGun.theTargetState = TargetState.Closest;
                        if (isWater && ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetClosest].Position.Y < waterHeight - 1.0f)
                            isTargetVisible = false;

                    }
                    else
                    {
                        tankOverallStatus.theWeapons.theMainGun.targetClosest = -1;
                        // Announced each time the closest slot is found dead; the slot is then -1.
                        displayComm("Enemy destroyed.");
                    }
                else
                    if (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest].tankOverallStatus.team != 0)
                        if (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest].tankOverallStatus.theTankState == MachineState.Active)
                        {
                            // A secondary target on this unit's own team leaves the state at None,
                            // so targetIndex reads -1 for this call. A secondary target that is
                            // out of sight is dropped at once.
                            if (!(ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest].tankOverallStatus.team == tankOverallStatus.team))
                            {
                                tankOverallStatus.theWeapons.theMainGun.theTargetState = TargetState.Secondary;
                                isTargetVisible = buildingVisible(tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest);
                                if (!isTargetVisible)
                                    tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest = -1;
                            }
                        }
                        else
                        {
                            tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest = -1;
                        }
                    else
                        if (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest].theBullet.alive)
                        {
                            tankOverallStatus.theWeapons.theMainGun.theTargetState = TargetState.Secondary;
                            isTargetVisible = buildingVisible(tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest);
                            if (!isTargetVisible)
                                tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest = -1;
                        }
                        else
                        {
                            tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest = -1;
                        }

                // Re-plans only on a change: a new target index, state or visibility, or an idle
                // attack state while a target exists. Otherwise the previous orders stay in force.
                if (oldTargetIndex != targetIndex || oldTargetState != tankOverallStatus.theWeapons.theMainGun.theTargetState || oldIsTargetVisible != isTargetVisible || (tankOverallStatus.theAttackState == AttackState.None && targetIndex != -1))
                {
                    // reset tank Attack state if either the target index or the target state has changed
                    tankOverallStatus.theAttackState = AttackState.None;
                    // Losing sight starts gunTimeout. Unless MainGunLock stops it first, the gun
                    // stands down when it elapses.
                    if (!isTargetVisible)
                    {
                        if (!gunTimeout.Enabled)
                            gunTimeout.Enabled = true;
                    }
                    // if there are no targets, rejoin the column and do nothing else
                    if (targetIndex == -1)
                    {
                        // With no target the unit goes back to following or patrolling. The old*
                        // fields are not updated on this path, so this block can run again on the
                        // next call.
                        rejoinColumn();
                        return;
                    }
                    // if there is a target, the tank will attack the target
                    tankOverallStatus.theAttackState = AttackState.Attack;
                    // Movement is left alone in Free state and under the FollowMe command or
                    // state. Otherwise, closest and attacking targets set Persue and secondary
                    // targets set Proceed. The zero destination makes followColumn pick a fresh
                    // random point near the target.
                    if (tankOverallStatus.theMotion.theDestinationState != MobileState.Free && tankOverallStatus.theCommandState != CommandState.FollowMe && tankOverallStatus.theMotion.theDestinationState != MobileState.FollowMe)
                    {
                        switch (tankOverallStatus.theWeapons.theMainGun.theTargetState)
                        {
                            case TargetState.Closest:
                                {
                                    tankOverallStatus.theMotion.theDestinationState = MobileState.Persue;
                                    tankController.destinationPosition = Vector3.Zero;
                                    break;
                                }
                            case TargetState.Secondary:
                                {
                                    tankOverallStatus.theMotion.theDestinationState = MobileState.Proceed;
                                    tankController.destinationPosition = Vector3.Zero;
                                    break;
                                }
                            case TargetState.Attacking:
                                {
                                    tankOverallStatus.theMotion.theDestinationState = MobileState.Persue;
                                    tankController.destinationPosition = Vector3.Zero;
                                    break;
                                }
                            case TargetState.Assigned:
                                {
                                    // A hidden assigned target changes nothing when the unit has a
                                    // leader. Otherwise the unit heads straight for the target's
                                    // position.
                                    if (isTargetVisible || leadIndex == -1)
                                    {
                                        tankOverallStatus.theMotion.theDestinationState = MobileState.Proceed;
                                        tankController.destinationPosition = ourGameObjects[targetIndex].Position;
                                    }
                                    break;
                                }
                        }

                    }

                    // lock on target
                    if (isTargetVisible)
                        MainGunLock(targetIndex);

                    // Stored only after a re-plan, so the comparison above detects changes since
                    // the last re-plan.
                    oldTargetIndex = targetIndex;
                    oldTargetState = tankOverallStatus.theWeapons.theMainGun.theTargetState;
                    oldIsTargetVisible = isTargetVisible;
                }

                // While the timeout runs the lock is withheld, so autofire waits until the target
                // is regained or the gun stands down.
                if (gunTimeout.Enabled)
                {
                    targetLocked = false;
                    targetLockCount = 0;
                }
            }
            catch
            {
                // If a slot state was already chosen, that slot is cleared. With state None the
                // write does nothing, and only the lock fields are cleared.
                targetIndex = -1;
                targetLocked = false;
                targetLockCount = 0;
            }
        }

        #endregion

        #region Tank Overall Control

        /// <summary>
        /// Overall control of a game object flyer
        /// </summary>

        public override void displayComm(string text)
        {
            // Only the unit whose ourIndex equals tankIndex shows text, and text already contained
            // in the log is dropped. When verbalReports is 0, known phrases play a voice cue and
            // return unlogged, except "Enemy destroyed.", which falls through and is also logged.
            // A lone newline restarts commT. Other text is appended only while commT2 is not
            // running.
            try
            {
                if (tankIndex != ourIndex)
                    return;

                // description2 and tankOverallStatus.description2 are the same string, so any line
                // still on screen is not repeated.
                if (tankOverallStatus.description2.Contains(text))
                {
                    return;
                }

                if (profile.currentProfile.verbalReports == 0)
                    switch (text)
                    {
                        case "Radar contact!":
                            {
                                OurContent.soundBank.GetCue("radarcontact").Play();
                                return;
                            }
                        case "* Incoming Helo! *":
                            {
                                if (tankOverallStatus.description2.Contains(text))
                                    return;
                                OurContent.soundBank.GetCue("choppercomingin").Play();
                                return;
                            }
                        case "* Incoming missile! *":
                            {
                                OurContent.soundBank.GetCue("incomingmissile").Play();
                                return;
                            }

                        case "Primary target!":
                            {
                                if (tankOverallStatus.description2.Contains(text))
                                    return;
                                OurContent.soundBank.GetCue("primarytarget").Play();
                                return;
                            }
                        case "Enemy target!":
                            {
                                OurContent.soundBank.GetCue("enemytarget").Play();
                                return;
                            }
                        case "Enemy destroyed.":
                            {
                                OurContent.soundBank.GetCue("enemytargetdestroyed").Play();
                                break;
                            }
                        case "Taking fire!":
                            {
                                OurContent.soundBank.GetCue("takingfire2").Play();
                                return;
                            }
                        case "Target destroyed.":
                            {
                                OurContent.soundBank.GetCue("targetdestroyed").Play();
                                return;
                            }
                        case "Hull integrity!":
                            {
                                OurContent.soundBank.GetCue("hullintegrity").Play();
                                return;
                            }
                        case "Repair system!":
                            {
                                OurContent.soundBank.GetCue("damagerepair").Play();
                                return;
                            }
                    }

                if (text == "\n")
                {
                    // Disabling and then enabling is how this class restarts a timer's countdown
                    // throughout.
                    commT.Enabled = false;
                    commT.Enabled = true;
                    return;
                }
                // While commT2 runs after powerUp or giveOrders, incoming text is discarded so the
                // start or order display is not overwritten.
                if (text != "\n" && !commT2.Enabled)
                {
                    description2 += (text + "\n");
                    numTexts++;
                    if (!commT.Enabled)
                    {
                        commT.Enabled = false;
                        commT.Enabled = true;
                    }
                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// theOrder.Y moves between the Driver, Gunner and Command pages, with orderIndex clamped
        /// to 0 to 2. theOrder.X steps the selection within the current page, and a step that would
        /// leave the valid range is ignored. Example: AutoDrive (0) with X = 1 becomes FreeDrive
        /// (1); another X = 1 would give 2 and is rejected.
        /// </summary>
        public void giveOrders(Vector2 theOrder)
        {
            // Exceptions are swallowed, so a bad index in the team loop ends the call quietly.
            try
            {
                // Any order input drops the secondary target.
                tankOverallStatus.theWeapons.theMainGun.targetSecondaryClosest = -1;

                // Both branches restart both message timers and clear the log, so commT2 blocks
                // new messages for its interval while the menu is shown.
                if (!commT.Enabled)
                {

                    commT2.Enabled = false;
                    commT2.Enabled = true;
                    commT.Enabled = false;
                    commT.Enabled = true;
                    description2 = "";
                }
                else
                {

                    commT2.Enabled = false;
                    commT2.Enabled = true;
                    commT.Enabled = false;
                    commT.Enabled = true;
                    description2 = "";
                }

                // increment the order category
                orderIndex = (int)MathHelper.Clamp(orderIndex + theOrder.Y, 0, (int)SelectState.Command);

                // adjust the orders according to the category
                switch (orderIndex)
                {

                    // Only the color changes here; menuAlpha keeps its alpha, which controlTank
                    // fades.
                    case (int)SelectState.Driver:
                        {
                            menuAlpha = new Color(new Vector4(Color.White.ToVector3(), menuAlpha.A));
                            DriverOrders lastDriverOrders = tankOverallStatus.theMotion.theOrders;

                            // The range 0 to 1 matches the two DriverOrders values.
                            if (theOrder.X + (int)tankOverallStatus.theMotion.theOrders >= 0 && theOrder.X + (int)tankOverallStatus.theMotion.theOrders <= 1)
                                tankOverallStatus.theMotion.theOrders = (DriverOrders)((int)theOrder.X + (int)tankOverallStatus.theMotion.theOrders);
                            // Entering FreeDrive saves the destination state and zeroes the
                            // controller's force and torque, so the last automatic command does
                            // not keep pushing the unit.
                            if (tankOverallStatus.theMotion.theOrders == DriverOrders.FreeDrive && lastDriverOrders != DriverOrders.FreeDrive)
                            {
                                // save the mobile state
                                saveMobileState = tankOverallStatus.theMotion.theDestinationState;
                                // change to free drive mode
                                tankOverallStatus.theMotion.theDestinationState = MobileState.Free;
                                // zero out the force and torque
                                tankController.force0 = Vector3.Zero;
                                tankController.torque0 = Vector3.Zero;

                            }
                            else
                                if (tankOverallStatus.theMotion.theOrders != DriverOrders.FreeDrive && lastDriverOrders != DriverOrders.AutoDrive)
                                {
                                    // return to the saved driver state
                                    tankOverallStatus.theMotion.theDestinationState = saveMobileState;
                                    // Runs only on the step out of FreeDrive, because
                                    // lastDriverOrders must not be AutoDrive. A saved None becomes
                                    // Patrol.
                                    if (saveMobileState == MobileState.None)
                                    {
                                        tankOverallStatus.theMotion.theDestinationState = MobileState.Patrol;
                                    }
                                }
                            break;
                        }
                    case (int)SelectState.Gunner:
                        {
                            menuAlpha = new Color(new Vector4(Color.White.ToVector3(), menuAlpha.A));
                            GunnerOrders lastGunnerOrders = tankOverallStatus.theWeapons.theMainGun.theOrders;

                            // The range 0 to 1 matches the two GunnerOrders values.
                            if (theOrder.X + (int)tankOverallStatus.theWeapons.theMainGun.theOrders >= 0 && theOrder.X + (int)tankOverallStatus.theWeapons.theMainGun.theOrders <= 1)
                                tankOverallStatus.theWeapons.theMainGun.theOrders = (GunnerOrders)((int)theOrder.X + (int)tankOverallStatus.theWeapons.theMainGun.theOrders);

                            // Switching away from FreeFire clears the log.
                            if (lastGunnerOrders == GunnerOrders.FreeFire && tankOverallStatus.theWeapons.theMainGun.theOrders != GunnerOrders.FreeFire)
                                description2 = "";

                            break;
                        }
                    // Commands are broadcast to every unit on this team, this one included. The
                    // range 0 to 2 covers FollowMe, FireOnSite and Patrol, so CommandState.None
                    // (-1) can be left but never selected.
                    case (int)SelectState.Command:
                        {
                            menuAlpha = new Color(new Vector4(Color.LightBlue.ToVector3(), menuAlpha.A));
                            commT.Enabled = false;
                            commT.Enabled = true;

                            if (theOrder.X + (int)tankOverallStatus.theCommandState >= 0 && theOrder.X + (int)tankOverallStatus.theCommandState <= 2)
                                tankOverallStatus.theCommandState = (CommandState)((int)theOrder.X + (int)tankOverallStatus.theCommandState);

                            if (tankOverallStatus.theCommandState == CommandState.FollowMe)
                            {

                                for (int i = 0; i < ourGameObjects.Count; i++)
                                {
                                    if (ourGameObjects[i].tankOverallStatus.team == tankOverallStatus.team)
                                    {
                                        ourGameObjects[i].tankOverallStatus.theMotion.theDestinationState = MobileState.FollowMe;
                                        ourGameObjects[i].tankOverallStatus.theCommandState = CommandState.FollowMe;
                                        numTexts = 0;
                                    }
                                }
                            }

                            if (tankOverallStatus.theCommandState == CommandState.Patrol)
                            {
                                for (int i = 0; i < ourGameObjects.Count; i++)
                                {
                                    if (ourGameObjects[i].tankOverallStatus.team == tankOverallStatus.team)
                                    {
                                        ourGameObjects[i].tankOverallStatus.theMotion.theDestinationState = MobileState.Patrol;
                                        ourGameObjects[i].tankOverallStatus.theCommandState = CommandState.Patrol;
                                        numTexts = 0;
                                    }
                                }
                            }

                            if (tankOverallStatus.theCommandState == CommandState.FireOnSite)
                            {

                                for (int i = 0; i < ourGameObjects.Count; i++)
                                {
                                    if (ourGameObjects[i].tankOverallStatus.team == tankOverallStatus.team)
                                    {
                                        // FireOnSite sets every teammate to Persue.
                                        ourGameObjects[i].tankOverallStatus.theMotion.theDestinationState = MobileState.Persue;
                                        ourGameObjects[i].tankOverallStatus.theCommandState = CommandState.FireOnSite;
                                        numTexts = 0;
                                    }
                                }
                            }
                            break;
                        }
                }
                oldOrderIndex = orderIndex;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves the unit to Ignition and Active, clears its damage and applies the team stat
        /// changes; Sounds then plays the start cue and completes the switch to Running.
        /// maxRotation is multiplied by 1.25 for every team and again for team 44, giving 1.5625
        /// times the base. The multipliers compound if powerUp runs again, because they scale the
        /// current values.
        /// </summary>
        public void powerUp()
        {
            // Fade in the engine sound
            engineStart = OurContent.soundBank.GetCue("start");

            // Set the tank state
            tankOverallStatus.thePowerState = PowerState.Ignition;
            tankOverallStatus.theTankState = MachineState.Active;
            tankOverallStatus.theDamage.damageTotal = 0.0f;
            tankOverallStatus.theDamage.damageLevel = 0.0f;
            tankController.maxRotation *= 1.25f;
            // Team 43 keeps its velocity (times 1.0). Team 44: armor 0.5/0.75 ≈ 0.667 and
            // firePower ≈ 1.333. Team 45: armor 0.4 and firePower 0.8. Team 46: armor 0.625,
            // firePower 1.25 and speed times 0.9. Higher armor means more damage taken per hit.
            if (tankOverallStatus.team == 43)
            {

                tankController.maxVelocity *= 1.0f;
            }
            else
                if (tankOverallStatus.team == 44)
                {
                    tankOverallStatus.theDamage.armor /= .75f;
                    tankOverallStatus.theDamage.firePower /= .75f;
                    tankController.maxVelocity *= 1.25f;
                    tankController.maxRotation *= 1.25f;
                }
                else
                    if (tankOverallStatus.team == 45)
                    {
                        tankOverallStatus.theDamage.armor /= 1.25f;
                        tankOverallStatus.theDamage.firePower /= 1.25f;
                        tankController.maxVelocity *= 1.1f;
                        tankController.maxRotation *= 1.1f;
                    }
                    else
                        if (tankOverallStatus.team == 46)
                        {
                            tankOverallStatus.theDamage.armor /= .8f;
                            tankOverallStatus.theDamage.firePower /= .8f;
                            tankController.maxVelocity *= .9f;
                        }

            // Firing is allowed at once, and the old* target fields are reset so the next
            // AttackTarget call re-plans.
            tankOverallStatus.theWeapons.theMainGun.canThisTankFire = true;

            oldTargetIndex = -1;
            oldTargetState = TargetState.None;
            oldIsTargetVisible = false;
            oldTankPosition = Position;
            oldTrackPosition = Position;
            oldTrackOrientation = Orientation.Left;
            // The start message stays while commT2 blocks other text. Alpha 1 in menuAlpha2 is the
            // faded-out color that the menu blends toward.
            description2 = "Crank it up!\n";
            tankController.avoid = 1f;
            commT2.Enabled = true;
            menuAlpha2.A = 1;
        }

        /// <summary>
        /// Steps one ThrottleState up, stopping at Full (4). controlTank converts the state to
        /// maxThrottleSpeed = maxVelocity * state / 4, so OneHalf gives half of maxVelocity.
        /// followColumn sets the throttle itself in the automatic modes.
        /// </summary>
        public void throttleUp()
        {
            if (tankOverallStatus.theMotion.theThrottleState < ThrottleState.Full)
            {
                // increment throttle speed
                tankOverallStatus.theMotion.theThrottleState = (ThrottleState)(((int)tankOverallStatus.theMotion.theThrottleState) + 1);
                displayComm("Throttle up: " + tankOverallStatus.theMotion.theThrottleState);
            }
        }

        /// <summary>
        /// Steps one ThrottleState down, stopping at None.
        /// </summary>
        public void throttleDown()
        {
            if (tankOverallStatus.theMotion.theThrottleState > ThrottleState.None)
            {
                // decrement throttle speed
                tankOverallStatus.theMotion.theThrottleState = (ThrottleState)(((int)tankOverallStatus.theMotion.theThrottleState) - 1);
                displayComm("Throttle Down: " + tankOverallStatus.theMotion.theThrottleState);
            }
            // Reaching None also zeroes the controller's force0.
            if (tankOverallStatus.theMotion.theThrottleState == ThrottleState.None)
                tankController.force0 = Vector3.Zero;
        }

        /// <summary>
        /// Free state is left alone. Otherwise a unit with a leader goes back to FollowMe and one
        /// without a leader goes to Patrol.
        /// </summary>
        public void rejoinColumn()
        {
            if (!(tankOverallStatus.theMotion.theDestinationState == MobileState.Free))
            {
                if (!(leadIndex == -1))
                {
                    tankOverallStatus.theMotion.theDestinationState = MobileState.FollowMe;
                }
                else
                {
                    tankOverallStatus.theMotion.theDestinationState = MobileState.Patrol;
                }
            }
        }

        /// <summary>
        /// Picks a point within half the map width and height of the map center. randomPoint clamps
        /// it 50 units inside each edge.
        /// </summary>
        public void patrolColumn()
        {
            tankOverallStatus.theMotion.theDestinationState = MobileState.Patrol;
            tankController.destinationPosition = randomPoint(new Vector3(heightMapInfo.heightmapWidth / 2f, 0, heightMapInfo.heightmapHeight / 2f), heightMapInfo.heightmapWidth / 2f, heightMapInfo.heightmapHeight / 2f);

        }

        /// <summary>
        /// The rest vector equals the restVector set by WeaponsStatus.init.
        /// </summary>
        public void leaveColumn()
        {
            tankOverallStatus.theMotion.theDestinationState = MobileState.Free;
            MainGunStandDown(Vector3.Backward * 25 + .65f * Vector3.Up);
        }

        /// <summary>
        /// Aims only while the main gun is Active. In GunAim, turretAquire keeps steering toward
        /// this position even under FreeFire.
        /// </summary>
        public void MainGunTarget(Vector3 target)
        {
            if (tankOverallStatus.theWeapons.theMainGun.theWeaponsMachineState == MachineState.Active)
            {
                tankOverallStatus.theWeapons.theMainGun.theWeaponsState = WeaponsState.GunAim;
                targetPosition = target;
            }
        }

        /// <summary>
        /// Stops gunTimeout first, even when the gun is inactive, so a new lock cancels a pending
        /// stand-down. The index is written to the slot chosen by the current theTargetState.
        /// </summary>
        public void MainGunLock(int target)
        {
            gunTimeout.Enabled = false;
            if (tankOverallStatus.theWeapons.theMainGun.theWeaponsMachineState == MachineState.Active)
            {
                tankOverallStatus.theWeapons.theMainGun.theWeaponsState = WeaponsState.GunLock;
                targetIndex = target;
            }
        }

        /// <summary>
        /// Uniform point in the box target ± XmaxRange by target ± ZmaxRange, clamped 50 units
        /// inside the height map and placed at the terrain height. Example: on a map 512 wide, X is
        /// limited to [50, 462]; a range larger than the map piles points onto the clamp edges.
        /// </summary>
        public Vector3 randomPoint(Vector3 target, float XmaxRange, float ZmaxRange)
        {
            Vector3 point = new Vector3((float)(random.NextDouble() * 2.0 * XmaxRange - XmaxRange) + target.X, 0,
                                            (float)(random.NextDouble() * 2.0 * ZmaxRange - ZmaxRange) + target.Z);
            point.X = MathHelper.Clamp(point.X, 50f, heightMapInfo.heightmapWidth - 50f);
            point.Z = MathHelper.Clamp(point.Z, 50f, heightMapInfo.heightmapHeight - 50f);
            float terrainHeight = heightMapInfo.GetHeight(point);
            point.Y = terrainHeight;
            return point;
        }

        /// <summary>
        /// Does nothing while the gun is idle (None). Otherwise it clears the attack state and the
        /// lock, stops turret and cannon acceleration, and sets GunStandDown. turretAquire then
        /// aims at Position plus the rotated rest vector until alignment resets the state to None.
        /// </summary>
        public void MainGunStandDown(Vector3 rest)
        {
            if (tankOverallStatus.theWeapons.theMainGun.theWeaponsState != WeaponsState.None)
            {
                tankOverallStatus.theAttackState = AttackState.None;
                tankOverallStatus.theWeapons.theMainGun.restVector = rest;
                tankOverallStatus.theWeapons.theMainGun.theWeaponsState = WeaponsState.GunStandDown;
                targetLocked = false;
                TurretRotationAcceleration = 0.0f;
                CannonRotationAcceleration = 0.0f;
            }
        }
        #endregion

        #region Tank Update

        /// <summary>
        /// Steers the turret and cannon and decides the lock. The aim point is the target raised by
        /// 0.4 plus a drop term d*d*0.000525, and for targets with a nonzero tankID the target
        /// velocity times d*0.015 is added. The accelerations scale with the dot products of the
        /// aim direction with the barrel's left and up vectors, which approach zero when aligned.
        /// Example at d = 100: a raise of 0.4 + 5.25 and a lead of 1.5 times the velocity.
        /// </summary>
        public void turretAquire()
        {
            // User input sets callsSinceUserControl to 0. The automatic turret stays idle until 100 calls pass
            // without user control.
            if (isUserControl)
                callsSinceUserControl = 0;

            // Counts every call. Automatic aiming needs isUserControl false and at least 100 calls
            // since user control.
            callsSinceUserControl++;
            float d;

            // a is the drop factor per squared distance, b the lead factor per unit distance and f
            // the fixed raise.
            float a = .000525f;
            float b = .015f;
            float f = 0.4f;
            try
            {
                // Determines the aim point of the cannon barrel
                if (tankOverallStatus.theWeapons.theMainGun.theWeaponsState == WeaponsState.GunLock && targetIndex != -1)
                    targetPosition = ourGameObjects[targetIndex].Position;

                // Determines the aim point of the cannon barrel when the gunner gets power.
                else
                    if (tankOverallStatus.theWeapons.theMainGun.theWeaponsState == WeaponsState.GunStandDown)
                        targetPosition = Position + Vector3.Transform(tankOverallStatus.theWeapons.theMainGun.restVector, Orientation);

                // Calulate the position vector of the turret
                vectorToTarget(out gunVector, out bulletSpot, Vector3.Left);

                // Cacluate the distance to the target
                d = Vector3.Distance(bulletLoc + Position, targetPosition);

                // Calculate the aim point including bullet drop, fixed elevation and linear target movement adjust
                targetCorrect = targetPosition +
                    Vector3.Up * f +
                    Vector3.Up * d * d * a;
                // Lead is added only for targets with a nonzero tankID.
                if (targetIndex != -1)
                    if (ourGameObjects[targetIndex].tankOverallStatus.tankID != 0)
                        targetCorrect += ourGameObjects[targetIndex].Velocity * d * b;

                // Calculate the vector to where the turret should point
                targetDirection = Vector3.Normalize(bulletLoc + Position - targetCorrect);

                // Calculate the angle between the aim vector and the turret aim vector
                targetLeftAngle = Vector3.Dot(gunVector, targetDirection);

                // Calculate the up/down angle of the cannon
                vectorToTarget(out gunVector, out bulletSpot, Vector3.Up);
                // targetDirection points from the aim point back to the muzzle. A barrel aimed at
                // the target therefore has a dot product near -1 with it, and near 0 with the
                // barrel's left and up vectors.
                targetDownAngle = Vector3.Dot(gunVector, targetDirection);

                // A positive dot with the barrel axis means the barrel points away from the
                // target, so elevation is held at 0 until the turret has turned.
                vectorToTarget(out gunVector, out bulletSpot, Vector3.Backward);
                if (Vector3.Dot(targetDirection, gunVector) > 0.0f)
                    targetDownAngle = 0;

                // Recomputed on every call; it becomes true only in the lock branch below.
                targetLocked = false;

                // do nothing, just return.  The gunner is in a stand down posture, target lock disabled, target lost or FreeFire enabled
                if (tankOverallStatus.theWeapons.theMainGun.theWeaponsState != WeaponsState.GunAim)
                    if (tankOverallStatus.theWeapons.theMainGun.theWeaponsState == WeaponsState.None || tankOverallStatus.theWeapons.theMainGun.theOrders == GunnerOrders.FreeFire)
                    {
                        // Outside GunAim, an idle gun or FreeFire orders stop automatic turret
                        // motion. Under FreeFire the cannon also stops. With an idle gun under
                        // Autofire, the cannon acceleration is left as it was.
                        if (tankOverallStatus.theWeapons.theMainGun.theOrders == GunnerOrders.FreeFire)
                            CannonRotationAcceleration = 0.0f;
                        TurretRotationAcceleration = 0.0f;
                        return;
                    }

                // An aim point of exactly Vector3.Zero is treated as no target. The gains are
                // 12*2*0.0012 = 0.0288 per unit of dot product for the cannon and 32*0.0012 =
                // 0.0384 for the turret.
                if (!isUserControl && callsSinceUserControl >= 100 && targetPosition != Vector3.Zero)
                {
                    CannonRotationAcceleration = (targetDownAngle * 12f) * 2f * cannonAccelerationValue;
                    TurretRotationAcceleration = targetLeftAngle * 32f * turretAccelerationValue;
                }
                else
                {
                    CannonRotationAcceleration = 0f;
                    TurretRotationAcceleration = 0f;
                }

                // While the hull turns under torque and the turret must turn the other way, the
                // turret angle is nudged by -0.025 times the yaw rate to counter the hull's
                // rotation.
                if (tankController.torque0 != Vector3.Zero)
                    if (Math.Sign(targetLeftAngle) != Math.Sign(tankController.body0.AngularVelocity.Y))
                    {

                        TurretRotation += -.025f * tankController.body0.AngularVelocity.Y;
                    }


                // The alignment window widens at short range. At d = 100 the threshold is -0.99999
                // + 0.015/101 ≈ -0.99984, and at d = 0 it is -0.98499.
                if (Vector3.Dot(targetDirection, gunVector) < -0.99999f + .015f / (d + 1))
                {
                    if (!targetLocked)
                    {
                        // targetLocked was cleared above, so every aligned call adds one. Under
                        // Autofire in GunLock, each aligned call also arms autoGun for the machine
                        // gun.
                        targetLockCount += 1;
                        if (tankOverallStatus.theWeapons.theMainGun.theOrders == GunnerOrders.Autofire && tankOverallStatus.theWeapons.theMainGun.theWeaponsState == WeaponsState.GunLock)
                            autoGun = true;
                    }
                    // Longer range needs more aligned calls: the count must exceed 20*d/66, so 10
                    // at d = 33 and 20 at d = 66. Once the threshold is passed, the count is set
                    // back to 20.
                    if (targetLockCount > 20f * d / 66.0f)
                    {
                        if (tankOverallStatus.theWeapons.theMainGun.theWeaponsState != WeaponsState.GunStandDown && tankOverallStatus.theWeapons.theMainGun.theOrders == GunnerOrders.Autofire)
                            targetLocked = true;
                        targetLockCount = 20;

                        // A stand-down or aim that reaches alignment ends there: the gun returns
                        // to None and the count restarts from 0.
                        if (tankOverallStatus.theWeapons.theMainGun.theWeaponsState != WeaponsState.GunLock)
                        {
                            tankOverallStatus.theWeapons.theMainGun.theWeaponsState = WeaponsState.None;
                            targetLockCount = 0;
                        }

                        // On alignment both velocities are zeroed along with the accelerations, so
                        // the barrel holds its position.
                        CannonRotationAcceleration = 0.0f;
                        TurretRotationAcceleration = 0.0f;
                        theTurret.VelocityVector = Vector3.Zero;
                        theCannon.VelocityVector = Vector3.Zero;
                    }
                }
                else
                {
                    // Misalignment drains the count by one per call instead of resetting it.
                    if (targetLockCount > 0)
                        targetLockCount -= 1;

                    targetLocked = false;
                }
            }
            catch
            {
                targetIndex = -1;
                targetLocked = false;
                targetLockCount = 0;
            }
        }

        /// <summary>
        /// AI steering, run by UpdateTank whenever the destination state is not Free. It returns at
        /// once with an inactive drive train or under FreeDrive. Otherwise it takes over orders
        /// from a fallen leader, then steers by command and destination state, drawing random
        /// points when the destination is reached or zero. When closestTank is set, it steers
        /// around that unit instead. Exceptions clear the current target slot.
        /// </summary>
        private void followColumn()
        {
            try
            {
                if (tankOverallStatus.theMotion.theDriveTrainState == MachineState.Inactive || tankOverallStatus.theMotion.theOrders == DriverOrders.FreeDrive)
                {

                    return;
                }

                // lead vehicle is inactive and new vehicle has joined the column.
                if (!(leadIndex == -1))
                {
                    // give new lead vehicle orders
                    if (ourGameObjects[leadIndex].tankOverallStatus.theTankState == MachineState.Inactive)
                    {
                        // When the leader is Inactive, this unit copies the leader's menu index,
                        // states and orders and takes the leader's own leadIndex, moving one step
                        // up the column per call.
                        orderIndex = ourGameObjects[leadIndex].orderIndex;
                        tankOverallStatus.theMotion.theDestinationState = ourGameObjects[leadIndex].tankOverallStatus.theMotion.theDestinationState;
                        tankOverallStatus.theCommandState = ourGameObjects[leadIndex].tankOverallStatus.theCommandState;
                        tankOverallStatus.theMotion.theOrders = ourGameObjects[leadIndex].tankOverallStatus.theMotion.theOrders;
                        tankOverallStatus.theWeapons.theMainGun.theOrders = ourGameObjects[leadIndex].tankOverallStatus.theWeapons.theMainGun.theOrders;
                        leadIndex = ourGameObjects[leadIndex].tankOverallStatus.theMotion.theControl.leadIndex;
                    }
                }

                // there is not a tank too close
                if (tankOverallStatus.theMotion.theControl.closestTank == -1)
                {
                    // if there is a lead tank, this is a column and you are not the lead, follow the lead tank
                    if (tankOverallStatus.theCommandState == CommandState.Patrol && leadIndex != -1)
                    {
                        // Under the Patrol command, units with a leader pick their own points
                        // within a third of the map around the center at half throttle, and return
                        // before the destination-state switch.
                        if (tankController.reachedDestination || tankController.destinationPosition == Vector3.Zero)
                        {
                            tankController.destinationPosition = randomPoint(new Vector3(heightMapInfo.heightmapWidth / 2f, 0, heightMapInfo.heightmapHeight / 2f), heightMapInfo.heightmapWidth / 3f, heightMapInfo.heightmapHeight / 3f);
                        }
                        tankOverallStatus.theMotion.theThrottleState = ThrottleState.OneHalf;
                        tankController.destination(tankController.minRange);
                        return;
                    }

                    if (tankOverallStatus.theCommandState == CommandState.FollowMe && leadIndex != -1)
                    {
                        // Steers to the leader's followPoint, which is the leader's position as of
                        // its last controlTank, and passes minRange * 1.25 to destination.
                        tankController.destinationPosition = ourGameObjects[leadIndex].tankOverallStatus.theMotion.theControl.followPoint;
                        tankOverallStatus.theMotion.theThrottleState = ThrottleState.ThreeQuarters;
                        tankController.destination(tankController.minRange * 1.25f);
                    }
                    else
                    {
                        switch (tankOverallStatus.theMotion.theDestinationState)
                        {
                            case MobileState.Persue:
                                {
                                    if (tankController.reachedDestination || tankController.destinationPosition == Vector3.Zero)
                                    {
                                        if (!(targetIndex == -1))
                                        {
                                            // The pursuit point lies within 22.5 units of the
                                            // target in X and Z. If it is more than 22.5 units
                                            // from the leader (squared 0.0225*150² = 506.25), it
                                            // is replaced by a point within 15 units of the
                                            // leader.
                                            tankController.destinationPosition = randomPoint(ourGameObjects[targetIndex].Position, 0.15f * maxAttackDistance, .15f * maxAttackDistance);
                                            // column strays too far - send them back to the lead vehicle
                                            if (leadIndex != -1 && Vector3.DistanceSquared(ourGameObjects[leadIndex].Position, tankController.destinationPosition) > 0.0225f * maxAttackDistance * maxAttackDistance)
                                                tankController.destinationPosition = randomPoint(ourGameObjects[leadIndex].Position, 0.1f * maxAttackDistance, 0.1f * maxAttackDistance);

                                        }
                                    }
                                    tankOverallStatus.theMotion.theThrottleState = ThrottleState.ThreeQuarters;
                                    tankController.destination(tankController.minRange);
                                    break;
                                }
                            case MobileState.Patrol:
                                {
                                    if (tankController.reachedDestination || tankController.destinationPosition == Vector3.Zero)
                                    {
                                        tankController.destinationPosition = randomPoint(new Vector3(heightMapInfo.heightmapWidth / 2f, 0, heightMapInfo.heightmapHeight / 2f), heightMapInfo.heightmapWidth / 3f, heightMapInfo.heightmapHeight / 3f);
                                    }
                                    tankOverallStatus.theMotion.theThrottleState = ThrottleState.OneHalf;
                                    tankController.destination(tankController.minRange);
                                    break;
                                }
                            case MobileState.FollowMe:
                                {
                                    if (!(leadIndex == -1))
                                    {
                                        tankController.destinationPosition = ourGameObjects[leadIndex].tankOverallStatus.theMotion.theControl.followPoint;
                                    }
                                    else
                                        if (tankController.reachedDestination || tankController.destinationPosition == Vector3.Zero)
                                            if (!(targetIndex == -1))
                                                tankController.destinationPosition = randomPoint(ourGameObjects[targetIndex].Position, 0.15f * maxAttackDistance, .15f * maxAttackDistance);

                                    tankOverallStatus.theMotion.theThrottleState = ThrottleState.ThreeQuarters;
                                    tankController.destination(tankController.minRange * 1.25f);
                                    break;
                                }
                            case MobileState.Proceed:
                                {
                                    if ((tankController.reachedDestination || tankController.destinationPosition == Vector3.Zero) && targetIndex != -1)
                                    {
                                        // Uses the target's theBullet.Position rather than its
                                        // Position.
                                        tankController.destinationPosition = randomPoint(ourGameObjects[targetIndex].theBullet.Position, 0.15f * maxAttackDistance, .15f * maxAttackDistance);
                                    }
                                    tankOverallStatus.theMotion.theThrottleState = ThrottleState.ThreeQuarters;
                                    tankController.destination(tankController.minRange);
                                    break;
                                }
                            case MobileState.Free:
                                {
                                    tankOverallStatus.theMotion.theThrottleState = ThrottleState.Full;
                                    break;
                                }
                        }

                    }
                }
                else
                {
                    if (!(tankOverallStatus.theMotion.theControl.closestTank == -1))
                        tankController.destinationPosition = ourGameObjects[tankOverallStatus.theMotion.theControl.closestTank].Position;

                    // Steers with destination2 at 1.5 times minRange around the crowding unit.
                    // Once the controller reports tooClose false, avoidance ends and the
                    // destination is cleared so that a new one is chosen.
                    tankController.destination2(tankController.minRange * 1.5f);

                    if (tankController.tooClose == false)
                    {
                        tankOverallStatus.theMotion.theControl.closestTank = -1;
                        tankController.torque0 = Vector3.Zero;
                        tankController.destinationPosition = Vector3.Zero;
                    }
                }

                // Drops the reached waypoint from the controller's list, always keeping at least
                // one.
                if (tankController.reachedDestination && tankController.destinations.Count > 1)
                    tankController.destinations.RemoveAt(0);
            }
            catch
            {
                targetIndex = -1;
            }
        }

        /// <summary>
        /// Fits the hull to the terrain. It places the four wheel points in world space and snaps
        /// them to the height map. Pitch comes from the front-to-back height difference over the
        /// 3.63 run, and roll from the left-to-right difference over 2.16. Orientation is then
        /// rebuilt and the turret and cannon Motion objects are updated. Example: front points 0.5
        /// higher than the rear give Xrot2 = -atan(0.5/3.63) ≈ -0.137 rad.
        /// </summary>
        public void currenttankPosition()
        {
            // Get the positions of the wheels normalized to the surface of the heightmap
            wfl = Vector3.Transform(Iwfl, Orientation) + Position;
            wfr = Vector3.Transform(Iwfr, Orientation) + Position;
            wbl = Vector3.Transform(Iwbl, Orientation) + Position;
            wbr = Vector3.Transform(Iwbr, Orientation) + Position;
            currentSurface = heightMapInfo.GetHeight(Position);
            wfl.Y = heightMapInfo.GetHeight(wfl);
            wfr.Y = heightMapInfo.GetHeight(wfr);
            // Depths are measured before the rear points are snapped to the terrain; the side
            // whose rear point sits less deep supplies the pitch.
            rightDepth = heightMapInfo.GetHeight(wbr) - wbr.Y;
            leftDepth = heightMapInfo.GetHeight(wbl) - wbl.Y;
            wbl.Y = heightMapInfo.GetHeight(wbl);
            wbr.Y = heightMapInfo.GetHeight(wbr);
            // Calculate the X Rotation based on the height of the front and back wheels
            // and the distance between the wheels

            if (rightDepth < leftDepth)
                Xrot2 = -(float)Math.Atan((wfr.Y - wbr.Y) / (Iwfr.Z - Iwbr.Z));
            else
                Xrot2 = -(float)Math.Atan((wfl.Y - wbl.Y) / (Iwfl.Z - Iwbl.Z));

            // Calculate the Z Rotation based on the height of the right and left wheels
            // and the distance between the wheels
            Zrot2 = (float)Math.Atan((wfr.Y - wfl.Y) / (Iwfr.X - Iwfl.X));
            // Get the rotations calculated in local variables and update the object class rotations
            // for the tank, guns and turret
            XRotation = Xrot2;
            // The X gap Iwfr.X - Iwfl.X is -2.16, so a higher right-hand point gives a negative
            // roll.
            ZRotation = Zrot2;
            Orientation = Matrix.CreateFromYawPitchRoll(YRotation, XRotation, ZRotation);

            #region move turret my motion class
            theTurret.Update();
            theCannon.Update();
            #endregion
        }

        /// <summary>
        /// Per-frame upkeep: camera culling, the menu fade, collision decay, the cannon limit, the
        /// follow point, the smoothed draw pose, yaw for the controlled unit, throttle speed, the
        /// fire emitter pose, ground contact, wheel spin, tread frames and map edges. Exceptions
        /// are swallowed, so one failing step does not stop the frame.
        /// </summary>
        public void controlTank()
        {
            try
            {
                #region Check if we are within visible range

                farDist = Vector3.DistanceSquared(Position, camera.Position);
                // A unit is culled when it is outside a cone in front of the camera (dot below
                // 0.4) or beyond 200 units, but never within 20 units. camera.Target -
                // camera.Position is not normalized, so the cone's width depends on its length.
                if ((Vector3.Dot(Vector3.Normalize(Position - camera.Position), camera.Target - camera.Position) < 0.4 || farDist > (200 * 200)) && farDist > (20 * 20))
                    notVisible = true;
                else
                    notVisible = false;

                #endregion

                if (ourIndex == tankIndex)
                {
                    // For the controlled unit, the alpha moves a tenth of the way toward 200 each
                    // frame while commT runs. Otherwise the whole color fades toward menuAlpha2.
                    if (commT.Enabled)
                        menuAlpha.A = (byte)MathHelper.Lerp(menuAlpha.A, 200, 0.1f);
                    else
                        menuAlpha = Color.Lerp(menuAlpha, menuAlpha2, 0.1f);
                }

                // Falls by 5% per call because worldScale is 0.05; for example 60 becomes 57.
                collisionCount = MathHelper.Lerp(collisionCount, 0f, worldScale);
                // Limits CannonRotation to [-30°, 5°], about [-0.524, 0.087] rad. The double
                // negation applies the clamp to the negated angle.
                CannonRotation = -MathHelper.Clamp(-CannonRotation, -5.0f * (float)Math.PI / 180.0f, 30.0f * (float)Math.PI / 180.0f);
                // Followers read this as the point to steer toward.
                followPoint = Position;

                // Replaces the terrain height stored by currenttankPosition. UpdatePosition lifts
                // the body by 0.25 along the hull's up axis.
                currentSurface = .25f;

                UpdatePosition();

                tankController.Position = Position;

                if (ourIndex == tankIndex)
                {
                    // Yaw from the hull axes flattened onto the ground: the angle between flat
                    // backward and world +Z, signed by the dot of flat right with +Z. Only the
                    // controlled unit derives its yaw here.
                    flatBackward = Orientation.Backward;
                    flatBackward.Y = 0;
                    flatBackward.Normalize();
                    flatRight = Orientation.Right;
                    flatRight.Y = 0;
                    flatRight.Normalize();
                    Yrotation = (float)Math.Acos(Vector3.Dot(flatBackward, Vector3.Backward)) * Math.Sign(Vector3.Dot(flatRight, Vector3.Backward));
                }
                // Calculate the max throttle speed based on the set throttle
                tankController.maxThrottleSpeed = tankController.maxVelocity * (int)tankOverallStatus.theMotion.theThrottleState / (float)ThrottleState.Full;

                #region Update the fire emitter
                if (fireEffect != null)
                {
                    // The fire emitter follows the smoothed pose.
                    fireEffect.ourOffset = Position2;
                    fireEffect.myRotation = Orientation2;
                }
                #endregion

                #region Update the wheels
                if (!notVisible)
                {
                    // Wheel points in the smoothed pose, lowered by SphereRadius 0.6. A point more
                    // than 0.25 above the terrain counts as off the ground.
                    wfl = Vector3.Transform(Iwfl + SphereRadius * Vector3.Down, Orientation2) + Position2;
                    wfr = Vector3.Transform(Iwfr + SphereRadius * Vector3.Down, Orientation2) + Position2;
                    wbl = Vector3.Transform(Iwbl + SphereRadius * Vector3.Down, Orientation2) + Position2;
                    wbr = Vector3.Transform(Iwbr + SphereRadius * Vector3.Down, Orientation2) + Position2;

                    // the front wheels are off the ground
                    if (heightMapInfo.GetHeight(wfl) + .25f < wfl.Y && heightMapInfo.GetHeight(wfr) + .25f < wfr.Y)
                    {
                        // An airborne front pair sets isOff. The body counts as airborne
                        // (isOnGround false) only when the rear pair is airborne as well.
                        tankController.isOff = true;
                        if (heightMapInfo.GetHeight(wbl) + .25f < wbl.Y && heightMapInfo.GetHeight(wbr) + .25f < wbr.Y)
                            tankController.isOnGround = false;
                        else
                            tankController.isOnGround = true;
                    }
                    else
                    {
                        tankController.isOff = false;
                        tankController.isOnGround = true;
                    }

                    wheelRotationValue = Vector3.Dot(Orientation.Backward, Velocity) - tankController.body0.AngularVelocity.Y;
                    wheelRotationValue2 = Vector3.Dot(Orientation.Backward, Velocity) + tankController.body0.AngularVelocity.Y;
                    // A twentieth of each side speed per call becomes wheel angle.
                    WheelRotation += wheelRotationValue / 20f;
                    WheelRotation2 -= wheelRotationValue2 / 20f;
                }
                #endregion

                #region Update the tread meshes
                // Tread frames advance even when culled, using the last computed side speeds. They
                // wrap within [0, 9]: above 9 snaps to 0 and below 0 snaps to 9, so the (int)
                // index in Draw2 stays inside treads.
                tankTreadMesh2 += wheelRotationValue;
                if (tankTreadMesh2 > 9f)
                    tankTreadMesh2 = 0f;
                else
                    if (tankTreadMesh2 < 0f)
                        tankTreadMesh2 = 9f;

                tankTreadMesh1 += wheelRotationValue2;
                if (tankTreadMesh1 > 9f)
                    tankTreadMesh1 = 0f;
                else
                    if (tankTreadMesh1 < 0f)
                        tankTreadMesh1 = 9f;
                #endregion

                #region Keep the tank on the terrain
                // Within maxVelocity + 5 of a map edge and heading toward it, collisionAlert is
                // set from the heading, and the physics body is clamped 5 units inside the map and
                // between heights -1 and 50.
                if (Position.X < tankController.maxVelocity + 5f && Vector3.Dot(Orientation.Backward, Vector3.Left) > 0f)
                {
                    tankController.collisionAlert = 2f * Vector3.Dot(Orientation.Backward, Vector3.Backward);
                    tankController.body0.Position = Vector3.Clamp(tankController.body0.Position, new Vector3(5f, -1f, 5f), new Vector3(heightMapInfo.Width - 5f, 50f, heightMapInfo.Height - 5f));
                }
                else
                    if (Position.X > heightMapInfo.Width - tankController.maxVelocity - 5f && Vector3.Dot(Orientation.Backward, Vector3.Right) > 0f)
                    {
                        tankController.collisionAlert = 2f * Vector3.Dot(Orientation.Backward, Vector3.Forward);
                        tankController.body0.Position = Vector3.Clamp(tankController.body0.Position, new Vector3(5f, -1f, 5f), new Vector3(heightMapInfo.Width - 5f, 50f, heightMapInfo.Height - 5f));
                    }
                    else
                        if (Position.Z < tankController.maxVelocity + 5f && Vector3.Dot(Orientation.Backward, Vector3.Forward) > 0f)
                        {
                            tankController.collisionAlert = 2f * Vector3.Dot(Orientation.Backward, Vector3.Left);
                            tankController.body0.Position = Vector3.Clamp(tankController.body0.Position, new Vector3(5f, -1f, 5f), new Vector3(heightMapInfo.Width - 5f, 50f, heightMapInfo.Height - 5f));
                        }
                        else
                            if (Position.Z > heightMapInfo.Height - tankController.maxVelocity - 5f && Vector3.Dot(Orientation.Backward, Vector3.Backward) > 0f)
                            {
                                tankController.collisionAlert = 2f * Vector3.Dot(Orientation.Backward, Vector3.Right);
                                tankController.body0.Position = Vector3.Clamp(tankController.body0.Position, new Vector3(5f, -1f, 5f), new Vector3(heightMapInfo.Width - 5f, 50f, heightMapInfo.Height - 5f));
                            }
                #endregion
            }
            catch
            {

            }
        }

        /// <summary>
        /// Moves the drawn pose 20% of the way toward the physics body per call: Orientation2 by
        /// matrix lerp, and Position2 toward the body position minus the rotated theCenter and
        /// surface lift. Example: a gap of 1 unit shrinks to 0.8 after one call and about 0.33
        /// after five.
        /// </summary>
        public void UpdatePosition()
        {
            Orientation2 = Matrix.Lerp(Orientation2, tankController.body0.Orientation, .2f);
            Position2 = Vector3.Lerp(Position2, tankController.body0.Position - Vector3.Transform(theCenter + currentSurface * Vector3.Up, Orientation), .2f);
        }

        /// <summary>
        /// Called from UpdateStates for active units. Emits pairs of dust particles from the rear
        /// wheels, moving outward to either side. The pair count is 0.15 times the integer part of
        /// speed plus a quarter of the yaw rate, so speed 20 gives i &lt; 3, three pairs. Nothing
        /// is emitted below height 2.5, above 15, or under water.
        /// </summary>
        public void CreateDust()
        {
            for (int i = 0; i < .15f * (int)(Velocity.Length() + 0.25f * tankController.body0.AngularVelocity.Length()); i++)
            {
                if (Position.Y > 2.5f & Position.Y < 15f)
                {
                    if (isWater && Position.Y < waterHeight)
                        return;
                    dustPosition.Z = (float)random.NextDouble() * 5 + .1f;
                    // leftWheel and rightWheel are offsets, so Position is added here.
                    dustG.AddParticle(leftWheel + Position, .25f * Orientation.Right + .25f * Orientation.Right * tankController.body0.AngularVelocity.Length());
                    dustG.AddParticle(rightWheel + Position, .25f * Orientation.Left + .25f * Orientation.Left * tankController.body0.AngularVelocity.Length());
                }
            }
        }

        /// <summary>
        /// Runs the engine start and keeps the looping cues in step with motion. In Ignition, a
        /// start cue that has not yet played starts with a 10% chance per call while
        /// OurContent.running is true. This begins the ignitionT rocking and zeroes motion. When
        /// the start cue stops, new idle and running cues begin and power moves to Running. An
        /// inactive unit stops the engine cues and drops power to Off.
        /// </summary>
        public void Sounds()
        {
            if (tankOverallStatus.theTankState == MachineState.Active)
            {
                // Pitch follows speed: the idle cue gets the full speed value and the running cue
                // half of it.
                engineSound.SetVariable("Pitch", Velocity.Length());
                engineRunning.SetVariable("Pitch", (Velocity.Length() / 2));

                engineRunning.Apply3D(listener, emitter);
                engineSound.Apply3D(listener, emitter);

                if (tankOverallStatus.thePowerState == PowerState.Ignition)
                    if (engineStart.IsPlaying == false)
                        if (engineStart.IsStopped == false)
                        {
                            // IsPlaying and IsStopped both false means the start cue has not
                            // started yet.
                            if (random.NextDouble() < 0.1f)
                            {
                                if (OurContent.running)
                                {
                                    description2 += "Ignition\n";
                                    //Play the engine sound here
                                    engineStart.Apply3D(listener, emitter);
                                    engineStart.Play();
                                    ignitionT.Enabled = true;
                                    tankController.force0 = Vector3.Zero;
                                    tankController.body0.Velocity = Vector3.Zero;
                                }
                            }
                        }

                // Completes the start: power becomes Running, commT shows the log and the
                // controller is marked as running.
                if (tankOverallStatus.thePowerState == PowerState.Ignition && engineStart.IsStopped == true)
                {
                    engineSound = OurContent.soundBank.GetCue("EngineIdle");
                    engineRunning = OurContent.soundBank.GetCue("running");
                    OurContent.soundBank.GetCue("readytoroll").Play();
                    description2 += "Ready to roll\n";
                    engineRunning.Apply3D(listener, emitter);
                    engineSound.Apply3D(listener, emitter);
                    engineRunning.Play();
                    engineSound.Play();
                    tankOverallStatus.thePowerState = PowerState.Running;
                    ignitionT.Enabled = false;
                    commT.Enabled = true;
                    tankController.isRunning = true;
                }

            }
            else
            {
                // Only while the running cue plays, so power drops to Off once rather than on
                // every call.
                if (engineRunning.IsPlaying)
                {
                    engineRunning.Stop(AudioStopOptions.Immediate);
                    engineSound.Stop(AudioStopOptions.Immediate);
                    tankOverallStatus.thePowerState = PowerState.Off;
                }
            }

            // The track cue needs combined linear and angular speed above 0.25; its pitch is a
            // quarter of the linear speed. Pause and Resume keep the loop's position instead of
            // restarting it.
            if (Velocity.Length() + tankController.body0.AngularVelocity.Length() > .25f)
            {
                tankSound.SetVariable("Pitch", Velocity.Length() / 4f);
                tankSound.Apply3D(listener, emitter);
                if (tankSound.IsPaused)
                    tankSound.Resume();
                else
                    if (tankSound.IsPlaying == false)
                        tankSound.Play();
            }
            else
            {
                if (tankSound.IsPlaying)
                    tankSound.Pause();        
            }

            // The turret and cannon cues play while their acceleration exceeds 0.0005 in
            // magnitude.
            if (Math.Abs(TurretRotationAcceleration) > .0005f)
            {
                turretSound.Apply3D(listener, emitter);

                if (turretSound.IsPaused)
                    turretSound.Resume();
                else
                    if (turretSound.IsPlaying == false)
                        turretSound.Play();
            }
            else
            {
                if (turretSound.IsPlaying)
                    turretSound.Pause();     
            }

            if (Math.Abs(CannonRotationAcceleration) > .0005f)
            {
                cannonSound.Apply3D(listener, emitter);

                if (cannonSound.IsPaused)
                    cannonSound.Resume();
                else
                    if (cannonSound.IsPlaying == false)
                        cannonSound.Play();
            }
            else
            {
                if (cannonSound.IsPlaying)
                    cannonSound.Pause();     
            }
        }

        /// <summary>
        /// Lays 18 link matrices per side along the wheel run, 1/4.75 apart, so the last is 17/4.75
        /// ≈ 3.58 along. Each link is raised by the terrain excess at its sample, clamped to
        /// [-0.05, 0.4]. The end links get no lift and their neighbors half, so each run begins and
        /// ends level with the wheels. The tread frame shifts all links by tankTreadMesh/80, and
        /// the results fill linksArray.
        /// </summary>
        public void animate()
        {
            // Display all the links
            #region Display the links for the model

            int breaks = 18;
            wheelVectorLeft = wfl - wbl;
            wheelVectorRight = wfr - wbr;

            for (int m = 0; m < breaks; m += 1)
            {
                treadHeightLeft = heightMapInfo.GetHeight(wbl + wheelVectorLeft * ((float)m / (float)breaks));
                treadHeightRight = heightMapInfo.GetHeight(wbr + wheelVectorRight * ((float)m / (float)breaks));
                multiplierLeft = MathHelper.Clamp(treadHeightLeft - (wbl + wheelVectorLeft * ((float)m / (float)breaks)).Y, -.05f, .4f);
                multiplierRight = MathHelper.Clamp(treadHeightRight - (wbr + wheelVectorRight * ((float)m / (float)breaks)).Y, -.05f, .4f);

                if ((m == 0) || (m == breaks - 1))
                {
                    multiplierLeft = 0;
                    multiplierRight = 0;
                }
                else
                    if ((m == 1) || (m == breaks - 2))
                    {
                        multiplierLeft *= .5f;
                        multiplierRight *= .5f;
                    }

                // apos3 pairs with tankTreadMesh2 and apos2 with tankTreadMesh1.
                linksArray[m, 0] = treadTransform * Orientation * Matrix.CreateTranslation(
                                    (Vector3.Transform(linkOffset + apos3 + Vector3.Forward * tankTreadMesh2 / 80f + Vector3.Backward * (float)m / 4.75f +
                                    Vector3.Up * multiplierLeft, Orientation)) + Position);
                linksArray[m, 1] = treadTransform * Orientation * Matrix.CreateTranslation(
                                    (Vector3.Transform(linkOffset + apos2 + Vector3.Forward * tankTreadMesh1 / 80f + Vector3.Backward * (float)m / 4.75f +
                                    Vector3.Up * multiplierRight, Orientation)) + Position);
            }

            #endregion
        }

        /// <summary>
        /// Builds what the draw pass reads: wheel spin matrices, the smoothed turret angle, terrain
        /// contact forces for the controller, turret and gun bone matrices, the hull translation
        /// and the wheel bone matrices with their lift. UpdateTank calls it only when visible, so a
        /// culled unit keeps its last matrices and contact forces. wheelVectorLeft and
        /// wheelVectorRight come from animate.
        /// </summary>
        public void drawLinks()
        {
            ///Update the wheel rotation matrix
            wheelRotationMatrix = Matrix.CreateRotationZ(WheelRotation);
            wheelRotationMatrix2 = Matrix.CreateRotationZ(WheelRotation2);

            // The drawn turret angle follows TurretRotation by 25% per call; heading from 0 toward
            // 1 rad it reads 0.25, 0.44, then 0.58.
            oldTurretRotation = MathHelper.Lerp(oldTurretRotation, TurretRotation, .25f);

            turretRotation = Matrix.CreateRotationY(oldTurretRotation);

            cannonRotation = Matrix.CreateRotationX(CannonRotation);

            #region Update the tank friction matrices

            // Four samples per side, at fractions 0, 1/3, 2/3 and 1, feed the controller: indices
            // 0-3 left and 4-7 right, with the end samples scaled by 0.25. The position offset is
            // half the clamped excess. The force is Up times sin((m - 0.01)π), so 0.4 gives about
            // 0.94, 0.01 gives 0 and -0.05 about -0.19.
            for (int m = 0; m < 4; m++)
            {
                treadHeightLeft = heightMapInfo.GetHeight(wbl + wheelVectorLeft * ((float)m / 3.0f));
                treadHeightRight = heightMapInfo.GetHeight(wbr + wheelVectorRight * ((float)m / 3.0f));
                multiplierLeft = MathHelper.Clamp(treadHeightLeft - (wbl + wheelVectorLeft * ((float)m / 3.0f)).Y, -.05f, .4f);
                multiplierRight = MathHelper.Clamp(treadHeightRight - (wbr + wheelVectorRight * ((float)m / 3.0f)).Y, -.05f, .4f);
                if ((m == 0) || (m == 3))
                {
                    multiplierLeft *= .25f;
                    multiplierRight *= .25f;
                }

                multLeft = Vector3.Up * (float)Math.Sin((multiplierLeft - .01f) * MathHelper.Pi);
                multRight = Vector3.Up * (float)Math.Sin((multiplierRight - .01f) * MathHelper.Pi);
                tankController.externalPosition[m] = MathHelper.Lerp(multiplierLeft, 0, .5f) * Vector3.Up;
                tankController.externalPosition[m + 4] = MathHelper.Lerp(multiplierRight, 0, .5f) * Vector3.Up;
                tankController.externalForce[m] = multLeft;
                tankController.externalForce[m + 4] = multRight;
            }

            #endregion

            #region MATRIX_SHIFTING
            //
            // code to move parts of tank - from M1 model class draw method

            // Orient the turret and the machine guns
            // Note:  All of these bones are dependent from the turret bone
            for (int n = turretBone.Index; n <= m240Bone.Index + 1; n++)
                tankTransforms[n] = tankModel.Bones[n].Transform;

            // Bones from the turret index through m240Bone.Index + 1 are first reset to their
            // local transforms and then all turned with the turret. The model must therefore keep
            // the turret, gun and machine-gun bones in that contiguous range.
            Vector3 theTurret2 = Vector3.Transform(turretoffset, Matrix.CreateRotationY(TurretRotation));

            // The cannon's next bone copies the cannon matrix, so it moves with the barrel.
            tankTransforms[turretBone.Index] = turretTransform;
            tankTransforms[cannonBone.Index] = cannonRotation * cannonTransform;
            tankTransforms[cannonBone.Index + 1] = tankTransforms[cannonBone.Index];
            tankTransforms[m240Bone.Index] = m240Transform * tankTransforms[turretBone.Index];
            tankTransforms[m2Bone.Index] = m2Transform;

            for (int n = turretBone.Index; n <= m240Bone.Index + 1; n++)
                tankTransforms[n] *= turretRotation * Matrix.CreateTranslation(theTurret2);

            // Hull translation from the smoothed pose: carewm1offset plus heightOffset is (0, 1.65
            // - 1.58, -1.25) = (0, 0.07, -1.25) before rotation.
            tankPositionM = Matrix.CreateTranslation(Position2 + Vector3.Transform(carewm1offset + heightOffset, Orientation2));

            // Seven road wheels per side, sampled at m/7 with the last at 6/7. Each wheel bone
            // gets its spin, its local transform and a lift of 160 times the clamped terrain
            // excess in model units. Drawing scales model units by 0.00675, so the maximum excess
            // of 0.4 gives 64 model units, about 0.43 world units.
            for (int m = 0; m < 7; m++)
            {
                #region ROTATE WHEELS ON GROUND

                treadHeightLeft = heightMapInfo.GetHeight(wbl + wheelVectorLeft * ((float)m / 7.0f));
                treadHeightRight = heightMapInfo.GetHeight(wbr + wheelVectorRight * ((float)m / 7.0f));
                multiplierLeft = MathHelper.Clamp(treadHeightLeft - (wbl + wheelVectorLeft * ((float)m / 7.0f)).Y, -.05f, .4f);
                multiplierRight = MathHelper.Clamp(treadHeightRight - (wbr + wheelVectorRight * ((float)m / 7.0f)).Y, -.05f, .4f);

                tankTransforms[wheelMatrix[m, 0]] = wheelRotationMatrix * wheelBone[m, 0].Transform *
                                     Matrix.CreateTranslation(Vector3.Transform(160 * Vector3.Up * multiplierLeft, Matrix.Identity));

                tankTransforms[wheelMatrix[m, 1]] = wheelRotationMatrix2 * wheelBone[m, 1].Transform *
                                     Matrix.CreateTranslation(Vector3.Transform(160 * Vector3.Up * multiplierRight, Matrix.Identity));

                #endregion
            }

            #endregion
        }
        #endregion
        #region Tank UPdateTank

        /// <summary>
        /// One frame of the unit. Targeting and turret control run only while Running. Otherwise
        /// the unit gives up tankIndex and its target, and the controller's force and torque are
        /// cleared. Then come controlTank, drawLinks when visible, Sounds, and followColumn unless
        /// in Free state. controlTank must run before drawLinks, which reads the wheel points and
        /// wheel angles it updates.
        /// </summary>
        public void UpdateTank()
        {
            try
            {
                // Control the turret
                if (tankOverallStatus.thePowerState == PowerState.Running)
                {
                    AttackTarget();
                    turretAquire();
                    theTurret.Update();
                    theCannon.Update();
                }
                else
                {
                    // With tankIndex at -1, ourIndex == tankIndex no longer holds, so a
                    // powered-down unit stops showing messages, rumble and menu effects.
                    tankIndex = -1;
                    targetIndex = -1;
                    tankController.force0 = Vector3.Zero;
                    tankController.torque0 = Vector3.Zero;
                }
                // Control the tank
                controlTank();

                if (notVisible == false)
                {
                    drawLinks();
                }

                Sounds();

                switch (tankOverallStatus.theMotion.theDestinationState)
                {
                    case MobileState.Free:
                        {
                            break;
                        }
                    default:
                        {
                            followColumn();
                            break;
                        }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// UpdateTank failures are swallowed, so base.Update always runs.
        /// </summary>
        public void Update2(GameTime gameTime)
        {
            try
            {
                UpdateTank();
            }
            catch
            {

            }
            base.Update(gameTime);
        }
        #endregion
        #region Tank Draw

        /// <summary>
        /// Draws with the main camera's view and projection.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Draw2(camera.View, camera.Projection);
        }

        Vector3 vecPos = Vector3.Zero;
        Vector4 vecColor = Vector4.Zero;

        /// <summary>
        /// Draws only the hull, using the camera's second set of view, projection and position
        /// (View2, Projection2, Position2) with the PointLight technique. The world chain is the
        /// bone matrix, scale 0.00675, a half turn about Y, Orientation2 and tankPositionM.
        /// </summary>
        public override void DrawBump2()
        {
            try
            {

                game.GraphicsDevice.BlendState = BlendState.Opaque;

                foreach (ModelMesh mesh in tankModel.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        effect.CurrentTechnique = effect.Techniques["PointLight"];
                        effect.Parameters["xWorld"].SetValue(tankTransforms[mesh.ParentBone.Index] * Matrix.CreateScale(.00675f) * Matrix.CreateRotationY(MathHelper.Pi) * Orientation2 * tankPositionM);
                        effect.Parameters["xView"].SetValue(camera.View2);
                        effect.Parameters["xProjection"].SetValue(camera.Projection2);
                        effect.Parameters["cameraPos"].SetValue(camera.Position2);
                        effect.Parameters["vecLightPos"].SetValue(Position2 - sunDirection * 10f);
                        effect.Parameters["xTexture"].SetValue(m1Texture);

                        // vecPos and vecColor carry the hit flash animated by collisionT_Elapsed.
                        bumpmapEffect.Parameters["vecLightPos2"].SetValue(vecPos);
                        bumpmapEffect.Parameters["LightColor"].SetValue(vecColor);
                    }
                    mesh.Draw();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The per-mesh matrix is the animated bone from tankTransforms, scaled by 0.00675, then
        /// the caller's world matrix. The mesh effects must provide the PointLight technique and
        /// these parameter names.
        /// </summary>
        public void DrawBump(Model model, Matrix worldMatrix, Matrix view, Matrix projection)
        {
            #region DRAW EACH MESH

            Matrix updateMatrix;
            foreach (ModelMesh mesh in model.Meshes)
            {
                updateMatrix = tankTransforms[mesh.ParentBone.Index] * Matrix.CreateScale(.00675f);

                foreach (Effect effect in mesh.Effects)
                {
                    effect.CurrentTechnique = effect.Techniques["PointLight"];

                    effect.Parameters["xWorld"].SetValue(updateMatrix * worldMatrix);
                    effect.Parameters["xView"].SetValue(view);
                    effect.Parameters["xProjection"].SetValue(projection);
                    effect.Parameters["cameraPos"].SetValue(camera.Position);
                    effect.Parameters["vecLightPos"].SetValue(Position - sunDirection * 10f);
                    effect.Parameters["xTexture"].SetValue(m1Texture);


                    bumpmapEffect.Parameters["vecLightPos2"].SetValue(vecPos);
                    bumpmapEffect.Parameters["LightColor"].SetValue(vecColor);
                }

                mesh.Draw();
            }

            #endregion
        }

        /// <summary>
        /// Draws one tread model with its own absolute bone transforms. boneTransforms was sized
        /// from the tank model in Load, so a tread model must have no more bones than that.
        /// </summary>
        private void DrawLinks(Model model, Matrix worldMatrix, Matrix view, Matrix projection)
        {
            #region Draw Links
            model.CopyAbsoluteBoneTransformsTo(boneTransforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.CurrentTechnique = effect.Techniques["PointLight"];

                    effect.Parameters["xWorld"].SetValue(boneTransforms[mesh.ParentBone.Index] * worldMatrix);
                    effect.Parameters["xView"].SetValue(view);
                    effect.Parameters["xProjection"].SetValue(projection);
                    effect.Parameters["cameraPos"].SetValue(camera.Position);
                    effect.Parameters["vecLightPos"].SetValue(Position - sunDirection * 10f);
                    effect.Parameters["xTexture"].SetValue(treadTexture);


                    bumpmapEffect.Parameters["vecLightPos2"].SetValue(vecPos);
                    bumpmapEffect.Parameters["LightColor"].SetValue(vecColor);
                }

                mesh.Draw();
            }
            #endregion
        }

        /// <summary>
        /// Radius r = 50 * 0.05 = 2.5. phi is uniform in [-1, 1] and theta in [-1.625, 1.625]. The
        /// height c = 0.1*sqrt(r² + phi² + theta²) stays between 0.25 and about 0.31. The point is
        /// shifted 1.5 along Forward, stored unrotated in pointLocation and returned rotated by
        /// Orientation.
        /// </summary>
        private Vector3 RandomPointOnCircle()
        {
            float radius = 50 * sizeOfTank;
            // define circle
            double r = radius;
            // pick point on circle
            double phi = .40f * (random.NextDouble() * 2.0 * r - r);
            double theta = .65 * (random.NextDouble() * 2.0 * r - r);

            double c = 0.1 * (Math.Sqrt(r * r + phi * phi + theta * theta));
            // Provide new point and translate and rotate
            pointLocation = new Vector3((float)phi, (float)c, (float)theta) + 1.5f * Vector3.Forward;
            return Vector3.Transform(pointLocation, Orientation);
        }

        /// <summary>
        /// Adds two fire and two smoke particles per call at random points around position, all
        /// with zero velocity.
        /// </summary>
        private void UpdateFire(Vector3 position)
        {
            //update fire data
            fireParticles.AddParticle(RandomPointOnCircle() + position, Vector3.Zero);
            fireParticles.AddParticle(RandomPointOnCircle() + position, Vector3.Zero);

            // update smoke data
            smokePlumeParticles.AddParticle(RandomPointOnCircle() + position, Vector3.Zero);
            smokePlumeParticles.AddParticle(RandomPointOnCircle() + position, Vector3.Zero);

        }

        /// <summary>
        /// Skipped under water. RandomPointOnCircle is called for its effect on pointLocation. One
        /// smoke particle rising at 0.25 then starts 2 along Forward and 1 up, with an unrotated
        /// random offset.
        /// </summary>
        private void UpdateSmoke(Vector3 position)
        {
            if (isWater && Position.Y <= waterHeight)
                return;

            RandomPointOnCircle();
            smokePlumeParticles.AddParticle(pointLocation + position + 2 * Orientation.Forward + Vector3.Up, Vector3.Up * 0.25f);
        }

        /// <summary>
        /// One smoke particle per call. With a 10% chance there is also a burst of 10 explosion and
        /// 5 explosion-smoke particles at a second random point, plus a blast cue. The shared
        /// emitter is moved to the blast before Apply3D.
        /// </summary>
        private void UpdateExplosions(Vector3 position)
        {
            smokePlumeParticles.AddParticle(RandomPointOnCircle() + position, Vector3.Zero);
            position = position + RandomPointOnCircle();

            if (random.NextDouble() < 0.1)
            {
                for (int i = 0; i < 10; ++i)
                    explosionParticles.AddParticle(position, Vector3.Zero);

                for (int i = 0; i < 5; ++i)
                    explosionSmokeParticles.AddParticle(position, Vector3.Zero);
                blowSound = OurContent.soundBank.GetCue("blow3");
                emitter.Position = position;
                blowSound.Apply3D(listener, emitter);
                blowSound.Play();
            }
        }

        // Tank Draw
        private void DrawModel3(Model model, Matrix worldMatrix, Matrix view, Matrix projection)
        {
            #region Calculate The Transform Matrices

            // Draws a model with BasicEffect, its own bone transforms and treadTexture. The
            // foreach cast requires every mesh effect to be a BasicEffect, and a new bone array is
            // allocated on each call.
            Matrix[] modelTransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(modelTransforms);

            #endregion

            #region DRAW EACH MESH

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.World = modelTransforms[mesh.ParentBone.Index] * worldMatrix;
                    effect.View = view;
                    effect.Projection = projection;

                    effect.TextureEnabled = true;

                    effect.Texture = treadTexture;
                    // Lighting
                    effect.LightingEnabled = true;
                    effect.AmbientLightColor = Color.CornflowerBlue.ToVector3() * .2f;
                    effect.PreferPerPixelLighting = true;
                    effect.DirectionalLight0.Enabled = true;
                    effect.DirectionalLight0.SpecularColor = .5f * Color.White.ToVector3();
                    effect.DirectionalLight0.DiffuseColor = .15f * Color.White.ToVector3();
                    effect.DirectionalLight0.Direction = sunDirection;

                    // Fog
                    effect.FogEnabled = false;
                    // FogStart takes tankMass (500), but with fog disabled these settings have no
                    // visible effect.
                    effect.FogStart = tankMass;
                    effect.FogEnd = 8500f;
                    effect.FogColor = Color.CornflowerBlue.ToVector3();
                }
                mesh.Draw();
            }

            #endregion
        }

        // Draws the tank tracks
        private void DrawModel4(Matrix worldMatrix, Matrix view, Matrix projection)
        {
            // Draws the track marks in world space (Draw2 passes identity) with alpha blending.
            // Count / 3 triangles are read from the vertex copy, so 708 vertices give 236
            // triangles, and the early return avoids drawing zero primitives. The view-projection
            // uses camera.Projection, not the projection argument.
            if (verticesList.Count == 0)
                return;

            game.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            trackEffect.CurrentTechnique = trackEffect.Techniques["Diffuse20Transparent"];

            #region DRAW EACH MESH

            trackEffect.Parameters["world"].SetValue(worldMatrix);
            trackEffect.Parameters["viewProj"].SetValue(view * camera.Projection);
            trackEffect.Parameters["viewInverse"].SetValue(camera.ViewInverse);

            foreach (EffectPass pass in trackEffect.CurrentTechnique.Passes)
            {
                pass.Apply();

                game.GraphicsDevice.DrawUserPrimitives<VertPosTexNormTan>(PrimitiveType.TriangleList, vertices, 0, verticesList.Count / 3);
            }
            #endregion
        }

        /// <summary>
        /// Draws the track marks first, then returns early when culled. Tread models are drawn only
        /// within 30 units (farDist below 900), then the hull. The (int) tread frames are always 0
        /// to 9 after the wrap in controlTank.
        /// </summary>
        public void Draw2(Matrix view, Matrix projection)
        {
            try
            {
                // Request the typical device properties

                game.GraphicsDevice.BlendState = BlendState.Opaque;
                game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

                // Draw the tracks in every frame
                DrawModel4(Matrix.Identity, view, projection);

                #region Draw Links
                if (notVisible)
                    return;

                if (farDist < 30 * 30)
                {
                    DrawLinks(treads[(int)tankTreadMesh1], treadTransform * Orientation2 * Matrix.CreateTranslation((Vector3.Transform(apos2 + m1Offset + heightOffset, Orientation2) + Position2)), view, projection);
                    DrawLinks(treads[(int)tankTreadMesh2], treadTransform * Orientation2 * Matrix.CreateTranslation((Vector3.Transform(apos3 + m1Offset + heightOffset, Orientation2) + Position2)), view, projection);
                }
                #endregion

                DrawBump(tankModel, Matrix.CreateRotationY(MathHelper.Pi) * Orientation2 * tankPositionM, view, projection);

            }
            catch
            {
            }
        }
        #endregion
        #region Physical Collisions

        /// <summary>
        /// Counts a hit and logs the total damage times 33; for example, damageTotal 1.5 shows 49.
        /// </summary>
        public void detonation(CollisionSkin owner, CollisionSkin collidee)
        {
            enemyHits++;
            displayComm("Detonation! " + (int)(tankOverallStatus.theDamage.damageTotal * 33.0f));
        }

        /// <summary>
        /// This function is called when a tank has been hit by a bullet and the location of the hit is known
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="collidee"></param>
        /// <returns>true</returns>
        public bool handleCollisionDetection(CollisionSkin owner, CollisionSkin collidee)
        {
            // Collision callback; skin IDs choose the case, and ID % 100 is the other object's
            // index in ourGameObjects. It returns true for skins 2 and 3, false for a dead
            // collidee, false after a cannon hit in the 200s and false on an exception; otherwise
            // it returns true.
            try
            {
                if (collidee.ID == 2)
                    return true;
                if (collidee.ID == 3)
                    return true;

                if (collidee.alive == false)
                    return false;

                if (ourIndex == tankIndex)
                {
                    // Rumble from the hit direction: a hit straight from the right gives leftVib 2
                    // and rightVib 0, and one from the front gives 1 each. The clamp keeps both
                    // within [0, 2].
                    leftVib = Vector3.Dot(Orientation.Right, Vector3.Normalize(collidee.Owner.Position - Position)) + 1;
                    rightVib = Vector3.Dot(Orientation.Left, Vector3.Normalize(collidee.Owner.Position - Position)) + 1;
                    leftVib = MathHelper.Clamp(leftVib, 0, 2);
                    rightVib = MathHelper.Clamp(rightVib, 0, 2);
                }
                bulletAlive = true;
                // CHANGE A TANK SIDE - tank converted to my side
                if (collidee.ID >= 400 && collidee.ID < 500)
                {
                    // A unit at MasterBattery with damageTotal below 3, touched by an object in
                    // the 400s, joins that object's team. It also follows it, copies its target
                    // list and texture, and powers up.
                    if (tankOverallStatus.thePowerState == PowerState.MasterBattery && tankOverallStatus.theDamage.damageTotal < 3.0f)
                    {
                        // A defence unit (team 47 and above) leaves the defence count before it
                        // changes sides, as notifyActive counts units by their current team.
                        if (tankOverallStatus.team >= 47 && notifyActive != null)
                            notifyActive(ourIndex, MachineState.Inactive);
                        tankOverallStatus.team = ourGameObjects[collidee.ID % 100].tankOverallStatus.team;
                        // Searches from the end of the list for a teammate with a different
                        // tankID. If none is found, tankID keeps its value.
                        for (int i = ourGameObjects.Count - 1; i >= 0; i--)
                            if (ourGameObjects[i].tankOverallStatus.team == tankOverallStatus.team)
                                if (ourGameObjects[i].tankOverallStatus.tankID != tankOverallStatus.tankID)
                                {
                                    tankOverallStatus.tankID = ourGameObjects[i].tankOverallStatus.tankID + 1;
                                    break;
                                }
                        leadIndex = ourGameObjects[collidee.ID % 100].ourIndex;
                        tankOverallStatus.theMotion.theDestinationState = MobileState.FollowMe;
                        // This removal acts on the old list, which is replaced a few lines below.
                        if (tankOverallStatus.theWeapons.theMainGun.allTargets.Count > 0 && tankOverallStatus.theWeapons.theMainGun.allTargets[0] == -1)
                            tankOverallStatus.theWeapons.theMainGun.allTargets.RemoveAt(0);
                        if (newUnit != null)
                            newUnit(ourIndex, "New unit joining the column.");

                        if (notifyActive != null)
                            notifyActive(ourIndex, MachineState.Active);
                        tankOverallStatus.theWeapons.theMainGun.allTargets = new List<int>();
                        for (int i = 0; i < ourGameObjects[collidee.ID % 100].tankOverallStatus.theWeapons.theMainGun.allTargets.Count; i++)
                            tankOverallStatus.theWeapons.theMainGun.allTargets.Add(ourGameObjects[collidee.ID % 100].tankOverallStatus.theWeapons.theMainGun.allTargets[i]);
                        if (tankOverallStatus.theWeapons.theMainGun.allTargets.Count > 0 && tankOverallStatus.theWeapons.theMainGun.allTargets[0] == -1)
                            tankOverallStatus.theWeapons.theMainGun.allTargets.RemoveAt(0);
                        m1Texture = ((Tank)ourGameObjects[collidee.ID % 100]).m1Texture;
                        powerUp();
                    }
                    // Every contact in the 400s counts toward tankCollision, whether or not
                    // conversion happened.
                    tankCollision++;
                }
                else
                    if (collidee.ID >= 100)
                        collisionCount += 1;

                // Too many contacts set the controller's collisionDetect to -5 times its sign: 5
                // becomes -5, -5 becomes 5 and 0 stays 0. The second flip also clears the
                // destination.
                if (collisionCount > 50 || tankCollision > 30)
                {
                    collisionCount = 0;
                    collisionReset++;
                    tankCollision = 0;
                    tankController.collisionDetect = -5 * Math.Sign(tankController.collisionDetect);
                    if (collisionReset > 1)
                    {
                        tankController.destinationPosition = Vector3.Zero;
                        collisionReset = 0;
                    }
                }



                // TANK HIT
                if (collidee.ID >= 200 && collidee.ID < 300)
                {
                    // Cannon hit from object ID % 100. Damage is this unit's armor times the
                    // shooter's firePower, 0.5 * 1 = 0.5 by default, so without repair six hits
                    // reach the damageTotal of 3 that UpdateStates treats as destroyed. The shot
                    // is then marked dead, so it hits only once.
                    if (collidee.alive == true)
                    {
                        if (ourIndex == tankIndex)
                        {
                            leftVib *= 5;
                            rightVib *= 5;
                        }
                        Cue power = OurContent.soundBank2.GetCue("HIT_Phantom_Melee");
                        emitter.Position = gunPos;
                        // random.Next(2) - 1 gives a pitch of -1 or 0.
                        power.SetVariable("Pitch", (float)(random.Next(2) - 1));
                        power.Apply3D(listener, emitter);
                        power.Play();

                        tankOverallStatus.theDamage.damageLevel += (tankOverallStatus.theDamage.armor * ourGameObjects[collidee.ID % 100].tankOverallStatus.theDamage.firePower);
                        tankOverallStatus.theDamage.damageTotal += (tankOverallStatus.theDamage.armor * ourGameObjects[collidee.ID % 100].tankOverallStatus.theDamage.firePower);
                        if (tankOverallStatus.theTankState == MachineState.Active)
                        {

                            // A hit from a different nonzero team also makes the shooter this
                            // unit's attacking target, until the next UpdateStates tick clears it.
                            if (ourGameObjects[collidee.ID % 100].tankOverallStatus.team != tankOverallStatus.team)
                            {
                                if (ourGameObjects[collidee.ID % 100].tankOverallStatus.team != 0)
                                    tankOverallStatus.theWeapons.theMainGun.targetAttacking = collidee.ID % 100;
                                enemyHits++;
                                if (tankIndex == ourIndex)
                                    displayComm("Taking fire!");
                            }
                            else
                            {
                                friendlyHits++;
                                displayComm("Friendly fire!");
                            }
                        }

                        // Starts a 16-step hit flash from the shell's direction and pushes the
                        // hull with 250 times the shell velocity at the shell position. The shell
                        // is then frozen.
                        collisionTimerStart(collidee.Owner.Position, 16);
                        tankController.impulsePosition = collidee.Owner.Position;
                        tankController.impulseVelocity = collidee.Owner.Velocity * 250f;
                        collidee.alive = false;
                        collidee.Owner.Immovable = true;
                    }

                    bulletAlive = false;
                }
                else
                    if (collidee.ID % 1000 >= 500 && collidee.ID % 1000 < 600)
                    {
                        // Objects in the 500s, by ID % 1000, are told apart by
                        // theBullet.description. A listed pickup is used once: its theBullet is
                        // killed, moved 1000 units up, deactivated and frozen, and the object is
                        // marked dead. Drivetrain, armor and repair pickups act only on the
                        // controlled unit. Hull integrity, missiles and main-gun pickups act on
                        // any unit.
                        if (ourGameObjects[collidee.ID % 100].theBullet.description == "Hull integrity!"
                            || ourGameObjects[collidee.ID % 100].theBullet.description == "Drivetrain upgrade!"
                            || ourGameObjects[collidee.ID % 100].theBullet.description == "Armor upgrade!"
                            || ourGameObjects[collidee.ID % 100].theBullet.description == "Maingun Upgrade!"
                            || ourGameObjects[collidee.ID % 100].theBullet.description == "Missiles!"
                            || ourGameObjects[collidee.ID % 100].theBullet.description == "Repair system!")
                        {
                            ourGameObjects[collidee.ID % 100].theBullet.alive = false;

                            if (ourGameObjects[collidee.ID % 100].theBullet.description == "Hull integrity!")
                            {
                                tankOverallStatus.theDamage.damageTotal -= 1;
                            }
                            if (ourGameObjects[collidee.ID % 100].theBullet.description == "Missiles!")
                            {
                                tankOverallStatus.theWeapons.theMissiles += 3;
                                warning("+3 Missile upgrade.", null);
                                if (profile.currentProfile.verbalReports == 0)
                                    OurContent.soundBank2.GetCue("powerupgrade").Play();
                            }
                            if (ourGameObjects[collidee.ID % 100].theBullet.description == "Maingun Upgrade!")
                            {
                                // (int) truncation of the interval: 1500 becomes 1125, then 843.
                                fireT.Interval = (int)(fireT.Interval * .75f);
                                warning("25% Rate of fire upgrade.", null);
                                if (profile.currentProfile.verbalReports == 0)
                                    OurContent.soundBank2.GetCue("powerupgrade").Play();
                            }
                            if (ourGameObjects[collidee.ID % 100].theBullet.description == "Repair system!" && ourIndex == tankIndex)
                            {
                                tankOverallStatus.theDamage.theDamageRepairSystemState = MachineState.Active;
                                warning("Damage repair system activated.", null);
                            }

                            if (ourGameObjects[collidee.ID % 100].theBullet.description == "Drivetrain upgrade!" && ourIndex == tankIndex)
                            {
                                tankController.maxVelocity *= 1.25f;
                                warning("25% Drivetrain upgrade.", null);
                                if (profile.currentProfile.verbalReports == 0)
                                    OurContent.soundBank2.GetCue("powerupgrade").Play();
                            }

                            if (ourGameObjects[collidee.ID % 100].theBullet.description == "Armor upgrade!" && ourIndex == tankIndex)
                            {
                                // Halving armor halves the damage from later hits, for example 0.5
                                // to 0.25.
                                tankOverallStatus.theDamage.armor /= 2.0f;
                                warning("50% Armor upgrade.", null);
                                if (profile.currentProfile.verbalReports == 0)
                                    OurContent.soundBank2.GetCue("powerupgrade").Play();
                            }

                            displayComm(ourGameObjects[collidee.ID % 100].theBullet.description);
                            ourGameObjects[collidee.ID % 100].theBullet.model3 = null;
                            ourGameObjects[collidee.ID % 100].theBullet.Position += Vector3.Up * 1000;
                            ourGameObjects[collidee.ID % 100].theBullet.PhysicsObject.Body.SetInactive();
                            ourGameObjects[collidee.ID % 100].theBullet.PhysicsObject.Body.Immovable = true;
                            ourGameObjects[collidee.ID % 100].alive = false;
                        }
                        else
                            if (ourGameObjects[collidee.ID % 100].theBullet.description == "Boulder!")
                            {
                                // A boulder adds 0.5 damage, throws 10 dust and 10 mud particles,
                                // and is moved up and frozen, but its object stays alive.
                                tankOverallStatus.theDamage.damageTotal += .5f;
                                for (int i = 0; i < 10; i++)
                                {
                                    dustG.AddParticle(ourGameObjects[collidee.ID % 100].theBullet.Position, Vector3.Zero);
                                    mudG.AddParticle(ourGameObjects[collidee.ID % 100].theBullet.Position, 3f * Vector3.Up + Velocity * theFrictionZ * (float)random.NextDouble());
                                }
                                ourGameObjects[collidee.ID % 100].theBullet.Position += Vector3.Up * 1000;
                                ourGameObjects[collidee.ID % 100].theBullet.PhysicsObject.Body.SetInactive();
                                ourGameObjects[collidee.ID % 100].theBullet.PhysicsObject.Body.Immovable = true;

                            }
                            else
                                if (collisionCount < 3f)
                                {
                                    // Any other contact in the 500s only plays an impact cue, and
                                    // only while collisionCount is below 3, so repeated scraping
                                    // stays quiet.
                                    Cue power2 = OurContent.soundBank2.GetCue("HIT_Phantom_Melee");
                                    emitter.Position = gunPos;
                                    power2.SetVariable("Pitch", (float)(random.Next(2) - 1));
                                    power2.Apply3D(listener, emitter);
                                    power2.Play();
                                }
                    }
                // False only after a cannon hit.
                return bulletAlive;
            }
            catch
            {
                // A failing lookup or event call ends here and reports false.
                return false;
            }
        }

        /// <summary>
        /// One-shot reload: permits the next cannon shot and stops its own timer.
        /// </summary>
        private void fireT_Elapsed(object source, Timer3.ElapsedEventArgs e)
        {
            tankOverallStatus.theWeapons.theMainGun.canThisTankFire = true;
            fireT.Enabled = false;
        }

        /// <summary>
        /// Plays the reload cue once, for the controlled unit only, after the delay that bulletPos
        /// starts.
        /// </summary>
        private void afterFireT_t(object source, Timer3.ElapsedEventArgs e)
        {
            afterFireT.Enabled = false;
            if (ourIndex == tankIndex)
                OurContent.soundBank.GetCue("Reload_SMG").Play();
        }

        /// <summary>
        /// Periodic state tick on UpdateStatesT, separate from the frame update. It handles repair,
        /// dust and rumble; destruction when damageTotal reaches 3 or the hull is upside down; and
        /// the derived machine states. For active units only, it then handles fire clearance, stuck
        /// detection, track marks and target ordering. It ends by clearing targetAttacking, so an
        /// attacker stays targeted only until the next tick unless it hits again.
        /// </summary>
        public void UpdateStates(object source, Timer3.ElapsedEventArgs e)
        {

            // Repair removes 0.015625 / 4 = 0.00390625 per tick from damageTotal, so one point of
            // damage takes 256 ticks to repair.
            try
            {
                // Set the damage level of the tank based upon the damage repair system, hit events and machine state
                #region Update the damage level
                if (tankOverallStatus.theDamage.theDamageRepairSystemState == MachineState.Active && tankOverallStatus.theTankState == MachineState.Active && tankOverallStatus.theDamage.damageTotal > 0)
                    tankOverallStatus.theDamage.damageTotal -= (tankOverallStatus.theDamage.damageRepairValue / 4);
                if (tankOverallStatus.theTankState == MachineState.Active)
                {
                    CreateDust();
                    if (ourIndex == tankIndex)
                        if (profile.currentProfile.vibrate == 0)
                            GamePad.SetVibration(profile.ourControl, leftVib / 10, rightVib / 10);
                    leftVib = MathHelper.Lerp(leftVib, 0, .5f);
                    rightVib = MathHelper.Lerp(rightVib, 0, .5f);
                }
                #endregion

                #region If the total damage is high or near total vs. drivetrain

                // Destruction happens at damageTotal of 3 or more, or when the hull's up axis is
                // at or below the horizon (dot with world up ≤ 0).
                if (tankOverallStatus.theDamage.damageTotal >= 3.0f || Vector3.Dot(Orientation.Up, Vector3.Up) <= 0.0f)
                {
                    if (ourIndex == tankIndex)
                        GamePad.SetVibration(profile.ourControl, 0f, 0f);
                    // damageLevel is raised to the total while the unit is still Active, so smoke
                    // and fire start at full strength.
                    if (tankOverallStatus.theDamage.damageLevel < tankOverallStatus.theDamage.damageTotal)
                        if (tankOverallStatus.theTankState == MachineState.Active)
                        {

                            tankOverallStatus.theDamage.damageLevel = tankOverallStatus.theDamage.damageTotal;

                        }

                    // The fire emitter is created once, above water, from 20 unrotated points out
                    // of RandomPointOnCircle, colored 70% red and 30% white.
                    if (fireEffect == null && tankOverallStatus.theTankState == MachineState.Active)
                    {
                        if (!(isWater && Position.Y <= waterHeight))
                        {

                            Vector3[] fireLocations = new Vector3[numExplosionParticles];
                            for (int i = 0; i < numExplosionParticles; ++i)
                            {
                                RandomPointOnCircle();
                                fireLocations[i] = pointLocation;
                            }
                            fireEffect = new FireEmitterBase(game, numExplosionParticles, ref fireLocations, Vector3.Zero, (new Color(Color.Red.ToVector4() * 0.7f + Color.White.ToVector4() * .3f)));
                            game.Components.Add(fireEffect);
                        }
                    }
                    // Announces the loss to every unit on this team and reports Inactive.
                    // notifyActive is then set to null, so later ticks cannot report again.
                    if (tankOverallStatus.theTankState == MachineState.Active || tankOverallStatus.thePowerState == PowerState.MasterBattery)
                    {
                        for (int i = 0; i < ourGameObjects.Count; i++)
                            if (ourGameObjects[i].tankOverallStatus.team == tankOverallStatus.team)
                            {
                                ourGameObjects[i].displayComm(tankOverallStatus.tankID + " Destroyed.");
                            }
                        if (notifyActive != null)
                            notifyActive(ourIndex, MachineState.Inactive);
                        notifyActive = null;
                    }
                    tankOverallStatus.theTankState = MachineState.Inactive;
                    tankOverallStatus.thePowerState = PowerState.Off;

                    if (bullets.IsPlaying) bullets.Stop(AudioStopOptions.Immediate);
                    fireGun = false;
                }
                #endregion


                #region SET_OVER_ALL_MACHINE_STATE
                // The derived states depend on enum values. ParticleState is the integer part of
                // damageLevel. The drive train is TankState*PowerState/Running with integer
                // division, so only Active (1) * Running (3) / 3 = 1 gives Active; Ignition gives
                // 2/3 = 0, Inactive.
                tankOverallStatus.theDamage.theParticlesState = ((ParticleState)((int)(tankOverallStatus.theDamage.damageLevel)));
                tankOverallStatus.theMotion.theDriveTrainState = (MachineState)((int)(tankOverallStatus.theTankState) * (int)(tankOverallStatus.thePowerState) / (int)(PowerState.Running));
                // The main gun's machine state follows the unit's state.
                tankOverallStatus.theWeapons.theMainGun.theWeaponsMachineState = (tankOverallStatus.theTankState);
                #endregion



                if (tankOverallStatus.theTankState == MachineState.Inactive)
                    return;



                #region Clear the gun to fire

                // Autofire takes the machine gun only at helicopters (unitKind > 0) or team-0
                // objects.
                if (fireGun || (autoGun && isTargetVisible && targetIndex != -1 && (ourGameObjects[targetIndex].tankOverallStatus.unitKind > 0 || ourGameObjects[targetIndex].tankOverallStatus.team == 0)))
                {
                    // fireMachineGun clears this flag again. Without a reason to fire, the looping
                    // bullets cue is paused.
                    clearToFire = true;
                }
                else
                {
                    if (bullets.IsPlaying)
                        bullets.Pause();
                }
                #endregion

                #region Update the movement if the tank is stopped by other peoples tanks
                if (tankController != null)
                    if (tankController.isActive == true)
                    {
                        // Stuck check: the counter passes 25 every 26 ticks. If the unit is
                        // driving automatically and has moved less than 1 unit since the last
                        // check, its destination is cleared, steering is flipped and an airborne
                        // body is pushed down 1 unit.
                        positionCounter++;
                        if (tankOverallStatus.theMotion.theOrders != DriverOrders.FreeDrive && tankOverallStatus.thePowerState == PowerState.Running)
                            if (positionCounter > 25)
                            {
                                if ((Position - oldTankPosition).LengthSquared() < 1.0f)
                                {
                                    tankController.destinationPosition = Vector3.Zero;
                                    tankController.collisionDetect = -5 * Math.Sign(tankController.collisionDetect);
                                    if (tankController.isOnGround == false)
                                    {
                                        tankController.body0.Position += Vector3.Down;
                                        tankController.isOnGround = true;
                                    }
                                }

                                positionCounter = 0;
                                oldTankPosition = Position;
                            }

                        #region Create tread marks

                        // Track points sit 3 units along Forward, 1.3 to the right and 1.0 to the
                        // left, 0.05 (worldScale) above the terrain.
                        newTrackPosition = Position + 1.3f * Orientation.Right + .4f * Orientation.Down + 3 * Orientation.Forward;
                        newTrackPosition.Y = heightMapInfo.GetHeight(newTrackPosition) + worldScale;
                        newTrackPosition2 = Position + 1.0f * Orientation.Left + .4f * Orientation.Down + 3 * Orientation.Forward;
                        newTrackPosition2.Y = heightMapInfo.GetHeight(newTrackPosition2) + worldScale;



                        // A segment is added once the point has moved more than 0.5 units, on the
                        // ground and below height 15. After a move of 2 units or more, no quad is
                        // built, but the start point still moves forward.
                        if ((newTrackPosition - oldTrackPosition).Length() > .5f && newTrackPosition.Y < 15 && tankController.isOnGround)
                        {
                            if ((newTrackPosition - oldTrackPosition).Length() < 2.0f)
                            {
                                // Each side adds two triangles forming a 0.3-wide quad from the
                                // old point to the new, 12 vertices per step in total.
                                verticesList.Add(new VertPosTexNormTan(newTrackPosition, Vector2.Zero, Vector3.Zero, Vector3.Up, Vector3.Zero));
                                verticesList.Add(new VertPosTexNormTan(oldTrackPosition + oldTrackOrientation, new Vector2(1, 1), Vector3.Zero, Vector3.Up, Vector3.Zero));
                                verticesList.Add(new VertPosTexNormTan(oldTrackPosition, new Vector2(0, 1), Vector3.Zero, Vector3.Up, Vector3.Zero));
                                verticesList.Add(new VertPosTexNormTan(newTrackPosition, new Vector2(0, 0), Vector3.Zero, Vector3.Up, Vector3.Zero));
                                verticesList.Add(new VertPosTexNormTan(newTrackPosition + Orientation.Left * .3f, new Vector2(1, 0), Vector3.Zero, Vector3.Up, Vector3.Zero));
                                verticesList.Add(new VertPosTexNormTan(oldTrackPosition + oldTrackOrientation, new Vector2(1, 1), Vector3.Zero, Vector3.Up, Vector3.Zero));

                                verticesList.Add(new VertPosTexNormTan(newTrackPosition2, Vector2.Zero, Vector3.Zero, Vector3.Up, Vector3.Zero));
                                verticesList.Add(new VertPosTexNormTan(oldTrackPosition2 + oldTrackOrientation2, new Vector2(1, 1), Vector3.Zero, Vector3.Up, Vector3.Zero));
                                verticesList.Add(new VertPosTexNormTan(oldTrackPosition2, new Vector2(0, 1), Vector3.Zero, Vector3.Up, Vector3.Zero));
                                verticesList.Add(new VertPosTexNormTan(newTrackPosition2, new Vector2(0, 0), Vector3.Zero, Vector3.Up, Vector3.Zero));
                                verticesList.Add(new VertPosTexNormTan(newTrackPosition2 + Orientation.Left * .3f, new Vector2(1, 0), Vector3.Zero, Vector3.Up, Vector3.Zero));
                                verticesList.Add(new VertPosTexNormTan(oldTrackPosition2 + oldTrackOrientation2, new Vector2(1, 1), Vector3.Zero, Vector3.Up, Vector3.Zero));
                                // Once the list reaches 720, the oldest 12 vertices are dropped,
                                // so it settles at 708 vertices (236 triangles), inside the
                                // 730-slot array.
                                if (verticesList.Count >= 720)
                                {
                                    verticesList.RemoveRange(0, 12);
                                }

                                // The whole list is copied again on every step, because vertices
                                // is what DrawModel4 draws.
                                verticesList.CopyTo(0, vertices, 0, verticesList.Count);
                            }
                            oldTrackPosition = newTrackPosition;
                            oldTrackOrientation = Orientation.Left * .3f;

                            oldTrackPosition2 = newTrackPosition2;
                            oldTrackOrientation2 = Orientation.Left * .3f;
                        }
                        #endregion
                    }
                #endregion

                #region Update the left-over targets
                // Update All Targets
                if (tankOverallStatus.theWeapons.theMainGun.allTargets.Count > 0 && tankOverallStatus.theWeapons.theMainGun.allTargets[0] != -1)
                {
                    // One pass that swaps any later target nearer than the running minimum into
                    // slot 0. After the pass, slot 0 holds the nearest target and becomes the
                    // assigned one. Entries of -1 after slot 0 are skipped.
                    float minDist = (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.allTargets[0]].theBullet.Position - Position).LengthSquared();
                    for (int i = 0; i < tankOverallStatus.theWeapons.theMainGun.allTargets.Count; i++)
                    {
                        if (tankOverallStatus.theWeapons.theMainGun.allTargets[i] != -1)
                        {
                            // get closest target
                            if ((ourGameObjects[tankOverallStatus.theWeapons.theMainGun.allTargets[i]].theBullet.Position - Position).LengthSquared() < minDist && i != 0)
                            {
                                minDist = (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.allTargets[i]].theBullet.Position - Position).LengthSquared();
                                int closestTarget = tankOverallStatus.theWeapons.theMainGun.allTargets[i];
                                tankOverallStatus.theWeapons.theMainGun.allTargets[i] = tankOverallStatus.theWeapons.theMainGun.allTargets[0];
                                tankOverallStatus.theWeapons.theMainGun.allTargets[0] = closestTarget;
                            }
                            // Toxic-waste targets damage units within 50 units (squared distance
                            // below 2500), unless tankIndex is -1 or the team is 45. Each tick
                            // adds 1/(dist² + 1), about 0.0099 at 10 units. The controlled unit's
                            // click chance is 0.02 times clamp(2500/(dist²+1), 1, 10): 20% at 10
                            // units, and 4% at about 31.6 units, where the value truncates to 2.
                            if (tankIndex != -1 && 45 != tankOverallStatus.team && ourGameObjects[tankOverallStatus.theWeapons.theMainGun.allTargets[i]].theBullet.description.Contains("Toxic waste"))
                            {
                                float dist = (ourGameObjects[tankOverallStatus.theWeapons.theMainGun.allTargets[i]].theBullet.Position - Position).LengthSquared();

                                if (dist < 2500)
                                {
                                    if (!radiationWarning && ourIndex == tankIndex)
                                    {
                                        radiationWarning = true;
                                        warning("Radiological Warning!", warnTexture);
                                        OurContent.soundBank.GetCue("radiationwarning").Play();
                                    }
                                    tankOverallStatus.theDamage.damageTotal += 1 / (dist + 1);
                                    tankOverallStatus.theDamage.damageLevel += 1 / (dist + 1);
                                    int triggerNum = (int)MathHelper.Clamp((2500f / (dist + 1)), 1, 10);
                                    if (ourIndex == tankIndex)
                                        if (random.NextDouble() < (.02 * triggerNum))
                                            OurContent.soundBank.GetCue("radiation").Play();
                                }
                                else
                                    radiationWarning = false;
                            }
                        }
                    }
                }
                else
                    if (tankOverallStatus.theWeapons.theMainGun.allTargets.Count > 0)
                        tankOverallStatus.theWeapons.theMainGun.allTargets.RemoveAt(0);
                #endregion


                tankOverallStatus.theWeapons.theMainGun.targetAttacking = -1;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rocks the hull while the engine starts, with an impulse applied 10 up and 1.75 forward
        /// of the position. Sideways strength is 4 times the current interval, with alternating
        /// sign. Intervals 250, 200, 150, 100 and 50 give 1000, 800, 600, 400 and 200, then the
        /// timer stops. The interval is not restored, so a later start begins at 50.
        /// </summary>
        private void ignitionT_Elapsed(object source, Timer3.ElapsedEventArgs e)
        {
            // Rock the tank while the engine starts
            tankController.impulsePosition = Position + 10f * Orientation.Up + 1.75f * Orientation.Forward;
            tankController.impulseVelocity = 4f * Orientation.Left * (float)randomImpulse * (float)ignitionT.Interval;
            tankController.body0.SetActive();
            randomImpulse *= -1;

            // Exhaust smoke follows, its forward speed growing as the interval shrinks.
            if (ignitionT.Interval > 50)
                ignitionT.Interval -= 50;
            else
                ignitionT.Enabled = false;

            // Exhaust smoke
            for (int i = 0; i < 5; i++)
                smokePlumeParticles.AddParticle(Orientation.Left * (float)(2.0 * random.NextDouble() - 1.0) + Orientation.Forward * 4f + Orientation.Up * 0.1f + Position,
                    Orientation.Down * 0.5f + Orientation.Forward * 0.1f * (100f * (float)random.NextDouble() + 200f - ignitionT.Interval) / 7.5f);
        }

        /// <summary>
        /// Damage smoke tick. It caps damageLevel at 4 and emits one smoke puff per whole level.
        /// damageLevel then falls by 2*0.015625 = 0.03125 per tick, so from 4 to 2 takes 64 ticks.
        /// The fire emitter is removed below 2. There is no state check, so this also runs for
        /// destroyed units.
        /// </summary>
        public void particlesT_Elapsed(object source, Timer3.ElapsedEventArgs e)
        {
            if (tankOverallStatus.theDamage.damageLevel > 4f)
                tankOverallStatus.theDamage.damageLevel = 4f;

            for (int i = 0; i < (int)tankOverallStatus.theDamage.damageLevel; i++)
                UpdateSmoke(Position);

            if (tankOverallStatus.theDamage.damageLevel > 0f)
                tankOverallStatus.theDamage.damageLevel -= 2f * tankOverallStatus.theDamage.damageRepairValue;

            if (tankOverallStatus.theDamage.damageLevel < 2f)
            {
                if (fireEffect != null)
                {
                    game.Components.Remove(fireEffect);
                    fireEffect = null;
                }
            }
        }

        /// <summary>
        /// Starts the hit flash. The light offset points 10 units toward pos, the timer ticks at
        /// the given interval, and collisionElapsed counts up from 1.
        /// </summary>
        public void collisionTimerStart(Vector3 pos, int time)
        {
            collisionTime = time;
            collisionElapsed = 1;
            collisionVector = Vector3.Normalize(pos - Position) * 10f;
            collisionT.Interval = time;
            collisionT.Enabled = true;
            collisionReverse = false;
        }

        /// <summary>
        /// Animates vecPos and vecColor by collisionElapsed / collisionTime. With time 16 the step
        /// runs 1, 3, …, 15, 17, turns back at 17 (peak 17/16), then counts down by one to 0. At 0
        /// the light is restored and the timer stops; rising is twice as fast as falling.
        /// </summary>
        private void collisionT_Elapsed(object source, Timer3.ElapsedEventArgs e)
        {
            // Flash the light on the tank from the direction of the hit
            vecPos = (collisionVector + sunDirection * 3f) * (float)collisionElapsed / (float)collisionTime;
            vecColor = tankReflectionColor + new Vector4(1f, .5f, .15f, 1f) * 2f * (float)collisionElapsed / (float)collisionTime;

            if (collisionElapsed <= 0)
            {
                collisionT.Enabled = false;
                vecPos = sunDirection;
                vecColor = tankReflectionColor;
            }

            if (collisionElapsed >= collisionTime)
                collisionReverse = true;

            if (collisionReverse)
                collisionElapsed--;
            else
                collisionElapsed += 2;
        }

        /// <summary>
        /// Stands the gun down toward a rest point 100 units back, farther than the 25 used by
        /// leaveColumn, then stops its own timer.
        /// </summary>
        private void gunTimeout_t(object source, Timer3.ElapsedEventArgs e)
        {
            MainGunStandDown(Vector3.Backward * 100f + .65f * Vector3.Up);
            gunTimeout.Enabled = false;
        }

        /// <summary>
        /// Message timeout: the log ends up cleared, numTexts and commandTarget are reset, and
        /// commT stops.
        /// </summary>
        private void commT_t(object source, Timer3.ElapsedEventArgs e)
        {
            if (tankOverallStatus.theDamage.theDamageRepairSystemState == MachineState.Inactive || tankOverallStatus.theDamage.damageTotal <= 0.0f)
                description2 = "";
            else
                description2 = "Repairing Damage.\n";

            tankOverallStatus.description2 = "";

            commT.Enabled = false;
            numTexts = 0;
            commandTarget = -1;
        }

        /// <summary>
        /// Ends the message block started by powerUp or giveOrders and clears the log.
        /// </summary>
        private void commT2_t(object source, Timer3.ElapsedEventArgs e)
        {
            commT2.Enabled = false;
            description2 = "";
        }

        /// <summary>
        /// Muzzle and barrel direction from the smoothed pose. bulletLoc, relative to Position, is
        /// turretoffset turned 90° past the yaw (turret angle minus 0.015) and scaled by -19.35,
        /// plus fixed hull offsets and adjust, all rotated by Orientation2. firePoint is turned by
        /// cannon pitch then turret yaw, so Backward gives the barrel axis. velocity is that unit
        /// direction, and position is the point 2.4 along it.
        /// </summary>
        public void vectorToTarget(out Vector3 velocity, out Vector3 position, Vector3 firePoint)
        {
            turret2 = TurretRotation - .015f;
            rotX3 = Matrix.CreateRotationX(CannonRotation);

            tempI = Vector3.Transform(turretoffset, Matrix.CreateRotationY(turret2 + MathHelper.Pi / 2));
            tempF = Vector3.Transform(Vector3.Transform(firePoint, rotX3), Matrix.CreateRotationY(turret2));
            bulletLoc = Vector3.Transform((-19.35f * tempI) + m1Offset + carewm1offset + adjust, Orientation2);
            trajectory = bulletLoc + 2.4f * Vector3.Transform(tempF, Orientation2);
            position = trajectory;
            velocity = Vector3.Normalize(trajectory - bulletLoc);
        }

        /// <summary>
        /// Fires the cannon if it has reloaded; a disabled fireT counts as ready. A shot outputs
        /// the muzzle point and direction relative to Position, takes one round (never below 0),
        /// starts fireT and afterFireT, and pushes the hull back with -5000 times the direction, 1
        /// unit above the muzzle. When not ready, both outputs are Vector3.Zero.
        /// </summary>
        public void bulletPos(Physics ourPhysics, out Vector3 velocity, out Vector3 position, Vector3 firePoint)
        {
            if (!fireT.Enabled)
                tankOverallStatus.theWeapons.theMainGun.canThisTankFire = true;

            if (tankOverallStatus.theWeapons.theMainGun.canThisTankFire)
            {
                if (amunition > 0)
                    amunition -= 1;
                vectorToTarget(out velocity, out position, firePoint);

                tankOverallStatus.theWeapons.theMainGun.canThisTankFire = false;
                fireT.Enabled = true;

                tankController.impulsePosition = position + Position + Vector3.Up;
                tankController.impulseVelocity = (-velocity) * 5000;
                afterFireT.Enabled = true;

            }
            else
            {
                velocity = Vector3.Zero;
                position = Vector3.Zero;
            }
        }



        /// <summary>
        /// Hull-space offset that vectorToTarget adds into bulletLoc.
        /// </summary>
        public Vector3 adjust = new Vector3(.025f, -3.318f, -.220f);

        #endregion
        #region Fire Gun

        /// <summary>
        /// This function fires the machine gun and checks for game object hits
        /// </summary>
        /// <param name="ourPhysics"></param>
        public void fireMachineGun(ref Physics ourPhysics)
        {
            // An inactive unit only silences the bullets cue. Otherwise one burst is traced:
            // manual fire from the camera along its view, automatic fire from the muzzle toward
            // the target. A 100-unit segment is tested against the physics world. A hit on a
            // nonzero-team object adds 0.025 to both damage counters, a team-0 object gets
            // addDamage(0.1), and skin 2 plays the bullets cue with dust. Both triggers are
            // cleared afterward.
            if (tankOverallStatus.theTankState == MachineState.Inactive)
            {
                if (bullets.IsPlaying)
                    bullets.Stop(AudioStopOptions.Immediate);
                fireGun = false;
            }
            else
            {
                clearToFire = false;
                try
                {
                    if (!fireGun)
                    {
                        // With no target and no manual trigger, flightPath and gunRay keep their
                        // last values, so the burst repeats the previous ray.
                        if (!(targetIndex == -1))
                        {
                            flightPath = Vector3.Normalize(ourGameObjects[targetIndex].Position - Position2 - bulletLoc);
                            // The ray starts 2.45 along the path from the muzzle, shifted 0.27
                            // sideways by the cross product with the hull's up axis.
                            gunRay = Position2 + bulletLoc + .45f * flightPath - .27f * Vector3.Cross(Orientation2.Up, flightPath) + 2.0f * flightPath;
                        }
                    }
                    else
                    {
                        flightPath = Vector3.Normalize(camera.Target - camera.Position);
                        gunRay = camera.Position + 2.0f * flightPath;
                    }

                    // Segment takes an origin and a delta, so the ray spans 100 units.
                    gunSeg = new Segment(gunRay, flightPath * 100.0f);

                    try
                    {
                        // gunSkin is reset first, so an intersection that throws, whose exception
                        // is ignored, reads as a miss.
                        gunSkin = null;
                        ourPhysics.PhysicsSystem.CollisionSystem.SegmentIntersect(
                                    out gunDist, out gunSkin, out gunPos, out gunNormal, gunSeg, gunPred);
                    }
                    catch { }
                    //If a target is hit
                    if (gunSkin != null)
                    {
                        if (gunSkin.ID != 2)
                        {
                            if (ourGameObjects[gunSkin.ID % 100].tankOverallStatus.team != 0)
                            {
                                ourGameObjects[gunSkin.ID % 100].tankOverallStatus.theDamage.damageLevel += .025f;
                                ourGameObjects[gunSkin.ID % 100].tankOverallStatus.theDamage.damageTotal += .025f;
                            }
                            else
                                ourGameObjects[gunSkin.ID % 100].theBullet.addDamage(.1f);
                            gunHit = OurContent.soundBank2.GetCue("HIT_MachineGun");
                            emitter.Position = gunPos;
                            // random.Next(3) - 2 gives a pitch of -2, -1 or 0.
                            gunHit.SetVariable("Pitch", (float)(random.Next(3) - 2));
                            gunHit.Apply3D(listener, emitter);
                            gunHit.Play();
                            openfire.AddParticle(gunPos, gunNormal);
                            powderG.AddParticle(gunPos, gunNormal);
                            powderG.AddParticle(gunPos, gunNormal);
                            dustG.AddParticle(gunPos, gunNormal);
                            openSmoke.AddParticle(gunPos, gunNormal);
                        }
                        else
                        {
                            emitter.Position = gunPos;
                            bullets.SetVariable("Pitch", (float)(random.Next(2) - 1));
                            bullets.Apply3D(listener, emitter);
                            if (bullets.IsPaused)
                                bullets.Resume();
                            else
                                if (bullets.IsPlaying == false)
                                {
                                    bullets.Play();
                                }
                            openfire.AddParticle(gunPos, gunNormal);
                            dustG.AddParticle(gunPos, gunNormal);
                            dustG.AddParticle(gunPos, gunNormal);
                            dustG.AddParticle(gunPos, gunNormal);
                            dustG.AddParticle(gunPos, gunNormal);
                            openSmoke.AddParticle(gunPos, gunNormal);
                        }
                    }
                    // The muzzle cue and two flash particles play every burst, hit or miss, with
                    // the flash moving along the path plus the hull velocity.
                    gunFire = OurContent.soundBank2.GetCue("Fire_PM42");
                    emitter.Position = gunRay;
                    gunFire.Apply3D(listener, emitter);
                    gunFire.Play();
                    openfire.AddParticle(gunRay - 2.0f * flightPath, 2.0f * flightPath + Velocity);
                    openfire.AddParticle(gunRay - 2.0f * flightPath, 2.0f * flightPath + Velocity);

                }
                catch
                {
                }

                fireGun = false;
                autoGun = false;
            }

        }
        #endregion
        #region TANK_ENUM_DEFINATIONS

        /// <summary>
        /// Activation carries a unit index and its new state; NotifyNewUnit and Warning carry
        /// message text.
        /// </summary>
        public delegate void Activation(int id, MachineState state);
        public delegate void FireEventHandler(Vector3 pos, int time, float range, float amp);
        public delegate void NotifyNewUnit(int id, string text);
        public delegate void Warning(string targets, Texture2D texture);

        // Related to the current mode of the tank
        public enum MachineState { Inactive, Active };

        /// <summary>
        /// The numeric values matter: UpdateStates multiplies MachineState by PowerState and
        /// divides by Running (3) to derive the drive train state.
        /// </summary>
        public enum PowerState { Off, MasterBattery, Ignition, Running };
        // Related to the attack state of the tank
        public enum AttackState { None, Standby, Attack, Retreat, NA = None };
        // Related to the high level command state - does the tank
        // follow a commanding tank, fire on site, or patrol
        public enum CommandState { None = -1, FollowMe, FireOnSite, Patrol };
        // Related to the manual or automatic mode for driver
        public enum DriverOrders { AutoDrive, FreeDrive };
        /// <summary>
        /// giveOrders steps DriverOrders and GunnerOrders within the range 0 to 1, so added values
        /// would need those bounds widened.
        /// </summary>
        public enum GunnerOrders { Autofire, FreeFire };

        // Related to the state of the particles
        public enum ParticleState { None, SmokePlume, RingOfFire, Explosions, Destroyed };
        // Related to the throttle setting of the engine
        public enum ThrottleState { None, OneQuarter, OneHalf, ThreeQuarters, Full, Max = Full };

        // Related to the state of the main gun
        public enum WeaponsState { None, Free, GunAim, GunLock, GunStandDown };


        /// <summary>
        /// Standing aliases None, and Free makes UpdateTank skip followColumn. ThrottleState.Full
        /// (4) is the divisor for maxThrottleSpeed, and ParticleState is cast from the integer part
        /// of damageLevel.
        /// </summary>
        public enum MobileState { None, Free, FollowMe, Patrol, Persue, Proceed, Standing = None };
        /// <summary>
        /// Values 0 to 2 are the pages of orderIndex in giveOrders, whose clamp ends at Command.
        /// </summary>
        public enum SelectState { Driver, Gunner, Command };

        /// <summary>
        /// Which target the gunner is locked on
        /// </summary>
        public enum TargetState { None, Closest, Attacking, Assigned, Secondary };
        #endregion


        #region Variables

        public float centerRot = 0;
        public int hits = 0;

        /// <summary>
        /// Read in Load when the Motion objects are built and in turretAquire as steering gains.
        /// tankReflectionColor, (1.4, 1.2, 1.0, 2), is the hull light color restored after each hit
        /// flash.
        /// </summary>
        public float turretAccelerationValue = 0.0012f;
        public float cannonAccelerationValue = 0.0012f;
        public Vector4 tankReflectionColor = new Vector4(.7f, .6f, .5f, 1f) * 2;
        #endregion
    }
}
