/*
 * Builds a flat grid of water vertices and draws it as a single triangle strip with the effect's
 * OceanWater technique. Any wave motion comes from the shader, fed with time, four wave settings,
 * a bump map and a cube map. LoadContent must run before Draw: it stores the device, effect and
 * textures, builds the GPU buffers from the given grid size and sets the wave directions. Draw
 * then sets the camera and time parameters each frame.
 */
namespace Xbox360Game1
{
 using System;
 using Microsoft.Xna.Framework;
 using Microsoft.Xna.Framework.Audio;
 using Microsoft.Xna.Framework.Content;
 using Microsoft.Xna.Framework.GamerServices;
 using Microsoft.Xna.Framework.Graphics;
 using Microsoft.Xna.Framework.Input;
 using Microsoft.Xna.Framework.Media;
 using Innovation;

 public class Ocean
 {

  GraphicsDevice device;
  Effect effect;

  VertexBuffer waterVertexBuffer;
  IndexBuffer waterIndexBuffer;
  VertexDeclaration myVertexDeclaration;

  Texture waterBumps;
  Vector2[] waveDirs;

  int waterWidth = 256;
  int waterHeight = 256;


  
  /// <summary>
  /// Each Vector4 component belongs to one of four waves, matching waveDirs[0] to waveDirs[3].
  /// </summary>
  Vector4 waveFreqs = new Vector4(0.5f, 0.3f, 0.25f, 0.5f);
  Vector4 waveHeights = new Vector4(0.2f, 0.2f, 0.2f, 0.2f);
  Vector4 waveLengths = new Vector4(10, 5, 15, 7);
  Model skyboxModel;
  TextureCube skyboxTexture;

  Matrix worldMatrix;
  /// <summary>
  /// The grid is built along −Z, and this −1 Z scale flips it back to +Z before the caller's scale
  /// matrix is applied.
  /// </summary>
  Vector3 absoluteWorldScale = new Vector3(1, 1, -1);

  public Ocean()
  {
  }


  public void LoadContent(GraphicsDevice device, Effect effect, 
   Texture waterBumps, 
   Model skyboxModel, TextureCube skyboxTexture, Matrix scale,int w,int h)
  {
   waterWidth = w;
   waterHeight = h;

   worldMatrix = Matrix.CreateScale(absoluteWorldScale) *scale;

   this.device = device;
   this.effect = effect;

   this.waterBumps = waterBumps;

   this.skyboxModel = skyboxModel;
   this.skyboxTexture = skyboxTexture;

   VertexPositionTexture[] waterVertices = CreateWaterVertices();
   short[] waterIndices = CreateWaterIndices();
   CreateBuffers(waterVertices, waterIndices);

   // All four directions point mostly along −X with different Z tilts. They are normalized so only
   // direction, not length, reaches the shader.
   waveDirs = new Vector2[4];
   waveDirs[0] = new Vector2(-1, 0);
   waveDirs[1] = new Vector2(-1, 0.5f);
   waveDirs[2] = new Vector2(-1, 0.7f);
   waveDirs[3] = new Vector2(-1, -0.5f);
   for (int i = 0; i < 4; i++)
    waveDirs[i].Normalize();
  }

  private void CreateBuffers(VertexPositionTexture[] vertices,
   short[] indices)
  {
   waterVertexBuffer = new VertexBuffer(device, typeof(VertexPositionTexture),
    vertices.Length, BufferUsage.WriteOnly);
   waterVertexBuffer.SetData(vertices);
   waterIndexBuffer = new IndexBuffer(device, IndexElementSize.SixteenBits,
    indices.Length, BufferUsage.WriteOnly);
   waterIndexBuffer.SetData(indices);
  }

  private VertexPositionTexture[] CreateWaterVertices()
  {
   // One vertex per grid point, stored row by row, so the vertex at (x, z) has index x +
   // z*waterWidth.
   VertexPositionTexture[] vertices = new VertexPositionTexture[waterWidth * waterHeight];
   int i = 0;
   for (int z = 0; z < waterHeight; z++)
   {
    for (int x = 0; x < waterWidth; x++)
    {
     Vector3 position = new Vector3(x, 0, -z);
     // Texture coordinates step 1/30 per vertex, so the bump texture repeats every 30 grid units.
     Vector2 texCoord = new Vector2((float)x / 30.0f, (float)z / (30.0f));
     vertices[i++] = new VertexPositionTexture(position, texCoord);
    }
   }
   return vertices;
  }

