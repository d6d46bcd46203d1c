/*
 * Picks the enemy's move as two numbers: a tile index into Game.tilestate and an action code.
 * AI_num selects one of five strategies. Tile_for_action and Enemy_action each dispatch on it to a
 * numbered variant that walks a fixed priority list of board checks and returns at the first
 * match. Action variants 2 to 4 repeat their tile variant's check order branch for branch, and
 * variant 1 largely does, so an action only answers its tile when both read the same board state.
 * Variants 1 and 4 also share failure_flag, which the tile side sets and the action side reads, so
 * Tile_for_action has to run before Enemy_action in each turn.
 */
namespace FighterGame
{
    public class EnemyAI
    {
        /// <summary>
        /// Current strategy, kept between 0 and AI_num_Max by the two cycling methods; both
        /// dispatchers handle 0 to 4 and send any other value to variant 1.
        /// </summary>
        public static int AI_num = 0;
        /// <summary>
        /// Wrap-around bound for ChangeAInum_Next and ChangeAInum_Forward; raising it above 4 lets
        /// AI_num reach values that both dispatchers treat as variant 1.
        /// </summary>
        public static int AI_num_Max = 4;
        public static int AI_num_trial_Max = 3;
        /// <summary>
        /// Cleared at the start of Tile_for_action1 and Tile_for_action4 and set only when their
        /// random branch finds a tile; read by Enemy_action1 and Enemy_action4. Other variants
        /// leave it alone, but since variants 1 and 4 clear it first, a stale value cannot reach
        /// their action side as long as the tile side runs first.
        /// </summary>
        public static bool failure_flag=false;

        /// <summary>
        /// AI_numを次に送る
        /// </summary>
        public static void ChangeAInum_Next()
        {
            // Cycles forward: with AI_num_Max 4, a value of 4 becomes 5 and wraps to 0.
            AI_num++;
            if (AI_num > AI_num_Max) {
                AI_num = 0;
            }
        }
        /// <summary>
        /// AI_numを戻す
        /// </summary>
        public static void ChangeAInum_Forward()
        {
            // Cycles backward: 0 becomes -1 and wraps to AI_num_Max, so this undoes
            // ChangeAInum_Next.
            AI_num--;
            if (AI_num <0)
            {
                AI_num = AI_num_Max;
            }
        }
        /// <summary>
        /// 敵行動のAIが使用するスイッチ
        /// </summary>
        public static int Tile_for_action()
        {
            // Each value from 0 to 4 has its own variant.
            if (AI_num == 0)
            {
                return Tile_for_action0();
            } 
            if (AI_num==1)
            {
                return Tile_for_action1();
            }else if (AI_num == 2)
            {
                return Tile_for_action2();
            }else if (AI_num == 3)
            {
                return Tile_for_action3();
            }else if (AI_num == 4)
            {
                return Tile_for_action4();
            }
            // Fallback for any AI_num outside 0 to 4.
            return Tile_for_action1();
        }

        /// <summary>
        /// 敵行動のAI_0
        /// </summary>
        public static int Tile_for_action0()
        {
            // The first tile in the order 27, 66, 53, 40, 14 whose Paneltype is 0 wins. This list
            // has no mirrored action variant, because Enemy_action answers 4 for AI_num 0 whatever
            // tile is picked.
            if (Game.tilestate[27].Paneltype == 0)
            {
                return 27;
            }
            if (Game.tilestate[66].Paneltype == 0)
            {
                return 66;
            }
            if (Game.tilestate[53].Paneltype == 0)
            {
                return 53;
            }
            if (Game.tilestate[40].Paneltype == 0)
            {
                return 40;
            }
            if (Game.tilestate[14].Paneltype == 0)
            {
                return 14;
            }
            // Amounts to: Faction is neither 2 nor 4, or Damage is nonzero. Example: Faction 2
            // with Damage 0 fails both halves and moves on to tile 44; Faction 3 passes whatever
            // its Damage.
            if ((Game.tilestate[43].Faction != 2 && Game.tilestate[43].Faction != 4) || ((Game.tilestate[43].Faction == 2 || Game.tilestate[43].Faction == 4) && Game.tilestate[43].Damage != 0))
            {
                return 43;
            }
            // The odd tiles 43, 45 and 47 use the faction-or-damage test, and the even tiles
            // between them need Paneltype 0 and Faction 2. Interleaving them gives the order 43 to
            // 48.
            if (Game.tilestate[44].Paneltype == 0 && Game.tilestate[44].Faction == 2)
            {
                return 44;
            }
            if ((Game.tilestate[45].Faction != 2 && Game.tilestate[45].Faction != 4) || ((Game.tilestate[45].Faction == 2 || Game.tilestate[45].Faction == 4) && Game.tilestate[45].Damage != 0))
            {
                return 45;
            }
            if (Game.tilestate[46].Paneltype == 0 && Game.tilestate[46].Faction == 2)
            {
                return 46;
            }
            if ((Game.tilestate[47].Faction != 2 && Game.tilestate[47].Faction != 4) || ((Game.tilestate[47].Faction == 2 || Game.tilestate[47].Faction == 4) && Game.tilestate[47].Damage != 0))
            {
                return 47;
            }
            if (Game.tilestate[48].Paneltype == 0 && Game.tilestate[48].Faction == 2)
            {
                return 48;
            }
            // Returned without any check when nothing above matched.
            return 49;
        }

