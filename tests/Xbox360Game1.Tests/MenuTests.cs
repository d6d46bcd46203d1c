using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Xbox360Game1.Tests
{
    // The main menu screens, driven through the pad stand-in as a player would.
    [Collection("Game statics")]
    public class MenuTests
    {
        // Waits for the screen to finish opening, then presses the key.
        static void PressOnActive(GameRunner run, MenuControl menus, Keys key)
        {
            Assert.True(run.Until(() => menus.activeMenu.runningState == WindowState.Active && !Guide.IsVisible));
            run.Press(key);
        }

        // Moves down `downs` rows of the active screen and accepts with A.
        static void Pick(GameRunner run, MenuControl menus, int downs)
        {
            for (int i = 0; i < downs; i++)
                PressOnActive(run, menus, Keys.K);
            PressOnActive(run, menus, Keys.Enter);
        }

        // A game at its main menu, with the gamertag's profile made and saved by the start-up load.
        static MenuControl ToMainMenu(GameRunner run)
        {
            run.Frames(1);
            MenuControl menus = run.Get<MenuControl>("menuControl");
            Assert.Same(menus.titleScreen, menus.activeMenu);
            PressOnActive(run, menus, Keys.P);
            Assert.True(run.Until(() => menus.activeMenu == menus.menuMain && profile.devicePending == 0 && !profile.saveRequest && !profile.filesRequest));
            return menus;
        }

        static string Saved(GameRunner run, string name)
        {
            return Path.Combine(run.SaveRoot, "Delta Energy", name + ".sav");
        }

        static profile.playerProfile Read(string file)
        {
            using (Stream stream = File.OpenRead(file))
                return (profile.playerProfile)new XmlSerializer(typeof(profile.playerProfile)).Deserialize(stream);
        }

        [Fact]
        public void StartFromTitleReachesMainMenuAndSavesGamertagProfile()
        {
            using (GameRunner run = new GameRunner())
            {
                MenuControl menus = ToMainMenu(run);
                Assert.True(File.Exists(Saved(run, profile.gamer.Gamertag)));
                Assert.True(run.Until(() => menus.activeMenu.runningState == WindowState.Active));
                Pick(run, menus, 0);
                Assert.Same(menus.menuOptions, menus.activeMenu);
                Assert.True(menus.menusRunning);
            }
        }
    }
}
