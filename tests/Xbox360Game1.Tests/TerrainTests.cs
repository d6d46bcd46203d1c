using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Xbox360Game1.Tests
{
    // The terrain a mission builds: its trees and its city placements.
    [Collection("Game statics")]
    public class TerrainTests
    {
        [Fact]
        public void TreesGrowWhereTheTreeMapIsRed()
        {
            using (GameRunner run = new GameRunner())
            {
                run.Frames(1);
                // A flat 40 x 20 terrain and a 4 x 2 tree map whose only red texel is column 3 of
                // row 0: terrain cells x 30-39, z 0-9.
                float[,] heights = new float[40, 20];
                Vector3[,] normals = new Vector3[40, 20];
                VertexMultitextured[] vertices = new VertexMultitextured[40 * 20];
                for (int i = 0; i < vertices.Length; i++)
                {
                    heights[i % 40, i / 40] = 2;
                    normals[i % 40, i / 40] = vertices[i].Normal = Vector3.Up;
                }
                HeightMapInfo map = new HeightMapInfo(heights, normals, 1);
                VertexMultitextured[] none = new VertexMultitextured[0];
                Billboards trees = new Billboards(Vector3.Up, 1, null, ref map, heights, ref none, 40, 20, 0);
                List<Vector3> positions = new List<Vector3>();
                using (Texture2D treeMap = new Texture2D(run.Game.GraphicsDevice, 4, 2))
                {
                    Color[] texels = new Color[8];
                    texels[3] = Color.Red;
                    treeMap.SetData(texels);
                    foreach (object tree in (IEnumerable)typeof(Billboards).GetMethod("GenerateTreePositions", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(trees, new object[] { treeMap, vertices, 0f, 10f, -1f, 1f }))
                        positions.Add(GameRunner.Get<Vector3>(tree, "Position"));
                }

                Assert.NotEmpty(positions);
                Assert.All(positions, p => Assert.True(p.X > 28 && p.Z < 10, p.ToString()));
            }
        }

        // A 3 x 4 height map: the strip snakes over the three row pairs, right to left on the
        // second.
        [Fact]
        public void TerrainStripCoversEveryRowPair()
        {
            TerrainMap terrain = (TerrainMap)RuntimeHelpers.GetUninitializedObject(typeof(TerrainMap));
            typeof(TerrainMap).GetField("terrainWidth", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(terrain, 3);
            typeof(TerrainMap).GetField("terrainLength", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(terrain, 4);

            int[] indices = (int[])typeof(TerrainMap).GetMethod("SetUpTerrainIndices", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(terrain, null);

            Assert.Equal(new[] { 0, 3, 1, 4, 2, 5, 8, 5, 7, 4, 6, 3, 6, 9, 7, 10, 8, 11 }, indices);
        }

        // A placement file with more objects than the floor plan has structure cells, and a
        // cell whose code lies past the templates: the last template stands for it.
        [Fact]
        public void EditedCityKeepsObjectsOfACellCodedPastTheTemplates()
        {
            TerrainMap terrain = (TerrainMap)RuntimeHelpers.GetUninitializedObject(typeof(TerrainMap));
            terrain.floorPlan = new int[,] { { -1 }, { -9 } };
            terrain.ourLevels = new List<TerrainMap.missionLevel> { new TerrainMap.missionLevel { model = "a" }, new TerrainMap.missionLevel { model = "b" } };
            terrain.ourObjects = new List<TerrainMap.missionLevel>
            {
                new TerrainMap.missionLevel { model = "a", position = new Vector3(0, 0, 0) },
                new TerrainMap.missionLevel { model = "b", position = new Vector3(1, 0, 0) },
                new TerrainMap.missionLevel { model = "a", position = new Vector3(5, 0, 5) },
            };

            typeof(TerrainMap).GetMethod("SetUpVertices", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(terrain, null);

            Assert.Equal(new[] { "a", "b" }, terrain.ourObjects.ConvertAll(o => o.model));
        }
    }
}
