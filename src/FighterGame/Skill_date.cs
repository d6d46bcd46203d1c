/*
 * Plain record of one skill: its name, descriptive text, mastered flag and cost.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace FighterGame
{
    public struct Skill_date
    {
        public string name;
        public string information;
        public bool is_mastered;
        public int cost;
    }
}