        public static int Tile_for_action1()
        {
            // Cleared first so that a flag left from an earlier turn cannot reach Enemy_action1.
            failure_flag = false;
                // Random branch: when the roll is above 8, the first tile among 40, 42, 28, 54,
                // 29, 55, 44 and 46 with Faction 2 and Paneltype 0 is returned with the flag set,
                // and Enemy_action1 then answers 4 at once.
                if (randomize.Rand(12) > 8)
                {
                    failure_flag = true;
                    if (Game.tilestate[40].Faction == 2 && Game.tilestate[40].Paneltype == 0)
                    {
                        return 40;
                    }
                    if (Game.tilestate[42].Faction == 2 && Game.tilestate[42].Paneltype == 0)
                    {
                        return 42;
                    }
                    if (Game.tilestate[28].Faction == 2 && Game.tilestate[28].Paneltype == 0)
                    {
                        return 28;
                    }
                    if (Game.tilestate[54].Faction == 2 && Game.tilestate[54].Paneltype == 0)
                    {
                        return 54;
                    }
                    if (Game.tilestate[29].Faction == 2 && Game.tilestate[29].Paneltype == 0)
                    {
                        return 29;
                    }
                    if (Game.tilestate[55].Faction == 2 && Game.tilestate[55].Paneltype == 0)
                    {
                        return 55;
                    }
                    if (Game.tilestate[44].Faction == 2 && Game.tilestate[44].Paneltype == 0)
                    {
                        return 44;
                    }
                    if (Game.tilestate[46].Faction == 2 && Game.tilestate[46].Paneltype == 0)
                    {
                        return 46;
                    }
                    // No candidate matched, so the flag is cleared again and the ordinary list
                    // below decides, as if the roll had been 8 or lower.
                    failure_flag = false;
                }

                if (Game.tilestate[27].Paneltype == 0)
                {
                    return 27;
                }
                if (Game.tilestate[53].Paneltype == 0)
                {
                    return 53;
                }
                // Unlike the Paneltype 0 checks, tiles 66 and 14 keep being chosen until they
                // reach one specific Paneltype (3 and 2). Enemy_action1 answers these cases with
                // actions 3 and 2.
                if (Game.tilestate[66].Paneltype != 3)
                {
                    return 66;
                }
                if (Game.tilestate[14].Paneltype != 2)
                {
                    return 14;
                }
                if (Game.tilestate[40].Paneltype == 0)
                {
                    return 40;
                }
                // For 43, 45, 47 and 49, each pair of checks returns the tile if its Faction is
                // neither 2 nor 4 or, when it is one of them, if its Paneltype is 0. Only when all
                // four tiles fail does the method fall through to 27.
                if (Game.tilestate[43].Faction != 2 && Game.tilestate[43].Faction != 4)
                {
                    return 43;
                }
                if (Game.tilestate[43].Paneltype == 0)
                {
                    return 43;
                }
                if (Game.tilestate[45].Faction != 2 && Game.tilestate[45].Faction != 4)
                {
                    return 45;
                }
                if (Game.tilestate[45].Paneltype == 0)
                {
                    return 45;
                }
                if (Game.tilestate[47].Faction != 2 && Game.tilestate[47].Faction != 4)
                {
                    return 47;
                }
                if (Game.tilestate[47].Paneltype == 0)
                {
                    return 47;
                }
                if (Game.tilestate[49].Faction != 2 && Game.tilestate[49].Faction != 4)
                {
                    return 49;
                }
                if (Game.tilestate[49].Paneltype == 0)
                {
                    return 49;
                }
            // Default when nothing matched; by this point tile 27 has a nonzero Paneltype, because
            // the first ordinary check would otherwise have returned it.
            return 27;
        }

