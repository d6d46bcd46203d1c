/*
 * Holds a terrain grid of sampled heights and normals and answers height queries by bilinear
 * interpolation inside the grid. Positions are in grid units measured from the origin, and
 * anything outside gets a fixed fallback height of 10. Optional city data (a floor plan grid of
 * building indices plus two height tables, placed by cityPosition and cityScale) lets
 * GetTargetHeight add building height on top of the terrain. Every query reads the arrays, so none
 * may run after Unload clears them.
 */
namespace Xbox360Game1
{
 using System;

 using Microsoft.Xna.Framework;
 using Microsoft.Xna.Framework.Content;

 using Microsoft.Xna.Framework.Graphics;

 public class HeightMapInfo
 {
  public float Scale;
  public float[,] heights;
  public Vector3[,] normals;
  Vector3 heightmapPosition;


  public float heightmapWidth;
  public float heightmapHeight;
  /// <summary>
  /// Width and Height count cells, which is one fewer than the number of samples along each axis.
  /// </summary>
  public float Width
  {
   get { return heights.GetLength(0)-1; }
  }
  public float Height
  {
   get { return heights.GetLength(1)-1; }
  }
  public void Unload()
  {
   buildingHeights = null;
   buildingHeights2 = null;
   floorPlan = null;
   heights = null;
   normals = null;
  }
  public int[,] floorPlan = null;
  public int[] buildingHeights = null;
  public int[] buildingHeights2 = null;
  public float cityScale = 0.0f;
  public Vector3 cityPosition = Vector3.Zero;
  public HeightMapInfo(float[,] heights,Vector3[,] normals,float terrainScale)
  {
   if (heights == null)
    throw new ArgumentNullException("heights");
   if (normals == null)
    throw new ArgumentNullException("normals");

   // Scale is fixed at 1, so grid spacing is one world unit and heightmapWidth/heightmapHeight
   // equal Width/Height.
   Scale = 1;
   this.heights = heights;
   this.normals = normals;
   heightmapWidth = (heights.GetLength(0) - 1) * Scale;
   heightmapHeight = (heights.GetLength(1) - 1) * Scale;
   heightmapPosition.X = (float)-(heights.GetLength(0) - 1) / 2 * Scale;
   heightmapPosition.Z = (float)-(heights.GetLength(1) - 1) / 2 * Scale;
  }
  #region Boundaries
  /// <summary>
  /// The strict comparisons keep x+1 and z+1 inside the arrays in GetHeight. With 257 samples,
  /// heightmapWidth is 256, so X &lt; 256 gives x ≤ 255 and x+1 ≤ 256. Points exactly on an edge,
  /// including 0, count as off the map.
  /// </summary>
  public bool IsOnHeightmap(Vector3 position)
  {
   return (position.X > 0 && position.X < (heightmapWidth) &&
    position.Z > 0 && position.Z < (heightmapHeight));
  }
  #endregion
  public float GetTerrainHeight(Vector3 position)
  {
   return GetHeight(position);
  }
  /// <summary>
  /// Building height is added only when target lies in a different floor plan cell than position.
  /// While both are in the same cell, only terrain height comes back.
  /// </summary>
  public float GetTargetHeight(Vector3 position, Vector3 target)
  {
   float buildingHeight = 0.0f;
   if (floorPlan != null)
   {
    bool onBuilding = position.X >= cityPosition.X && position.X < cityPosition.X + floorPlan.GetLength(0) * cityScale &&
     position.Z >= cityPosition.Z && position.Z < cityPosition.Z + floorPlan.GetLength(1) * cityScale;
    if (onBuilding)
    {
     // Cell index example: with cityPosition.X 100 and cityScale 4, an X of 109 gives bx = 2.
     int bx = (int)((position.X - cityPosition.X) / cityScale);
     int bz = (int)((position.Z - cityPosition.Z) / cityScale);
     // Non-negative floorPlan entries index buildingHeights and are scaled by cityScale. Negative
     // entries map into buildingHeights2 as -v-1 (−1 → 0, −2 → 1) and are used unscaled.
     if (bx != (int)((target.X- cityPosition.X) / cityScale) || bz != (int)((target.Z - cityPosition.Z) / cityScale))
      if (floorPlan[bx, bz] >= 0)
       buildingHeight = buildingHeights[floorPlan[bx, bz]]*cityScale;
      else
       buildingHeight = buildingHeights2[-floorPlan[bx, bz]-1];
    }
   }
   return GetHeight(position) + buildingHeight;
  }

  public float GetHeight(Vector3 position)
  {
   // Off-map positions get a flat fallback height of 10 instead of indexing outside the arrays.
   if (!IsOnHeightmap(position)) return 10.0f;
   {
    Vector3 loc;
    loc = position;

    // get the indices into the array
    int x = (int)loc.X / (int)Scale;
    int z = (int)loc.Z / (int)Scale;

    // compute the amount that we are between array values by computing
    // the Mod of the position
    float u = (loc.X % Scale) / Scale;
    // Example with Scale 1: X 3.25 and Z 7.5 give x 3, z 7, u 0.25, v 0.5. The lerps run first
    // along X on rows z and z+1, then between those two results along Z.
    float v = (loc.Z % Scale) / Scale;
    // use these amounts to interpolate between the heights to find
    // the height that this vertex is at.
    float height1 = MathHelper.Lerp(heights[x, z], heights[x + 1, z], u);
    float height2 = MathHelper.Lerp(heights[x, z + 1], heights[x + 1, z + 1], u);
    return MathHelper.Lerp(height1, height2, v);
   }
  }
  /// <summary>
  /// Samples height exactly as GetHeight does and blends the four corner normals with the same u
  /// and v weights. Off-map positions return height 10 with an up normal.
  /// </summary>
  public void GetHeightAndNormal(Vector3 position, out float height,out Vector3 normal)
  {
   if (!IsOnHeightmap(position)) { height = 10.0f; normal = Vector3.Up; return; }
   Vector3 loc;
   loc = position;
   if (!IsOnHeightmap(position)) { height = 10.0f; normal = Vector3.Up; }
   // get the indices into the array
   int x = (int)loc.X / (int)Scale;
   int z = (int)loc.Z / (int)Scale;
   // compute the amount that we are between array values by computing
   // the Mod of the position
   float u = (loc.X % Scale) / Scale;
   float v = (loc.Z % Scale) / Scale;
   // use these amounts to interpolate between the heights to find
   // the height that this vertex is at.
   float height1 = MathHelper.Lerp(heights[x, z], heights[x + 1, z], u);
   float height2 = MathHelper.Lerp(heights[x, z + 1], heights[x + 1, z + 1], u);
   height =  MathHelper.Lerp(height1, height2, v);

   Vector3 normal1 = Vector3.Lerp(normals[x, z], normals[x + 1, z], u);
   Vector3 normal2 = Vector3.Lerp(normals[x, z + 1], normals[x + 1, z + 1], u);
   normal = Vector3.Lerp(normal1, normal2, v);
   // Linearly blended unit vectors come out shorter than unit length, so the result is rescaled to
   // length 1.
   normal.Normalize();
  }
 }
}
