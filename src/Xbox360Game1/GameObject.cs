/*
 * A drawable game component built around a physics actor, theBullet. Its Position, Velocity,
 * Orientation and alive properties read and write straight through to that actor's body and
 * collision skin, so theBullet must be set before any of them is used. The constructor takes the
 * shared Camera from Engine.Services. Draw renders the actor only when tankOverallStatus.tankID is
 * 0, and a failure while drawing marks the actor not alive instead of escaping. Unload drops the
 * references to the sound cues, the actor, the audio objects, the height map and the camera.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Innovation;


namespace Xbox360Game1
{
    public class GameObject : Microsoft.Xna.Framework.DrawableGameComponent
    {
        #region variables

          public Game game;

          public struct CustomModel 
          {
              public Model Model;
              public Texture2D ourTexture;
              public Effect modelEffect;
          }

          public Tank.TankStatus tankOverallStatus;

          Vector3 scale;

          public HeightMapInfo heightMapInfo;


          //audio and other used variables
          public Cue blowSound = null;
          public Cue terrainSound = null;
          public PhysicsActor theBullet = null;
          public AudioListener listener = new AudioListener();
          public AudioEmitter emitter = new AudioEmitter();
          public CustomModel customModel;
          public Camera camera;
          public Vector3 Position2 = Vector3.Zero;
          public Matrix Orientation2 = Matrix.Identity;

          public int orderIndex = 0;

          public int ourIndex;

          public int tankIndex = -1;
          public int ID = 0;
          /// <summary>
          /// Liveness is stored on the physics object's collision skin, not in this class, so
          /// reading or writing it needs a non-null theBullet.
          /// </summary>
          public bool alive
          {
              get 
              {
                  return theBullet.PhysicsObject.CollisionSkin.alive;
              }
              set 
              {
                  theBullet.PhysicsObject.CollisionSkin.alive = value;
              }
          }

          /// <summary>
          /// The setter assigns theBullet.Position, but the getter reads
          /// theBullet.PhysicsObject.Body.Position, so writes and reads go through different
          /// members.
          /// </summary>
          public Vector3 Position
          {
              set
              {
                  theBullet.Position = value;
              }
              get
              {
                  return theBullet.PhysicsObject.Body.Position;
              }
          }

          public Vector3 Velocity
          {
              set
              {
                  theBullet.PhysicsObject.Body.Velocity = value;
              }
              get
              {
                  return theBullet.PhysicsObject.Body.Velocity;
              }
          }

          /// <summary>
          /// Unlike the other transform properties, Scale is only a local field and is never passed
          /// to the physics body.
          /// </summary>
          public Vector3 Scale
          {
              set
              {
                  scale = value;
              }
              get
              {
                  return scale;
              }
          }

          public Matrix Orientation
          {
              set
              {
                  theBullet.PhysicsObject.Body.Orientation = value;
              }
              get
              {
                  return theBullet.PhysicsObject.Body.Orientation;
              }
          }

        #endregion

          public GameObject(Game game)
              : base(game)
          {
              //set game
              this.game = game;
              // The camera is looked up once here, so a Camera must already be registered with
              // Engine.Services when a GameObject is built.
              camera = Engine.Services.GetService<Camera>();
            
          }

          public override void Initialize()
          {
              base.Initialize();
          }

          public override void Update(GameTime gameTime)
          {
                base.Update(gameTime);
          }

          /// <summary>
          /// This is called when the game should draw itself.
          /// </summary>
          /// <param name="gameTime">Provides a snapshot of timing values.</param>
          public override void Draw(GameTime gameTime)
          {
              try
              {
                  // Only objects whose tank status has tankID 0 draw their actor; all others draw
                  // nothing here.
                  if (tankOverallStatus.tankID == 0 && theBullet != null) theBullet.Draw();
              }
              catch
              {
                  // The exception is swallowed and the actor is flagged not alive, so a failing
                  // object does not stop the rest of the frame from drawing.
                  if (theBullet != null) theBullet.alive = false;
              }
          }

          /// <summary>
          /// This is not a framework override, so callers must invoke it themselves; afterwards the
          /// physics-backed properties have no actor to work on.
          /// </summary>
          public virtual void Unload()
          {
              blowSound = null;
              terrainSound = null;
              game = null;
              theBullet = null;
              listener = null;
              emitter = null;
              heightMapInfo = null;
              camera = null;
          }

          public virtual void DrawBump2()
          {
          }

          public virtual void displayComm(string text)
          {
          }
    }
}