        public static int Tile_for_action2()
        {
            // Fixed order: 27, 53, 40 and 43 at Paneltype 0, then 42 at Paneltype 0 with Faction
            // 2, then 66 and 14 at Paneltype 0. Enemy_action2 walks the same order.
            if (Game.tilestate[27].Paneltype == 0)
            {
                return 27;
            }
            if (Game.tilestate[53].Paneltype == 0)
            {
                return 53;
            }
            if (Game.tilestate[40].Paneltype == 0)
            {
                return 40;
            }
            if (Game.tilestate[43].Paneltype == 0)
            {
                return 43;
            }
            if (Game.tilestate[42].Paneltype == 0 && Game.tilestate[42].Faction == 2)
            {
                return 42;
            }
            if (Game.tilestate[66].Paneltype == 0)
            {
                return 66; 
            }
            if (Game.tilestate[14].Paneltype == 0)
            {
                return 14;
            }
            // Tile 66 comes up twice: at Paneltype 0 before 14, and here for any other Paneltype
            // except 6, so it keeps being chosen until it reaches 6. Enemy_action2 answers these
            // two cases with 2 and 6.
            if ( Game.tilestate[66].Paneltype != 6)
            {
                return 66;
            }
            if (Game.tilestate[29].Paneltype == 0 && Game.tilestate[29].Faction == 2)
            {
                return 29;
            }
            if (Game.tilestate[55].Paneltype == 0 && Game.tilestate[55].Faction == 2)
            {
                return 55;
            }
            if (Game.tilestate[28].Paneltype == 0 && Game.tilestate[28].Faction == 2)
            {
                return 28;
            }
            // Tile 43 is picked while its Faction is 4 or 0 and its Paneltype is not 6, or
            // whenever its Faction is 3.
            if ((Game.tilestate[43].Faction == 4 || Game.tilestate[43].Faction == 0) && Game.tilestate[43].Paneltype != 6)
            {
                return 43;
            }
            if (Game.tilestate[43].Faction == 3)
            {
                return 43;
            }
            // Both Ritual_lv checks return 49. The isProtected split matters only to
            // Enemy_action2, which answers 104 here and 103 below, so both methods must keep these
            // two checks in this order.
            if (Game.Player_2.Ritual_lv() > 2 && Game.tilestate[49].isProtected)
            {
                return 49;
            }
            if (Game.Player_2.Ritual_lv() > 2)
            {
                return 49;
            }
            // Fallback when Ritual_lv is 2 or less and no tile check matched.
            return 40;
        }

        public static int Tile_for_action3()
        {
            // Same opening as variant 2 but with 14 checked before 66; Enemy_action3 answers 3 for
            // both of these.
            if (Game.tilestate[27].Paneltype == 0)
            {
                return 27;
            }
            if (Game.tilestate[53].Paneltype == 0)
            {
                return 53;
            }
            if (Game.tilestate[14].Paneltype == 0)
            {
                return 14;
            }
            if (Game.tilestate[66].Paneltype == 0)
            {
                return 66;
            }
            if (Game.tilestate[45].Paneltype == 0 && Game.tilestate[45].Faction == 0)
            {
                return 45;
            }
            // Tile 45 is returned through several branches (Faction 0 with Paneltype 0, Faction 2
            // or 4 with no Enemy_tactics, and any Faction 3). They differ only in the action
            // Enemy_action3 pairs with them.
            if ((Game.tilestate[45].Faction == 2 || Game.tilestate[45].Faction == 4) && Game.tilestate[45].Enemy_tactics == 0)
            {
                return 45;
            }
            // Breaks into the run of tile-45 checks: a Faction 2 tile 43 whose Paneltype is not 3
            // is taken before a Faction 3 tile 45.
            if (Game.tilestate[43].Paneltype != 3 && Game.tilestate[43].Faction == 2)
            {
                return 43;
            }
            if (Game.tilestate[45].Faction == 3 && Game.tilestate[45].Enemy_tactics == 0)
            {
                return 45;
            }
            if (Game.tilestate[45].Faction == 3)
            {
                return 45;
            }
            // The four Faction 3 branches for tile 47 all return 47 and run from most to least
            // specific; Enemy_action3 maps them to 205, 204, 201 and 4. Example: Enemy_tactics 0,
            // Tactics_lv 3 and Player_tactics 202 hit the first branch.
            if (Game.tilestate[47].Faction == 3 && Game.tilestate[47].Enemy_tactics == 0 && Game.Player_2.Tactics_lv() > 2
                && (Game.tilestate[47].Player_tactics == 202 || Game.tilestate[47].Player_tactics==205))
            {
                return 47;
            }
            if (Game.tilestate[47].Faction == 3 && Game.tilestate[47].Enemy_tactics == 0 && Game.Player_2.Tactics_lv() > 2)
            {
                return 47;
            }
            if (Game.tilestate[47].Faction == 3 && Game.tilestate[47].Enemy_tactics == 0)
            {
                return 47;
            }
            if (Game.tilestate[47].Faction == 3)
            {
                return 47;
            }
            // A Faction 0 tile 47 is always taken. A Faction 4 tile 47 is taken only while
            // Tactics_lv is above 2 and its Enemy_tactics is not 205. A Faction 2 tile 47 passes
            // on to 49.
            if (Game.tilestate[47].Faction == 0)
            {
                return 47;
            }
            if (Game.tilestate[47].Faction == 4 && Game.tilestate[47].Enemy_tactics != 205 && Game.Player_2.Tactics_lv() > 2)
            {
                return 47;
            }
            // Tile 49 repeats the first, second and fourth tile-47 branches, so a Faction 3 tile
            // 49 is always taken here.
            if (Game.tilestate[49].Faction == 3 && Game.tilestate[49].Enemy_tactics == 0 && Game.Player_2.Tactics_lv() > 2
                  && (Game.tilestate[49].Player_tactics == 202 || Game.tilestate[49].Player_tactics == 205))
            {
                return 49;
            }
            if (Game.tilestate[49].Faction == 3 && Game.tilestate[49].Enemy_tactics == 0 && Game.Player_2.Tactics_lv() > 2)
            {
                return 49;
            }
            if (Game.tilestate[49].Faction == 3)
            {
                return 49;
            }
            if (Game.tilestate[40].Paneltype == 0)
            {
                return 40;
            }
            // Tests tile 43's Faction together with tile 41's Enemy_tactics and returns 41;
            // Enemy_action3 pairs the same test with 202.
            if (Game.tilestate[43].Faction == 3 && Game.tilestate[41].Enemy_tactics == 0)
            {
                return 41;
            }
            if (Game.tilestate[43].Faction == 3 && Game.tilestate[43].Enemy_tactics == 0)
            {
                return 43;
            }
            if (Game.tilestate[43].Faction == 3 )
            {
                return 43;
            }
            return 40;
        }

