/*
 * Plays the tutorial from its first step to step 35 by setting Game's static state directly. Each
 * play sets the selected tile and scene, runs the card action and then lets the tutorial judge.
 * EndTurn takes the place of the enemy turn: it clears charge, updates morale, runs the action the
 * enemy AI picks and refills the player's mana. Because these statics are shared, the class
 * belongs to the "Game statics" collection, and xUnit never runs it in parallel with other tests
 * in that collection.
 */
using Xunit;
using Game = FighterGame.Game;

namespace FighterGame.Tests
{
    /// <summary>
    /// The scripted tutorial against computer strategy 0, played as its messages ask, with the
    /// turn steps of Game.Is_in_gaming between the plays.
    /// </summary>
    [Collection("Game statics")]
    public class TutorialTests
    {
        static void Judge()
        {
            for (int i = 0; i < 3; i++) Game.tutorial.judge();
        }

        static void Select(int tile_num)
        {
            Game.selectingTile = tile_num;
            Judge();
        }

        static void Play(int hand, int tile_num)
        {
            Game.selectingTile = tile_num;
            Game.scene = Game.Scene.PLAYER_TURN;
            Game.card_effect_timer = 0;
            Game.cardmaster.Card_action(hand, tile_num);
            // When a card stops at the Confirm scene, a second Card_action call with the same hand
            // and tile answers it.
            if (Game.scene == Game.Scene.Confirm) Game.cardmaster.Card_action(hand, tile_num);
            Judge();
        }

        // The enemy's turn (ENEMY_STANDBY, ENEMY_TURN) and the next PLAYER_STANDBY.
        static void EndTurn()
        {
            Game.Player_2.charge = 0;
            Game.Player_1.charge = 0;
            Game.moralemaster.update();
            Game.turn_num++;
            int tile_num = EnemyAI.Tile_for_action();
            Game.cardmaster.Enemy_action(EnemyAI.Enemy_action(), tile_num);
            Assert.Equal(1, Game.tilestate[49].Paneltype);
            Game.Player_1.Actioned = false;
            Game.moralemaster.update();
            Game.Player_1.Mana = Game.Player_1.Mana_gain();
            foreach (tile t in Game.tilestate) t.is_drawed = false;
            Game.turn_num++;
            Judge();
        }

        [Fact]
        public void EveryStepCanBeDoneAsItsMessageSays()
        {
            BoardRulesTests.NewMatch();
            EnemyAI.AI_num = 0;
            // A player who never opened the skill screen (no skill points set yet).
            Game.skillmaster.skill_point_MAX = 0;
            Game.tutorial.Tutorial_start();
            Game.moralemaster.update();
            Game.Player_1.Mana = Game.Player_1.Mana_gain();
            Game.turn_num = 1;

            Select(41); Select(49); Play(0, 49); Play(0, 36); EndTurn();
            Play(0, 49); Play(0, 62); EndTurn();
            Play(0, 49); Judge(); Select(24);
            // Step 11 is reached while tile 24's cost still exceeds the player's mana, as the next
            // assertion checks. The card for tile 24 therefore waits and is played only after the
            // following EndTurn has refilled the mana.
            Assert.Equal(11, Game.tutorial.step_num);
            Assert.True(Game.Player_1.Mana < Game.tilestate[24].Cost);
            EndTurn();
            Play(0, 24); EndTurn();
            Play(0, 49); Judge(); Play(0, 76); EndTurn();
            Select(24); Play(1, 24); Select(76); Play(2, 76); Play(0, 49); Judge();
            Assert.Equal(22, Game.tutorial.step_num);
            EndTurn();
            Select(51); Select(45); Select(39); Select(47); Play(0, 47); EndTurn();
            // The general's attack on the enemy base fails, and the Thunderbolt then destroys it.
            Play(0, 49); Judge(); Play(0, 45);
            Assert.Equal(4, Game.tilestate[45].Faction);
            EndTurn();
            Play(2, 45);
            Assert.Equal(0, Game.tilestate[45].Paneltype);
            EndTurn();
            Play(1, 47);
            Assert.Equal(201, Game.tilestate[47].Player_tactics);
            EndTurn();
            Assert.Equal(35, Game.tutorial.step_num);
        }
    }
}
