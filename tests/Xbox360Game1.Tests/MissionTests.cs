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
            Assert.True(run.Until(() => menus.activeMenu.runningState == WindowState.Active, 5000));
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
                var objs = run.Get<System.Collections.Generic.List<GameObject>>("ourGameObjects");
                for (int i = 0; i < objs.Count; i++)
                {
                    GameObject o = objs[i];
                    output.WriteLine(i + " " + o.GetType().Name + " team " + o.tankOverallStatus.team + " idx " + o.ourIndex + " pos " + o.Position + (o.theBullet != null ? " desc " + o.theBullet.description + " max " + o.theBullet.maxDamage + " alive " + o.theBullet.alive + " id " + o.theBullet.PhysicsObject.CollisionSkin.ID : " state " + o.tankOverallStatus.theTankState));
                }
                object obs = GameRunner.Get<object>(d, "obs");
                foreach (var f in obs.GetType().GetFields()) output.WriteLine(f.Name + "=" + f.GetValue(obs));
                // fire at a depot placed in front
                GameObject target = null;
                foreach (GameObject o in objs) if (o.theBullet != null && o.theBullet.maxDamage > 0 && o.theBullet.description.Length > 1) { target = o; break; }
                Vector3 axle, spin;
                tanks[ti].bulletPos(run.Get<Innovation.Physics>("ourPhysics"), out axle, out spin, tanks[ti].Orientation.Backward);
                output.WriteLine("axle " + axle + " spin " + spin + " tankpos " + tanks[ti].Position + " target " + (target == null ? "none" : target.theBullet.description));
                output.WriteLine("scale " + target.theBullet.Scale + " imm " + target.theBullet.PhysicsObject.Body.Immovable);
                target.theBullet.Position = tanks[ti].Position + spin + Vector3.Normalize(axle) * 15;
                run.Press(Keys.Enter);
                for (int i = 0; i < 10; i++) { run.Frames(5); Bullet[] ms = run.Get<Bullet[]>("missiles"); foreach (Bullet m in ms) if (m.alive) output.WriteLine("  missile " + m.Position + " skinalive " + m.theBullet.PhysicsObject.CollisionSkin.alive + " id " + m.theBullet.PhysicsObject.CollisionSkin.ID + " v " + m.theBullet.PhysicsObject.Body.Velocity); output.WriteLine("dmg " + target.theBullet.damage + " alive " + target.theBullet.alive + " tpos " + target.theBullet.Position); }
                obs = GameRunner.Get<object>(d, "obs");
                foreach (var f in obs.GetType().GetFields()) output.WriteLine(f.Name + "=" + f.GetValue(obs));
            }
        }
    }
}
