/*
 * Holds one process-wide set of fog parameters in static fields behind plain get and set
 * properties: on/off, near and far distances, altitude scale, thinning and colour. The private
 * constructor stops instances from being made, so every reader and writer shares the same values.
 * These start at false, 0 and the default Color until something sets them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Xbox360Game1
{
    internal class GlobalShaderFog
    {
        private GlobalShaderFog()
        {
        }

        public static bool FogOn
        {
            get { return fogOn; }
            set { fogOn = value; }
        }

        public static float FogNear
        {
            get { return fogNear; }
            set { fogNear = value; }
        }

        public static float FogFar
        {
            get { return fogFar; }
            set { fogFar = value; }
        }

        public static float FogAltitudeScale
        {
            get { return fogAltitudeScale; }
            set { fogAltitudeScale = value; }
        }

        public static float FogThining
        {
            get { return fogThining; }
            set { fogThining = value; }
        }

        /// <summary>
        /// Gets or sets the fog color.
        /// </summary>
        /// <value>The color of the fog.</value>
        public static Color FogColor
        {
            get { return fogColor; }
            set { fogColor = value; }
        }

        /// <summary>
        /// Backing fields for the static properties above; nothing else in the class reads or
        /// writes them.
        /// </summary>
        private static bool fogOn;
        private static float fogNear;
        private static float fogFar;
        private static float fogAltitudeScale;
        private static float fogThining;
        private static Color fogColor;
    }
}
