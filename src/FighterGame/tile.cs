using System;
using Microsoft.Xna.Framework;

namespace FighterGame
{
    /// <summary>
    /// State of one of the 91 hex tiles: 7 columns by 13 rows, index = 13 * column + row. Row 0 is
    /// the enemy side and row 12 the local side. Odd columns sit half a row toward the enemy, so
    /// odd (column, row) touches rows row - 1 and row of the even columns beside it (41 touches
    /// 40, 42, 27, 28, 53, 54). Mirrored by x -> -x, y -> 17 - y, odd tile i lands on 90 - i and
    /// even tile i on 89 - i, as the network code sends them.
    /// </summary>
    public class tile
    {
        //列と列、行と行の間隔
        const float width = 1.6f;
        const float height = 1.8f;

        // Castles 41/49 and the base tiles, with the mana cost of each (tile 24 costs 7). Kinds
        // come in pairs that the mirror above maps onto each other; only the trash tile, on the
        // local edge, has no pair.
        static readonly int[] fort = { 41, 49, 14, 66, 24, 76, 43, 47, 45 };
        static readonly int[] fort_cost = { 10, 10, 7, 7, 7, 7, 8, 8, 9 };
        static readonly int[] trade = { 19, 71 };
        static readonly int[] autonomy = { 17, 73 };
        const int trash = 90;

        int cost;
        int power;
        int morale_gain;
        int mana_gain;

        public tile(int index)
        {
            ColumX = index / 13;
            ColumY = index % 13;
            PositionX = (ColumX - 3) * width;
            PositionY = 8.5f + (5.5f - ColumY + (ColumX % 2) * 0.5f) * height;
            int f = Array.IndexOf(fort, index);
            IsFort = f >= 0;
            cost = IsFort ? fort_cost[f] : 1;
            Istrade = Array.IndexOf(trade, index) >= 0;
            IsAutonomy = Array.IndexOf(autonomy, index) >= 0;
            Istrash = index == trash;
        }

        public int ColumX { get; private set; }
        public int ColumY { get; private set; }
        public float PositionX { get; private set; }
        public float PositionY { get; private set; }
        public Vector3 Position { get { return new Vector3(PositionX, PositionY, 0); } }

        public bool IsFort { get; private set; }
        public bool Istrade { get; set; }
        public bool IsAutonomy { get; private set; }
        public bool Istrash { get; private set; }

        /// <summary>
        /// Mana to build, attack, or cast magic or tactics here; skill 13 (building cost
        /// reduction) takes 1 off.
        /// </summary>
        public int Cost
        {
            get { return Game.skillmaster.skills[13].is_mastered ? cost - 1 : cost; }
        }

        //0:なし 1:自軍エリア 2:敵エリア 3:自軍の拠点 4:敵の拠点
        public int Faction { get; set; }
        //拠点では置かれたユニットカード、通常タイルでは1が歩兵駐屯地
        public int Paneltype { get; set; }
        public int Damage { get; set; }
        public int Bless { get; set; }
        public bool isProtected { get; set; }
        public int Player_tactics { get; set; }
        public int Enemy_tactics { get; set; }
        public bool is_drawed { get; set; }

        /// <summary>
        /// The unit's power plus its holder's army level, 3 for Protection and 1 per Bless, less
        /// the damage taken. Below 1 the base falls.
        /// </summary>
        public int Power
        {
            get
            {
                int army = 0;
                if (Faction == 1 | Faction == 3) army = Game.Player_1.Army_lv();
                if (Faction == 2 | Faction == 4) army = Game.Player_2.Army_lv();
                return power + army + (isProtected ? 3 : 0) + Bless - Damage;
            }
            set { power = value; }
        }
        // Each Bless also adds 1 to both gains.
        public int Morale_gain { get { return morale_gain + Bless; } set { morale_gain = value; } }
        public int Mana_gain { get { return mana_gain + Bless; } set { mana_gain = value; } }

        /// <summary>
        /// Number of infantry bases next to this tile.
        /// </summary>
        public int Num_of_monoris()
        {
            int num = 0;
            for (int i = 0; i < Game.tilestate.Length; i++)
            {
                tile t = Game.tilestate[i];
                if (IsNext(i) & !t.IsFort & !t.Istrade & !t.IsAutonomy & t.Paneltype == 1) num++;
            }
            return num;
        }

        /// <summary>
        /// Whether tile num is a neighbour; symmetric, and false for a tile itself and for a
        /// negative num (no tile).
        /// </summary>
        public bool IsNext(int num)
        {
            int x = num / 13;
            int y = num % 13;
            if (x == ColumX) return Math.Abs(y - ColumY) == 1;
            if (Math.Abs(x - ColumX) != 1) return false;
            int odd_row = (ColumX % 2 == 1) ? ColumY : y;
            int even_row = (ColumX % 2 == 1) ? y : ColumY;
            return even_row == odd_row - 1 | even_row == odd_row;
        }

        /// <summary>
        /// Whether point (x, y) is on this hex: every board point belongs to the nearest tile
        /// centre.
        /// </summary>
        public bool IsHit(float x, float y)
        {
            float dx = Math.Abs(x - PositionX);
            float dy = Math.Abs(y - PositionY);
            return dy <= height / 2 & dx * width + dy * height / 2 <= (width * width + height * height / 4) / 2;
        }

        /// <summary>
        /// Removes Protection and both sides' tactics (Disintegrate, Disaster); the base stays.
        /// </summary>
        public void Tile_reset()
        {
            isProtected = false;
            Player_tactics = 0;
            Enemy_tactics = 0;
        }

        // Green for the local side, red for the enemy, blue for neutral; base tiles brighter and
        // the trash tile grey.
        public Vector3 TileColor
        {
            get
            {
                Vector3 c = new Vector3(-0.2f, -0.2f, 0.1f);
                if (Faction == 1 | Faction == 3) c = new Vector3(-0.2f, 0.1f, -0.2f);
                if (Faction == 2 | Faction == 4) c = new Vector3(0.1f, -0.2f, -0.2f);
                if (Istrash) c = new Vector3(-0.3f, -0.3f, -0.3f);
                return IsFort ? c + new Vector3(0.2f) : c;
            }
        }
        public Vector3 TileColor_isHit { get { return TileColor + new Vector3(0.3f); } }
        public Vector3 TileColor_isNext { get { return TileColor + new Vector3(0.15f); } }
        // Trade city and autonomy pieces are gold.
        public Vector3 PanelColor
        {
            get { return (Istrade | IsAutonomy) ? new Vector3(0.3f, 0.2f, -0.3f) : TileColor * 2; }
        }
    }
}
