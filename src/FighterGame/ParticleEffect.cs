/*
 * Drives one reusable 3D particle effect plus a separate on-screen hit counter. A setup method
 * (beam_particle, Up_particle, Heal_particle, horming_particle, horming_particle_red or
 * Snow_particle) rebuilds the particle and magic_circle arrays, sets timer from lifetime, resets
 * target and picks effecttype. Each Draw call advances and renders every particle and circle, then
 * calls Update, which runs the updater chosen by effecttype and lowers timer by 0.01, so timer
 * counts frames. Once timer enters the isdead window, Draw skips everything including Update, so a
 * finished effect stays frozen. Hit_mark and Hiteffect_draw run the hit marker on its own 30-frame
 * countdown.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace FighterGame
{
    public class ParticleEffect
    {
        int particle_num;
        /// <summary>
        /// Drops by 0.01 per Update. Effects with a positive lifetime start here at lifetime and
        /// end on reaching the isdead window (-0.5, 0]. Effects with lifetime -1 start below that
        /// window and never reach it on their own.
        /// </summary>
        float timer;
        particle[] particle;
        Random random = new Random();
        Model particle_model;
        Model magic_circle_model;
        float lifetime;
        Vector3 velocity;
        /// <summary>
        /// Picks the updater in Update: 0 Up, 1 Beam, 2 homing, 3 Snow, 4 red homing, 5 Heal.
        /// </summary>
        int effecttype;
        Vector3 position;
        /// <summary>
        /// Its meaning depends on effecttype: for Up and Heal it is the next particle index to
        /// launch; for the homing effects it is a sweep position stepped by 4.
        /// </summary>
        int target;
        magic_circle[] magic;
        /// <summary>
        /// Draw walks magic only when this is true; Heal and Snow clear it and leave magic as it
        /// was.
        /// </summary>
        bool use_magic;
        int panel_num;
        Texture2D hit;
        /// <summary>
        /// Hitlifetime is the hit marker's remaining frames and also drives its fade; hit_times is
        /// the number drawn beside it.
        /// </summary>
        Vector2 hitposition; int Hitlifetime; public int hit_times;

        
        /// <summary>
        /// Timer starts at 0, which already lies in the isdead window, so Draw renders nothing
        /// until a setup method runs. The models and hit texture are read from
        /// effect_contents_lorder at this point.
        /// </summary>
        public ParticleEffect()
        {
            particle_model = effect_contents_lorder.particle;
            magic_circle_model = effect_contents_lorder.magic_circle;
            hit = effect_contents_lorder.Hit;
            timer = 0; particle_num = 0;
            use_magic = false;
            hit_times = 0;
        }

        /// <summary>
        /// Builds a 300-particle beam lasting 200 frames (lifetime 2 at 0.01 per frame). Particles
        /// 0-99 are long streaks, particles 100-299 are a ring spray, and 30 magic circles are
        /// added.
        /// </summary>
        public void beam_particle(Vector3 position)
        {
            this.position = position;
            particle_num = 300; lifetime = 2;
            this.timer = this.lifetime;
            target = 0;

            particle = new particle[particle_num];

            // Streak i starts at a Z offset of 5.2 + 0.05i (10.15 for i = 99) with a small X/Y
            // jitter. It falls 0.6 per step, and its lifetime is shortened by 0.0003i.
            for(int i = 0; i < 100; i++)
            {
                particle[i] = new particle(particle_model, position + new Vector3(0.02f - 0.04f * Rand(10) / 10, 0.02f - 0.04f * Rand(10) / 10, 5.2f + 0.05f * i), new Vector3(0, 0, -0.6f), new Vector3(0.5f, -0.6f, -0.6f), timer - 0.0003f* i);
                particle[i].Scale = new Vector3(0.7f, 0.7f, 10f);
            }
            this.effecttype = 1;
            // The angle is PI*(i-100)/25, so 50 particles make one full turn and the 200 ring
            // particles circle four times. Each is pushed outward at 0.12 with a slight upward
            // drift.
            for (int i = 100; i < particle_num; i++)
            {
                particle[i] = new particle(particle_model, position + new Vector3(0, 0, 0.1f),
                    new Vector3(0.12f * (float)Math.Cos(Math.PI * (i -100)/ 25f), 0.12f * (float)Math.Sin(Math.PI * (i - 100) / 25f), 0.03f),
                    new Vector3(1, -0.1f, -0.1f), 0.15f);
                particle[i].Scale = new Vector3(0.05f, 0.05f, 0.05f);

            }

            // The first 15 circles sit 0.5 above position, with the first argument growing by
            // 0.00003 per index. The last 15 sit at position and grow by 0.0003 per index.
            this.magic = new magic_circle[30];
            for(int i = 0; i < magic.Length / 2; i++)
            {
                this.magic[i] = new magic_circle(0.1f + i * 0.00003f, position + new Vector3(0, 0, 0.5f), this.magic_circle_model);
                this.magic[i].RotationX = (float)Math.PI / 2;
                this.magic[i].Emissive = new Vector3(1, -0.5f, -0.5f);
                magic[i].Alpha = 0.2f;
            }
            for (int i =magic.Length / 2; i < magic.Length; i++)
            {
                this.magic[i] = new magic_circle(0.1f + i * 0.0003f, position + new Vector3(0, 0, 0f), this.magic_circle_model);
                this.magic[i].RotationX = (float)Math.PI / 2;
                this.magic[i].Emissive = new Vector3(1, -0.5f, -0.5f);
                magic[i].Alpha = 0.2f;
            }
            this.use_magic = true;

        }


        //effecttype 1
        public void Beam_updater(float timer)
        {
            // With lifetime 2 this window is (1.93, 1.94), about one frame wide at 0.01 per frame,
            // so the strong camera shake fires once near the start.
            if(timer < lifetime - 0.06f & timer > lifetime - 0.07f)
            {
                Game.camera.Treble_effect(60);
            }
            // The small shake then repeats every frame until timer drops to 0.5.
            if (timer < lifetime - 0.05f & timer>  0.5f)
            {
                Game.camera.treble_effect_small(20);
            }
            
            

            // Streaks 1-99 jump back up by 5 once below Z 0, which keeps the beam continuous;
            // streak 0 is handled separately below.
            for (int i = 1; i < 100; i++)
            {
                if (particle[i].PositionZ < -0f)
                {
                    particle[i].PositionZ += 5.0f;
                }
            }
            // Streak 0 stops at Z -0.7 and becomes a stationary, full-size red particle. Its
            // lifetime is set 0.5 past the current timer, so it marks the impact point.
            if (particle[0].PositionZ < -0.7f)
            {
                this.particle[0].Scale = new Vector3(1, 1, 1);
                
                particle[0].PositionZ  = -0.7f;
                particle[0].Emissive = new Vector3(1, 0, 0);
                particle[0].Lifetime = timer + 0.5f;
                particle[0].Verocity = new Vector3(0, 0, 0);
              

            }

            // Dead ring particles respawn only while timer is above 0.4, so the spray stops during
            // the last 40 frames.
            for (int i = 100; i < this.particle_num; i++)
            {
                if (timer > 0.4f && particle[i].isdead)
                {
                    particle[i].regenelate();
                    // Indices above 150 get a random lifetime of Rand(1500) divided by 10000.
                    if(i > 150)
                    {
                        particle[i].Lifetime = (float)((Rand(1500))) / 10000f;
                    }
                    // Indices above 200 also pass the check above, so the lifetime set there is
                    // overwritten. They restart at Z 0.05i, live lifetime - 0.5, and fall 0.2 per
                    // step.
                    if(i > 200)
                    {
                        particle[i].PositionZ = 0.05f*i;
                        particle[i].Lifetime = lifetime - 0.5f;
                        particle[i].Verocity = new Vector3(0, 0, -0.2f);
                    }
                }
                // X and Y are recomputed from Z every frame, forming a helix. Its radius is 0.4(1
                // + Z/4), so 0.4 at Z 0 and 0.8 at Z 4. Its phase shifts with timer, so the helix
                // appears to twist.
                if (i > 200)
                {
                    particle[i].PositionX = this.position.X + 0.4f * (1 + particle[i].PositionZ / 4) * (float)Math.Cos(Math.PI * (particle[i].PositionZ - timer * 5) / 2.5f);
                    particle[i].PositionY = this.position.Y + 0.4f * (1 + particle[i].PositionZ / 4) * (float)Math.Sin(Math.PI * (particle[i].PositionZ - timer * 5) / 2.5f);
                }
                // Spiral particles below Z -0.5 jump back up by 4.95.
                if(i> 200 & particle[i].PositionZ < -0.5)
                {
                    particle[i].PositionZ += 4.95f;
                }
            }

            // During the first 10 frames the circles expand, the lower half faster than the upper.
            if (timer > this.lifetime - 0.1)
            {
                for (int i = 0; i < this.magic.Length / 2; i++)
                {
                    this.magic[i].R += 0.3f;
                }
                for (int i = this.magic.Length / 2; i < this.magic.Length; i++)
                {
                    this.magic[i].R += 0.5f;
                }
            }

            // In the last 50 frames the upper circles shrink by 0.06 per frame while the lower
            // ones grow by 2.5 per frame.
            if (timer < 0.5)
            {
                for (int i = 0; i < magic.Length / 2; i++)
                {
                    this.magic[i].R -= 0.06f;
                }
                for (int i = magic.Length / 2; i < magic.Length; i++)
                {
                    this.magic[i].R += 2.5f;
                } 
            }
            // The two halves spin in opposite directions at different rates.
            for(int i = 0; i < magic.Length / 2; i++)
            {
                this.magic[i].RotationZ += 0.03f;
            }
            for (int i = magic.Length / 2; i < magic.Length; i++)
            {
                this.magic[i].RotationZ -= 0.002f;
            }
        }
        //effecttype 0
        public void Up_particle(Vector3 position)
        {
            this.position = position;
            // Calling this while the effect is running starts its ending. Timer jumps to 0.3 and
            // reaches the isdead window in about 30 frames, and Up_updater fades the circle while
            // timer is positive.
            if (!this.isdead)
            {
                this.timer = 0.3f;
                return;
            }
            // particle_num and lifetime are set only past the early return, so a running effect
            // keeps its own.
            this.particle_num = 10; lifetime = -1;
            // With lifetime -1, timer starts below the isdead window and only moves further down,
            // so the effect runs until Up_particle is called again.
            this.timer = this.lifetime;
            target = 0;

            this.particle = new particle[particle_num];

            // Ten small particles are scattered around position by a Rand-based X/Y offset. They
            // have zero velocity and a lifetime of 1000, so they wait until Up_updater launches
            // them.
            for (int i = 0; i < particle_num; i++)
            {
                particle[i] = new particle(particle_model, position + new Vector3(-0.5f + 1 * (float)Rand(1000) / 1000, -0.5f + 1 * (float)Rand(1000) / 1000, 0.1f),
                    new Vector3(0, 0, 0f),
                    new Vector3(-1, -1, -1), 1000);
                particle[i].Scale = new Vector3(0.03f, 0.03f, 0.03f);
            }
            this.effecttype = 0;

            this.magic = new magic_circle[1];
            for (int i = 0; i < magic.Length; i++)
            {
                this.magic[i] = new magic_circle(0.1f + i * 0.000001f, position + new Vector3(0, 0, 0.3f), this.magic_circle_model);
                this.magic[i].Emissive = new Vector3(0, 0, 0);
                magic[i].RotationX = (float)Math.PI / 2;
                magic[i].Alpha = 0.8f;
            }
            this.use_magic = true;
        }


        //effecttype 0
        void Up_updater(float timer)
        {
            // Launches one particle per frame in index order and stops once target reaches
            // particle_num, after ten frames. The inner loop runs once with i = 0, so each push is
            // particle 0's offset from position times 0.01, plus 0.05 upward.
            if (target < particle_num)
            {
                
                for (int i = 0; i < 1; i++)
                {
                    this.particle[target].Verocity += (particle[i].Position - position) * 0.01f + new Vector3(0, 0, 0.05f);
                    this.particle[target].Lifetime = 0.3f;
                    this.particle[target].Emissive = new Vector3(0, -0, -0);
                    target++;
                }
            }

            for (int i = 0; i < particle_num; i++)
            {
                
                // Dead particles respawn only while timer is negative, which covers the whole
                // running phase; once the ending makes timer positive, they stay dead. Their tint
                // follows sin(PI*timer), which repeats every 200 frames; for example, timer -1.5
                // gives sin 1 and emissive (0.3, 0, -0.3).
                if (particle[i].isdead & timer < 0)
                {
                    particle[i].regenelate();
                    particle[i].Emissive = new Vector3(0.3f * (float)Math.Sin(0.000f + Math.PI * timer), -0, -0.3f * (float)Math.Sin(0.000f + Math.PI * timer));
                }
            }
            for (int i = 0; i < magic.Length; i++)
            {
                // With lifetime -1, the circle grows only in the first few frames, while timer
                // lies between -1.05 and 0.
                if (timer >lifetime - 0.05f & timer < 0)
                {  magic[i].R += 0.2f; }
                // Timer is positive only after a repeat call to Up_particle, so the circle fades
                // by 0.01 alpha per frame during the ending.
                if (timer > 0) { magic[i].Alpha -= 0.01f; }
                magic[i].RotationZ += 0.005f;
                // The circle's tint is the negative of the particle tint formula.
                magic[i].Emissive = new Vector3(-0.3f * (float)Math.Sin(0.000f + Math.PI * timer), -0, 0.3f * (float)Math.Sin(0.000f + Math.PI * timer));
              
            }


        }

        /// <summary>
        /// Sets up 40 particles for 100 frames, with no magic circles. Unlike Up_particle, it
        /// always restarts.
        /// </summary>
        public void Heal_particle(Vector3 position)
        {
            this.position = position;
            this.particle_num =40; this.lifetime =1.0f;
            this.timer = this.lifetime;
            target = 0;

            particle = new particle[particle_num];

            for (int i = 0; i < particle_num; i++)
            {
                particle[i] = new particle(particle_model, position + new Vector3(-0.5f + 1 * (float)Rand(1000) / 1000, -0.5f + 1 * (float)Rand(1000) / 1000, 0.1f),
                    new Vector3(0, 0, 0f),
                    new Vector3(-1, -1, -1), 1000);
                particle[i].Scale = new Vector3(0.5f, 0.03f, 0.3f);
            }
            this.effecttype = 5;
            use_magic = false;

        }

        //effecttype 5
        void Heal_updater(float timer)
        {
            // Launches one particle per frame the same way Up_updater does, so all 40 are launched
            // by frame 40 of the 100.
            if (target < particle_num)
            {

                for (int i = 0; i < 1; i++)
                {
                    this.particle[target].Verocity += (particle[i].Position - position) * 0.01f + new Vector3(0, 0, 0.05f);
                    this.particle[target].Lifetime = 0.3f;
                    this.particle[target].Emissive = new Vector3(-0.3f, 0.2f, -0.3f);
                    target++;
                }
            }

            for (int i = 0; i < particle_num; i++)
            {

                if (particle[i].isdead & timer < 0)
                {
                    particle[i].regenelate();
                    particle[i].Emissive = new Vector3(0.1f * (float)Math.Sin(0.000f + Math.PI * timer) - 0.8f, 0.8f, -0.1f * (float)Math.Sin(0.000f + Math.PI * timer) - 0.8f);
                }
            }

        }

        /// <summary>
        /// The strike point is position shifted in X and Z by Rand-based steps of 0.08. Particles
        /// spawn 4 above that point, and six tilted circles hover 1 above it. Particles 0-19 are
        /// small and dark; the rest are thin streaks.
        /// </summary>
        public void horming_particle(Vector3 Position)
        {
            this.position = Position;
            this.particle_num = 100; lifetime = 0.5f;
            this.timer = this.lifetime;
            target = 0;

            particle = new particle[particle_num];
            float posX = -0.4f + 0.08f * Rand(10);
            this.position.X += posX;
            float posZ = -0.4f + 0.08f * Rand(10);
            this.position.Z += posZ;

            for (int i = 0; i < particle_num; i++)
            {
                particle[i] = new particle(particle_model, position + new Vector3(0, 0, 4),
                    new Vector3(0, 0, 0),
                    new Vector3(-1, -1, -1), lifetime);
                particle[i].Scale = new Vector3(0.05f, 0.2f, 1f);
                if (i <20)
                {
                    particle[i].Scale = new Vector3(0.1f, 0.1f, 0.1f);
                    particle[i].Emissive = new Vector3(-0.5f, -0.5f, -0.4f);
                }
            }
            this.effecttype = 2;

            this.magic = new magic_circle[6];
            for(int i = 0; i < magic.Length / 2; i++)
            {
                this.magic[i] = new magic_circle(0.3f + i * 0.000001f, position + new Vector3(0, 0, 1f), this.magic_circle_model);
                this.magic[i].Emissive = new Vector3(0.8f,0.8f,1f);
                magic[i].RotationX = (float)Math.PI / 4f;
                magic[i].Alpha = 1.0f;
            }
            for (int i = magic.Length / 2; i < magic.Length; i++)
            {
                this.magic[i] = new magic_circle(0.2f + i * 0.000001f, position + new Vector3(0, 0, 1f), this.magic_circle_model);
                this.magic[i].Emissive = new Vector3(0.9f, 0.9f, 1f);
                magic[i].RotationX = (float)-Math.PI / 4f;
                magic[i].Alpha = 1.0f;
            }
            this.use_magic = true;
        }
        /// <summary>
        /// Same setup as horming_particle except effecttype 4, which selects the red updater that
        /// also shakes the camera.
        /// </summary>
        public void horming_particle_red(Vector3 Position)
        {
            this.position = Position;
            this.particle_num = 100; lifetime = 0.5f;
            this.timer = this.lifetime;
            this.target = 0;

            this.particle = new particle[particle_num];
            float posX = -0.4f + 0.08f * Rand(10);
            this.position.X += posX;
            float posZ = -0.4f + 0.08f * Rand(10);
            this.position.Z += posZ;

            for (int i = 0; i < particle_num; i++)
            {
                particle[i] = new particle(particle_model, position + new Vector3(0, 0, 4),
                    new Vector3(0, 0, 0),
                    new Vector3(-1, -1, -1), lifetime);
                particle[i].Scale = new Vector3(0.05f, 0.2f, 1f);
                if (i < 20)
                {
                    particle[i].Scale = new Vector3(0.1f, 0.1f, 0.1f);
                    particle[i].Emissive = new Vector3(-0.5f, -0.5f, -0.4f);
                }
            }
            this.effecttype = 4;

            this.magic = new magic_circle[6];
            for (int i = 0; i < magic.Length / 2; i++)
            {
                this.magic[i] = new magic_circle(0.3f + i * 0.000001f, position + new Vector3(0, 0, 1f), this.magic_circle_model);
                this.magic[i].Emissive = new Vector3(0.8f, 0.8f, 1f);
                magic[i].RotationX = (float)Math.PI / 4f;
                magic[i].Alpha = 1.0f;
            }
            for (int i = magic.Length / 2; i < magic.Length; i++)
            {
                this.magic[i] = new magic_circle(0.2f + i * 0.000001f, position + new Vector3(0, 0, 1f), this.magic_circle_model);
                this.magic[i].Emissive = new Vector3(0.9f, 0.9f, 1f);
                magic[i].RotationX = (float)-Math.PI / 4f;
                magic[i].Alpha = 1.0f;
            }
            this.use_magic = true;
        }

        void Horming_updater(float timer)
        {
            
            // At target 0 (the first frame and after each reset), particles 20-79 are laid along
            // an arc, with k = i - 20 and angle PI*k/60 - PI/2. Z changes by (k*3/60)*sin(angle):
            // no change at k = 0, a rise of about 0.53 at k = 15, and a drop nearing 3 as k nears
            // 60, taking the arc from height 4 down to about 1. The offsets are added to whatever
            // position regenelate leaves.
            if (target == 0)
            {
                float distance_scale = -0.02f + 0.0004f * Rand(100);
                float distance_scale2 = -0.04f + 0.02f * Rand(4);
                for (int i = 20; i < 80; i++)
                {
                    particle[i].regenelate();
                    particle[i].PositionX += XY_plane_Circle_X((i - 20) * distance_scale, (float)Math.PI * ((i - 20) / 60f) - (float)Math.PI / 2);
                    particle[i].PositionY += XZ_plane_Circle_Z((i - 20) * distance_scale2, (float)Math.PI * ((i - 20) / 60f) - (float)Math.PI / 2);
                    particle[i].PositionZ -= XY_plane_Circle_Y((i - 20) * 3 / 60f, (float)Math.PI * ((i - 20) / 60f) - (float)Math.PI / 2);
                }
                // Particles 80-99 sit at the landing point, 1 above position.
                for(int i = 80; i < 100; i++)
                {
                    particle[i].Position = position + new Vector3(0, 0, 1f);
                    particle[i].Scale = new Vector3(0.1f, 0.1f, 0.1f);
                }
            }

            // Only indices inside (target-40, target) are lit, a band that slides 4 indices per
            // frame; for example, target 60 lights 21-59. All others get emissive (-1, -1, -1),
            // which Draw skips unless their Alpha is positive.
            for (int i = 0; i < 100; i++)
            {
                if (i > target - 40 & target > i)
                {
                    particle[i].Emissive = new Vector3(-0.5f, -0.5f, 0.7f);
                }
                else
                {
                    particle[i].Emissive = new Vector3(-1, -1, -1);
                }
            }
            // Target reaches 100 after 25 frames and would reset only after passing 300. The 0.5
            // lifetime ends the effect after about 50 frames, when target is near 200.
            target += 4;
            if (target > 100 * 3)
            {
                target = 0;
            }

            // The circles grow during the first 5 frames, fade by 0.03 alpha per frame and spin
            // about Y.
            for (int i = 0; i < magic.Length; i++)
            {
                if (timer > this.lifetime - 0.05f)
                { magic[i].R += 0.05f; }
                magic[i].Alpha -= 0.03f;
                magic[i].RotationY += 0.02f;
            }
        }
        /// <summary>
        /// Same as Horming_updater, but with a red highlight and one camera shake when target
        /// equals 100, on the 26th update.
        /// </summary>
        void Horming_updater_red(float timer)
        {

            if (target == 0)
            {
                float distance_scale = -0.02f + 0.0004f * Rand(100);
                float distance_scale2 = -0.04f + 0.02f * Rand(4);
                for (int i = 20; i < 80; i++)
                {
                    particle[i].regenelate();
                    particle[i].PositionX += XY_plane_Circle_X((i - 20) * distance_scale, (float)Math.PI * ((i - 20) / 60f) - (float)Math.PI / 2);
                    particle[i].PositionY += XZ_plane_Circle_Z((i - 20) * distance_scale2, (float)Math.PI * ((i - 20) / 60f) - (float)Math.PI / 2);
                    particle[i].PositionZ -= XY_plane_Circle_Y((i - 20) * 3 / 60f, (float)Math.PI * ((i - 20) / 60f) - (float)Math.PI / 2);
                }
                for (int i = 80; i < 100; i++)
                {
                    particle[i].Position = position + new Vector3(0, 0, 1f);
                    particle[i].Scale = new Vector3(0.1f, 0.1f, 0.1f);
                }
            }

            for (int i = 0; i < 100; i++)
            {
                if (i > target - 40 & target > i)
                {
                    particle[i].Emissive = new Vector3(0.7f, -0.5f, -0.5f);
                }
                else
                {
                    particle[i].Emissive = new Vector3(-1, -1, -1);
                }
            }
            if (target == 100)
            {
                Game.camera.Treble_effect(10);
            }
            target += 4;
            if (target > 100 * 3)
            {
                target = 0;
            }

            for (int i = 0; i < magic.Length; i++)
            {
                if (timer > this.lifetime - 0.05f)
                { magic[i].R += 0.05f; }
                magic[i].Alpha -= 0.03f;
                magic[i].RotationY += 0.02f;
            }
        }

        /// <summary>
        /// Snow never ends because lifetime -1 keeps timer below the isdead window. Each of five
        /// random spots gets a pair of particles drifting up 0.05 per step; the second particle
        /// shares the position and has half the scale.
        /// </summary>
        public void Snow_particle()
        {
            this.particle_num = 10; lifetime = -1;
            this.timer = this.lifetime;
            target = 0;

            particle = new particle[particle_num];
            float posX = 0;
            float posY = 0;
            for (int i = 0; i < particle_num / 2;  i++)
            {
                posX = -15 + this.Rand(30);
                posY = -10 + this.Rand(80);
                particle[i] = new particle(particle_model, new Vector3(posX, posY, -3),
                    new Vector3(0, 0.05f  , 0),
                    new Vector3(-0.7f, -0.7f, -0.5f), lifetime);
                particle[i + particle_num / 2] = new particle(particle_model, new Vector3(posX, posY, -3),
                   
                    new Vector3(0, 0.05f, 0),
                    new Vector3(0.1f, 0.1f, 0.1f), lifetime);
                particle[i + particle_num / 2].Scale = particle[i].Scale / 2;
            }
            this.effecttype = 3;
            use_magic = false;


        }
        /// <summary>
        /// Particles that pass Y 70 wrap back to Y -10, the same base used for the spawn Y.
        /// </summary>
        void Snow_updater(float timer)
        {
            for (int i = 0; i < particle_num; i++)
            {
                if (particle[i].PositionY > 70)
                {
                    particle[i].PositionY = -10;
                }
            }
        }

        /// <summary>
        /// Starts a 30-frame hit marker showing num and plays the hit sound. The Y set here is
        /// replaced on the first Hiteffect_draw.
        /// </summary>
        public void Hit_mark(int num)
        {
            this.hitposition = new Vector2(500,200);
            this.Hitlifetime = 30;
            this.hit_times = num;
            Game.audiomaster.PlaySE("hit");
        }
        /// <summary>
        /// Y is set before the decrement, so the marker moves up from 310 (Hitlifetime 30) to 252
        /// (Hitlifetime 1).
        /// </summary>
        void Hit_mark_update()
        {
            this.hitposition.Y = 250 + (Hitlifetime * 2);
            Hitlifetime--;
        }
        public bool hitisalive()
        {
            return Hitlifetime > 0;
        }
        /// <summary>
        /// Each call advances the marker once, then draws the count 20 up and left of it along with
        /// the 60x30 hit texture. Alpha is Hitlifetime/30, so the marker fades out and keeps
        /// drawing fully transparent at 0.
        /// </summary>
        public void Hiteffect_draw(SpriteBatch spritebatch)
        {
            
            if(Hitlifetime > 0)
            {
                Hit_mark_update();
            }
            
            Color color = new Color(1.0f, 1.0f, 1.0f, (float)Hitlifetime / 30);
            spritebatch.DrawString(Game.Bigfont, hit_times + "", new Vector2(hitposition.X - 20, hitposition.Y - 20), color, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
     spritebatch.Draw(hit, new Rectangle((int)hitposition.X, (int)hitposition.Y, 60, 30), color);
          
        }

        /// <summary>
        /// The updater runs before the timer step, so each updater sees timer before this frame's
        /// decrement.
        /// </summary>
        public void Update()
        {
            if (effecttype == 0)
            {
                Up_updater(timer);
            }
            if (effecttype == 1)
            {
                Beam_updater(timer);
            }
            if (effecttype == 2)
            {
                Horming_updater(timer);
            }
            if (effecttype == 3)
            {
                Snow_updater(timer);
            }
            if (effecttype == 4)
            {
                Horming_updater_red(timer);
            }
            if (effecttype == 5)
            {
                Heal_updater(timer);
            }
            timer += -0.01f;
        }

        /// <summary>
        /// Each particle's own update runs before it is drawn, and Update runs last. Particles are
        /// drawn when their Alpha is positive or their emissive differs from (-1, -1, -1), the
        /// value the homing updaters use for unlit particles.
        /// </summary>
        public void Draw(Camera camera)
        {
            if (!isdead)
            {
                for (int i = 0; i < particle.Length; i++)
                {
                    particle[i].update();
                    if (particle[i].Alpha >0| particle[i].Emissive != new Vector3(-1, -1, -1))
                    {
                        particle[i].Draw(camera);
                    }
                }
                if (use_magic)
                {
                    for (int i = 0; i < magic.Length; i++)
                    {
                        magic[i].draw(camera);
                    }
                }
                Update();
            }
        }
           
            public Vector3 Position { set { position = value; } }
            /// <summary>
            /// True only for timer in (-0.5, 0]; for example, timer 0.3 or -1 counts as alive.
            /// </summary>
            public bool isdead
            {
                get { return (timer > -0.5f) && (timer <= 0) ? true : false; }
            }


            /// <summary>
            /// These helpers return the cosine or sine component of a point at radius r and Angle;
            /// XZ_plane_Circle_Z returns the same value as XY_plane_Circle_X.
            /// </summary>
            float XY_plane_Circle_X(float r, float Angle)
            {
                return (float)Math.Cos(Angle) * r;
            }
            float XY_plane_Circle_Y(float r, float Angle)
            {
                return (float)Math.Sin(Angle) * r;
            }
            float XZ_plane_Circle_Z(float r, float Angle)
            {
                return (float)Math.Cos(Angle) * r;
            }
            int Rand(int num)
            {
                return randomize.Rand(num);
            }

        }

    }
