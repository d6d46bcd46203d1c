using System.Linq;
using Xunit;
using Game = FighterGame.Game;
using tile = FighterGame.tile;

namespace FighterGame.Tests
{
    /// <summary>
    /// The board and card rules, run through the game's own classes on the static state a match
    /// sets up (no graphics device; sound goes to OpenAL's null output, see the runsettings).
    /// </summary>
    [Collection("Game statics")]
    public class BoardRulesTests
    {
        static readonly AudioMaster audio = new AudioMaster();

        // The match start of Game.Is_in_gaming (local play), with figures that carry no model.
        internal static void NewMatch()
        {
            Game.audiomaster = audio;
            Game.tutorial = new tutorial();
            Game.Player_1 = new Player(0);
            Game.Player_2 = new Player(1);
            Game.skillmaster = new SkillMaster();
            Game.cardmaster = new CardMaster();
            Game.moralemaster = new Morale_Master();
            Game.camera = new Camera(16f / 9f);
            Game.fighter = new Figure(null);
            Game.tile = new Figure[91];
            Game.Panel = new Figure[91];
            Game.tilestate = new tile[91];
            Game.particleEffect = new ParticleEffect[100];
            for (int i = 0; i < 100; i++) Game.particleEffect[i] = new ParticleEffect();
            for (int i = 0; i < 91; i++)
            {
                Game.tilestate[i] = new tile(i);
                Game.tile[i] = new Figure(null) { Position = Game.tilestate[i].Position };
                Game.Panel[i] = new Figure(null);
                if (Game.tilestate[i].Istrade | Game.tilestate[i].IsAutonomy) Game.tilestate[i].Paneltype = 1;
            }
            Game.tilestate[49].Faction = 3;
            Game.cardmaster.Set_Lord(49);
            Game.tilestate[41].Faction = 4;
            Game.cardmaster.Set_EnemyLord(41);
            Game.turn_num = 0;
        }

        // A hand slot played on a tile, confirmed the way the Confirm scene does it.
        static void Play(int hand, int tile_num)
        {
            Game.scene = Game.Scene.PLAYER_TURN;
            Game.card_effect_timer = 0;
            Game.cardmaster.Card_action(hand, tile_num);
            if (Game.scene == Game.Scene.Confirm) Game.cardmaster.Card_action(hand, tile_num);
            Game.scene = Game.Scene.PLAYER_TURN;
        }

        static int[] Neighbours(int i)
        {
            return Enumerable.Range(0, 91).Where(j => Game.tilestate[i].IsNext(j)).ToArray();
        }

        [Fact]
        public void AdjacencyIsSymmetricAndMatchesTheTilesTheCallersName()
        {
            NewMatch();
            for (int a = 0; a < 91; a++)
            {
                Assert.InRange(Neighbours(a).Length, 2, 6);
                for (int b = 0; b < 91; b++) Assert.Equal(Game.tilestate[a].IsNext(b), Game.tilestate[b].IsNext(a));
            }
            Assert.Equal(new[] { 27, 28, 40, 42, 53, 54 }, Neighbours(41));
            Assert.Equal(new[] { 35, 36, 48, 50, 61, 62 }, Neighbours(49));
            Assert.Contains(36, Neighbours(24));
            Assert.False(Game.tilestate[0].IsNext(-10));
            Assert.True(Game.tilestate[41].IsFort & Game.tilestate[49].IsFort & !Game.tilestate[36].IsFort);
            Assert.Equal(7, Game.tilestate[24].Cost);
        }

        [Fact]
        public void PositionsMirrorAsTheNetworkCodeSendsThemAndTheCursorFindsEachTile()
        {
            NewMatch();
            for (int i = 0; i < 91; i++)
            {
                tile t = Game.tilestate[i];
                int mirror = t.ColumX % 2 == 1 ? 90 - i : 89 - i;
                // Row 12 of the even columns, on the local edge, has no counterpart.
                if (t.ColumX % 2 == 1 | t.ColumY < 12)
                {
                    Assert.Equal(-t.PositionX, Game.tilestate[mirror].PositionX, 3);
                    Assert.Equal(17 - t.PositionY, Game.tilestate[mirror].PositionY, 3);
                }
                Assert.Equal(new[] { i }, Enumerable.Range(0, 91).Where(j => Game.tilestate[j].IsHit(t.PositionX + 0.5f, t.PositionY + 0.3f)).ToArray());
                Assert.InRange(t.PositionX, -5f, 5f);
                Assert.InRange(t.PositionY, -4f, 21f);
            }
            Assert.DoesNotContain(Game.tilestate, t => t.IsHit(0f, -4f));
        }

