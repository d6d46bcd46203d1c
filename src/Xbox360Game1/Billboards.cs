/*
 * Scatters camera-facing billboards (trees, grass) over a heightmap terrain and draws them. The
 * constructor scales the spawn chance to the terrain area and stores the terrain data; when
 * terrain vertices exist, LoadContent loads the effect and textures and builds three lists with
 * GenerateTreePositions. That method filters cells by a red-channel mask texture, a height band, a
 * slope band, a random chance and facing toward the light. CreateBillboardVerticesFromList packs
 * each list into a vertex buffer. DrawBillboards(GameTime) sets the wind time and draws each
 * buffer with its texture in two passes, and Unload disposes the buffers and clears references.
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

namespace Xbox360Game1
{
    public class Billboards
    {
        /// <summary>
        /// One billboard's ground position and the normal copied into all six of its vertices.
        /// </summary>
        struct posnorm
        {
            public Vector3 Position;
            public Vector3 Normal;

            public posnorm(Vector3 p, Vector3 n)
            {
                Position = p;
                Normal = n;
            }
        }

        HeightMapInfo ourTerrain;
        GraphicsDevice device;
        ContentManager content;
        VertexBuffer treeVertexBuffer;
        VertexBuffer treeVertexBuffer2;
        VertexBuffer treeVertexBuffer3;
        VertexBuffer treeVertexBuffer4;
        VertexMultitextured[] terrainVertices;
        Texture2D treeMap;
        Texture2D treeMap2;
        Texture2D treeMap3;
        Texture2D treeTexture2;
        Texture2D treeTexture;
        Texture2D treeTexture3;
        Texture2D treeTexture4;
        Effect bbEffect;
        Innovation.Camera camera;
        float[,] heightData;
        /// <summary>
        /// Trees whose final height is not strictly above this are dropped; the constructor
        /// overwrites the default.
        /// </summary>
        float waterHeight = 2;
        Vector3 lensFlareLightDirection;
        /// <summary>
        /// Per-cell chance compared against Random.NextDouble in GenerateTreePositions; values of 1
        /// or more always pass that test.
        /// </summary>
        public float strength = 1;
        int terrainWidth;
        int terrainLength;
        Vector3 absoluteWorldScale = new Vector3(1, 1, -1);

        public Billboards(Vector3 lens, float st, ContentManager Content, ref HeightMapInfo heightmap, float[,] Heights, ref VertexMultitextured[] terrain, int w, int l, float waters)
        {
            lensFlareLightDirection = lens;
            // Scales the chance so spawn density stays constant per area: st = 1 on a 240 x 240
            // terrain gives 57600 / 57600 = 1, and on 480 x 480 gives 0.25.
            strength = st * 57600 / (w * l);
            waterHeight = waters;
            ourTerrain = heightmap;
            device = Innovation.Engine.GraphicsDevice;
            content = Content;
            heightData = Heights;
            terrainVertices = terrain;
            terrainWidth = w;
            terrainLength = l;

            // With no terrain vertices nothing is loaded, so the buffers stay null and
            // DrawBillboards returns early.
            if (terrainVertices.Length > 0)
                LoadContent();
        }

        /// <summary>
        /// Load the trees textures and effects
        /// </summary>
        void LoadContent()
        {
            // Load the tree texture and effect
            bbEffect = content.Load<Effect>("Effects\\Billboard");
            treeMap = content.Load<Texture2D>("Textures\\treeMap");
            treeMap2 = content.Load<Texture2D>("Textures\\treeMap2");
            treeMap3 = content.Load<Texture2D>("Textures\\treeMap3");
            treeTexture = content.Load<Texture2D>("Textures\\leaf_v3_olive_tex");
            treeTexture2 = content.Load<Texture2D>("Textures\\grass");
            treeTexture3 = content.Load<Texture2D>("Textures\\tree35S");
            treeTexture4 = content.Load<Texture2D>("Textures\\leaf_v3_green_tex");

            // DrawBillboards reads this camera's View and Projection on every draw.
            camera = Innovation.Engine.Services.GetService<Innovation.Camera>();

            // Bands are open intervals: list 1 takes heights 0 to 10 with slopes under 30 degrees,
            // list 2 heights 5 to 10 with slopes 15 to 30 degrees, list 3 heights 0 to 3 with
            // slopes under 45 degrees.
            List<posnorm> treeList1 = GenerateTreePositions(treeMap, terrainVertices, 0, 10, 0, MathHelper.Pi / 6.0f);
            CreateBillboardVerticesFromList(treeList1, ref treeVertexBuffer);

            List<posnorm> treeList2 = GenerateTreePositions(treeMap2, terrainVertices, 5, 10, MathHelper.Pi / 12.0f, MathHelper.Pi / 6.0f);
            CreateBillboardVerticesFromList(treeList2, ref treeVertexBuffer2);

            List<posnorm> treeList3 = GenerateTreePositions(treeMap3, terrainVertices, 0, 3, 0, MathHelper.Pi / 4.0f);
            
            CreateBillboardVerticesFromList(treeList3, ref treeVertexBuffer3);
            
        }

        /// <summary>
        /// Generate the billboard vertices around the positions stored in treeList
        /// </summary>
        void CreateBillboardVerticesFromList(List<posnorm> treeList, ref VertexBuffer treeVertexBuffer)
        {
            // 6 points to a tree (2 triangles) - no index buffer used here
            VertexPositionNormalTexture[] billboardVertices = new VertexPositionNormalTexture[treeList.Count * 6];


            // Write cursor into billboardVertices, advanced six times per tree.
            int i = 0;
            foreach (posnorm currentTree in treeList)
            {
                // First triangle
                //    1---2
                //    | / 
                //    |/ 
                //    0
                //      
                //    0 = bottom left
                //    1 = top left
                //    2 = top right
                // Position of tree is bottom left
                billboardVertices[i++] = new VertexPositionNormalTexture(currentTree.Position, currentTree.Normal, new Vector2(0, 0));
                // All six vertices share one position and differ only in texture coordinate, so
                // the quad has no size in the buffer; it must be spread on the GPU using
                // BillboardWidth and BillboardHeight.
                billboardVertices[i++] = new VertexPositionNormalTexture(currentTree.Position, currentTree.Normal, new Vector2(1, 0));
                billboardVertices[i++] = new VertexPositionNormalTexture(currentTree.Position, currentTree.Normal, new Vector2(1, 1));

                // Second triangle
                //    2
                //    |\ 
                //    | \
                //    0--1
                //      
                //    0 = bottom left
                //    1 = bottom right
                //    2 = top left
                billboardVertices[i++] = new VertexPositionNormalTexture(currentTree.Position, currentTree.Normal, new Vector2(0, 0));
                billboardVertices[i++] = new VertexPositionNormalTexture(currentTree.Position, currentTree.Normal, new Vector2(1, 1));
                billboardVertices[i++] = new VertexPositionNormalTexture(currentTree.Position, currentTree.Normal, new Vector2(0, 1));
            }
            // The stride is never zero, so this only checks for an empty list; then the buffer is
            // left as it was (null on first load), which DrawBillboards treats as nothing to draw.
            if (billboardVertices.Length * VertexPositionNormalTexture.VertexDeclaration.VertexStride != 0)
            {
                treeVertexBuffer = new VertexBuffer(device, typeof(VertexPositionNormalTexture), billboardVertices.Length, BufferUsage.WriteOnly);
                treeVertexBuffer.SetData(billboardVertices);
            }
        }

        /// <summary>
        /// This function generates a bunch of random positions for the trees to grow
        /// </summary>
        /// <returns>A list of positions the trees will grow</returns>
        List<posnorm> GenerateTreePositions(Texture2D treeMap, VertexMultitextured[] terrainVertices, float min, float max, float angle1, float angle2)
        {
            // Grab the data from the tree texture image (red channel is where there should be a tree)
            Color[] treeMapColors = new Color[treeMap.Width * treeMap.Height];
            // GetData fills the array row by row, which is why a pixel is read at x + y * Width.
            treeMap.GetData<Color>(treeMapColors);
            int[,] treeData = new int[treeMap.Width, treeMap.Height];
            for (int x = 0; x < treeMap.Width; x++)
                for (int y = 0; y < treeMap.Height; y++)
                    treeData[x, y] = treeMapColors[x + y * treeMap.Width].R;

            List<posnorm> treeList = new List<posnorm>(); // Where we store the positions to grow trees

            // Seeded from the clock on every call, so positions differ between runs.
            Random random = new Random();
            // Store the positions
            for (int x = 0; x < terrainWidth; x++)
                for (int z = 0; z < terrainLength; z++)
                {
                    // Basic probability (controlled by 'strength') of generating a tree at this location
                    float y = heightData[x, z];

                    // Skips a five-cell border on every edge as well as heights outside the open
                    // band.
                    if (y > min && y < max && x > 5 && x < terrainWidth - 5 && z > 5 && z < terrainLength - 5)
                    {
                        // Angle of terrain for varying effects
                        float angle = (float)Math.Acos(Vector3.Dot(terrainVertices[x + z * terrainWidth].Normal, new Vector3(0, 1, 0)));
                        // Besides the slope band and the random chance, the cell's normal must
                        // have a dot product above 0.5 with the light direction.
                        if (angle > angle1 && angle < angle2 && random.NextDouble() < strength
                            && Vector3.Dot(lensFlareLightDirection, terrainVertices[x + z * terrainWidth].Normal) > 0.5f)
                        {
                            // Find where in the tree map we are (Map Tex Coords).
                            float u = (float)x / (float)terrainWidth;
                            float v = (float)z / (float)terrainLength;
                            float treeDensity = treeData[(int)(u * treeMap.Width), (int)(v * treeMap.Height)];

                            // Mask value to tree count: 220 gives 7, 180 gives 6, 50 gives 4, and
                            // 10 or less gives none.
                            int treeCount;
                            if (treeDensity > 200) {
                                treeCount = 7;
                            }
                            else if (treeDensity > 150) {
                                treeCount = 6;
                            }
                            else if (treeDensity > 10) {
                                treeCount = 4;
                            }
                            else {
                                treeCount = 0;
                            }

                            for (int i = 0; i < treeCount; i++) {
                                // Offsets run from 0 to 1.499 in steps of 0.001, so trees move up
                                // to 1.5 units toward lower x and z and can land in neighbouring
                                // cells.
                                float xOff = random.Next(1500) / 1000.0f;
                                float zOff = random.Next(1500) / 1000.0f;
                                posnorm tree = new posnorm(new Vector3(x-xOff, 0, z-zOff), Vector3.Up);
                                // Y is 0 only as a placeholder; the real height is sampled at the
                                // jittered point, not at the cell centre.
                                tree.Position.Y = ourTerrain.GetHeight(tree.Position)-0.0f;
                                if (tree.Position.Y > waterHeight)
                                {
                                    tree.Normal = terrainVertices[x + z * terrainWidth].Normal;
                                    // The stored normal is the cell's terrain normal with Z
                                    // negated, the same axis flip as absoluteWorldScale (1, 1,
                                    // -1).
                                    tree.Normal.Z *= -1;
                                    treeList.Add(tree);
                                }
                            }
                        }
                    }
                }
            return treeList;
        }


        /// <summary>
        /// Written by DrawBillboards(GameTime) and passed to the effect as WindTime by the
        /// overload.
        /// </summary>
        float time = 0;
        /// <summary>
        /// Draw the trees (and potentially other billboards, such as grass)
        /// </summary>
        public void DrawBillboards(GameTime gameTime)
        {
            // Wind runs at half speed: 10 seconds of game time gives 5.
            time = (float)gameTime.TotalGameTime.TotalSeconds * 0.5f;
            // The pairing is crossed: the treeMap buffer uses the grass texture, the treeMap2
            // buffer the olive leaf texture, and the treeMap3 buffer tree35S.
            DrawBillboards(ref treeTexture2, ref treeVertexBuffer);
            DrawBillboards(ref treeTexture, ref treeVertexBuffer2);
            DrawBillboards(ref treeTexture3, ref treeVertexBuffer3);
        }

        /// <summary>
        /// Draw the trees
        /// </summary>
        public void DrawBillboards(ref Texture2D treeTexture, ref VertexBuffer treeVertexBuffer)
        {
            // Null when its list came out empty, when content was never loaded, or after Unload.
            if (treeVertexBuffer == null)
                return;

            bbEffect.CurrentTechnique = bbEffect.Techniques["Billboards"];
            bbEffect.Parameters["View"].SetValue(camera.View);
            bbEffect.Parameters["Projection"].SetValue(camera.Projection);
            bbEffect.Parameters["Texture"].SetValue(treeTexture);
            // Size follows the texture size: a 128-pixel-wide texture gives 0.25 units, a
            // 256-pixel one 0.5.
            bbEffect.Parameters["BillboardWidth"].SetValue(.25f * treeTexture.Width / 128);
            bbEffect.Parameters["BillboardHeight"].SetValue(.25f * treeTexture.Height / 128);
            bbEffect.Parameters["WindTime"].SetValue(time);
            bbEffect.Parameters["LightDirection"].SetValue(lensFlareLightDirection);

            // First pass is opaque and writes depth; the second redraws the same triangles with
            // alpha blending and depth read-only, so blended edges are depth-tested but do not
            // hide each other.
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            // No culling, so a quad shows whatever winding its expanded corners end up with.
            device.RasterizerState = RasterizerState.CullNone;
            device.SamplerStates[0] = SamplerState.LinearClamp;

            device.SetVertexBuffer(treeVertexBuffer);

            // Six vertices per tree give two triangles each.
            int numTriangles = treeVertexBuffer.VertexCount / 3;

            // Apply is called again before the second draw so the pass is bound under the changed
            // blend and depth states.
            bbEffect.CurrentTechnique.Passes[0].Apply();
            device.DrawPrimitives(PrimitiveType.TriangleList, 0, numTriangles);

            device.BlendState = BlendState.AlphaBlend;
            device.DepthStencilState = DepthStencilState.DepthRead;

            bbEffect.CurrentTechnique.Passes[0].Apply();
            device.DrawPrimitives(PrimitiveType.TriangleList, 0, numTriangles);

            // Reset the render states
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        /// <summary>
        /// Disposes the vertex buffers and drops references. Afterwards the buffers are null, so
        /// DrawBillboards returns before touching the other cleared fields.
        /// </summary>
        public void Unload()
        {
            ourTerrain = null;
            device = null;
            content = null;
            // Only buffers that were created are disposed; setting all to null afterwards makes
            // any later draw return early.
            if (treeVertexBuffer != null)
                treeVertexBuffer.Dispose();
            if (treeVertexBuffer2 != null)
                treeVertexBuffer2.Dispose();
            if (treeVertexBuffer3 != null)
                treeVertexBuffer3.Dispose();
            treeVertexBuffer = null;
            treeVertexBuffer2 = null;
            treeVertexBuffer3 = null;
            treeVertexBuffer4 = null;
            terrainVertices = null;
            treeMap = null;
            treeMap2 = null;
            treeMap3 = null;
            treeTexture2 = null;
            treeTexture = null;
            treeTexture3 = null;
            treeTexture4 = null; 
            bbEffect = null;
            camera = null;
            heightData = null;
        }
    }
}
