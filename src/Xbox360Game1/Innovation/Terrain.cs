using JigLibX.Physics;

namespace Innovation
{
    /// <summary>
    /// The physics side of the terrain: a height field over the same array the game draws and
    /// reads heights from (TerrainMap, HeightMapInfo), so craters are felt as they are made.
    /// </summary>
    public class Terrain
    {
        public float[,] heightData;
        public HeightmapObject heightMapObject;
        public PhysicsObject TerrainObject;

        /// <summary>
        /// parent: the component holding the terrain; the game passes none.
        /// </summary>
        public Terrain(float[,] heightData, Component parent)
        {
            this.heightData = heightData;
            heightMapObject = new HeightmapObject(heightData);
            TerrainObject = heightMapObject;
        }
    }
}
