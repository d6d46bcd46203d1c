using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Innovation
{
    /// <summary>
    /// The engine's shared state: the service registry the game objects look the camera and the
    /// physics up in, the graphics device, and the list of screens. The game updates and draws its
    /// objects itself, so the engine drives nothing.
    /// </summary>
    public static class Engine
    {
        // Type-keyed: an object registered under typeof(Camera) is found by GetService<Camera>().
        public static GameServiceContainer Services = new GameServiceContainer();
        public static List<IGameComponent> GameScreens = new List<IGameComponent>();
        public static GraphicsDevice GraphicsDevice;

        /// <summary>
        /// Called once the device exists (LoadContent), before any object is made: starts with an
        /// empty registry and no screens.
        /// </summary>
        public static void SetupEngine(GraphicsDeviceManager graphics, Game game)
        {
            GraphicsDevice = graphics.GraphicsDevice;
            Services = new GameServiceContainer();
            GameScreens.Clear();
        }
    }

    /// <summary>
    /// The engine's base for things that can be switched off when a level is torn down.
    /// </summary>
    public class Component
    {
        public bool Enabled = true;

        public virtual void DisableComponent()
        {
            Enabled = false;
        }
    }
}
