/*
 * Resolves card plays on board tiles. Card_action handles the human player's plays and
 * Enemy_action applies the opponent's, both routing by card id range (0 draws, 1-99 units, 100-199
 * to Use_magic, 200-299 to Use_Tactics, 300 and above to Use_Ex) and by the target tile's fort,
 * trash, faction and panel state. Effects are written into shared state on Game: tile fields in
 * Game.tilestate, Player_1 and Player_2 mana, hands and levels, plus effects, sounds and messages.
 * Player plays that spend a card take two calls: outside the Confirm scene a call only opens
 * Game.confirm_use_card and returns, and a call made in the Confirm scene performs the play. Unit
 * and tactic stats come from the Unit_card and Tactics_card tables the constructor fills, and the
 * last draw and use are exposed through Drawcard and Usecard.
 */
namespace FighterGame
{
    #region カードデータ
    //
    //類推カード1000 移動カード801-900 交換カード701-800 ドローパネル0　すてるパネル1000
    //001-099 駒カード 主　降臨 戦略 四五 重臣
    //101-199 戦術カード 凍石 焼玉 塩撒 衝車 嵐雲 火計
    //201-299 魔術カード 護法 炎弾 命泉 滅滅 加護
    //301-399　わくわくカード　兵力向上 技術向上 偶然の発見 資材整理 マナ送還
    #endregion カードデータ
    public class CardMaster
    {
        /// <summary>
        /// Id of the hand card being played, read from Player_1's hand at the start of each
        /// Card_action call.
        /// </summary>
        int card;
        /// <summary>
        /// Target tile's Paneltype as read at the start of Card_action; the fort draw passes this
        /// copy to Draw_card to choose the draw table.
        /// </summary>
        int panel;
        /// <summary>
        /// Unit stats indexed by unit card id, entries 0-6 filled by make_card; placement and
        /// captures copy power, morale and mana from here.
        /// </summary>
        public Unit_Carddate[] Unit_card;
        /// <summary>
        /// Tactic stats indexed by tactic id minus 200, so id 203 reads entry 3 (power 7,
        /// Inisiative -1).
        /// </summary>
        public Tactics_Carddate[] Tactics_card;
        /// <summary>
        /// Backs Drawcard; Draw_card sets it to 1 as soon as its mana check passes, even when the
        /// panel then yields no card.
        /// </summary>
        int drawcard;
        /// <summary>
        /// Backs Usecard: the id of the last card applied, or 1000 after a supply draw; Set_panel,
        /// Attack and the magic, tactic, special and exchange plays write it.
        /// </summary>
        int usecard;

