/*
 * Keeps one player's morale, mana, four-slot hand and turn flag, and derives levels, gains and
 * score from the shared Game.tilestate board and the Game.cardmaster unit cards. The level and
 * gain methods count a tile for player 0 when it is a fort of faction 1 or 3, and for player 1
 * when it is a fort of faction 2 or 4. Score calls Mana_gain, which calls the three level methods
 * again. Each method rebuilds its private total from zero on every call rather than keeping it
 * between calls.
 */
namespace FighterGame
{
    public class Player
    {
        /// <summary>
        /// Sums isGeneral of the unit card on each counted fort, then adds charge and invention; a
        /// playerID other than 0 or 1 gets only those two.
        /// </summary>
        public int Army_lv()
        {
            army_lv = 0;

            for (int i = 0; i < Game.tilestate.Length; i++)
            {
                // The single & evaluates both sides, so every tile's Paneltype must be a valid
                // Unit_card index even when the tile is not a fort.
                if (Game.tilestate[i].IsFort & Game.cardmaster.Unit_card[Game.tilestate[i].Paneltype].isGeneral > 0)
                {
                    if (playerID == 0 && (Game.tilestate[i].Faction == 1 || Game.tilestate[i].Faction == 3))
                    {
                        army_lv += Game.cardmaster.Unit_card[Game.tilestate[i].Paneltype].isGeneral;
                    }
                    if (playerID == 1 && (Game.tilestate[i].Faction == 2 || Game.tilestate[i].Faction == 4))
                    {
                        army_lv += Game.cardmaster.Unit_card[Game.tilestate[i].Paneltype].isGeneral;
                    }
                }
            }

            army_lv += charge;

            army_lv += invention;


            return army_lv;
        }
        public int Ritual_lv()
        {
            ritual_lv = 0;

            for (int i = 0; i < Game.tilestate.Length; i++)
            {
                if (Game.tilestate[i].IsFort & Game.cardmaster.Unit_card[Game.tilestate[i].Paneltype].isPriest > 0)
                {
                    if (playerID == 0 && (Game.tilestate[i].Faction == 1 || Game.tilestate[i].Faction == 3))
                    {
                        ritual_lv += Game.cardmaster.Unit_card[Game.tilestate[i].Paneltype].isPriest;
                    }
                    if (playerID == 1 && (Game.tilestate[i].Faction == 2 || Game.tilestate[i].Faction == 4))
                    {
                        ritual_lv += Game.cardmaster.Unit_card[Game.tilestate[i].Paneltype].isPriest;
                    }
                }
            }

            ritual_lv += invention;

            return ritual_lv;
        }
        public int Tactics_lv()
        {
            tactics_lv = 0;

            for (int i = 0; i < Game.tilestate.Length; i++)
            {
                if (Game.tilestate[i].IsFort & Game.cardmaster.Unit_card[Game.tilestate[i].Paneltype].isStrategist > 0)
                {
                    if (playerID == 0 && (Game.tilestate[i].Faction == 1 || Game.tilestate[i].Faction == 3))
                    {
                        tactics_lv += Game.cardmaster.Unit_card[Game.tilestate[i].Paneltype].isStrategist;
                    }
                    if (playerID == 1 && (Game.tilestate[i].Faction == 2 || Game.tilestate[i].Faction == 4))
                    {
                        tactics_lv += Game.cardmaster.Unit_card[Game.tilestate[i].Paneltype].isStrategist;
                    }
                }
            }

            // The cap applies before invention: strategists summing to 5 become 3, and invention 2
            // then gives 5.
            if (tactics_lv > 3)
            {
                tactics_lv = 3;
            }

            tactics_lv += invention;

            return tactics_lv;
        }

        public int Score()
        {
            score = 0;
            // Mana_gain already contains the three levels, so they enter the score twice: levels
            // 2, 1 and 3 with no mana tiles add 6 here and 6 again below.
            score += Mana_gain();
            score += Morale_gain();

            score += Army_lv();
            score += Ritual_lv();
            score += Tactics_lv();

            for (int i = 0; i < Game.tilestate.Length; i++)
            {
                // This bonus of 5 per fort counts only faction 1 for player 0 and only faction 2
                // for player 1, unlike the level and gain loops.
                if (Game.tilestate[i].IsFort)
                {
                    if (Game.tilestate[i].Faction == 1 & playerID == 0)
                    {
                        score += 5;
                    }
                    if (Game.tilestate[i].Faction == 2 & playerID == 1)
                    {
                        score += 5;
                    }
                }
            }


            return score;
        }

