/*
 * Runs a two-sided, turn-based board game on a 91-tile hex board inside the XNA game loop. The
 * opponent is the computer, a LIVE PlayerMatch session or a SystemLink session. Update walks a
 * chain of front-end stages each frame: splash countdown, controller pick, storage choice and save
 * load, tutorial, manual, skill setup, mode menu, matchmaking and opponent pick. The tutorial,
 * network and computer branches hand the frame to Is_in_gaming, which moves the static scene field
 * through standby, turn, transition and result states. Draw repeats the same stage checks, first
 * rendering the status and tile-info panels into their own render targets, then the board, hand
 * slots and overlays. Board and effect state live in static fields that other classes read and
 * set, and network play trades one packed integer of turn, tile and card per frame.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using System.IO;
using System.Xml.Serialization;


namespace FighterGame
{
    /// <summary>
    /// 
    /// 主処理クラス
    /// 
    /// </summary>
    public class Game : Microsoft.Xna.Framework.Game
    {
        // Maximum number of players allowed in one network session.
        const int maxGamers = 2;
        // How many of those players can be local (not networked over a link).
        const int maxLocalGamers = 1;

        /// <summary>
        /// Created in the constructor, which also hooks its PreparingDeviceSettings event;
        /// LoadContent and Draw use its device for every render target.
        /// </summary>
        GraphicsDeviceManager graphics;
        /// <summary>
        /// Shared by all 2D drawing. Helpers such as DrawString and draw_hand only queue sprites,
        /// so their caller must already have called Begin and must call End afterwards.
        /// </summary>
        SpriteBatch spriteBatch;

        /// <summary>
        /// テキストフォント
        /// </summary>
        public static SpriteFont Messagefont;

        /// <summary>
        /// ボタンフォント
        /// </summary>
        SpriteFont Buttonfont;

        /// <summary>
        /// 数字フォント
        /// </summary>
        public static SpriteFont Bigfont;

        /// <summary>
        /// While false, Update stays on the mode menu. A mode choice, an accepted invite or the
        /// tutorial sets it; leaving a match or confirming a result clears it.
        /// </summary>
        bool gamemode_selected;
        /// <summary>
        /// In computer play, false shows the opponent list and true runs the match; the mode menu
        /// clears it on every frame it runs.
        /// </summary>
        bool selected_enemy;

        /// <summary>
        /// Stepped once per PLAYER_TURN frame in Is_in_gaming, after the clock and overlay checks
        /// have let the frame through.
        /// </summary>
        public static radio_controller radio_controller;

        /// <summary>
        /// カメラ
        /// </summary>
        public static Camera camera;

        /// <summary>
        /// プレイヤーキャラ
        /// </summary>
        public static Figure fighter;

        /// <summary>
        /// タイル本体
        /// </summary>
        public static Figure[] tile;

        /// <summary>
        /// パネル
        /// </summary>
        public static Figure[] Panel;

        /// <summary>
        /// 背景
        /// </summary>
        public static Figure[] BackGround_Tile;

        /// <summary>
        /// タイル選択枠
        /// </summary>
        public static Figure Mark;

        /// <summary>
        /// Six copies of each role model per tile, laid out in blocks of tile.Length, so the copy
        /// for a tile is tile.Length * (Paneltype - 1) + tile; Paneltype 2 on tile 10 is entry 91 +
        /// 10 = 101.
        /// </summary>
        Figure[] card_panel;

        /// <summary>
        /// Flat model that carries the Status_texture render target beside the cursor during
        /// PLAYER_TURN.
        /// </summary>
        Figure status_model;
        Figure status_cover;

        /// <summary>
        /// Flat model that carries the Panel_Status_texture render target over the selected tile
        /// during PLAYER_TURN.
        /// </summary>
        Figure panel_model;

        Texture2D Glass;
        /// <summary>
        /// Ring drawn on the menu background; its size and fade both come from shockwavealpha.
        /// </summary>
        Texture2D Shock_wave;
        Texture2D Menu_back;
        /// <summary>
        /// Card art indexed directly by card number: 0 blank, 1–6, 100–105 and 200–205 each their
        /// own image, 300–305 all sharing the excard image. Every other slot stays null, so only
        /// these numbers have art to draw.
        /// </summary>
        Texture2D[] Card;
        Texture2D[] skillicon;
        /// <summary>
        /// Half-transparent overlay that draw_hand lays over a card its rules reject for the
        /// selected tile.
        /// </summary>
        Texture2D Unablecard;
        Texture2D Card_blank;
        Texture2D Panel_info;
        Texture2D Frame;
        Texture2D Pad_A;
        Texture2D Pad_B;
        Texture2D Pad_X;
        Texture2D Pad_Y;
        /// <summary>
        /// RedBar and GreenBar serve as plain colored strips: red for draw_rectangle outlines,
        /// green for skill level bars and draw_fill_rectangle borders.
        /// </summary>
        Texture2D RedBar;
        Texture2D GreenBar;
        Texture2D Status_panel;
        /// <summary>
        /// Status_panel1 to Status_panel4 are layered by Draw_Status; panels 2 to 4 slide into
        /// place while draw_levelpanel_triger counts down, and panel 1 stays fixed.
        /// </summary>
        Texture2D Status_panel1;
        Texture2D Status_panel2;
        Texture2D Status_panel3;
        Texture2D Status_panel4;
        Texture2D logo;
        /// <summary>
        /// Splash image that Draw fades in and out while rallazo_timer is positive.
        /// </summary>
        Texture2D Rallazologo;
        Texture2D skillinfoframe;

        //グローバルで宣言したのは特に理由はありません……
        public static int turn_num = 0;
        /// <summary>
        /// Shared tutorial state; Update's tutorial branch runs whenever its istutorial flag is
        /// set, ahead of the manual, skill setup and menu branches.
        /// </summary>
        public static tutorial tutorial = new tutorial();

        /// <summary>
        /// History of recent frames for the turn effect. Whenever render_target_changer is set,
        /// Draw shifts the chain by one and renders the live frame into index 0; turn_effect_drawer
        /// then composites the chain.
        /// </summary>
        RenderTarget2D[] renderTarget;
        /// <summary>
        /// 450×450 target that Draw refills with Draw_Status at the start of every frame, before
        /// anything reaches the back buffer.
        /// </summary>
        RenderTarget2D Status_texture;
        /// <summary>
        /// 500×300 target that Draw refills with Draw_panel_info each frame. It stays blank while
        /// no tile is selected, because Draw_panel_info returns early then.
        /// </summary>
        RenderTarget2D Panel_Status_texture;

        /// <summary>
        /// Player_1 is the local side and Player_2 the opponent, computer or remote; Is_in_gaming
        /// replaces both with new objects whenever a match is set up.
        /// </summary>
        public static Player Player_1;
        public static Player Player_2;

        GamerProfile gamerProfile;
        /// <summary>
        /// Picture of the profile on the chosen pad, read only when that profile is signed in to
        /// LIVE.
        /// </summary>
        Texture2D gamericon;
        /// <summary>
        /// Remote gamer's picture, fetched during match setup and only when the local profile is
        /// signed in to LIVE.
        /// </summary>
        Texture2D enemyicon;
        /// <summary>
        /// Gamertag whose picture was last fetched; the mode menu refetches gamericon when the
        /// pad's current gamertag differs from it.
        /// </summary>
        string playertag;

        /// <summary>
        /// Recomputed on every frame of a result scene and added to gamedate.EXP once, when the
        /// result is confirmed.
        /// </summary>
        int exp_gain;


        public static SkillMaster skillmaster;
        /// <summary>
        /// When true, Update shows skill setup instead of the menu or a match. Each choice on the
        /// mode menu sets it, so setup comes between picking a mode and the next step.
        /// </summary>
        bool skill_build_mode;
        /// <summary>
        /// Highlighted skill line, kept within 0..4 by wrapping in skill_setting_update.
        /// </summary>
        int skill_now_selecting;

        /// <summary>
        /// Game state of each tile, parallel to tile and Panel and indexed by tile number 0..90;
        /// replaced with fresh objects at match setup.
        /// </summary>
        public static tile[] tilestate;
        /// <summary>
        /// Set to 91 in LoadContent; it sizes tile, tilestate and Panel, and card_panel holds six
        /// times as many entries.
        /// </summary>
        int tile_number;

        /// <summary>
        /// Tile under the cursor, or -10 when SelectingTile_Scan finds none, so readers test for a
        /// negative value before indexing with it. During a network enemy turn it is set from the
        /// peer's packets instead.
        /// </summary>
        public static int selectingTile;

        /// <summary>
        /// Serves two roles: the cursor speed boost in PLAYER_TURN, and ten times the camera orbit
        /// angle in the turn transitions and in P-held camera mode, since CameraRole divides it by
        /// 10.
        /// </summary>
        float curSpeed;
        /// <summary>
        /// Radius of the camera orbit: clamped to 2..20 in P-held camera mode, eased toward 80 and
        /// then back toward 5.6 during turn transitions.
        /// </summary>
        float Camera_distance;
        /// <summary>
        /// Last non-negative selectingTile, starting at 0. The camera follows this tile, so it
        /// keeps a valid index while the cursor is off the board, and Draw compares it with
        /// selectingTile to detect a new selection.
        /// </summary>
        int last_selecting_tile;

        /// <summary>
        /// Pool of 100 effects drawn additively in every match frame and replaced with fresh
        /// instances at match setup.
        /// </summary>
        public static ParticleEffect[] particleEffect;
        /// <summary>
        /// Falling-snow effect drawn behind the board in every match frame.
        /// </summary>
        ParticleEffect Snoweffect;
        /// <summary>
        /// Pool of 20 hit-count markers; hit_effect_update spawns each marker into the first slot
        /// that is not alive.
        /// </summary>
        ParticleEffect[] HitEffecct;
        /// <summary>
        /// Markers still to spawn for the current attack; counts down to 0.
        /// </summary>
        public static int hit_times = 0;
        public static int num_of_hit = 0; // hit count of the last attack
        /// <summary>
        /// Frames left before the next marker spawns.
        /// </summary>
        public static int hit_interval = 0;
        public static int counter_lifetime = 0; //ヒットカウンターの持続時間
        int effect_relord_timer;

        /// <summary>
        /// Match flow runs PLAYER_STANDBY, PLAYER_TURN, ENEMY_TURN_TRANS, ENEMY_STANDBY,
        /// ENEMY_TURN, PLAYER_TURN_TRANS and back to PLAYER_STANDBY. Menu, Confirm and Exit_Confirm
        /// are overlays entered from PLAYER_TURN that return to it; Win, Lose and Draw end the
        /// match. NONE is the scene on the mode menu and the value init holds once setup has run.
        /// </summary>
        public enum Scene
        { 
            NONE,
            PLAYER_STANDBY,
            PLAYER_TURN,
            ENEMY_TURN_TRANS,
            ENEMY_STANDBY,
            ENEMY_TURN,
            PLAYER_TURN_TRANS,
            GAMEOVER,
            Menu,
            Confirm,
            Exit_Confirm,
            Win,
            Lose,
            Draw,
        };

        /// <summary>
        /// Scene a new match opens in. Any value other than NONE makes Is_in_gaming rebuild the
        /// board on its next call and then copy the value into scene; PLAYER_TURN_TRANS gives the
        /// local side the first move and ENEMY_TURN_TRANS the opponent.
        /// </summary>
        Scene init;
        /// <summary>
        /// Static so other classes can change it, as confirm_use_card does when a play needs
        /// confirmation.
        /// </summary>
        public static Scene scene;

        GamePadState gpStatePre;

        public static CardMaster cardmaster;
        public static Morale_Master moralemaster;

        /// <summary>
        /// Who moves first: 0 until decided, then the value the network host drew, where 1 lets the
        /// host start and 2 the joiner. Computer play fixes it to 1.
        /// </summary>
        int atacker;

        /// <summary>
        /// Set once the first mover is known. The network branch then runs the match, and from then
        /// on an empty session sends the player back to the menu.
        /// </summary>
        bool first_atacker_decided;

        public static Random random = new Random();

        /// <summary>
        /// Phase advanced by 0.03 each match frame; Draw turns it into the background tiles' alpha
        /// as 0.10 + 0.05 * sin(phase).
        /// </summary>
        float Background_alpha;

        /// <summary>
        /// Turn clock in frames, counted down only in network play. PLAYER_STANDBY resets it to
        /// 3000, about 50 seconds at 60 updates a second, and Draw shows it divided by 100.
        /// </summary>
        int Thinking_timer=6000;
        //
        //マルチ用
        //

        int score;
        int[] Max_score;
        /// <summary>
        /// Save record. While dataStatus is "lord", Update rebuilds a default record, which
        /// LordGameDate may replace from storage; result confirmation and leaving skill setup write
        /// it back.
        /// </summary>
        GameData gamedate = default(GameData);

        /// <summary>
        /// Null whenever there is no session; in network mode Update and Draw take a null session
        /// as the matchmaking screen.
        /// </summary>
        NetworkSession networkSession;
        PacketWriter packetWriter = new PacketWriter();
        PacketReader packetReader = new PacketReader();

        /// <summary>
        /// Set when a session call fails or a session ends; the next mode-menu or matchmaking draw
        /// shows a fixed MessageTable line and clears it.
        /// </summary>
        string errorMessage;

        /// <summary>
        /// Turned on in the first frame of controller selection; the storage step below waits for
        /// it.
        /// </summary>
        bool show_signin;

        bool isHost;

        /// <summary>
        /// True for both LIVE and SystemLink play; it selects the network branches in Update and
        /// the clock and packet code in Is_in_gaming.
        /// </summary>
        bool Network_mode;
        /// <summary>
        /// With Network_mode, picks SystemLink sessions instead of PlayerMatch ones.
        /// </summary>
        bool Local_match;

        bool Room_selected;

        /// <summary>
        /// Cursor position as sent, already mirrored into the peer's view of the board.
        /// </summary>
        Vector3 Position_for_sending;
        /// <summary>
        /// Turn field of the packed action: turn_num once the local side has ended its turn,
        /// turn_num - 1 before that.
        /// </summary>
        int Action_for_sending;
        /// <summary>
        /// Card number played this frame, or 0 for none.
        /// </summary>
        int UseCard_for_sending;
        /// <summary>
        /// Mirrored tile code; the peer subtracts 1 to get its own tile index, and 0 means no tile.
        /// </summary>
        int SelectingTile_for_sending;
        int Paneltype_for_sending;

        /// <summary>
        /// Last cursor position read from the peer, already mirrored by the sender.
        /// </summary>
        Vector3 Position_for_reading;
        /// <summary>
        /// Highest turn field read from the peer's packets this frame; a value equal to turn_num
        /// means the peer has ended its turn.
        /// </summary>
        int Action_for_reading;
        int UseCard_for_reading;
        int Paneltype_for_reading;
        /// <summary>
        /// Peer's tile code, 1..91 whenever a card comes with it.
        /// </summary>
        int Selecting_tile_for_reading;

        /// <summary>
        /// Tile whose panel panel_effecter is animating.
        /// </summary>
        public static int panel_num;

        /// <summary>
        /// Frames left of the panel animation, started at 40; turns cannot end and the lord checks
        /// wait while it is nonzero.
        /// </summary>
        public static int panel_effect_timer;
        /// <summary>
        /// Frames left of the turn overlay, started at 60 by turn_effecter. The computer opponent
        /// acts only once it is zero, and each turn end resets it to 0.
        /// </summary>
        public static int turn_effect_timer;

        int last_send;
        int last_receive;
        int last_decorded;

        /// <summary>
        /// Packed as turn + 100 * tile code + 10000 * card; the turn and the tile code each fit in
        /// two decimal digits.
        /// </summary>
        int Player_actions_for_sending;
        int Player_actions_for_confirming;
        int Player_actions_for_Reading;

        int sended_count;
        int readed_count;

        public static AudioMaster audiomaster;

        /// <summary>
        /// Set by turn_effecter. For one Draw call it makes the live frame render into
        /// renderTarget[0] after the history shift, and Draw clears it at the end of that call.
        /// </summary>
        public static bool render_target_changer;

        /// <summary>
        /// Set by turn_effecter and cleared whenever a turn transition finishes.
        /// </summary>
        public static bool turn_effect_started;

        /// <summary>
        /// Frames left of the card fly-up, started at 80; as with panel_effect_timer, turns cannot
        /// end while it is nonzero.
        /// </summary>
        public static int card_effect_timer;
        /// <summary>
        /// Card number whose art the fly-up draws; it indexes Card.
        /// </summary>
        public static int card_effecter_card_num;
        /// <summary>
        /// Screen position of the flying card, starting at (730, 720) and rising.
        /// </summary>
        public static Vector2 card_effect_position;

        //
        //システムメッセージ
        //
        public static int Message_lifetime;
        /// <summary>
        /// Screen x of the system message text; the strip behind it spans the full width.
        /// </summary>
        public static int Head_position;
        /// <summary>
        /// Text of the single system message; each new post replaces the previous one.
        /// </summary>
        public static string mes_string;

        Texture2D Manual;
        /// <summary>
        /// Vertical offset of the 8100-pixel-tall manual, kept between -7500 and 100 while it
        /// scrolls.
        /// </summary>
        int manual_y_pos;
        bool is_show_manual;

        Texture2D quick_help;
        /// <summary>
        /// Toggled by Space or Start during a match. While set, the help image covers the screen
        /// and PLAYER_TURN input and turn ending are skipped.
        /// </summary>
        bool isShowing_quick_help;

        /// <summary>
        /// Phase of the shimmer on 300-range cards, advanced by 0.1 on every draw_hand call, so
        /// four or more times a frame.
        /// </summary>
        float excardflash;

        /// <summary>
        /// Async handle from the storage device selector; every save path checks dataStatus and
        /// then IsCompleted on it before touching storagedevice.
        /// </summary>
        IAsyncResult result;
        /// <summary>
        /// Set once the storage step has run; it moves Update on to the "lord" stage.
        /// </summary>
        bool strage_decided;

        /// <summary>
        /// Device returned by the selector; null when the player closes the selector without
        /// choosing.
        /// </summary>
        StorageDevice storagedevice;

        Texture2D bigframe;

        /// <summary>
        /// Frame counter that drives the menu tile waves and the menu background's brightness.
        /// </summary>
        int opbacktimer = 0;

        /// <summary>
        /// False until the first Draw has cleared every history target.
        /// </summary>
        bool bulaready;
        /// <summary>
        /// Radius in pixels of the menu ring; it grows by 50 every drawn menu frame, wraps to 0
        /// after 1400 and fades as it grows.
        /// </summary>
        int shockwavealpha;

        /// <summary>
        /// Hand slot and tile stored by confirm_use_card and played when Confirm is accepted.
        /// </summary>
        public static int hand_num_for_use;
        public static int tile_num_for_use;

        /// <summary>
        /// Hold counters for isStick_using and isDpad_using, one per direction; each counts frames
        /// held and drops to 0 on release.
        /// </summary>
        int up_counter;
        int down_counter;
        int right_counter;
        int left_counter;
        int Dup_counter;
        int Ddown_counter;
        int Dright_counter;
        int Dleft_counter;

        /// <summary>
        /// Storage stage as text: "" before the storage choice, "lord" while the record loads, then
        /// "lorded", "no_device", "error" or "saved". Save paths skip only "no_device".
        /// </summary>
        string dataStatus = "";

        /// <summary>
        /// Set once the marketplace has been shown from the mode menu in trial mode.
        /// </summary>
        bool market_shown;


        /// <summary>
        /// Save record written as XML to saveData.xml. scores and turns hold one entry per opponent
        /// index, sized AI_num_Max + 2; turns start at 50 and fall only when a win takes fewer
        /// turns.
        /// </summary>
        [Serializable]
        public struct GameData{
           public int[] set_skill;
           public int[] scores;
           public int[] turns;
           public int win_num;
           public int lose_num;
           public int EXP;
        }

        // 3.1 drew additive passes as SourceAlpha/One; BasicEffect output is premultiplied now, so One/One.
        readonly BlendState AdditiveOneOne = new BlendState { ColorSourceBlend = Blend.One, AlphaSourceBlend = Blend.One, ColorDestinationBlend = Blend.One, AlphaDestinationBlend = Blend.One };

        /// <summary>
        /// Frames left of the status panel intro: set to 60 when the selection changes and counted
        /// down in Draw_Status. Above 50 the 3D panel snaps to the cursor, under 50 it slides, and
        /// under 30 it rises.
        /// </summary>
        int draw_levelpanel_triger;

        /// <summary>
        /// Splash length in frames, about two seconds at 60 updates a second; while it is positive
        /// Update returns early and Draw shows only the splash.
        /// </summary>
        int rallazo_timer = 120;

        /// <summary>
        /// y of the middle copy of the scrolling help text; copies sit 1000 pixels apart, and the
        /// value drops by one per drawn match frame, wrapping from -1000 to 1000.
        /// </summary>
        int scrollhelp_y = 720;

        /// <summary>
        /// x of the tutorial message strip; Update scrolls it and draw_scrolling_message wraps it.
        /// </summary>
        public static int scrolling_message_x;

        /// <summary>
        /// Polled once at the top of each Update. Several match handlers call its Update again
        /// right after acting on a press, so the checks that run later in the same frame read a new
        /// poll.
        /// </summary>
        readonly InputState InputState = new InputState();

        /// <summary>
        /// Set by the first accepted invite; the matchmaking step then joins the invited session
        /// instead of reading menu input, and clears it.
        /// </summary>
        bool invited;

        /// <summary>
        /// Sets up the back buffer size, content root, device-settings hook, gamer services and
        /// invite handling; the content itself loads later in LoadContent.
        /// </summary>
        public Game()
        {
            graphics = new GraphicsDeviceManager(this);

            // The fixed 1280×720 size matches the hard-coded screen rectangles and the size of
            // every history render target.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;

            Content.RootDirectory = "Content";
            graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);
            //ゲームパッドが接続されたら通知
            GamerServicesComponent gsc = new GamerServicesComponent(this);
            // Registers gamer services, which the sign-in, Guide, storage and network calls in
            // this class depend on.
            Components.Add(gsc);
            //招待側から通知
            NetworkSession.InviteAccepted += new EventHandler<InviteAcceptedEventArgs>(InviteAcceptedEventHandler);
        }//コンストラクタ

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            this.Window.Title = "AXHE";
            IsFixedTimeStep = true;
            // 167000 ticks is 16.7 ms, so the fixed step runs at about 60 updates a second. Every
            // frame-count timer below (rallazo_timer, Thinking_timer, the effect timers) assumes
            // this rate.
            TargetElapsedTime = new TimeSpan(167000);

            // Initializes the components and then calls LoadContent.
            base.Initialize();
        }//定数初期化



        /// <summary>
        /// Response to the InviteAccepted event, where
        /// the player receive an invitation to join a game
        /// 招待待ち
        /// </summary>
        void InviteAcceptedEventHandler(object sender, InviteAcceptedEventArgs e)
        {
            spriteBatch.Begin();
            DrawString("Joining session from invite...", 50, 650);
            spriteBatch.End();
            // The joiner starts as the side that waits; once a session exists, the first-mover
            // exchange in Update overwrites init.
            isHost = false;
            init = Game.Scene.ENEMY_TURN_TRANS;

            // These flags route the following Update frames into the network branches.
            gamemode_selected = true;
            Network_mode = true;
            Local_match = false;
            // On the first invite the player passes through skill setup first, so no join happens
            // here; UpdateMenuScreen joins once setup ends and it sees invited. A later invite
            // that arrives while setup is off joins right away below.
            if (!invited)
            {
                skill_build_mode = true;
                invited = true;
            }


            // Any current session is disposed before another is joined.
            if (networkSession != null)
            {
                networkSession.Dispose();
                networkSession = null;
            }

            if (!skill_build_mode) //ネットモードの動作
            {
                try
                {
                    // Try to join the session.
                    Room_selected = true;
                    // Joins the session of the accepted invite, with one local gamer.
                    networkSession = NetworkSession.JoinInvited(
                                                    maxLocalGamers);

                    // Hook session events.
                    HookSessionEvents();
                }
                catch (Exception ex)
                {
                    // If anything went wrong, display the error.
                    Room_selected = false;
                    // Shown later by DrawSelectModeScreen or DrawMenuScreen, which display a fixed
                    // message in place of this text.
                    errorMessage = ex.Message;
                }
            }
        }

        /// <summary>
        /// Hosts an open session for up to two gamers with one of them local: PlayerMatch for LIVE,
        /// SystemLink when Local_match is set. A throwing call leaves networkSession unchanged and
        /// records the message.
        /// </summary>
        private void CreateSession()
        {
            spriteBatch.Begin();
            DrawString("Creating session...", 50, 650);
            spriteBatch.End();
            try
            {
                if (!Local_match) networkSession = NetworkSession.Create(
                          NetworkSessionType.PlayerMatch, maxLocalGamers, maxGamers);
                if (Local_match) networkSession = NetworkSession.Create(
                         NetworkSessionType.SystemLink, maxLocalGamers, maxGamers);

                // Reached only when the create call did not throw; the session's end event is what
                // later clears networkSession.
                HookSessionEvents();
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
            }
        }

        /// <summary>
        /// Like CreateSession, but the extra arguments reserve one private slot and pass no
        /// properties, so with two gamers the one free place is kept for an invited player.
        /// </summary>
        private void Create_private_Session()
        {
            spriteBatch.Begin();
            DrawString("Creating session...", 50, 650);
            spriteBatch.End();
            try
            {
                if (!Local_match) networkSession = NetworkSession.Create(
                          NetworkSessionType.PlayerMatch, maxLocalGamers, maxGamers, 1, null);
                if (Local_match) networkSession = NetworkSession.Create(
                         NetworkSessionType.SystemLink, maxLocalGamers, maxGamers, 1, null);

                HookSessionEvents();
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
            }
        }

        //ここから先はメソッドとコールバック

        private void JoinSession()
        {
            // Searches sessions of the current type and joins the first one found. Finding none,
            // or a throwing call, leaves networkSession unset, which UpdateMenuScreen takes as the
            // cue to host instead.
            spriteBatch.Begin();
            DrawString("Joining session...", 50, 650);
            spriteBatch.End();
            if (!Local_match)
            {
                try
                {
                    using (AvailableNetworkSessionCollection availableSessions =
                                            NetworkSession.Find(
                                               NetworkSessionType.PlayerMatch,
                                               maxLocalGamers, null))
                    {
                        // No session found: record the message and return, so the caller falls
                        // back to hosting.
                        if (availableSessions.Count == 0)
                        {
                            errorMessage = "No network sessions found.";
                            return;
                        }

                        // If we have found one, join the first session
                        if (invited)
                        {
                            // A pending invite takes precedence over the search result and is used
                            // only once.
                            invited = false;
                            networkSession = NetworkSession.JoinInvited(
                                                    maxLocalGamers);
                        }
                        else
                        {
                            // Joins the first session in the found list.
                            networkSession =
                            NetworkSession.Join(availableSessions[0]);
                        }

                        HookSessionEvents();
                    }
                }
                catch (Exception e)
                {
                    errorMessage = e.Message;
                }
            }

            if (Local_match)
            {
                try
                {
                    // SystemLink search for play on the local network; a pending invite is not
                    // consulted here.
                    using (AvailableNetworkSessionCollection availableSessions =
                                            NetworkSession.Find(
                                               NetworkSessionType.SystemLink,
                                               maxLocalGamers, null))
                    {
                        if (availableSessions.Count == 0)
                        {
                            errorMessage = "No network sessions found.";
                            return;
                        }

                        // If we have found one, join the first session
                        networkSession =
                        NetworkSession.Join(availableSessions[0]);

                        HookSessionEvents();
                    }
                }
                catch (Exception e)
                {
                    errorMessage = e.Message;
                }
            }
        }

        /// <summary>
        /// Helper method hooks session event notifications.
        /// </summary>
        private void HookSessionEvents()
        {
            // Every create or join path calls this right after succeeding; SessionEnded is the
            // handler that sets networkSession back to null.
            networkSession.GamerJoined += GamerJoinedEventHandler;
            networkSession.SessionEnded += SessionEndedEventHandler;
        }

        /// <summary>
        /// This event handler will be called whenever a new gamer joins the session.
        /// </summary>
        private void GamerJoinedEventHandler(object sender,
                                             GamerJoinedEventArgs e)
        {
            int gamerIndex = networkSession.AllGamers.IndexOf(e.Gamer);
        }

        /// <summary>
        /// Event handler notices when the host or local gamer leaves the session.
        /// </summary>
        void SessionEndedEventHandler(object sender, NetworkSessionEndedEventArgs e)
        {
            // The reason serves only as a flag for the menus, which show a fixed message instead
            // of this text.
            errorMessage = e.EndReason.ToString();

            // Disposing and nulling here lets the null checks that follow networkSession.Update in
            // Update see the ended session in the same frame.
            networkSession.Dispose();
            networkSession = null;

        }

        /// <summary>
        /// Internal helper for reading all incoming data from the network.
        /// </summary>
        private void ReadIncomingPackets(LocalNetworkGamer gamer)
        {
            // Keep reading as long as incoming packets are available.
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;

                // Read a single packet from the network.
                gamer.ReceiveData(packetReader, out sender);

                // Discard packets sent by local gamers: we already know their state!
                if (sender.IsLocal)
                    continue;

                fighter.Position = packetReader.ReadVector3();
            }
        }

        //リソースの読み込み、キャラクターの初期化
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Messagefont draws the text, DrawButton draws single characters in Buttonfont, and
            // Bigfont draws large numbers and titles.
            Messagefont = Content.Load<SpriteFont>("Messagetable");
            Buttonfont = Content.Load<SpriteFont>("xboxControllerSpriteFont");
            Bigfont = Content.Load<SpriteFont>("DefaultFont");
            // Placeholders; match setup replaces both players.
            Player_1 = new Player(0);
            Player_2 = new Player(1);

            skillmaster = new SkillMaster();



            moralemaster = new Morale_Master();

            // The camera takes the viewport's aspect ratio, 1280/720 with the preferred size.
            camera = new Camera(GraphicsDevice.Viewport.AspectRatio);
            camera.PositionZ = 5.00f;
            camera.PositionY = 0.00f;
            camera.Look = new Vector3(0.0f, 10.0f, 0.0f);
            // Hands the service provider to effect_contents_lorder before any ParticleEffect below
            // is created.
            effect_contents_lorder.lord(Services);
            particleEffect = new ParticleEffect[100];
            for (int i = 0; i < particleEffect.Length; i++)
            {
                particleEffect[i] = new ParticleEffect();
            }

            HitEffecct = new ParticleEffect[20];
            //バトルの効果用のインスタンス
            for (int i = 0; i < HitEffecct.Length; i++)
            {
                HitEffecct[i] = new ParticleEffect();
            }

            Snoweffect = new ParticleEffect();
            Snoweffect.Snow_particle();



            // The cursor the player steers; Is_in_gaming spins it about Z and bobs it in Z during
            // every match frame.
            fighter = new Figure(Content.Load<Model>("cursor"));
            fighter.Scale = new Vector3(0.3f, 0.3f, 1.0f);
            fighter.RotateX = MathHelper.ToRadians(90f);
            fighter.PositionY = 7.5f;
            fighter.PositionZ = -0.00f;
            fighter.Alpha = 1.0f;
            fighter.Emissive = new Vector3(-0.2f, -0.2f, -0.1f);

            // Second copy of the cursor model with its own tint and no default light; draw_Mark
            // places it for tutorial steps.
            Mark = new Figure(Content.Load<Model>("cursor"));
            Mark.Scale = new Vector3(0.3f, 0.3f, 1.0f);
            Mark.RotateX = MathHelper.ToRadians(90f);
            Mark.PositionY = 7.5f;
            Mark.PositionZ = -0.00f;
            Mark.Alpha = 1.0f;
            Mark.Emissive = new Vector3(0.1f, -0.5f, -0.5f);
            Mark.Use_defaultlight = false;

            // 91 tiles; every per-tile array below is sized from this.
            tile_number = 91;

            tile = new Figure[tile_number];
            tilestate = new tile[tile_number];
            
            //タイルの座標初期化
            for (int i = 0; i < tile.Length; i++)
            {
                tile[i] = new Figure(Content.Load<Model>("hex"));
                // Each tile object is built from its index only, and its position and colors are
                // copied onto the drawn hex.
                tilestate[i] = new tile(i);

                tile[i].Position = tilestate[i].Position;
                tile[i].RotateX = MathHelper.Pi/2;
                tile[i].Emissive = tilestate[i].TileColor;
            }

            // Fort tiles get the "panel" model just above the board, all others the "Piece_porn"
            // model slightly below it.
            Model pawnmodel = Content.Load<Model>("Piece_porn");
            Model fortmodel = Content.Load<Model>("panel");
            Panel = new Figure[tile_number];

            //パネルの座標初期化
            for (int i = 0; i < Panel.Length; i++)
            {
                if (tilestate[i].IsFort)
                {
                    Panel[i] = new Figure(fortmodel);
                    Panel[i].PositionZ = 0f;
                }
                else
                {
                    Panel[i] = new Figure(pawnmodel);
                    Panel[i].PositionZ = -0.1f;
                }
                Panel[i].PositionX = tilestate[i].PositionX;
                Panel[i].PositionY = tilestate[i].PositionY;
                Panel[i].Scale = tilestate[i].IsFort? new Vector3(1.5f, 1.5f, 1.5f) : new Vector3(1.5f, 1.5f, 1.5f);

                Panel[i].RotateX = MathHelper.ToRadians(90);
                Panel[i].Emissive = tilestate[i].PanelColor;
                // Hidden until Panel_Scan finds a Paneltype on the tile.
                Panel[i].Alpha = 0.00f;
            }
            

            Panel_info = Content.Load<Texture2D>("Panel_info");

            // One model per Paneltype 1..6, in the order the card_panel blocks use.
            Model[] panelmodel = new Model[6];
            panelmodel[0] = Content.Load<Model>("01Lord_panel");
            panelmodel[1] = Content.Load<Model>("02Priest_panel");
            panelmodel[2] = Content.Load<Model>("03Strategist_panel");
            panelmodel[3] = Content.Load<Model>("04General_panel");
            panelmodel[4] = Content.Load<Model>("05Prophet_panel");
            panelmodel[5] = Content.Load<Model>("06Inquisitor_panel");


            card_panel = new Figure[6 * tile.Length];
            for (int i = 0; i < card_panel.Length; i++)
            {
                // i / tile.Length picks the model block and i % tile.Length the tile, so entry 100
                // is model 1 on tile 9.
                card_panel[i] = new Figure(panelmodel[i / tile.Length]);
                card_panel[i].PositionX = tilestate[i % tile.Length].PositionX;
                card_panel[i].PositionY = tilestate[i % tile.Length].PositionY;
                card_panel[i].PositionZ = 0.5f;
                card_panel[i].RotateX = MathHelper.ToRadians(90);
                card_panel[i].Alpha = 0.00f;
                card_panel[i].Use_defaultlight = false;
            }
            // Makes all 546 copies opaque; Draw decides visibility by drawing only the copy whose
            // block matches the tile's Paneltype.
            for (int i = 0; i < tilestate.Length; i++)
            {
                card_panel[i].Alpha = 1.0f;
                card_panel[i + tile.Length].Alpha = 1.0f;
                card_panel[i + tile.Length * 2].Alpha = 1.0f;
                card_panel[i + tile.Length * 3].Alpha = 1.0f;
                card_panel[i + tile.Length * 4].Alpha = 1.0f;
                card_panel[i + tile.Length * 5].Alpha = 1.0f;
            }


            //背景陣地の座標初期化
            BackGround_Tile = new Figure[10];
            // Ten large faint hexes behind the board on three columns: x = -16, 0 or 16 by i % 3,
            // y = 35 - 18 * (i / 3), with the middle column 9 lower. i = 4 sits at (0, 8) and i =
            // 9 at (-16, -19).
            for (int i = 0; i < 10; i++)
            {
                BackGround_Tile[i] = new Figure(Content.Load<Model>("hex"));
                BackGround_Tile[i].RotateX = MathHelper.Pi / 2;

                BackGround_Tile[i].Position = new Vector3((i % 3 * 16 -16), (35-i/3 * 18),  -3);
                BackGround_Tile[i].Scale = new Vector3(10, 10, 1);

                BackGround_Tile[i].Emissive = new Vector3(-0.1f, -0.1f, -0.1f);
                BackGround_Tile[i].Alpha = 0.05f;
                if (i % 3 == 1)
                {
                    BackGround_Tile[i].PositionY = BackGround_Tile[i].PositionY - 9f;
                }
                Background_alpha = 0f;
            }

            Menu_back = Content.Load<Texture2D>("Menu_back");
            Frame = Content.Load<Texture2D>("frame");
            skillinfoframe = Content.Load<Texture2D>("skillinfoframe");
            Shock_wave = Content.Load<Texture2D>("shockwave");
            RedBar = Content.Load<Texture2D>("MoraleRed");
            GreenBar = Content.Load<Texture2D>("MoraleGreen");

            cardmaster = new CardMaster();
            // 400 slots, so every card number below 400 can index the array directly.
            Card = new Texture2D[400];


            Unablecard = Content.Load<Texture2D>("unablecard");
            Card[0] = Content.Load<Texture2D>("card_blank");
            Card[1] = Content.Load<Texture2D>("01Lord");
            Card[2] = Content.Load<Texture2D>("02Priest");
            Card[3] = Content.Load<Texture2D>("03Strategist");
            Card[4] = Content.Load<Texture2D>("04General");
            Card[5] = Content.Load<Texture2D>("05Prophet");
            Card[6] = Content.Load<Texture2D>("06Inquisitor");

            Card[100] = Content.Load<Texture2D>("100Protection");
            Card[101] = Content.Load<Texture2D>("101Bolt");
            Card[102] = Content.Load<Texture2D>("102Heal");
            Card[103] = Content.Load<Texture2D>("103Explosion");
            Card[104] = Content.Load<Texture2D>("104Disintegrate");
            Card[105] = Content.Load<Texture2D>("105Bless");

            Card[200] = Content.Load<Texture2D>("200HeavyArm");
            Card[201] = Content.Load<Texture2D>("201LongSpear");
            Card[202] = Content.Load<Texture2D>("202LongBow");
            Card[203] = Content.Load<Texture2D>("203Ballista");
            Card[204] = Content.Load<Texture2D>("204Bomber");
            Card[205] = Content.Load<Texture2D>("205Assassin");

            // The six 300-range cards share one image; draw_hand tells them apart by their text
            // and gives them a shimmering tint.
            for (int i = 0; i < 6; i++)
            {
                Card[300 + i] = Content.Load<Texture2D>("excard");
            }
            Card_blank = Content.Load<Texture2D>("card_blank");
            skillicon = new Texture2D[5];
            skillicon[0] = Content.Load<Texture2D>("skillicon1");
            skillicon[1] = Content.Load<Texture2D>("skillicon2");
            skillicon[2] = Content.Load<Texture2D>("skillicon3");
            skillicon[3] = Content.Load<Texture2D>("skillicon4");
            skillicon[4] = Content.Load<Texture2D>("skillicon5");

            Pad_A = Content.Load<Texture2D>("xboxControllerButtonA");
            Pad_B = Content.Load<Texture2D>("xboxControllerButtonB");
            Pad_X = Content.Load<Texture2D>("xboxControllerButtonX");
            Pad_Y = Content.Load<Texture2D>("xboxControllerButtonY");

            logo = Content.Load<Texture2D>("logo");
            Rallazologo = Content.Load<Texture2D>("rallazo");

            // Default opening scene for computer play, where the local side moves first.
            init = Scene.PLAYER_TURN_TRANS;

            show_signin=false;

            // Twenty full-screen targets form a chain of past frames used by the turn effect.
            // Each carries its own depth buffer.
            renderTarget = new RenderTarget2D[20];
            // Each target matches the back buffer, so a full frame can be copied in and drawn back
            // at 1280×720.
            for (int i = 0; i < renderTarget.Length; i++)
            {
                renderTarget[i] = new RenderTarget2D(graphics.GraphicsDevice, 1280, 720, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);



            }
            Status_panel = Content.Load<Texture2D>("status_panel");
            Status_panel1 = Content.Load<Texture2D>("status_panel01");
            Status_panel2 = Content.Load<Texture2D>("status_panel02");
            Status_panel3 = Content.Load<Texture2D>("status_panel03");
            Status_panel4 = Content.Load<Texture2D>("status_panel04");

            // Small target for the status panel; Draw clears it to transparent gray every frame,
            // so only the drawn panels show on its model.
            Status_texture = new RenderTarget2D(graphics.GraphicsDevice, 450, 450, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            // Scaled by 2 and turned to face the board camera; Draw sets its position every frame.
            status_model = new Figure(Content.Load<Model>("status_model"));
            status_model.ScaleY = 2;
            status_model.ScaleZ = 2;
            status_model.ScaleX = 2;
            status_model.RotateZ = -MathHelper.Pi / 2;
            status_model.RotateX = -MathHelper.Pi / 2;
            status_model.RotateY = 1f - MathHelper.Pi / 2;
            status_model.PositionZ = -0.7f;
            status_model.Use_defaultlight = false;
            status_model.Alpha = 1.0f;

            status_cover = new Figure(Content.Load<Model>("panel"));
            status_cover.Alpha = 0.2f;
            status_cover.Emissive = new Vector3(-0.4f, -0.4f, -0.2f);
            status_cover.ScaleX = 5.5f;
            status_cover.ScaleY = 1.6f;


            // Tile-info target, wider than tall to fit the lines Draw_panel_info writes.
            Panel_Status_texture = new RenderTarget2D(graphics.GraphicsDevice, 500, 300, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            panel_model = new Figure(Content.Load<Model>("status_model"));
            panel_model.ScaleX *= 2;
            panel_model.ScaleZ *= 1.2f;
            panel_model.RotateZ = -MathHelper.Pi / 2;
            panel_model.RotateX = -MathHelper.Pi / 2;
            panel_model.RotateY = 1f - MathHelper.Pi / 2;
            panel_model.PositionZ = -0.8f;
            panel_model.Use_defaultlight = false;
            panel_model.Alpha = 1.0f;

            audiomaster = new AudioMaster();

            Manual = Content.Load<Texture2D>("manual1");
            manual_y_pos = 100;
            quick_help = Content.Load<Texture2D>("quick_help");
            isShowing_quick_help = false;
            bigframe = Content.Load<Texture2D>("bigframe");
            radio_controller = new radio_controller();

       }//リソースの読み込み、キャラクターの初期化

        //コンストラクから呼ばれる解放メソッド
        protected override void UnloadContent()
        { }



        /// <summary>
        //更新処理の呼び出し
        /// </summary>
        protected override void Update(GameTime gameTime)
        {

            // Audio updates every frame, including during the splash.
            audiomaster.Update();
            InputState.Update();

            // Escape leaves the game from any stage.
            if (InputState.KeyboardState.IsKeyDown(Keys.Escape))
            {
                this.Exit();
            }
            // During the splash Update returns before base.Update, so game components such as
            // gamer services do not update for these 120 frames.
            if (rallazo_timer > 0)
            {
                rallazo_timer--;
                return;
            }
            //パッド選択
            if (!InputState.padnum_decided)
            {
                // show_signin turns on in the first frame here and stays on; the storage step
                // waits for it.
                if (!show_signin) show_signin = true;
                if (show_signin)
                {
                    OPBackEffecter();
                    // Controller selection is skipped while the Guide is open.
                    if (!Guide.IsVisible) InputState.Padnum_decide();
                }


                // Once a pad is chosen, its profile picture and gamertag are read, but only for a
                // profile signed in to LIVE.
                if (InputState.padnum_decided)
                {
                    if (SignedInGamer.SignedInGamers.Count > 0 && SignedInGamer.SignedInGamers[InputState.Padnum] != null)
                    {

                        if (SignedInGamer.SignedInGamers[InputState.Padnum].IsSignedInToLive)
                        {
                            gamericon = SignedInGamer.SignedInGamers[InputState.Padnum].GetProfile().GamerPicture;
                            playertag = SignedInGamer.SignedInGamers[InputState.Padnum].Gamertag;
                        }
                    }
                }
            }


            else if (show_signin&!strage_decided)
            {
                
                // Storage step, from the frame after a pad is chosen. With no profile or a guest
                // profile it goes straight to loading defaults; otherwise it opens the device
                // selector asynchronously once the Guide is closed.
                if (SignedInGamer.SignedInGamers[InputState.Padnum] == null)
                {
                    dataStatus = "lord";
                    strage_decided = true;
                }
                else if (SignedInGamer.SignedInGamers[InputState.Padnum].IsGuest)
                {
                    dataStatus = "lord";
                    strage_decided = true;
                }
                else if (!Guide.IsVisible)
                {
                    result = Guide.BeginShowStorageDeviceSelector(InputState.Padnum, null, null);
                    strage_decided = true;
                    dataStatus = "lord";
                }
            }

            else if (dataStatus == "lord")
            {
                // Rebuilds a default record on every frame this stage lasts, so the defaults stand
                // until the selector completes.
                gamedate.set_skill = new int[skillmaster.skill_line.Length];
                gamedate.scores = new int[EnemyAI.AI_num_Max + 2];
                gamedate.turns = new int[EnemyAI.AI_num_Max + 2];
                // Default best score 0 and best turns 50 for every opponent slot.
                for (int i = 0; i < EnemyAI.AI_num_Max + 2; i++)
                {
                    gamedate.scores[i] = 0;
                    gamedate.turns[i] = 50;
                }

                gamedate.win_num = 0;
                gamedate.lose_num = 0;
                gamedate.EXP = 0;

                // No profile on the pad: the defaults stay and saving is turned off.
                if (SignedInGamer.SignedInGamers[InputState.Padnum] == null)
                {
                    dataStatus = "no_device";

                }
                else
                {
                    // Guest profiles get no storage and keep the defaults.
                    if (SignedInGamer.SignedInGamers[InputState.Padnum].IsGuest) dataStatus = "no_device";
                    else
                    {
                        // Until the selector completes, dataStatus stays "lord" and this stage
                        // repeats next frame.
                        if (result.IsCompleted)
                        {
                            storagedevice =Guide.EndShowStorageDeviceSelector(result);
                            // The player closed the selector without choosing a device.
                            if (storagedevice == null)
                            {
                                dataStatus = "no_device";
                                return;
                            }
                            if (storagedevice.IsConnected)
                            {
                                // Loads the file, then copies the saved skill levels into
                                // skillmaster and calls skill_culc.
                                LordGameDate(storagedevice);
                                dataStatus = "lorded";
                                for (int i = 0; i < skillmaster.skill_line.Length;i++ )
                                {
                                    skillmaster.skill_line[i] = gamedate.set_skill[i];
                                }
                                skillmaster.skill_culc();
                            }
                            else
                            {
                                dataStatus = "error";
                            }
                        }
                    }
                }
            }


            else if (tutorial.istutorial)
            {
                // Tutorial: forces the match flags on with opponent 0, runs the match and scrolls
                // the help strip 2 pixels left per frame. LeftShift or LeftTrigger adds 7, giving
                // 5 to the right; RightShift or RightTrigger takes 3 more, giving 5 to the left;
                // both together give 2 to the right.
                tutorial.judge();
                gamemode_selected = true;
                selected_enemy = true;
                EnemyAI.AI_num = 0;
                Is_in_gaming( gameTime);
                scrolling_message_x -= 2;
                if (InputState.KeyboardState.IsKeyDown(Keys.LeftShift) | InputState.GamePadState.IsButtonDown(Buttons.LeftTrigger))
                {
                    scrolling_message_x += 7;
                }
                if (InputState.KeyboardState.IsKeyDown(Keys.RightShift) | InputState.GamePadState.IsButtonDown(Buttons.RightTrigger))
                {
                    scrolling_message_x -= 3;
                }
                
            }

            else if (is_show_manual)
            {
                // Manual: scrolls 15 pixels a frame; the lower limit of -7500 stops the 8100-pixel
                // image with its end at y 600, still on screen.
                if (InputState.KeyboardState.IsKeyDown(Keys.Down) | InputState.GamePadState.IsButtonDown(Buttons.DPadDown) | InputState.GamePadState.IsButtonDown(Buttons.LeftThumbstickDown) | InputState.GamePadState.IsButtonDown(Buttons.RightThumbstickDown))
                {
                    manual_y_pos-=15;
                    if (manual_y_pos < -7500)
                    {
                        manual_y_pos = -7500;
                    }
                }
                if (InputState.KeyboardState.IsKeyDown(Keys.Up) | InputState.GamePadState.IsButtonDown(Buttons.DPadUp) | InputState.GamePadState.IsButtonDown(Buttons.LeftThumbstickUp) | InputState.GamePadState.IsButtonDown(Buttons.RightThumbstickUp))
                {
                    manual_y_pos +=15;
                    if (manual_y_pos > 100)
                    {
                        manual_y_pos = 100;
                    }
                }

                // Start or T closes the manual.
                if (InputState.IsButtonPress(Buttons.Start) | InputState.IsKeyPress(Keys.T))
                {
                    is_show_manual = false;
                }
                OPBackEffecter();
            }

            else if (skill_build_mode) //スキルの鍛錬
            {
                // Skill setup owns the frame until skill_setting_update clears skill_build_mode.
                skill_setting_update();
                OPBackEffecter();

            }
            //モード選択
            else if (!gamemode_selected & InputState.padnum_decided)
            {
                // Mode menu. The menu track starts only when a different track or none is playing,
                // so it isn't restarted every frame. Each frame here also disposes any session and
                // resets every match flag, so arriving from any match puts them back to their menu
                // values.
                if (audiomaster.bgm == null)
                {
                    audiomaster.PlayBGM("01p");
                }
                else if (audiomaster.bgm.Name != "01p") audiomaster.PlayBGM("01p");

                if (networkSession != null) networkSession.Dispose();
                networkSession = null;
                init = Scene.PLAYER_TURN_TRANS;
                isHost = false;
                Network_mode = false;
                Local_match = false;
                Room_selected = false;
                first_atacker_decided = false;
                selected_enemy = false;
                isShowing_quick_help = false;
                tutorial.istutorial = false;

                if (InputState.IsKeyPress(Keys.I)) //チュートリアルモード
                {
                    tutorial.Tutorial_start();
                }

                // scene is NONE while on the menu.
                scene = Scene.NONE;
                UpdateSelectModeScreen();
                OPBackEffecter();
                // Refetches the picture when another profile has signed in on the chosen pad.
                if (SignedInGamer.SignedInGamers.Count > 0 && SignedInGamer.SignedInGamers[InputState.Padnum] != null)
                {
                    if (playertag != SignedInGamer.SignedInGamers[InputState.Padnum].Gamertag)
                    {
                        if (SignedInGamer.SignedInGamers[InputState.Padnum].IsSignedInToLive)
                        {
                            gamericon = SignedInGamer.SignedInGamers[InputState.Padnum].GetProfile().GamerPicture;
                            playertag = SignedInGamer.SignedInGamers[InputState.Padnum].Gamertag;
                        }
                    }
                }
            }

            else if (gamemode_selected & Network_mode & (networkSession == null)) //マッチング
            {
                // Network mode with no session yet: the matchmaking screen.
                OPBackEffecter();
                UpdateMenuScreen();
            }

            else if (gamemode_selected & Network_mode) //ネット対戦
            {
                // Trial versions cannot play online and drop back to the menu.
                if (Guide.IsTrialMode)
                {
                    gamemode_selected = false;
                    return;
                }
                // Result scenes skip networkSession.Update and the opponent check below, so an
                // opponent leaving does not pull the player off the result screen.
                if (scene == Scene.Lose | scene == Scene.Draw | scene == Scene.Win)
                {
                    Is_in_gaming( gameTime);
                    return;
                }
                // Pumps the session; a SessionEnded event raised inside it sets networkSession to
                // null, which the next check catches.
                networkSession.Update();

                if (networkSession == null)
                {
                    gamemode_selected = Network_mode = Local_match = false;
                    return;
                }

                // Nobody else is in the session: either still waiting or the opponent left.
                // Player_1 is reset on every frame of the wait; once play has started this returns
                // to the menu, and X leaves at any time.
                if (networkSession.RemoteGamers.Count == 0)
                {
                    Player_1 = new Player(0);
                    if (first_atacker_decided)
                    {
                        gamemode_selected = false;
                    }
                    System_messenger_short(MessageTable.Messages(120), 500);
                    if (InputState.IsKeyPress(Keys.X) | InputState.IsButtonPress(Buttons.X))
                    {
                        gamemode_selected = false;
                        audiomaster.PlaySE("select");
                    }
                }

                else if (!first_atacker_decided)
                {
                    // First-mover exchange, run once per session.
                    atacker = 0;
                    if (networkSession.IsHost)
                    {
                        // The host sets atacker from randomize.Rand(2) + 1 and sends it reliably
                        // and in order. A value of 1 opens the host on its own turn, any other on
                        // the opponent's.
                        atacker = randomize.Rand(2) + 1;
                        foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                        {
                            packetWriter.Write(atacker);
                            gamer.SendData(packetWriter, SendDataOptions.ReliableInOrder);
                        }

                        if (atacker == 1)
                        {
                            init = Scene.PLAYER_TURN_TRANS;
                        }
                        else
                        {
                            init = Scene.ENEMY_TURN_TRANS;
                        }

                    }
                    else
                    {
                        // The joining side spins inside this frame until the host's packet
                        // arrives. Rendering and input stop during the wait; the session's Update
                        // brings the packet in, and a host that leaves ends the session and the
                        // wait, as in the check above.
                        while (atacker == 0)
                        {
                            networkSession.Update();
                            if (networkSession == null)
                            {
                                gamemode_selected = Network_mode = Local_match = false;
                                return;
                            }
                            foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                            {
                                while (gamer.IsDataAvailable)
                                {
                                    NetworkGamer sender;
                                    gamer.ReceiveData(packetReader, out sender);
                                    if (!sender.IsLocal) atacker = packetReader.ReadInt32();
                                }
                            }
                        }

                        // The joiner mirrors the host so both sides agree who moves first. For
                        // example the host draws 2 and waits in ENEMY_TURN_TRANS, and the joiner
                        // starts with PLAYER_TURN_TRANS.
                        if (atacker == 2)
                        {
                            init = Scene.PLAYER_TURN_TRANS;
                        }
                        else
                        {
                            init = Scene.ENEMY_TURN_TRANS;
                        }
                    }
                    // Set on both sides, so this exchange runs only once.
                    first_atacker_decided = true;
                }

                else
                {
                    Is_in_gaming( gameTime);

                }
            }

            else //COM対戦
            {
                // Computer play always has the local side move first.
                atacker = 1;
                if (!selected_enemy)
                {
                    enemy_select_Update();
                    OPBackEffecter();
                }
                else
                {
                    Is_in_gaming( gameTime);
                }
            }


            base.Update(gameTime);
        }//更新処理


        /// <summary>
        /// Runs one frame of a match. The scene blocks below are separate ifs checked in order, so
        /// a block that changes scene lets a later matching block run in the same call.
        /// PLAYER_STANDBY flows straight into PLAYER_TURN, and ENEMY_TURN_TRANS can reach
        /// ENEMY_STANDBY and ENEMY_TURN.
        /// </summary>
        void Is_in_gaming( GameTime gameTime)
        {
            // Match music starts only if a different track or none is playing.
            if (audiomaster.bgm == null)
            {
                audiomaster.PlayBGM("0p");
            }
            else if (audiomaster.bgm.Name != "0p") audiomaster.PlayBGM("0p");

            Background_alpha += 0.03f;

            // The cursor turns 0.02 radians a frame and wraps past π, about every 157 frames; its
            // Z bob, 0.1 * sin(4 * angle), completes two cycles per wrap.
            fighter.RotateZ += 0.02f;

            if (fighter.RotateZ > MathHelper.Pi) //180度で振りかえりのタイミング
            {
                fighter.RotateZ = 0; //振りかえり
                fighter.PositionZ = 0f;
            }
            fighter.PositionZ = 0.1f * ((float)Math.Sin(fighter.RotateZ * 4));  //前後にちょこちょこ

            // Morale areas and panel visibility are refreshed every frame, before setup and the
            // scene blocks.
            moralemaster.Area_culc();
            Panel_Scan(); //移動可能な場所の色付け
            






            // Match setup, once per match: new players, tiles and particle pool, and the cursor
            // back at (0, 7.5).
            if (init != Scene.NONE)
            {
                Player_1 = new Player(0);
                Player_2 = new Player(1);
                for (int i = 0; i < tilestate.Length; i++)
                {
                    tilestate[i] = new tile(i);
                }
                for (int i = 0; i < particleEffect.Length; i++)
                {
                    particleEffect[i] = new ParticleEffect();
                }
                fighter.PositionX = 0f;
                fighter.PositionY = 7.5f;

                // Tile 49 holds the local lord and tile 41 the opponent's; a lord tile whose
                // Paneltype is no longer 1 later ends the match.
                tilestate[49].Faction = 3; //自軍君主を最初はここに
                cardmaster.Set_Lord(49); //自軍君主の移動可施設のアップデート
                tilestate[41].Faction = 4; //COM君主を最初はここに
                cardmaster.Set_EnemyLord(41); //COMの君主の移動可施設のアップデート
                // Mana is 8 only while the setup calls below run and is set to 0 afterwards;
                // PLAYER_STANDBY gives the first turn's mana.
                Player_1.Mana = 8;
                Player_1.Add_hand(3, cardmaster.Trade_drow(0));
                if (Network_mode) //サーバー側にスタートを調整させて両者に情報を送る
                {

                    // Of the two sides, the one that moves second (host when atacker is 2, joiner
                    // when it is 1) plays hand slot 1 on tile 49 during setup.
                    if (networkSession.IsHost)
                    {
                        if (atacker == 2)
                        {
                            cardmaster.Card_action(1, 49); //ターン1の君主は配置固定にする
                        }
                    }
                    else
                    {
                        if (atacker == 1)
                        {
                            cardmaster.Card_action(1, 49); //ターン1の君主は配置固定にする
                        }
                    }
                    
                    {
                        // The opponent's picture is fetched only when the local profile is signed
                        // in to LIVE.
                        if (SignedInGamer.SignedInGamers[InputState.Padnum].IsSignedInToLive) 
                        {
                            enemyicon = networkSession.RemoteGamers[0].GetProfile().GamerPicture;
                        }
                    }
                }
                Player_1.Mana = 0;
                turn_num = 0;
                camera.PositionZ = 7f;

                // Trade and autonomy tiles start claimed, with Paneltype 1 and full-height panels.
                for (int i = 0; i < tile.Length; i++)
                {
                    tile[i].Alpha = 1f;
                    if (tilestate[i].Istrade | tilestate[i].IsAutonomy)
                    {
                        tilestate[i].Paneltype = 1;
                        Panel[i].ScaleZ = 4f; //パネルも表
                    }
                }
                // The first frame after setup goes straight into init's transition; init returns
                // to NONE so setup does not repeat.
                scene = init;
                init = Scene.NONE;
            }
            // Space or Start toggles the quick help in every scene.
            if (InputState.IsKeyPress(Keys.Space) | InputState.IsButtonPress(Buttons.Start))
            {
                if (isShowing_quick_help)
                {
                    isShowing_quick_help = false;
                }
                else if (!isShowing_quick_help)
                {
                    isShowing_quick_help = true;
                }
            }
            // Start of the local turn: per-turn flags cleared, morale updated, mana set to the
            // turn's gain, tiles marked undrawn, turn count raised and clock reset. The
            // PLAYER_TURN block below then runs in this same call.
            if (scene == Scene.PLAYER_STANDBY)
            {
                

                Player_1.treasure = false;
                Player_1.charge = 0;
                Player_2.charge = 0;

                Player_1.Actioned = false;

                moralemaster.update();
                Player_1.Mana = Player_1.Mana_gain();
                scene = Scene.PLAYER_TURN;
                for (int i = 0; i < tilestate.Length; i++)
                {
                    tilestate[i].is_drawed = false;
                    
                }
                turn_num++;
                Thinking_timer = 3000;
            }

            // Confirm overlay: the network clock keeps running here, and running out returns to
            // PLAYER_TURN, whose clock check then ends the turn.
            if (scene == Scene.Confirm)
            {
                if (Network_mode)
                {
                    Thinking_timer--;
                }
                // With the Guide open, input waits while time remains.
                if (Guide.IsVisible & Thinking_timer > 0)
                {
                    return;
                }
                // Accept plays the stored hand slot on the stored tile; decline only closes the
                // overlay. Both poll input again before the PLAYER_TURN block below runs in this
                // same call.
                if (ButtonPush(1) | InputState.IsKeyPress(Keys.Q))
                {
                    InputState.Update();
                    cardmaster.Card_action(hand_num_for_use, tile_num_for_use);
                    scene = Scene.PLAYER_TURN;
                    audiomaster.PlaySE("select");
                }


                if (ButtonPush(2) | InputState.IsKeyPress(Keys.W))
                {
                    InputState.Update();
                    scene = Scene.PLAYER_TURN;
                    audiomaster.PlaySE("select");
                }

                if (Thinking_timer < 1)
                {
                    scene = Scene.PLAYER_TURN;
                }

            }

            //タイル、カードだけ動かないように
            if (scene == Scene.Menu)
            {
                // Menu overlay: shoulder, B, T and W close it; A or Q ends the turn when the
                // tutorial allows it; X or E opens the exit confirmation. Ending sets Actioned,
                // and the PLAYER_TURN block ends the turn once effects finish.
                if (Network_mode)
                {
                    Thinking_timer--;
                }
                if (Guide.IsVisible & Thinking_timer > 0)
                {
                    return;
                }
                if (ButtonPush(5))
                {
                    InputState.Update();
                    scene = Scene.PLAYER_TURN;
                    audiomaster.PlaySE("select");
                }

                if (ButtonPush(2))
                {
                    InputState.Update();
                    scene = Scene.PLAYER_TURN;
                    audiomaster.PlaySE("select");
                }

                if (ButtonPush(1) & tutorial.is_allowing_turn_end())
                {
                    Player_1.Actioned = true;
                    
                    InputState.Update();
                    audiomaster.PlaySE("select");
                    scene = Scene.PLAYER_TURN;
                }


                if (ButtonPush(3))
                {
                    InputState.Update();
                    scene = Scene.Exit_Confirm;
                    audiomaster.PlaySE("select");
                }

                if ( InputState.IsKeyPress(Keys.T))
                {
                    InputState.Update();
                    scene = Scene.PLAYER_TURN;
                    audiomaster.PlaySE("select");
                }
                if (InputState.IsKeyPress(Keys.W)) 
                {
                    InputState.Update();
                    scene = Scene.PLAYER_TURN;
                    audiomaster.PlaySE("select");
                }

                if (InputState.IsKeyPress(Keys.Q) & tutorial.is_allowing_turn_end())
                {
                    Player_1.Actioned = true;
                    
                    InputState.Update();
                    scene = Scene.PLAYER_TURN;
                    audiomaster.PlaySE("select");
                }


                if (InputState.IsKeyPress(Keys.E))
                {
                    InputState.Update();
                    scene = Scene.Exit_Confirm;
                    audiomaster.PlaySE("select");
                }

                if (Thinking_timer < 1)
                {
                    scene = Scene.PLAYER_TURN;
                }

            }

            // Exit confirmation: A or Q leaves the match and disposes any session, and the
            // mode-menu branch of Update then sets networkSession to null; X or E goes back to the
            // turn.
            if (scene == Scene.Exit_Confirm)
            {
                if (Network_mode)
                {
                    Thinking_timer--;
                }
                if (Guide.IsVisible & Thinking_timer > 0)
                {
                    return;
                }

                if (InputState.IsKeyPress(Keys.Q) | ButtonPush(1))
                {
                    InputState.Update();
                    gamemode_selected = false;

                    if (tutorial.istutorial)
                    {
                        tutorial.istutorial = false;
                    }

                    Network_mode = Local_match = false;
                    if (networkSession != null)
                    {
                        networkSession.Dispose();
                    }
                    // gamemode_selected is already false, so the next Update goes to the mode
                    // menu.
                    scene = Scene.PLAYER_TURN;
                }

                if (InputState.IsKeyPress(Keys.E) | ButtonPush(3))
                {
                    InputState.Update();

                    scene = Scene.PLAYER_TURN;
                    audiomaster.PlaySE("select");
                }
            }

            // Local turn. In network play the clock drops by one per frame and at 0 marks the turn
            // as played.
            if (scene == Scene.PLAYER_TURN)
            {
                if (Network_mode)
                {
                    Thinking_timer--;
                }

                if (Thinking_timer < 1)
                {
                    Player_1.Actioned = true;
                }

                // The Guide pauses input only while time remains. The quick help check below skips
                // the rest of this block, end-of-turn check included, so the turn cannot pass
                // while help is showing.
                if (Guide.IsVisible & Thinking_timer > 0)
                {
                    return;
                }

                if (isShowing_quick_help)
                {
                    return;
                }

                radio_controller.update();
                // Stick movement: 0.15 units a frame, plus 0.2 with a trigger held; x is kept
                // within -5..5 and y within -4..21.
                curSpeed = 0;
                curSpeed += ButtonHold(6) ? 0.2f : 0.0f;

                fighter.PositionX -= isStick("left") ? 0.15f + curSpeed: 0.00f;
                fighter.PositionX += isStick("right") ? 0.15f + curSpeed : 0.00f;
                if (fighter.PositionX > 5)
                {
                    fighter.PositionX = 5;
                }
                if (fighter.PositionX < -5)
                {
                    fighter.PositionX = -5;
                }
                fighter.PositionY += isStick("up") ? 0.15f + curSpeed : 0.00f;
                fighter.PositionY -= isStick("down") ? 0.15f + curSpeed : 0.00f;

                if (fighter.PositionY > 21)
                {
                    fighter.PositionY = 21;
                }
                if (fighter.PositionY < -4)
                {
                    fighter.PositionY = -4;
                }

                // Face buttons and their D-pad partners play hand slots 0 to 3 on the tile under
                // the cursor; cardmaster.Card_action decides what the play does.
                if (ButtonPush(1))
                {
                    cardmaster.Card_action(0, selectingTile);
                }

                if (ButtonPush(2))
                {
                    cardmaster.Card_action(1, selectingTile);
                }

                if (ButtonPush(3))
                {
                    cardmaster.Card_action(2, selectingTile);
                }

                if (ButtonPush(4))
                {
                    cardmaster.Card_action(3, selectingTile);
                }

                // The menu opens only until the turn is marked played.
                if (ButtonPush(5) & !Player_1.Actioned)
                {
                    scene = Scene.Menu;
                    audiomaster.PlaySE("select");
                }


                // With P held, the arrows orbit the camera instead of moving the cursor: up and
                // down change the radius in steps of 0.2 within 2..20, and left and right change
                // curSpeed, the orbit angle times ten, by 0.2.
                if ((InputState.KeyboardState.IsKeyDown(Keys.P)))
                {
                    Camera_distance -= InputState.KeyboardState.IsKeyDown(Keys.Up) ? 0.2f : 0.0f;
                    Camera_distance += InputState.KeyboardState.IsKeyDown(Keys.Down) ? 0.2f : 0.0f;
                    if (Camera_distance < 2f)
                    {
                        Camera_distance = 2f;
                    }
                    if (Camera_distance > 20f)
                    {
                        Camera_distance = 20f;
                    }



                    if ((InputState.KeyboardState.IsKeyDown(Keys.Left)))
                    {
                        curSpeed += 0.2f;
                    }
                    if ((InputState.KeyboardState.IsKeyDown(Keys.Right)))
                    {
                        curSpeed -= 0.2f;
                    }

                    CameraRole(curSpeed, Camera_distance);
                    camera.Look = new Vector3(fighter.PositionX, fighter.PositionY, -1.0f);

                }

                // Without P, the arrows move the cursor 0.2 a frame, or 0.4 with LeftShift, within
                // the same limits as the stick.
                if (!(InputState.KeyboardState.IsKeyDown(Keys.P)))
                {
                    curSpeed = 0;
                    curSpeed += InputState.KeyboardState.IsKeyDown(Keys.LeftShift) ? 0.2f : 0.0f;

                    fighter.PositionX -= (InputState.KeyboardState.IsKeyDown(Keys.Left)) ? 0.2f + curSpeed : 0.0f;
                    fighter.PositionX += (InputState.KeyboardState.IsKeyDown(Keys.Right)) ? 0.2f + curSpeed : 0.0f;
                    if (fighter.PositionX > 5)
                    {
                        fighter.PositionX = 5;
                    }
                    if (fighter.PositionX < -5)
                    {
                        fighter.PositionX = -5;
                    }
                    fighter.PositionY += (InputState.KeyboardState.IsKeyDown(Keys.Up)) ? 0.2f + curSpeed : 0.0f;
                    fighter.PositionY -= (InputState.KeyboardState.IsKeyDown(Keys.Down)) ? 0.2f + curSpeed : 0.0f;

                    if (fighter.PositionY > 21)
                    {
                        fighter.PositionY = 21;
                    }
                    if (fighter.PositionY < -4)
                    {
                        fighter.PositionY = -4;
                    }

                    // Keeps the camera target on a real tile while the cursor is off the board.
                    if (selectingTile > -1)
                    {
                        last_selecting_tile = selectingTile;
                    }

                    // The camera closes 5% of its gap to a point 6 units below the target tile
                    // each frame, so a 10-unit gap shrinks by 0.5 and then 0.475; it looks 6 units
                    // up, at the tile.
                    if (camera.PositionX != tile[last_selecting_tile].PositionX)
                    {
                        camera.PositionX -= (camera.PositionX - tile[last_selecting_tile].PositionX) * 0.05f;
                    }

                    if (camera.PositionY != tile[last_selecting_tile].PositionY - 6)
                    {
                        camera.PositionY -= (camera.PositionY - tile[last_selecting_tile].PositionY + 6) * 0.05f;
                    }
                    camera.Up_rotationY = 0f;
                    camera.Look = new Vector3(camera.PositionX, camera.PositionY + 6, -1.0f);

                }


                // Runs after the cursor has moved, so the selection uses this frame's position; it
                // resets every tile's color before the neighbor pass below recolors the tiles next
                // to the selection.
                SelectingTile_Scan();

                for (int i = 0; i < tile.Length; i++)
                {
                    if (tilestate[i].IsNext(selectingTile))
                    {
                        tile[i].Emissive = tilestate[i].TileColor_isNext;
                    }
                }

                // Keyboard Q, W, E and R match hand slots 0 to 3.
                if (InputState.IsKeyPress(Keys.Q))
                {
                    cardmaster.Card_action(0, selectingTile);
                }

                if (InputState.IsKeyPress(Keys.W))
                {
                    cardmaster.Card_action(1, selectingTile);
                }

                if (InputState.IsKeyPress(Keys.E))
                {
                    cardmaster.Card_action(2, selectingTile);
                }

                if (InputState.IsKeyPress(Keys.R))
                {
                    cardmaster.Card_action(3, selectingTile);
                }

                // A stick click jumps the cursor to the local lord's tile 49.
                if (ButtonPush(7))
                {
                    fighter.PositionX = tile[49].PositionX;
                    fighter.PositionY = tile[49].PositionY;
                }

                if (InputState.IsKeyPress(Keys.T) & !Player_1.Actioned)
                {
                    scene = Scene.Menu;
                    audiomaster.PlaySE("select");
                }

                // Sends this side's state on every frame of the turn, one packet per local gamer.
                if (Network_mode)
                {
                    foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                    {
                        // Mirrors the cursor for the peer, whose board is turned half round: x is
                        // negated and y becomes 17 - y, so (2, 5) is sent as (-2, 12).
                        Position_for_sending = new Vector3(fighter.PositionX * -1, fighter.PositionY * -1 + 17, fighter.PositionZ);
                        packetWriter.Write(Position_for_sending);

                        Action_for_sending = 0;
                        UseCard_for_sending = 0;
                        SelectingTile_for_sending = 0;
                        Paneltype_for_sending = 0;

                        if (selectingTile > -1)
                        {

                            // Mirrors the tile index by column parity. The peer subtracts 1, so
                            // tile i lands on 89 - i in an even column and on 90 - i in an odd
                            // one; tile 30 in an odd column is sent as 61 and read as 60.
                            if (tilestate[selectingTile].ColumX % 2 == 0) SelectingTile_for_sending = 90 - selectingTile;
                            if (tilestate[selectingTile].ColumX % 2 == 1) SelectingTile_for_sending = 91 - selectingTile;

                            Paneltype_for_sending = tilestate[selectingTile].Paneltype * 100 + SelectingTile_for_sending;
                        }
                        else
                        {
                            SelectingTile_for_sending = 0; //誰も選択されていないときのメッセージ
                        }




                        // The turn field is turn_num once this side has ended its turn and
                        // turn_num - 1 before, so the peer can read the end of the turn from any
                        // packet.
                        if (Player_1.Actioned)
                        {
                            Action_for_sending = turn_num; //最後に何ターン目かを送信しているかの情報を含む(行動済み)
                        }
                        else
                        {
                            Action_for_sending = turn_num - 1; //最後に何ターン目かを送信しているかの情報を含む(行動まだ）
                        }
                        // Usecard is read and then cleared, so a played card goes out in exactly
                        // one packet.
                        if (cardmaster.Usecard != 0)
                        {
                            UseCard_for_sending = cardmaster.Usecard;
                            cardmaster.Usecard = 0;
                        }

                        // Example: turn 7, tile code 35 and card 201 pack to 7 + 3500 + 2010000 =
                        // 2013507.
                        Player_actions_for_sending = Action_for_sending + 100 * SelectingTile_for_sending + 10000 * UseCard_for_sending;
                        packetWriter.Write(Player_actions_for_sending);

                        if (UseCard_for_sending != 0) last_send = UseCard_for_sending * 100 + SelectingTile_for_sending;


                        // Turn-end and card packets go reliably and in order; position-only
                        // packets go unreliably, since the next frame sends a newer one.
                        if (Action_for_sending == turn_num | UseCard_for_sending != 0)
                        {
                            gamer.SendData(packetWriter, SendDataOptions.ReliableInOrder);
                        }
                        else gamer.SendData(packetWriter, SendDataOptions.None);
                    }
                }

                // Lord checks run only after card and panel effects finish: tile 49 without
                // Paneltype 1 gives Lose, tile 41 without it gives Win, and the Win check runs
                // second, so it prevails when both fell.
                if (card_effect_timer == 0 & panel_effect_timer == 0)
                {
                    if (tilestate[49].Paneltype != 1) scene = Scene.Lose;
                    if (tilestate[41].Paneltype != 1) scene = Scene.Win;
                }

                // Ends the turn after effects finish. Only a PLAYER_TURN scene moves on to
                // ENEMY_TURN_TRANS, so a Win or Lose set just above stays, and the transition
                // block below starts in this same call.
                if (card_effect_timer == 0 & panel_effect_timer == 0 & Player_1.Actioned)
                {
                    if (scene == Scene.PLAYER_TURN) scene = Scene.ENEMY_TURN_TRANS;
                    Player_1.Actioned = false;
                    curSpeed = 0;
                    turn_effect_timer = 0;

                }
            }

            // Handover to the opponent. The orbit angle (curSpeed / 10) closes 2.5% of its gap to
            // π + 0.3 each frame, and the scene changes once it passes π; the 0.3 overshoot makes
            // π reachable, taking roughly 100 frames from 0.
            if (scene == Scene.ENEMY_TURN_TRANS)
            {
                if (curSpeed / 10f < MathHelper.Pi + 0.3f)
                {
                    curSpeed += (MathHelper.Pi + 0.3f - curSpeed / 10f) * 0.25f;
                }

                // Until the angle reaches π/2 the camera pulls out toward 80 by 2% a frame; past
                // it, the camera comes back toward 5.6 by 5% a frame and the selection scan runs.
                if (Camera_distance < 80f & (curSpeed / 10f) < MathHelper.Pi / 2)
                {
                    Camera_distance += (80f - Camera_distance) * 0.02f;
                }

                if (Camera_distance > 5.6f & (curSpeed / 10f) > MathHelper.Pi / 2)
                {
                    Camera_distance -= (Camera_distance - 5.6f) * 0.05f;
                    SelectingTile_Scan();
                }

                // Meanwhile the cursor eases toward the opponent's lord tile 41, by 2% of the x
                // gap and 5% of the y gap per frame.
                if (fighter.PositionX != tile[41].PositionX)
                {
                    fighter.PositionX -= (-tile[41].PositionX + fighter.PositionX) * 0.02f;
                }

                if (fighter.PositionY != tile[41].PositionY)
                {
                    fighter.PositionY -= (-tile[41].PositionY + fighter.PositionY) * 0.05f;

                }
                // The turn message is posted again each frame; after turn 40 a message with the
                // turns left, 50 - turn_num, replaces it.
                System_messenger(MessageTable.Messages(8), 500);
                if (turn_num > 40)
                {
                    System_messenger(MessageTable.Messages(146) + (50 - turn_num), 500);
                }
                CameraRole(curSpeed, Camera_distance);
                camera.Look = new Vector3(fighter.PositionX, fighter.PositionY, -1.0f);
                if (curSpeed / 10f > MathHelper.Pi)
                {
                    curSpeed = MathHelper.Pi;
                    scene = Scene.ENEMY_STANDBY;
                    turn_effect_started = false;

                }
            }

            // Start of the opponent's turn: per-turn flags cleared, morale updated, cursor moved
            // to (0, 12.5) and turn count raised; ENEMY_TURN below runs in this same call.
            if (scene == Scene.ENEMY_STANDBY)
            {
                Player_2.treasure = false;
                Player_2.charge = 0;
                Player_1.charge = 0;
                moralemaster.update();
                scene = Scene.ENEMY_TURN;
                fighter.PositionX = 0f;
                fighter.PositionY = 12.5f;
                Player_2.Actioned = false;
                SelectingTile_Scan();
                turn_num++;


            }

            if (scene == Scene.ENEMY_TURN)
            {
                // Fixed view for the opponent's turn. With curSpeed 10π the camera sits 6 units
                // above the cursor in y with its up vector turned by π, mirroring the local view,
                // where curSpeed 0 puts the camera below the cursor.
                CameraRole(MathHelper.Pi * 10f, 6f);
                camera.Look = new Vector3(fighter.PositionX, fighter.PositionY, -1.0f);
                // Reads every waiting packet from the peer this frame; the cursor follows each
                // one, while card plays are gathered and applied after the packet loop.
                if (Network_mode)
                {
                    Selecting_tile_for_reading = 0;
                    Action_for_reading = 0;
                    bool decided = false;
                    int reading_usecard=0;
                    Paneltype_for_reading=0;
                    foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                    {

                        while (gamer.IsDataAvailable)
                        {

                            NetworkGamer sender;

                            // Read a single packet from the network.
                            gamer.ReceiveData(packetReader, out sender);

                            // Discard packets sent by local gamers: we already know their state!
                            if (!sender.IsLocal)
                            {
                                // The peer already mirrored its cursor, so the position is used as
                                // it arrives.
                                Position_for_reading = packetReader.ReadVector3();
                                fighter.PositionX = Position_for_reading.X;
                                fighter.PositionY = Position_for_reading.Y;

                                Player_actions_for_Reading = packetReader.ReadInt32();
                                // Packets whose packed value does not exceed turn_num - 1 carry
                                // neither a tile, a card nor a turn end, and are not decoded.
                                if (Player_actions_for_Reading > (turn_num - 1))
                                {
                                    // Keeps the highest turn field seen this frame.
                                    if ((Player_actions_for_Reading % 100) > Action_for_reading)
                                    {
                                        Action_for_reading = Player_actions_for_Reading % 100;
                                    }

                                    // Unpacks the value: 2013507 gives turn 7, tile code (2013507
                                    // - 7) % 10000 / 100 = 35, and card (2013507 - 7 - 3500) /
                                    // 10000 = 201.
                                    Selecting_tile_for_reading = ((Player_actions_for_Reading - Action_for_reading) % 10000) / 100;
                                    UseCard_for_reading = (Player_actions_for_Reading - Action_for_reading - Selecting_tile_for_reading * 100) / 10000;
                                }

                                // A received card must exist in the texture table or be 1000 (a
                                // supply draw), and the tile field must be 1..91 (0 means none).
                                // Otherwise the card is dropped before it can index tile or Card.
                                if (UseCard_for_reading != 0
                                    && (UseCard_for_reading < 0 || UseCard_for_reading >= Card.Length && UseCard_for_reading != 1000
                                        || Selecting_tile_for_reading < 1 || Selecting_tile_for_reading > tile.Length))
                                {
                                    UseCard_for_reading = 0;
                                }

                                if (UseCard_for_reading != 0)
                                {
                                    last_receive = UseCard_for_reading * 100 + Selecting_tile_for_reading - 1;
                                    // Converts the peer's 1-based tile code back into a tile
                                    // index.
                                    selectingTile = Selecting_tile_for_reading - 1; //送られてきた座標を一致

                                    // Keeps the card until the packet loop ends; a later valid
                                    // card in the same frame replaces it.
                                    reading_usecard = UseCard_for_reading; //保持しておく
                                    decided = true;
                                    
                                }
                            }//remote gamer のパケットを受け取る
                        }//メッセージの有無を確認して読み取る

                        // Applies the last valid play read: the cursor snaps to its tile and
                        // Enemy_action plays the card there.
                        if (decided)
                        {
                            fighter.PositionX = tile[(selectingTile)].PositionX;
                            fighter.PositionY = tile[(selectingTile)].PositionY;
                            last_decorded = reading_usecard * 100 + selectingTile;
                            cardmaster.Enemy_action(reading_usecard, selectingTile);
                            UseCard_for_reading = 0;
                            decided = false;

                        }

                        

                        // The peer's turn field reaching this side's turn_num marks the opponent's
                        // turn as played.
                        if (Action_for_reading == turn_num)
                        {
                            Player_2.Actioned = true;
                        }
                    }//local gamerの分のループ


                }
                // Computer opponent: acts once per turn, and only after the turn overlay has
                // finished.
                if (!(Network_mode) & !Player_2.Actioned & turn_effect_timer == 0)
                {
                    int enemy_tile = EnemyAI.Tile_for_action(); // first: it sets failure_flag for the action
                    cardmaster.Enemy_action(EnemyAI.Enemy_action(), enemy_tile);
                    Player_2.Actioned = true;
                }

                // Same lord checks as in the local turn.
                if (card_effect_timer == 0 & panel_effect_timer == 0)
                {
                    if (tilestate[49].Paneltype != 1) scene = Scene.Lose;
                    if (tilestate[41].Paneltype != 1) scene = Scene.Win;
                }

                // Ends the opponent's turn after effects finish. curSpeed is set to 10π so the
                // next transition orbits on from the half turn, and at turn 50 the match is
                // decided by score instead.
                if (card_effect_timer == 0 & panel_effect_timer == 0 & Player_2.Actioned)
                {
                    if (scene == Scene.ENEMY_TURN) scene = Scene.PLAYER_TURN_TRANS;
                    Player_2.Actioned = false;
                    curSpeed = MathHelper.Pi * 10f;
                    turn_effect_timer = 0;
                    if (turn_num == 50)
                    {
                        if (Player_1.Score() > Player_2.Score())
                        {
                            scene = Scene.Win;
                        }
                        if (Player_1.Score() < Player_2.Score())
                        {
                            scene = Scene.Lose;
                        }
                        if (Player_1.Score() == Player_2.Score())
                        {
                            scene = Scene.Draw;
                        }

                    }
                }

                // A turn count of 51 during the opponent's turn also ends the match on score, on
                // every frame it holds.
                if (turn_num == 51)
                {
                    if (Player_1.Score() > Player_2.Score())
                    {
                        scene = Scene.Win;
                    }
                    if (Player_1.Score() < Player_2.Score())
                    {
                        scene = Scene.Lose;
                    }
                    if (Player_1.Score() == Player_2.Score())
                    {
                        scene = Scene.Draw;
                    }
                }
            }

            // Handover back to the local side. The angle runs from π toward 2π + 0.3 in the same
            // way, again about 100 frames; once it passes 2π the scene changes and curSpeed
            // returns to 0, the local view.
            if (scene == Scene.PLAYER_TURN_TRANS)
            {
                if (curSpeed / 10f < 2f * MathHelper.Pi + 0.3f)
                {
                    curSpeed += (2f * MathHelper.Pi + 0.3f - curSpeed / 10f) * 0.25f;
                }

                // The camera pulls out until the angle reaches 3π/2 and comes back in after it.
                if (Camera_distance < 80f & curSpeed / 10f < MathHelper.Pi * 3 / 2)
                {
                    Camera_distance += (80f - Camera_distance) * 0.02f;
                }

                if (Camera_distance > 5.6f & curSpeed / 10f > MathHelper.Pi * 3 / 2)
                {
                    Camera_distance -= (Camera_distance - 5.6f) * 0.05f;
                    SelectingTile_Scan();
                }

                // The cursor eases toward the local lord's tile 49.
                if (fighter.PositionX != tile[49].PositionX)
                {
                    fighter.PositionX -= (-tile[49].PositionX + fighter.PositionX) * 0.02f;
                }

                if (fighter.PositionY != tile[49].PositionY)
                {
                    fighter.PositionY -= (-tile[49].PositionY + fighter.PositionY) * 0.05f;
                }


                System_messenger(MessageTable.Messages(7), 500);
                if (turn_num > 40)
                {
                    System_messenger(MessageTable.Messages(146) + (50 - turn_num), 500);
                }

                CameraRole( curSpeed, Camera_distance);
                camera.Look = new Vector3( fighter.PositionX, fighter.PositionY, -1.0f);
                if (curSpeed / 10 > 2f * MathHelper.Pi)
                {
                    curSpeed = 0;
                    scene = Scene.PLAYER_STANDBY;
                    turn_effect_started = false;
                }
            }

            // Win screen; experience is recomputed every frame. Network: 10 + 200 + score + 2 per
            // turn under 50, so score 30 on turn 20 gives 300. Computer: 10 + score, plus 2 per
            // turn under this opponent's best, so with the default best of 50, score 20 on turn 30
            // gives 70.
            if (scene == Scene.Win)
            {
                exp_gain = 10;
                if (Network_mode)
                {
                    exp_gain += 200;
                    exp_gain += Player_1.Score();
                    exp_gain += (50 - turn_num) * 2;
                }
                else
                {
                    exp_gain += Player_1.Score();
                    if (turn_num < gamedate.turns[EnemyAI.AI_num])
                    {
                        exp_gain += ((gamedate.turns[EnemyAI.AI_num] - turn_num) * 2);
                    }
                }
                System_messenger_short(MessageTable.Messages(136), 550);
                // E or X confirms once: experience is added, the records updated, the record saved
                // when storage allows, and every panel type cleared before the menu.
                if (InputState.IsKeyPress(Keys.E) | ButtonPush(3))
                {
                    gamedate.EXP += exp_gain;
                    if (Network_mode)
                    {
                        gamedate.win_num++;
                    }
                    else
                    {
                        // Keeps the best score and fewest turns per opponent index.
                        if (Player_1.Score() > gamedate.scores[EnemyAI.AI_num])
                        {
                            gamedate.scores[EnemyAI.AI_num] = Player_1.Score();
                        }
                        if (turn_num < gamedate.turns[EnemyAI.AI_num])
                        {
                            {
                                gamedate.turns[EnemyAI.AI_num] = turn_num;
                            }
                        }
                    }



                    // Saves only when a device was chosen, its selector has completed and the
                    // device is still connected; a disconnected device sets dataStatus to "error".
                    if (dataStatus != "no_device")
                    {
                        if (result.IsCompleted)
                        {
                            if (storagedevice.IsConnected)
                            {
                                SaveGameData(storagedevice);
                                dataStatus = "saved";
                            }
                            else
                            {
                                dataStatus = "error";
                            }
                        }
                    }
                    gamemode_selected = false;
                    for (int i = 0; i < tilestate.Length; i++)
                    {
                        tilestate[i].Paneltype = 0;
                    }
                }
            }

            // Lose screen: 10 experience, plus the score in network play; only network play counts
            // the loss.
            if (scene == Scene.Lose)
            {
                exp_gain = 10;
                if (Network_mode)
                {
                    exp_gain += Player_1.Score();
                }
                System_messenger_short(MessageTable.Messages(137), 550);
                if (InputState.IsKeyPress(Keys.E) | ButtonPush(3))
                {
                    gamedate.EXP += exp_gain;
                    if (Network_mode)
                    {
                        gamedate.lose_num++;
                    }
                    if (dataStatus != "no_device")
                    {
                        if (result.IsCompleted)
                        {
                            if (storagedevice.IsConnected)
                            {
                                SaveGameData(storagedevice);
                                dataStatus = "saved";
                            }
                            else
                            {
                                dataStatus = "error";
                            }
                        }
                    }
                    gamemode_selected = false;
                    for (int i = 0; i < tilestate.Length; i++)
                    {
                        tilestate[i].Paneltype = 0;
                    }
                }
            }

            // Draw screen: experience as on a loss, and network play counts it in lose_num.
            if (scene == Scene.Draw)
            {
                exp_gain = 10;
                if (Network_mode)
                {
                    exp_gain += Player_1.Score();
                }
                System_messenger_short(MessageTable.Messages(145), 600);
                if (InputState.IsKeyPress(Keys.E) | ButtonPush(3))
                {
                    gamedate.EXP += exp_gain;
                    if (Network_mode)
                    {
                        gamedate.lose_num++;
                    }
                    if (dataStatus != "no_device")
                    {
                        if (result.IsCompleted)
                        {
                            if (storagedevice.IsConnected)
                            {
                                SaveGameData(storagedevice);
                                dataStatus = "saved";
                            }
                            else
                            {
                                dataStatus = "error";
                            }
                        }
                    }
                    gamemode_selected = false;
                    for (int i = 0; i < tilestate.Length; i++)
                    {
                        tilestate[i].Paneltype = 0;
                    }
                }
            }

        }

        /// <summary>
        /// Runs every match frame, before Draw's panel animation. Fort panels at full height
        /// (ScaleZ above 1.4) rest at z 0.5 and the rest at -0.9; a tile shows its panel at alpha
        /// 0.3 only while its Paneltype is nonzero.
        /// </summary>
        private void Panel_Scan()
        {
            for (int i = 0; i < tile.Length; i++)
            {
                if (tilestate[i].IsFort & Panel[i].ScaleZ > 1.4f)
                {
                    Panel[i].PositionZ = 0.5f;
                }
                else
                {
                    Panel[i].PositionZ = -0.9f;
                }
                if (tilestate[i].Paneltype != 0)
                {
                    Panel[i].Emissive = tilestate[i].PanelColor;
                    Panel[i].Alpha = 0.3f;
                }
                else
                {
                    Panel[i].Alpha = 0.00f;

                }
            }
        }

        /// <summary>
        /// Resets every tile to its base color and marks the one IsHit reports under the cursor;
        /// -10 means none, and if several report a hit the highest index wins.
        /// </summary>
        private void SelectingTile_Scan()
        {
            selectingTile = -10;
            for (int i = 0; i < tile.Length; i++)
            {
                tile[i].Emissive = tilestate[i].TileColor;
                if (tilestate[i].IsHit(fighter.PositionX, fighter.PositionY))
                {
                    tile[i].Emissive = tilestate[i].TileColor_isHit;
                    selectingTile = i;
                }
            }
        }

        //描画処理の呼び出し
        protected override void Draw(GameTime gameTime)
        {



            // Draw starts with two offscreen passes. The batch opens before the target switch,
            // which still works because SpriteBatch in its default mode draws nothing until End.
            spriteBatch.Begin();


            graphics.GraphicsDevice.SetRenderTarget(Status_texture);
            // Cleared with zero alpha so only the drawn panels show on the model carrying this
            // texture.
            graphics.GraphicsDevice.Clear(new Color((byte)(100), (byte)(100), (byte)(100), (byte)(0))); //背景色


            Draw_Status(0, 0);
            spriteBatch.End();



            spriteBatch.Begin();
            graphics.GraphicsDevice.SetRenderTarget(Panel_Status_texture);
            graphics.GraphicsDevice.Clear(new Color((byte)(100), (byte)(100), (byte)(100), (byte)(0))); //背景色


            Draw_panel_info(0, 20);
            spriteBatch.End();




            // Back to the back buffer for the visible frame.
            graphics.GraphicsDevice.SetRenderTarget(null);

            // Before a turn effect, the history shifts one step (19 takes 18, down to 1 taking 0),
            // and this frame is then rendered into renderTarget[0].
            if (render_target_changer)
            {
                for (int i = renderTarget.Length - 1; i > 0; i--)
                {


                    graphics.GraphicsDevice.SetRenderTarget(renderTarget[i]);
                    spriteBatch.Begin();
                    graphics.GraphicsDevice.Clear(new Color((byte)(100), (byte)(100), (byte)(100), (byte)(0))); //背景色

                    spriteBatch.Draw(renderTarget[i - 1], new Rectangle(0, 0, 1280, 720), Color.White);
                    spriteBatch.End();

                }
                graphics.GraphicsDevice.SetRenderTarget(renderTarget[0]);
            }

            // On the first frame only, each history target is cleared.
            if (!bulaready)
            {
                


                    for (int ccstage = 0; ccstage < renderTarget.Length; ccstage++)
                    {
                        graphics.GraphicsDevice.SetRenderTarget(renderTarget[ccstage]);
                        graphics.GraphicsDevice.Clear(new Color((byte)(100), (byte)(100), (byte)(100), (byte)(0))); //背景色
                    }
                    graphics.GraphicsDevice.SetRenderTarget(null);
                    bulaready = true;

            }




            
            // Splash: fades in as (120 - t) / 30, fully visible from t = 90 down to t = 50, then
            // fades out as (t - 20) / 30, reaching 0 at t = 20.
            if (rallazo_timer > 0)
            {
                graphics.GraphicsDevice.Clear(Color.White);
                spriteBatch.Begin();
                if (rallazo_timer > 60)
                {
                    spriteBatch.Draw(Rallazologo, new Rectangle(320, 200, 640, 320), new Color(1,1,1, (120f-rallazo_timer)/30f));
                }
                else
                {
                    spriteBatch.Draw(Rallazologo, new Rectangle(320, 200, 640, 320), new Color(1,1,1, (rallazo_timer -20)/ 30f));
                }
                

                spriteBatch.End();
                return;
            }
            else
            {
                graphics.GraphicsDevice.Clear(Color.White);

                // Same conditions Update uses for the menu-like stages; they share an animated
                // background and a board seen from a fixed camera.
                if (!gamemode_selected | (gamemode_selected & Network_mode & (networkSession == null)) | (gamemode_selected & !Network_mode & !selected_enemy))
                {
                    // Brightness is 10 * sin(timer / 200), held to at least 0.4, so it sits
                    // saturated above 1 for long stretches and dims to 0.4 near and below the
                    // sine's zero; timer 100 gives 4.8 and timer 700 gives 0.4.
                    float opa = (float)(Math.Sin(opbacktimer / 200f) * 10.0);

                    if (opa < 0.4f) opa = 0.4f;
                    spriteBatch.Begin();
                    spriteBatch.Draw(Menu_back, new Rectangle(-1200, 0, 3240 + 400, 1500), new Color(0.4f, 0.4f, 0.7f, opa));
                    // The ring is centered on (1180, 200) with radius shockwavealpha and alpha
                    // (1400 - radius) / 10000, at most 0.14.
                    spriteBatch.Draw(Shock_wave, new Rectangle(1200 - 20 - shockwavealpha, 200 - shockwavealpha, shockwavealpha * 2, shockwavealpha * 2), new Color(0.8f, 0.8f, 0.9f, (1400 - shockwavealpha) / 10000f));
                    shockwavealpha += 50;
                    if (shockwavealpha > 1400) shockwavealpha = 0;
                    spriteBatch.End();
                    camera.Up_rotationY = 0f;
                    camera.Position = new Vector3(-3, 20, 2);
                    camera.Look = new Vector3(0f, 10, -1.0f);


                    for (int i = 0; i < tile.Length; i++)
                    {
                        tile[i].Draw(camera);
                    }

                    spriteBatch.Begin();

                    spriteBatch.Draw(logo, new Rectangle(320, 30, 640, 420), new Color(opa, opa, opa,0.7f));

                    if (Guide.IsTrialMode) DrawBigString("<<Trial Version>>", 700, 80);

                    DrawSmallString(MessageTable.Messages(59), 520, 650);
                    spriteBatch.End();
                }
                //パッド選択
                if (!InputState.padnum_decided)
                {

                    // Stage screens follow the same order as Update's branches.
                    DrawPadSelectScreen();


                }

                else if (!gamemode_selected & skill_build_mode) //スキルの鍛錬
                {
                    draw_skill_setting_screen();

                }

                //モード選択
                else if (!gamemode_selected & InputState.padnum_decided)
                {

                    DrawSelectModeScreen();

                    

                }

                else if (gamemode_selected & Network_mode & (networkSession == null)) //マッチング
                {
                    if (skill_build_mode) draw_skill_setting_screen();
                    else
                    {
                        DrawMenuScreen();
                    }
                }

                else if (gamemode_selected & !Network_mode &!selected_enemy)
                {
                    if (skill_build_mode) draw_skill_setting_screen();
                    else
                    {
                        draw_enemy_select();
                    }
                }

                //そうでない場合、ゲームの描画             
                else
                {

                //★★★★★
                    camera.effect_update();
                    // Match drawing.
                    spriteBatch.Begin();
                    spriteBatch.Draw(Menu_back, new Rectangle(-1200, 0, 3240 + 400, 1500), new Color(0.7f, 0.7f, 0.9f, 0.6f));

                    spriteBatch.End();
                    // Background and snow are added with One/One blending and no depth writes, so
                    // they never hide the board drawn next.
                    GraphicsDevice.BlendState = AdditiveOneOne;
                    GraphicsDevice.DepthStencilState = DepthStencilState.None;
                    Snoweffect.Draw(camera);
                    //背景陣地の更新（描画）＆ロード

                    for (int i = 0; i < 10; i++)
                    {
                        BackGround_Tile[i].Alpha = 0.10f + 0.05f * (float)Math.Sin(Background_alpha);
                        BackGround_Tile[i].Draw(camera);
                    }
                    // The board and role panels draw opaque with depth.
                    GraphicsDevice.DepthStencilState = DepthStencilState.Default; 
                    GraphicsDevice.BlendState = BlendState.Opaque;
                    //タイル
                    for (int i = 0; i < tile.Length; i++)
                    {
                        tile[i].Draw(camera);

                    }
                    for (int i = 0; i < tile.Length; i++) //パネル画像出力
                    {
                        // Only fort tiles with a Paneltype show a role model; its card_panel entry
                        // is picked by the Paneltype block.
                        if (tilestate[i].Paneltype != 0 && tilestate[i].IsFort)
                        {
                            card_panel[tile.Length * (tilestate[i].Paneltype - 1) + i].Draw(camera);
                        }

                    }
                    // Particles, cursor and tile panels are added on top without a depth test.
                    GraphicsDevice.DepthStencilState = DepthStencilState.None;
                    GraphicsDevice.BlendState = AdditiveOneOne;
                    for (int i = 0; i < particleEffect.Length; i++)
                    {
                        particleEffect[i].Draw(camera);
                    }


                    fighter.Draw(camera);
                    // The panel animation advances here, once per drawn frame.
                    Panel_effect_update();
                    for (int i = 0; i < tile.Length; i++)
                    {
                        if (tilestate[i].Paneltype != 0)
                        {
                            Panel[i].Draw(camera);
                        }
                    }
                    spriteBatch.Begin();
                    spriteBatch.End();
                    spriteBatch.Begin();
                    //
                    //タイル情報のポップアップ
                    //
                    if (scene == Scene.PLAYER_TURN)
                    {
                        // The panels' render targets hold straight (not premultiplied) alpha; 3.1 blended them SourceAlpha.
                        GraphicsDevice.BlendState = BlendState.NonPremultiplied;
                        // A new selection restarts the tile-info panel fade at alpha 0.01, which
                        // grows by 1.2 a frame and passes 1 after 26 frames, and restarts the
                        // status panel intro.
                        if (selectingTile != last_selecting_tile)
                        {
                            panel_model.Alpha = 0.01f;
                            panel_model.PositionZ = 2.5f;
                            draw_levelpanel_triger = 60;
                        }
                        if (selectingTile > -1)
                        {

                            panel_model.PositionZ = 2.5f;

                            if (panel_model.Alpha < 1)
                            {
                                panel_model.Alpha *= 1.2f;
                            }

                            panel_model.PositionX = tile[selectingTile].PositionX;
                            panel_model.PositionY = tile[selectingTile].PositionY - 0.8f;
                            if (panel_model.PositionZ > 2.5f)
                            {
                                panel_model.PositionZ = 2.5f;
                            }
                            panel_model.Draw(camera, Panel_Status_texture);

                        }



                        // ステータスパネル表示
                        if (draw_levelpanel_triger > 50)
                        {
                            // Status panel intro: while the trigger is above 50 the panel sits low
                            // at the cursor's x; afterwards it slides 10% a frame toward 2 units
                            // left of and below the cursor, and under 30 it rises toward z 1.5.
                            status_model.PositionX = fighter.PositionX;
                            status_model.PositionZ = 0.10f;
                        }
                        if (status_model.PositionX != (fighter.PositionX - 2f) & draw_levelpanel_triger < 50)
                        {
                            status_model.PositionX -= (status_model.PositionX - fighter.PositionX + 2) * 0.1f;
                        }
                        if (status_model.PositionY != (fighter.PositionY - 2f))
                        {
                            status_model.PositionY -= (status_model.PositionY - fighter.PositionY + 2) * 0.1f;
                        }
                        if ((status_model.PositionZ != 1.5f) & draw_levelpanel_triger < 30)
                        {
                            status_model.PositionZ -= (status_model.PositionZ - 1.5f) * 0.1f;
                        }
                        if (status_model.Alpha < 1)
                        {
                            status_model.Alpha *= 1.2f;
                        }

                        status_model.Draw(camera, Status_texture);

                    }

                    //背景描画

                    spriteBatch.Draw(bigframe, new Rectangle(0, 0, 1280, 720), new Color(0.1f, 0.1f, 0.1f, 0.6f));

                    //
                    //テキストの描画
                    //


                    DrawBigString("Turn " + turn_num, 980, 30);



                    // In network play the clock shows in hundreds of frames, so 3000 shows as 30.
                    if (Network_mode & (scene != Scene.ENEMY_TURN))
                    {
                        DrawBigString("\n    " + (Thinking_timer / 100), 980, 10);
                    }

                    else
                    {
                        DrawBigString("\n    --", 980, 20);
                    }


                    // Three copies 1000 pixels apart keep the vertical help text scrolling without
                    // a gap.
                    if (scene == Scene.PLAYER_TURN)
                    {
                        DrawVerticalStrig(MessageTable.Messages(275), 1213, scrollhelp_y - 1000);
                        DrawVerticalStrig(MessageTable.Messages(275), 1213, scrollhelp_y);
                        DrawVerticalStrig(MessageTable.Messages(275), 1213, scrollhelp_y + 1000);
                    }

                    if (scene == Scene.ENEMY_TURN)
                    {
                        //操作HELP
                        DrawVerticalStrig(MessageTable.Messages(276), 1213, scrollhelp_y - 1000);
                        DrawVerticalStrig(MessageTable.Messages(276), 1213, scrollhelp_y);
                        DrawVerticalStrig(MessageTable.Messages(276), 1213, scrollhelp_y + 1000);
                    }
                    scrollhelp_y--;

                    if (scrollhelp_y < -1000) scrollhelp_y = 1000;

                    // The four hand slots form a diamond, slot 0 bottom, 1 right, 2 left and 3
                    // top, matching the Down, Right, Left and Up labels drawn with them.
                    draw_hand(0, 920, 430);
                    draw_hand(1, 1060, 290);
                    draw_hand(2, 780, 350);
                    draw_hand(3, 920, 180);

                    //カードの効果描画
                    Card_effect_drawer();

                    //ヒットカウンター
                    hit_effect_update();
                    // Hit markers update before drawing, and only live ones are drawn.
                    for (int i = 0; i < HitEffecct.Length; i++)
                    {
                        if (HitEffecct[i].hitisalive())
                        {
                            HitEffecct[i].Hiteffect_draw(spriteBatch);
                        }
                    }


                    //
                    //テキストの描画
                    //

                    DrawButton("*", 100, 600, 0.2f);
                    DrawString("/", 150, 600);
                    DrawButton("-", 170, 600, 0.2f);
                    DrawString(MessageTable.Messages(3), 220, 600);

                    DrawButton(",", 280, 640, 0.2f);
                    DrawString("/", 300, 640);
                    DrawButton("+", 320, 640, 0.2f);
                    DrawString(MessageTable.Messages(4), 340, 640);

                    DrawButton(" ", 100, 635, 0.2f);
                    DrawString(MessageTable.Messages(5) + " ,", 130, 640);

                    DrawButton("%", 55, 360,0.8f);
                    DrawVerticalStrig("Show Help!",90,470);


                    //
                    //対戦相手待ち
                    //
                    if (Network_mode && networkSession.RemoteGamers.Count == 0)
                    {
                        // Covers the board while the session has no opponent.
                        spriteBatch.Draw(Menu_back, new Rectangle(0, 0, 1280, 720), new Color(0.1f, 0.1f, 0.2f, 0.6f));
                        DrawButton("&", 500, 360, 0.5f);
                        DrawString(MessageTable.Messages(0), 540, 395);
                    }

                    spriteBatch.End();


                    //
                    //メニュー
                    //
                    if (scene == Scene.Menu)
                    {
                        spriteBatch.Begin();
                        DrawMenu();
                        spriteBatch.End();
                    }

                    //
                    //コンファーム
                    //
                    if (scene == Scene.Confirm)
                    {
                        spriteBatch.Begin();
                        Draw_confirm();
                        spriteBatch.End();
                    }

                    //
                    //リザルト画面
                    //
                    if (scene == Scene.Win | scene == Scene.Lose)
                    {
                        spriteBatch.Begin();
                        DrawResultScreen();
                        spriteBatch.End();
                    }

                    //
                    // 退出確認画面
                    //
                    if (scene == Scene.Exit_Confirm)
                    {
                        spriteBatch.Begin();
                        DrawExitConfirm();
                        spriteBatch.End();
                    }



                    //
                    //スキルセット画面
                    //
                    if (skill_build_mode)
                    {
                        draw_skill_setting_screen();
                    }

                }
            }

            // Ends the capture into renderTarget[0]; clearing the flag limits it to one frame per
            // turn_effecter call.
            if (render_target_changer)
            {
                graphics.GraphicsDevice.SetRenderTarget(null);
            }
            render_target_changer = false;

            // The turn overlay draws on the back buffer after the frame itself.
            if ((turn_effect_timer != 0))
            {
                turn_effect_drawer();
            }

            // Tutorial marks, manual, quick help and the system message draw last, above
            // everything else.
            spriteBatch.Begin();
            draw_tutorial();

            if (is_show_manual)
            {
                spriteBatch.Draw(Manual, new Rectangle(320 - 200, manual_y_pos, 1000, 8100), Color.White);
            }
            if (isShowing_quick_help)
            {
                spriteBatch.Draw(Menu_back, new Rectangle(0, 0, 1280, 720), new Color(0.1f, 0.1f, 0.2f, 0.7f));

                spriteBatch.Draw(quick_help, new Rectangle(320 - 195, 30, 930, 660), new Color(250,250,250,230));
                DrawButton("%", 55, 260, 0.8f);
                DrawVerticalStrig("Hide Help!", 90, 370);
            }

            Sysrem_message_drawer();




            spriteBatch.End();




            base.Draw(gameTime);
        }

        /// <summary>
        /// Animates the menu board. Once a pad is chosen, each column group by ColumX % 3 gets its
        /// own tint, and a sine of opbacktimer with a column-dependent period sets the row above
        /// which tiles light; rows above 11 always light. For ColumX 0 the threshold is |sin(t /
        /// 10)| * 35 - 27, ranging from -27 to 8. Before then every tile is a flat dim gray.
        /// </summary>
        void OPBackEffecter()
        {

            if (InputState.padnum_decided)
            {
                opbacktimer++;

                for (int i = 0; i < tile.Length; i++)
                {

                    if ((tilestate[i].ColumX % 3 == 0) & ((Math.Abs(Math.Sin(opbacktimer / (10.0f + tilestate[i].ColumX)) * 35) - 27) < tilestate[i].ColumY | (tilestate[i].ColumY > 11)))
                    {
                        tile[i].Emissive = new Vector3(0.1f, -0.2f, -0.2f);

                    }

                    else if (tilestate[i].ColumX % 3 == 1 & ((Math.Abs(Math.Cos(opbacktimer / (8.0f + tilestate[i].ColumX)) * 35) - 34 + tilestate[i].ColumX * 6) < tilestate[i].ColumY | (tilestate[i].ColumY > 11)))
                    {
                        tile[i].Emissive = new Vector3(-0.2f, 0.1f, -0.2f);
                    }

                    else if (tilestate[i].ColumX % 3 == 2 & ((Math.Abs(Math.Sin(opbacktimer / (7.0f + tilestate[i].ColumX)) * 30) - 24 + (5 - tilestate[i].ColumX) * 6) < tilestate[i].ColumY | (tilestate[i].ColumY > 11)))
                    {
                        tile[i].Emissive = new Vector3(-0.2f, -0.2f, 0.1f);

                    }
                    else
                    {
                        tile[i].Emissive = new Vector3(-0.5f, -0.5f, -0.5f);
                    }

                    tile[i].Alpha = 0.40f;
                }
            }
            else
            {
                for (int i = 0; i < tile.Length; i++)
                {
                    tile[i].Emissive = new Vector3(-0.1f, -0.1f, -0.1f);
                    tile[i].Alpha = 0.40f;
                }
            }
        }

        /// <summary>
        /// Writes the selected tile's info into Panel_Status_texture, one layout per tile kind:
        /// trash, autonomy, trade, plain and fort. Factions 1 and 3 count as the local side and 2
        /// and 4 as the opponent, 3 and 4 being the lords' tiles.
        /// </summary>
        void Draw_panel_info(int x, int y)
        {

            if (selectingTile < 0) return;

            if (tilestate[selectingTile].Istrash)
            {
                spriteBatch.Draw(Frame, new Rectangle(x, y, 310, 200), new Color(0.1f, 0.1f, 0.2f, 0.8f));
                spriteBatch.Draw(Panel_info, new Rectangle(x - 100, y - 40, 400, 200), new Color(1f, 1f, 1f, 0.4f));
                if (tilestate[selectingTile].Paneltype == 0) DrawString(MessageTable.Messages(37), x + 10, y + 20);
                if (tilestate[selectingTile].Paneltype == 0) DrawString(MessageTable.Messages(38), x + 10, y + 70);
            }
            if (tilestate[selectingTile].IsAutonomy)
            {
                spriteBatch.Draw(Frame, new Rectangle(x, y, 460, 300), new Color(0.1f, 0.1f, 0.2f, 0.8f));
                spriteBatch.Draw(Panel_info, new Rectangle(x - 100, y - 40, 400, 200), new Color(1f, 1f, 1f, 0.4f));
                DrawString(MessageTable.Messages(140), x + 10, y + 20);
                DrawString(MessageTable.Messages(141), x + 10, y + 70);
            }
            if (tilestate[selectingTile].Istrade)
            {
                spriteBatch.Draw(Frame, new Rectangle(x, y, 460, 300), new Color(0.1f, 0.1f, 0.2f, 0.8f));
                spriteBatch.Draw(Panel_info, new Rectangle(x - 100, y - 40, 400, 200), new Color(1f, 1f, 1f, 0.4f));
                DrawString(MessageTable.Messages(142), x + 10, y + 20);
                DrawString(MessageTable.Messages(143), x + 10, y + 70);
            }

            if (!tilestate[selectingTile].IsFort & !tilestate[selectingTile].Istrash & !tilestate[selectingTile].IsAutonomy & !tilestate[selectingTile].Istrade)
            {
                spriteBatch.Draw(Frame, new Rectangle(x, y, 490, 200), new Color(0.1f, 0.1f, 0.2f, 0.8f));
                spriteBatch.Draw(Panel_info, new Rectangle(x - 100, y - 40, 400, 200), new Color(1f, 1f, 1f, 0.4f));
                // Unclaimed plain tiles show a cost of 1 and a line chosen by faction.
                if (tilestate[selectingTile].Paneltype == 0) DrawString(MessageTable.Messages(125) + MessageTable.Messages(10) + "1", x + 10, y + 20);
                if (tilestate[selectingTile].Paneltype == 0)
                {
                    if (tilestate[selectingTile].Faction == 1)
                    {
                        DrawString(MessageTable.Messages(261), x + 10, y + 70);
                    }
                    else if (tilestate[selectingTile].Faction == 2)
                    {
                        DrawString(MessageTable.Messages(265), x + 10, y + 70);
                    }
                    else
                    {
                        DrawString(MessageTable.Messages(263), x + 10, y + 70);

                    }

                }

                if (tilestate[selectingTile].Paneltype != 0) DrawString(MessageTable.Messages(128), x + 10, y + 20);
                if (tilestate[selectingTile].Paneltype != 0) DrawString(MessageTable.Messages(129), x + 10, y + 70);
            }

            if (tilestate[selectingTile].IsFort)
            {

                if (tilestate[selectingTile].Paneltype == 0)
                {
                    spriteBatch.Draw(Frame, new Rectangle(x, y, 500, 200), new Color(0.1f, 0.1f, 0.2f, 0.8f));
                    spriteBatch.Draw(Panel_info, new Rectangle(x - 100, y - 40, 400, 200), new Color(1f, 1f, 1f, 0.4f));
                    if (tilestate[selectingTile].Paneltype == 0) DrawString(MessageTable.Messages(124) + MessageTable.Messages(10) + tilestate[selectingTile].Cost, x + 10, y + 20);
                    if (tilestate[selectingTile].Paneltype == 0)
                    {
                        if (tilestate[selectingTile].Faction == 1)
                        {
                            DrawString(MessageTable.Messages(260), x + 10, y + 70);
                        }
                        else if (tilestate[selectingTile].Faction == 2)
                        {
                            DrawString(MessageTable.Messages(264), x + 10, y + 70);
                        }
                        else
                        {
                            DrawString(MessageTable.Messages(262), x + 10, y + 70);

                        }

                    }
                    // A tactics card on an unclaimed fort is listed grayed; its message index is
                    // the card number minus 98, so card 201 uses message 103.
                    if (tilestate[selectingTile].Player_tactics != 0)
                    {
                        Draw_Gray_String(MessageTable.Messages(tilestate[selectingTile].Player_tactics - 98) + MessageTable.Messages(30), x + 10, y + 120);
                    }
                }
                if (tilestate[selectingTile].Paneltype != 0)
                {
                    spriteBatch.Draw(Frame, new Rectangle(x, y, 460, 400), new Color(0.1f, 0.1f, 0.2f, 0.8f));
                    spriteBatch.Draw(Panel_info, new Rectangle(x - 100, y - 40, 400, 200), new Color(1f, 1f, 1f, 0.4f));
                    if ((tilestate[selectingTile].Faction == 3 | tilestate[selectingTile].Faction == 1) & !(tilestate[selectingTile].Player_tactics == 0))
                    {
                        // Tactics fields hold card numbers in the 200 range, which index Card
                        // directly and Tactics_card after subtracting 200.
                        spriteBatch.Draw(Card[tilestate[selectingTile].Player_tactics], new Rectangle(x + 320, y - 20, 75, 150), Color.White);
                    }
                    if ((tilestate[selectingTile].Faction == 4 | tilestate[selectingTile].Faction == 2) & !(tilestate[selectingTile].Enemy_tactics == 0))
                    {
                        spriteBatch.Draw(Card[tilestate[selectingTile].Enemy_tactics], new Rectangle(x + 320, y - 20, 75, 150), Color.White);
                    }

                    // The role card art is Card[Paneltype], cards 1 to 6; its name is message
                    // Paneltype + 13 and its description message Paneltype + 59.
                    spriteBatch.Draw(Card[tilestate[selectingTile].Paneltype], new Rectangle(x + 350, y + 5, 75, 150), Color.White);
                    DrawString(MessageTable.Messages(tilestate[selectingTile].Paneltype + 13) + "  " + MessageTable.Messages(10) + tilestate[selectingTile].Cost, x + 10, y + 20);
                    // Power, morale and mana lines add Num_of_monoris to the tile's own value.
                    DrawString(MessageTable.Messages(11) + tilestate[selectingTile].Power + " + " + tilestate[selectingTile].Num_of_monoris(), x + 10, y + 70);
                    if (tilestate[selectingTile].Morale_gain != 0) DrawString(MessageTable.Messages(12) + tilestate[selectingTile].Morale_gain + " + " + tilestate[selectingTile].Num_of_monoris(), x + 10, y + 100);
                    if (tilestate[selectingTile].Mana_gain != 0) DrawString(MessageTable.Messages(13) + tilestate[selectingTile].Mana_gain + " + " + tilestate[selectingTile].Num_of_monoris(), x + 10, y + 130);

                    if ((tilestate[selectingTile].Faction == 1 | tilestate[selectingTile].Faction == 3) & !(tilestate[selectingTile].Player_tactics == 0))
                    {
                        DrawString(MessageTable.Messages(tilestate[selectingTile].Player_tactics - 98) + MessageTable.Messages(98) + cardmaster.Tactics_card[tilestate[selectingTile].Player_tactics - 200].power + MessageTable.Messages(99) + cardmaster.Tactics_card[tilestate[selectingTile].Player_tactics - 200].Inisiative, x + 10, y + 160);
                    }
                    if ((tilestate[selectingTile].Faction == 1 | tilestate[selectingTile].Faction == 3) & tilestate[selectingTile].Player_tactics == 0)
                    {
                        DrawString(MessageTable.Messages(101) + MessageTable.Messages(98) + "0" + MessageTable.Messages(99) + "0", x + 10, y + 160);
                    }
                    if ((tilestate[selectingTile].Faction == 2 | tilestate[selectingTile].Faction == 4) & !(tilestate[selectingTile].Enemy_tactics == 0))
                    {
                        DrawString(MessageTable.Messages(tilestate[selectingTile].Enemy_tactics - 98) + MessageTable.Messages(98) + cardmaster.Tactics_card[tilestate[selectingTile].Enemy_tactics - 200].power + MessageTable.Messages(99) + cardmaster.Tactics_card[tilestate[selectingTile].Enemy_tactics - 200].Inisiative, x + 10, y + 160);
                    }
                    if ((tilestate[selectingTile].Faction == 2 | tilestate[selectingTile].Faction == 4) & tilestate[selectingTile].Enemy_tactics == 0)
                    {
                        DrawString(MessageTable.Messages(101) + MessageTable.Messages(98) + "0" + MessageTable.Messages(99) + "0", x + 10, y + 160);
                    }


                    // The other side's tactics card on this tile is listed grayed.
                    if ((tilestate[selectingTile].Faction == 2 | tilestate[selectingTile].Faction == 4) & !(tilestate[selectingTile].Player_tactics == 0))
                    {
                        Draw_Gray_String(MessageTable.Messages(tilestate[selectingTile].Player_tactics - 98) + MessageTable.Messages(30), x + 10, y + 190);
                    }

                    if ((tilestate[selectingTile].Faction == 1 | tilestate[selectingTile].Faction == 3) & !(tilestate[selectingTile].Enemy_tactics == 0))
                    {
                        Draw_Gray_String(MessageTable.Messages(tilestate[selectingTile].Enemy_tactics - 98) + MessageTable.Messages(30), x + 10, y + 190);
                    }
                    DrawString(MessageTable.Messages(tilestate[selectingTile].Paneltype + 59), x + 10, y + 220);
                }
            }
        }

        /// <summary>
        /// Status card drawn into Status_texture. draw_levelpanel_triger counts down here once per
        /// Draw, and the three back panels slide from offsets proportional to it, appearing once
        /// 0.8 - trigger / 20 turns positive, below 16; trigger 10 puts panel 4 at x + 42 with
        /// alpha 0.3. Level numbers show only at 0.
        /// </summary>
        void Draw_Status(int x, int y)
        {
            if (draw_levelpanel_triger > 0)
            {
                draw_levelpanel_triger--;
            }
            spriteBatch.Draw(Status_panel4, new Rectangle(x + 85 * draw_levelpanel_triger / 20, y + 75 * draw_levelpanel_triger / 20, 200, 140), new Color(1f, 1f, 1f, 0.8f - draw_levelpanel_triger / 20f));
            spriteBatch.Draw(Status_panel3, new Rectangle(x + 10 * draw_levelpanel_triger / 20, y + 55 * draw_levelpanel_triger / 20, 200, 140), new Color(1f, 1f, 1f, 0.8f - draw_levelpanel_triger / 20f));
            spriteBatch.Draw(Status_panel2, new Rectangle(x + 85 * draw_levelpanel_triger / 20, y + 35 * draw_levelpanel_triger / 20, 200, 140), new Color(1f, 1f, 1f, 0.8f - draw_levelpanel_triger / 20f));
            spriteBatch.Draw(Status_panel1, new Rectangle(x, y, 200, 140), new Color(1f, 1f, 1f, 0.8f));

            if (draw_levelpanel_triger == 0)
            {
                DrawString(Player_1.Army_lv() + "", x + 60, y + 50);
                DrawString(Player_1.Ritual_lv() + "", x + 60, y + 10);
                DrawString(Player_1.Tactics_lv() + "", x + 150, y + 30);

            }


            // Current mana over the mana gained per turn.
            DrawBigString("" + Player_1.Mana, x + 100, y + 60);
            DrawString("    /" + Player_1.Mana_gain(), x + 90, y + 100); ;
            // Dark strip behind the score lines: generic labels without a profile, the gamertag
            // against the computer, and both gamertags plus the peer's picture in network play
            // once a remote gamer is present.
            spriteBatch.Draw(Frame, new Rectangle(0, 20 + 125, 270, 60), new Color(0.2f, 0.2f, 0.2f, 0.8f));

            //スコア表示
            if (SignedInGamer.SignedInGamers[InputState.Padnum] == null) DrawString("Player Score : " + Player_1.Score() + "\nEnemy Score  : " + Player_2.Score(), x + 10, y + 150);
            else
            {
                if (!Network_mode) DrawString(SignedInGamer.SignedInGamers[InputState.Padnum].Gamertag + " Score : " + Player_1.Score() + "\nEnemy Score : " + Player_2.Score(), x + 10, y + 150);
                else
                {
                    if ((networkSession != null) && (networkSession.RemoteGamers.Count > 0))
                    {
                        DrawString(SignedInGamer.SignedInGamers[InputState.Padnum].Gamertag + " Score : " + Player_1.Score() + "\n"
                            + networkSession.RemoteGamers[0].Gamertag + " Score : " + Player_2.Score(), x + 10, y + 150);

                        DrawBigString("VS", x, y + 210);

                        if (enemyicon != null)
                        {
                            spriteBatch.Draw(enemyicon, new Rectangle(60, 210, 64, 64), Color.White);
                        }


                        DrawString(networkSession.RemoteGamers[0].Gamertag, 130, 230);
                    }
                }
            }

            //プロフィール写真
            if (SignedInGamer.SignedInGamers.Count > 0 && gamericon != null)
            {

                spriteBatch.Draw(gamericon, new Rectangle(0, 80, 64, 64), Color.White);

            }

        }

        /// <summary>
        /// Starts 40 frames of panel animation on tile num; a fort panel collapses to height 0.2 at
        /// z -0.8 and grows back in Panel_effect_update.
        /// </summary>
        public static void panel_effecter(int num)
        {
            panel_effect_timer = 40;
            panel_num = num;
            if (tilestate[panel_num].IsFort)
            {
                Panel[num].ScaleZ = 0.2f;
            }
            if (tilestate[panel_num].IsFort)
            {
                Panel[num].PositionZ = -0.8f;
            }
        }


        /// <summary>
        /// A fort panel grows 5% a frame while under 1.5: 0.2 * 1.05^40 is about 1.41, just above
        /// the 1.4 at which Panel_Scan treats it as full height, and its z climbs 0.03 a frame from
        /// -0.8 toward 0.4. Other panels drop as -0.9 + t³ * 0.00003, from about 0.88 at t = 39 to
        /// -0.9 at 0.
        /// </summary>
        void Panel_effect_update()
        {
            if (panel_effect_timer == 0) return;
            panel_effect_timer--;

            if (tilestate[panel_num].IsFort & Panel[panel_num].ScaleZ < 1.5f)
            {
                Panel[panel_num].ScaleZ = Panel[panel_num].ScaleZ * 1.05f;
                Panel[panel_num].PositionZ = 0.03f * (40 - panel_effect_timer) - 0.8f;
            }

            if (!tilestate[panel_num].IsFort)
            {
                Panel[panel_num].PositionZ = -0.9f + panel_effect_timer * panel_effect_timer * panel_effect_timer * 0.00003f;
            }

        }

        //***********************************************
        //ターン表示
        
        public static void turn_effecter()
        {
            // The next Draw captures its frame into renderTarget[0], and the overlay then runs for
            // 60 drawn frames.
            render_target_changer = true;

            turn_effect_timer = 60;

            turn_effect_started = true;


        }


        /// <summary>
        /// Counts the overlay down once per Draw, clamped at 0, and draws the 19 older frames
        /// faintly at alpha 0.01, with the newest capture over them at full opacity.
        /// </summary>
        void turn_effect_drawer()
        {
            turn_effect_timer--;
            if (turn_effect_timer < 0)
            {
                turn_effect_timer = 0;
            }

            Color frame_color = new Color(1, 1, 1, (float)turn_effect_timer / 80);
            spriteBatch.Begin();
            for (int i = renderTarget.Length - 1; i >= 0; i--)
            {
                if (i == 0)
                {
                    frame_color = new Color(1, 1, 1, 1.0f);
                }
                else
                {
                    frame_color = new Color(1, 1, 1, 0.01f);
                }
                spriteBatch.Draw(renderTarget[i], new Rectangle(0, 0, 1280, 720), frame_color);
            }
            spriteBatch.Draw(renderTarget[0], new Rectangle(0, 0, 1280, 720), Color.White);

            spriteBatch.End();

        }

        //***********************************************
        //カード
        public static void Card_effecter(int card_num)
        {
            // Starts an 80-frame fly-up of this card's art from (730, 720) and plays its sound;
            // card_num must index loaded art in Card.
            card_effecter_card_num = card_num;
            card_effect_timer = 80;
            card_effect_position = new Vector2(730f, 720f);
            audiomaster.PlaySE("usecard");
        }

        /// <summary>
        /// The card rises by (80 - t) * 1.5 pixels a frame (0, 1.5, 3 and so on) until it is above
        /// y 200, which takes about 27 frames; alpha t / 30 stays saturated until the last 30
        /// frames and then fades.
        /// </summary>
        void Card_effect_drawer()
        {
            if (card_effect_timer == 0) return;
            if (card_effect_position.Y > 200)
            {
                card_effect_position.Y -= ((80 - card_effect_timer) * 1.5f);
            }

            Color cl = new Color(1, 1, 1, (float)card_effect_timer / 30);
            spriteBatch.Draw(Card[card_effecter_card_num], new Rectangle((int)card_effect_position.X, (int)card_effect_position.Y, 100, 200), cl);

            card_effect_timer--;
        }

        //***********************************************
        //戦闘演出

        public static void Hiteffecter(int num)
        {
            // Starts a count of num markers; the first spawns on the sixth drawn frame and each
            // next one six frames later.
            num_of_hit = num;
            hit_times = num;
            hit_interval = 5;
            counter_lifetime = 0;

        }

        /// <summary>
        /// Markers count up, since each spawn shows num - hit_times + 1: num 3 gives 1, 2 and 3.
        /// With no free slot in the pool the marker is skipped but still counted.
        /// </summary>
        void hit_effect_update()
        {
            if (counter_lifetime > 0)
            {
                counter_lifetime--;
                if (hit_times == 0)
                {
                    // After the last marker spawns, one marker (slot num_of_hit modulo the pool)
                    // is refreshed to show the final count while the counter lives.
                    HitEffecct[num_of_hit % HitEffecct.Length].Hit_mark((hit_times - num_of_hit) * -1);
                }
            }

            if (hit_times == 0) return;

            if (hit_interval > 0)
            {
                hit_interval--;
                return;
            }
            for (int i = 0; i < HitEffecct.Length; i++)
            {
                
                if (!HitEffecct[i].hitisalive())
                {
                   
                    HitEffecct[i].Hit_mark((hit_times - num_of_hit - 1) * -1);
                    hit_interval = 5;
                    counter_lifetime = 30;
                    break;
                }
            }

            hit_times--;
        }


        //***********************************************
        //システムメッセージ(戦闘、ターンなど)
        //

        public static void System_messenger(string mes, int position)
        {
            // One message at a time: this one lives 100 drawn frames, while the short form lives
            // 2, so its callers post it again every frame to keep it up.
            Message_lifetime = 100;
            Head_position = position;
            mes_string = mes;
        }

        public static void System_messenger_short(string mes, int position)
        {
            Message_lifetime = 2;
            Head_position = position;
            mes_string = mes;
        }


        /// <summary>
        /// Draws the strip and counts the message down once per Draw.
        /// </summary>
        void Sysrem_message_drawer()
        {
            if (Message_lifetime == 0)
            {
                return;
            }
            spriteBatch.Draw(Frame, new Rectangle(0, 340, 1300, 40), new Color(0.1f, 0.1f, 0.2f, 0.5f));
            DrawString(mes_string, Head_position, 345);
            Message_lifetime--;
        }

        //
        //カードを出す
        //



        void draw_hand(int num, int x, int y)
        {
            // Draws hand slot num at (x, y): card art by number range, a shimmer on 300-range
            // cards, the Unablecard overlay where the rules below reject the card for the selected
            // tile, the card's name and numbers, and the slot's button prompt.
            excardflash += 0.1f;
            spriteBatch.Draw(Card_blank, new Rectangle(x, y, 100, 200), new Color((byte)(100), (byte)(100), (byte)(100), (byte)(100)));
            // Empty slot: a draw hint appears over own fort tiles with Paneltype 1 to 3, or 4 once
            // skill 12 is mastered, and over own trade tiles with more than 3 Num_of_monoris.
            if (Player_1.View_hand(num) == 0)
            {
                DrawVerticalStrig(MessageTable.Messages(39), x + 125, y - 5);
                if (selectingTile > -1)
                {
                    if (tilestate[selectingTile].IsFort & (tilestate[selectingTile].Faction == 1 | tilestate[selectingTile].Faction == 3) & (tilestate[selectingTile].Paneltype == 1 | tilestate[selectingTile].Paneltype == 2 | tilestate[selectingTile].Paneltype == 3))
                    {
                        DrawVerticalStrig("Push Button\n  to Draw Card", x + 70, y + 35);
                        spriteBatch.Draw(Card_blank, new Rectangle(x, y, 100, 200), Color.White);
                    }
                    if (tilestate[selectingTile].IsFort & (tilestate[selectingTile].Faction == 1 | tilestate[selectingTile].Faction == 3) & tilestate[selectingTile].Paneltype == 4 & skillmaster.skills[12].is_mastered)
                    {
                        DrawVerticalStrig("Push Button\n  to Draw Card", x + 70, y + 35);
                        spriteBatch.Draw(Card_blank, new Rectangle(x, y, 100, 200), Color.White);
                    }

                    if (tilestate[selectingTile].Istrade & tilestate[selectingTile].Faction == 1 & tilestate[selectingTile].Num_of_monoris() > 3)
                    {
                        DrawVerticalStrig("Push Button\n  to Draw Card", x + 70, y + 35);
                        spriteBatch.Draw(Card_blank, new Rectangle(x, y, 100, 200), Color.White);

                    }
                }
            }
            if (Player_1.View_hand(num) != 0)
            {

                if (Player_1.View_hand(num) < 100)
                {
                    spriteBatch.Draw(Card[Player_1.View_hand(num)], new Rectangle(x, y, 100, 200), Color.White);
                }
                else if (Player_1.View_hand(num) < 200)
                {
                    spriteBatch.Draw(Card[Player_1.View_hand(num)], new Rectangle(x, y, 100, 200), Color.White);
                }
                else if (Player_1.View_hand(num) < 300)
                {
                    spriteBatch.Draw(Card[Player_1.View_hand(num)], new Rectangle(x, y, 100, 200), Color.White);
                }
                else if (Player_1.View_hand(num) < 400)
                {
                    spriteBatch.Draw(Card[Player_1.View_hand(num)], new Rectangle(x, y, 100, 200), new Color((0.9f + 0.05f * (float)Math.Sin(excardflash)), (0.9f + 0.05f * (float)Math.Sin(excardflash)), (0.95f + 0.05f * (float)Math.Sin(excardflash)), (1f)));
                }
                // Unusable overlay outside PLAYER_TURN and Confirm, with no tile selected, or per
                // the tile rules below; several rules can stack on one card.
                if (!(scene == Scene.PLAYER_TURN) & (!(scene == Scene.Confirm)))
                {
                    spriteBatch.Draw(Unablecard, new Rectangle(x, y, 100, 200), new Color(0.8f, 0.8f, 0.8f, 0.5f));
                }
                else if (selectingTile < 0)
                {
                    spriteBatch.Draw(Unablecard, new Rectangle(x, y, 100, 200), new Color(0.8f, 0.8f, 0.8f, 0.5f));
                }
                else if (tilestate[selectingTile].Faction != 1)
                {
                    // On tiles not of faction 1, non-fort tiles reject every card below 300. Forts
                    // reject unit cards (under 100) on faction 2, unit cards other than 4 and 6,
                    // and unit cards on a Paneltype 1 tile unless it is faction 4.
                    if (!tilestate[selectingTile].IsFort & Player_1.View_hand(num) < 300)
                    {
                        spriteBatch.Draw(Unablecard, new Rectangle(x, y, 100, 200), new Color(0.8f, 0.8f, 0.8f, 0.5f));
                    }
                    if (tilestate[selectingTile].IsFort)
                    {
                        if (Player_1.View_hand(num) < 100 & tilestate[selectingTile].Faction == 2)
                        {
                            spriteBatch.Draw(Unablecard, new Rectangle(x, y, 100, 200), new Color(0.8f, 0.8f, 0.8f, 0.5f));
                        }
                        else if (Player_1.View_hand(num) < 100 & !(Player_1.View_hand(num) == 4) & !(Player_1.View_hand(num) == 6))
                        {
                            spriteBatch.Draw(Unablecard, new Rectangle(x, y, 100, 200), new Color(0.8f, 0.8f, 0.8f, 0.5f));
                        }

                        if (Player_1.View_hand(num) < 100 & !(tilestate[selectingTile].Faction == 4) & tilestate[selectingTile].Paneltype == 1)
                        {
                            spriteBatch.Draw(Unablecard, new Rectangle(x, y, 100, 200), new Color(0.8f, 0.8f, 0.8f, 0.5f));
                        }
                    }
                }

                else if (tilestate[selectingTile].Faction == 1)
                {
                    // Own tiles reject unit cards only where Paneltype is 1.
                    if (Player_1.View_hand(num) < 100 & tilestate[selectingTile].Paneltype == 1)
                    {
                        spriteBatch.Draw(Unablecard, new Rectangle(x, y, 100, 200), new Color(0.8f, 0.8f, 0.8f, 0.5f));
                    }
                }

                // Card names join a group prefix and an offset entry: card 3 uses messages 40 and
                // 43, card 101 uses 80 and 82, card 201 uses 100 and 103, and card 301 uses
                // message 111 after "Extra : ".
                if (Player_1.View_hand(num) < 100)
                {
                    DrawVerticalStrig(MessageTable.Messages(40) + MessageTable.Messages(40 + Player_1.View_hand(num)), x + 125, y - 10);
                }
                else if (Player_1.View_hand(num) < 200)
                {
                    DrawVerticalStrig(MessageTable.Messages(80) + MessageTable.Messages(-19 + Player_1.View_hand(num)), x + 125, y - 10);
                }
                else if (Player_1.View_hand(num) < 300)
                {
                    DrawVerticalStrig(MessageTable.Messages(100) + MessageTable.Messages(-98 + Player_1.View_hand(num)), x + 125, y - 10);
                }
                else if (Player_1.View_hand(num) < 400)
                {
                    DrawVerticalStrig("Extra : " + MessageTable.Messages(-190 + Player_1.View_hand(num)), x + 125, y - 10);

                }

                // Unit cards show power, morale and mana; tactics cards show power and initiative
                // from Tactics_card[card - 200].
                if (Player_1.View_hand(num) < 100)
                {
                    DrawSmallString("" + cardmaster.Unit_power(Player_1.View_hand(num), 0), x + 41, y + 21);
                }


                if (Player_1.View_hand(num) < 100)
                {
                    DrawSmallString("" + cardmaster.Unit_card[Player_1.View_hand(num)].morale, x + 59, y + 21);
                }
                if (Player_1.View_hand(num) < 100)
                {
                    DrawSmallString("" + cardmaster.Unit_card[Player_1.View_hand(num)].mana, x + 77, y + 21);
                }
                if (Player_1.View_hand(num) > 199 && Player_1.View_hand(num) < 300)
                {
                    DrawSmallString("" + cardmaster.Tactics_card[Player_1.View_hand(num) - 200].power, x + 33, y + 168);
                }
                if (Player_1.View_hand(num) > 199 && Player_1.View_hand(num) < 300)
                {
                    DrawSmallString("" + cardmaster.Tactics_card[Player_1.View_hand(num) - 200].Inisiative, x + 67, y + 168);
                }
            }

            // Each slot's prompt pairs a button glyph with a direction word.
            if (num == 0)
            {
                DrawButton("'", x, y + 190, 0.35f);
                DrawString("/", x + 22, y + 210);
                DrawButton("!", x + 30, y + 210, 0.13f);
                DrawString("Down", x + 55, y + 210);
            }
            if (num == 1)
            {
                DrawButton(")", x, y + 190, 0.35f);
                DrawString("/", x + 22, y + 210);
                DrawButton("!", x + 30, y + 210, 0.13f);
                DrawString("Right", x + 55, y + 210);
            }
            if (num == 2)
            {
                DrawButton("&", x, y + 190, 0.35f);
                DrawString("/", x + 22, y + 210);
                DrawButton("!", x + 30, y + 210, 0.13f);
                DrawString("Left", x + 55, y + 210);
            }
            if (num == 3)
            {
                DrawButton("(", x, y + 190, 0.35f);
                DrawString("/", x + 22, y + 210);
                DrawButton("!", x + 30, y + 210, 0.13f);
                DrawString("Up", x + 55, y + 210);
            }


        }
        //★★★★★★★★★★★★★★
        void DrawPadSelectScreen()
        {
            // Only posts a short-lived message, posted again on each frame this stage lasts;
            // Sysrem_message_drawer draws it at the end of Draw.
            spriteBatch.Begin();
            System_messenger_short(MessageTable.Messages(123), 500);
            spriteBatch.End();
        }

        //
        //リザルト画面


        void DrawResultScreen()
        {
            // The network win rate counts the result being shown, which is saved only on confirm.
            // After 3 wins and 1 loss, a win shows 4 * 100 / 5 = 80% and a loss 3 * 100 / 5 = 60%,
            // with integer division.
            DrawButton("&", 550, 450, 0.5f);
            DrawString(MessageTable.Messages(0), 590, 485);
            DrawBigString("EXP+" + exp_gain, 560, 380);
            if (Network_mode)
            {
                if (scene == Scene.Win)
                {
                    DrawBigString("Win Rate " + ((gamedate.win_num + 1) * 100 / (gamedate.win_num + gamedate.lose_num + 1)) + "%", 480, 520);
                }
                else
                {
                    DrawBigString("Win Rate " + ((gamedate.win_num) * 100 / (gamedate.win_num + gamedate.lose_num + 1)) + "%", 500, 520);
                }
            }
        }
        //★★★★★★★★★★★★★★
        void DrawExitConfirm()
        {
            spriteBatch.Draw(Menu_back, new Rectangle(0, 0, 1280, 720), new Color(0.1f, 0.1f, 0.2f, 0.8f));
            DrawString(MessageTable.Messages(144), 500, 280);


            DrawButton("'", 560, 300, 0.5f);
            DrawButton("&", 560, 340, 0.5f);
            DrawString(MessageTable.Messages(0), 600, 335);
            DrawString(MessageTable.Messages(2), 600, 375);
        }
        //
        //ターン終了Warning画面
        //


        void DrawMenu()
        {
            spriteBatch.Draw(Menu_back, new Rectangle(0, 0, 1280, 720), new Color(0.1f, 0.1f, 0.2f, 0.8f));
            spriteBatch.Draw(Frame, new Rectangle(750, 280, 300, 170), new Color(0.1f, 0.1f, 0.2f, 0.3f));

            DrawButton("'", 760, 265, 0.5f);
            DrawButton(")", 760, 305, 0.5f);
            DrawButton("&", 760, 365, 0.5f);

            DrawString(MessageTable.Messages(1), 800, 300);
            DrawString(MessageTable.Messages(2), 800, 340);
            DrawString(MessageTable.Messages(0), 800, 400);
        }

        //
        //Confirm表示
        //
        public static void confirm_use_card(int hand_num, int tile)
        {
            // Stores the slot and tile and switches to Confirm, whose block plays them if the
            // player accepts.
            audiomaster.PlaySE("select");
            hand_num_for_use = hand_num;
            tile_num_for_use = tile;
            scene = Scene.Confirm;
        }

        void Draw_confirm()
        {
            // Shows the card and what playing it would do: trash tiles and 300-range cards get one
            // line, plain tiles a cost of 1 against current mana, forts the tile's cost and an
            // effect line chosen by card range.
            spriteBatch.Draw(Menu_back, new Rectangle(0, 0, 1280, 720), new Color(0.1f, 0.1f, 0.2f, 0.8f));

            draw_hand(hand_num_for_use, 560, 180);
            if (tilestate[tile_num_for_use].Istrash)
            {
                DrawString(MessageTable.Messages(58), 760, 210);

            }
            else if (Player_1.View_hand(hand_num_for_use) > 299)
            {

                DrawString(MessageTable.Messages(-70 + Player_1.View_hand(hand_num_for_use)), 400, 450);

            }
            else if (!tilestate[tile_num_for_use].IsFort)
            {
                DrawString(MessageTable.Messages(50), 760, 210);
                DrawString(MessageTable.Messages(55) + "1 / " + MessageTable.Messages(56) + Player_1.Mana, 760, 250);
                DrawString(MessageTable.Messages(54), 400, 450);
                DrawString(MessageTable.Messages(57), 400, 510);
            }
            if (tilestate[tile_num_for_use].IsFort)
            {
                if (Player_1.View_hand(hand_num_for_use) < 300)
                {
                    DrawString(MessageTable.Messages(53), 760, 210);
                }
                if (Player_1.View_hand(hand_num_for_use) < 300)
                {
                    DrawString(MessageTable.Messages(55) + tilestate[tile_num_for_use].Cost + " / " + MessageTable.Messages(56) + Player_1.Mana, 760, 250);
                }

                if (Player_1.View_hand(hand_num_for_use) < 100)
                {
                    // Effect text offsets: unit card n uses message 199 + n, the 100 range 110 +
                    // n, the 200 range 20 + n.
                    DrawString(MessageTable.Messages(199 + Player_1.View_hand(hand_num_for_use)), 400, 450);

                }
                else if (Player_1.View_hand(hand_num_for_use) < 200)
                {
                    DrawString(MessageTable.Messages(110 + Player_1.View_hand(hand_num_for_use)), 400, 450);

                }
                else if (Player_1.View_hand(hand_num_for_use) < 300)
                {
                    DrawString(MessageTable.Messages(20 + Player_1.View_hand(hand_num_for_use)), 400, 450);
                }
            }
            DrawButton("'", 760, 270, 0.5f);
            DrawButton(")", 760, 310, 0.5f);

            DrawString(MessageTable.Messages(51), 800, 300);
            DrawString(MessageTable.Messages(52), 800, 340);
        }

        public void DrawString(string str, int x, int y)
        {
            // A one-pixel black shadow at (x + 1, y + 1) sits under the white text.
            spriteBatch.DrawString(Messagefont, str, new Vector2((float)(x + 1), (float)(y + 1)), Color.Black);
            spriteBatch.DrawString(Messagefont, str, new Vector2((float)x, (float)y), Color.White);
        }

        public void Draw_Gray_String(string str, int x, int y)
        {
            spriteBatch.DrawString(Messagefont, str, new Vector2((float)(x + 1), (float)(y + 1)), Color.Black);
            spriteBatch.DrawString(Messagefont, str, new Vector2((float)x, (float)y), Color.DarkGray);
        }

        void DrawSmallString(string str, int x, int y)
        {
            spriteBatch.DrawString(Messagefont, str, new Vector2((float)x, (float)y), Color.Orange, 0.0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0.0f);
        }

        public void DrawBigString(string str, int x, int y)
        {
            spriteBatch.DrawString(Bigfont, str, new Vector2((float)x, (float)y), Color.Orange, 0.0f, Vector2.Zero, 1f, SpriteEffects.None, 0.0f);
        }

        void DrawButton(string str, int x, int y, float scale)
        {
            spriteBatch.DrawString(Buttonfont, str, new Vector2((float)x, (float)y), Color.White, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
        }

        void DrawVerticalStrig(string str, int x, int y)
        {
            // Rotated a quarter turn clockwise about (x, y) and scaled to 0.8.
            spriteBatch.DrawString(Messagefont, str, new Vector2((float)x, (float)y), Color.White, MathHelper.Pi / 2, Vector2.Zero, 0.8f, SpriteEffects.None, 0.0f);
        }

        private int Rand(int num)
        {
            return random.Next(num);
        }



        //
        //カメラの回転のやつ
        //
        void CameraRole(float curSpeed, float Camera_distance)
        {
            // Places the camera on a circle of radius Camera_distance round the cursor at angle
            // curSpeed / 10 + π/2, with y flipped. curSpeed 0 and distance 5.6 put it 5.6 below
            // the cursor, 10π puts it above, and the up vector turns with the angle.
            camera.PositionX = (float)(fighter.PositionX + Camera_distance * Math.Cos(curSpeed / 10f + Math.PI / 2));
            camera.PositionY = (float)(fighter.PositionY - Camera_distance * Math.Sin(curSpeed / 10f + Math.PI / 2));
            camera.Up_rotationY = -curSpeed / 10;
        }

    //
    //コントローラーのポーリング
    //

    bool ButtonPush(int num)
    {
            // Fresh presses only: 1 A or DPadDown, 2 B or DPadRight, 3 X or DPadLeft, 4 Y or
            // DPadUp, 5 either shoulder, 6 either trigger, 7 either stick click; any other number
            // gives false.
            if (num == 1)
            {
                return   InputState.IsButtonPress(Buttons.A) | InputState.IsButtonPress(Buttons.DPadDown);
            }
            if (num == 2)
            {
                return   InputState.IsButtonPress(Buttons.B) | InputState.IsButtonPress(Buttons.DPadRight);
            }
            if (num == 3)
            {
                return InputState.IsButtonPress(Buttons.X) | InputState.IsButtonPress(Buttons.DPadLeft);
            }
            if (num == 4)
            {
                return InputState.IsButtonPress(Buttons.Y)| InputState.IsButtonPress(Buttons.DPadUp);
            }
            if (num == 5)
            {
                return InputState.IsButtonPress(Buttons.LeftShoulder) | InputState.IsButtonPress(Buttons.RightShoulder);
            }
            if (num == 6)
            {
                return InputState.IsButtonPress(Buttons.LeftTrigger)| InputState.IsButtonPress(Buttons.RightTrigger);
            }
            if (num == 7)
            {
                return InputState.IsButtonPress(Buttons.LeftStick)| InputState.IsButtonPress(Buttons.RightStick);
            }
            
            return false;
        }

        bool ButtonHold(int num)
        {
            // Held state for the same codes 1 to 6; 7 and any other number give false.
            if (num == 1)
            {
                return InputState.GamePadState.IsButtonDown(Buttons.A) | InputState.GamePadState.IsButtonDown(Buttons.DPadDown);
            }
            if (num == 2)
            {
                return InputState.GamePadState.IsButtonDown(Buttons.B) | InputState.GamePadState.IsButtonDown(Buttons.DPadRight);
            }
            if (num == 3)
            {
                return InputState.GamePadState.IsButtonDown(Buttons.X) | InputState.GamePadState.IsButtonDown(Buttons.DPadLeft);
            }
            if (num == 4)
            {
                return InputState.GamePadState.IsButtonDown(Buttons.Y) | InputState.GamePadState.IsButtonDown(Buttons.DPadUp);
            }
            if (num == 5)
            {
                return InputState.GamePadState.IsButtonDown(Buttons.LeftShoulder) | InputState.GamePadState.IsButtonDown(Buttons.RightShoulder);
            }
            if (num == 6)
            {
                return InputState.GamePadState.IsButtonDown(Buttons.LeftTrigger) | InputState.GamePadState.IsButtonDown(Buttons.RightTrigger);
            }

            return false;
        }

        bool isStick(string direction)
        {
            // Held state of either stick in one direction; an unknown name gives false.
            if (direction == "up")
            {
                return InputState.GamePadState.IsButtonDown(Buttons.LeftThumbstickUp) | InputState.GamePadState.IsButtonDown(Buttons.RightThumbstickUp);

            }
            if (direction == "down")
            {
                return InputState.GamePadState.IsButtonDown(Buttons.LeftThumbstickDown) | InputState.GamePadState.IsButtonDown(Buttons.RightThumbstickDown);
            }

            if (direction == "right")
            {
                return InputState.GamePadState.IsButtonDown(Buttons.LeftThumbstickRight) | InputState.GamePadState.IsButtonDown(Buttons.RightThumbstickRight);
            }

            if (direction == "left")
            {
                return InputState.GamePadState.IsButtonDown(Buttons.LeftThumbstickLeft) | InputState.GamePadState.IsButtonDown(Buttons.RightThumbstickLeft);
            }
            return false;
        }


        bool isStick_using(string direction)
        {
            // Auto-repeat: true on the first held frame, then on frames 30, 40, 50 and so on while
            // held. A counter moves only when its direction is asked, so callers ask every
            // direction every frame, joining calls with | so that none is skipped.
            if (direction == "up")
            {
                if (InputState.GamePadState.IsButtonDown(Buttons.LeftThumbstickUp) | InputState.GamePadState.IsButtonDown(Buttons.RightThumbstickUp))
                {
                    up_counter++;
                }
                else
                {
                    up_counter = 0;
                }
                if (up_counter == 1)
                {
                    return true;
                }
                if (up_counter > 20)
                {
                    if (up_counter % 10 == 0)
                        return true;
                }
                return false;
            }
            if (direction == "down")
            {
                if (InputState.GamePadState.IsButtonDown(Buttons.LeftThumbstickDown) | InputState.GamePadState.IsButtonDown(Buttons.RightThumbstickDown))
                {
                    down_counter++;
                }
                else
                {
                    down_counter = 0;
                }
                if (down_counter == 1)
                {
                    return true;
                }
                if (down_counter > 20)
                {
                    if (down_counter % 10 == 0)
                        return true;
                }
                return false;
            }

            if (direction == "right")
            {
                if (InputState.GamePadState.IsButtonDown(Buttons.LeftThumbstickRight) | InputState.GamePadState.IsButtonDown(Buttons.RightThumbstickRight))
                {
                    right_counter++;
                }
                else
                {
                    right_counter = 0;
                }
                if (right_counter == 1)
                {
                    return true;
                }
                if (right_counter > 20)
                {
                    if (right_counter % 10 == 0)
                        return true;
                }
                return false;
            }

            if (direction == "left")
            {
                if (InputState.GamePadState.IsButtonDown(Buttons.LeftThumbstickLeft) | InputState.GamePadState.IsButtonDown(Buttons.RightThumbstickLeft))
                {
                    left_counter++;
                }
                else
                {
                    left_counter = 0;
                }
                if (left_counter == 1)
                {
                    return true;
                }
                if (left_counter > 20)
                {
                    if (left_counter % 10 == 0)
                        return true;
                }
                return false;
            }
            return false;
        }

        bool isDpad_using(string direction)
        {
            // The same auto-repeat for the D-pad alone, with its own counters, so stick and pad
            // repeats run separately.
            if (direction == "up")
            {
                if (InputState.GamePadState.IsButtonDown(Buttons.DPadUp))
                {
                    Dup_counter++;
                }
                else
                {
                    Dup_counter = 0;
                }
                if (Dup_counter == 1)
                {
                    return true;
                }
                if (Dup_counter > 20)
                {
                    if (Dup_counter % 10 == 0)
                        return true;
                }
                return false;
            }
            if (direction == "down")
            {
                if (InputState.GamePadState.IsButtonDown(Buttons.DPadDown))
                {
                    Ddown_counter++;
                }
                else
                {
                    Ddown_counter = 0;
                }
                if (Ddown_counter == 1)
                {
                    return true;
                }
                if (Ddown_counter > 20)
                {
                    if (Ddown_counter % 10 == 0)
                        return true;
                }
                return false;
            }

            if (direction == "right")
            {
                if (InputState.GamePadState.IsButtonDown(Buttons.DPadRight))
                {
                    Dright_counter++;
                }
                else
                {
                    Dright_counter = 0;
                }
                if (Dright_counter == 1)
                {
                    return true;
                }
                if (Dright_counter > 20)
                {
                    if (Dright_counter % 10 == 0)
                        return true;
                }
                return false;
            }

            if (direction == "left")
            {
                if (InputState.GamePadState.IsButtonDown(Buttons.DPadLeft))
                {
                    Dleft_counter++;
                }
                else
                {
                    Dleft_counter = 0;
                }
                if (Dleft_counter == 1)
                {
                    return true;
                }
                if (Dleft_counter > 20)
                {
                    if (Dleft_counter % 10 == 0)
                        return true;
                }
                return false;
            }
            return false;
        }

    //
    //アンチエイリアス（解像度　「最高品質」でアンチエイリアスの設定を入れたので、デスクトップの解像度に連動してアンチエイリアス変えるわけじゃないです）
    //

    void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
    {
        // Sets the multisample count in the presentation parameters the device is about to be
        // created with; the loop stops at its first entry, 4.
        PresentationParameters pp = e.GraphicsDeviceInformation.PresentationParameters;
        GraphicsAdapter adapter = e.GraphicsDeviceInformation.Adapter;
        //OSの設定の表示フォーマットを取得
        SurfaceFormat format = adapter.CurrentDisplayMode.Format;
        int levels; //マルチサンプリングの段階を収納するための変数。
        //4、2の２段階を調べて、対応していたらアンチエイリアスを掛ける。

            int[] ms = new int[] { 4, 2 };
            for (int i = 0; i < ms.Length; i++)
            {
                levels = 0;
                // MonoGame has no multisample check; it clamps the count to what the device supports.
                {
                    pp.MultiSampleCount = ms[i];
                    break;
                }
            }


    }

    //
    //モードセレクト
    //

    //★★★★★★★★★★★★★★
    void DrawSelectModeScreen()
    {

        string message = string.Empty;

        // A pending error shows as a fixed message and is cleared.
        if (!string.IsNullOrEmpty(errorMessage))
        {
            System_messenger(MessageTable.Messages(122), 500);
            errorMessage = string.Empty;
        }




        spriteBatch.Begin();
        // Four entries. Without the online-session privilege the entry at (440, 560) is grayed;
        // without a profile or in trial mode the entries at (440, 560) and (680, 460) both are.
        if (!(SignedInGamer.SignedInGamers.Count == 0) && !Guide.IsTrialMode && SignedInGamer.SignedInGamers[InputState.Padnum] != null)
        {

            if (SignedInGamer.SignedInGamers[InputState.Padnum].Privileges.AllowOnlineSessions)
            {
                draw_button_panel(440, 560, "'", MessageTable.Messages(130), false);
                draw_button_panel(680, 460, ")", MessageTable.Messages(131), false);
                draw_button_panel(200, 460, "&", MessageTable.Messages(78), false);
                draw_button_panel(440, 360, "(", MessageTable.Messages(132), false);
            }
            if (!SignedInGamer.SignedInGamers[InputState.Padnum].Privileges.AllowOnlineSessions)
            {
                draw_button_panel(440, 560, "'", MessageTable.Messages(130), true);
                draw_button_panel(680, 460, ")", MessageTable.Messages(131), false);
                draw_button_panel(200, 460, "&", MessageTable.Messages(78), false);
                draw_button_panel(440, 360, "(", MessageTable.Messages(132), false);
            }

        }

        if ((SignedInGamer.SignedInGamers.Count == 0) || SignedInGamer.SignedInGamers[InputState.Padnum] == null || Guide.IsTrialMode)
        {

            draw_button_panel(440, 560, "'", MessageTable.Messages(130), true);
            draw_button_panel(680, 460, ")", MessageTable.Messages(131), true);
            draw_button_panel(200, 460, "&", MessageTable.Messages(78), false);
            draw_button_panel(440, 360, "(", MessageTable.Messages(132), false);

        }


        DrawButton("%", 80, 560, 0.8f);
        DrawString("Show Tutorial!", 150, 626);

        spriteBatch.End();
    }

    void UpdateSelectModeScreen()
        {
            // Reads the mode choice. Each choice turns on skill setup, so the next Update frames
            // show the skill screen before matchmaking or opponent selection.
            if (Guide.IsVisible)
            {
                return;
            }

            if (this.IsActive)
            {
                if (Guide.IsVisible)
                {
                    return;
                }


                if (!(SignedInGamer.SignedInGamers.Count == 0) && SignedInGamer.SignedInGamers[InputState.Padnum] != null)
                {
                    // A picks online play, for a profile outside trial mode with online sessions
                    // allowed.
                    if ((InputState.IsButtonPress(Buttons.A) | InputState.IsKeyPress(Keys.A)) & !Guide.IsTrialMode)
                    {
                        if (!(SignedInGamer.SignedInGamers.Count == 0) && SignedInGamer.SignedInGamers[InputState.Padnum].Privileges.AllowOnlineSessions)
                        {
                            Network_mode = true;
                            Local_match = false;
                            gamemode_selected = true;
                            audiomaster.PlaySE("select");
                            skill_build_mode = true;
                            
                        }
                    }
                    else if (InputState.IsButtonPress(Buttons.Y) | InputState.IsKeyPress(Keys.Y))
                    {
                        // Y picks computer play.
                        if (!(SignedInGamer.SignedInGamers.Count == 0) | !SignedInGamer.SignedInGamers[InputState.Padnum].Privileges.AllowOnlineSessions)
                        {
                            Network_mode = false;
                            gamemode_selected = true;
                            audiomaster.PlaySE("select");
                            skill_build_mode = true;
                        }
                    }
                    else if ((InputState.IsButtonPress(Buttons.B) | InputState.IsKeyPress(Keys.B)  )& !Guide.IsTrialMode)
                    {
                        // B picks SystemLink play on the local network, outside trial mode.
                        Network_mode = true;
                        Local_match = true;
                        gamemode_selected = true;
                        audiomaster.PlaySE("select");
                        skill_build_mode = true;
                    }

                }

                // Y also picks computer play when no profile is on the chosen pad.
                if (((SignedInGamer.SignedInGamers.Count == 0) || (SignedInGamer.SignedInGamers[InputState.Padnum] == null)) && (InputState.IsButtonPress(Buttons.Y) | InputState.IsKeyPress(Keys.Y)))
                {
                    Network_mode = false;
                    gamemode_selected = true;
                    audiomaster.PlaySE("select");
                    skill_build_mode = true;
                }

                // X exits; in trial mode with purchase rights it first shows the marketplace once.
                // After that market_shown keeps this branch true every frame without a press, so
                // the game exits as soon as it is active again.
                if (InputState.IsButtonPress(Buttons.X) | InputState.IsKeyPress(Keys.X) | (market_shown & Guide.IsTrialMode))
                {
                    if (!(SignedInGamer.SignedInGamers.Count == 0) && SignedInGamer.SignedInGamers[InputState.Padnum] != null)
                    
                    {
                        if (Guide.IsTrialMode & (SignedInGamer.SignedInGamers[InputState.Padnum].Privileges.AllowPurchaseContent) & !market_shown)
                        {
                            Guide.ShowMarketplace(InputState.Padnum);
                            market_shown = true;
                        }

                    }
                    if (this.IsActive)
                    {
                        this.Exit();
                    }
                    
                }

                // Start or T starts the tutorial.
                if (InputState.IsButtonPress(Buttons.Start) | InputState.IsKeyPress(Keys.T))
                {
                    tutorial.Tutorial_start();
                }

                
            }
            
        }


        //
        //スキルツリー
        //


        void draw_skill_setting_screen()
        {
            
            spriteBatch.Begin();
            spriteBatch.Draw(Frame, new Rectangle(80, 40, 1120, 640), new Color(0.1f, 0.1f, 0.1f, 0.4f));
            DrawString(MessageTable.Messages(191), 90, 500);

            DrawBigString("SET UP YOUR SKILL", 90, 60);

            
            for (int i = 0; i < 5; i++)
            {
                spriteBatch.Draw(skillicon[i], new Rectangle(100, 200 + i * 50, 40, 40), new Color(1f, 1f, 1f, 0.4f));

                spriteBatch.Draw(Frame, new Rectangle(148, 210 + i * 50, 304, 20), new Color(0.3f, 0.3f, 0.8f, 0.4f));
                spriteBatch.Draw(GreenBar, new Rectangle(150, 215 + i * 50, skillmaster.skill_line[i] * 100, 10), new Color(1f, 1f, 1f, 0.4f));
            }
            for (int i = 0; i < 5; i++)
            {
                if (i == skill_now_selecting)
                {
                    if (skillmaster.skill_line[i] == 0)
                    {
                        DrawString(MessageTable.Messages(190) +
                            "\n" +
                            MessageTable.Messages(194)
                            + skillmaster.skills[i * 3 + skillmaster.skill_line[i]].name
                            , 500, 200 + i * 50);
                    }
                    else if (skillmaster.skill_line[i] < 3)
                    {
                        DrawString(skillmaster.skills[i * 3 + skillmaster.skill_line[i] - 1].name +
                            "\n" +
                            MessageTable.Messages(194) + 
                            skillmaster.skills[i * 3 + skillmaster.skill_line[i]].name
                            , 500, 200 + i * 50);
                    }
                    else
                    {

                        DrawString(" :Lv MAX"
                            , 500, 200 + i * 50);
                    }

                    // Level 3 is the top, with no next skill to describe.
                    if (skillmaster.skill_line[i] == 3)
                    {
                        DrawString(MessageTable.Messages(195), 750, 200);
                    }
                    else
                    {
                        DrawString(skillmaster.skills[i * 3 + skillmaster.skill_line[i]].information, 750, 200);
                    }
                    DrawSmallString("Next level information", 725, 175);
                    spriteBatch.Draw(skillinfoframe, new Rectangle(720, 170, 460, 420), Color.White);
                    spriteBatch.Draw(skillicon[i], new Rectangle(100, 200 + i * 50, 40, 40), new Color(1f, 1f, 1f, 1f));
                    spriteBatch.Draw(Frame, new Rectangle(148, 210 + i * 50, 304, 20), new Color(0.3f, 0.3f, 0.8f, 1f));
                    spriteBatch.Draw(GreenBar, new Rectangle(150, 215 + i * 50, skillmaster.skill_line[i] * 100, 10), new Color(1f, 1f, 1f, 1f));
                }
                

                
            }
            DrawString(MessageTable.Messages(193), 100, 150);
            DrawBigString("" + skillmaster.lest_point(), 340, 130);
            DrawString("Next EXP+" + skillmaster.next_lebvel, 390, 160);

            DrawButton("'", 100, 545, 0.5f);
            DrawButton("&", 100, 585, 0.5f);
            DrawString(MessageTable.Messages(192), 140, 580);
            DrawString(MessageTable.Messages(0), 140, 620);

            spriteBatch.End();
        }


        void skill_setting_update()
        {
            // No input while the Guide is open.
            if (Guide.IsVisible)
            {
                return;
            }

            
            // Recomputes the point budget from saved experience every frame.
            skillmaster.set_skill_point_max(gamedate.EXP);
            
            if (isStick_using("down")|isDpad_using("down")| InputState.IsKeyPress(Keys.Down))
            {
                skill_now_selecting++;
                audiomaster.PlaySE("select");
            }
            if (isStick_using("up") | isDpad_using("up")|InputState.IsKeyPress(Keys.Up))
            {
                skill_now_selecting--;
                audiomaster.PlaySE("select");
            }
            // A saves the chosen levels and leaves setup with gamemode_selected still set, so
            // Update moves on to matchmaking or opponent selection.
            if (InputState.IsButtonPress(Buttons.A)|InputState.IsKeyPress(Keys.A))
            {
                gamedate.set_skill = new int[skillmaster.skill_line.Length];
                
                
                for (int i = 0; i < skillmaster.skill_line.Length; i++)
                {
                    gamedate.set_skill[i] = skillmaster.skill_line[i];
                }
                 
                if (dataStatus != "no_device")
                {
                    if (result.IsCompleted)
                    {
                        if (storagedevice.IsConnected)
                        {
                            SaveGameData(storagedevice);
                            dataStatus = "saved";
                        }
                        else
                        {
                            dataStatus = "error";
                        }
                    }
                }

                skill_build_mode = false;
                audiomaster.PlaySE("select");
            }
            // Right and left raise and lower the selected line through skillmaster.
            if (isStick_using("right") | isDpad_using("right") | InputState.IsKeyPress(Keys.Right))
            {
                skillmaster.Skill_upper(skill_now_selecting);
            }

            if (isStick_using("left") | isDpad_using("left") | InputState.IsKeyPress(Keys.Left))
            {
                skillmaster.Skill_downer(skill_now_selecting);
            }
            // Selection wraps: up from 0 goes to 4 and down from 4 goes to 0.
            if (skill_now_selecting < 0)
            {
                skill_now_selecting = 4;
            }
            if (skill_now_selecting > 4)
            {
                skill_now_selecting = 0;
            }

            // X cancels to the mode menu; the save above happens only on A.
            if (InputState.IsButtonPress(Buttons.X)| InputState.IsKeyPress(Keys.X))
            {
                gamemode_selected = false;
                skill_build_mode = false;
            }


        }

        void enemy_select_Update()
        {
            if (Guide.IsVisible)
            {
                return;
            }


            // Up and down cycle opponents in EnemyAI, A starts the match and X returns to the mode
            // menu.
            if (isStick_using("down")|isDpad_using("down") | InputState.IsKeyPress(Keys.Down))
            {
                EnemyAI.ChangeAInum_Next();
                audiomaster.PlaySE("select");
            }
            if (isStick_using("up")|isDpad_using("up") | InputState.IsKeyPress(Keys.Up))
            {
                EnemyAI.ChangeAInum_Forward();
                audiomaster.PlaySE("select");
            }
            if (InputState.IsButtonPress(Buttons.A) | InputState.IsKeyPress(Keys.A))
            {
                selected_enemy = true;
            }
            if (InputState.IsButtonPress(Buttons.X) | InputState.IsKeyPress(Keys.X))
            {
                gamemode_selected = false;
            }

        }

        void draw_enemy_select()
        {
            spriteBatch.Begin();
            spriteBatch.Draw(Frame, new Rectangle(240, 160, 800, 500), new Color(0.1f, 0.1f, 0.1f, 0.4f));
            DrawString(MessageTable.Messages(240), 300, 200);
            // The opponent's name is message 241 + AI_num.
            DrawString(MessageTable.Messages(241 + EnemyAI.AI_num), 300, 300);

            DrawButton("'", 400, 500, 0.5f);
            DrawButton("&", 400, 540, 0.5f);
            DrawString(MessageTable.Messages(79), 440, 535);
            DrawString(MessageTable.Messages(0), 440, 575);

            // Best score and fewest turns recorded against this opponent.
            DrawString( "Game Record\nScore " + gamedate.scores[EnemyAI.AI_num] + "\nTurn " + gamedate.turns[EnemyAI.AI_num] , 700, 530);
            spriteBatch.End();



        }

        void draw_button_panel(int x, int y, string button, string mes, bool gray)
        {
            // Gray entries drop the button glyph and use gray text.
            Color cl = new Color(10, 10, 10, 100);
            spriteBatch.Draw(Frame, new Rectangle(x, y, 400, 80),cl );
            if (gray)
            {
                Draw_Gray_String(mes, x + 50, y + 15);
            }
            else
            {
                DrawButton(button, x + 10, y - 20, 0.5f);
                DrawString(mes, x + 50, y + 15);
            }
        }

        public void draw_rectangle(int x, int y, int w, int h)
        {
            // Outline from four 5-pixel strips; the right and bottom strips extend 5 pixels so the
            // corner at (x + w, y + h) is filled.
            spriteBatch.Draw(RedBar, new Rectangle(x, y, w, 5), Color.White);
            spriteBatch.Draw(RedBar, new Rectangle(x, y, 5, h), Color.White);
            spriteBatch.Draw(RedBar, new Rectangle(x + w, y, 5, h + 5), Color.White);
            spriteBatch.Draw(RedBar, new Rectangle(x, y + h, w + 5, 5), Color.White);
        }

        public void draw_fill_rectangle(int x, int y, int w, int h)
        {
            // Dark fill under a green outline of the same shape as draw_rectangle.
            spriteBatch.Draw(Menu_back, new Rectangle(x, y, w + 5, h + 5), new Color(0.1f, 0.1f, 0.2f, 0.8f));

            spriteBatch.Draw(GreenBar, new Rectangle(x, y, w, 5), Color.White);
            spriteBatch.Draw(GreenBar, new Rectangle(x, y, 5, h), Color.White);
            spriteBatch.Draw(GreenBar, new Rectangle(x + w, y, 5, h + 5), Color.White);
            spriteBatch.Draw(GreenBar, new Rectangle(x, y + h, w + 5, 5), Color.White);
        }

        public void draw_scrolling_message(string message, int mes_length)
        {
            // Once x drops below 0 it resets to mes_length; three copies spaced mes_length apart
            // keep the strip continuous across the wrap.
            draw_fill_rectangle(-5, 330, 1290, 50);
            if (scrolling_message_x < 0)
            {
                scrolling_message_x = mes_length;
            }
            DrawString(message, scrolling_message_x - mes_length, 340);
            DrawString(message, scrolling_message_x, 340);
            DrawString(message, scrolling_message_x + mes_length, 340);
            DrawButton(",", 180, 390, 0.2f);
            DrawString("/", 200, 390);
            DrawButton("+", 220, 390, 0.2f);
            DrawString(MessageTable.Messages(298), 240, 390);
        }

        public void draw_Mark(float x, float y)
        {
            Mark.PositionX = x;
            Mark.PositionY = y;
            Mark.Draw(camera);

        }

        public void draw_tutorial()
        {
            // Draws only during a tutorial PLAYER_TURN: the step's optional outline, its scrolling
            // message and its optional Mark.
            if (!tutorial.istutorial)
            {
                return;
            }

            if (scene != Scene.PLAYER_TURN)
            {
                return;
            }

            if (tutorial.step[tutorial.step_num].is_draw_rectangle)
            {
                draw_rectangle(tutorial.step[tutorial.step_num].rectangle_x, tutorial.step[tutorial.step_num].rectangle_y, tutorial.step[tutorial.step_num].rectangle_w, tutorial.step[tutorial.step_num].rectangle_h);
            }
                draw_scrolling_message(MessageTable.Messages(tutorial.step[tutorial.step_num].mes_num), tutorial.step[tutorial.step_num].mes_length);

            if (tutorial.step[tutorial.step_num].is_use_mark)
            {
                draw_Mark(tutorial.step[tutorial.step_num].Mark_X, tutorial.step[tutorial.step_num].Mark_Y);
            
            }

        }

        /// <summary>
        /// Loads the save record with XmlSerializer from the "userdata" container. If there is no
        /// profile or no file, or the file is corrupt, the default record built by Update is kept.
        /// </summary>
        void LordGameDate(StorageDevice device)
        {
            //Gamerが存在しているか
            if (SignedInGamer.SignedInGamers[InputState.Padnum] == null)
            {
                return;
            }

            // Opens the "userdata" container on the chosen device; the using block closes it.
            using (StorageContainer container = device.OpenContainer("userdata")
                )
            {
                string filePath = Path.Combine(container.Path, "saveData.xml");

                //ファイルが無ければリターン
                if (!File.Exists(filePath))
                {
                    return;
                }


                //ゲームデータファイルを開く
                using (FileStream stream = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Read))
                {
                    //XMLシリアライザ
                    XmlSerializer serializer = new XmlSerializer(typeof(GameData));

                    //ゲームデータの復元
                    try
                    {
                        // Replaces the whole record, arrays included, so the array lengths come
                        // from the file.
                        gamedate = (GameData)serializer.Deserialize(stream);
                    }
                    catch (InvalidOperationException)
                    {
                        // A file that does not read as a record keeps the default record.
                    }
                    stream.Close();
                }


            }

        }


        /// <summary>
        /// Writes gamedate as XML to saveData.xml in the "userdata" container, replacing any older
        /// file; with no profile on the pad nothing is written.
        /// </summary>
        void SaveGameData(StorageDevice device)
        {

            //Gamerが存在しているか
            if (SignedInGamer.SignedInGamers[InputState.Padnum] == null)
            {
                return;
            }


            using (StorageContainer container = device.OpenContainer("userdata"))
            {
                string filePath = Path.Combine(container.Path, "saveData.xml");

                //ファイル
                using (FileStream stream = File.Open(filePath, FileMode.Create))
                {
                    //XMLシリアライザ
                    XmlSerializer serializer = new XmlSerializer(typeof(GameData));

                    //ゲームデータ
                    serializer.Serialize(stream, gamedate);
                    stream.Close();
                }
            }
        }


        void DrawMenuScreen()
        {
            string message = string.Empty;

            // A pending error shows as a fixed message and is cleared.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                System_messenger(MessageTable.Messages(121), 500);
            
                errorMessage = string.Empty;
            }


            message += "A = create session\nB = join session\n" +

                         "X = Return to main menu";

            spriteBatch.Begin();
            // The entry at (680, 460) is always grayed on this screen.
            draw_button_panel(440, 560, "'", MessageTable.Messages(134), false);
            draw_button_panel(680, 460, ")", "-", true);
            draw_button_panel(200, 460, "&", MessageTable.Messages(0), false);
            draw_button_panel(440, 360, "(", MessageTable.Messages(135), false);

            spriteBatch.End();
        }

        //モード選択で操作
        void UpdateMenuScreen()
        {
            // Matchmaking input, read only while the window is active.
            if (this.IsActive)
            {
                // With no profile signed in, opens the sign-in pane for one player, not limited to
                // online profiles.
                if (SignedInGamer.SignedInGamers.Count == 0)
                {
                    Guide.ShowSignIn(1, false);
                }
                else
                {
                    if (!invited)
                    {


                        // Look for any A button presses.
                        if (InputState.IsButtonPress(Buttons.A) | InputState.IsKeyPress(Keys.A))
                        {
                            // A tries to join an existing session and hosts a new one if none
                            // could be joined, setting init for the side this makes it.
                            audiomaster.PlaySE("select");
                            //handle player part
                            isHost = false;
                            Room_selected = false;
                            init = Scene.ENEMY_TURN_TRANS;
                            JoinSession();

                            if (networkSession == null)
                            {
                                isHost = true;
                                Room_selected = true;
                                init = Scene.PLAYER_TURN_TRANS;
                                CreateSession();
                            }
                        }
                        else if (InputState.IsButtonPress(Buttons.Y) | InputState.IsKeyPress(Keys.Y))
                        {
                            // Y hosts a session whose free place is private.
                            audiomaster.PlaySE("select");
                            isHost = true;
                            Room_selected = false;
                            init = Scene.ENEMY_TURN_TRANS;
                            Create_private_Session();
                        }

                        // Check for the X button.
                        else if (InputState.IsButtonPress(Buttons.X) | InputState.IsKeyPress(Keys.X))
                        {
                            // X returns to the mode menu.
                            audiomaster.PlaySE("select");
                            gamemode_selected = false;
                        }
                    }
                    else
                    {
                        // The invite is used once, as in JoinSession, so the menu takes input
                        // again afterwards.
                        invited = false;
                        isHost = false;
                        Room_selected = false;
                        init = Scene.ENEMY_TURN_TRANS;
                        try
                        {
                            // Try to join the session.
                            Room_selected = true;
                            networkSession = NetworkSession.JoinInvited(
                                                    maxLocalGamers);

                            // Hook session events.
                            HookSessionEvents();
                        }
                        catch (Exception ex)
                        {
                            // If anything went wrong, display the error.
                            Room_selected = false;
                            errorMessage = ex.Message;
                        }
                    }

                }
            }
            
        }

    }
    
}