        #region カードの能力
        /// <summary>
        /// 手札のカードと行動先のパネル情報を取得し、挙動を決める
        /// </summary>
        /// <param name="hand_num">アクションが起動された時の手札の並び</param>
        /// <param name="tile_num">アクションされたパネルの番号</param>
        public void Card_action(int hand_num, int tile_num)
        {
            //チュートリアル制御
            if (!Game.tutorial.is_allowing(hand_num, tile_num)) return;
            //カード効果中なら使用に限る
            if (Game.card_effect_timer > 0) return;

            //タイルが決まっていないなら返す
            if (tile_num < 0) return;

            //カードとパネルの情報の取得
            card = Game.Player_1.View_hand(hand_num);
            // card and panel are fields rather than locals, so they keep the previous call's
            // values until overwritten here; the routing below tests these copies.
            panel = Game.tilestate[tile_num].Paneltype;
            // drawcard is reset to -1 here, so the 1 that a supply or fort draw below sets is
            // what the call leaves.
            drawcard = -1;

            //補給パネルを引く特殊カード
            if (!Game.tilestate[tile_num].is_drawed & Game.tilestate[tile_num].Faction == 1 & card == 0)
            {
                // Only a trade tile reports low mana here; an autonomy tile below 10 mana is
                // skipped without a message.
                if (Game.Player_1.Mana < 10 & Game.tilestate[tile_num].Istrade)
                {
                    Game.System_messenger(MessageTable.Messages(274), 500);
                }
                // Because | binds tighter than &&, this reads Mana > 9 && (IsAutonomy | Istrade):
                // at least 10 mana on a tile of either kind.
                if (Game.Player_1.Mana > 9 && Game.tilestate[tile_num].IsAutonomy | Game.tilestate[tile_num].Istrade)
                {
                    // Num_of_monoris() must exceed 3; at 3 or less nothing is drawn, no mana is
                    // spent and no message is shown.
                    if(Game.tilestate[tile_num].Num_of_monoris() > 3)
                    { 
                        if (Game.tilestate[tile_num].Istrade)
                        {
                            // A trade tile gives one special card from Trade_drow into the slot of
                            // the draw card that was played.
                            Game.Player_1.Add_hand(hand_num, Trade_drow(tile_num));
                        }
                        // The two tests are independent, so a tile that is both trade and autonomy
                        // calls Add_hand on the same slot twice.
                        if (Game.tilestate[tile_num].IsAutonomy)
                        {
                            Game.Player_1.Add_hand(hand_num, Autonomy_drow(tile_num));
                        }
                        // The 10 mana is charged once per draw, whichever kind of tile gave the
                        // card.
                        Game.Player_1.Mana -= 10;
                        Game.System_messenger(MessageTable.Messages(272), 500);
                        Game.tilestate[tile_num].is_drawed = true;
                        Drawcard = 1;
                        // 1000 is the id Enemy_action treats as a supply draw, clearing Istrade
                        // and Paneltype just as the next lines do.
                        usecard = 1000;
                        Game.tilestate[tile_num].Istrade = false;
                        // The tile is now marked drawn and no longer trade, so the outer test
                        // fails on later calls; card still holds 0, so the fort and trash checks
                        // below are still evaluated on this call.
                        Game.tilestate[tile_num].Paneltype = 0;
                        Game.audiomaster.PlaySE("drawcard");                        
                    }
                }
            }

            //特殊カードの処理　状態や選択タイルに依存されないので変数は受けません
            if (card > 299 & !Game.tilestate[tile_num].Istrash)
            {
                // Two-step play: outside the Confirm scene this only opens the confirmation for
                // this hand slot and tile and returns; the effect runs on the call made while the
                // scene is Confirm. The same guard precedes every card-spending play below.
                if (Game.scene != Game.Scene.Confirm) { Game.confirm_use_card(hand_num, tile_num); return; }
                // Special cards cost no mana; the card leaves the hand before Use_Ex runs, and
                // draws inside Use_Ex (302, 304) are added at this same hand_num.
                Game.Player_1.Use_hand(hand_num);
                usecard = card;
                Game.Card_effecter(card);
                // user 0 selects Player_1 in Use_Ex, and no tile is passed, so specials ignore the
                // chosen tile. On a trash tile a special fails the test above and is discarded by
                // the trash handling further down instead.
                Use_Ex(card, hand_num, 0);
                return;
            }
            //挙動を行うタイル効果の処理
            else
            {
                //ドローそのたのほかのカードの処理
                //砦パネルのカード
                if (Game.tilestate[tile_num].IsFort)
                {
                    //ドローカードの場合
                    if (card == 0)
                    {
                        // Drawing from a fort needs Faction 1 or 3; a draw card on any other fort
                        // does nothing here.
                        if (Game.tilestate[tile_num].Faction == 1 | Game.tilestate[tile_num].Faction == 3)
                        {
                            // An already drawn fort only reports it; is_drawed is set by Draw_card
                            // or by the supply draw.
                            if (Game.tilestate[tile_num].is_drawed)
                            {
                                Game.System_messenger(MessageTable.Messages(273), 500);
                            }
                            // panel 0 has no draw table, so an empty fort gives nothing.
                            if (panel != 0 && !Game.tilestate[tile_num].is_drawed)
                            {
                                // Draw_card returns 0 when its mana check fails or the panel's
                                // table yields nothing, and that 0 is what lands in the slot.
                                Game.Player_1.Add_hand(hand_num, Draw_card(panel, tile_num));
                                // Success is judged by the slot holding a non-zero id after
                                // Add_hand. The fee is 4 mana with 1 back under skill 14: 6 mana
                                // becomes 2, or 3 with the skill, matching Draw_card's thresholds
                                // of 4 and 3.
                                if (Game.Player_1.View_hand(hand_num) != 0)
                                {
                                    Game.Player_1.Mana -= 4;
                                    Game.System_messenger(MessageTable.Messages(270), 500);
                                }
                                if (Game.Player_1.View_hand(hand_num) != 0 && Game.skillmaster.skills[14].is_mastered)
                                {
                                    Game.Player_1.Mana += 1;
                                    Game.System_messenger(MessageTable.Messages(271), 500);
                                }
                                if (Game.Player_1.View_hand(hand_num) != 0)
                                {
                                    Game.audiomaster.PlaySE("drawcard");
                                }
                            }
                        }
                    }
                    //カードが使用可能なカードID鑑を
                    else if (card != 0 && card < 100)
                    {
                        //0:補給砦 1:要塞　2:拠点　3:本拠
                        //0:本拠　1:司祭隊 2:戦略隊 3:将補隊 4:将令隊
                        //>要塞，司祭隊＜をカードResetさせる事が出来ない
                        //砦からタイルへのカード出現処理
                        //自分タイル上の補給砦と漂流砦
                        if (Game.tilestate[tile_num].Faction == 1 & Game.tilestate[tile_num].Paneltype != 1)
                        {
                            //コストチェック
                            if (Game.Player_1.Mana < Game.tilestate[tile_num].Cost)
                            {
                                // The shortfall message depends only on Mana < Cost, so it also
                                // shows for the lord card, which this branch never places.
                                Game.System_messenger(MessageTable.Messages(274), 500);
                            }
                            //出現カードのコストも支払うみたいな感じでかんがえてます
                            if (card > 1 & Game.Player_1.Mana > Game.tilestate[tile_num].Cost - 1)
                            {
                                if (Game.scene != Game.Scene.Confirm) { Game.confirm_use_card(hand_num, tile_num); return; }
                                // Set_panel deducts the tile's Cost and writes the unit before the
                                // card leaves the hand; the card > 1 test keeps the lord card (1)
                                // for the next branch. Mana > Cost - 1 means Mana >= Cost.
                                Set_panel(card, tile_num);
                                Game.Player_1.Use_hand(hand_num);
                                Game.Card_effecter(card);
                                Game.particleEffect[99].horming_particle(Game.tilestate[tile_num].Position);
                                Game.panel_effecter(tile_num);
                            }
                        }
                        //自分タイル上の要塞と司祭隊
                        if (Game.tilestate[tile_num].Paneltype == 1 & card == 1 & Game.Player_1.Mana > Game.tilestate[tile_num].Cost - 1 && Game.tilestate[tile_num].Faction == 1 | Game.tilestate[tile_num].Faction == 3)
                        {
                            // Precedence groups the test above as (Paneltype == 1 & card == 1 &
                            // Mana >= Cost) && (Faction == 1 | Faction == 3): a lord card replayed
                            // on a fort already holding a lord.
                            if (Game.scene != Game.Scene.Confirm) { Game.confirm_use_card(hand_num, tile_num); return; }
                            // With card 1, Set_panel also calls Set_Lord, so each lord placed is
                            // one generation stronger than the last.
                            Set_panel(card, tile_num);
                            Game.Player_1.Use_hand(hand_num);
                            Game.Card_effecter(card);
                            Game.particleEffect[99].horming_particle(Game.tilestate[tile_num].Position);
                            Game.panel_effecter(tile_num);
                        }
                        //拠点からタイルへのカード出現処理
                        //無人の拠点と敵タイル上の漂流拠点
                        if (Game.tilestate[tile_num].Faction == 0 & Game.tilestate[tile_num].Paneltype == 0 || Game.tilestate[tile_num].Faction == 3 & Game.tilestate[tile_num].Paneltype != 1)
                        {
                            //コストチェック
                            if (Game.Player_1.Mana < Game.tilestate[tile_num].Cost)
                            {
                                // The enclosing test reads (Faction == 0 & Paneltype == 0) ||
                                // (Faction == 3 & Paneltype != 1), since & binds tighter than ||.
                                Game.System_messenger(MessageTable.Messages(274), 500);
                            }
                            //出現カードのコストも支払うみたいな感じでかんがえてます
                            if (Unit_card[card].isGeneral > 0 & Game.Player_1.Mana > Game.tilestate[tile_num].Cost - 1)
                            {
                                // Only unit cards whose isGeneral is above 0 can take a base;
                                // among ids 0-6 that make_card fills, that is 4 and 6.
                                if (Game.scene != Game.Scene.Confirm) { Game.confirm_use_card(hand_num, tile_num); return; }
                                Set_panel(card, tile_num);
                                Game.Player_1.Use_hand(hand_num);
                                // Set_panel leaves Faction alone, so the tile's side is set here
                                // after the placement.
                                Game.tilestate[tile_num].Faction = 3;
                                Game.Card_effecter(card);
                                Game.particleEffect[99].horming_particle(Game.tilestate[tile_num].Position);
                                Game.panel_effecter(tile_num);
                            }
                        }
                        //敵拠点タイル上に出現する部隊カード
                        if (Game.tilestate[tile_num].Faction == 4)
                        {
                            //コストチェック
                            if (Game.Player_1.Mana < Game.tilestate[tile_num].Cost)
                            {
                                Game.System_messenger(MessageTable.Messages(274), 500);
                            }
                            //出現カードのコストも支払うみたいな感じでかんがえてます
                            if (Unit_card[card].isGeneral > 0 & Game.Player_1.Mana > Game.tilestate[tile_num].Cost - 1)
                            {
                               if (Game.scene != Game.Scene.Confirm) { Game.confirm_use_card(hand_num, tile_num); return; }
                               // The card leaves the hand before Attack, which charges the tile's
                               // Cost whether the fort falls (through Set_panel) or holds.
                               Game.Player_1.Use_hand(hand_num);
                               Attack(card, tile_num);
                               Game.Card_effecter(card);
                               Game.particleEffect[99].horming_particle(Game.tilestate[tile_num].Position);
                            }
                        }
                    }
                    //魔法使用カードの場合
                    if (card > 99 && card < 200)
                    {
                        //コストチェック
                        if (Game.Player_1.Mana < Game.tilestate[tile_num].Cost)
                        {
                            Game.System_messenger(MessageTable.Messages(274), 500);
                        }
                        // Unlike the unit branches, a magic card with too little mana ends the
                        // call here, so the closing beep is not played.
                        if (Game.Player_1.Mana < Game.tilestate[tile_num].Cost)
                        {
                            return;
                        }
                        if (Game.scene != Game.Scene.Confirm) { Game.confirm_use_card(hand_num, tile_num); return; }
                        // Magic pays the tile's Cost here, since Use_magic itself charges nothing.
                        Game.Player_1.Mana -= Game.tilestate[tile_num].Cost;
                        Game.Player_1.Use_hand(hand_num);
                        // user 0 marks Player_1 as caster: 103's damage uses Player_1's levels,
                        // and a collapse clears Enemy_tactics.
                        Use_magic(card, tile_num, 0);
                        usecard = card;
                        Game.Card_effecter(card);
                    }
                    //戦術カードの場合
                    if (card > 199 && card < 300)
                    {
                        //コストチェック
                        if (Game.Player_1.Mana < Game.tilestate[tile_num].Cost)
                        {
                            Game.System_messenger(MessageTable.Messages(274), 500);
                        }
                        if (Game.Player_1.Mana < Game.tilestate[tile_num].Cost)
                        {
                            return;
                        }
                        if (Game.scene != Game.Scene.Confirm) { Game.confirm_use_card(hand_num, tile_num); return; }
                        // Same cost gate as magic; Use_Tactics only records the tactic, so its
                        // Cost is paid here.
                        Game.Player_1.Mana -= Game.tilestate[tile_num].Cost;
                        Game.Player_1.Use_hand(hand_num);
                        // The tactic is stored in this tile's Player_tactics; Attack and
                        // EnemyAttack read it when this tile is their target.
                        Use_Tactics(card, tile_num, 0);
                        usecard = card;
                        Game.Card_effecter(card);
                    }
                }

                //すてるパネルの処理
                if (Game.tilestate[tile_num].Istrash)
                {
                    // An empty slot (id 0) cannot be discarded; the call ends without the beep.
                    if (Game.Player_1.View_hand(hand_num) == 0)
                    {
                        return;
                    }
                    if (Game.scene != Game.Scene.Confirm) { Game.confirm_use_card(hand_num, tile_num); return; }
                    Game.Player_1.Use_hand(hand_num);
                    // The discard refunds nothing; only when randomize.Rand(6) returns 0 does the
                    // slot receive a Trade_drow special.
                    if (randomize.Rand(6)==0)
                    {
                        Game.Player_1.Add_hand(hand_num, Trade_drow(tile_num));
                    }                
                }
                //タイル未所有時の砦と自分タイルの交換カード
                if (!Game.tilestate[tile_num].IsFort & !Game.tilestate[tile_num].Istrash & Game.tilestate[tile_num].Paneltype == 0 & Game.tilestate[tile_num].Faction == 1 & card != 0 & Game.Player_1.Mana==0)
                {
                    // The enclosing condition is a non-fort, non-trash tile of Faction 1 with
                    // Paneltype 0 and a card other than 0. With 0 mana only this message appears;
                    // the next block needs at least 1.
                    Game.System_messenger(MessageTable.Messages(274), 500);
                }
                if (!Game.tilestate[tile_num].IsFort & !Game.tilestate[tile_num].Istrash & Game.tilestate[tile_num].Paneltype == 0 & Game.tilestate[tile_num].Faction == 1 & card != 0 & Game.Player_1.Mana > 0)
                {
                    if (Game.scene != Game.Scene.Confirm) { Game.confirm_use_card(hand_num, tile_num); return; }
                    Game.Player_1.Use_hand(hand_num);
                    // Any non-zero id reaching here costs a flat 1 mana, not the tile Cost;
                    // special cards never reach it, since they return above unless the tile is
                    // trash.
                    Game.Player_1.Mana -= 1;
                    usecard = card;
                    // The card id itself is not placed; the tile always becomes Paneltype 1, as in
                    // Enemy_action's non-fort case.
                    Game.tilestate[tile_num].Paneltype = 1;
                    Game.particleEffect[99].horming_particle(Game.tilestate[tile_num].Position);
                    Game.panel_effecter(tile_num);
                    Game.System_messenger(MessageTable.Messages(128) + MessageTable.Messages(70), 500);
                    Game.audiomaster.PlaySE("usecard");
                }
            }
            // Reached by every path that does not return earlier, including successful draws and
            // plays made in the Confirm scene.
            Game.audiomaster.PlaySE("beep");
        }