  private short[] CreateWaterIndices()
  {
   // Each of the waterHeight−1 bands between adjacent rows takes two indices per column; a 4×3
   // grid gives 4*2*2 = 16.
   short[] indices = new short[waterWidth * 2 * (waterHeight - 1)];
   int i = 0;
   // Each outer iteration covers two bands, because the z++ inside the body adds to the loop's own
   // step. The first band runs left to right, the next right to left. Each turn reuses the last
   // column, so one strip covers the grid.
   for (int z = 0; z < waterHeight - 1; z++)
   {
    for (int x = 0; x < waterWidth; x++)
    {
     indices[i++] = (short)(x + (z * waterWidth));
     indices[i++] = (short)(x + (z + 1) * waterWidth);
    }
    z++;

    // When the number of bands is odd, the final band has no reverse pass. For waterHeight 3, z
    // becomes 1 and 1 < 2 runs the reverse; for waterHeight 2 it stops.
    if (z < waterHeight - 1)
    {
     for (int x = waterWidth - 1; x >= 0; x--)
     {
      indices[i++] = (short)(x + (z + 1) * waterWidth);
      indices[i++] = (short)(x + z * waterWidth);
     }
    }
   }
   return indices;
  }
  public  void Draw(GameTime gameTime, Camera fpsCam)
  {
   // The −1 Z scale in worldMatrix mirrors the mesh and flips triangle winding, so clockwise
   // culling is used here. The usual counter-clockwise state is restored at the end for later
   // draws.
   device.RasterizerState = RasterizerState.CullClockwise;
   // Total game time is converted to seconds before being passed as xTime.
   float time = (float)gameTime.TotalGameTime.TotalMilliseconds /1000;

   effect.CurrentTechnique = effect.Techniques["OceanWater"];

   effect.Parameters["xWorld"].SetValue(worldMatrix);
   effect.Parameters["xView"].SetValue(fpsCam.View);
   effect.Parameters["xBumpMap"].SetValue(waterBumps);
   effect.Parameters["xProjection"].SetValue(fpsCam.Projection);
   effect.Parameters["xBumpStrength"].SetValue(0.5f);
   
   effect.Parameters["waterColor"].SetValue(Color.CornflowerBlue.ToVector4());
   effect.Parameters["xCubeMap"].SetValue(skyboxTexture);
   effect.Parameters["xTexStretch"].SetValue(4.0f);

   effect.Parameters["xCameraPos"].SetValue(fpsCam.Position);


   effect.Parameters["xTime"].SetValue(time);

   effect.Parameters["xWaveSpeeds"].SetValue(waveFreqs);
   effect.Parameters["xWaveHeights"].SetValue(waveHeights);
   effect.Parameters["xWaveLengths"].SetValue(waveLengths);

   effect.Parameters["xWaveDir0"].SetValue(waveDirs[0]);
   effect.Parameters["xWaveDir1"].SetValue(waveDirs[1]);
   effect.Parameters["xWaveDir2"].SetValue(waveDirs[2]);
   effect.Parameters["xWaveDir3"].SetValue(waveDirs[3]);
   


   foreach (EffectPass pass in effect.CurrentTechnique.Passes)
   {
    pass.Apply();
    device.SetVertexBuffer((waterVertexBuffer));
    device.Indices = waterIndexBuffer;
    // A triangle strip of n indices yields n−2 triangles, hence the primitive count of index count
    // minus 2.
    device.DrawIndexedPrimitives(PrimitiveType.TriangleStrip, 0, 0,
     waterWidth * waterHeight, 0, waterWidth * 2 * (waterHeight - 1)-2);
   }
   device.RasterizerState = RasterizerState.CullCounterClockwise;
  }
 }

}
