/*
 * Runs a scripted tutorial as a list of steps. Each step names which hand and tile the player may
 * use, whether the menu (turn end) is open, what to mark or highlight, and what condition moves on
 * to the next step. Tutorial_start builds the steps, places the fighter on tile 45 and resets the
 * skills to a fixed set. judge is then polled to test the current step and advance step_num, while
 * is_allowing and is_allowing_turn_end gate player input. Each advance restarts the scrolling
 * message at 1280 plus the step's message width.
 */
namespace FighterGame
{
    public class tutorial
    {
        /// <summary>
        /// make_steps fills this with 50 entries; step_num indexes it, so step_num must stay below
        /// 50.
        /// </summary>
        public Tutorial_step[] step;
        public int step_num;
        /// <summary>
        /// While false, both is_allowing checks let every action through.
        /// </summary>
        public bool istutorial;
        public tutorial()
        {
            istutorial = false;
        }
        public void Tutorial_start()
        {
            istutorial = true;
            step_num = 0;
            // Game.tile must already be loaded, since make_steps and the lines below read tile
            // positions.
            make_steps();
            Game.fighter.PositionX = Game.tile[45].PositionX;
            Game.fighter.PositionY = Game.tile[45].PositionY;
            Game.scrolling_message_x = 1280+step[0].mes_length;
            for (int i = 0; i < Game.skillmaster.skill_line.Length;i++ )
            {
                Game.skillmaster.Skill_downer(i);
                Game.skillmaster.Skill_downer(i);
                Game.skillmaster.Skill_downer(i);
            }
            Game.skillmaster.skill_culc();
            // The starting points (3), so both raises succeed even before the skill screen set them.
            Game.skillmaster.set_skill_point_max(0);
            Game.skillmaster.Skill_upper(0);
            Game.skillmaster.Skill_upper(2);
            // Skills 0 and 6 are flagged mastered directly, after the two raises, and skill_culc
            // then recounts the fixed tutorial setup.
            Game.skillmaster.skills[0].is_mastered = true;
            Game.skillmaster.skills[6].is_mastered = true;
            Game.skillmaster.skill_culc();
        }
        public void next_step()
        {
            this.step_num++;
            // Message width is 23 per character plus 200, so a 20-character message starts at x =
            // 1280 + 660 = 1940.
            Game.scrolling_message_x = 1280 + step[step_num].mes_length;
        }
        public void judge()
        {
            // The checks run in order, and each reads step[step_num] afresh. After one advance,
            // the later checks test the new step in the same call. Because & does not
            // short-circuit, View_hand is called even when is_card_judge is false.
            if (this.step[this.step_num].is_selecting_tile_judge & this.step[this.step_num].aim_tile == Game.selectingTile)
            {
                next_step();
            }
            // With judge_card 0, this advances once that hand slot reads 0.
            if (this.step[this.step_num].is_card_judge & this.step[this.step_num].judge_card == Game.Player_1.View_hand(this.step[this.step_num].judge_hand_nam))
            {
                next_step();
            }
            // judge_card 1000 is matched by any non-zero value in the slot rather than by one
            // value.
            if (this.step[this.step_num].is_card_judge & this.step[this.step_num].judge_card == 1000 & !(Game.Player_1.View_hand(this.step[this.step_num].judge_hand_nam) ==0))
            {
                next_step();
            }

            // Steps keep judge_turn at -1 unless it is set, so only steps 4, 7, 11, 22, 32 and 34
            // compare against a real turn number.
            if (this.step[this.step_num].judge_turn == Game.turn_num)
            {
                next_step();
            }
            // Runs on every call while the step is current, not just once. Steps 9, 14, 21 and 29
            // pair it with a judge_card equal to change_card.
            if (this.step[this.step_num].os_change_hand)
            {
                Game.Player_1.Add_hand(this.step[this.step_num].change_hand_num, this.step[this.step_num].change_card);
            }
        }
        /// <summary>
        /// Hand and tile must both match the step. A step left at the -1 defaults accepts only hand
        /// -1 and tile -1.
        /// </summary>
        public bool is_allowing(int hand,int tile)
        {
            if (!this.istutorial)
            {
                return true;
            }
            if (this.step[this.step_num].controllable_hand != hand)
            {
                return false;
            }
            if (this.step[this.step_num].contorollable_tile != tile)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Only steps with allow_menu set (4, 7, 11, 22, 32, 34) let the turn end.
        /// </summary>
        public bool is_allowing_turn_end()
        {
            if (!this.istutorial)
            {
                return true;
            }
            if (!this.step[this.step_num].allow_menu)
            {
                return false;
            }
            return true;
        }
        public void make_steps()
        {
            // Every step gets defaults first, so the numbered steps below set only what differs.
            int max = 50;
            step = new Tutorial_step[max];
            for (int i = 0; i < max; i++)
            {
                step[i] = new Tutorial_step();
                step[i].allow_menu = false;
                step[i].change_card = -1;
                step[i].change_hand_num = -1;
                step[i].contorollable_tile = -1;
                step[i].controllable_hand = -1;
                // Marks default to tile 0's position and are drawn only where is_use_mark is set.
                step[i].Mark_X = Game.tile[0].PositionX;
                step[i].Mark_Y = Game.tile[0].PositionY;
                step[i].is_card_judge = false;
                step[i].is_cursor_judge = false;
                step[i].is_draw_rectangle = false;
                step[i].aim_tile = -1;
                step[i].is_selecting_tile_judge = false;
                step[i].is_use_mark = false;
                step[i].judge_card = 0;
                step[i].judge_hand_nam = 0;
                step[i].judge_turn = -1;
                // Step i shows message 300 + i, and its length sets how far off the message starts
                // scrolling.
                step[i].mes_num = 300 + i;
                step[i].mes_length = (MessageTable.Messages(step[i].mes_num).Length * 23) + 200; 
                step[i].os_change_hand = false;
                step[i].rectangle_h = 220;
                step[i].rectangle_w = 120;
                step[i].rectangle_x = 0;
                step[i].rectangle_y = 0;
            }
            // Steps 0 and 1 advance when the selection reaches tile 41 and then tile 49, each with
            // a mark on that tile.
            step[0].is_selecting_tile_judge = true;
            step[0].aim_tile = 41;
            step[0].is_use_mark = true;
            step[0].Mark_X = Game.tile[41].PositionX;
            step[0].Mark_Y = Game.tile[41].PositionY;

            step[1].is_selecting_tile_judge = true;
            step[1].aim_tile = 49;
            step[1].is_use_mark = true;
            step[1].Mark_X = Game.tile[49].PositionX;
            step[1].Mark_Y = Game.tile[49].PositionY;

            // Steps 2, 5, 8, 13, 20 and 28 share one pattern: only hand 0 on tile 49 is allowed,
            // and the step advances once hand slot 0 reads non-zero.
            step[2].judge_card=1000;
            step[2].is_card_judge = true;
            step[2].judge_hand_nam = 0;
            step[2].contorollable_tile = 49;
            step[2].controllable_hand = 0;
            step[2].is_draw_rectangle = true;
            step[2].rectangle_x = 910;
            step[2].rectangle_y = 420;

            // Advances when hand slot 0 reads 0, with only hand 0 on tile 36 allowed. It overrides
            // the default 120x220 rectangle with 300x300 at (100,100).
            step[3].is_card_judge = true;
            step[3].judge_card = 0;
            step[3].judge_hand_nam = 0;
            step[3].controllable_hand = 0;
            step[3].contorollable_tile = 36;
            step[3].is_use_mark = true;
            step[3].Mark_X = Game.tile[36].PositionX;
            step[3].Mark_Y = Game.tile[36].PositionY;
            step[3].is_draw_rectangle = true;
            step[3].rectangle_x = 100;
            step[3].rectangle_y = 100;
            step[3].rectangle_h = 300;
            step[3].rectangle_w = 300;

            // Turn steps open the menu and wait until Game.turn_num equals the given number.
            step[4].allow_menu = true;
            step[4].judge_turn = 3;


            step[5].judge_card = 1000;
            step[5].is_card_judge = true;
            step[5].judge_hand_nam = 0;
            step[5].contorollable_tile = 49;
            step[5].controllable_hand = 0;
            step[5].is_draw_rectangle = true;
            step[5].rectangle_x = 910;
            step[5].rectangle_y = 420;

            step[6].is_card_judge = true;
            step[6].judge_card = 0;
            step[6].judge_hand_nam = 0;
            step[6].controllable_hand = 0;
            step[6].contorollable_tile = 62;
            step[6].is_use_mark = true;
            step[6].Mark_X = Game.tile[62].PositionX;
            step[6].Mark_Y = Game.tile[62].PositionY;

            step[7].allow_menu = true;
            step[7].judge_turn = 5;

            step[8].judge_card = 1000;
            step[8].is_card_judge = true;
            step[8].judge_hand_nam = 0;
            step[8].contorollable_tile = 49;
            step[8].controllable_hand = 0;
            step[8].is_draw_rectangle = true;
            step[8].rectangle_x = 910;
            step[8].rectangle_y = 420;

            // Pushes card 3 into hand 0 on each judge call and advances once that slot reads 3.
            step[9].is_card_judge = true;
            step[9].os_change_hand = true;
            step[9].change_hand_num = 0;
            step[9].change_card = 3;
            step[9].is_card_judge = true;
            step[9].judge_card = 3;
            step[9].judge_hand_nam = 0;

            // Steps 10 and 16 both send the selection to tile 24.
            step[10].is_selecting_tile_judge = true;
            step[10].aim_tile = 24;
            step[10].is_use_mark = true;
            step[10].Mark_X = Game.tile[24].PositionX;
            step[10].Mark_Y = Game.tile[24].PositionY;

            step[11].allow_menu = true;
            step[11].judge_turn = 7;

            // Advances when hand slot 0 reads 0, with only hand 0 on tile 24 allowed.
            step[12].is_card_judge = true;
            step[12].judge_card = 0;
            step[12].judge_hand_nam = 0;
            step[12].controllable_hand = 0;
            step[12].contorollable_tile = 24;
            step[12].is_use_mark = true;
            step[12].Mark_X = Game.tile[24].PositionX;
            step[12].Mark_Y = Game.tile[24].PositionY;
            step[12].is_draw_rectangle = true;
            step[12].rectangle_x = 910;
            step[12].rectangle_y = 420;

            step[13].judge_card = 1000;
            step[13].is_card_judge = true;
            step[13].judge_hand_nam = 0;
            step[13].contorollable_tile = 49;
            step[13].controllable_hand = 0;
            step[13].is_draw_rectangle = true;
            step[13].rectangle_x = 910;
            step[13].rectangle_y = 420;

            step[14].is_card_judge = true;
            step[14].os_change_hand = true;
            step[14].change_hand_num = 0;
            step[14].change_card = 2;
            step[14].is_card_judge = true;
            step[14].judge_card = 2;
            step[14].judge_hand_nam = 0;

            step[15].is_card_judge = true;
            step[15].judge_card = 0;
            step[15].judge_hand_nam = 0;
            step[15].controllable_hand = 0;
            step[15].contorollable_tile = 76;
            step[15].is_use_mark = true;
            step[15].Mark_X = Game.tile[76].PositionX;
            step[15].Mark_Y = Game.tile[76].PositionY;
            step[15].is_draw_rectangle = true;
            step[15].rectangle_x = 910;
            step[15].rectangle_y = 420;

            step[16].is_selecting_tile_judge = true;
            step[16].aim_tile = 24;
            step[16].is_use_mark = true;
            step[16].Mark_X = Game.tile[24].PositionX;
            step[16].Mark_Y = Game.tile[24].PositionY;

            // Steps 17 and 19 switch to hands 1 and 2, on tiles 24 and 76, with highlight
            // rectangles at (1050,280) and (770,340).
            step[17].judge_card = 1000;
            step[17].is_card_judge = true;
            step[17].judge_hand_nam = 1;
            step[17].contorollable_tile = 24;
            step[17].controllable_hand = 1;
            step[17].is_draw_rectangle = true;
            step[17].rectangle_x = 1050;
            step[17].rectangle_y = 280;
            

            step[18].is_selecting_tile_judge = true;
            step[18].aim_tile = 76;
            step[18].is_use_mark = true;
            step[18].Mark_X = Game.tile[76].PositionX;
            step[18].Mark_Y = Game.tile[76].PositionY;

            step[19].judge_card = 1000;
            step[19].is_card_judge = true;
            step[19].judge_hand_nam = 2;
            step[19].contorollable_tile = 76;
            step[19].controllable_hand = 2;
            step[19].is_draw_rectangle = true;
            step[19].rectangle_x = 770;
            step[19].rectangle_y = 340;


            step[20].judge_card = 1000;
            step[20].is_card_judge = true;
            step[20].judge_hand_nam = 0;
            step[20].contorollable_tile = 49;
            step[20].controllable_hand = 0;
            step[20].is_draw_rectangle = true;
            step[20].rectangle_x = 910;
            step[20].rectangle_y = 420;

            step[21].is_card_judge = true;
            step[21].os_change_hand = true;
            step[21].change_hand_num = 0;
            step[21].change_card = 4;
            step[21].is_card_judge = true;
            step[21].judge_card = 4;
            step[21].judge_hand_nam = 0;

            step[22].allow_menu = true;
            step[22].judge_turn = 13;

            // Steps 23 to 26 walk the selection over tiles 51, 45, 39 and 47 in that order.
            step[23].is_selecting_tile_judge = true;
            step[23].aim_tile = 51;
            step[23].is_use_mark = true;
            step[23].Mark_X = Game.tile[51].PositionX;
            step[23].Mark_Y = Game.tile[51].PositionY;

            step[24].is_selecting_tile_judge = true;
            step[24].aim_tile = 45;
            step[24].is_use_mark = true;
            step[24].Mark_X = Game.tile[45].PositionX;
            step[24].Mark_Y = Game.tile[45].PositionY;

            step[25].is_selecting_tile_judge = true;
            step[25].aim_tile = 39;
            step[25].is_use_mark = true;
            step[25].Mark_X = Game.tile[39].PositionX;
            step[25].Mark_Y = Game.tile[39].PositionY;

            step[26].is_selecting_tile_judge = true;
            step[26].aim_tile = 47;
            step[26].is_use_mark = true;
            step[26].Mark_X = Game.tile[47].PositionX;
            step[26].Mark_Y = Game.tile[47].PositionY;

            step[27].is_card_judge = true;
            step[27].judge_card = 0;
            step[27].judge_hand_nam = 0;
            step[27].controllable_hand = 0;
            step[27].contorollable_tile = 47;
            step[27].is_use_mark = true;
            step[27].Mark_X = Game.tile[47].PositionX;
            step[27].Mark_Y = Game.tile[47].PositionY;
            step[27].is_draw_rectangle = true;
            step[27].rectangle_x = 910;
            step[27].rectangle_y = 420;

            step[28].judge_card = 1000;
            step[28].is_card_judge = true;
            step[28].judge_hand_nam = 0;
            step[28].contorollable_tile = 49;
            step[28].controllable_hand = 0;
            step[28].is_draw_rectangle = true;
            step[28].rectangle_x = 910;
            step[28].rectangle_y = 420;

            step[29].is_card_judge = true;
            step[29].os_change_hand = true;
            step[29].change_hand_num = 0;
            step[29].change_card = 4;
            step[29].is_card_judge = true;
            step[29].judge_card = 4;
            step[29].judge_hand_nam = 0;

            step[30].is_card_judge = true;
            step[30].judge_card = 0;
            step[30].judge_hand_nam = 0;
            step[30].controllable_hand = 0;
            step[30].contorollable_tile = 45;
            step[30].is_use_mark = true;
            step[30].Mark_X = Game.tile[45].PositionX;
            step[30].Mark_Y = Game.tile[45].PositionY;
            step[30].is_draw_rectangle = true;
            step[30].rectangle_x = 910;
            step[30].rectangle_y = 420;

            // Like step 30 but for hand slot 2, which must read 0 before the tutorial moves on.
            step[31].is_card_judge = true;
            step[31].judge_card = 0;
            step[31].judge_hand_nam = 2;
            step[31].controllable_hand = 2;
            step[31].contorollable_tile = 45;
            step[31].is_use_mark = true;
            step[31].Mark_X = Game.tile[45].PositionX;
            step[31].Mark_Y = Game.tile[45].PositionY;
            step[31].is_draw_rectangle = true;
            step[31].rectangle_x = 770;
            step[31].rectangle_y = 340;

            step[32].allow_menu = true;
            step[32].judge_turn = 19;

            // Hand 1 on tile 47; the step advances once hand slot 1 reads 0.
            step[33].is_card_judge = true;
            step[33].judge_card = 0;
            step[33].judge_hand_nam = 1;
            step[33].controllable_hand = 1;
            step[33].contorollable_tile = 47;
            step[33].is_use_mark = true;
            step[33].Mark_X = Game.tile[47].PositionX;
            step[33].Mark_Y = Game.tile[47].PositionY;
            step[33].is_draw_rectangle = true;
            step[33].rectangle_x = 1050;
            step[33].rectangle_y = 280;

            step[34].allow_menu = true;
            step[34].judge_turn = 21;

            // Step 35 sets no tile or card check and keeps judge_turn at -1, so it has no
            // condition of its own to advance. Steps 36 to 49 stay at the defaults.
            step[35].is_draw_rectangle = true;
            step[35].rectangle_x = 910;
            step[35].rectangle_y = 170;
        }
    }
}
