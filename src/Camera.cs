/*
 * Keeps a view matrix and a projection matrix for rendering, and adds frame-driven shake effects
 * on top of them. Setting Position, any single coordinate, Yaw, Pitch or Roll rebuilds the view
 * through Update. Update places the look point one unit ahead of the position, along -Z rotated by
 * yaw, pitch and roll. Setting Look instead keeps the point given and tilts the up vector by
 * Up_rotationY. The shake methods only store a timer or a strength; effect_update must then be
 * called once per frame to apply and count them down, and each step writes back through Look.
 */
#region Using Statements
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;
#endregion

public class Camera
{

    #region Fields

    /// <summary>
    /// Rebuilt only in LookAt; callers can read it but not set it.
    /// </summary>
    private Matrix view;
    private Matrix projection;
    private Vector3 position;
    private Vector3 look;
    private Random rand;
    private int rx, ry, rz;
    /// <summary>
    /// Strength of the alternating Z shake; each effect_update applies it once and lowers it by one
    /// until it reaches 0.
    /// </summary>
    private int treble_power;
    /// <summary>
    /// Frames left for each shake; effect_update runs the matching updater only while the count is
    /// above 0.
    /// </summary>
    private int L_treble_timer;
    private int M_treble_timer;
    private int S_treble_timer;
    /// <summary>
    /// Offset the large and middle shakes added on the previous frame, kept so the next frame can
    /// subtract it first.
    /// </summary>
    private float L_offset;
    private float M_offset;
    /// <summary>
    /// Angle about Z for the up vector, used only when Look is assigned.
    /// </summary>
    private float up_rotationY;
    private float yaw;
    private float pitch;
    private float roll;
    #endregion

    #region Properties

    public Matrix View
    {
        get { return view; }
    }

    public Matrix Projection
    {
        get { return projection; }
    }

    public Vector3 Position
    {
        get { return position; }
        // Update recomputes the look point from yaw, pitch and roll, so this discards any point
        // set earlier through Look.
        set
        {
            position = value;
            Update();
        }
    }
    public float PositionX
    {
        get { return position.X; }
        set
        {
            position.X = value;
            Update();
        }
    }
    public float PositionY
    {
        get { return position.Y; }
        set
        {
            position.Y = value;
            Update();
        }
    }
    public float PositionZ
    {
        get { return position.Z; }
        set
        {
            position.Z = value;
            Update();
        }
    }