        public static int Tile_for_action4()
        {
            // Same random branch and candidate list as Tile_for_action1, but Enemy_action4 answers
            // a set flag with 301 instead of 4.
            failure_flag = false;
            if (randomize.Rand(12) > 8)
            {
                failure_flag = true;
                if (Game.tilestate[40].Faction == 2 && Game.tilestate[40].Paneltype == 0)
                {
                    return 40;
                }
                if (Game.tilestate[42].Faction == 2 && Game.tilestate[42].Paneltype == 0)
                {
                    return 42;
                }
                if (Game.tilestate[28].Faction == 2 && Game.tilestate[28].Paneltype == 0)
                {
                    return 28;
                }
                if (Game.tilestate[54].Faction == 2 && Game.tilestate[54].Paneltype == 0)
                {
                    return 54;
                }
                if (Game.tilestate[29].Faction == 2 && Game.tilestate[29].Paneltype == 0)
                {
                    return 29;
                }
                if (Game.tilestate[55].Faction == 2 && Game.tilestate[55].Paneltype == 0)
                {
                    return 55;
                }
                if (Game.tilestate[44].Faction == 2 && Game.tilestate[44].Paneltype == 0)
                {
                    return 44;
                }
                if (Game.tilestate[46].Faction == 2 && Game.tilestate[46].Paneltype == 0)
                {
                    return 46;
                }
                failure_flag = false;
            }
            // Before any board priority, tile 41 is chosen while Player_2 has any tactics level
            // and 41 has no Enemy_tactics, or any ritual level and 41 has Damage. Enemy_action4
            // pairs these two cases with 202 and 102.
            if (Game.Player_2.Tactics_lv() > 0 && Game.tilestate[41].Enemy_tactics == 0)
            {
                return 41;
            }
            if(Game.Player_2.Ritual_lv() > 0 && Game.tilestate[41].Damage != 0)
            {
                return 41;
            }
            if (Game.tilestate[27].Paneltype == 0)
            {
                return 27;
            }
            if (Game.tilestate[53].Paneltype == 0)
            {
                return 53;
            }
            if (Game.tilestate[66].Paneltype != 3)
            {
                return 66;
            }
            if (Game.tilestate[14].Paneltype != 2)
            {
                return 14;
            }
            if (Game.tilestate[40].Paneltype == 0)
            {
                return 40;
            }
            if ((Game.tilestate[43].Faction != 2 && Game.tilestate[43].Faction != 4) || ((Game.tilestate[43].Faction == 2 || Game.tilestate[43].Faction == 4) && Game.tilestate[43].Damage != 0))
            {
                return 43;
            }
            // For a tile 45 with Faction 2 or 4, the next checks pick it while a Faction 4 tile
            // lacks Enemy_tactics or protection, or while it has Damage. A Faction 2 tile without
            // Damage passes on to 44.
            if (Game.tilestate[45].Faction != 2 && Game.tilestate[45].Faction != 4)
            {
                return 45;
            }
            if (Game.tilestate[45].Faction == 4 && Game.tilestate[45].Enemy_tactics == 0)
            {
                return 45;
            }
            if (Game.tilestate[45].Faction == 4 && !Game.tilestate[45].isProtected)
            {
                return 45;
            }
            if ((Game.tilestate[45].Faction == 2 || Game.tilestate[45].Faction == 4) && Game.tilestate[45].Damage != 0)
            {
                return 45;
            }
            if (Game.tilestate[44].Paneltype == 0 && Game.tilestate[44].Faction ==2)
            {
                return 44;
            }
            if (Game.tilestate[31].Paneltype == 0 && Game.tilestate[31].Faction == 2)
            {
                return 31;
            }
            if (Game.tilestate[57].Paneltype == 0 && Game.tilestate[57].Faction == 2)
            {
                return 57;
            }
            // Given the check on tile 43 above, tile 43 here has Faction 2 or 4 and Damage 0. A
            // Faction 4 tile 43 is taken while it lacks Enemy_tactics or protection.
            if (Game.tilestate[43].Faction == 4 && Game.tilestate[43].Enemy_tactics == 0)
            {
                return 43;
            }
            if (Game.tilestate[43].Faction == 4 && !Game.tilestate[43].isProtected)
            {
                return 43;
            }
            if ((Game.tilestate[43].Faction == 2 || Game.tilestate[43].Faction == 4) && Game.tilestate[43].Damage != 0)
            {
                return 43;
            }
            if (Game.tilestate[42].Paneltype == 0 && Game.tilestate[42].Faction == 2)
            {
                return 42;
            }
            if (Game.tilestate[29].Paneltype == 0 && Game.tilestate[29].Faction == 2)
            {
                return 29;
            }
            if (Game.tilestate[55].Paneltype == 0 && Game.tilestate[55].Faction == 2)
            {
                return 55;
            }
            if (Game.tilestate[41].Faction == 4 && Game.tilestate[41].Enemy_tactics == 0)
            {
                return 41;
            }
            // Tiles 47 and 49 are taken whenever their Faction is not 4. The Enemy_tactics split
            // only changes Enemy_action4's answer, 201 rather than 4.
            if (Game.tilestate[47].Faction != 4 && Game.tilestate[47].Enemy_tactics == 0)
            {
                return 47;
            }
            if (Game.tilestate[47].Faction != 4)
            {
                return 47;
            }
            if (Game.tilestate[49].Faction != 4 && Game.tilestate[49].Enemy_tactics == 0)
            {
                return 49;
            }
            if (Game.tilestate[49].Faction != 4)
            {
                return 49;
            }
            // Reached when both 47 and 49 have Faction 4.
            return 49;
        }
        /// <summary>
        /// 敵行動のAI
        /// </summary>
        public static int Enemy_action()
        {
            // AI_num 0 answers 4 without reading the board, so it goes with any tile
            // Tile_for_action0 picks.
            if (AI_num == 0)
            {
                return 4;
            }
            if (AI_num == 1)
            {
                return Enemy_action1();
            }
            else if (AI_num == 2)
            {
                return Enemy_action2();
            }
            else if (AI_num == 3)
            {
                return Enemy_action3();
            }
            else if (AI_num == 4)
            {
                return Enemy_action4();
            }
            // An out-of-range AI_num falls to variant 1 here as well, matching Tile_for_action.
            return Enemy_action1();
        }

