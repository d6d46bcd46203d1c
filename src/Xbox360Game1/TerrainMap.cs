/*
 * Builds a terrain from a heightmap texture and draws it together with the player's HUD and radar.
 * The constructor first runs CreateCity, which reads saved placements and matches them to the
 * floor plan. It then runs LoadVertices, which turns the heightmap's red channel into heights and
 * builds a triangle-strip mesh with blended layer weights and averaged normals. That data goes to
 * HeightMapInfo, Billboards and a physics terrain. Once the caller has set tanks and tankIndex,
 * timers, UpdateTerrain and checkTarget move the aim point and pick the object in the sight, and
 * the draw methods render sky, terrain, hit marks and minimap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Xml.Serialization;
using Innovation;
using JigLibX;
using JigLibX.Collision;
using JigLibX.Geometry;

namespace Xbox360Game1
{
    public class TerrainMap : IDisposable
    {
        public delegate void Warning();

        public event Warning warning;
        #region Declarations
        /// <summary>
        /// Bump-mapped vertex. Each element's byte offset in VertexDeclaration is the sum of the
        /// sizes before it: Position 0, TexCoords 12, Normal 20, Tangent 32, Binormal 44.
        /// Reordering or adding a field means changing the offsets and SizeInBytes together.
        /// </summary>
        public struct VertPosTexNormTan : IVertexType
        {
            // Vertex declarations
            public Vector3 Position;         // 12 bytes
            public Vector2 TexCoords;        // 8 bytes
            public Vector3 Normal;           // 12
            public Vector3 Tangent;          // 12
            public Vector3 Binormal;         // 12

            /// <summary>
            /// 56 is 44, the binormal's offset, plus its own 12 bytes, which is the stride the
            /// declaration implies.
            /// </summary>
            public static readonly int SizeInBytes = 12 + 8 + 12 + 12 + 12;      // 56

            // So the GPU knows what our vertex declaration is like
            public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
                new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                new VertexElement(12, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement(20, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
                new VertexElement(32, VertexElementFormat.Vector3, VertexElementUsage.Tangent, 0),
                new VertexElement(44, VertexElementFormat.Vector3, VertexElementUsage.Binormal, 0));

            public VertPosTexNormTan(Vector3 Position, Vector2 TexCoords, Vector3 Normal, Vector3 Tangent, Vector3 Binormal)
            {
                this.Position = Position;
                this.TexCoords = TexCoords;
                this.Normal = Normal;
                this.Tangent = Tangent;
                this.Binormal = Binormal;
            }

            // For interface
            VertexDeclaration IVertexType.VertexDeclaration
            {
                get { return VertexDeclaration; }
            }

        }


        /// <summary>
        /// Point sprite vertex of 16 bytes: a position at offset 0 and a size float at offset 12,
        /// right after the three position floats. hudArray holds one of these, which Hud places at
        /// hudPosition.
        /// </summary>
        public struct VertexPointSprite : IVertexType
        {
            public Vector3 position;
            public float pointSize;

            public static int SizeInBytes = (3 + 1) * sizeof(float);   // 16
            public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
                        new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                        new VertexElement(sizeof(float) * 3, VertexElementFormat.Single, VertexElementUsage.PointSize, 0)
                        );

            public VertexPointSprite(Vector3 position, float pointSize)
            {
                this.position = position;
                this.pointSize = pointSize;
            }
            VertexDeclaration IVertexType.VertexDeclaration
            {
                get { return VertexDeclaration; }
            }
        }


        /// <summary>
        /// Describes one placeable object or object type. XmlSerializer reads and writes lists of
        /// these in Load and Save through the public fields. SetUpVertices stamps a copy's position
        /// X and Z with the floor plan cell that holds it.
        /// </summary>
        public struct missionLevel
        {
            public Vector3 position;
            public Vector3 rotation;
            public float modelScale;
            public Vector3 boxScale;
            public Vector3 offset;
            public string model;
            public string texture;
            public string bump;
            public string target;
            public Vector3 rePosition;
            public string technique;
            public int physics;
            public int explosive;
            public int damage;
            public int avoid;

            /// <summary>
            /// Only this constructor gives these defaults. A struct made with new missionLevel()
            /// has every field zero or null instead, including technique, damage and avoid.
            /// </summary>
            public missionLevel(float ms, Vector3 bs, string m, string t, string b)
            {
                modelScale = ms;
                boxScale = bs;
                model = m;
                texture = t;
                bump = b;
                target = "";
                rotation = Vector3.Zero;
                position = Vector3.Zero;
                offset = Vector3.Zero;
                rePosition = Vector3.Zero;
                technique = "DiffuseSpecular20";
                physics = 0;
                explosive = 0;
                damage = 4;
                avoid = 1;

            }
        }
        public bool isBillboards = false;

        /// <summary>
        /// Loaded data for one structure type. The constructor and SaveModels read ourStructures by
        /// the same index as ourLevels, so it needs at least as many entries as ourLevels.
        /// </summary>
        public struct buildingModel
        {
            public Vector3 Position;
            public Vector3 Scale;
            public Model ourModels;
            public Texture2D[] ourTextures;
            public Texture2D bumpTexture;
            public Effect ourEffects;
            public float modelScale;
            public int currentBuilding;
            public string target;
            public string technique;
            public string[] textureFiles;
        }

        Model skyboxModel;
        TextureCube skyboxTexture;

        /// <summary>
        /// Created in LoadVertices from the finished heights and vertices, and unloaded in Dispose.
        /// </summary>
        public Billboards billboard;

        /// <summary>
        /// Results of the last segment test in checkTarget. They are fields so the out arguments of
        /// SegmentIntersect have storage, and gunSeg and gunPred are built once and reused on every
        /// check.
        /// </summary>
        float gunDist;

        Color ourColor;
        CollisionSkin gunSkin;
        Vector3 gunPos;
        Vector3 gunNormal;
        ImmovableSkinPredicate gunPred = new ImmovableSkinPredicate();
        Segment gunSeg = new Segment(Vector3.Zero, Vector3.Zero);

        /// <summary>
        /// commanderTarget is the object index taken from the skin hit by checkTarget, or -1 when
        /// nothing valid is hit. targetCount counts checks in a row that hit that same index,
        /// compared through oldCommanderTarget. commandT raises clearToCheck and checkTarget lowers
        /// it, so the segment test runs at most once per commandT tick.
        /// </summary>
        public int commanderTarget = -1;
        public int targetCount = 0;
        int oldCommanderTarget = -1;
        bool clearToCheck = false;

        /// <summary>
        /// Only their colour channels matter, because UpdateTerrain copies the menu's current alpha
        /// into them before assigning either to menuAlpha.
        /// </summary>
        private Color colorFriend = new Color(new Vector4(Color.White.ToVector3(), 1.0f));
        private Color colorEnemy = new Color(new Vector4(Color.Red.ToVector3(), 1.0f));




        #region Private members

        /// <summary>
        /// Hit marks from hitTerrain, six vertices (two triangles) per cell. vertices2 is the array
        /// copy that DrawModel4 draws. It is rebuilt with ToArray after each change so both hold
        /// the same vertices.
        /// </summary>
        List<VertexMultitextured> verticesList2 = new List<VertexMultitextured>();
        VertexMultitextured[] vertices2 = new VertexMultitextured[0];

        GraphicsDevice device;
        ContentManager Content;
        public SpriteBatch spriteBatch;
        Camera camera;

        //A reference to the heightmapinfo object that is passed to the game component
        public HeightMapInfo heightMapInfo;

        //Terrain Stuff
        Vector3 lensFlareLightDirection = new Vector3(1, 0, 0);
        float strength = 1f;
        Effect terrainEffect;
        Effect ourEffect;

        /// <summary>
        /// Heightmap size in pixels, which is also the vertex grid size. Vertex (x, y) lives at
        /// index x + y * terrainWidth in every per-vertex array here.
        /// </summary>
        int terrainWidth;
        int terrainLength;
        /// <summary>
        /// Heights indexed [x, y]: the red channel divided by 10, plus the raised rim that
        /// LoadHeightData adds.
        /// </summary>
        public float[,] heightData;
        /// <summary>
        /// Half-width of the first texture layer's band around height 0, as used in
        /// SetUpTerrainVertices.
        /// </summary>
        float groundWeight = 5f;

        /// <summary>
        /// Water counts as present only when this height is above zero. update mirrors the camera
        /// about this height.
        /// </summary>
        public float waterHeight = 0f;
        public bool isWater = false;
        public int thisTeam = 0;
        public int debugx = 0;
        public int debugy = 0;
        Texture2D heightMap;
        /// <summary>
        /// Per-vertex normals in [x, y] form, filled by CalculateNormals and passed to
        /// HeightMapInfo.
        /// </summary>
        Vector3[,] surfaceNormals;

        VertexBuffer terrainVertexBuffer;
        IndexBuffer terrainIndexBuffer;
        VertexDeclaration terrainVertexDeclaration;
        VertexDeclaration waterVertexDeclaration;

        //Render targets
        RenderTarget2D refractionRenderTarget;
        RenderTarget2D reflectionRenderTarget;
        RenderTarget2D ShadowrenderTarget;

        //Textures
        Texture2D grassTexture;
        Texture2D sandTexture;
        Texture2D rockTexture;
        Texture2D snowTexture;
        Texture2D bumpgrassTexture;
        Texture2D bumpsandTexture;
        Texture2D bumprockTexture;
        Texture2D bumpsnowTexture;

        Texture2D bulletTexture;
        Texture2D bulletTexture2;

        Texture2D radar;
        Texture2D radar2;
        Texture2D radar3;

        Texture2D bump;
        Texture2D redTexture;
        Texture2D hud;
        Texture2D hud2;
        /// <summary>
        /// Minimap image that LoadHeightData makes from the heightmap's red channel, turned half a
        /// turn. DrawMap draws it.
        /// </summary>
        Texture2D revMap;

        public Color backG;

        /// <summary>
        /// City transform: scaled by absoluteWorldScale times cityScale, then moved to
        /// cityPosition. CreateCity and UpdateCity rebuild it.
        /// </summary>
        Matrix ourWorld;

        /// <summary>
        /// Supplied from outside. tankIndex picks the player's tank, which UpdateTerrain, DrawMap,
        /// DrawTerrain3 and checkTarget read.
        /// </summary>
        public Tank[] tanks;
        public int tankIndex;

        /// <summary>
        /// DrawMap draws tanks 0 to numTanks - 1 as tanks and starts its object loop at
        /// ourGameObjects[numTanks]. The first numTanks game objects are therefore expected to be
        /// those tanks.
        /// </summary>
        public int numTanks;

        Matrix reflectionViewMatrix;

        /// <summary>
        /// Scales by absoluteWorldScale. Its Z of -1 turns vertex z = -y back to +y, so vertex (3,
        /// h, -7) is drawn at (3, h, 7).
        /// </summary>
        Matrix terrainWorld;
        public string terrainFile;
        public string assetFile;

        /// <summary>
        /// Timers from Timer2 with intervals 10, 500, 100 and 100 in Timer3's units. setupVariables
        /// wires their handlers.
        /// </summary>
        Timer3 radarT;
        Timer3 trackT;
        Timer3 checkT;
        Timer3 commandT;
        /// <summary>
        /// DrawMap sets center and origin2, and DrawTerrain3 reuses them to place the crosshair.
        /// Before the first DrawMap they are zero.
        /// </summary>
        Vector2 center;
        Vector2 origin2;

        /// <summary>
        /// The constructor and UpdateCity hand this same array to heightMapInfo, so both share one
        /// array rather than holding copies.
        /// </summary>
        public int[] buildingHeights = { 0, 2, 2, 6, 5, 0, 0, 0, 0, 0 }; // List of the heights of all buildings, indexes correspond with building type numbers
        public int numBuildings = 6; // Number of buildings in use

        /// <summary>
        /// ourLevels is the catalog of object types, indexed by floor plan code. ourObjects holds
        /// the placed instances that SetUpVertices builds from the floor plan.
        /// </summary>
        public List<missionLevel> ourLevels = null;
        public List<missionLevel> ourObjects = null;

        List<GameObject> ourGameObjects;

        private Vector4 sunColor = new Vector4(.7f, .6f, .5f, 1f);

        /// <summary>
        /// The Z of -1 mirrors the mesh so grid rows map to +Z. X is passed to HeightMapInfo as its
        /// scale.
        /// </summary>
        public Vector3 absoluteWorldScale = new Vector3(1, 1, -1);


        public buildingModel[] ourStructures;


        public Vector4 ourAmbient = Color.LightBlue.ToVector4();
        Vector3 windDirection = new Vector3(0, 0, 1);

        public Color screen = new Color(66, 115, 108, 1);
        private VertexPointSprite[] spriteArray = new VertexPointSprite[24];
        /// <summary>
        /// hudArray's single sprite gets size 100 in the constructor, and Hud moves it to
        /// hudPosition.
        /// </summary>
        private VertexPointSprite[] hudArray = new VertexPointSprite[1];

        public Color screen2 = new Color(35, 200, 80, 255);

        /// <summary>
        /// Grid of codes. A negative value -k places ourLevels[k - 1] at that cell, so -3 places
        /// entry 2. Codes past the catalog end use the last entry.
        /// </summary>
        public int[,] floorPlan = null;

        public float cityScale = 0f;

        public Vector3 cityPosition = new Vector3(128f, 0.05f, 64f);

        /// <summary>
        /// Each radar_t tick adds 0.02, and the value resets to 0 once it reaches 2π. It rotates
        /// the radar sweep sprite.
        /// </summary>
        public float radarRotation = 0f;

        VertexMultitextured[] terrainVertices;
        Vector3 bulletP;

        /// <summary>
        /// Physics body for the terrain, created in SetUpPhysics and torn down by killTerrain.
        /// </summary>
        public Innovation.Terrain terrainObect = null;
        #endregion

        int numTex = 0;

        // Section for highlighting target
        int oldIdentify = -1;
        bool oldContact = true;
        /// <summary>
        /// hudPosition is the smoothed aim point that UpdateTerrain moves and checkT_Elapsed
        /// measures from. hudDistance scales the untracked aim offset and is clamped to 0.5..150
        /// before use.
        /// </summary>
        public Vector3 hudPosition;
        public float hudDistance = 0.50f;
        /// <summary>
        /// Both hold object indices or -1. UpdateTerrain prefers closestAngleIndex, which
        /// checkT_Elapsed and checkTarget both write.
        /// </summary>
        public int closestObjectIndex = -1;
        public int closestAngleIndex = -1;

        /// <summary>
        /// radar_t steps sizeCounter by dirCounter and reverses direction past the bounds. From 7
        /// it climbs to 11, turns, falls to 2 and turns again, so it cycles between 2 and 11.
        /// </summary>
        public int sizeCounter = 7;
        int dirCounter = 1;   // Should be 1 or -1

        /// <summary>
        /// cos 15°, about 0.966. checkT_Elapsed accepts an object only when the direction to it
        /// lies within 15 degrees of the aim direction.
        /// </summary>
        float cosMin = (float)Math.Cos(15f / 180f * (float)Math.PI);
        #endregion

        #region Constructors
        /// <summary>
        /// Order matters here. terrainEffect and the eight layer textures must exist before
        /// LoadVertices, whose LoadTextures binds them. CreateCity runs first so ourLevels and
        /// ourStructures exist. heightMapInfo only exists after LoadVertices, so city data is
        /// copied into it last. t1..t4 are the sand, grass, rock and snow textures, b1..b4 their
        /// bump maps. wh above 0 turns on water, ib above 0 billboards.
        /// </summary>
        public TerrainMap(GraphicsDevice dev, TextureCube skyboxTextures, ContentManager cont, out float[,] heightData2, out HeightMapInfo heightMapInfo2,
                    Effect beffect, string ourFile, string ourAssests, Vector3 lightSource, Vector3 pos, float scalex, int[,] fp, SpriteBatch sb,
                    List<GameObject> GameObjects, Vector4 theAm, string t1, string t2, string t3, string t4, string b1, string b2, string b3, string b4, float tileSizeMod, float wh, int ib, float gw)
        {
            this.skyboxTexture = skyboxTextures;
            isBillboards = ib > 0;
            this.device = dev;
            this.Content = cont;
            this.spriteBatch = sb;
            ourGameObjects = GameObjects;
            this.terrainEffect = Content.Load<Effect>("Effects\\BumpMapTerrain");
            this.skyboxModel = Content.Load<Model>("Skybox/skybox");
            // 40% of screen on every channel, so (66, 115, 108, 1) becomes about (26, 46, 43, 0).
            backG = new Color(screen.ToVector4() * 0.4f);

            this.lensFlareLightDirection = lightSource;
            this.ourEffect = beffect;
            terrainFile = ourFile;
            assetFile = ourAssests;

            floorPlan = fp;

            sandTexture = Content.Load<Texture2D>(t1);
            grassTexture = Content.Load<Texture2D>(t2);
            rockTexture = Content.Load<Texture2D>(t3);
            snowTexture = Content.Load<Texture2D>(t4);

            bumpsandTexture = Content.Load<Texture2D>(b1);
            bumpgrassTexture = Content.Load<Texture2D>(b2);
            bumprockTexture = Content.Load<Texture2D>(b3);
            bumpsnowTexture = Content.Load<Texture2D>(b4);

            terrainEffect.Parameters["tileSizeMod"].SetValue(tileSizeMod);

            strength = .25f;
            waterHeight = wh;
            isWater = waterHeight > 0f;
            isBillboards = ib > 0;
            groundWeight = gw;

            CreateCity(pos, scalex);
            LoadVertices();

            heightData2 = heightData;
            heightMapInfo2 = heightMapInfo;

            heightMapInfo.floorPlan = floorPlan;
            heightMapInfo.cityScale = cityScale;
            heightMapInfo.cityPosition = cityPosition;
            heightMapInfo.buildingHeights = buildingHeights;
            // One entry per catalog level: cityScale times the product of its structure's three
            // scale factors, truncated. cityScale 0.5 with scale (2, 3, 4) gives 12.
            heightMapInfo.buildingHeights2 = new int[ourLevels.Count];
            for (int i = 0; i < ourLevels.Count; i++)
            {
                heightMapInfo.buildingHeights2[i] = (int)(cityScale * ourStructures[i].Scale.X * ourStructures[i].Scale.Y * ourStructures[i].Scale.Z);
            }

            hudArray[0] = new VertexPointSprite(Vector3.Zero, 100f);
            ourAmbient = theAm;


        }

        #endregion

        #region Initialization


        /// <summary>
        /// Load the textures, height map and vertices
        /// </summary>
        private void LoadVertices()
        {
            // Each step feeds the next. Heights come from the heightmap and vertices from the
            // heights. Normals need the strip indices, and the GPU buffers need finished vertices.
            // HeightMapInfo needs surfaceNormals from CalculateNormals, and Billboards needs
            // heightMapInfo. Textures go first because terrainEffect parameters are set from them.
            LoadTextures();

            heightMap = Content.Load<Texture2D>(terrainFile);
            // Blank texture the size of the heightmap, which LoadHeightData fills with the minimap
            // image.
            revMap = new Texture2D(device, heightMap.Width, heightMap.Height);

            terrainWidth = heightMap.Width;
            terrainLength = heightMap.Height;

            heightData = LoadHeightData(heightMap);
            terrainVertices = SetUpTerrainVertices();
            int[] indices = SetUpTerrainIndices();

            terrainVertices = CalculateNormals(terrainVertices, indices);

            CopyToTerrainBuffers(terrainVertices, indices);

            heightMapInfo = new HeightMapInfo(heightData, surfaceNormals, absoluteWorldScale.X);

            // Receives the light direction negated, like the terrain shader's LightPosition.
            billboard = new Billboards(-lensFlareLightDirection, strength, Content, ref heightMapInfo, heightData, ref terrainVertices, terrainWidth, terrainLength, waterHeight);

            // SetUpPhysics also fetches the camera that every draw method uses, and setupVariables
            // starts the timers.
            SetUpPhysics();
            setupVariables();
        }

        /// <summary>
        /// Removes the terrain body and skin from the physics system, disables them and drops every
        /// reference. After the first call terrainObect is null, so later calls do nothing.
        /// </summary>
        public void killTerrain()
        {
            if (terrainObect != null)
            {
                Engine.Services.GetService<Physics>().PhysicsSystem.RemoveBody(terrainObect.TerrainObject.Body);
                Engine.Services.GetService<Physics>().PhysicsSystem.CollisionSystem.RemoveCollisionSkin(terrainObect.heightMapObject.CollisionSkin);

                terrainObect.TerrainObject.Body.DisableBody();
                terrainObect.TerrainObject.DisableComponent();
                terrainObect.heightMapObject.CollisionSkin.RemoveAllPrimitives();
                terrainObect.heightMapObject.field = null;
                terrainObect.heightData = null;
                terrainObect.heightMapObject.Body = null;
                terrainObect.heightMapObject.CollisionSkin = null;
                terrainObect.heightMapObject = null;
                terrainObect = null;
            }

        }

        /// <summary>
        /// Caches the engine's Camera service and builds the physics terrain from heightData, which
        /// must already be loaded.
        /// </summary>
        public void SetUpPhysics()
        {
            camera = Engine.Services.GetService<Camera>();
            terrainObect = new Innovation.Terrain(heightData, null);
        }





        /// <summary>
        /// Registers the four timer handlers. radarT and commandT start enabled, while trackT and
        /// checkT start disabled. UpdateTerrain enables trackT under target lock and trackT_Elapsed
        /// turns it off again, so tracking lasts until the next trackT tick.
        /// </summary>
        public void setupVariables()
        {
            radarT = Timer2.TimerGet(10);
            radarT.Elapsed += new Timer3.ElapsedEventHandler(radar_t);
            radarT.Interval = 10;
            radarT.Enabled = true;

            trackT = Timer2.TimerGet(500);
            trackT.Elapsed += new Timer3.ElapsedEventHandler(trackT_Elapsed);
            trackT.Interval = 500;
            trackT.Enabled = false;

            commandT = Timer2.TimerGet(100);
            commandT.Elapsed += new Timer3.ElapsedEventHandler(commandT_Elapsed);
            commandT.Interval = 100;
            commandT.Enabled = true;

            checkT = Timer2.TimerGet(100);
            checkT.Elapsed += new Timer3.ElapsedEventHandler(checkT_Elapsed);
            checkT.Interval = 100;
            checkT.Enabled = false;
        }


        /// <summary>
        /// Returns the effect of the last mesh part of the last mesh it visits, or null for a model
        /// with no mesh parts.
        /// </summary>
        private Effect LoadEffect(Model newModel)
        {
            Effect ourFirstTechnique = null;
            foreach (ModelMesh mesh in newModel.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    ourFirstTechnique = meshPart.Effect;
                }
            }

            return ourFirstTechnique;
        }

        /// <summary>
        /// Loads a model, falling back to Models\Cube if loading throws. Textures are read from
        /// each mesh's BasicEffect before every part's effect is replaced with ourffect, because
        /// afterwards they are no longer reachable through the model. The foreach casts to
        /// BasicEffect, so any other effect type throws here. numTex is reset on every call.
        /// </summary>
        private Model LoadModel(string assetName, out Texture2D[] textures, Effect ourffect)
        {
            Model newModel;
            try
            {
                newModel = Content.Load<Model>(assetName);
                textures = new Texture2D[newModel.Meshes.Count];
            }
            catch
            {
                newModel = Content.Load<Model>("Models\\Cube");
                textures = new Texture2D[newModel.Meshes.Count];
            }

            numTex = 0;
            foreach (ModelMesh mesh in newModel.Meshes)
            {
                foreach (BasicEffect currentEffect in mesh.Effects)
                {
                    textures[numTex] = currentEffect.Texture;
                    numTex++;
                }
            }

            foreach (ModelMesh mesh in newModel.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = ourffect;
                }
            }

            return newModel;
        }


        /// <summary>
        /// Load replaces ourObjects with the parsed list, or with null when assetFile.xml is
        /// missing or unreadable. SetUpVertices treats null or empty as having no saved placement
        /// and builds a fresh list. ourLevels and ourStructures come from OurContent.
        /// </summary>
        private void LoadObjects()
        {
            ourObjects = new List<missionLevel>();
            Load(assetFile + ".xml", out ourObjects);
            ourLevels = OurContent.ourLevels;
            ourStructures = OurContent.ourStructures;


        }

        /// <summary>
        /// Prepare the vertex and index buffers for the terrain
        /// </summary>
        /// <param name="vertices">The terrain vertices</param>
        /// <param name="indices">The terrain indices</param>
        private void CopyToTerrainBuffers(VertexMultitextured[] vertices, int[] indices)
        {
            // 32-bit indices are needed because the grid can exceed 65,535 vertices, the limit of
            // 16-bit indices. A 512 by 512 heightmap already has 262,144.
            terrainVertexBuffer = new VertexBuffer(device, typeof(VertexMultitextured), vertices.Length, BufferUsage.WriteOnly);
            terrainVertexBuffer.SetData(vertices);

            terrainIndexBuffer = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, indices.Length, BufferUsage.WriteOnly);
            terrainIndexBuffer.SetData(indices);
        }


        /// <summary>
        /// Calculate the terrain normals based on the calculated triangle normals
        /// </summary>
        /// <param name="vertices">The terrain vertices</param>
        /// <param name="indices">The terrain indices</param>
        /// <returns></returns>
        private VertexMultitextured[] CalculateNormals(VertexMultitextured[] vertices, int[] indices)
        {
            // The indices form a triangle strip, so every run of three indices is a triangle whose
            // winding alternates, and flip undoes that so all face normals point the same way.
            // Face normals are summed into their three vertices, and each sum is then normalised,
            // giving an average.
            int i;
            for (i = 0; i < vertices.Length; i++)
                vertices[i].Normal = new Vector3(0, 0, 0);

            bool flip = false;
            for (i = 2; i < indices.Length; i++)
            {
                Vector3 v1 = (vertices[indices[i - 1]].Position - vertices[indices[i]].Position);
                Vector3 v2 = (vertices[indices[i - 2]].Position - vertices[indices[i]].Position);
                Vector3 normal = Vector3.Cross(v1, v2);

                normal.Normalize();
                if (flip) normal *= -1;

                // Repeated indices at row turns give zero cross products. Normalising zero yields
                // NaN, so those triangles are skipped.
                if (!float.IsNaN(normal.X))
                {
                    vertices[indices[i]].Normal += normal;
                    vertices[indices[i - 1]].Normal += normal;
                    vertices[indices[i - 2]].Normal += normal;
                }
                flip = !flip;
            }

            surfaceNormals = new Vector3[terrainWidth, terrainLength];

            for (i = 0; i < vertices.Length; i++)
            {
                vertices[i].Normal.Normalize();
                // Index i maps back to grid (i % terrainWidth, i / terrainWidth). With width 256,
                // vertex 513 is (1, 2).
                surfaceNormals[i % terrainWidth, i / terrainWidth] = vertices[i].Normal;
            }

            return vertices;
        }

        /// <summary>
        /// Re-scale the size of the texture
        /// </summary>
        /// <param name="map">the Texture</param>
        /// <returns>The re-scaled texture</returns>
        private Texture2D rescale(Texture2D map)
        {
            // Draws map into a render target half its width and height and returns that target as
            // a texture. The device is switched back to the back buffer first so the result can be
            // sampled.
            RenderTarget2D ren = new RenderTarget2D(device, map.Width / 2, (map.Height) / 2);
            device.SetRenderTarget(ren);

            spriteBatch.Begin();
            spriteBatch.Draw(map, Vector2.Zero, Color.White);
            spriteBatch.End();

            device.SetRenderTarget(null);
            return ren;
        }

        /// <summary>
        /// Load the terrain height data from the height map
        /// </summary>
        /// <param name="heightMap">Texture2D based terrain</param>
        /// <returns></returns>
        private float[,] LoadHeightData(Texture2D heightMap)
        {
            // The heights come from heightMapColors and the minimap from heightMapColors2. Two
            // copies are read because the minimap pass overwrites its copy pixel by pixel.
            float a = 1f;
            float b = 1f;
            Color[] heightMapColors = new Color[terrainWidth * terrainLength];
            Color[] heightMapColors2 = new Color[terrainWidth * terrainLength];
            heightMap.GetData(heightMapColors);
            heightMap.GetData(heightMapColors2);

            heightData = new float[terrainWidth, terrainLength];
            for (int x = 0; x < terrainWidth; x++)
                for (int y = 0; y < terrainLength; y++)
                {
                    // Minimap brightness is red times 0.005 on all four channels, so red 200 gives
                    // full white and red 100 gives half. Within 50 pixels of an edge it also fades
                    // linearly with a = x / 50, so x = 25 halves it. In corners both fades
                    // multiply.
                    if (!(x > 50 && x < terrainWidth - 51 && y > 50 && y < terrainLength - 51))
                    {
                        a = 1f;
                        b = 1f;
                        if (x <= 50) a = x / 50f;
                        if (x >= terrainWidth - 51) a = (terrainWidth - 1 - x) / 50f;

                        if (y <= 50) b = y / 50f;
                        if (y >= terrainLength - 51) b = (terrainLength - 1 - y) / 50f;
                        Vector4 c = heightMapColors2[x + y * terrainWidth].R * Color.White.ToVector4() * 0.005f * a * b;
                        heightMapColors2[x + y * terrainWidth] = new Color(c);
                    }
                    else
                    {
                        Vector4 c = heightMapColors2[x + y * terrainWidth].R * Color.White.ToVector4() * 0.005f;
                        heightMapColors2[x + y * terrainWidth] = new Color(c);
                    }

                    // Before the rim is added, heights run from 0 to 25.5.
                    heightData[x, y] = heightMapColors[x + y * terrainWidth].R;
                    heightData[x, y] *= 1f / 10f;
                    // Within 41 cells of an edge a rim is added. a and b say how far into that
                    // band the cell lies on each axis, and their combined distance d gives a rise
                    // of 5 × (sin((d - 19) / 40 × π) + 1). At x = 40 that is about 0.06 and at x =
                    // 0 about 9.9. At corner (0, 0), where d is about 58, it is about 5.4, so
                    // corners sit lower than edge midpoints.
                    if (!(x > 40 && x < terrainWidth - 41 && y > 40 && y < terrainLength - 41))
                    {
                        a = 0;
                        b = 0;
                        if (x <= 40) a += (41 - (x));
                        if (x >= terrainWidth - 41) a += (41 - (terrainWidth - 1 - x));

                        if (y <= 40) b += (41 - (y));
                        if (y >= terrainLength - 41) b += (41 - (terrainLength - 1 - y));

                        a = (float)Math.Sqrt(a * a + b * b);

                        heightData[x, y] += (5f) * (float)(Math.Sin(((a - 19f) / 40d) * Math.PI) + 1);
                    }
                }

            // Reversing the row-major pixel array turns the image half a turn, flipping both axes,
            // which is the orientation DrawMap's origin maths relies on.
            Array.Reverse(heightMapColors2);
            revMap.SetData(heightMapColors2);

            return heightData;
        }


        /// <summary>
        /// Calculate the position and texture coordinates of each vertex on the terrain
        /// </summary>
        /// <returns>Array of vertices</returns>
        private VertexMultitextured[] SetUpTerrainVertices()
        {
            // Each vertex sits at (x, height, -y), with texture coordinates repeating every 10
            // cells. Four layer weights fall off linearly from heights 0, 5, 10 and 25 over
            // groundWeight, 5, 15 and 20 units. They are clamped to 0..1, then divided by their
            // sum so they add to 1. For height 5 with groundWeight 5, the weights 0, 1, 0.667, 0
            // sum to 1.667 and become 0, 0.6, 0.4, 0.
            VertexMultitextured[] terrainVertices = new VertexMultitextured[terrainWidth * terrainLength];

            for (int x = 0; x < terrainWidth; x++)
            {
                for (int y = 0; y < terrainLength; y++)
                {
                    terrainVertices[x + y * terrainWidth].Position = new Vector3(x, heightData[x, y], -y);

                    terrainVertices[x + y * terrainWidth].TextureCoordinate.X = x / 10f;
                    terrainVertices[x + y * terrainWidth].TextureCoordinate.Y = y / 10f;

                    terrainVertices[x + y * terrainWidth].TexWeights.X = MathHelper.Clamp(1.0f - Math.Abs(heightData[x, y] - 0) / groundWeight, 0, 1);
                    terrainVertices[x + y * terrainWidth].TexWeights.Y = MathHelper.Clamp(1.0f - Math.Abs(heightData[x, y] - 5f) / 5f, 0, 1);
                    terrainVertices[x + y * terrainWidth].TexWeights.Z = MathHelper.Clamp(1.0f - Math.Abs(heightData[x, y] - 10) / 15f, 0, 1);
                    terrainVertices[x + y * terrainWidth].TexWeights.W = MathHelper.Clamp(1.0f - Math.Abs(heightData[x, y] - 25) / 20f, 0, 1);

                    float totalWeight = terrainVertices[x + y * terrainWidth].TexWeights.X;
                    totalWeight += terrainVertices[x + y * terrainWidth].TexWeights.Y;
                    totalWeight += terrainVertices[x + y * terrainWidth].TexWeights.Z;
                    totalWeight += terrainVertices[x + y * terrainWidth].TexWeights.W;
                    totalWeight *= 1f;

                    terrainVertices[x + y * terrainWidth].TexWeights.X /= totalWeight;
                    terrainVertices[x + y * terrainWidth].TexWeights.Y /= totalWeight;
                    terrainVertices[x + y * terrainWidth].TexWeights.Z /= totalWeight;
                    terrainVertices[x + y * terrainWidth].TexWeights.W /= totalWeight;
                }
            }
            return terrainVertices;
        }

        /// <summary>
        /// Hit the terrain at the given location
        /// </summary>
        /// <param name="xx"></param>
        /// <param name="yy"></param>
        /// <param name="mag"></param>
        public void hitTerrain(int xx, int yy, int mag)
        {
            try
            {
                float change = 4f;
                float dist = 1f;
                mag = (int)MathHelper.Clamp((float)mag, 0f, 3f);

                // These bounds keep every access in range. h - 1 and t + 1 are read below, so xx
                // and yy must stay more than mag from the low edges and more than mag + 1 from the
                // high ones.
                if (xx > mag && xx < terrainWidth - mag - 1 && yy > mag && yy < terrainLength - mag - 1)
                {
                    for (int t = yy - mag; t <= yy + mag; t++)
                    {
                        for (int h = xx - mag; h <= xx + mag; h++)
                        {
                            // With mag 3, the centre gets change 3, so its weights are divided by
                            // 4. A cell 2 away gets change 1 and is halved, and a corner about
                            // 4.24 away gets 0 and is unchanged. Only terrainVertices changes, not
                            // the GPU buffer, so the marks appear through the copies below.
                            dist = (float)Math.Sqrt((h - xx) * (h - xx) + (t - yy) * (t - yy));
                            change = MathHelper.Clamp(mag - dist, 0f, mag);
                            VertexMultitextured modifiedV = modify(terrainVertices[h + (t) * terrainWidth], change);

                            if (mag > 10000) 
                            {
                                modifiedV.Position -= terrainVertices[h + (t) * terrainWidth].Normal * change * 0.2f;

                                heightMapInfo.heights[h, t] -= change * 0.2f;

                            for (int i = 0; i < verticesList2.Count; i += 6)
                                if (verticesList2[i].Normal == modifiedV.Normal)

                                {
                                    verticesList2.RemoveRange(i, 6);
                                    vertices2 = verticesList2.ToArray();
                                }
                            }

                            terrainVertices[h + (t) * terrainWidth] = modifiedV;
                        }
                    }

                    // Each cell adds the triangles (h, t+1), (h-1, t), (h, t) and (h, t+1), (h-1,
                    // t+1), (h-1, t). Each vertex is raised 0.04 while it is copied into the list
                    // and then lowered again, since List.Add copies the struct. The mark therefore
                    // floats just above the ground instead of sharing its depth.
                    for (int t = yy - mag; t <= yy + mag; t++)
                    {
                        for (int h = xx - mag; h <= xx + mag; h++)
                        {
                            //triangle 1 xy
                            terrainVertices[h + (t + 1) * terrainWidth].Position.Y += .04f;
                            verticesList2.Add(terrainVertices[h + (t + 1) * terrainWidth]);
                            terrainVertices[h + (t + 1) * terrainWidth].Position.Y -= .04f;

                            terrainVertices[h - 1 + (t) * terrainWidth].Position.Y += .04f;
                            verticesList2.Add(terrainVertices[h - 1 + (t) * terrainWidth]);
                            terrainVertices[h - 1 + (t) * terrainWidth].Position.Y -= .04f;

                            terrainVertices[h + (t) * terrainWidth].Position.Y += .04f;
                            verticesList2.Add(terrainVertices[h + (t) * terrainWidth]);
                            terrainVertices[h + (t) * terrainWidth].Position.Y -= .04f;

                            //triangle 2 xy
                            terrainVertices[h + (t + 1) * terrainWidth].Position.Y += .04f;
                            verticesList2.Add(terrainVertices[h + (t + 1) * terrainWidth]);
                            terrainVertices[h + (t + 1) * terrainWidth].Position.Y -= .04f;

                            terrainVertices[h - 1 + (t + 1) * terrainWidth].Position.Y += .04f;
                            verticesList2.Add(terrainVertices[h - 1 + (t + 1) * terrainWidth]);
                            terrainVertices[h - 1 + (t + 1) * terrainWidth].Position.Y -= .04f;

                            terrainVertices[h - 1 + (t) * terrainWidth].Position.Y += .04f;
                            verticesList2.Add(terrainVertices[h - 1 + (t) * terrainWidth]);
                            terrainVertices[h - 1 + (t) * terrainWidth].Position.Y -= .04f;

                            // The count grows in steps of 6. Reaching 720 drops the oldest 12,
                            // down to 708, so vertices2 holds at most 714 vertices, or 119 cells
                            // of marks.
                            if (verticesList2.Count >= 720)
                            {
                                verticesList2.RemoveRange(0, 12);
                            }
                            vertices2 = verticesList2.ToArray();
                        }
                    }
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Dampen the given terrain element
        /// </summary>
        /// <param name="element">Terrain element</param>
        /// <param name="dam">Damage this element experiences</param>
        /// <returns></returns>
        private VertexMultitextured modify(VertexMultitextured element, float dam)
        {
            element.TexWeights.X /= (dam + 1);
            element.TexWeights.Y /= (dam + 1);
            element.TexWeights.Z /= (dam + 1);
            element.TexWeights.W /= (dam + 1);
            return element;
        }

        /// <summary>
        /// Second dampen
        /// </summary>
        /// <param name="element"></param>
        /// <param name="dam"></param>
        /// <returns></returns>
        private VertexMultitextured modify2(VertexMultitextured element, float dam)
        {
            return element;
        }

        /// <summary>
        /// Delcare the terrain indices
        /// </summary>
        /// <returns>Indices of terrain</returns>
        private int[] SetUpTerrainIndices()
        {
            int[] indices = new int[terrainWidth * 2 * (terrainLength - 1)];
            int counter = 0;
            for (int y = 0; y < terrainLength - 1; y++)
            {
                for (int x = 0; x < terrainWidth; x++)
                {
                    indices[counter++] = x + y * terrainWidth;
                    indices[counter++] = x + (y + 1) * terrainWidth;
                }
                y++;
                if (y < terrainLength - 1)
                {
                    for (int x = terrainWidth - 1; x >= 0; x--)
                    {
                        indices[counter++] = x + (y + 1) * terrainWidth;
                        indices[counter++] = x + y * terrainWidth;
                    }
                }
            }

            return indices;
        }

        /// <summary>
        /// Load textures
        /// </summary>
        private void LoadTextures()
        {
           
            hud = Content.Load<Texture2D>("Textures\\hud");
            hud2 = Content.Load<Texture2D>("Textures\\hud2");
            bulletTexture = Content.Load<Texture2D>("Textures\\bullet");
            bulletTexture2 = Content.Load<Texture2D>("Textures\\bullet2");
            radar = Content.Load<Texture2D>("Guages\\radar1");
            radar2 = Content.Load<Texture2D>("Guages\\radar2");
            radar3 = Content.Load<Texture2D>("Textures\\hud3");
            
            terrainEffect.Parameters["LayerMap0"].SetValue(sandTexture);
            terrainEffect.Parameters["LayerMap1"].SetValue(grassTexture);
            terrainEffect.Parameters["LayerMap2"].SetValue(rockTexture);
            terrainEffect.Parameters["LayerMap3"].SetValue(snowTexture);

            terrainEffect.Parameters["BumpMap0"].SetValue(bumpsandTexture);
            terrainEffect.Parameters["BumpMap1"].SetValue(bumpgrassTexture);
            terrainEffect.Parameters["BumpMap2"].SetValue(bumprockTexture);
            terrainEffect.Parameters["BumpMap3"].SetValue(bumpsnowTexture);

            terrainEffect.Parameters["fog"].SetValue(GlobalShaderFog.FogOn);
            terrainEffect.Parameters["fogNear"].SetValue(GlobalShaderFog.FogNear);
            terrainEffect.Parameters["fogFar"].SetValue(GlobalShaderFog.FogFar);
            terrainEffect.Parameters["fogAltitudeScale"].SetValue(GlobalShaderFog.FogAltitudeScale);
            terrainEffect.Parameters["fogThinning"].SetValue(GlobalShaderFog.FogThining);
            terrainEffect.Parameters["fogColor"].SetValue(GlobalShaderFog.FogColor.ToVector4());
            redTexture = Content.Load<Texture2D>("Textures\\red01");
        }




        /// <summary>
        /// Draws the hit-mark triangles from vertices2 with the terrain technique and the same
        /// mirroring scale. It returns early when there are none.
        /// </summary>
        private void DrawModel4(Matrix currentViewMatrix)
        {
            if (vertices2.Length == 0) return;
            Matrix worldMatrix = Matrix.CreateScale(absoluteWorldScale);
            terrainEffect.CurrentTechnique = terrainEffect.Techniques["Terrain_MultiTex"];
            terrainEffect.Parameters["wvp"].SetValue(worldMatrix * currentViewMatrix * camera.Projection);
            terrainEffect.Parameters["world"].SetValue(worldMatrix);
            terrainEffect.Parameters["EyePosition"].SetValue(camera.Position);
            terrainEffect.Parameters["LightPosition"].SetValue(-lensFlareLightDirection);
            terrainEffect.Parameters["xAmbient"].SetValue(ourAmbient * 0.05f);

            foreach (EffectPass pass in terrainEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserPrimitives(PrimitiveType.TriangleList, vertices2, 0, vertices2.Length / 3);
            }
        }

        /// <summary>
        /// Does nothing until tanks is set. It refreshes the target description when the pointed-at
        /// object changes, eases hudPosition toward an aim point and picks the crosshair colour.
        /// closestObjectIndex is cleared at the end, so only closestAngleIndex carries a pick into
        /// the next call.
        /// </summary>
        public void UpdateTerrain()
        {
            if (tanks == null) return;
            if (closestAngleIndex != -1)
                closestObjectIndex = closestAngleIndex;

            // The else below belongs to the inner if, so when commT2 is enabled oldIdentify keeps
            // its value.
            if (!tanks[tankIndex].commT2.Enabled)
                if (closestObjectIndex != -1 && oldIdentify != closestObjectIndex)
                {
                    try
                    {
                        // Objects with a nonzero tankID are described as units and the rest as
                        // game objects. Nothing is written unless checkTarget has set
                        // commanderTarget.
                        if (ourGameObjects[closestObjectIndex].tankOverallStatus.tankID != 0)
                        {

                            if (commanderTarget != -1)
                            {
                                tanks[tankIndex].commandTarget = commanderTarget;
                                tanks[tankIndex].displayComm("\n");
                                tanks[tankIndex].numTexts = 0;
                                if (ourGameObjects[closestObjectIndex].tankOverallStatus.team == tanks[tankIndex].tankOverallStatus.team ||
                                    ourGameObjects[closestObjectIndex].tankOverallStatus.team == 42)
                                {
                                    tanks[tankIndex].description2 = "\nFriendly unit";
                                    colorFriend.A = tanks[tankIndex].menuAlpha.A;
                                    tanks[tankIndex].menuAlpha = colorFriend;
                                }
                                else
                                {
                                    tanks[tankIndex].description2 = "\nEnemy unit";
                                    colorEnemy.A = tanks[tankIndex].menuAlpha.A;
                                    tanks[tankIndex].menuAlpha = colorEnemy;
                                }

                                tanks[tankIndex].description2 = ourGameObjects[closestObjectIndex].tankOverallStatus.tankType + tanks[tankIndex].description2;
                                tanks[tankIndex].description2 += "\nUnit#: " + ourGameObjects[closestObjectIndex].tankOverallStatus.tankID;
                                tanks[tankIndex].description2 += "\nStatus: " + ourGameObjects[closestObjectIndex].tankOverallStatus.thePowerState;
                                // Integrity is -33 × (damageTotal - 3): damageTotal 0 gives 99%, 1
                                // gives 66% and 3 gives 0%.
                                tanks[tankIndex].description2 += "\nIntegrity: " + (int)((-33) * (ourGameObjects[closestObjectIndex].tankOverallStatus.theDamage.damageTotal - 3)) + "%";
                                tanks[tankIndex].description2 += "\n";
                            }
                        }
                        else
                        {
                            if (commanderTarget != -1)
                            {
                                tanks[tankIndex].commandTarget = commanderTarget;
                                tanks[tankIndex].displayComm("\n");
                                tanks[tankIndex].numTexts = 0;
                                // Here the colour depends on whether the main gun's target list
                                // holds commanderTarget, not on team.
                                if (tanks[tankIndex].tankOverallStatus.theWeapons.theMainGun.allTargets.Contains(commanderTarget))
                                {
                                    colorEnemy.A = tanks[tankIndex].menuAlpha.A;
                                    tanks[tankIndex].menuAlpha = colorEnemy;
                                }
                                else
                                {
                                    colorFriend.A = tanks[tankIndex].menuAlpha.A;
                                    tanks[tankIndex].menuAlpha = colorFriend;
                                }

                                if (ourGameObjects[closestObjectIndex].theBullet.name != null)
                                {
                                    tanks[tankIndex].description2 = ourGameObjects[closestObjectIndex].theBullet.name;
                                }
                                else tanks[tankIndex].description2 = "Game Object";

                                if (ourGameObjects[closestObjectIndex].theBullet.explosivePower > 1000)
                                {
                                    tanks[tankIndex].description2 += "\nExplosive: " + ourGameObjects[closestObjectIndex].theBullet.explosivePower;
                                }
                                // Remaining damage as a percentage: maxDamage 50 with damage 10
                                // gives 80%.
                                tanks[tankIndex].description2 += "\nIntegrity: " + (int)(100 * (ourGameObjects[closestObjectIndex].theBullet.maxDamage - ourGameObjects[closestObjectIndex].theBullet.damage) / ourGameObjects[closestObjectIndex].theBullet.maxDamage) + "%";
                                tanks[tankIndex].description2 += "\n";
                            }
                        }
                    }
                    catch
                    {

                    }
                    // Recorded even when no text was written, so the same object is not processed
                    // again until the pick changes.
                    oldIdentify = closestObjectIndex;
                }
                else
                    oldIdentify = -1;

            // bulletP is the reference point for aiming: the tank's position plus its trajectory
            // vector. checkT_Elapsed measures from it too.
            bulletP = tanks[tankIndex].Position + tanks[tankIndex].trajectory;
            if (tanks[tankIndex].targetLockCount > 1 && tanks[tankIndex].tankOverallStatus.theWeapons.theMainGun.theOrders != Tank.GunnerOrders.FreeFire)
                trackT.Enabled = true;
            if (trackT.Enabled)
            {
                if (tanks[tankIndex].targetIndex != -1)
                {
                    // Aims at a point one Up vector above the target, pulled 10 units back toward
                    // bulletP. At distance 50, h2 is 0.8, landing 40 units out. Inside 10 units h2
                    // clamps to 0 and the point is bulletP. A Lerp factor of 0.1 moves a tenth of
                    // the way per call.
                    Vector3 hudT = ourGameObjects[tanks[tankIndex].targetIndex].Orientation.Up + ourGameObjects[tanks[tankIndex].targetIndex].Position - bulletP;
                    float h2 = MathHelper.Clamp((hudT.Length() - 10f) / hudT.Length(), 0f, 150f);
                    Vector3 tHudP = bulletP + hudT * h2;
                    hudPosition = Vector3.Lerp(hudPosition, tHudP, .1f);
                }
                else
                {
                    Vector3 tHudP = bulletP + (tanks[tankIndex].trajectory - tanks[tankIndex].bulletLoc);
                    hudPosition = Vector3.Lerp(hudPosition, tHudP, .10f);
                }
            }
            else
            {
                hudDistance = MathHelper.Clamp(hudDistance, 0.5f, 150f);
                // Untracked aim uses the trajectory offset scaled by hudDistance, eased faster at
                // 0.25 per call.
                Vector3 tHudP = bulletP + (tanks[tankIndex].trajectory - tanks[tankIndex].bulletLoc) * hudDistance;
                hudPosition = Vector3.Lerp(hudPosition, tHudP, .25f);
            }
            closestObjectIndex = -1;

            // The crosshair is red only with a lock count above 2 while attacking, otherwise light
            // blue. DrawTerrain3 draws with this colour.
            if (tanks[tankIndex].targetLockCount > 2 &&
                tanks[tankIndex].tankOverallStatus.theAttackState == Tank.AttackState.Attack)
                ourColor = Color.Red;
            else
                ourColor = Color.LightBlue;
        }
        /// <summary>
        /// Render the sky dome
        /// </summary>
        public void DrawSkyDome()
        {
            foreach (ModelMesh mesh in skyboxModel.Meshes)
            {
                foreach (Effect currentEffect in mesh.Effects)
                {
                    currentEffect.Parameters["Texture0"].SetValue(skyboxTexture);

                    currentEffect.Parameters["matView"].SetValue(camera.View2);
                    currentEffect.Parameters["matProj"].SetValue(camera.Projection2);
                }
                mesh.Draw();
            }
        }

        public void DrawTerrain3()
        {
            // Blend and depth states are reset here because SpriteBatch drawing changes them.
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;

            DrawSkyDome();

            #region Terrain
            try
            {
                // absoluteWorldScale has a negative Z, which reverses triangle winding. The cull
                // mode is therefore swapped for the terrain and restored to counter-clockwise
                // afterwards.
                device.RasterizerState = RasterizerState.CullClockwise;
                terrainEffect.CurrentTechnique = terrainEffect.Techniques["Terrain_MultiTex"];
                terrainEffect.Parameters["wvp"].SetValue(terrainWorld * camera.View2 * camera.Projection2);
                terrainEffect.Parameters["world"].SetValue(terrainWorld);
                terrainEffect.Parameters["EyePosition"].SetValue(camera.Position2);
                terrainEffect.Parameters["LightPosition"].SetValue(-lensFlareLightDirection);
                terrainEffect.Parameters["xAmbient"].SetValue(ourAmbient * 0.05f);
                terrainEffect.CurrentTechnique.Passes[0].Apply();
                device.SetVertexBuffer(terrainVertexBuffer);
                device.Indices = terrainIndexBuffer;
                // The primitive count is the index count minus 2, as for any strip.
                device.DrawIndexedPrimitives(PrimitiveType.TriangleStrip, 0, 0,
                                terrainWidth * terrainLength, 0,
                                terrainWidth * 2 * (terrainLength - 1) - 2);

               
                device.RasterizerState = RasterizerState.CullCounterClockwise;
                #endregion

                try
                {
                    // The current target is drawn again over the terrain. Failures such as an
                    // index past the object list are ignored.
                    if (tanks[tankIndex].targetIndex != -1)
                    {
                        if (ourGameObjects[tanks[tankIndex].targetIndex].tankOverallStatus.tankID != 0)
                        {
                            ourGameObjects[tanks[tankIndex].targetIndex].DrawBump2();
                        }
                        else
                        {
                            ourGameObjects[tanks[tankIndex].targetIndex].theBullet.Draw2();
                        }
                    }

                }
                catch { }

                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

                // Crosshair at the screen centre, using center and origin2 from the last DrawMap
                // and ourColor from UpdateTerrain.
                spriteBatch.Draw(radar3, center, null, ourColor, 0f, origin2, .2f, SpriteEffects.None, 0f);
                spriteBatch.End();
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Alternative terrain pass using the MultiTextured technique, whose parameters have
        /// different names, with lighting on and ambient 0.4. The primitive count is read from the
        /// buffers themselves.
        /// </summary>
        public void DrawTerrain(Matrix currentViewMatrix)
        {
            #region Terrain
            device.RasterizerState = RasterizerState.CullClockwise;
            Matrix worldMatrix = Matrix.CreateScale(absoluteWorldScale);
            terrainEffect.CurrentTechnique = terrainEffect.Techniques["MultiTextured"];
            terrainEffect.Parameters["xTexture0"].SetValue(sandTexture);
            terrainEffect.Parameters["xTexture1"].SetValue(grassTexture);
            terrainEffect.Parameters["xTexture2"].SetValue(rockTexture);
            terrainEffect.Parameters["xTexture3"].SetValue(snowTexture);
            terrainEffect.Parameters["xWorld"].SetValue(worldMatrix);
            terrainEffect.Parameters["xView"].SetValue(camera.View);
            terrainEffect.Parameters["xProjection"].SetValue(camera.Projection);
            terrainEffect.Parameters["xEnableLighting"].SetValue(true);
            terrainEffect.Parameters["xAmbient"].SetValue(0.4f);
            terrainEffect.Parameters["xLightDirection"].SetValue(-lensFlareLightDirection);

            foreach (EffectPass pass in terrainEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.SetVertexBuffer(terrainVertexBuffer);
                device.Indices = terrainIndexBuffer;

                int vertexCount = terrainVertexBuffer.VertexCount;
                int numTriangles = terrainIndexBuffer.IndexCount - 2;

                device.DrawIndexedPrimitives(PrimitiveType.TriangleStrip, 0, 0, vertexCount, 0, numTriangles);
            }
            device.RasterizerState = RasterizerState.CullCounterClockwise;
            #endregion
        }

        /// <summary>
        /// Draws a model with the PointLight technique. Each mesh's world is its absolute bone
        /// transform times worldMatrix, with the given texture and bump map. The bump map is
        /// stretched eight times more than the texture.
        /// </summary>
        private void DrawBump(Model model, Texture2D tex, Texture2D bump, Matrix worldMatrix, Vector3 Position)
        {
            // Calculate the absolute transform for each bone 
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect currentEffect in mesh.Effects)
                {
                    currentEffect.CurrentTechnique = currentEffect.Techniques["PointLight"];

                    // Set the specific effect parameters
                    currentEffect.Parameters["xTexture"].SetValue(tex);

                    currentEffect.Parameters["xWorld"].SetValue(transforms[mesh.ParentBone.Index] * worldMatrix);
                    currentEffect.Parameters["xView"].SetValue(camera.View);
                    currentEffect.Parameters["xProjection"].SetValue(camera.Projection);

                    currentEffect.Parameters["cameraPos"].SetValue(camera.Position);

                    currentEffect.Parameters["xBumpMap"].SetValue(bump);
                    currentEffect.Parameters["xLightDirection"].SetValue(lensFlareLightDirection);
                    currentEffect.Parameters["xTexStretch"].SetValue(1.0f);
                    currentEffect.Parameters["xTexStretchBump"].SetValue(8.0f);

                    currentEffect.Parameters["LightRange"].SetValue(10.0f);
                    currentEffect.Parameters["LightColorDirectional"].SetValue(sunColor * 0.25f);
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Draws the minimap: the height image centred on the player and turned by rot, the radar
        /// sweep and frame blended additively, and markers for tanks and objects within 80 units.
        /// It raises a radar alert when an enemy first comes into range. Any exception silently
        /// abandons the rest of the map.
        /// </summary>
        public void DrawMap(SpriteFont font, float rot)
        {
            try
            {
                #region Billboards
                #endregion
                #region Minimap
                Vector2 origin = Vector2.Zero;
                Vector2 origin3 = Vector2.Zero;
                float scale = .75f;
                Color markerColor = Color.Red;
                bool inRange, enemyExist;
                int lastInRange = -1;
                enemyExist = false;

                // In the reversed minimap, pixel (width - X, length - Z) is roughly the tank's own
                // spot. Using the negation of origin as the draw origin therefore puts the tank at
                // the screen centre, at scale 0.75.
                origin.X = tanks[tankIndex].Position.X - terrainWidth;
                origin.Y = tanks[tankIndex].Position.Z - terrainLength;

                origin2.X = (radar.Width / 2);
                origin2.Y = (radar.Height / 2);

                center = new Vector2(device.Viewport.Width * 0.5f, device.Viewport.Height * 0.5f);

                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
                spriteBatch.Draw(revMap, center, null, screen, -rot, -(origin), scale, SpriteEffects.None, 0f);
                spriteBatch.End();

                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive);

                spriteBatch.Draw(radar2, center, null, screen2, radarRotation, origin2, .54f, SpriteEffects.None, 0f);
                spriteBatch.Draw(radar, center, null, screen2, 0f, origin2, .54f, SpriteEffects.None, 0f);

                for (int i = 0; i < numTanks; i++)
                {
                    // A squared distance below 6,400 means within 80 units. Anything farther is
                    // skipped.
                    if ((tanks[i].Position - tanks[tankIndex].Position).LengthSquared() < 6400)
                    {
                        if (tanks[i].tankOverallStatus.team != tanks[tankIndex].tankOverallStatus.team)
                            enemyExist = true;
                    }
                    else
                        continue;
                    // Marker colours: dark green when powered off, cornflower blue for the
                    // player's team, otherwise red.
                    markerColor = Color.Black;
                    if (tanks[i].tankOverallStatus.thePowerState == Tank.PowerState.Off)
                        markerColor = Color.DarkGreen;
                    else
                        if (tanks[tankIndex].tankOverallStatus.team == tanks[i].tankOverallStatus.team)
                            markerColor = Color.CornflowerBlue;
                        else
                            if (tanks[tankIndex].tankOverallStatus.team != tanks[i].tankOverallStatus.team)
                                markerColor = Color.Red;
                    origin3.X = terrainWidth - tanks[i].Position.X;
                    origin3.Y = terrainLength - tanks[i].Position.Z;

                    // -origin - origin3 reduces to the object's X and Z minus the player's, at
                    // scale 0.9375. An object 10 units along +X has its sprite corner about 9.4
                    // pixels left of centre before rotation.
                    spriteBatch.Draw(bulletTexture, center, null, markerColor, -rot, -origin - origin3, scale * 1.25f, SpriteEffects.None, 0f);
                }
                for (int i = numTanks; i < ourGameObjects.Count; i++)
                {

                    // Markers are drawn for live objects with no team and for non-tank units (unitKind not 0) that are not
                    // powered off. Every other game object is skipped.
                    if (ourGameObjects[i].tankOverallStatus.team == 0 && ourGameObjects[i].theBullet.alive ||
                        ourGameObjects[i].tankOverallStatus.unitKind != 0 && ourGameObjects[i].tankOverallStatus.thePowerState != Tank.PowerState.Off)
                    {
                        inRange = false;

                        if ((ourGameObjects[i].theBullet.Position - tanks[tankIndex].Position).LengthSquared() < 6400)
                        {
                            inRange = true;
                            lastInRange = i;
                        }
                        else
                            continue;


                        if (ourGameObjects[i].tankOverallStatus.unitKind != 0)
                        {
                            if (ourGameObjects[i].tankOverallStatus.team != tanks[tankIndex].tankOverallStatus.team)
                            {
                                enemyExist = true;
                                markerColor = Color.Red;
                            }
                            else
                                markerColor = Color.CornflowerBlue;
                        }
                        else
                            if (ourGameObjects[i].tankOverallStatus.team == 0 && ourGameObjects[i].theBullet.alive)
                            {
                                // Teamless live objects are light green when their own team field
                                // matches the player's team, white for another nonzero team and
                                // dark green for none.
                                if (ourGameObjects[i].theBullet.team == tanks[tankIndex].tankOverallStatus.team)
                                    markerColor = Color.LightGreen;
                                else
                                    if (ourGameObjects[i].theBullet.team != 0)
                                        markerColor = Color.White;
                                    else
                                        markerColor = Color.DarkGreen;
                            }
                        origin3.X = terrainWidth - ourGameObjects[i].theBullet.Position.X;
                        origin3.Y = terrainLength - ourGameObjects[i].theBullet.Position.Z;

                        if (inRange)
                            spriteBatch.Draw(bulletTexture, center, null, markerColor, -rot, -origin - origin3, scale * 1.25f, SpriteEffects.None, 0f);
                    }
                }

                spriteBatch.DrawString(font, "         Unit:  " + tanks[tankIndex].tankOverallStatus.tankID, new Vector2(10, 0),
                                Color.LightGreen, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);

                spriteBatch.End();

                // Alerts only on the change from no enemy to enemy, using oldContact from the
                // previous call.
                if (enemyExist && !oldContact)
                {
                    if (tanks[tankIndex].targetIndex == -1)
                        tanks[tankIndex].displayComm("Radar contact!");

                    // lastInRange holds the last in-range object found in the loop, not necessarily the
                    // enemy. The tank is sent to that object's position unless it is set to roam
                    // freely.
                    if (lastInRange != -1 && tanks[tankIndex].tankOverallStatus.theMotion.theDestinationState != Tank.MobileState.Free)
                    {
                        tanks[tankIndex].tankOverallStatus.theMotion.theDestinationState = Tank.MobileState.Proceed;
                        tanks[tankIndex].destinationPosition = ourGameObjects[lastInRange].theBullet.Position;
                        lastInRange = -1;


                    }
                }
                oldContact = enemyExist;
                #endregion
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Copies hudPosition into the HUD point sprite.
        /// </summary>
        public void Hud()
        {
            try
            {
            hudArray[0].position = hudPosition;
            }
            catch { }
        }

        /// <summary>
        /// Draws the terrain like DrawTerrain3, but with a caller-supplied view matrix and the main
        /// camera's Position and Projection, then draws the hit marks.
        /// </summary>
        public void DrawTerrain2(Matrix currentViewMatrix)
        {
            #region Terrain
            device.RasterizerState = RasterizerState.CullClockwise;
            terrainEffect.CurrentTechnique = terrainEffect.Techniques["Terrain_MultiTex"];
            terrainEffect.Parameters["wvp"].SetValue(terrainWorld * currentViewMatrix * camera.Projection);
            terrainEffect.Parameters["world"].SetValue(terrainWorld);
            terrainEffect.Parameters["EyePosition"].SetValue(camera.Position);
            terrainEffect.Parameters["LightPosition"].SetValue(-lensFlareLightDirection);
            terrainEffect.Parameters["xAmbient"].SetValue(ourAmbient * 0.05f);
            terrainEffect.CurrentTechnique.Passes[0].Apply();

            device.SetVertexBuffer(terrainVertexBuffer);
            device.Indices = terrainIndexBuffer;

            device.DrawIndexedPrimitives(PrimitiveType.TriangleStrip, 0, 0,
                            terrainWidth * terrainLength, 0,
                            terrainWidth * 2 * (terrainLength - 1) - 2);
            device.RasterizerState = RasterizerState.CullCounterClockwise;
            #endregion
            DrawModel4(currentViewMatrix);
        }

        public void DrawWaves(GameTime gameTime)
        {
        }

        /// <summary>
        /// Builds reflectionViewMatrix by mirroring the camera position and target about y =
        /// waterHeight, so y becomes 2 × waterHeight - y. With water at 2, a camera at 10 maps to
        /// -6. Up is the cross of the camera's rotated X axis and the mirrored look direction.
        /// </summary>
        public void update()
        {
            Vector3 t1 = camera.Position;
            t1.Y = -camera.Position.Y + waterHeight * 2;
            Vector3 t3 = camera.Target;
            t3.Y = -camera.Target.Y + waterHeight * 2;
            Vector3 t4 = Vector3.Transform(new Vector3(1, 0, 0), camera.Rotation);
            Vector3 t2 = Vector3.Cross(t4, t3 - t1);
            reflectionViewMatrix = Matrix.CreateLookAt(t1, t3, t2);
        }

        /// <summary>
        /// Replaces the floor plan, scale and position, re-places objects through SetUpVertices,
        /// pushes the city data to heightMapInfo and rebuilds ourWorld. buildingHeights2 is not
        /// recalculated here.
        /// </summary>
        public void UpdateCity(int[,] fp, float scale, Vector3 pos)
        {

            floorPlan = fp;
            cityScale = scale;
            cityPosition = pos;
            SetUpVertices();
            heightMapInfo.floorPlan = floorPlan;
            heightMapInfo.cityScale = cityScale;
            heightMapInfo.cityPosition = cityPosition;
            heightMapInfo.buildingHeights = buildingHeights;
            ourWorld = Matrix.CreateScale(absoluteWorldScale * cityScale) * Matrix.CreateTranslation(cityPosition);


        }


        /// <summary>
        /// Raises every floor plan cell holding 1 to 2. Other cells are left as they are.
        /// </summary>
        private void LoadFloorPlan()
        {

            Random randGen = new Random();

            int maxBuilding = numBuildings - 1;

            for (int i = 0; i < floorPlan.GetLength(0); i++)
            {
                for (int j = 0; j < floorPlan.GetLength(1); j++)
                    if (floorPlan[i, j] == 1)
                        floorPlan[i, j]++;
            }
        }


        /// <summary>
        /// Matches ourObjects to the floor plan's negative cells. With no saved list, each such
        /// cell adds a copy of its catalog entry with X and Z set to the cell. With a saved list,
        /// entries already at a cell are replaced by the catalog entry but keep their rotation and
        /// rePosition, and missing cells are added. Positions compare exactly because they are
        /// whole numbers taken from cell indices.
        /// </summary>
        private void SetUpVertices()
        {
            int maxBuilding = numBuildings - 1;
            float invert = 1 + maxBuilding * 2;
            missionLevel level;
            bool edit;

            int width = floorPlan.GetLength(0);
            int height = floorPlan.GetLength(1);

            edit = false;

            int i, j, t;
            int numGen;

            if (ourObjects != null && ourObjects.Count > 0)
                edit = true;
            if (!edit)
            {
                ourObjects = new List<missionLevel>();
            }

            numGen = 0;

            List<VertPosTexNormTan> verticesList = new List<VertPosTexNormTan>();

            for (i = 0; i < width; i++)
            {
                for (j = 0; j < height; j++)
                {
                    t = floorPlan[i, j];
                    if (t > 10 && t < numBuildings - 1)
                    {

                    }
                    if (t < 0)
                    {
                        numGen++;
                        // Code -k maps to catalog index k - 1, so -1 is entry 0 and -4 is entry 3.
                        t = -t - 1;
                        if (t >= ourLevels.Count) t = ourLevels.Count - 1;   // Need this for debugging
                        if (!edit)
                        {
                            level = new missionLevel();
                            level = ourLevels[t];
                            level.position.X = i;
                            level.position.Z = j;
                            ourObjects.Add(level);
                        }
                        else
                        {
                            bool existC = false;
                            for (int k = 0; k < ourObjects.Count; k++)
                            {
                                if (ourObjects[k].position.X == i && ourObjects[k].position.Z == j)
                                {
                                    existC = true;
                                    level = new missionLevel();
                                    level = ourLevels[t];
                                    level.position.X = i;
                                    level.position.Z = j;
                                    level.rotation = ourObjects[k].rotation;
                                    level.rePosition = ourObjects[k].rePosition;
                                    ourObjects[k] = level;
                                }
                            }
                            if (!existC)
                            {
                                level = new missionLevel();
                                level = ourLevels[t];
                                level.position.X = i;
                                level.position.Z = j;
                                ourObjects.Add(level);
                            }
                        }
                    }
                }
            }

            // Having more objects than negative cells means some saved entries no longer match.
            // Walking backward lets RemoveAt run without skipping entries. An entry survives only
            // if its cell is negative and that cell's catalog model equals the entry's model.
            if (numGen < ourObjects.Count)
            {
                bool existC;
                for (int k = ourObjects.Count - 1; k >= 0; k--)
                {
                    existC = false;
                    for (i = 0; i < width; i++)
                    {
                        for (j = 0; j < height; j++)
                        {
                            t = floorPlan[i, j];
                            if (ourObjects[k].position.X == i && ourObjects[k].position.Z == j)
                                if (t < 0 && ourLevels[Math.Min(-t - 1, ourLevels.Count - 1)].model == ourObjects[k].model)
                                    existC = true;
                        }
                    }
                    if (!existC)
                        ourObjects.RemoveAt(k);
                }
            }

            verticesList.Clear();
            verticesList = null;




        }





        /// <summary>
        /// Sets the city position and scale, loads the object catalog and saved placements, builds
        /// terrainWorld, places objects, computes ourWorld and loads the Bumpmaps\concrete_normal
        /// texture. The constructor calls this before LoadVertices.
        /// </summary>
        public void CreateCity(Vector3 pos, float scalex)
        {
            this.cityPosition = pos;
            this.cityScale = scalex;

            LoadObjects();

            terrainWorld = Matrix.CreateScale(absoluteWorldScale);

            SetUpVertices();

            ourWorld = Matrix.CreateScale(absoluteWorldScale * cityScale) * Matrix.CreateTranslation(cityPosition);

            bump = Content.Load<Texture2D>("Bumpmaps\\concrete_normal");
        }
        #endregion

        /// <summary>
        /// Each tick grows or shrinks sizeCounter and turns the sweep by 0.02 radians, so a full
        /// turn takes about 315 ticks.
        /// </summary>
        void radar_t(object source, Timer3.ElapsedEventArgs e)
        {
            sizeCounter += dirCounter;
            if (sizeCounter > 10 || sizeCounter < 3)
                dirCounter *= -1;

            radarRotation += .02f;
            if (radarRotation >= 2 * (float)Math.PI)
                radarRotation = 0;

        }

        /// <summary>
        /// One-shot: trackT switches itself off on its first tick, ending tracking mode until
        /// UpdateTerrain enables it again.
        /// </summary>
        void trackT_Elapsed(object source, Timer3.ElapsedEventArgs e)
        {
            trackT.Enabled = false;
        }

        /// <summary>
        /// Picks objects along the aim, measured from hudPosition and bulletP. The cone pick goes
        /// to closestObjectIndex. The best-aligned pick within 150 units goes to closestAngleIndex,
        /// which UpdateTerrain prefers.
        /// </summary>
        void checkT_Elapsed(object source, Timer3.ElapsedEventArgs e)
        {
            // The starting point lies far away, so any nearby object can win the first distance
            // test.
            Vector3 closestP = Vector3.One * 10000f;
            float bestAlignment = -1f;
            float bestEnemyAlignment = -1f;
            int bestIndex = -1;
            int bestEnemyIndex = -1;
            closestAngleIndex = -1;
            closestObjectIndex = -1;
            for (int i = 0; i < ourGameObjects.Count; i++)
            {
                if (ourGameObjects[i].theBullet != null)
                {
                    Vector3 t2 = hudPosition - bulletP;
                    Vector3 t3 = ourGameObjects[i].theBullet.Position - bulletP;
                    // Cone pick: the object must be closer to the aim point than the best so far,
                    // and both vectors must be non-zero. The direction from aim point to object
                    // must lie within 15 degrees of the aim direction, and the object must be
                    // farther from bulletP than the aim point is.
                    if ((ourGameObjects[i].theBullet.Position - hudPosition).Length() < (closestP - hudPosition).Length() &&
                        t2 != Vector3.Zero && t3 != Vector3.Zero &&
                        Vector3.Dot(Vector3.Normalize(t2), Vector3.Normalize(t3 - t2)) > cosMin && t2.Length() < t3.Length())
                    {
                        closestP = ourGameObjects[i].theBullet.Position;
                        closestObjectIndex = i;
                    }

                    // Cosine between the aim direction and the direction to the object, where 1
                    // means dead ahead. A zero vector yields NaN, and comparisons with NaN are
                    // false, so such objects are not picked here.
                    float alignment = Vector3.Dot(Vector3.Normalize(t2), Vector3.Normalize(t3));
                    if (alignment > bestAlignment && t3.Length() < 150f)
                    {
                        bestIndex = i;
                        bestAlignment = alignment;
                    }
                    // The same alignment and range test, limited to active objects on a nonzero
                    // team other than the team of ourGameObjects[thisTeam].
                    if (alignment > bestEnemyAlignment && t3.Length() < 150f && ourGameObjects[i].tankOverallStatus.team != 0
                        && ourGameObjects[i].tankOverallStatus.team != ourGameObjects[thisTeam].tankOverallStatus.team
                        && ourGameObjects[i].tankOverallStatus.theTankState == Tank.MachineState.Active)
                    {
                        bestEnemyIndex = i;
                        bestEnemyAlignment = alignment;
                    }

                }
            }
            // bestEnemyIndex, the best-aligned active enemy, is computed but not published.
            closestAngleIndex = bestIndex;
        }

        /// <summary>
        /// Allows the next checkTarget run.
        /// </summary>
        void commandT_Elapsed(object source, Timer3.ElapsedEventArgs e)
        {
            clearToCheck = true;
        }

        /// <summary>
        /// Casts a segment that starts two camera-to-target lengths ahead of the camera and is
        /// 10,000 such lengths long, and takes the skin it hits. A hit counts if the skin is alive,
        /// its ID is not 2 and ID % 100 is not tankIndex. The object index is ID % 100, so ID 207
        /// gives 7. Any exception clears all target state.
        /// </summary>
        public void checkTarget(ref Innovation.Physics ourPhysics)
        {
            try
            {
                if (!clearToCheck)
                    return;
                clearToCheck = false;

                gunSeg.Delta = (camera.Target - camera.Position) * 10000;
                gunSeg.Origin = camera.Position + 2f * (camera.Target - camera.Position);

                ourPhysics.PhysicsSystem.CollisionSystem.SegmentIntersect(out gunDist,
                                                                             out gunSkin,
                                                                             out gunPos, out gunNormal, gunSeg,
                                                                             gunPred);

                if (gunSkin != null && gunSkin.ID != 2 && gunSkin.alive && gunSkin.ID % 100 != tankIndex)
                {
                    commanderTarget = (gunSkin.ID % 100);
                    if (commanderTarget == oldCommanderTarget)
                    {
                        // targetCount counts consecutive checks that hit the same target. Any miss
                        // or other target resets it to zero.
                        targetCount++;
                    }
                    else
                        targetCount = 0;
                }
                else
                {
                    targetCount = 0;
                    commanderTarget = -1;
                }

                // closestAngleIndex is overwritten with this result, so UpdateTerrain uses the
                // line-of-sight pick until something writes it again.
                oldCommanderTarget = commanderTarget;

                closestAngleIndex = commanderTarget;
                if (commanderTarget != -1)
                    tanks[tankIndex].commandTarget = commanderTarget;
            }
            catch
            {
                targetCount = 0;
                commanderTarget = -1;
                oldCommanderTarget = -1;
                closestAngleIndex = -1;
            }
        }


        /// <summary>
        /// Copies each structure's Scale and modelScale back into its catalog entry and writes the
        /// catalog to models.xml. Each entry goes back through ourLevels[i] = level because the
        /// list indexer returns a copy of the struct.
        /// </summary>
        public void SaveModels()
        {
            missionLevel level;
            for (int i = 0; i < ourLevels.Count; i++)
            {
                level = new missionLevel();
                level = ourLevels[i];
                level.boxScale = ourStructures[i].Scale;
                level.modelScale = ourStructures[i].modelScale;
                ourLevels[i] = level;
            }

            Save("models.xml", ourLevels);
        }

        #region File Stuff
        /// <summary>
        /// Serialises the list into DataTest under Content.RootDirectory, creating the folder if
        /// needed. FileMode.Create replaces an existing file.
        /// </summary>
        public void Save(string ourFile, List<missionLevel> levelObjects)
        {
            if (!Directory.Exists(Content.RootDirectory + "\\DataTest"))
            {
                Directory.CreateDirectory(Content.RootDirectory + "\\DataTest");
            }

            FileStream stream = File.Open(Content.RootDirectory + "\\DataTest\\" + ourFile, FileMode.Create);
            XmlSerializer serializer = new XmlSerializer(typeof(List<missionLevel>));
            serializer.Serialize(stream, levelObjects);
            stream.Close();

        }

        /// <summary>
        /// Reads a list from DataTest under the application's base directory, with backslashes
        /// turned into forward slashes. Returns null when the file is missing or does not
        /// deserialise.
        /// </summary>
        public void Load(string ourFile, out List<missionLevel> levelObjects)
        {
            if (!File.Exists(Path.Combine(AppContext.BaseDirectory, (Content.RootDirectory + "\\DataTest\\" + ourFile).Replace('\\', '/'))))
            {
                levelObjects = null;
                return;
            }
            FileStream stream = new FileStream(Path.Combine(AppContext.BaseDirectory, (Content.RootDirectory + "\\DataTest\\" + ourFile).Replace('\\', '/')), FileMode.Open, FileAccess.Read);
            XmlSerializer deserializer = new XmlSerializer(typeof(List<missionLevel>));
            try
            {
                levelObjects = (List<missionLevel>)deserializer.Deserialize(stream);
            }
            catch
            {
                levelObjects = null;
            }
            stream.Close();
        }
        #endregion

        /// <summary>
        /// Drops the city and height references, then unloads and disposes the ContentManager,
        /// which releases every asset loaded through it. The textures and effects held here cannot
        /// be drawn afterwards.
        /// </summary>
        public void Unload()
        {
            ourObjects = null;
            ourStructures = null;
            ourLevels = null;
            terrainObect = null;

            heightMapInfo.buildingHeights = null;
            heightMapInfo.buildingHeights2 = null;
            heightMapInfo.floorPlan = null;
            heightMapInfo.heights = null;

            heightMapInfo = null;
            Content.Unload();
            Content.Dispose();
            spriteArray = null;
        }


        #region IDisposable Members

        /// <summary>
        /// Disables the physics terrain, disposes the GPU buffers, minimap texture and vertex
        /// declarations, unloads the billboards and heightMapInfo, and drops references. Unlike
        /// Unload, it leaves the ContentManager loaded and only forgets it.
        /// </summary>
        public void Dispose()
        {
            if (terrainObect != null)
                terrainObect.TerrainObject.DisableComponent();

            if (terrainIndexBuffer != null)
                terrainIndexBuffer.Dispose();
                if (terrainVertexBuffer != null)
                terrainVertexBuffer.Dispose();
                if (billboard != null)
                    billboard.Unload();
                billboard = null;
                gunSkin = null;
                gunPred = null;
                verticesList2 = null;
                vertices2 = null;
                tanks = null;

                device = null;
                Content = null;
                spriteBatch = null;
                
                ourLevels = null;
                ourObjects = null;
                buildingHeights = null;
                camera = null;

                if (heightMapInfo != null)
                    heightMapInfo.Unload();

                heightMapInfo = null;

                terrainEffect = null;
            ourEffect = null;


                heightData = null;
                heightMap = null;
                if (revMap != null)
                    revMap.Dispose();
                revMap = null;
                surfaceNormals = null;


                terrainVertexBuffer = null;
                terrainIndexBuffer = null;
                if (terrainVertexDeclaration != null)
                    terrainVertexDeclaration.Dispose();

                terrainVertexDeclaration = null;
                if (waterVertexDeclaration != null)
                    waterVertexDeclaration.Dispose();

                waterVertexDeclaration = null;

                refractionRenderTarget = null;
                reflectionRenderTarget = null;
                ShadowrenderTarget = null;




                grassTexture = null;
                sandTexture = null;
                rockTexture = null;
                snowTexture = null;

                bumpgrassTexture = null;
                bumpsandTexture = null;
                bumprockTexture = null;
                bumpsnowTexture = null;

                bulletTexture = null;
                bulletTexture2 = null;

                radar = null;
                radar2 = null;
                radar3 = null;

                bump = null;
                redTexture = null;

                hud = null;
                hud2 = null;

                
                spriteArray = null;
                hudArray = null;

                floorPlan = null;

                terrainFile = null;
                assetFile = null;

                radarT = null;
                trackT = null;
                checkT = null;
                commandT = null;

                ourGameObjects = null;

                terrainVertices = null;
                terrainObect = null;
        }

        #endregion
    }
}
