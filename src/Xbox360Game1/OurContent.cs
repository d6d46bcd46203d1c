/*
 * Holds shared static game state in one class: audio objects, effects, textures, mission profiles
 * and the loaded level data. LoadObjects first loads the normal-mapping effect. It then reads
 * models.xml through Load into ourLevels and builds a parallel ourStructures array, one entry per
 * level record, with the same index. Each entry is given an effect chosen by its technique name, a
 * model, texture file names, a bump texture, scales and target. Content must be set before
 * LoadObjects or Load is called, because both read assets and the root directory through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using System.Xml.Serialization;


/* This is the static class.
 * All global variables and delcare in here
 * so that all other class can access and alter it 
 * at any time.
 * Please check this before creating a new variable.
 * */



using static Xbox360Game1.TerrainMap; 
namespace Xbox360Game1
{
    public static class OurContent
    {
        /// <summary>
        /// One mission profile entry: a name already filtered by add, a type string and a team
        /// number.
        /// </summary>
        public struct missionProfile
        {
            public string name;
            public string type;
            public int team;

            public missionProfile(string nam, string typ, int tea)
            {
                name = nam;
                type = typ;
                team = tea;
            }
        }
        /// <summary>
        /// Filled by add and emptied by clear.
        /// </summary>
        public static List<missionProfile> currentProfile = new List<missionProfile>();

        public static AudioEmitter emitter = new AudioEmitter();
        public static AudioListener listener = new AudioListener();

        public static Texture2D flameTexture;
        public static Texture3D noiseTexture;

        public static bool running = false;
        public static bool panel = true;
        public static Effect flameEffect;
        public static Effect normalEffect;
        
        public static ContentManager Content;
       
        public static AudioEngine audioEngine;

        public static SoundBank soundBank ;
        public static SoundBank soundBank2 ;
        public static WaveBank waveBank ;

        public static AudioCategory audioCategory;

       /** Perform inorder to add a new object encode your model to XNB using
        * the correct technique and perform c_1

        1.add your model to Content folder
        2.Add as a reference of the XNA content pieline
        3.Sellect the correct processor taht matches the technique
        3.add the info the the Game1.xml file (under OurContent Folder)
        4.add the object to the to the ourLevel list (under ****file
        5.make sure shader filename is the model with .fx **/

        private static Texture2D[] skyboxTextures;
        
        /// <summary>
        /// Add a profile entry, keeping only letters, digits and spaces of the name
        /// </summary>
       public static void @add(string name,string type, int team)
       {
           // Keeps only letters, digits and spaces, so "Alpha-1 !" becomes "Alpha1 ". A name made
           // only of other characters becomes an empty string.
           string tempName = "";
           for (int i = 0; i < name.Length; i++)
               if(char.IsLetterOrDigit(name[i]) || name[i] == ' ')
               tempName+=name[i];

           currentProfile.Add(new missionProfile(tempName, type,team));
       }

       public static void clear()
       {
           // A null list is skipped instead of being cleared.
           if(currentProfile != null)
            currentProfile.Clear();
       }
      
        /// <summary>
        /// Both stay null until LoadObjects runs.
        /// </summary>
        public static List<missionLevel> ourLevels = null;
        public static List<missionLevel> ourObjects = null;
        public static buildingModel[] ourStructures = null;

        public static string missionType = "";
        public static int enemyTeam = 1;
        /**
         * Load the game object model into the memory
         * so that it mitigate the lag spike at start
         * when the game starts */

        public static void LoadObjects()
        {
            normalEffect = Content.Load<Effect>("Effects\\NormalMapping");
            
           


            // This list is replaced by the out parameter of Load on the next line, which can also
            // set it to null.
            ourLevels = new List<missionLevel>();


           
            OurContent.Load("models.xml", out ourLevels);

           

            // One structure per level record, so each index in ourStructures matches the same
            // index in ourLevels.
            ourStructures = new buildingModel[OurContent.ourLevels.Count];

           
            // count is advanced at the end of the body, so every step below works on the same
            // index.
            for ( int count = 0; count < OurContent.ourLevels.Count;) 
            {
              skyboxTextures=null;
            
                OurContent.ourStructures[count].modelScale = OurContent.ourLevels[count].modelScale; 
                numTex = 0;
                #region setting effects
                // "PointLight2" and the four named techniques all get their own clone of the
                // normal-mapping effect. Any other technique except "BasicEffect" takes its effect
                // from the model itself through LoadEffect. "BasicEffect" gets no effect here.
                if (OurContent.ourLevels[count].technique == "PointLight2")
                {
                    OurContent.ourStructures[count].ourEffects = normalEffect.Clone();
                }
                else if (OurContent.ourLevels[count].technique == "DiffuseSpecular20" ||
                         OurContent.ourLevels[count].technique == "PointLight"        ||
                         OurContent.ourLevels[count].technique == "SpecularWithReflection20" ||
                         OurContent.ourLevels[count].technique == "Diffuse20Transparent")
                {
                    OurContent.ourStructures[count].ourEffects = normalEffect.Clone();
                }
                else if (OurContent.ourLevels[count].technique != "BasicEffect")
                {
                    OurContent.ourStructures[count].ourEffects = LoadEffect(OurContent.Content.Load<Model>(OurContent.ourLevels[count].model));

                    
                }
               
                #endregion

                #region loading models
                // BasicEffect models are loaded unchanged and keep their own effects; a failed
                // load is swallowed and leaves ourModels unset. Every other technique goes through
                // LoadModel, which replaces each mesh part's effect with the one chosen above.
                if (OurContent.ourLevels[count].technique == "BasicEffect")
                {
                    try
                    {

                        OurContent.ourStructures[count].ourModels = OurContent.Content.Load<Model>(OurContent.ourLevels[count].model);
                        OurContent.ourStructures[count].ourTextures = null;
                        numTex = 0;
                    }
                    catch
                    {

                    }
                }
                else
                    OurContent.ourStructures[count].ourModels = OurContent.LoadModel(OurContent.ourLevels[count].model,out skyboxTextures, OurContent.ourStructures[count].ourEffects);
                
               

               

                #endregion
                #region Set the the file names of the texture associated with the model
                // A colon-separated texture string is split into file names, so "wall:roof" gives
                // ["wall", "roof"]. A single name gives a one-item array, and a null or empty
                // string leaves textureFiles unset.
                if (OurContent.ourLevels[count].texture!=null)
                    {
                        if (OurContent.ourLevels[count].texture != "")
                        {
                            if (OurContent.ourLevels[count].texture.Contains(':'))
                            {


                                OurContent.ourStructures[count].textureFiles = OurContent.ourLevels[count].texture.Split(':');
                            }
                            else
                            {
                                OurContent.ourStructures[count].textureFiles = new String[1];
                                OurContent.ourStructures[count].textureFiles[0] = OurContent.ourLevels[count].texture;
                            }
                        }
                    }
                #endregion
                #region setting bump textures
                try
                {
                    // A missing or invalid bump asset is ignored, and bumpTexture is left as it
                    // was.
                    OurContent.ourStructures[count].bumpTexture = OurContent.Content.Load<Texture2D>(OurContent.ourLevels[count].bump);
                }
                catch
                {}
                #endregion

                OurContent.ourStructures[count].Scale = OurContent.ourLevels[count].boxScale;

                // Stores the entry's own index in ourStructures.
                OurContent.ourStructures[count].currentBuilding = count;
                OurContent.ourStructures[count].target = OurContent.ourLevels[count].target;
                OurContent.ourStructures[count].technique = OurContent.ourLevels[count].technique;

                count++;
            }


        }