    public Vector3 Look
    {
        get { return look; }
        // Up_rotationY changes take effect here, on the next assignment, because this is where the
        // up vector is rotated.
        set
        {
            look = value;
            LookAt(position, look, Vector3.Transform(Vector3.Up, Matrix.CreateRotationZ(up_rotationY)));
        }
    }
    private int Rand(int num)
    {
        return rand.Next(num);
    }
    /// <summary>
    /// Call once per frame. All four effects can run together, and each rewrites look through the
    /// Look setter, so the view matrix reflects every change made this frame.
    /// </summary>
    public void effect_update()
    {
        if (this.L_treble_timer>0)
        {
            this.Ltreble_updater();
        }
        if (this.S_treble_timer > 0)
        {
            this.Streble_updater();
        }
        if (this.M_treble_timer > 0)
        {
            this.Mtreble_updater();
        }
        if (this.treble_power > 0)
        {
            this.treble_effect_update();
        }
    
    
    }
    /// <summary>
    /// Only stores the strength; nothing moves until effect_update runs.
    /// </summary>
    public void Treble_effect(int power)
    {
        this.treble_power = power;
    }
    /// <summary>
    /// Even strengths raise look.Z and odd ones lower it, by strength*0.005. From 4 the frames add
    /// +0.02, -0.015, +0.01 and -0.005, a net +0.01; the call at strength 1 is the last.
    /// </summary>
    public void treble_effect_update()
    {
        if (this.treble_power % 2==0)
        {
            look.Z += this.treble_power * 0.005f;
            
        }
        if (this.treble_power % 2 ==1)
        {
            look.Z -= this.treble_power * 0.005f;
        }
        Look = look;
        this.treble_power--;
    }
    public void treble_effect_large(int Frame_length)
    {
        this.L_treble_timer = Frame_length;
    }
    private void Ltreble_updater()
    {
        // Rand(10) gives 0 to 9, so the offset 0.9 - rx*0.2 runs from +0.9 to -0.9; position and
        // look move together so the view direction is kept. The last frame's offset is taken back
        // first and the final frame adds none, so the shake ends where it began.
        this.rx = this.Rand(10);
        // With a timer of 3 and draws 2 then 7, the offsets 0.5 and -0.5 move X by +0.5 and then
        // -1.0. The last frame, at timer 1, moves it +0.5, back to the start.
        float offset = (L_treble_timer > 1) ? (0.9f - this.rx * 0.2f) : 0f;
        look.X += offset - L_offset;
        position.X += offset - L_offset;
        L_offset = offset;
        this.Look = look;
        L_treble_timer--;
    }
    public void treble_effect_middle(int Frame_length)
    {
        this.M_treble_timer = Frame_length;
    }
    private void Mtreble_updater()
    {
        // Offset 0.27 - ry*0.06 runs from +0.27 to -0.27 on both position and look, and is taken
        // back as the large shake's is.
        this.ry = this.Rand(10);
        float offset = (M_treble_timer > 1) ? (0.27f - this.ry * 0.06f) : 0f;
        position.Y += offset - M_offset;
        look.Y += offset - M_offset;
        M_offset = offset;
        this.Look = look;
        M_treble_timer--;
    }
    public void treble_effect_small(int Frame_length)
    {
        this.S_treble_timer = Frame_length;
    }
    private void Streble_updater()
    {
        // Only the look point moves, by +0.027 to -0.027, so the camera tilts rather than slides.
        look.Z += 0.027f - this.Rand(10) * 0.006f;
        this.Look = look;
        S_treble_timer--;
    }
    /// <summary>
    /// Setting this does not rebuild the view.
    /// </summary>
    public float Up_rotationY
    {
        get { return up_rotationY; }
        set 
        { 
            up_rotationY = value;
        }
    }
    /// <summary>
    /// Unit vector from position toward look.
    /// </summary>
    public Vector3 Direction
    {
        get
        {
            var direction = look-position;
            direction.Normalize();
            return direction;
        }
    }
    public float Yaw
    {
        get { return yaw; }
        set
        {
            yaw = value;
            Update();
        }
    }
    public float Pitch
    {
        get { return pitch; }
        set
        {
            pitch = value;
            Update();
        }
    }
    public float Roll
    {
        get { return roll; }
        set
        {
            roll = value;
            Update();
        }
    }

    #endregion

    #region Constructor

    /// <summary>
    /// Starts at (0,0,3) facing -Z, with a 45-degree field of view and clip planes at 0.005 and
    /// 1000. rand is created after Update, and only the shake updaters use it.
    /// </summary>
    public Camera(float aspectRatio)
    {
        yaw = 0;
        pitch = 0;
        roll = 0;
        up_rotationY = 0;
        position = new Vector3(0.0f, 0.0f, 3.00f);
        Update();

        PerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, 0.005f, 1000f);


        rand = new Random();

    }

    #endregion

    #region Methods

    /// <summary>
    /// With yaw, pitch and roll at 0 the rotated (0,0,-1) is unchanged, so from (0,0,3) the look
    /// point is (0,0,2). The up vector here is always Vector3.Up; up_rotationY is ignored.
    /// </summary>
    private void Update()
    {
        var camRotation = Matrix.CreateFromYawPitchRoll(yaw, pitch, roll);
        var translation= new Vector3(0.0f, 0.0f, -1f);
        var transformed_rotation = Vector3.Transform(translation, camRotation);
        var camTranslation = transformed_rotation + position;
        LookAt(position, camTranslation, Vector3.Up);
    }

    /// <summary>
    /// Stores position and look so the property getters and later shake steps start from them.
    /// </summary>
    public void LookAt(Vector3 position, Vector3 look, Vector3 up)
    {
        this.position = position;
        this.look = look;

        view = Matrix.CreateLookAt(position, look, up);
    }

    public void PerspectiveFieldOfView(float fieldOfView, float aspectRatio,
      float near, float far)
    {
        // Field of view is in radians, as the constructor's ToRadians call shows.
        projection = Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, near, far);
    }
    #endregion


}
