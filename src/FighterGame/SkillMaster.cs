/*
 * Tracks a tree of 20 skills grouped three to a line, where each line stores how many of its
 * skills are taken, from 0 to 3. Skill_upper and Skill_downer step one line's count, play a select
 * or beep cue through Game.audiomaster, and then call skill_culc, which clamps every count and
 * rebuilds each skill's is_mastered flag. Spending is checked against skill_point_MAX, which
 * set_skill_point_max derives from experience; until that is called the maximum is 0, so nothing
 * can be taken. lest_point reports what is left.
 */
namespace FighterGame
{
    /// <summary>
    /// スキルを取得したかどうかを管理する
    /// </summary>
    public class SkillMaster
    {
        //個別スキルデータの配列
        public Skill_date[] skills;

        //スキルツリーの状態を保持
        public int[] skill_line;

        //スキルポイントの最大値
        public int skill_point_MAX;
        //次のレベルまでのEXP
        public int next_lebvel;

        public SkillMaster()
        {
            //スキルの状態記憶 素通し
            skills = new Skill_date[20];

            //各スキルツリーの状態記憶
            skill_line = new int[10];

            for (int i = 0; i < skill_line.Length; i++)
            {
                skill_line[i] = 0;
            }

            make_skill();

        }

        /// <summary>
        /// 経験値に応じてスキルポイントの最大値を調整
        /// </summary>
        /// <param name="exp"></param>
        public void set_skill_point_max(int exp)
        {
            // Thresholds are checked in ascending order, so the last one passed wins: exp 250
            // passes 200 but not 400, giving 5 points and 150 to go. Exactly 100 still gives 3
            // with 0 to go, and above 20000 the maximum is 12 with next_lebvel 0.
            skill_point_MAX = 3;

            next_lebvel = 100 - exp;

            if (exp > 100)
            {
                skill_point_MAX = 4;
                next_lebvel = 200 - exp;
            }
            if (exp > 200)
            {
                skill_point_MAX = 5;
                next_lebvel = 400 - exp;
            }
            if (exp > 400)
            {
                skill_point_MAX = 6;
                next_lebvel = 1000 - exp;
            }
            if (exp > 1000)
            {
                skill_point_MAX = 7;
                next_lebvel = 2000 - exp;
            }
            if (exp > 2000)
            {
                skill_point_MAX = 8;
                next_lebvel = 5000 - exp;
            }
            if (exp > 5000)
            {
                skill_point_MAX = 9;
                next_lebvel = 10000 - exp;
            }
            if (exp > 10000)
            {
                skill_point_MAX = 10;
                next_lebvel = 15000 - exp;
            }
            if (exp > 15000)
            {
                skill_point_MAX = 11;
                next_lebvel = 20000 - exp;
            }
            if (exp > 20000)
            {
                skill_point_MAX = 12;
                next_lebvel = 0;
            }
        }

        /// <summary>
        /// スキルの作成
        /// </summary>
        private void make_skill()
        {
            for (int i = 0; i < skills.Length; i++)
            {
                // Names come from message numbers 150 to 169 and descriptions from 170 to 189.
                skills[i].name = MessageTable.Messages(150 + i);
                skills[i].information = MessageTable.Messages(170 + i);
                skills[i].is_mastered = false;
                // Costs cycle 1, 2, 3 along each line of three.
                skills[i].cost = i % 3 + 1;
            }
        }

        /// <summary>
        /// スキルツリーのポイント消費
        /// </summary>
        /// <param name="line_num"></param>
        public void Skill_upper(int line_num)
        {
            // use totals the costs of all skills already mastered.
            int use = 0;
            for (int i = 0; i < skills.Length; i++)
            {
                if (skills[i].is_mastered)
                {
                    use += skills[i].cost;
                }
            }
            //今のスキルポイントを内部数値で、+1しても、MAXを超えないなら加算
            if ((use + skills[skill_line[line_num]].cost) < skill_point_MAX + 1)
            {
                skill_line[line_num]++;
                // Going from 3 to 4 plays no select cue; the check below beeps instead, and
                // skill_culc pulls the count back to 3.
                if (skill_line[line_num] < 4)
                {
                    //ポイント取得SEをならす
                    Game.audiomaster.PlaySE("select");
                }
            }
            else
            {
                //wrong SE
                Game.audiomaster.PlaySE("beep");
            }

            if (skill_line[line_num] > 3)
            {
                //wrong SE
                Game.audiomaster.PlaySE("beep");
            }
            else if (skill_line[line_num] < 0)
            {
                //wrong SE
                Game.audiomaster.PlaySE("beep");
            }

            skill_culc();
        }

        /// <summary>
        /// ポイントを戻す関数
        /// </summary>
        /// <param name="line_num"></param>
        public void Skill_downer(int line_num)
        {

            // Dropping below 0 beeps and skill_culc restores 0; any other result plays the select
            // cue.
            skill_line[line_num]--;
            if (skill_line[line_num] > 3)
            {
                //wrong SE
                Game.audiomaster.PlaySE("beep");
            }
            else if (skill_line[line_num] < 0)
            {
                //wrong SE
                Game.audiomaster.PlaySE("beep");
            }
            else
            {
                //ポイント取得SEをならす
                Game.audiomaster.PlaySE("select");
            }

            skill_culc();
        }

        /// <summary>
        /// 残りのスキルポイントを返す
        /// </summary>
        /// <returns></returns>
        public int lest_point()
        {
            //今のスキルポイントを計算
            int use = 0;
            for (int i = 0; i < skills.Length; i++)
            {
                if (skills[i].is_mastered)
                {
                    use += skills[i].cost;
                }
            }
            // Negative when mastered costs exceed the current maximum.
            return skill_point_MAX - use;

        }

        /// <summary>
        /// 個別のスキルを取ったかどうかの判断
        /// </summary>
        public void skill_culc()
        {
            //挙動チェック
            for (int i = 0; i < skill_line.Length; i++)
            {
                // Clamps every line into 0 to 3 before the flags are rebuilt.
                if (skill_line[i] > 3)
                {
                    skill_line[i] = 3;
                }
                if (skill_line[i] < 0)
                {
                    skill_line[i] = 0;
                }
            }

            for (int i = 0; i < skills.Length; i++)
            {
                if ((skill_line[i / 3] > i % 3))
                {
                    skills[i].is_mastered = true;
                }
                else
                {
                    skills[i].is_mastered = false;
                }

            }
        }
    }
}