        /// <summary>
        /// Visits every mesh part and keeps only the last effect seen. A model with no mesh parts
        /// yields null.
        /// </summary>
        private static Effect LoadEffect(Model newModel)
        {
            Effect effects1 = null;
            foreach (ModelMesh modelMesh in newModel.Meshes)
                foreach (ModelMeshPart meshParts in modelMesh.MeshParts)
                    effects1 = meshParts.Effect;
               
            return effects1;
        }
        
        /// <summary>
        /// Counter shared through the class. LoadModel resets it for each model and uses it as the
        /// write index into the texture array.
        /// </summary>
        private static int numTex = 0;
        /// <summary>
        /// Loads the asset and falls back to "Models\\Cube" if the load throws. It gathers the
        /// textures of the mesh effects into an array with one slot per mesh, then sets the given
        /// effect on every mesh part. The given effect may be null.
        /// </summary>
        private static Model LoadModel(string assetName, out Texture2D[] textures, Effect ourffect)
        {
            Model newModel;
            try
            {
                newModel = OurContent.Content.Load<Model>(assetName);
                textures = new Texture2D[newModel.Meshes.Count];
            }
            catch
            {
                newModel = OurContent.Content.Load<Model>("Models\\Cube");
                textures = new Texture2D[newModel.Meshes.Count];    
            }
            numTex = 0;
            foreach (ModelMesh modelMesh in newModel.Meshes)
            {
                try
                {
                    // A mesh effect that is not a BasicEffect throws on the cast. The catch
                    // swallows it, and the rest of that mesh is skipped.
                    foreach (BasicEffect currentEffect in modelMesh.Effects)
                    {
                        textures[numTex++] = currentEffect.Texture;
                        
                    }
                }
                catch
                {

                }
            }

            // Every part of the model now shares the same effect instance, so setting parameters
            // on it affects all of them.
            foreach (ModelMesh modelMesh in newModel.Meshes)
                foreach (ModelMeshPart meshPart in modelMesh.MeshParts)
                    meshPart.Effect = ourffect;
            
           
            return newModel;
        }

        /// <summary>
        /// Deserializes a List&lt;missionLevel&gt; from DataTest under the content root.
        /// Backslashes are turned into forward slashes, so "Content\\DataTest\\models.xml" becomes
        /// "Content/DataTest/models.xml" under the app's base directory. A missing file or a failed
        /// deserialize both give null.
        /// </summary>
        public static void Load(string ourFile, out List<missionLevel> levelObjects)
        {
            if (File.Exists(Path.Combine(AppContext.BaseDirectory, (OurContent.Content.RootDirectory
                + "\\DataTest\\"
                + ourFile).Replace('\\', '/'))) == false)
            {
                levelObjects = null;
                return;
            }
            else
            {
                //create a new stream for read-access
                FileStream ourStream =
                    new FileStream(Path.Combine(AppContext.BaseDirectory, (OurContent.Content.RootDirectory
                        + "\\DataTest\\"
                        + ourFile).Replace('\\', '/')), FileMode.Open, FileAccess.Read);

                //create a serializer
                XmlSerializer serializer =
                    new XmlSerializer(typeof(List<missionLevel>));

                //Load the object in its new format from an XML file
               
                try { levelObjects = (List<missionLevel>)serializer.Deserialize(
                        ourStream); }
                catch { levelObjects = null; }
                // The stream is closed after the catch, so it is released even when deserializing
                // fails.
                ourStream.Close();
            }
        }

    }
}
