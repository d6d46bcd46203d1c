using Xunit;
using System.Diagnostics;
namespace Xbox360Game1.Tests
{
    [Collection("Game statics")]
    public class Probe
    {
        [Fact]
        public void P()
        {
            var sw = Stopwatch.StartNew(); string s = "";
            GameRunner run = new GameRunner();
            s += " ctor " + sw.ElapsedMilliseconds;
            run.Frames(1);
            s += " f1 " + sw.ElapsedMilliseconds;
            MenuControl menus = run.Get<MenuControl>("menuControl");
            run.Until(() => menus.activeMenu.runningState == WindowState.Active);
            s += " active " + sw.ElapsedMilliseconds;
            run.Press(Microsoft.Xna.Framework.Input.Keys.P);
            s += " press " + sw.ElapsedMilliseconds + " " + menus.activeMenu.menuTitle;
            run.Dispose();
            s += " dispose " + sw.ElapsedMilliseconds;
            System.IO.File.WriteAllText("/tmp/probe.txt", s);
        }
    }
}