        [Fact]
        public void TheRadioControllerTakesTheCursorToTheTileItIsGiven()
        {
            NewMatch();
            radio_controller radio = new radio_controller();
            radio.set_cursor_aim(45);
            for (int i = 0; i < 1000 && !radio.is_move_end; i++) radio.update();
            Assert.True(radio.is_move_end);
            Assert.InRange(Game.fighter.PositionX, Game.tile[45].PositionX - 0.1f, Game.tile[45].PositionX + 0.1f);
            Assert.InRange(Game.fighter.PositionY, Game.tile[45].PositionY - 0.1f, Game.tile[45].PositionY + 0.1f);
        }

        [Fact]
        public void CameraShakesEndAboutWhereTheyBegan()
        {
            Camera camera = new Camera(16f / 9f);
            camera.treble_effect_large(10000);
            camera.treble_effect_middle(10000);
            camera.treble_effect_small(10000);
            for (int i = 0; i < 10000; i++) camera.effect_update();
            // The large and middle shakes take each offset back, so they end where they began
            // (kept offsets would wander some 57 and 17 units). The small one only tilts the look
            // point, by offsets that average 0 (seven spreads inside these bounds); a drift of
            // 0.003 a frame would carry it 30.
            Assert.InRange(camera.Position.X, -0.01f, 0.01f);
            Assert.InRange(camera.Look.X, -0.01f, 0.01f);
            Assert.InRange(camera.Position.Y, -0.01f, 0.01f);
            Assert.InRange(camera.Look.Y, -0.01f, 0.01f);
            Assert.InRange(camera.Look.Z, 2f - 12f, 2f + 12f);
        }

        [Fact]
        public void YieldsCountHeldBasesLevelsAndAdjacentInfantry()
        {
            NewMatch();
            Game.moralemaster.Area_culc();
            Assert.Equal(5, Game.Player_1.Mana_gain());
            Game.tilestate[36].Paneltype = 1;
            Game.tilestate[62].Paneltype = 1;
            Assert.Equal(7, Game.Player_1.Mana_gain());
            Assert.Equal(7, Game.Player_1.Morale_gain());
            // A Capitol on 24: politics level 1, its own 2 and the infantry on 36 beside it.
            Game.tilestate[24].Paneltype = 3;
            Game.tilestate[24].Mana_gain = 2;
            Game.tilestate[24].Faction = 3;
            Assert.Equal(1 + 7 + 3, Game.Player_1.Mana_gain());
            Game.tilestate[24].Bless = 1;
            Assert.Equal(1 + 7 + 4, Game.Player_1.Mana_gain());
            // The enemy castle holds the enemy's own first lord (see Game.cs, Set_EnemyLord(41)).
            Assert.Equal(5, Game.Player_2.Mana_gain());
        }

        [Fact]
        public void AreaFollowsTheFrontBasesAndMorale()
        {
            NewMatch();
            Game.tilestate[30].Paneltype = 1;
            Game.moralemaster.Area_culc();
            Assert.Equal(1, Game.tilestate[36].Faction);
            Assert.Equal(1, Game.tilestate[51].Faction);
            Assert.Equal(0, Game.tilestate[48].Faction);
            Assert.Equal(2, Game.tilestate[27].Faction);
            Assert.Equal(0, Game.tilestate[45].Faction);
            Assert.Equal(0, Game.tilestate[30].Paneltype);
            // A held base on 45 moves the local front to row 6 once morale reaches that far.
            Game.tilestate[45].Paneltype = 4;
            Game.tilestate[45].Faction = 3;
            Game.Player_1.Morale = 400;
            Game.moralemaster.Area_culc();
            Assert.Equal(1, Game.tilestate[46].Faction);
            Assert.Equal(0, Game.tilestate[44].Faction);
            Game.Player_1.Morale = 0;
            Game.moralemaster.Area_culc();
            Assert.Equal(0, Game.tilestate[46].Faction);
        }