        /// <summary>
        /// 敵行動のAI_1
        /// </summary>
        public static int Enemy_action1()
        {
            // Set by Tile_for_action1 earlier in this turn when its random branch picked a tile;
            // action 4 goes with that tile.
            if (failure_flag)
            {
                return 4;
            }

            if (Game.tilestate[27].Paneltype == 0)
            {
                return 4;
            }
            if (Game.tilestate[53].Paneltype == 0)
            {
                return 4;
            }
            // Tile 66 not yet at Paneltype 3 and tile 14 not yet at 2 answer 3 and 2, the same
            // cases in which Tile_for_action1 picks those tiles.
            if (Game.tilestate[66].Paneltype != 3)
            {
                return 3;
            }
            if (Game.tilestate[14].Paneltype != 2)
            {
                return 2;
            }
            if (Game.tilestate[40].Paneltype == 0)
            {
                return 4;
            }
            if (((Game.tilestate[43].Faction != 2 && Game.tilestate[43].Faction != 4)) && Game.tilestate[43].Paneltype == 0)
            {
                return 4;
            }
            // For a tile whose Faction is neither 2 nor 4, the choice runs: 4 if Paneltype is 0;
            // 101 if unprotected, undamaged and Ritual_lv is above 0; 201 if damaged with no
            // Enemy_tactics and Tactics_lv above 0; otherwise 4. Example: Faction 3, Paneltype 1,
            // Damage 2, Enemy_tactics 0 and Tactics_lv 1 give 201.
            if ((Game.tilestate[43].Faction != 2 && Game.tilestate[43].Faction != 4) && Game.tilestate[43].isProtected == false &&
                Game.tilestate[43].Damage == 0 && Game.Player_2.Ritual_lv() > 0)
            {
                return 101;
            }
            if ((Game.tilestate[43].Faction != 2 && Game.tilestate[43].Faction != 4) && Game.tilestate[43].Damage != 0 &&
                Game.tilestate[43].Enemy_tactics == 0 && Game.Player_2.Tactics_lv() > 0)
            {
                return 201;
            }
            // Every tile-43 case with a Faction other than 2 or 4 has returned by here, so the
            // later checks see a tile 43 with Faction 2 or 4.
            if ((Game.tilestate[43].Faction != 2 && Game.tilestate[43].Faction != 4))
            {
                return 4;
            }
            if (Game.tilestate[43].Paneltype == 0)
            {
                return 4;
            }
            // Tiles 45 and 47 repeat the same five-step pattern used for 43.
            if (((Game.tilestate[45].Faction != 2 && Game.tilestate[45].Faction != 4)) && Game.tilestate[45].Paneltype == 0)
            {
                return 4;
            }
            if ((Game.tilestate[45].Faction != 2 && Game.tilestate[45].Faction != 4) && Game.tilestate[45].Damage == 0 &&
                Game.tilestate[45].isProtected == false && Game.Player_2.Ritual_lv() > 0)
            {
                return 101;
            }
            if ((Game.tilestate[45].Faction != 2 && Game.tilestate[45].Faction != 4) && Game.tilestate[45].Damage != 0 &&
                Game.tilestate[45].Enemy_tactics == 0 && Game.Player_2.Tactics_lv() > 0)
            {
                return 201;
            }
            if ((Game.tilestate[45].Faction != 2 && Game.tilestate[45].Faction != 4))
            {
                return 4;
            }
            if (Game.tilestate[45].Paneltype == 0)
            {
                return 4;
            }
            if (((Game.tilestate[47].Faction != 2 && Game.tilestate[47].Faction != 4)) && Game.tilestate[47].Paneltype == 0)
            {
                return 4;
            }
            if ((Game.tilestate[47].Faction != 2 && Game.tilestate[47].Faction != 4) && Game.tilestate[47].Damage == 0 &&
                Game.tilestate[47].isProtected == false && Game.Player_2.Ritual_lv() > 0)
            {
                return 101;
            }
            if ((Game.tilestate[47].Faction != 2 && Game.tilestate[47].Faction != 4) && Game.tilestate[47].Damage != 0 &&
                Game.tilestate[47].Enemy_tactics == 0 && Game.Player_2.Tactics_lv() > 0)
            {
                return 201;
            }
            if ((Game.tilestate[47].Faction != 2 && Game.tilestate[47].Faction != 4))
            {
                return 4;
            }
            if (Game.tilestate[47].Paneltype == 0)
            {
                return 4;
            }
            // Tile 49 keeps the ritual and tactics cases, but every other path from here answers
            // 4.
            if ((Game.tilestate[49].Faction != 2 && Game.tilestate[49].Faction != 4) && Game.tilestate[49].Damage == 0 &&
                Game.tilestate[49].isProtected == false && Game.Player_2.Ritual_lv() > 0)
            {
                return 101;
            }
            if ((Game.tilestate[49].Faction != 2 && Game.tilestate[49].Faction != 4) && Game.tilestate[49].Damage != 0 &&
                Game.tilestate[49].Enemy_tactics == 0 && Game.Player_2.Tactics_lv() > 0)
            {
                return 201;
            }
            if ((Game.tilestate[49].Faction != 2 && Game.tilestate[49].Faction != 4) && Game.tilestate[49].Damage != 0)
            {
                return 4;
            }
            if (Game.tilestate[49].Paneltype == 0)
            {
                return 4;
            }
            return 4;
        }