        /// <summary>
        /// Picks unit card 5 when Rand(2) returns 0 and unit card 6 for any other value.
        /// </summary>
        int Autonomy_drow(int tile)
        {
            int c = 0;
            c = randomize.Rand(2);
            if(c==0)
            { return 5; }
            else
            { return 6; }
        }

        /// <summary>
        /// Maps Rand(11) to a special card: 0-2 give 300, 3-5 give 301, 6-7 give 302, 8-9 give 304
        /// and any other value 303. Used by the supply draw on trade tiles and by the trash panel.
        /// </summary>
        public int Trade_drow(int tile)
        {
            int c = 0;
            c = randomize.Rand(11);
            if (c < 3)
            { return 300; }
            else if (c < 6)
            { return 301; }
            else if (c < 8)
            { return 302; }
            else if (c < 10)
            { return 304; }
            else
            { return 303; }
        }

        /// <summary>
        /// Maps Rand(19) to a card: 2-4 give units 4-6, 5-10 magic 100-105, 11-16 tactics 200-205,
        /// 17 and 18 give 300 and 301, 0 and 1 give 302 and 303, any other value 0. 304 is not
        /// among the results. Called by Use_Ex for 302 and 304.
        /// </summary>
        public int treasure_draw()
        {
            int c = 0;
            c = randomize.Rand(19);
            if (c == 2)
            { return 4; }
            else if(c == 3)
            { return 5; }
            else if (c == 4)
            { return 6; }
            else if (c == 5)
            { return 100; }
            else if (c == 6)
            { return 101; }
            else if (c == 7)
            { return 102; }
            else if (c == 8)
            { return 103; }
            else if (c == 9)
            { return 104; }
            else if (c == 10)
            { return 105; }
            else if (c == 11)
            { return 200; }
            else if (c == 12)
            { return 201; }
            else if (c == 13)
            { return 202; }
            else if (c == 14)
            { return 203; }
            else if (c == 15)
            { return 204; }
            else if (c == 16)
            { return 205; }
            else if (c == 17)
            { return 300; }
            else if (c == 18)
            { return 301; }
            else if (c == 0)
            { return 302; }
            else if (c == 1)
            { return 303; }
            else
            { return 0; }
        }