        [Fact]
        public void CardsDrawBuildAndDiscardThroughCardAction()
        {
            NewMatch();
            Game.moralemaster.Area_culc();
            Game.Player_1.Mana = 5;
            Play(0, 49);
            Assert.NotEqual(0, Game.Player_1.View_hand(0));
            Assert.Equal(1, Game.Player_1.Mana);
            Play(1, 49);
            Assert.Equal(0, Game.Player_1.View_hand(1));
            Play(0, 36);
            Assert.Equal(1, Game.tilestate[36].Paneltype);
            Assert.Equal(0, Game.Player_1.Mana);
            Assert.Equal(1, Game.tilestate[49].Num_of_monoris());
            // A unit card on an own base tile builds the base for the tile's cost.
            Game.Player_1.Mana = 7;
            Game.Player_1.Add_hand(2, 3);
            Play(2, 24);
            Assert.Equal(3, Game.tilestate[24].Paneltype);
            Assert.Equal(0, Game.Player_1.Mana);
            Assert.True(Game.Player_1.Actioned);
            Game.Player_1.Add_hand(1, 101);
            Play(1, 90);
            Assert.True(Game.Player_1.View_hand(1) == 0 | Game.Player_1.View_hand(1) > 299);
        }

        [Fact]
        public void DamageLowersPowerUntilTheBaseFallsOrIsCaptured()
        {
            NewMatch();
            Game.cardmaster.Enemy_action(4, 45);
            // The CPU's general: power 3 and the enemy's army level 1.
            Assert.Equal(4, Game.tilestate[45].Power);
            Game.Player_1.Mana = 20;
            Game.Player_1.Add_hand(0, 4);
            Play(0, 45);
            Assert.Equal(3, Game.tilestate[45].Damage);
            Assert.Equal(1, Game.tilestate[45].Power);
            Assert.Equal(4, Game.tilestate[45].Faction);
            Assert.Equal(11, Game.Player_1.Mana);
            Game.Player_1.Add_hand(1, 101);
            Play(1, 45);
            Assert.Equal(0, Game.tilestate[45].Paneltype);
            Assert.Equal(0, Game.tilestate[45].Faction);
            // Protection adds 3; an attack that still gets through captures the base.
            Game.cardmaster.Enemy_action(4, 43);
            Game.cardmaster.Enemy_action(100, 43);
            Assert.Equal(3 + 1 + 3, Game.tilestate[43].Power);
            Game.Player_1.Mana = 20;
            Game.Player_1.Add_hand(2, 4);
            Game.tilestate[43].Player_tactics = 204;
            Play(2, 43);
            Assert.Equal(4, Game.tilestate[43].Paneltype);
            Assert.Equal(3, Game.tilestate[43].Faction);
            Assert.False(Game.tilestate[43].isProtected);
        }

        [Fact]
        public void ALordCardOnTheCastleTakesTheNextGenerationsStats()
        {
            NewMatch();
            Game.Player_1.Mana = 20;
            Game.Player_1.Add_hand(0, 1);
            Play(0, 49);
            Assert.Equal(new[] { 11, 6, 6 }, new[] { Game.tilestate[49].Power, Game.tilestate[49].Mana_gain, Game.tilestate[49].Morale_gain });
            Assert.Equal(2, Game.Player_1.Lord_Generation);
        }

        [Fact]
        public void TheCpusActionIsTheOneForTheTileItPicks()
        {
            NewMatch();
            foreach (int i in new[] { 27, 53, 40 }) Game.tilestate[i].Paneltype = 1;
            Game.tilestate[14].Paneltype = 2;
            Game.tilestate[66].Paneltype = 3;
            // Strategy 4: its own damaged base 43 is set up again (4), whatever 45 would ask.
            EnemyAI.AI_num = 4;
            Game.tilestate[43].Faction = 4;
            Game.tilestate[43].Paneltype = 4;
            Game.tilestate[43].Damage = 1;
            Game.tilestate[45].Faction = 4;
            Game.tilestate[45].Paneltype = 4;
            Assert.Equal(43, EnemyAI.Tile_for_action());
            Assert.Equal(4, EnemyAI.Enemy_action());
            // Strategy 3 with none of its cases (49 left to the area, as morale 40 does): tile 40
            // gets the ordinary action.
            EnemyAI.AI_num = 3;
            Game.tilestate[43].Faction = 0;
            Game.tilestate[45].Faction = 1;
            Game.tilestate[47].Faction = 4;
            Game.tilestate[49].Faction = 1;
            Assert.Equal(40, EnemyAI.Tile_for_action());
            Assert.Equal(4, EnemyAI.Enemy_action());
        }
    }
}
