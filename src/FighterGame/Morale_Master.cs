/*
 * Each update first moves both players' morale, whose sum is held to 400, and then rewrites the
 * faction map in Game.tilestate from that morale and from where each side holds forts. Morale_culc
 * must run before Area_culc because the area lines are derived from the new morale values.
 * Area_culc changes Faction and Paneltype of every tile in place, and leaves the front, area and
 * actual lines in public fields for other code to read.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FighterGame
{
    /// <summary>
    /// 士気の計算をする
    /// </summary>
    public class Morale_Master
    {
        //最高値をこえたときの渡し用
        private int overflow;

        public int front_line1;
        public int front_line2;

        //士気による値
        public int Area_line1;
        public int Area_line2;

        //勢力による値
        public int Actual_line1;
        public int Actual_line2;


        /// <summary>
        /// まとめちゃう関数
        /// </summary>
        public void update()
        {
            Morale_culc();
            Area_culc();

        }

        /// <summary>
        /// 領地関係の計算
        /// </summary>
        public void Area_culc()
        {

            //最前線ラインを初期位置に設定
            front_line1 = 14;
            // Player 1's line starts at 14 and only moves down to a smaller fort row; player 2's
            // starts at 0 and only moves up to a larger one.
            front_line2 = 0;

            //最前線ラインを更新
            for (int i = 0; i < Game.tilestate.Length; i++)
            {
                //岩場は開拓者なし
                if (Game.tilestate[i].IsFort == false)
                {
                    // Tiles that are not forts, and forts with Paneltype 0, are reset to faction 0
                    // before the claims are renumbered.
                    Game.tilestate[i].Faction = 0;
                }
                //荒野は開拓者なし
                if (Game.tilestate[i].IsFort == true & Game.tilestate[i].Paneltype == 0)
                {
                    Game.tilestate[i].Faction = 0;
                }
                //NONEじゃない領地のFactionを3か4にしちゃう
                if (Game.tilestate[i].Faction == 1)
                {
                    // Old claims 1 and 2 become 3 and 4; any tile the second loop does not reclaim
                    // keeps that value.
                    Game.tilestate[i].Faction = 3;
                }
                if (Game.tilestate[i].Faction == 2)
                {
                    Game.tilestate[i].Faction = 4;
                }

                //自陣の領地で一番若いもの
                if (Game.tilestate[i].IsFort == true &
                    Game.tilestate[i].Faction == 3 &
                    Game.tilestate[i].ColumY < front_line1)
                {
                    front_line1 = Game.tilestate[i].ColumY;
                }
                if (Game.tilestate[i].IsFort == true &
                    Game.tilestate[i].Faction == 4 &
                    Game.tilestate[i].ColumY > front_line2)
                {
                    front_line2 = Game.tilestate[i].ColumY;
                }
            }

            //士気を加味した領地造りの開始地点　指定士気40につき一列分領地を広げる
            Area_line1 = 10 - Game.Player_1.Morale / 40;
            Area_line2 = 2 + Game.Player_2.Morale / 40;

            //実際に勢力図をのばす地点
            if (Area_line1 > front_line1)
            {
                Actual_line1 = Area_line1;
            }
            else
            {
                Actual_line1 = front_line1;
            }

            if (Area_line2 < front_line2)
            {
                Actual_line2 = Area_line2;
            }
            else
            {
                Actual_line2 = front_line2;
            }

            //指定ラインの一つさらに向こうからFactionを配置
            for (int i = 0; i < Game.tilestate.Length; i++)
            {

                // Player 1 claims rows past both of its lines. Odd columns need a strictly greater
                // ColumY, while even columns also take the row equal to the larger line, so with
                // both lines at 7 an even column claims from row 7 and an odd one from row 8.
                if (Game.tilestate[i].ColumY > front_line1 &
                    Game.tilestate[i].ColumY > Area_line1 &
                    Game.tilestate[i].ColumX % 2 == 1)
                {
                    Game.tilestate[i].Faction = 1;
                }
                if (Game.tilestate[i].ColumY > front_line1 - 1 &
                    Game.tilestate[i].ColumY > Area_line1 - 1 &
                    Game.tilestate[i].ColumX % 2 == 0)
                {
                    Game.tilestate[i].Faction = 1;
                }

                // Player 2 claims rows below both of its lines in every column; this is checked
                // after player 1, so a tile matching both ends up as 2.
                if (Game.tilestate[i].ColumY < front_line2 &
                    Game.tilestate[i].ColumY < Area_line2)
                {
                    Game.tilestate[i].Faction = 2;
                }

                //敵にも味方にも攻められてないところは資源を産出できないようにする
                if (!Game.tilestate[i].IsFort & !Game.tilestate[i].Istrade
                    & !Game.tilestate[i].IsAutonomy
                    & Game.tilestate[i].Faction == 0)
                {
                    Game.tilestate[i].Paneltype = 0;
                }

            }
        }

        /// <summary>
        /// 士気の計算
        /// </summary>
        private void Morale_culc()
        {
            // Player 1 gains first and any excess over 400 is taken from player 2, then the same
            // is done the other way; for example, 250 and 140 with gains 30 and 10 become 280 and
            // 120, then 130 and 270.
            Game.Player_1.Morale += Game.Player_1.Morale_gain();
            if (Game.Player_1.Morale + Game.Player_2.Morale > 400)
            {
                overflow = (Game.Player_1.Morale + Game.Player_2.Morale) - 400;
                Game.Player_2.Morale -= overflow;
            }
            Game.Player_2.Morale += Game.Player_2.Morale_gain();
            if (Game.Player_1.Morale + Game.Player_2.Morale > 400)
            {
                overflow = (Game.Player_1.Morale + Game.Player_2.Morale) - 400;
                Game.Player_1.Morale -= overflow;
            }
            //最高値から両プレイヤーを引いて最高値を超えるなら超えた分を相手から引く
            //最高値

            if (Game.Player_1.Morale > 400)
            {
                Game.Player_1.Morale = 400;
                Game.Player_2.Morale = 0;
            }
            if (Game.Player_2.Morale > 400)
            {
                Game.Player_2.Morale = 400;
                Game.Player_1.Morale = 0;
            }

        }

    }
}