        /// <summary>
        /// ドローしたカードをアクションに受け渡す
        /// </summary>
        /// <param name="panel">パネルの種類</param>
        /// <param name="tile">パネルの描画位置</param>
        /// <returns></returns>
        int Draw_card(int panel, int tile)
        {
            //抽選
            int n = 0;
            // n is rolled before the mana check and drives the panel 1 table; rnd1 and rnd2 count
            // mastered skills in slots 0-5 and 6-11.
            n = randomize.Rand(8);

            int rnd1 = 0;
            int rnd2 = 0;
            // Slots 12 and up add to neither count, so each count is at most 6.
            for (int i = 0; i < Game.skillmaster.skills.Length; i++)
            {
                if (i < 6 & Game.skillmaster.skills[i].is_mastered) { rnd1 += 1; }
                else if (i < 12 & Game.skillmaster.skills[i].is_mastered) { rnd2 += 1; }

            }

            //コストチェック
            if (Game.Player_1.Mana < 4 & !Game.skillmaster.skills[14].is_mastered)
            {
                // The threshold is 4 mana, or 3 with skill 14; below it the draw fails with 0
                // before the tile is marked. Card_action takes the fee only after a card arrives.
                Game.System_messenger(MessageTable.Messages(274), 500);
                return 0;
            }
            else if (Game.Player_1.Mana < 3 & Game.skillmaster.skills[14].is_mastered)
            {
                Game.System_messenger(MessageTable.Messages(274), 500);
                return 0;

            }

            // From here the tile counts as drawn and Drawcard is 1, even if a branch below then
            // returns 0.
            Game.tilestate[tile].is_drawed = true;
            Drawcard = 1;

            if (panel == 1)
            //魔術師隊
            {
                // Panel 1 splits n into bands: below rnd1 a card 6 for odd n with Ritual_lv above
                // 1, else 2; below rnd1 + rnd2 a card 5 for odd n with Tactics_lv above 1, else 3;
                // otherwise 4. E.g. rnd1 = 2, rnd2 = 1, both levels 2: n 0 gives 2, n 1 gives 6, n
                // 2 gives 3, n 3 and up give 4.
                if (n < rnd1 & Game.Player_1.Ritual_lv() > 1 & n % 2 == 1)
                {
                    return 6;
                }
                else if (n < rnd1)
                {
                    return 2;
                }
                //戦術家隊
                else if (n < rnd2 + rnd1 & Game.Player_1.Tactics_lv() > 1 & n % 2 == 1)
                {
                    return 5;
                }
                else if (n < rnd2 + rnd1)
                {
                    return 3;
                }
                else if (n < 30)
                {
                    // An n of 30 or more falls through to the end and returns 0.
                    return 4;
                }
            }
            if (panel == 2)
            //燐石隊
            {
                // The draw proceeds only with skill 0 or 3 mastered; either gives a slot (101 or
                // 102) with no level condition, so the loop below has a value it can always reach.
                // Skill 4 gives 100, while 1, 2 and 5 (103, 104, 105) need Ritual_lv above 2.
                if (!Game.skillmaster.skills[0].is_mastered & !Game.skillmaster.skills[3].is_mastered)
                {
                    return 0;
                }
                int drw = 0;
                // Rerolls n with Rand(6) until it lands on a slot whose skill, and level where
                // required, is met; the first hit ends the loop.
                while (drw == 0)
                {
                    n = randomize.Rand(6);
                    if (n == 0 & Game.skillmaster.skills[0].is_mastered) { drw = 101; }
                    if (n == 1 & Game.skillmaster.skills[1].is_mastered & Game.Player_1.Ritual_lv() > 2) { drw = 103; }
                    if (n == 2 & Game.skillmaster.skills[2].is_mastered & Game.Player_1.Ritual_lv() > 2) { drw = 104; }
                    if (n == 3 & Game.skillmaster.skills[3].is_mastered) { drw = 102; }
                    if (n == 4 & Game.skillmaster.skills[4].is_mastered) { drw = 100; }
                    if (n == 5 & Game.skillmaster.skills[5].is_mastered & Game.Player_1.Ritual_lv() > 2) { drw = 105; }
                }
                return drw;
            }
            if (panel == 3)
            //焼玉隊
            {
                // Same scheme for panel 3 with skills 6-11: 6 and 9 give 201 and 200 with no level
                // condition and gate the draw, 10 gives 202, and 7, 8 and 11 (204, 205, 203) need
                // Tactics_lv above 2.
                if (!Game.skillmaster.skills[6].is_mastered & !Game.skillmaster.skills[9].is_mastered)
                {
                    return 0;
                }
                int drw = 0;
                while (drw == 0)
                {
                    n = randomize.Rand(6);
                    if (n == 0 & Game.skillmaster.skills[6].is_mastered) { drw = 201; }
                    if (n == 1 & Game.skillmaster.skills[7].is_mastered & Game.Player_1.Tactics_lv() > 2) { drw = 204; }
                    if (n == 2 & Game.skillmaster.skills[8].is_mastered & Game.Player_1.Tactics_lv() > 2) { drw = 205; }
                    if (n == 3 & Game.skillmaster.skills[9].is_mastered) { drw = 200; }
                    if (n == 4 & Game.skillmaster.skills[10].is_mastered) { drw = 202; }
                    if (n == 5 & Game.skillmaster.skills[11].is_mastered & Game.Player_1.Tactics_lv() > 2) { drw = 203; }
                }
                return drw;
            }
            // Panel 4 gives unit 4 only with skill 12; any other panel value, or panel 4 without
            // it, returns 0 with the tile already marked drawn.
            if (panel == 4 & Game.skillmaster.skills[12].is_mastered)
            //塩撒隊
            {
                return 4;
            }
            //ドロー失敗
            return 0;

        }
        #endregion カードの能力
        #region タイルに処理を行う部分
        /// <summary>
        /// カードをタイルに配置
        /// </summary>
        /// <param name="card"></param>
        /// <param name="tile_num"></param>
        void Set_panel(int card, int tile_num)
        {
            // Writes a unit card onto the tile and charges its full Cost without checking mana
            // here; callers test Mana against Cost first. Damage is cleared and Power, Morale_gain
            // and Mana_gain are copied from Unit_card[card].
            Game.Player_1.Actioned = true;
            Game.Player_1.Mana -= Game.tilestate[tile_num].Cost;
            Usecard = card;
            Game.tilestate[tile_num].Damage = 0;
            Game.tilestate[tile_num].Paneltype = card;
            Game.tilestate[tile_num].Power = Unit_card[card].power;
            Game.tilestate[tile_num].Morale_gain = Unit_card[card].morale;
            Game.tilestate[tile_num].Mana_gain = Unit_card[card].mana;
            // Set_Lord comes after the Unit_card stats so that its Lord_Generation bonus stays.
            if (card == 1) { Set_Lord(tile_num); }
            // The unit's message index is 13 + card, so card 4 uses message 17.
            Game.System_messenger(MessageTable.Messages( 13 + card) + MessageTable.Messages( 70), 500);
            Game.Player_1.Actioned = true;
        }

