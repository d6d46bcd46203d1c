/*
 * Moves Game.fighter toward a tile's position by 0.1 on each axis per update call, until it lies
 * within 0.1 of the target on both axes. set_cursor_aim picks the tile and starts the move. update
 * does nothing while is_move_end is set, which the constructor does, so the fighter stays put
 * until a target is given.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FighterGame
{
    public class radio_controller
    {
        /// <summary>
        /// カーソルの移動が終わったかのフラグ
        /// </summary>
        public bool is_move_end;

        /// <summary>
        /// カーソルを動かす目標座標
        /// </summary>
        float cursor_aim_x;
        float cursor_aim_y;

        public void set_cursor_aim(int tile_num)
        {
            cursor_aim_x = Game.tile[tile_num].PositionX;
            cursor_aim_y = Game.tile[tile_num].PositionY;
            is_move_end = false;
        }

        public void update()
        {

            if (is_move_end)
            {
                return;
            }

            // Each axis steps on its own, so the path runs diagonally. With Y already in range, X
            // going from 1.0 toward 1.35 passes 1.1, 1.2 and 1.3, and then counts as arrived.
            if (Game.fighter.PositionX > cursor_aim_x)
            {
                Game.fighter.PositionX -= 0.1f;
            }
            if (Game.fighter.PositionX < cursor_aim_x)
            {
                Game.fighter.PositionX += 0.1f;
            }
            if (Game.fighter.PositionY > cursor_aim_y)
            {
                Game.fighter.PositionY -= 0.1f;
            }
            if (Game.fighter.PositionY < cursor_aim_y)
            {
                Game.fighter.PositionY += 0.1f;
            }


            // The open box of width 0.2 around the target is wider than one step, so a step can
            // land inside it.
            if (Game.fighter.PositionX > (cursor_aim_x - 0.1f) &
                Game.fighter.PositionY > (cursor_aim_y - 0.1f) &
                Game.fighter.PositionX < (cursor_aim_x + 0.1f) &
                Game.fighter.PositionY < (cursor_aim_y + 0.1f))
            {
                is_move_end = true;
            }
        }

        public radio_controller()
        {
            is_move_end = true;
        }

    }
}
