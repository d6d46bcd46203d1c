/*
 * Draws one model as a pair of Figure objects that share position, scale, glow and transparency
 * and differ by a half turn on each rotation axis. Each property setter stores its value and
 * pushes it to both figures at once, keeping them in step, and draw renders both with the same
 * camera. The constructor writes to the figures directly rather than through the setters, so its
 * starting emissive and X rotation are not reflected in the backing fields, whose getters return
 * only what was last set through the properties.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FighterGame
{
    class magic_circle
    {
        private Figure[] magic;

        private Vector3 position;
        public Vector3 Position
        {
            get { return position; }
            set
            {
                position = value;
                magic[0].Position = magic[1].Position = position;
            }
        }
        private Vector3 emissive;
        public Vector3 Emissive
        {
            get { return emissive; }
            set
            {
                emissive = value;
                magic[0].Emissive = magic[1].Emissive = emissive;
            }
        }
        private float alpha;
        public float Alpha
        {
            get { return alpha; }
            set
            {
                alpha = value;
                magic[0].Alpha = magic[1].Alpha = alpha;
            }
        }
        private float r;
        public float R
        {
            get { return r; }
            set
            {
                r = value;
                // Scale is uniform: R 2 gives (2, 2, 2) on both figures.
                magic[0].Scale = magic[1].Scale = r * new Vector3(1, 1, 1);
            }
        }
        private float rotationX;
        public float RotationX
        {
            get { return rotationX; }
            set
            {
                rotationX = value;
                magic[0].RotateX = rotationX;
                // The second figure is kept a half turn, pi, behind the first; the Y and Z setters
                // keep the same offset.
                magic[1].RotateX = magic[0].RotateX - 3.1415927f;
            }
        }
        private float rotationY;
        public float RotationY
        {
            get { return rotationY; }
            set
            {
                rotationY = value;
                magic[0].RotateY = rotationY;
                magic[1].RotateY = magic[0].RotateY - 3.1415927f;
            }
        }

        private float rotationZ;
        public float RotationZ
        {
            get { return rotationZ; }
            set
            {
                rotationZ = value;
                magic[0].RotateZ = rotationZ;
                magic[1].RotateZ = magic[0].RotateZ - 3.1415927f;
            }
        }

        public magic_circle(float r, Vector3 position, Model model)
        {
            //new
            magic = new Figure[2];
            this.position  = position;
            this.r = r;
            magic[0] = new Figure(model);
            magic[1] = new Figure(model);
            //初期位置と大きさ
            magic[0].Position = magic[1].Position = this.position;
            // Both figures start at the same place and uniform size r, with full glow and the
            // model's own lighting turned off.
            magic[0].Scale = magic[1].Scale = this.r * new Vector3(1f, 1f, 1f);

            //発光度
            magic[0].Emissive = magic[1].Emissive = new Vector3(1, 1, 1);

            //機体左右の傾き
            magic[0].RotateX = (float)Math.PI;
            magic[1].RotateX = magic[0].RotateX - (float)Math.PI;

            //モデルにもともと描かれているライトを無効にする
            magic[0].Use_defaultlight = magic[1].Use_defaultlight = false;
        }

        public void draw(Camera camera)
        {
            //3Dモデルを描画
            magic[0].Draw(camera);
            magic[1].Draw(camera);
        }
    }
}