        /// <summary>
        /// タイルの相手砦を攻撃・陥落させる
        /// </summary>
        /// <param name="card"></param>
        /// <param name="tile"></param>
        void Attack(int card, int tile)
        {
            // Resolves Player_1's unit against an enemy fort. Each side's strength gains its
            // tactic's power; if the enemy tactic's Inisiative is higher, the attacker first loses
            // the fort's whole strength, and whatever remains after the defence is added to the
            // tile's Damage.
            Usecard = card;

            int enemyfortpow = 0;
            int fighterpow = 0;

            int enemytacsini = 0;
            int fightertacini = 0;

            //使用するカードによってコスト変動させる
            //砦状態見極め
            enemyfortpow = Game.tilestate[tile].Power;
            // Attacker strength is the unit's table power plus Player_1's Army_lv.
            fighterpow = Unit_power(card, 0);
            //戦術込みのパラメータ設定
            if (Game.tilestate[tile].Player_tactics != 0)
            {
                // Tactic ids are 200-205, so subtracting 200 gives the Tactics_card index.
                fightertacini = Tactics_card[Game.tilestate[tile].Player_tactics - 200].Inisiative;
                fighterpow += Tactics_card[Game.tilestate[tile].Player_tactics - 200].power;
            }
            if (Game.tilestate[tile].Enemy_tactics != 0)
            {
                enemytacsini = Tactics_card[Game.tilestate[tile].Enemy_tactics - 200].Inisiative;
                enemyfortpow += Tactics_card[Game.tilestate[tile].Enemy_tactics - 200].power;
            }
            //先行の判定
            if (enemytacsini > fightertacini)
            {
                // Enemy strikes first: the attacker loses Num_of_monoris() plus the fort's
                // strength, tactic included, floored at 0.
                fighterpow -= Game.tilestate[tile].Num_of_monoris() + enemyfortpow;
                if (fighterpow < 0)
                {
                    fighterpow = 0;
                }
            }
            //戦術のダメージ値分の補正込み　ルーチン数が冗長するので、あらかじめ計算したダメージ値を渡し一回の処理で済ませます。
            if (Game.tilestate[tile].Enemy_tactics != 0)
            {

                // The defence is taken off again whether or not the first strike happened, so an
                // enemy tactic's power counts in both steps. E.g. unit 4 with Army_lv 2 gives 5;
                // fort Power 2, Num_of_monoris() 1, enemy tactic 202 (power 0, Inisiative 1)
                // against none: 5 - (1 + 2) = 2, then 2 - (1 + 0) = 1 damage.
                fighterpow -= Game.tilestate[tile].Num_of_monoris() + Tactics_card[Game.tilestate[tile].Enemy_tactics - 200].power;
            }
            else
            {
                fighterpow -= Game.tilestate[tile].Num_of_monoris();
            }
            // No floor follows the second step; zero or negative strength deals no damage.
            if (fighterpow > 0)
            {
                Game.tilestate[tile].Damage += fighterpow;
                Game.Hiteffecter(fighterpow);
            }
            //最終的に砦が陥落したか検査します
            enemyfortpow = Game.tilestate[tile].Power;
            // Power is read again after Damage rises, and below 1 the fort falls. The local is not
            // updated afterwards, so exactly one of the fall and hold blocks runs.
            if (enemyfortpow < 1)
            {
                //攻撃駒をスポーン
                Set_panel(card, tile);
                // Set_panel above has charged Cost and written the attacking unit; protection and
                // Bless are now stripped and the tile becomes faction 3 with no enemy tactic.
                if (Game.tilestate[tile].isProtected == true)
                {
                    Game.tilestate[tile].isProtected = false;
                    Game.particleEffect[tile].Up_particle(Game.tilestate[tile].Position);
                }
                Game.tilestate[tile].Bless = 0;
                Game.tilestate[tile].Faction = 3;
                Game.tilestate[tile].Enemy_tactics = 0;
                Game.System_messenger(MessageTable.Messages(73) + MessageTable.Messages(13 + card) + MessageTable.Messages(70), 400);
            }
            //戦略隊を返り討ちするときは、戦術を解除し配下のタイルを初期化します。定数配列をforeachのように処理できないのでこんなややこしい処理を書きました。
            if (enemyfortpow > 0)
            {
                // A failed assault still costs the tile's Cost, and the player's tactic on this
                // tile is spent.
                Game.Player_1.Mana -= Game.tilestate[tile].Cost;
                Game.tilestate[tile].Player_tactics = 0;
                // If any damage got through, the enemy tactic is removed and every tile whose
                // IsNext(tile) holds loses its panel.
                if (fighterpow > 0)
                {
                    Game.tilestate[tile].Enemy_tactics = 0;
                    for (int i = 0; i < Game.tilestate.Length; i++)
                    {
                        if (Game.tilestate[i].IsNext(tile))
                        {
                            Game.tilestate[i].Paneltype = 0;
                        }
                    }
                }
                Game.System_messenger(MessageTable.Messages(74), 500);
            }
            Game.Player_1.Actioned = true;
        }

        //Settix群
        void Set_Priest(int tile_num)
        {
            // Fixed stats equal to Unit_card entry 2; Set_Strategist and Set_General below match
            // entries 3 and 4 and use Paneltype 3 and 4.
            Game.tilestate[tile_num].Paneltype = 2;
            Game.tilestate[tile_num].Morale_gain = 2;
            Game.tilestate[tile_num].Mana_gain = 0;
            Game.tilestate[tile_num].Power = 1;
        }
        void Set_Strategist(int tile_num)
        {
            Game.tilestate[tile_num].Paneltype = 3;
            Game.tilestate[tile_num].Morale_gain = 0;
            Game.tilestate[tile_num].Mana_gain = 2;
            Game.tilestate[tile_num].Power = 1;
        }
        void Set_General(int tile_num)
        {
            Game.tilestate[tile_num].Paneltype = 4;
            Game.tilestate[tile_num].Morale_gain = 0;
            Game.tilestate[tile_num].Mana_gain = 0;
            Game.tilestate[tile_num].Power = 3;
        }

        public void Set_Lord(int tile_num)
        {
            int n;
            // n is read before the increment: at generation 2 the lord gets Power 12 and both
            // gains 7, and the next lord gets one more of each. Generation 0 matches Unit_card
            // entry 1.
            n = Game.Player_1.Lord_Generation;
            Game.tilestate[tile_num].Paneltype = 1;
            Game.tilestate[tile_num].Morale_gain = 5 + n;
            Game.tilestate[tile_num].Mana_gain = 5 + n;
            Game.tilestate[tile_num].Power = 10 + n;

            Game.Player_1.Lord_Generation += 1;
        }

        /// <summary>
        /// Same formula for Player_2's lord, advancing Player_2's own generation count.
        /// </summary>
        public void Set_EnemyLord(int tile_num)
        {
            int n;
            n = Game.Player_2.Lord_Generation;
            Game.tilestate[tile_num].Paneltype = 1;
            Game.tilestate[tile_num].Morale_gain = 5 + n;
            Game.tilestate[tile_num].Mana_gain = 5 + n;
            Game.tilestate[tile_num].Power = 10 + n;

            Game.Player_2.Lord_Generation += 1;
        }
        #endregion タイルに処理を行う部分

        public int Drawcard
        {
            get { return drawcard; }
            set { drawcard = value; }
        }
        public int Usecard
        {
            get { return usecard; }
            set { usecard = value; }
        }
        public CardMaster()
        {
            card = 0;
            panel = 0;
            // Both tables hold 10 entries; make_card fills Unit_card 0-6 and Tactics_card 0-5 and
            // leaves the rest as allocated.
            Unit_card = new Unit_Carddate[10];
            Tactics_card = new Tactics_Carddate[10];
            make_card();
            drawcard = 0;
            usecard = 0;
        }