        public int Mana
        {
            get 
            { 
                // While treasure is set, each read replaces the stored mana with the current
                // Mana_gain, and any value assigned through the setter is lost.
                if (treasure)
                {
                    mana = Mana_gain();
                }
                return mana; 
            }
            set { mana = value; }
        }
        public int Mana_gain()
        {
            managain = 0;

            managain += Army_lv() + Ritual_lv() + Tactics_lv();

            for (int i = 0; i < Game.tilestate.Length; i++)
            {
                // Each counted fort with a nonzero Mana_gain adds that value plus its
                // Num_of_monoris result; a tile with 2 and one monoris adds 3.
                if (Game.tilestate[i].IsFort & Game.tilestate[i].Mana_gain != 0)
                {
                    if (playerID == 0 && (Game.tilestate[i].Faction == 1 || Game.tilestate[i].Faction == 3))
                    {
                        managain += Game.tilestate[i].Mana_gain + Game.tilestate[i].Num_of_monoris();
                    }
                    if (playerID == 1 && (Game.tilestate[i].Faction == 2 || Game.tilestate[i].Faction == 4))
                    {
                        managain += Game.tilestate[i].Mana_gain + Game.tilestate[i].Num_of_monoris();
                    }
                }
            }

            return managain;
        }

        public int Lord_Generation//主の在／不在
        {
            get;
            set;
        }



        public int Morale
        {
            get { return morale; }
            set { morale = value; }
        }
        /// <summary>
        /// Uses the same ownership rule as Mana_gain but leaves out the levels, so morale gain
        /// comes only from fort tiles.
        /// </summary>
        public int Morale_gain()
        {
            moralegain = 0;

            for (int i = 0; i < Game.tilestate.Length; i++)
            {
                if (Game.tilestate[i].IsFort & Game.tilestate[i].Morale_gain != 0)
                {
                    if (playerID == 0 && (Game.tilestate[i].Faction == 1 || Game.tilestate[i].Faction == 3))
                    {
                        moralegain += Game.tilestate[i].Morale_gain + Game.tilestate[i].Num_of_monoris();
                    }
                    if (playerID == 1 && (Game.tilestate[i].Faction == 2 || Game.tilestate[i].Faction == 4))
                    {
                        moralegain += Game.tilestate[i].Morale_gain + Game.tilestate[i].Num_of_monoris();
                    }
                }
            }

            return moralegain;
        }

        /// <summary>
        /// Card ID 0 marks an empty slot, which is the value Use_hand writes.
        /// </summary>
        public int number_of_hands()//手持ちの枚数
        {
            int num = 0;
            for (int i = 0; i < hand.Length; i++)
            {
                if (hand[i] != 0)
                {
                    num++;
                }
            }

            return num;
        }

        /// <summary>
        /// Slots 0 to 3; View_hand, Add_hand and Use_hand throw IndexOutOfRangeException for any
        /// other index.
        /// </summary>
        private int[] hand = new int[4];

        public int View_hand(int num)//カードを見る
        {
            return hand[num];
        }
        /// <summary>
        /// Overwrites the slot without checking whether it already holds a card.
        /// </summary>
        public void Add_hand(int num ,int card_ID)//カードを補充する
        {
            hand[num] = card_ID;
        }
        public void Use_hand(int num)//カードを使った時の処理
        {
            hand[num] = 0;
        }

        private int morale;

        private int mana;
        private int managain;

        private int moralegain;

        private int playerID;

        public Player(int playerID)
        {
            morale = 200;
            mana = 0;
            this.playerID = playerID;
            Lord_Generation = 0;
        }

        private bool actioned;
        public bool Actioned
        {
            get { return actioned; }
            set { actioned = value; }
        }

        private int army_lv;
        private int ritual_lv;
        private int tactics_lv;
        private int score;

        /// <summary>
        /// invention raises all three levels, while charge raises only Army_lv.
        /// </summary>
        public int charge;
        public int invention;

        public bool treasure;
    }
}