        public static int Enemy_action2()
        {
            // Each branch here matches the one in the same position in Tile_for_action2. The
            // Paneltype 0 and Faction 2 tile cases answer 4, and tiles 66 and 14 at Paneltype 0
            // answer 2.
            if (Game.tilestate[27].Paneltype == 0)
            {
                return 4;
            }
            if (Game.tilestate[53].Paneltype == 0)
            {
                return 4;
            }
            if (Game.tilestate[40].Paneltype == 0)
            {
                return 4;
            }
            if (Game.tilestate[43].Paneltype == 0)
            {
                return 4;
            }
            if (Game.tilestate[42].Paneltype == 0 && Game.tilestate[42].Faction == 2)
            {
                return 4;
            }
            if (Game.tilestate[66].Paneltype == 0)
            {
                return 2;
            }
            if (Game.tilestate[14].Paneltype == 0)
            {
                return 2;
            }
            // Tile 66 not yet at Paneltype 6 answers 6, and so does a tile 43 with Faction 4 or 0
            // that is not yet at 6.
            if (Game.tilestate[66].Paneltype != 6)
            {
                return 6;
            }
            if (Game.tilestate[29].Paneltype == 0 && Game.tilestate[29].Faction == 2)
            {
                return 4;
            }
            if (Game.tilestate[55].Paneltype == 0 && Game.tilestate[55].Faction == 2)
            {
                return 4;
            }
            if (Game.tilestate[28].Paneltype == 0 && Game.tilestate[28].Faction == 2)
            {
                return 4;
            }
            if ((Game.tilestate[43].Faction == 4 ||  Game.tilestate[43].Faction == 0) && Game.tilestate[43].Paneltype != 6)
            {
                return 6;
            }
            // A Faction 3 tile 43 gets 101. With Ritual_lv above 2, tile 49 gets 104 when
            // protected and 103 otherwise.
            if (Game.tilestate[43].Faction == 3)
            {
                return 101;
            }
            if (Game.Player_2.Ritual_lv() > 2 && Game.tilestate[49].isProtected)
            {
                return 104;
            }
            if (Game.Player_2.Ritual_lv() > 2)
            {
                return 103;
            }
            // Fallback paired with Tile_for_action2's fallback tile 40.
            return 4;
        }