        void make_card()
        {
            //駒・戦術・魔術カード
            #region 駒カード
            //ブランクカード　０
            Unit_card[0].power = 0;
            // Entry 0 is the blank card with every stat 0. The flags isPriest, isStrategist,
            // isGeneral and isLord are 0 or 1; Card_action tests isGeneral to decide which units
            // can take a base or attack.
            Unit_card[0].morale = 0;
            Unit_card[0].mana = 0;
            Unit_card[0].isPriest = 0;
            Unit_card[0].isStrategist = 0;
            Unit_card[0].isGeneral = 0;
            Unit_card[0].isLord = 0;

            //主力
            Unit_card[1].power = 10;
            Unit_card[1].morale = 5;
            Unit_card[1].mana = 5;
            Unit_card[1].isPriest = 0;
            Unit_card[1].isStrategist = 0;
            Unit_card[1].isGeneral = 0;
            // isLord is set only for id 1, whose stats equal a generation-0 lord from Set_Lord.
            Unit_card[1].isLord = 1;

            //司祭隊
            Unit_card[2].power = 1;
            Unit_card[2].morale = 2;
            Unit_card[2].mana = 0;
            Unit_card[2].isPriest = 1;
            Unit_card[2].isStrategist = 0;
            Unit_card[2].isGeneral = 0;
            Unit_card[2].isLord = 0;

            //戦略隊
            Unit_card[3].power = 1;
            Unit_card[3].morale = 0;
            Unit_card[3].mana = 2;
            Unit_card[3].isPriest = 0;
            Unit_card[3].isStrategist = 1;
            Unit_card[3].isGeneral = 0;
            Unit_card[3].isLord = 0;

            //将令隊
            Unit_card[4].power = 3;
            Unit_card[4].morale = 0;
            Unit_card[4].mana = 0;
            Unit_card[4].isPriest = 0;
            Unit_card[4].isStrategist = 0;
            Unit_card[4].isGeneral = 1;
            Unit_card[4].isLord = 0;

            //重臣隊
            Unit_card[5].power = 1;
            Unit_card[5].morale = 1;
            Unit_card[5].mana = 1;
            Unit_card[5].isPriest = 1;
            Unit_card[5].isStrategist = 1;
            Unit_card[5].isGeneral = 0;
            Unit_card[5].isLord = 0;

            //将補隊
            Unit_card[6].power = 2;
            Unit_card[6].morale = 1;
            Unit_card[6].mana = 0;
            Unit_card[6].isPriest = 1;
            Unit_card[6].isStrategist = 0;
            Unit_card[6].isGeneral = 1;
            Unit_card[6].isLord = 0;
            #endregion 駒カード

            #region 戦術カードデータ
            // Index = tactic id - 200. Inisiative of -1, 0 or 1 decides the first strike in Attack
            // and EnemyAttack, and power is added to the side that owns the tactic.
            Tactics_card[0].power = 5;
            Tactics_card[0].Inisiative = (0 - 1);

            Tactics_card[1].power = 3;
            Tactics_card[1].Inisiative = 0;

            Tactics_card[2].power = 0;
            Tactics_card[2].Inisiative = 1;

            Tactics_card[3].power = 7;
            Tactics_card[3].Inisiative = (0 - 1);

            Tactics_card[4].power = 5;
            Tactics_card[4].Inisiative = 0;

            Tactics_card[5].power = 2;
            Tactics_card[5].Inisiative = 1;
            #endregion
        }

        /// <summary>
        /// ユニットのパワーとマナを渡す
        /// </summary>
        /// <param name="card">駒のカード</param>
        /// <param name="user">味方か？敵か？</param>
        /// <returns></returns>
        public int Unit_power(int card, int user)
        {
            // Strength is table power plus the owner's Army_lv; user 0 is Player_1, 1 is Player_2,
            // and any other value gives 0.
            if (user == 0) return (Unit_card[card].power + Game.Player_1.Army_lv());
            if (user == 1) return (Unit_card[card].power + Game.Player_2.Army_lv());
            return 0;
        }

        public void Use_magic(int card, int tile, int user)
        {
            // Unprotected tile: each magic id applies its own effect, with no cost charged here.
            // On a protected tile only 104 works.
            if (!Game.tilestate[tile].isProtected)
            {
                // 100 protects the tile, which blocks every later magic except 104.
                if (card == 100)
                {
                    Game.tilestate[tile].isProtected = true;
                    Game.particleEffect[tile].Up_particle(Game.tilestate[tile].Position);
                    Game.audiomaster.PlaySE("protection");
                }
                if (card == 101)
                {
                    // 101 adds a flat 3 damage.
                    Game.tilestate[tile].Damage = Game.tilestate[tile].Damage + 3;
                    Game.particleEffect[99].horming_particle_red(Game.tilestate[tile].Position);
                    Game.Hiteffecter(3);
                    Game.audiomaster.PlaySE("bolt");
                }
                if (card == 102)
                {
                    Game.tilestate[tile].Damage = 0;
                    Game.particleEffect[99].Heal_particle(Game.tilestate[tile].Position);
                    Game.audiomaster.PlaySE("regenerate");
                }
                if (card == 103)
                {
                    if (user == 0)
                    {
                        // 103's damage is the caster's Ritual_lv + Tactics_lv + Army_lv, so levels
                        // 2, 1 and 3 add 6.
                        Game.tilestate[tile].Damage = Game.tilestate[tile].Damage + Game.Player_1.Ritual_lv() + Game.Player_1.Tactics_lv() + Game.Player_1.Army_lv();
                        Game.Hiteffecter(Game.Player_1.Ritual_lv() + Game.Player_1.Tactics_lv() + Game.Player_1.Army_lv());
                    }
                    if (user == 1)
                    {
                        Game.tilestate[tile].Damage = Game.tilestate[tile].Damage + Game.Player_2.Ritual_lv() + Game.Player_2.Tactics_lv() + Game.Player_2.Army_lv();
                        Game.Hiteffecter(Game.Player_2.Ritual_lv() + Game.Player_2.Tactics_lv() + Game.Player_2.Army_lv());
                    }
                    Game.particleEffect[99].beam_particle(Game.tilestate[tile].Position);
                    Game.audiomaster.PlaySE("explosion");
                }
                if (card == 104)
                {
                    // 104 resets this tile and clears the panel of every tile i for which this
                    // tile's IsNext(i) holds; Attack instead asks each neighbour's IsNext(tile).
                    Game.tilestate[tile].Tile_reset();
                    for (int i = 0; i < Game.tilestate.Length; i++)
                    {
                        if (Game.tilestate[tile].IsNext(i))
                        {
                            Game.tilestate[i].Paneltype = 0;
                            Game.particleEffect[i].horming_particle_red(Game.tilestate[i].Position);
                        }
                    }
                    Game.particleEffect[99].horming_particle_red(Game.tilestate[tile].Position);
                    Game.audiomaster.PlaySE("disintegrate");
                }
                if (card == 105)
                {
                    Game.tilestate[tile].Bless = Game.tilestate[tile].Bless + 1;
                    Game.particleEffect[99].horming_particle(Game.tilestate[tile].Position);
                    Game.particleEffect[98].horming_particle(Game.tilestate[tile].Position);
                    Game.particleEffect[97].horming_particle(Game.tilestate[tile].Position);
                    Game.audiomaster.PlaySE("bless");
                }
                // Message index card - 19, so 100 uses 81 and 105 uses 86.
                Game.System_messenger(MessageTable.Messages(card - 19) + MessageTable.Messages(75), 500);
            }
            else
            {
                // Protected: every id except 104 only shows message 76 and changes nothing.
                if (card != 104)
                {
                    Game.System_messenger(MessageTable.Messages(76), 500);
                }
                if (card == 104)
                {
                    // 104 runs the same reset as above and also plays the Up_particle on this
                    // tile.
                    Game.tilestate[tile].Tile_reset();
                    for (int i = 0; i < Game.tilestate.Length; i++)
                    {
                        if (Game.tilestate[tile].IsNext(i))
                        {
                            Game.tilestate[i].Paneltype = 0;
                            Game.particleEffect[i].horming_particle_red(Game.tilestate[i].Position);
                        }
                    }
                    Game.particleEffect[99].horming_particle_red(Game.tilestate[tile].Position);
                    Game.particleEffect[tile].Up_particle(Game.tilestate[tile].Position);
                    Game.System_messenger(MessageTable.Messages(card - 19) + MessageTable.Messages(75), 500);
                    Game.audiomaster.PlaySE("disintegrate");
                }
            }
            //倒壊条件
            if (Game.tilestate[tile].Damage < 0)
            {
                // Damage is kept non-negative before the collapse check.
                Game.tilestate[tile].Damage = 0;
            }
            // Collapse: a tile with Power below 1 is emptied, made faction 0 and loses protection
            // and Bless; the opponent's tactic on it is cleared, Enemy_tactics for user 0 and
            // Player_tactics for user 1.
            if (Game.tilestate[tile].Power < 1)
            {
                Game.tilestate[tile].Paneltype = 0;
                Game.tilestate[tile].Faction = 0;
                Game.tilestate[tile].Damage = 0;
                if (Game.tilestate[tile].isProtected)
                {
                    Game.tilestate[tile].isProtected = false;
                    Game.particleEffect[tile].Up_particle(Game.tilestate[tile].Position);
                }
                Game.tilestate[tile].Bless = 0;
                if (user == 0)
                {
                    Game.tilestate[tile].Enemy_tactics = 0;
                }
                if (user == 1)
                {
                    Game.tilestate[tile].Player_tactics = 0;
                }
            }
        }

