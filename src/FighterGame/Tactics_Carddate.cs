/*
 * Plain value pair for one tactics card: its power and Inisiative numbers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace FighterGame
{
    public struct Tactics_Carddate
    {
        public int power;
        public int Inisiative;
    }
}
