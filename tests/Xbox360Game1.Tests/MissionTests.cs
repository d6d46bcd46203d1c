using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Xunit.Abstractions;

namespace Xbox360Game1.Tests
{
    [Collection("Game statics")]
    public class MissionTests
    {
        readonly ITestOutputHelper output;
        public MissionTests(ITestOutputHelper output) { this.output = output; }

        static void PressOnActive(GameRunner run, MenuControl menus, Keys key)
        {
            Assert.True(run.Until(() => menus.activeMenu.runningState == WindowState.Active));
            run.Press(key);
        }

        [Fact]
        public void Probe()
        {
            using (GameRunner run = new GameRunner())
            {
                run.Frames(1);
                MenuControl menus = run.Get<MenuControl>("menuControl");
                PressOnActive(run, menus, Keys.P);
                PressOnActive(run, menus, Keys.Enter);
                output.WriteLine("active " + menus.activeMenu.menuTitle);
                PressOnActive(run, menus, Keys.Enter);
                object d = null;
                Assert.True(run.Until(() => !menus.menusRunning, 3000));
                d = run.Get<object>("missionData");
                output.WriteLine("menus off; begun " + GameRunner.Get<bool>(d, "hasMissionBegun") + " msg " + run.Get<string>("messageBox"));
                run.Frames(20);
                run.Press(Keys.Back);
                output.WriteLine("until begun " + run.Until(() => GameRunner.Get<bool>(d, "hasMissionBegun"), 2000));
                Tank[] tanks = run.Get<Tank[]>("tanks");
                int ti = run.Get<int>("tankIndex");
                output.WriteLine("begun " + GameRunner.Get<bool>(run.Get<object>("missionData"), "hasMissionBegun") + " pos " + tanks[ti].Position);
                for (int i = 0; i < 10; i++)
                {
                    run.Press(Keys.W, 30);
                    output.WriteLine("pos " + tanks[ti].Position);
                }
            }
        }
    }
}