        /// <summary>
        /// Records the tactic on the tile for the given side, overwriting the previous one;
        /// Card_action pays the player's Cost before calling. Message index card - 98, so 200 uses
        /// 102.
        /// </summary>
        public void Use_Tactics(int card, int tile, int user)
        {
            if (user == 0)
            {
                Game.tilestate[tile].Player_tactics = card;
            }
            if (user == 1)
            {
                Game.tilestate[tile].Enemy_tactics = card;
            }
            Game.System_messenger(MessageTable.Messages( card - 98) + MessageTable.Messages( 77), 500);
        }

        //わくわく・交換カードを使ったときの効果処理
        public void Use_Ex(int card, int hand_num, int user)
        {
            // Applies a special card 300-304 for user 0 (Player_1) or 1 (Player_2); hand_num is
            // read only by 302 and 304 to place a drawn card.
            if (card == 300)
            //兵力向上
            {
                if (user == 0)
                {
                    // 300 gives the user charge 3 and Morale 400, zeroes the opponent's Morale,
                    // sets the user's Mana to Mana_gain() rather than adding to it, then
                    // recomputes areas with Area_culc.
                    Game.Player_1.charge = 3;
                    Game.Player_1.Morale = 400;
                    Game.Player_2.Morale = 0;
                    Game.Player_1.Mana = Game.Player_1.Mana_gain();
                }
                if (user == 1)
                {
                    Game.Player_2.charge = 3;
                    Game.Player_2.Morale = 400;
                    Game.Player_1.Morale = 0;
                    Game.Player_2.Mana = Game.Player_2.Mana_gain();
                }
                Game.moralemaster.Area_culc();
            }
            if (card == 301)
            //技術向上
            {
                if (user == 0)
                {
                    Game.Player_1.invention += 1;
                }
                if (user == 1)
                {
                    Game.Player_2.invention += 1;
                }
            }
            if (card == 302)
            //偶然の発見
            {
                if (user == 0)
                {
                    // 302 flags treasure; only Player_1 also draws a treasure_draw card into
                    // hand_num.
                    Game.Player_1.treasure = true;
                    Game.Player_1.Add_hand(hand_num, treasure_draw());//加護の書ドロー
                }
                if (user == 1)
                {
                    Game.Player_2.treasure = true;
                }
            }
            if (card == 303)
            //資材整理
            {
                // 303 resets every fort tile and clears the panel of every tile that is neither
                // fort, trade nor autonomy.
                for (int i = 0; i < Game.tilestate.Length; i++)
                {
                    if (Game.tilestate[i].IsFort)
                    {
                        // isProtected is checked before Tile_reset runs on this fort.
                        if (Game.tilestate[i].isProtected)
                        {
                            Game.particleEffect[i].Up_particle(Game.tilestate[i].Position);
                        }
                        Game.tilestate[i].Tile_reset();
                    }
                    if (!Game.tilestate[i].IsFort & !Game.tilestate[i].Istrade & !Game.tilestate[i].IsAutonomy)
                    {
                        Game.tilestate[i].Paneltype = 0;
                    }
                }
                // Whichever side plays 303, Player_1's slots 0-3 holding ids above 299 are
                // discarded; when Player_1 plays it through Card_action the 303 card has already
                // left the hand.
                if (Game.Player_1.View_hand(0) > 299) { Game.Player_1.Use_hand(0); }
                if (Game.Player_1.View_hand(1) > 299) { Game.Player_1.Use_hand(1); }
                if (Game.Player_1.View_hand(2) > 299) { Game.Player_1.Use_hand(2); }
                if (Game.Player_1.View_hand(3) > 299) { Game.Player_1.Use_hand(3); }
            }
            if (card == 304)
            //残骸送還
            {
                if (user == 0)
                {
                    // 304 for Player_1 draws a treasure_draw card; for Player_2 it discards
                    // Player_1's slots 0-3 that hold ids below 300.
                    Game.Player_1.Add_hand(hand_num, treasure_draw());//加護の書ドロー
                }
                if (user == 1)
                {
                    if (Game.Player_1.View_hand(0) < 300) { Game.Player_1.Use_hand(0); }
                    if (Game.Player_1.View_hand(1) < 300) { Game.Player_1.Use_hand(1); }
                    if (Game.Player_1.View_hand(2) < 300) { Game.Player_1.Use_hand(2); }
                    if (Game.Player_1.View_hand(3) < 300) { Game.Player_1.Use_hand(3); }
                }
            }
            // Message index card - 190, so 300 uses 110 and 304 uses 114, wrapped by messages 118
            // and 119.
            Game.System_messenger(MessageTable.Messages( 118) + MessageTable.Messages( card - 190) + MessageTable.Messages( 119), 450);
            Game.camera.Treble_effect(60);
        }

