/*
 * Loads two models and two textures for effects through a dedicated ContentManager rooted at
 * Content, into static fields that stay null until lord runs.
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
    /// <summary>
    /// effect用モデルローダー
    /// </summary>
    public static class effect_contents_lorder
    {
        public static Model particle;
        public static Model magic_circle;
        public static Texture2D Hit;
        public static Texture2D particle_texture;
        public static ContentManager lorder;

        public static void lord(IServiceProvider service)
        {
            // Each call builds a new manager and reloads all four assets by name; Load throws if
            // an asset is missing.
            lorder = new ContentManager(service);
            lorder.RootDirectory = "Content";
            particle = lorder.Load<Model>("board");
            magic_circle = lorder.Load<Model>("magic");
            Hit = lorder.Load<Texture2D>("Hit");
            particle_texture = lorder.Load<Texture2D>("Particle_texture");
        }
    }
}
