using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using Innovation;
#if !WINDOWS
using Microsoft.Xna.Framework.Storage;
#endif
using JigLibX.Geometry;
using JigLibX.Collision;
using JigLibX.Physics;
namespace Xbox360Game1
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        const float sizeOfTank = 0.05f;
        const int maxTanks = 24;
        const string userPreferencesFile = "UserPreferences.xml";
        const float rotationSpeed = 0.3f;
        const float moveSpeed = 100f;
        const float TimeBetweenSmokePlumePuffs = .5f; // seconds
        const float TimeBetweenExplosions = 2f; // seconds
        const float missilePower = 30.0f;
        const int numMissiles = 24;
        const int maxMissileDistance = 25000;
        const float SphereVelocity = 2.0f;
        const float SphereTurnSpeed = 0.01f;
        const float SphereRadius = 12f;
        const int numTreads = 10;
        const int InitialInstanceCount = 6;
        readonly Vector3 CameraPositionOffsetConstant1 = new Vector3(0.0f, 2f, -5.0f);
        readonly Vector3 CameraPositionOffsetConstant2 = new Vector3(0.0f, 1.65f, 0.0f);
        readonly Vector3 CameraPositionOffsetConstant3 = new Vector3(0.0f, 0.45f, 2.3f);
        readonly Vector3 tankPositionOffset = new Vector3(0.0f, -50, -200);
        Vector3 CameraPositionOffset = new Vector3(0.0f, 2f, -5.0f);
        Vector3 CameraPositionOffsetRunning = new Vector3(0f, 2f, -5f);
        bool ourCamera = false;
        public Vector3 absoluteWorldScale = new Vector3(1.0f, 1.0f, -1.0f);
        ContentManager Content2;
        GraphicsDeviceManager graphics;
        GraphicsDevice device;
        Viewport gunnerViewport;
        Viewport driverViewport;
        Viewport commanderViewport;
        Viewport mainViewport;
        Viewport defaultViewport;
        SpriteBatch spriteBatch;
        Rectangle viewportRect;
        SpriteFont font;
        Matrix projectionMatrix;
        Matrix projectionMatrix2;
        Matrix viewMatrix;
        Random random = new Random();
        Innovation.FPSCamera camera;
        public HeightMapInfo heightMapInfo;
        private MusicPlayer theAudio = null;
        Vector2 scoreDrawPoint = new Vector2(0.1f, 0.1f);
        string gunnerData = "";
        private int tankIndex = 0;
        float checkTargetRotation = 0f;
        int numUnitsPerColumn = 1;
        int numTeams = 2;
        int ourTankID = 4500;
        int baseTankId = 4300;
        private int numTanks = 0;
        private int numHelos = 0;
        string levelMapFile = "heightmap2";
        string levelFile = "heightmap2";
        Data missionData = null;
        float panelScale = 1.0f;
        string[] commandData = new string[4];
        bool mouseActive = false;
        bool hudActive = true;
        Model[] treads = new Model[numTreads];
        float leftrightRot = MathHelper.PiOver2;
        float updownRot = -MathHelper.PiOver4 / 2;
        Vector4 ourAmbient = Color.LightBlue.ToVector4();
        Vector3 CameraTargetOffset = new Vector3(0.0f, 4.0f, -1.0f);
        Vector3 CameraUp = Vector3.Up;
        Vector3 cameraPosition = new Vector3(130.0f, 50.0f, 10.0f);
        Vector3 windDirection = new Vector3(0f, 0f, 1f);
        bool freeFlight = false;
        ParticleSystem explosionParticles = null;
        ParticleSystem trailp = null;
        ParticleSystem explosionSmokeParticles = null;
        ParticleSystem projectileTrailParticles = null;
        ParticleSystem smokePlumeParticles = null;
        ParticleSystem fireParticles = null;
        ParticleSystem openfire = null;
        ParticleSystem openSmoke = null;
        ParticleSystem dustG = null;
        ParticleSystem mudG = null;
        ParticleSystem powderG = null;
        ParticleSystem bulletFire = null;
        ParticleSystem bulletSmoke = null;
        ParticleSystem explosion2 = null;
        List<Projectile> projectiles = new List<Projectile>();
        public TerrainMap ourTerrain = null;
        ThreadCode physicsCode = null; int threadIndex = -1;
        ThreadCode physicsCode2 = null; int threadIndex2 = -1;
        ThreadCode physicsCode3 = null; int threadIndex3 = -1;
        ThreadCode physicsCode4 = null; int threadIndex4 = -1;
        bool threadSwitch = false;
        bool threadSwitch3 = false;
        bool threadSwitch4 = false;
        string loadingText = "";
        int loadingTicks = 0;
        bool closeWindow = false;
        Exception exc = null;
        bool showData = false;
        MenuWindow oldMenuSelection = null;
        int cameraToggle = 1;
        bool lastSign = false;
        public LensFlareComponent lensFlare;
        int radarsBuilt = 0;
        private List<GameObject> ourGameObjects;
        Timer3 tmgr;
        ThreadManager tmgr2;
        Bullet[] missiles;
        Tank[] tanks;
        Helo[] helos;
        Vector3 cityPosition;
        Timer3 interfaceT = null;
        Timer3 interfaceT2 = null;
        GamePadState currentGamePadState;
        Color ColorRed = Color.Green;
        int ourDamage = 0;
        float theDamage = 1;
        MenuControl menuControl;
        public Vector3 explosionLocation;
        Ocean ocean;
        Effect bumpmapEffect;
        Effect bumpmapEffect2;
        Effect baseEffect;
        Model boxModel;
        Model sphereModel;
        Model tankModel;
        Model skyboxModel;
        Model sixlinks;
        Matrix cameraRotation;
        float incr = 0f;
        float lastTime = 0f;
        string messageBox = null;
        bool isgo = false;
        bool resetGame = false;
        float theRight = 0;
        float theLeft = 0;
        float[,] heightData;
        TextureCube skyboxTexture;
        TextureCube skyboxTextures2;
        Texture2D[] skyboxTextures;
        Texture2D ourPanel;
        Texture2D choices;
        Texture2D damageMeter;
        Texture2D menuImage;
        Texture2D target1;
        Texture2D target2;
        Texture2D buttonA;
        Texture2D needle;
        Texture2D viewBack;
        Vector2 origin2;
        Color targetColor;
        Innovation.Physics ourPhysics;
        DateTime startTime;
        DateTime stopTime;
        double time;
        double previousTime;
        Effect bumpmapEffect3;
        Vector3 cameraRotatedUpVector;
        float oldTime;
        Texture2D bumpgrassTexture;
        string theMeter;
        private GamePadState lastGamePadState;
        float intermediate;

        public Game1()
        {
            Activated += new EventHandler<EventArgs>(Game1_Activated);
            Deactivated += new EventHandler<EventArgs>(Game1_Deactivated);
            graphics = new GraphicsDeviceManager(this);
            graphics.GraphicsProfile = GraphicsProfile.HiDef;
            Content = new ContentManager(Services);
            Content.RootDirectory = "Content";
            Content2 = new ContentManager(Services);
            Content2.RootDirectory = "Content";
            OurContent.Content = Content2;
            Components.Add(new GamerServicesComponent(this));
            Components.Add(new VirtualGamePad(this));
            IsFixedTimeStep = false;
            graphics.SynchronizeWithVerticalRetrace = true;
            graphics.PreferredBackBufferWidth = 1024;
            graphics.PreferredBackBufferHeight = 768;
            graphics.ApplyChanges();
            lensFlare = new LensFlareComponent(this);
            Components.Add(lensFlare);
            tmgr2 = new ThreadManager(this);
            Components.Add(tmgr2);

            physicsCode = new ThreadCode(this.Update2);
            if (physicsCode2 == null)
                physicsCode2 = new ThreadCode(Timer2.actionTimer);
            threadIndex2 = tmgr2.AddThread2(physicsCode2, 0, 1);

            if (physicsCode3 == null)
                physicsCode3 = new ThreadCode(cycle);

            Particles();
        }
      
        void Game1_Deactivated(object sender, EventArgs e)
        {
            try{
            if (theAudio != null)
                theAudio.pause();
              
		    OurContent.audioCategory.Pause();
            OurContent.audioCategory.SetVolume(0.0f);
            }
            catch
            {
            }
        }

        void Game1_Activated(object sender, EventArgs e)
        {
            try
            {
                if (theAudio != null)
                    theAudio.resume();
                if (MediaState.Stopped == MediaPlayer.State)
                {
                    if (theAudio != null)
                        theAudio.reset();
                    if (theAudio != null)
                        theAudio.play();
                }
			    OurContent.audioCategory.Resume();
                if (!menuControl.menusRunning)
                {
                    OurContent.audioCategory.SetVolume(.5f);
                }
            }
            catch
            {
            }
        }

        void Particles()
        {
            if (trailp != null)
                Components.Remove(trailp);
            if (explosionParticles != null)
                Components.Remove(explosionParticles);
            if (explosionSmokeParticles != null)
                Components.Remove(explosionSmokeParticles);
            if (projectileTrailParticles != null)
                Components.Remove(projectileTrailParticles);
            if (smokePlumeParticles != null)
                Components.Remove(smokePlumeParticles);
            if (fireParticles != null)
                Components.Remove(fireParticles);
            if (openfire != null)
                Components.Remove(openfire);
            if (openSmoke != null)
                Components.Remove(openSmoke);
            if (mudG != null)
                Components.Remove(mudG);
            if (dustG != null)
                Components.Remove(dustG);
            if (powderG != null)
                Components.Remove(powderG);
            if (bulletFire != null)
                Components.Remove(bulletFire);
            if (bulletSmoke != null)
                Components.Remove(bulletSmoke);
            if (explosion2 != null)
                Components.Remove(explosion2);
            
            trailp = null;
            explosionParticles = null;
            explosionSmokeParticles = null;
            projectileTrailParticles = null;
            smokePlumeParticles = null;
            fireParticles = null;
            openfire = null;
            openSmoke = null;
            mudG = null;
            dustG = null;
            powderG = null;
            bulletFire = null;
            bulletSmoke = null;
            explosion2 = null;           

            trailp = new ExplosionParticleSystem(this, Content);
            explosionParticles = new ExplosionParticleSystem(this, Content);
            trailp = new ExplosionParticleSystem(this, Content);
            explosionSmokeParticles = new ExplosionSmokeParticleSystem(this, Content);
            projectileTrailParticles = new ProjectileTrailParticleSystem(this, Content);
            smokePlumeParticles = new SmokePlumeParticleSystem(this, Content);
            fireParticles = new FireParticleSystem(this, Content);
            openfire = new Openfire(this, Content);
            openSmoke = new OpenSmoke(this, Content);
            mudG = new mud(this, Content);
            dustG = new dust(this, Content);
            powderG = new powder(this, Content);
            bulletFire = new BulletFire(this, Content);
            bulletSmoke = new OpenSmoke(this, Content);
            explosion2 = new Explosion2(this, Content);
            trailp.DrawOrder = 100;
            smokePlumeParticles.DrawOrder = 100;
            explosionSmokeParticles.DrawOrder = 200;
            projectileTrailParticles.DrawOrder = 300;
            explosionParticles.DrawOrder = 400;
            fireParticles.DrawOrder = 500;
            openfire.DrawOrder = 500;
            openSmoke.DrawOrder = 400;
            dustG.DrawOrder = 100;
            mudG.DrawOrder = 500;
            powderG.DrawOrder = 400;
            bulletFire.DrawOrder = 400;
            bulletSmoke.DrawOrder = 400;
            explosion2.DrawOrder = 200;

            Components.Add(trailp);
            Components.Add(explosionParticles);
            Components.Add(explosionSmokeParticles);
            Components.Add(projectileTrailParticles);
            Components.Add(smokePlumeParticles);
            Components.Add(fireParticles);
            Components.Add(openfire);
            Components.Add(openSmoke);
            Components.Add(mudG);
            Components.Add(dustG);
            Components.Add(powderG);
            Components.Add(bulletFire);
            Components.Add(bulletSmoke);
            Components.Add(explosion2);            
        }

        protected override void Initialize()
        {
            #region set tank and viewport positions and variables,game setup
            float aspectRatio;
            if (graphics.IsFullScreen)
                aspectRatio = (float)graphics.GraphicsDevice.Viewport.Width / graphics.GraphicsDevice.Viewport.Height;
            else
            	aspectRatio = (float)(graphics.GraphicsDevice.Viewport.Width) / (graphics.GraphicsDevice.Viewport.Height);
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, 0.1f, 300.0f);
            projectionMatrix2 = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, .1f, 50.0f);
            GlobalShaderFog.FogAltitudeScale = 50;
            GlobalShaderFog.FogColor = Color.White;
            GlobalShaderFog.FogFar = 300;
            GlobalShaderFog.FogNear = 0.0f;
            GlobalShaderFog.FogOn = true;
            GlobalShaderFog.FogThining = 2000;
            ourGameObjects = new List<GameObject>();
            missiles = new Bullet[numMissiles];
            tanks = new Tank[maxTanks];
            helos = new Helo[numTreads];
            device = graphics.GraphicsDevice;
            spriteBatch = new SpriteBatch(device);
            mainViewport = device.Viewport;
            defaultViewport = device.Viewport;
            gunnerViewport = device.Viewport;
            driverViewport = device.Viewport;
            commanderViewport = device.Viewport;

            //viewport set up
            commanderViewport.Height = (int)(device.Viewport.Height / 4 * 170 / 192 * .85f);
            commanderViewport.Width = (int)(device.Viewport.Width / 3 * 236 / 256 * .9f);
            commanderViewport.X = 475;
            commanderViewport.Y = 510;
            driverViewport.Height = (int)(device.Viewport.Height / 4 * 170 / 192 * .9f);
            driverViewport.Width = (int)(device.Viewport.Width / 4 * 236 / 256 * .9f);
            driverViewport.X = 100;
            driverViewport.Y = 520;
            gunnerViewport.Height = (int)(device.Viewport.Height / 4 * 170 / 192 * .9f);
            gunnerViewport.Width = (int)(device.Viewport.Width / 4 * 236 / 256 * .9f);
            gunnerViewport.X = 712;
            gunnerViewport.Y = 520;

            defaultViewport.X = 0;
            defaultViewport.Y = 0;
            defaultViewport.Width = device.Viewport.Width;
            defaultViewport.Height = device.Viewport.Height * 4 / 4;
            device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.CornflowerBlue, 1.0f, 0);

            menuImage = Content.Load<Texture2D>("Textures\\intro2");
            ourPanel = Content.Load<Texture2D>("Guages\\sidePanel");
            choices = Content.Load<Texture2D>("Textures\\change_level2");
            device.Viewport = defaultViewport;
            viewportRect = new Rectangle(0, 0, 20, numTreads);
            
            for (int i = 0; i < commandData.Length; i++)
                commandData[i] = " ";
            base.Initialize();
        #endregion
        }
        private Model LoadModel(string assetName, out Texture2D[] textures, Effect ourEffect)
        {
            bumpmapEffect2 = ourEffect.Clone();
            Model newModel = Content2.Load<Model>(assetName);
            textures = new Texture2D[newModel.Meshes.Count];
            foreach (ModelMesh mesh in newModel.Meshes)
                foreach (ModelMeshPart part in mesh.MeshParts)
                    part.Effect = bumpmapEffect2;            
            return newModel;
        }
        private Model LoadTank(string assetName, out Texture2D[] textures, Effect ourEffect)
        {
            bumpmapEffect3 = ourEffect.Clone();
            Model newModel = Content.Load<Model>(assetName);
            textures = new Texture2D[newModel.Meshes.Count];
            foreach (ModelMesh mesh in newModel.Meshes)
                foreach (ModelMeshPart part in mesh.MeshParts)
                    part.Effect = bumpmapEffect3;
            return newModel;
        }        
        void createTank(int ID, Vector3 tankPosition)
        {
            int index = numTanks;
            tanks[index] = new Tank(0, tankModel, bumpmapEffect3, ref ourGameObjects, "M1A1 Abrams tank", this, Content2);
            tanks[index].initialPosition = tankPosition;
            // The first tank (index 0) meets only itself, whose team 0 never matches, so it leads.
            for (int j = Math.Max(index - 1, 0); j >= 0; j--)
            {
                if (tanks[j].tankOverallStatus.team == ID / 100)
                {
                    tanks[index].tankOverallStatus.tankID = tanks[j].tankOverallStatus.tankID + 1;
                    tanks[index].tankOverallStatus.team = tanks[j].tankOverallStatus.team;
                    tanks[index].leadIndex = tanks[j].ourIndex;
                    tanks[index].tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.FollowMe;
                    break;
                }
                else if (j == 0)
                {
                    tanks[index].tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.None;
                    tanks[index].tankOverallStatus.tankID = ID;
                    tanks[index].tankOverallStatus.team = ID / 100;
                    tanks[index].leadIndex = -1;
                }
            }
            TankObject ourTank = new TankObject(new Vector3(2.8f, 0.8f, 5.5f), tanks[index].initialPosition, new Vector3(0, 0, 0));
            tanks[index].theBullet = new PhysicsActor(null, ourTank);            
            // Make the body actually respond to collisions and gravity
            tankPosition.Y = heightMapInfo.GetHeight(tankPosition) + .5f;
            tanks[index].theBullet.PhysicsObject.Body.Position = tankPosition;
            tanks[index].theBullet.PhysicsObject.CollisionSkin.callbackFn += tanks[index].handleCollisionDetection;
            tanks[index].theBullet.Scale = new Vector3(2.8f, 0.8f, 5.5f);
            tanks[index].theBullet.PhysicsObject.Mass = 500;
            tanks[index].theBullet.PhysicsObject.CollisionSkin.ID = 400 + ourGameObjects.Count;
            tanks[index].theBullet.PhysicsObject.Velocity = Vector3.Zero;
            tanks[index].Controller = new ObjectController();
            PhysicsSystem.CurrentPhysicsSystem.AddController(tanks[index].Controller);
            tanks[index].Controller.Initialize(tanks[index].theBullet.PhysicsObject.Body);
            // Add the fire event handler to this object
            tanks[index].fireMainGun += new Tank.FireEventHandler(pointLight);
            tanks[index].SunDirection = lensFlare.LightDirection;
            tanks[index].tankReflectionColor = new Vector4(lensFlare.sunColor, 1);
            tanks[index].Load(Content,ref heightMapInfo);
            tanks[index].currenttankPosition();
            tanks[index].dustG = dustG;
            tanks[index].mudG = mudG;
            tanks[index].fireParticles = fireParticles;
            tanks[index].smokePlumeParticles = smokePlumeParticles;
            tanks[index].explosionParticles = explosionParticles;
            tanks[index].explosionSmokeParticles = explosionSmokeParticles;
            tanks[index].openfire = bulletFire;
            tanks[index].openSmoke = bulletSmoke;
            tanks[index].powderG = powderG;
            tanks[index].ourIndex = ourGameObjects.Count;
            tanks[index].isWater = ourTerrain.isWater;
            tanks[index].waterHeight = ourTerrain.waterHeight;
            tanks[index].notifyActive += new Tank.Activation(notifyActive);
            ourGameObjects.Add(tanks[index]);
            Components.Add(tanks[index]);
            numTanks++;
        }
    }
}
