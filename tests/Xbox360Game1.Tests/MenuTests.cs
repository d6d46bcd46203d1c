using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Xbox360Game1.Tests
{
    [Collection("Game statics")]
    public class MenuTests
    {
        // Presses key once the active window has finished its opening transition.
        static void PressOnActive(GameRunner run, MenuControl menus, Keys key)
        {
            Assert.True(run.Until(() => menus.activeMenu.runningState == WindowState.Active));
            run.Press(key);
        }

        [Fact]
        public void StartFromTitleReachesMainMenu()
        {
            using (GameRunner run = new GameRunner())
            {
                run.Frames(1);
                MenuControl menus = run.Get<MenuControl>("menuControl");
                Assert.Same(menus.titleScreen, menus.activeMenu);
                PressOnActive(run, menus, Keys.P);
                Assert.Same(menus.menuMain, menus.activeMenu);
            }
        }
    }
}
