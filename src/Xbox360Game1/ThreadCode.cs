#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
#endregion

namespace Xbox360Game1
{
    /// <summary>
    /// A code block run by a thread action
    /// </summary>
    public delegate void ThreadCode(GameTime gameTime);

}//namespace Xbox360Game1