        public static int Enemy_action3()
        {
            // Each branch matches the one in the same position in Tile_for_action3.
            if (Game.tilestate[27].Paneltype == 0)
            {
                return 4;
            }
            if (Game.tilestate[53].Paneltype == 0)
            {
                return 4;
            }
            if (Game.tilestate[14].Paneltype == 0)
            {
                return 3;
            }
            if (Game.tilestate[66].Paneltype == 0)
            {
                return 3;
            }
            if (Game.tilestate[45].Paneltype == 0 && Game.tilestate[45].Faction == 0)
            {
                return 4;
            }
            // A tile 45 with Faction 2 or 4 and no Enemy_tactics answers 200.
            if ((Game.tilestate[45].Faction == 2 || Game.tilestate[45].Faction == 4) && Game.tilestate[45].Enemy_tactics == 0 )
            {
                return 200;
            }
            if (Game.tilestate[43].Paneltype != 3 && Game.tilestate[43].Faction == 2)
            {
                return 3;
            }
            if (Game.tilestate[45].Faction == 3 && Game.tilestate[45].Enemy_tactics == 0)
            {
                return 201;
            }
            if (Game.tilestate[45].Faction == 3)
            {
                return 4;
            }
            // Most specific first: with Tactics_lv above 2, a Faction 3 tile 47 without
            // Enemy_tactics answers 205 when its Player_tactics is 202 or 205, and 204 otherwise;
            // below that level it answers 201.
            if (Game.tilestate[47].Faction == 3 && Game.tilestate[47].Enemy_tactics == 0 && Game.Player_2.Tactics_lv() > 2
                && (Game.tilestate[47].Player_tactics == 202 || Game.tilestate[47].Player_tactics == 205))
            {
                return 205;
            }
            if (Game.tilestate[47].Faction == 3 && Game.tilestate[47].Enemy_tactics == 0 && Game.Player_2.Tactics_lv() > 2)
            {
                return 204;
            }
            if (Game.tilestate[47].Faction == 3 && Game.tilestate[47].Enemy_tactics == 0)
            {
                return 201;
            }
            if (Game.tilestate[47].Faction == 3)
            {
                return 4;
            }
            if (Game.tilestate[47].Faction == 0)
            {
                return 4;
            }
            // A Faction 4 tile 47 answers 205 while its Enemy_tactics is not already 205 and
            // Tactics_lv is above 2.
            if (Game.tilestate[47].Faction == 4 && Game.tilestate[47].Enemy_tactics != 205 && Game.Player_2.Tactics_lv() > 2)
            {
                return 205;
            }
            if (Game.tilestate[49].Faction == 3 && Game.tilestate[49].Enemy_tactics == 0 && Game.Player_2.Tactics_lv() > 2
                && (Game.tilestate[49].Player_tactics == 202 || Game.tilestate[49].Player_tactics == 205))
            {
                return 205;
            }
            if (Game.tilestate[49].Faction == 3 && Game.tilestate[49].Enemy_tactics == 0 && Game.Player_2.Tactics_lv() > 2)
            {
                return 204;
            }
            if (Game.tilestate[49].Faction == 3)
            {
                return 4;
            }
            if (Game.tilestate[40].Paneltype == 0)
            {
                return 4;
            }
            // Counterpart of the tile-41 branch in Tile_for_action3; it answers 202.
            if (Game.tilestate[43].Faction == 3 && Game.tilestate[41].Enemy_tactics == 0)
            {
                return 202;
            }
            if (Game.tilestate[43].Faction == 3 && Game.tilestate[43].Enemy_tactics == 0)
            {
                return 201;
            }
            if (Game.tilestate[43].Faction == 3)
            {
                return 4;
            }
            // The fallback's ordinary action 4, for Tile_for_action3's fallback tile 40.
            return 4;
        }

