/*
 * Plain record for one tutorial step. It holds an optional highlight rectangle, the tile, card or
 * turn the player must reach, and which tile, hand slot and menu input stay allowed. It also holds
 * an optional mark position and which message to show. The struct only stores these values; the
 * code that reads it decides how they apply.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace FighterGame
{
    public struct Tutorial_step
    {
        public bool is_draw_rectangle;
        public int rectangle_x;
        public int rectangle_y;
        public int rectangle_w;
        public int rectangle_h;
        public bool is_cursor_judge;
        //カーソルの動きの指向
        public bool is_selecting_tile_judge;
        public int aim_tile;
        //占領判定 目的パネルのindex代入
        public bool os_change_hand;
        public int change_card;
        public int change_hand_num;
        //カード使用時の対処をOSがするかどうかの決定

        public bool is_card_judge;
        public int judge_hand_nam;
        public int judge_card;
        //カードを使ったかどうかの判定 カードの指向
        public int judge_turn;
        //フェイズ判定

        public int contorollable_tile;
        public int controllable_hand;
        //指向以外の操作を制限
        public bool allow_menu;
        //メニューの操作許可


        //ここからマーク
        public bool is_use_mark;
        public float Mark_X;
        public float Mark_Y;


        public int mes_num;//メッセージの番号
        public int mes_length;//メッセージの長さ
    }
}
