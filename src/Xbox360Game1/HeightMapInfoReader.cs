namespace Xbox360Game1
{
 using Microsoft.Xna.Framework;
 using Microsoft.Xna.Framework.Content;
 using Microsoft.Xna.Framework.Graphics;

 // This is the content reader that runs at runtime. Its two duties
 // are to read the type we are going to load, in this case the
 // HeightMapInfo class, and also construct an object of that type,
 // with all its values correctly populated from the content file.
 public class HeightMapInfoReader : ContentTypeReader<HeightMapInfo>
 {
  protected override HeightMapInfo Read(ContentReader input,
           HeightMapInfo existingInstance)
  {
   // This read order must match the writer: scale, width, height, then every height, then every
   // normal. Each array is read with x in the outer loop and y in the inner loop.
   float Scale = input.ReadSingle();
   int width = input.ReadInt32();
   int height = input.ReadInt32();

   // width and height count samples, so Width and Height on the result are one less.
   float[,] heights = new float[width, height];
   Vector3[,] normals = new Vector3[width,height];

   for (int x = 0; x < width; x++)
   {
    for (int y = 0; y < height; y++)
    {
     heights[x,y] = input.ReadSingle();
    }
   }
   for (int x = 0; x < width; x++)
   {
    for (int y = 0; y < height; y++)
    {
     normals[x, y] = input.ReadVector3();
    }
   }
   return new HeightMapInfo(heights,normals,Scale);
  }
 }
}
