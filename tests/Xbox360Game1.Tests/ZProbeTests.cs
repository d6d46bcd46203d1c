using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Xunit.Abstractions;

namespace Xbox360Game1.Tests
{
    [Collection("Game statics")]
    public class ZProbeTests
    {
        readonly ITestOutputHelper output;
        public ZProbeTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void ZProbeAll()
        {
            Dictionary<string, int> seen = new Dictionary<string, int>();
            string phase = "start";
            EventHandler<System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs> h = (s, e) =>
            {
                string st = new System.Diagnostics.StackTrace(1, true).GetFrames().Where(f => f.GetMethod() != null && f.GetMethod().DeclaringType != null && f.GetMethod().DeclaringType.Namespace != null && (f.GetMethod().DeclaringType.Namespace.StartsWith("Xbox360Game1") || f.GetMethod().DeclaringType.Namespace.StartsWith("Innovation") || f.GetMethod().DeclaringType.Namespace.StartsWith("JigLibX"))).Take(3).Select(f => f.GetMethod().DeclaringType.Name + "." + f.GetMethod().Name + ":" + f.GetFileLineNumber()).Aggregate("", (a, b) => a + " < " + b);
                string k = phase + " " + e.Exception.GetType().Name + " " + e.Exception.Message + st;
                lock (seen) { seen.TryGetValue(k, out int n); seen[k] = n + 1; }
            };
            AppDomain.CurrentDomain.FirstChanceException += h;
            try
            {
                using (GameRunner run = new GameRunner())
                {
                    run.Frames(1);
                    MenuControl menus = run.Get<MenuControl>("menuControl");
                    Func<bool> act = () => menus.activeMenu.runningState == WindowState.Active;
                    run.Until(act); run.Press(Keys.P);
                    run.Until(act); run.Press(Keys.Enter);
                    run.Until(act); profile.currentProfile.mission[0] = 3; run.Press(Keys.L); run.Press(Keys.L); output.WriteLine("value " + menus.menuOptions.itemList[0].itemSelectionIndex); phase = "load"; run.Press(Keys.Enter);
                    run.Until(() => !menus.menusRunning, 300);
                    phase = "brief"; run.Frames(20); run.Press(Keys.Back);
                    run.Until(() => GameRunner.Get<bool>(run.Get<object>("missionData"), "hasMissionBegun"));
                    Tank[] tanks = run.Get<Tank[]>("tanks");
                    Tank t = tanks[run.Get<int>("tankIndex")];
                    phase = "drive"; run.Press(Keys.W, 60); run.Press(Keys.A, 30);
                    output.WriteLine("pos " + t.Position);
                    phase = "turret"; float tr = t.TurretRotation, cr = t.CannonRotation; run.Press(Keys.Right, 40); run.Press(Keys.Up, 40);
                    output.WriteLine("turret " + tr + "->" + t.TurretRotation + " cannon " + cr + "->" + t.CannonRotation);
                    phase = "mg"; run.Press(Keys.X, 60);
                    phase = "maingun"; run.Press(Keys.Enter, 30);
                    phase = "missile"; t.tankOverallStatus.theWeapons.theMissiles = 2; run.Press(Keys.Y, 30); run.Frames(60);
                    output.WriteLine("missiles left " + t.tankOverallStatus.theWeapons.theMissiles);
                    phase = "stations"; int oi = t.orderIndex; run.Press(Keys.K); output.WriteLine("orderIndex " + oi + "->" + t.orderIndex); run.Press(Keys.L); run.Press(Keys.K); run.Press(Keys.L); run.Press(Keys.I); run.Press(Keys.I);
                    output.WriteLine("driver orders " + t.tankOverallStatus.theMotion.theOrders + " gunner " + t.tankOverallStatus.theWeapons.theMainGun.theOrders);
                    phase = "camera"; int ct = run.Get<int>("cameraToggle"); run.Press(Keys.C, 5); output.WriteLine("camera " + ct + "->" + run.Get<int>("cameraToggle"));
                    phase = "switch"; int ti = run.Get<int>("tankIndex"); run.Press(Keys.E); output.WriteLine("tank " + ti + "->" + run.Get<int>("tankIndex")); run.Press(Keys.Q);
                    phase = "ai"; 
                    var objs = run.Get<List<GameObject>>("ourGameObjects");
                    Vector3[] before = objs.Select(o => o.Position).ToArray();
                    Helo[] helos = run.Get<Helo[]>("helos"); int nh = run.Get<int>("numHelos"); output.WriteLine("helos " + nh);
                    Vector3[] hb = new Vector3[nh]; for (int i = 0; i < nh; i++) hb[i] = helos[i].Position;
                    run.Frames(600);
                    for (int i = 0; i < nh; i++) output.WriteLine("helo " + i + " team " + helos[i].tankOverallStatus.team + " moved " + Vector3.Distance(hb[i], helos[i].Position) + " at " + helos[i].Position + " state " + helos[i].tankOverallStatus.theTankState);
                    for (int i = 0; i < objs.Count && i < before.Length; i++) output.WriteLine(i + " " + objs[i].GetType().Name + " team " + objs[i].tankOverallStatus.team + " moved " + Vector3.Distance(before[i], objs[i].Position) + " state " + objs[i].tankOverallStatus.theTankState);
                    object d = run.Get<object>("missionData");
                    object obs = GameRunner.Get<object>(d, "obs");
                    foreach (var p in obs.GetType().GetProperties()) output.WriteLine(p.Name + "=" + p.GetValue(obs));
                    output.WriteLine("endGame " + GameRunner.Get<bool>(d, "endGame"));
                }
            }
            finally
            {
                AppDomain.CurrentDomain.FirstChanceException -= h;
                foreach (var kv in seen) output.WriteLine("EXC x" + kv.Value + " " + kv.Key);
            }
        }
    }
}