        #region ---たーんエネミー---
        /// <summary>
        /// Applies one opponent play with no mana check and no confirmation step; the fighter
        /// marker moves to the tile first, even when card is 0.
        /// </summary>
        public void Enemy_action(int card, int tile)
        {
            Game.fighter.PositionX = Game.tilestate[tile].PositionX;
            Game.fighter.PositionY = Game.tilestate[tile].PositionY;
            //日真ん
            if (card == 0)
            {
                return;
            }
            // 1000 is the supply-draw id Card_action records; here it only clears the trade panel.
            if (card == 1000)
            {
                Game.tilestate[tile].Istrade = false;
                Game.tilestate[tile].Paneltype = 0;
                return;
            }
            //ドローを使用した
            if (card > 299)
            {
                // Specials run through Use_Ex as user 1 with hand slot 0.
                Use_Ex(card, 0, 1);
                Game.Card_effecter(card);
                return;
            }
            //手札から出た物
            //タイル上に置かれる物
            if (!Game.tilestate[tile].IsFort)
            {
                // On a non-fort tile any other card becomes Paneltype 1, as in the player's
                // exchange play.
                Game.tilestate[tile].Paneltype = 1;
                Game.panel_effecter(tile);
                Game.particleEffect[99].horming_particle(Game.tilestate[tile].Position);
                Game.System_messenger(MessageTable.Messages(128) + MessageTable.Messages(70), 500);
            }
            //砦上に置かれる部隊カード
            if (Game.tilestate[tile].IsFort)
            {
                //カウント
                #region タイル　から　砦
                //000>タイルの表記　200＞戦術　100＞砦
                if (card < 100)
                {
                    //無人拠点と敵拠点に出現する部隊カード
                    if (Game.tilestate[tile].Paneltype == 0 || Game.tilestate[tile].Faction == 2 || Game.tilestate[tile].Faction == 4)
                    {
                        // A fort with Paneltype 0 or of faction 2 or 4 takes the enemy unit
                        // directly, without cost or Set_panel, and becomes faction 4.
                        Game.tilestate[tile].Paneltype = card;
                        Game.tilestate[tile].Power = Unit_card[card].power;
                        Game.tilestate[tile].Morale_gain = Unit_card[card].morale;
                        Game.tilestate[tile].Mana_gain = Unit_card[card].mana;
                        Game.tilestate[tile].Damage = 0;
                        Game.tilestate[tile].Faction = 4;
                        Game.Card_effecter(card);
                        Game.particleEffect[99].horming_particle(Game.tilestate[tile].Position);
                        Game.panel_effecter(tile);
                        Game.System_messenger(MessageTable.Messages(13 + card) + MessageTable.Messages(70), 500);
                    }
                    //自分タイル上に出現する攻撃カード
                    else
                    {
                        // Any other fort holding a unit is attacked instead.
                        EnemyAttack(card, tile);
                        Game.Card_effecter(card);
                        Game.particleEffect[99].horming_particle(Game.tilestate[tile].Position);
                    }
                }
                #endregion タイル　から　砦
                #region 魔術カード
                //魔術使用カードの場合
                if (card > 99 && card < 200)
                {
                    // Magic and tactics on a fort are applied as user 1, with no cost.
                    Use_magic(card, tile, 1);
                    Game.Card_effecter(card);
                }
                #endregion 魔術カード
                #region 戦術カード
                //戦術使用カードの場合
                if (card > 199 && card < 300)
                {
                    Use_Tactics(card, tile, 1);
                    Game.Card_effecter(card);
                }
                #endregion 戦術カード
            }
        }

        /// <summary>
        /// Mirror of Attack with Player_2 as attacker and the tile's Player_tactics defending.
        /// </summary>
        void EnemyAttack(int card, int tile)
        {
            int enemypow = 0;
            int battlepow = 0;

            int enemytacsini = 0;
            int battletacsini = 0;

            //使用するカードによってコスト変動させる

            //砦状態見極め
            enemypow = Game.tilestate[tile].Power;
            // Attacker strength uses Player_2's Army_lv.
            battlepow = Unit_power(card, 1);

            //戦術込みのパラメータ設定
            if (Game.tilestate[tile].Player_tactics != 0)
            {
                // Here the tile's Player_tactics strengthens the defending fort and Enemy_tactics
                // the attacker, so battletacsini holds the defender's initiative and enemytacsini
                // the attacker's.
                battletacsini = Tactics_card[Game.tilestate[tile].Player_tactics - 200].Inisiative;
                enemypow = enemypow + Tactics_card[Game.tilestate[tile].Player_tactics - 200].power;
            }
            if (Game.tilestate[tile].Enemy_tactics != 0)
            {
                enemytacsini = Tactics_card[Game.tilestate[tile].Enemy_tactics - 200].Inisiative;
                battlepow = battlepow + Tactics_card[Game.tilestate[tile].Enemy_tactics - 200].power;
            }

            //先行の判定
            if (battletacsini > enemytacsini)
            {
                // The defender strikes first when its tactic's initiative is higher: the attacker
                // loses Num_of_monoris() plus the fort's strength, floored at 0.
                battlepow = battlepow - (Game.tilestate[tile].Num_of_monoris() + enemypow);
                if (battlepow < 0)
                {
                    battlepow = 0;
                }
            }

            //戦術のダメージ値分の補正込み　ルーチン数が冗長するので、あらかじめ計算したダメージ値を渡し一回の処理で済ませます。
            if (Game.tilestate[tile].Player_tactics != 0)
            {
                // As in Attack, the defender's tactic power is taken off again here, with no floor
                // afterwards.
                battlepow = battlepow - (Game.tilestate[tile].Num_of_monoris() + Tactics_card[Game.tilestate[tile].Player_tactics - 200].power);
            }
            else
            {
                battlepow = battlepow - Game.tilestate[tile].Num_of_monoris();
            }
            if (battlepow > 0)
            {
                Game.tilestate[tile].Damage = Game.tilestate[tile].Damage + battlepow;
                Game.Hiteffecter(battlepow);
            }

            //最終的に砦が陥落したか検査します
            enemypow = Game.tilestate[tile].Power;
            // On capture the unit is written straight to Paneltype without Set_panel, so no cost
            // is charged; Power and the gains come from Unit_card.
            if (enemypow < 1)
            {
                //攻撃駒をスポーン
                Game.tilestate[tile].Paneltype = card;
                Game.tilestate[tile].Power = Unit_card[card].power;
                Game.tilestate[tile].Morale_gain = Unit_card[card].morale;
                Game.tilestate[tile].Mana_gain = Unit_card[card].mana;
                Game.tilestate[tile].Damage = 0;
                if (Game.tilestate[tile].isProtected == true)
                {
                    Game.tilestate[tile].isProtected = false;
                    Game.particleEffect[tile].Up_particle(Game.tilestate[tile].Position);
                }
                Game.tilestate[tile].Bless = 0;
                // The captured tile becomes faction 4 and loses the player's tactic.
                Game.tilestate[tile].Faction = 4;
                Game.tilestate[tile].Player_tactics = 0;
                Game.System_messenger(MessageTable.Messages(71) + MessageTable.Messages(13 + card) + MessageTable.Messages(70), 400);
            }
            //戦略隊を返り討ちするときは、戦術を解除し配下のタイルを初期化します。定数配列をforeachのように処理できないのでこんなややこしい処理を書きました。
            if (enemypow > 0)
            {
                // The fort held: the attacker's tactic is spent, and if damage got through the
                // defender's tactic is removed and every tile whose IsNext(tile) holds loses its
                // panel.
                Game.tilestate[tile].Enemy_tactics = 0;
                if (battlepow > 0)
                {
                    Game.tilestate[tile].Player_tactics = 0;
                    for (int i = 0; i < Game.tilestate.Length; i++)
                    {
                        if (Game.tilestate[i].IsNext(tile))
                        {
                            Game.tilestate[i].Paneltype = 0;
                        }
                    }
                }
                Game.System_messenger(MessageTable.Messages(72), 500);
            }
        }

        #endregion pickcard
    }
}