        public static int Enemy_action4()
        {
            // The random branch of Tile_for_action4 picked a tile this turn, so the answer is 301.
            if(failure_flag)
            {
                return 301;
            }

            // Same order as Tile_for_action4's two tile-41 checks: 202 for the tactics case and
            // 102 for the ritual case.
            if (Game.Player_2.Tactics_lv() > 0 && Game.tilestate[41].Enemy_tactics == 0)
            {
                return 202;
            }

            if (Game.Player_2.Ritual_lv() > 0 && Game.tilestate[41].Damage != 0)
            {
                return 102;
            }

            if (Game.tilestate[27].Paneltype == 0)
            {
                return 4;
            }
            if (Game.tilestate[53].Paneltype == 0)
            {
                return 4;
            }
            // Tiles 66 and 14 not yet at Paneltype 3 and 2 answer 3 and 2, matching
            // Tile_for_action4.
            if (Game.tilestate[66].Paneltype != 3)
            {
                return 3;
            }
            if (Game.tilestate[14].Paneltype != 2)
            {
                return 2;
            }
            if (Game.tilestate[40].Paneltype == 0)
            {
                return 4;
            }
            if ((Game.tilestate[43].Faction != 2 && Game.tilestate[43].Faction != 4) || ((Game.tilestate[43].Faction == 2 || Game.tilestate[43].Faction == 4) && Game.tilestate[43].Damage != 0))
            {
                return 4;
            }
            if ((Game.tilestate[45].Faction != 2 && Game.tilestate[45].Faction != 4))
            {
                return 4;
            }
            // For tile 45, and later for tile 43, a Faction 4 tile without Enemy_tactics answers
            // 202, and an unprotected Faction 4 tile answers 100.
            if (Game.tilestate[45].Faction == 4 && Game.tilestate[45].Enemy_tactics == 0)
            {
                return 202;
            }
            if (Game.tilestate[45].Faction == 4 && !Game.tilestate[45].isProtected)
            {
                return 100;
            }
            if ((Game.tilestate[45].Faction == 2 || Game.tilestate[45].Faction == 4) && Game.tilestate[45].Damage != 0)
            {
                return 4;
            }
            if (Game.tilestate[44].Paneltype == 0 && Game.tilestate[44].Faction == 2)
            {
                return 4;
            }
            if (Game.tilestate[31].Paneltype == 0 && Game.tilestate[31].Faction == 2)
            {
                return 4;
            }
            if (Game.tilestate[57].Paneltype == 0 && Game.tilestate[57].Faction == 2)
            {
                return 4;
            }
            if (Game.tilestate[43].Faction == 4 && Game.tilestate[43].Enemy_tactics == 0)
            {
                return 202;
            }
            if (Game.tilestate[43].Faction == 4 && !Game.tilestate[43].isProtected)
            {
                return 100;
            }
            if ((Game.tilestate[43].Faction == 2 || Game.tilestate[43].Faction == 4) && Game.tilestate[43].Damage != 0)
            {
                return 4;
            }
            if (Game.tilestate[42].Paneltype == 0 && Game.tilestate[42].Faction == 2)
            {
                return 4;
            }
            if (Game.tilestate[29].Paneltype == 0 && Game.tilestate[29].Faction == 2)
            {
                return 4;
            }
            if (Game.tilestate[55].Paneltype == 0 && Game.tilestate[55].Faction == 2)
            {
                return 4;
            }
            if (Game.tilestate[41].Faction == 4 && Game.tilestate[41].Enemy_tactics == 0)
            {
                return 202;
            }
            // Tile 47, then tile 49, with a Faction other than 4 answers 201 when it has no
            // Enemy_tactics and 4 otherwise.
            if (Game.tilestate[47].Faction != 4 && Game.tilestate[47].Enemy_tactics == 0)
            {
                return 201;
            }
            if (Game.tilestate[47].Faction != 4)
            {
                return 4;
            }
            if (Game.tilestate[49].Faction != 4 && Game.tilestate[49].Enemy_tactics == 0)
            {
                return 201;
            }
            if (Game.tilestate[49].Faction != 4)
            {
                return 4;
            }
            return 4;

        }
    }
}
