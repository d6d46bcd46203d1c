/*
 * Plain stats of one unit card; Player adds the isGeneral, isPriest and isStrategist values of
 * fort tiles into its levels.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace FighterGame
{
    public struct Unit_Carddate
    {
        public int power;
        public int morale;
        public int mana;
        public int isPriest;
        public int isStrategist;
        public int isGeneral;
        public int isLord;
    }
}
