using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using JigLibX.Collision;
using JigLibX.Physics;
using JigLibX.Geometry;


using System.Xml.Serialization;

namespace Xbox360Game1
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Each timer tick moves panelScale by sizeOfTank toward 1 while the HUD is active, or
        /// toward 0 while it is not. The timer switches itself off once the check finds the scale
        /// at or past the limit.
        /// </summary>
        private void interfaceT2_Elapsed(object source, Timer3.ElapsedEventArgs e) {    //sets hud
            if (hudActive) { if (panelScale < 1) panelScale += sizeOfTank; else { interfaceT2.Enabled = false; } }
            else { if (panelScale > 0) panelScale -= sizeOfTank; else { interfaceT2.Enabled = false; } }
        }
        private void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
        }

        private static readonly object _locker = new object();
        private static readonly object _locker2 = new object();
    }
    static class Program
    {
        static void Main(string[] args)
        {
            try
            {
                using (Game1 game = new Game1())
                {
                    game.Run();
                }
            }
            catch (Exception ex)
            {
                // Runs only if Game1 fails during construction or Run. By this point the using
                // block has already disposed the failed game, and a separate ExceptionGame shows
                // the error. MonoGame deletes the GL contexts of disposed devices only in its run loop,
                // so the failed game's context is still queued after SDL has quit; dropped here (with
                // SDL down this deletes nothing), it is not deleted on the next game's new display.
                typeof(GraphicsDevice).GetMethod("DisposeContexts", System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Static).Invoke(null, null);
                using (ExceptionGame exceptGame = new ExceptionGame(ex))
                {
                    exceptGame.Run();
                }
            }
        }
    }
}
