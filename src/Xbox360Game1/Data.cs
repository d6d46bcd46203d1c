/*
 * Runs the mission briefing and debriefing overlay: a panel that grows open, types out rows of
 * objectives or scores one character at a time, then slides shut. Each entry point calls set to
 * reset the list and timers, fills theList, then calls StartMenu to start the wind timer. wind
 * opens the panel and raises runInterface. Each interfaceT_Elapsed call types the current row,
 * then advances indexer and lets further grow the panel by one row. After the last row, unless
 * stay is set, go waits and up closes the panel and marks the mission running. The counters in obs
 * feed both the briefing counts and EndGame's score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace Xbox360Game1
{
    public class Data : IDisposable
    {
        /// <summary>
        /// Absolute Y-axis angle, in radians, of the pre-mission camera orbit; Draw eases it toward
        /// a fixed target until hasMissionBegun becomes true.
        /// </summary>
        public float camRot = .01f;
        /// <summary>
        /// Output of Draw's orbit: cameraPosition's offset from tankPosition rotated by camRot,
        /// then lifted to stay at least 0.5 above the terrain.
        /// </summary>
        public Vector3 camPosition = new Vector3();
        /// <summary>
        /// Pivot of the orbit; this class only reads it.
        /// </summary>
        public Vector3 tankPosition = new Vector3();
        /// <summary>
        /// Unrotated camera position. Only its offset from tankPosition is turned by camRot, so
        /// camPosition is rebuilt from it each frame rather than rotated cumulatively.
        /// </summary>
        public Vector3 cameraPosition = new Vector3();
        /// <summary>
        /// Text scale picked per row in Draw: 1.6 for titles, 1.4 for other rows.
        /// </summary>
        float fontSize = 1.5f;
        /// <summary>
        /// Raised by wind_Elapsed once the panel is fully open; set, kill and the end of the list
        /// clear it.
        /// </summary>
        public bool runInterface = false;
        /// <summary>
        /// Icon drawn at both top corners of the panel while set; Warn supplies it, and go_Elapsed,
        /// kill and EndGame clear it.
        /// </summary>
        public Texture2D warning = null;
        /// <summary>
        /// Scale of the panel texture. X stays 0.5; Y is the animated height that wind, further and
        /// up change, and it also places the highlight bars and the exit prompt.
        /// </summary>
        public Vector2 openWindow = new Vector2(0.5f, 0.0f);
        /// <summary>
        /// Top-left screen position of the panel and the base for the warning icons, highlight bars
        /// and B-button icon.
        /// </summary>
        public Vector2 openWindowPos = new Vector2(192, 75);
        /// <summary>
        /// True while the war record from gameStatus is shown; it stops interfaceT_Elapsed from
        /// adding progress tags and is cleared once every row has been typed.
        /// </summary>
        public bool status = false;
        /// <summary>
        /// Set by EndGame; after that Complete and Warn return at once, so no pop-up replaces the
        /// debrief.
        /// </summary>
        public bool endGame = false;
        /// <summary>
        /// Cleared by StartMenu, BeginGame and EndGame, and set again by up_Elapsed when the panel
        /// has closed.
        /// </summary>
        public bool isMissionRunning = true;
        /// <summary>
        /// False until the panel first closes; while false and terrain is set, Draw keeps orbiting
        /// the camera.
        /// </summary>
        public bool hasMissionBegun = false;
        /// <summary>
        /// When true, the panel stays open after the last row instead of starting go. The briefing,
        /// war record and debrief set it; Complete pop-ups leave it false; kill clears it.
        /// </summary>
        public bool stay = false;
        /// <summary>
        /// Set at the end of reState so objective totals are loaded into obs only once; later calls
        /// only rebuild the rows.
        /// </summary>
        public bool stated = false;
        /// <summary>
        /// Result of the last EndGame; points are listed and added only when it is true.
        /// </summary>
        public bool success = false;
        bool buildings = false;
        bool buildings2 = false;
        /// <summary>
        /// Ticks counted by further_Elapsed. Twelve ticks of 0.0045 grow the panel by 0.054, which
        /// is about one 34.5-pixel row at the 635 scale used for the exit prompt.
        /// </summary>
        int furtherAmount = 0;
        /// <summary>
        /// sizeCounter bounces between 4 and 31 as dirCounter flips sign, and drives the pulsing
        /// size and offset of the exit prompt.
        /// </summary>
        int sizeCounter = 10;
        int dirCounter = 1;
        /// <summary>
        /// X position of the current row's text, recomputed per row in Draw.
        /// </summary>
        int strlen = 0;
        Color screen = Color.White;
        Color textColor = Color.White;
        /// <summary>
        /// Vertical offset of the current row: 34.5 pixels per row index.
        /// </summary>
        float strHeight = 0.0f;
        /// <summary>
        /// False until the panel has closed once, and again after EndGame; interfaceT_Elapsed
        /// appends progress tags to objective rows only while it is true.
        /// </summary>
        bool firstStart = false;
        /// <summary>
        /// Rows of the current panel; set rebuilds it and each entry point fills it before
        /// StartMenu reads the first entry.
        /// </summary>
        List<missionList> theList;
        /// <summary>
        /// Index of the row being typed; later rows still show nothing, because their text3 and
        /// text4 start as empty strings.
        /// </summary>
        int indexer = 0;
        /// <summary>
        /// Running mission counters; init in the constructor allocates missionTrack, which every
        /// tracking setter writes into.
        /// </summary>
        public missionObjectives obs;
        /// <summary>
        /// When not null, EndGame shows it followed by " Campaign Successful." above the "Mission
        /// Complete!" heading of a successful debrief.
        /// </summary>
        public String finalMessage = null;
        /// <summary>
        /// Key-click cue; a new one is fetched only once the previous one has stopped, so clicks
        /// don't stack while rows type.
        /// </summary>
        Cue menuSound;

        /// <summary>
        /// One panel row. text1 and text2 hold the full left and right texts; text3 and text4 hold
        /// what has been typed so far, and Draw shows only those.
        /// </summary>
        public struct missionList
        {
            /// <summary>
            /// Title rows are drawn centred at scale 1.6, in gold, or in red for type E.
            /// </summary>
            public bool title;
            /// <summary>
            /// Row type as Draw and interfaceT_Elapsed use it: E is drawn red, A light green and
            /// others white (titles gold); only O and S rows get progress tags.
            /// </summary>
            public String type;
            public String text1;
            public String text2;
            public String text3;
            public String text4;
            /// <summary>
            /// Row of obs.missionTrack that interfaceT_Elapsed reads for the progress tag. Rows 3
            /// and 9 count things to keep alive, row 4 gets no tag, and the rest count things to
            /// destroy.
            /// </summary>
            public int index;
            public int color;
            /// <summary>
            /// Starts text3 and text4 empty, so typing begins from nothing and the full-length test
            /// in interfaceT_Elapsed compares against the complete texts.
            /// </summary>
            public missionList(bool ti, String ty, String t1, String t2, int ind)
            {
                title = ti;
                type = ty;
                text1 = t1;
                text2 = t2;
                index = ind;
                text3 = "";
                text4 = "";
                color = 0;
            }
        };

        /// <summary>
        /// Mission counters kept in pairs. The field ending in 1 is the current count and the one
        /// ending in 2 is the sum of every increase, so X2 minus X1 gives how many were lost or
        /// destroyed. Set them through the properties: writing the fields directly skips that sum
        /// and the missionTrack copy.
        /// </summary>
        public struct missionObjectives
        {
            /// <summary>
            /// Rows: 0 friendly units, 1 defence, 2 enemy patrol, 3 friendly targets, 4 enemy
            /// targets, 5 and 6 friendly helo and mech, 7 and 8 enemy helo and mech, 9 abandoned.
            /// Column 0 holds the current count and column 1 the total.
            /// </summary>
            [XmlIgnore]
            public int[,] missionTrack;
            public int friendlyUnits1;
            public int defenceUnits1;
            public int enemyUnits1;
            public int numMissionObjectives1;
            public int numSecondaryObjectives1;
            public int numAbandoned1;
            public int friendlyTargets1;
            public int enemyTargets1;
            public int FheloUnits1;
            public int FmechUnits1;
            public int EheloUnits1;
            public int EmechUnits1;
			public int friendlyUnits2;
			public int defenceUnits2;
			public int enemyUnits2;
            public int numMissionObjectives2;
            public int numSecondaryObjectives2;
			public int numAbandoned2;
			public int friendlyTargets2;
			public int enemyTargets2;
			public int FheloUnits2;
			public int FmechUnits2;
			public int EheloUnits2;
			public int EmechUnits2;
            /// <summary>
            /// Number of upgrades picked up, raised by Warn; EndGame scores each one at 150 points.
            /// </summary>
            public int upgrades;

            /// <summary>
            /// Follows the same accumulation rule as the other properties but has no missionTrack
            /// row.
            /// </summary>
            public int numMissionObjectives
            {
                get
                {
                    return numMissionObjectives1;
                }
                set
                {
                    // Only increases add to the total; a drop leaves numMissionObjectives2
                    // unchanged.
                    if (value > numMissionObjectives1)
                        numMissionObjectives2 += value - numMissionObjectives1;
                    numMissionObjectives1 = value;
                }
            }
            public int numSecondaryObjectives
            {
                get
                {
                    return numSecondaryObjectives1;
                }
                set
                {
                    if (value > numSecondaryObjectives1)
                        numSecondaryObjectives2 += value - numSecondaryObjectives1;
                    numSecondaryObjectives1 = value;
                }
            }
            /// <summary>
            /// Example: starting from 0, setting 5 makes friendlyUnits2 5; dropping to 3 leaves it
            /// at 5; rising to 4 adds 1, giving 6. The new pair is then copied into missionTrack
            /// row 0.
            /// </summary>
            public int friendlyUnits
            {
                get
                {
                    return friendlyUnits1;
                }
                set
                {
                    if (value > friendlyUnits1)
                        friendlyUnits2 += value - friendlyUnits1;
                    friendlyUnits1 = value;
                    this.missionTrack[0, 0] = this.friendlyUnits1;
                    this.missionTrack[0, 1] = this.friendlyUnits2;
                }
            }
            /// <summary>
            /// Mirrors into missionTrack row 1, the row that defence-unit briefing rows point at.
            /// </summary>
            public int defenceUnits
            {
                get
                {
                    return defenceUnits1;
                }
                set
                {
                    if (value > defenceUnits1)
                        defenceUnits2 += value - defenceUnits1;
                    defenceUnits1 = value;
                    this.missionTrack[1, 0] = defenceUnits1;
                    this.missionTrack[1, 1] = defenceUnits2;
                }
            }
            /// <summary>
            /// Row 2, used by patrol-unit briefing rows.
            /// </summary>
            public int enemyUnits
            {
                get
                {
                    return enemyUnits1;
                }
				set
				{
                    if (value > enemyUnits1)
                        enemyUnits2 += value - enemyUnits1;
					enemyUnits1 = value;
					this.missionTrack[2, 0] = enemyUnits1;
					this.missionTrack[2, 1] = enemyUnits2;
				}
			}
            /// <summary>
            /// Row 3; interfaceT_Elapsed reads it to tag Defend rows as Failed or with how many are
            /// left.
            /// </summary>
            public int friendlyTargets
            {
                get
                {
                    return friendlyTargets1;
                }
                set
                {
                    if (value > friendlyTargets1)
                        friendlyTargets2 += value - friendlyTargets1;
                    friendlyTargets1 = value;
                    this.missionTrack[3, 0] = friendlyTargets1;
                    this.missionTrack[3, 1] = friendlyTargets2;
				}
			}
            /// <summary>
            /// Row 4; Primary-target briefing rows point here but get no progress tag.
            /// </summary>
            public int enemyTargets
            {
                get
                {
                    return enemyTargets1;
                }
                set
                {
                    if (value > enemyTargets1)
                        enemyTargets2 += value - enemyTargets1;
                    enemyTargets1 = value;
                    this.missionTrack[4, 0] = enemyTargets1;
                    this.missionTrack[4, 1] = enemyTargets2;
				}
			}
            /// <summary>
            /// Rows 5 and 6 (this and FmechUnits) are kept in step, but no briefing row points at
            /// them.
            /// </summary>
            public int FheloUnits
            {
                get
                {
                    return FheloUnits1;
                }
				set
				{
                    if (value > FheloUnits1)
                        FheloUnits2 += value - FheloUnits1;
					FheloUnits1 = value;
					this.missionTrack[5, 0] = FheloUnits1;
					this.missionTrack[5, 1] = FheloUnits2;
				}
			}
            public int FmechUnits
            {
                get
                {
                    return FmechUnits1;
                }
                set
                {
                    if (value > FmechUnits1)
                        FmechUnits2 += value - FmechUnits1;
                    FmechUnits1 = value;
                    this.missionTrack[6, 0] = FmechUnits1;
                    this.missionTrack[6, 1] = FmechUnits2;
                }
            }
            /// <summary>
            /// Row 7, used by enemy airborne rows, which reState gives index loop + 2.
            /// </summary>
            public int EheloUnits
            {
                get
                {
                    return EheloUnits1;
                }
				set
				{
                    if (value > EheloUnits1)
                        EheloUnits2 += value - EheloUnits1;
					EheloUnits1 = value;
					this.missionTrack[7, 0] = EheloUnits1;
					this.missionTrack[7, 1] = EheloUnits2;
				}
			}
            /// <summary>
            /// Row 8, used by enemy mech rows.
            /// </summary>
            public int EmechUnits
            {
                get
                {
                    return EmechUnits1;
                }
                set
                {
                    if (value > EmechUnits1)
                        EmechUnits2 += value - EmechUnits1;
                    EmechUnits1 = value;
                    this.missionTrack[8, 0] = EmechUnits1;
                    this.missionTrack[8, 1] = EmechUnits2;
                }
            }
            /// <summary>
            /// Row 9; interfaceT_Elapsed compares the total with the units activated in profile to
            /// tag Activate rows.
            /// </summary>
            public int numAbandoned
            {
                get
                {
                    return numAbandoned1;
                }
                set
                {
                    if (value > numAbandoned1)
                        numAbandoned2 += value - numAbandoned1;
                    numAbandoned1 = value;
                    this.missionTrack[9, 0] = numAbandoned1;
                    this.missionTrack[9, 1] = numAbandoned2;
                }
            }

            /// <summary>
            /// Zeroes the counters and allocates a fresh 10-by-2 missionTrack; the constructor
            /// calls it so the property setters have an array to write into.
            /// </summary>
            public void init()
            {
                this.numMissionObjectives1 = 0;
                this.numSecondaryObjectives1 = 0;
                this.friendlyUnits1 = 0;
                this.defenceUnits1 = 0;
                this.enemyUnits1 = 0;
                this.friendlyTargets1 = 0;
                this.enemyTargets2 = 0;
                this.EheloUnits1 = 0;
                this.EmechUnits1 = 0;
                this.FheloUnits1 = 0;
                this.FmechUnits1 = 0;
                this.numAbandoned1 = 0;

                this.numMissionObjectives2 = 0;
                this.numSecondaryObjectives2 = 0;
                this.friendlyUnits2 = 0;
                this.defenceUnits2 = 0;
                this.enemyUnits2 = 0;
                this.friendlyTargets2 = 0;
                this.enemyTargets2 = 0;
                this.EheloUnits2 = 0;
                this.EmechUnits2 = 0;
                this.FheloUnits2 = 0;
                this.FmechUnits2 = 0;
                this.numAbandoned2 = 0;
                this.upgrades = 0;

                this.missionTrack = new int[10, 2];
                int loop = 0;
                while (loop < 10)
                {
                    this.missionTrack[loop, 0] = 0;
                    this.missionTrack[loop, 1] = 0;
                    loop++;
                }

            }
        };

        /// <summary>
        /// Labels for each slot, supplied by BeginGame. Slots 8 to 18 are named targets whose label
        /// may carry more lines after a '\n'; only the first line is shown. reState reads all 19
        /// slots, so shorter arrays throw.
        /// </summary>
        String[] Objectives;
        /// <summary>
        /// Counts that match Objectives slot for slot.
        /// </summary>
        int[] ObjectivesNum;
        /// <summary>
        /// Characters of text1 and text2 already typed for the current row; reset for each row.
        /// </summary>
        int dataLength = 0;
        int dataLength2 = 0;

        ContentManager Content;
        SpriteBatch spriteBatch;
        SpriteFont font;
        Texture2D intro;
        Texture2D menuSelect;
        Texture2D cancelMenu;
        Color title;
        List<int> objectiveList;
        missionList ourItem;
        /// <summary>
        /// Terrain used to keep the orbiting camera above ground; when it is null the orbit is
        /// skipped.
        /// </summary>
        public HeightMapInfo heightMapInfo;

        /// <summary>
        /// Timers that animate the panel: wind opens it, further extends it by one row, go waits
        /// before closing, and up closes it. Each is enabled only for its phase and switches itself
        /// off when done.
        /// </summary>
        Timer3 further;
        Timer3 wind;
        Timer3 up;
        Timer3 go;

        /// <summary>
        /// Loads the panel, row-bar and B-button textures and creates the four timers disabled;
        /// nothing shows until an entry point calls set and StartMenu.
        /// </summary>
        public Data(ContentManager cont, SpriteBatch sb, SpriteFont f, ref HeightMapInfo h)
        {
            heightMapInfo = h;
            obs.init();
            Content = cont;
            spriteBatch = sb;
            font = f;
            objectiveList = new List<int>();
            intro = Content.Load<Texture2D>("Textures\\intro2");
            menuSelect = Content.Load<Texture2D>("Textures\\intro");
            cancelMenu = Content.Load<Texture2D>("Textures\\xboxControllerButtonB");

            // The three animation timers use interval 10; go uses 3000, the pause before the panel
            // closes.
            wind = Timer2.TimerGet(10);
            wind.Elapsed += new Timer3.ElapsedEventHandler(wind_Elapsed);
            wind.Interval = 10;
            wind.Enabled = false;

            up = Timer2.TimerGet(10);
            up.Elapsed += new Timer3.ElapsedEventHandler(up_Elapsed);
            up.Interval = 10;
            up.Enabled = false;

            further = Timer2.TimerGet(10);
            further.Elapsed += new Timer3.ElapsedEventHandler(further_Elapsed);
            further.Interval = 10;
            further.Enabled = false;

            go = Timer2.TimerGet(3000);
            go.Elapsed += new Timer3.ElapsedEventHandler(go_Elapsed);
            go.Interval = 3000;
            go.Enabled = false;
        }

        /// <summary>
        /// Each frame, orbits the camera before the mission starts, pulses the exit prompt, then
        /// draws in two batches: first the panel graphics, then the text rows. Each batch's catch
        /// calls End, so a failure partway through doesn't leave the batch open for the next Begin.
        /// </summary>
        public void Draw()
        {
            Vector3 temp;
            if (!hasMissionBegun && heightMapInfo != null)
            {
                // SmoothStep with amount 0.03 moves camRot about 0.26% of the remaining distance
                // each frame. Starting from 0.01, the first frame moves it about 0.0066 radians,
                // and the steps shrink as it nears the target.
                camRot = MathHelper.SmoothStep(camRot, 2.5132742f, 0.03f);
                // Rotates cameraPosition's offset from the tank around the Y axis by camRot and
                // adds it back, so the camera circles the tank at a fixed radius and height.
                camPosition = tankPosition + Vector3.Transform(cameraPosition - tankPosition, Matrix.CreateRotationY(camRot));
                // If the terrain rises above the camera, lift the camera to 0.5 above the ground
                // at its position.
                if (camPosition.Y < heightMapInfo.GetHeight(camPosition) + 0.5f)
                {
                    temp = camPosition;
                    temp.Y = heightMapInfo.GetHeight(camPosition) + 0.5f;
                    camPosition = temp;
                }
            }

            // The pulse advances here and again inside the first batch, so it takes two steps per
            // frame.
            sizeCounter += dirCounter;
            if (sizeCounter < 5 || sizeCounter > 30)
                dirCounter *= -1;

            if (true)
            {
                try
                {
                    // Immediate sorting with non-premultiplied blending draws in call order and
                    // uses the textures' alpha as it is, for the half-transparent panel and bars.
                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                    if (warning != null)
                    {
                        spriteBatch.Draw(warning, openWindowPos + new Vector2(35, 5), null, Color.White, 0, Vector2.Zero, .4f, SpriteEffects.None, 0);
                        spriteBatch.Draw(warning, openWindowPos + new Vector2(550, 5), null, Color.White, 0, Vector2.Zero, .4f, SpriteEffects.None, 0);
                    }

                    // Panel texture scaled by openWindow and shifted up by 35 times its height
                    // scale; the colour's 0.5 alpha makes it half transparent.
                    spriteBatch.Draw(intro, openWindowPos - new Vector2(0, 35 * openWindow.Y), null, new Color(new Vector4(1f, 1f, 1f, 0.5f)), 0, Vector2.Zero, openWindow, SpriteEffects.None, 0);

                    // Draws one highlight bar per 0.055 of panel height, spaced 0.055 × 630 ≈
                    // 34.65 pixels to line up with the 34.5-pixel rows; the newest height step
                    // gets no bar. Example: at height 0.1125 the loop draws bars at 0 and 0.055.
                    // Single-row panels get no bars and no exit prompt.
                    if (theList.Count > 1)
                    for (float loop = 0.0f; loop < openWindow.Y - 0.055f; loop += 0.055f)
                        spriteBatch.Draw(menuSelect, openWindowPos + new Vector2(23, 8 + loop * 630), null, new Color(new Vector4(Color.Aqua.ToVector3(), 0.25f)), 0, new Vector2(0, 0), new Vector2(.465f, .0975f), SpriteEffects.None, 0);
                   
                    sizeCounter += dirCounter;
                    if (sizeCounter < 5 || sizeCounter > 30)
                        dirCounter *= -1;

                    if (theList.Count > 1)
                    {
                        // The B-button icon follows the panel's bottom edge (height × 635) and
                        // grows with sizeCounter: at 20 its scale is 0.4 + 0.06 = 0.46.
                        spriteBatch.Draw(cancelMenu, openWindowPos + new Vector2(240 - sizeCounter * 0.5f, 8 - sizeCounter * 0.1f + openWindow.Y * 635), null, Color.White, 0, new Vector2(0, 0), 0.4f + sizeCounter * 0.003f, SpriteEffects.None, 0);

                        // The label uses absolute screen coordinates rather than offsets from
                        // openWindowPos, so moving the panel moves the icon but not this text. At
                        // sizeCounter 20 its scale is 1.2.
                        spriteBatch.DrawString(font, "Exit Briefing", new Vector2(470 - sizeCounter * 0.5f, 90 - sizeCounter * 0.2f + openWindow.Y * 635), Color.White, 0, new Vector2(0, 0), 1f + sizeCounter * 0.01f, SpriteEffects.None, 0.1f);
                    }

                    spriteBatch.End();
                }
                catch { spriteBatch.End(); }
                try
                {
                    spriteBatch.Begin();
                    // Rows are hidden while the panel is opening or closing, and shown while it is
                    // steady or growing by a row.
                    if (!wind.Enabled && !up.Enabled)
                    for (int loop = 0; loop < theList.Count; loop++)
                    {
                        // Rows sit at absolute y 81 + 34.5 × row, with a DarkBlue copy drawn two
                        // pixels up and left of the coloured one as a shadow.
                        strHeight = 34.5f * loop;

                        if (theList[loop].title == true)
                        {
                            fontSize = 1.6f;
                            // Centres on x 512 using the width of the text typed so far, so a
                            // title re-centres as it types. Example: typed text 200 pixels wide at
                            // scale 1 is 320 wide at 1.6, giving x = 512 − 160 = 352.
                            strlen = (int)(512f - font.MeasureString(theList[loop].text3).X * 0.5f * fontSize);

                            if (theList[loop].type == "E")
                                textColor = Color.Red;

                            else
                                textColor = Color.Gold;
                        }
                        else
                        {
                            fontSize = 1.4f;

                            if (theList[loop].type == "E")
                                textColor = Color.Red;

                            else if (theList[loop].type == "A")
                                textColor = Color.LightGreen;

                            else
                                textColor = Color.White;

                            // Rows with a right-hand column start at x 260, with text4 at x 690;
                            // other rows are centred like titles.
                            if (theList[loop].text4 != null && theList[loop].text4 != "")
                                strlen = 260;

                            else
                            {
                                strlen = (int)(512f - font.MeasureString(theList[loop].text3).X * 0.5f * fontSize);
                            }
                        }
                            spriteBatch.DrawString(font, theList[loop].text3, new Vector2(strlen, 81f + strHeight), Color.DarkBlue, 0, new Vector2(0, 0), fontSize, SpriteEffects.None, 0.1f);
                            spriteBatch.DrawString(font, theList[loop].text3, new Vector2(strlen + 2, 83f + strHeight), textColor, 0, new Vector2(0, 0), fontSize, SpriteEffects.None, 0.1f);

                        if (theList[loop].text4 != null && theList[loop].text4 != "")
                        {
                            spriteBatch.DrawString(font, theList[loop].text4, new Vector2(690, 81f + strHeight), Color.DarkBlue, 0, new Vector2(0, 0), fontSize, SpriteEffects.None, 0.1f);
                            spriteBatch.DrawString(font, theList[loop].text4, new Vector2(692, 83f + strHeight), textColor, 0, new Vector2(0, 0), fontSize, SpriteEffects.None, 0.1f);
                        }
                    }

                    spriteBatch.End();
                }
                catch { spriteBatch.End(); }
            }
        }

        /// <summary>
        /// Makes the first row current and starts the opening. Callers must have filled theList,
        /// because theList[0] throws on an empty list.
        /// </summary>
        private void StartMenu(int interval)
        {
            this.ourItem = theList[0];
            wind.Enabled = true;
            isMissionRunning = false;
        }

        /// <summary>
        /// Advances the typing by one step per call. It appends the next character of text1 and of
        /// text2 to the current row; once both are done, it waits for further to finish before
        /// moving indexer on. Past the last row it starts the close, unless stay keeps the panel
        /// open. Any exception closes the panel through kill.
        /// </summary>
        public void interfaceT_Elapsed()
        {
            try
            {
                if (indexer < theList.Count)
                {
                    // The row is still being typed; it is written back to theList on every step so
                    // Draw shows the partial text.
                    if (dataLength < ourItem.text1.Length || dataLength2 < ourItem.text2.Length)
                    {
    
                        if (ourItem.text1.Length > dataLength)
                        {
                            // The left and right texts type in parallel, so a row with text2
                            // finishes when the longer of the two is done.
                            ourItem.text3 += ourItem.text1.ToCharArray()[dataLength];
                            dataLength++;
                            try
                            {
                                // A new click starts only once the last one has stopped; the empty
                                // catch swallows a null cue or a missing sound bank.
                                if (menuSound.IsStopped)
                                {
                                    menuSound = null;
                                    menuSound = OurContent.soundBank2.GetCue("menu_change");
                                    menuSound.Play();
                                }
                            }
                          
                            catch
                            {
                            }
                        }
                        if (ourItem.text2.Length > dataLength2)
                        {
                            ourItem.text4 += ourItem.text2.ToCharArray()[dataLength2];
                            dataLength2++;
                            try
                            {
                                if (menuSound.IsStopped)
                                {
                                    menuSound = null;
                                    menuSound = OurContent.soundBank2.GetCue("menu_change");
                                    menuSound.Play();
                                }
                            }
                            catch
                            {
                            }
                        }
                        // Runs in the same call that types the last character, when text3 and
                        // text4 first reach full length; the next call takes the else branch, so
                        // each tag is added once. It needs firstStart, so only briefings shown
                        // after the panel first closed get tags.
                        if (firstStart && !status && (this.ourItem.type == "O" || this.ourItem.type == "S") && this.ourItem.text3.Length >= this.ourItem.text1.Length && this.ourItem.text4.Length >= this.ourItem.text2.Length)
                        {
                            if (ourItem.index == 3 || ourItem.index == 9)
                            {
                                if (ourItem.index == 9)
                                {
                                    // Abandoned rows: none left means Failed; otherwise the
                                    // remaining count is the total minus the units activated in
                                    // profile. Example: a total of 5 with 2 tanks and 1 helo
                                    // activated gives " (2 Left)"; with all 5 activated, the row
                                    // turns green as Complete.
                                    if (obs.numAbandoned == 0)
                                    {
                                        ourItem.type = "E";
                                        ourItem.text3 += " (Failed)";
                                    }
                                    else if ((obs.numAbandoned2 - profile.numHelos - profile.numMechs - profile.numTanks) == 0)
                                    {
                                        ourItem.type = "A";
                                        ourItem.text3 += " (Complete)";
                                    }
                                    else
                                    {
                                        ourItem.text3 +=  " (" + (obs.numAbandoned2 - profile.numHelos - profile.numMechs - profile.numTanks) + " Left)";
                                    }
                                }
                                else
                                {
                                    // Defend rows: if no friendly targets are left the row shows
                                    // Failed, otherwise it shows how many are still standing.
                                    if (obs.missionTrack[ourItem.index, 0] == 0)
                                    {
                                        ourItem.type = "E";
                                        ourItem.text3 += " (Failed)";
                                    }
                                    else
                                    {
                                        ourItem.text3 +=  " (" + obs.missionTrack[ourItem.index, 0] + " Left)";
                                    }
                                }
                            }
                            else if (ourItem.index != 4)
                            {
                                // Destroy rows from reState: reaching zero turns the row green as
                                // Complete, otherwise it shows how many remain. Index 4 rows are
                                // left untagged.
                                if (obs.missionTrack[ourItem.index, 0] == 0)
                                {
                                    ourItem.type = "A";
                                    ourItem.text3 += " (Complete)";
                                }
                                else
                                {
                                    ourItem.text3 += " (" + obs.missionTrack[ourItem.index, 0] + " More)";
                                }
                            }
                        }
                        // ourItem is a struct copy, so it must be written back or the list keeps
                        // the old text.
                        theList[indexer] = ourItem;
                    }
                    else
                    {
                        // The row is finished: wait while further is still growing the panel, then
                        // reset the counters and start the next row and its growth. further isn't
                        // started after the last row, so the panel doesn't grow an empty row.
                        if (!further.Enabled)
                        {
                            dataLength = 0;
                            dataLength2 = 0;
                            indexer++;
                            if (indexer < theList.Count)
                                ourItem = theList[indexer];
                            if (indexer < theList.Count)
                                further.Enabled = true;
                        }
                    }
                }
                else
                {
                    // Every row is shown. Without stay, go starts the timed close; status is
                    // cleared either way.
                    if (!stay)
                    {
                        runInterface = false;
                        go.Enabled = true;
                    }
                    status = false;
                }
            }
            catch
            {
                // Any failure ends the display: kill switches go back off and starts up straight
                // away.
                runInterface = false;
                go.Enabled = true;
                kill();
            }
        }

        /// <summary>
        /// Grows the panel by 0.0045 per tick and stops itself after 12 ticks, 0.054 in all, or one
        /// row.
        /// </summary>
        private void further_Elapsed(object source, Timer3.ElapsedEventArgs e)
        {
            openWindow.Y += 0.0045f;
            furtherAmount++;
            if (furtherAmount >= 12)
            {
                furtherAmount = 0;
                further.Enabled = false;
            }
        }

        /// <summary>
        /// Opens the panel from 0 in steps of 0.0075 until it reaches at least 0.11. That takes 15
        /// ticks and ends at about 0.1125, after which runInterface is raised.
        /// </summary>
        private void wind_Elapsed(object source, Timer3.ElapsedEventArgs e)
        {
            openWindow.Y += 0.0075f;
            if (openWindow.Y >= 0.11f)
            {
                runInterface = true;
                wind.Enabled = false;
            }
        }

        /// <summary>
        /// Shrinks the panel by 0.015 per tick until it reaches −0.015 or less, then marks the
        /// mission begun and running. hasMissionBegun stops Draw's camera orbit, and firstStart
        /// enables progress tags.
        /// </summary>
        private void up_Elapsed(object source, Timer3.ElapsedEventArgs e)
        {
            openWindow.Y -= 0.015f;
            if (openWindow.Y <= -0.015f)
            {
                firstStart = true;
                up.Enabled = false;
                isMissionRunning = true;
                hasMissionBegun = true;
            }
        }

        /// <summary>
        /// Closes the panel at once. go is switched off so its handler can't start up a second
        /// time, up starts the closing, and stay is cleared.
        /// </summary>
        public void kill()
        {
            try
            {
                runInterface = false;

                go.Enabled = false;
                up.Enabled = true;
                warning = null;
                stay = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// After the go pause, starts the closing and drops the warning icon.
        /// </summary>
        private void go_Elapsed(object source, Timer3.ElapsedEventArgs e)
        {
            up.Enabled = true;
            go.Enabled = false;
            warning = null;
        }

        /// <summary>
        /// Builds the debrief: a result heading, a row per tracked category (with points when the
        /// mission succeeded), bonus rows and the total. It then updates profile and opens the
        /// panel. stay keeps the debrief up until kill, and clearing firstStart keeps its rows free
        /// of progress tags.
        /// </summary>
        public void EndGame(int numFriendlyHits, int numEnemyHits)
        {
            int score = 0;
            warning = null;
            isMissionRunning = false;
            endGame = true;
            set();
            stay = true;
            firstStart = false;

            // The mission fails if no friendly units remain, or if friendly targets existed, none
            // remain, and missionType lacks "defend". A mission whose friendlyUnits was never
            // raised above 0 also fails here.
            if (((obs.friendlyUnits == 0) || ((obs.friendlyTargets == 0) && (obs.friendlyTargets2 != 0) && !OurContent.missionType.Contains("defend"))))
            {
                theList.Add(new missionList(true, "T", "Mission Failed!", "", 0));
                theList.Add(new missionList(true, "T", " ", "", 0));
                success = false;
            }
            else
            {
                if (finalMessage != null)
                {
                    theList.Add(new missionList(true, "T", finalMessage + " Campaign Successful.", "", 0));
                    theList.Add(new missionList(true, "T", " ", "", 0));
                }

                theList.Add(new missionList(true, "T", "Mission Complete!", "", 0));
                theList.Add(new missionList(true, "T", " ", "", 0));
                success = true;
            }

            // Losing every friendly unit gives a red row. Otherwise survivors are listed only if
            // there were any to begin with.
            if (obs.friendlyUnits == 0 && obs.friendlyUnits2 != 0)
            {
                theList.Add(new missionList(false, "E", "Attack force did not survive.", "", 0));
            }
            else
            {
                if (obs.friendlyUnits2 > 0)
                {
                    if (success)
                    {
                        // Each surviving tank is worth 150 points; for example, 3 of 4 surviving
                        // adds 450.
                        score += (obs.friendlyUnits * 150);
                        theList.Add(new missionList(false, "O", obs.friendlyUnits + " of " + obs.friendlyUnits2 + " Friendly tanks survived.", (obs.friendlyUnits * 150)+" pts.", 0));
                    }
                    else
                        theList.Add(new missionList(false, "O", obs.friendlyUnits + " of " + obs.friendlyUnits2 + " Friendly tanks survived.", "", 0));
                }
            }

            // Abandoned units count here only when missionType lacks "abandoned"; each survivor is
            // worth 25 points.
            if (obs.numAbandoned == 0 && obs.numAbandoned2 != 0 && !OurContent.missionType.Contains("abandoned"))
            {
                theList.Add(new missionList(false, "E", "Abandoned units did not survive.", "", 0));
            }
            else
            {
                if (obs.numAbandoned2 > 0 && !OurContent.missionType.Contains("abandoned"))
                {
                    if (success)
                    {
                        score += (obs.numAbandoned * 25);
                        theList.Add(new missionList(false, "O", obs.numAbandoned + " of " + obs.numAbandoned2 + " Abandoned units survived.", (obs.numAbandoned * 25) + " pts.", 0));
                    }
                    else
                        theList.Add(new missionList(false, "O", obs.numAbandoned + " of " + obs.numAbandoned2 + " Abandoned units survived.", "", 0));
                }
            }

            // Friendly targets score 150 points per survivor when missionType lacks "defend".
            if (obs.friendlyTargets == 0 && obs.friendlyTargets2 != 0 && !OurContent.missionType.Contains("defend"))
            {
                theList.Add(new missionList(false, "E", "Friendly targets did not survive.", "", 0));
            }
            else
            {
                if (obs.friendlyTargets2 > 0 && !OurContent.missionType.Contains("defend"))
                {
                    if (success)
                    {
                        score += (obs.friendlyTargets * 150);
                        theList.Add(new missionList(false, "O", obs.friendlyTargets + " of " + obs.friendlyTargets2 + " Friendly Targets survived.", (obs.friendlyTargets * 150) + " pts.", 0));
                    }
                    else
                        theList.Add(new missionList(false, "O", obs.friendlyTargets + " of " + obs.friendlyTargets2 + " Friendly Targets survived.", "", 0));
                }
            }

            // Main mission Objectives
            if (obs.enemyUnits2 > 0 && !OurContent.missionType.Contains("enemy"))
            {
                if (success)
                {
                    // Points are per unit destroyed (total minus remaining): patrol 100, defence
                    // 200, airborne 50, mech 50, primary targets 150. Example: destroying 5 of 6
                    // patrol units adds 500. These rows appear here only when missionType lacks
                    // the matching word.
                    score += ((obs.enemyUnits2 - obs.enemyUnits) * 100);
                    theList.Add(new missionList(false, "O", "Destroyed " + (obs.enemyUnits2 - obs.enemyUnits) + " of " + obs.enemyUnits2 + " Patrol Units.", ((obs.enemyUnits2 - obs.enemyUnits) * 100) + " pts.", 0));
                }
                else
                    theList.Add(new missionList(false, "O", "Destroyed " + (obs.enemyUnits2 - obs.enemyUnits) + " of " + obs.enemyUnits2 + " Patrol Units.", "", 0));
            }

            if (obs.defenceUnits2 > 0 && !OurContent.missionType.Contains("enemy"))
            {
                if (success)
                {
                    score += ((obs.defenceUnits2 - obs.defenceUnits) * 200);
                    theList.Add(new missionList(false, "O", "Destroyed " + (obs.defenceUnits2 - obs.defenceUnits) + " of " + obs.defenceUnits2 + " Defence Units.", ((obs.defenceUnits2 - obs.defenceUnits) * 200) + " pts.", 0));
                }
                else
                    theList.Add(new missionList(false, "O", "Destroyed " + (obs.defenceUnits2 - obs.defenceUnits) + " of " + obs.defenceUnits2 + " Defence Units.", "", 0));
            }

            if (obs.EheloUnits2 > 0 && !OurContent.missionType.Contains("support"))
            {
                if (success)
                {
                    score += ((obs.EheloUnits2 - obs.EheloUnits) * 50);
                    theList.Add(new missionList(false, "O", "Destroyed " + (obs.EheloUnits2 - obs.EheloUnits) + " of " + obs.EheloUnits2 + " Airborne Units.", ((obs.EheloUnits2 - obs.EheloUnits) * 50) + " pts.", 0));
                }
                else
                    theList.Add(new missionList(false, "O", "Destroyed " + (obs.EheloUnits2 - obs.EheloUnits) + " of " + obs.EheloUnits2 + " Airborne Units.", "", 0));
            }

            if (obs.EmechUnits2 > 0 && !OurContent.missionType.Contains("support"))
            {
                if (success)
                {
                    score += ((obs.EmechUnits2 - obs.EmechUnits) * 50);
                    theList.Add(new missionList(false, "O", "Destroyed " + (obs.EmechUnits2 - obs.EmechUnits) + " of " + obs.EmechUnits2 + " Mech. Units.", ((obs.EmechUnits2 - obs.EmechUnits) * 50) + " pts.", 0));
                }
                else
                    theList.Add(new missionList(false, "O", "Destroyed " + (obs.EmechUnits2 - obs.EmechUnits) + " of " + obs.EmechUnits2 + " Mech. Units.", "", 0));
            }

            if (obs.enemyTargets2 > 0 && !OurContent.missionType.Contains("target"))
            {
                if (success)
                {
                    score += ((obs.enemyTargets2 - obs.enemyTargets) * 150);
                    theList.Add(new missionList(false, "O", "Destroyed " + (obs.enemyTargets2 - obs.enemyTargets) + " of " + obs.enemyTargets2 + " Primary Targets.", ((obs.enemyTargets2 - obs.enemyTargets) * 150) + " pts.", 0));
                }
                else
                    theList.Add(new missionList(false, "O", "Destroyed " + (obs.enemyTargets2 - obs.enemyTargets) + " of " + obs.enemyTargets2 + " Primary Targets.", "", 0));
            }

            // Secondary Mission Objectives
            if (OurContent.missionType.Length > 4)
            {
                // The heading appears only when missionType has more than four characters. The
                // rows below repeat the primary tests with the Contains checks inverted.
                theList.Add(new missionList(true, "T", " ", "", 0));
                theList.Add(new missionList(true, "T", "Secondary Objectives!", "", 0));
            }
            // In the secondary section, a lost abandoned group shows as a plain O row rather than
            // a red one.
            if (obs.numAbandoned == 0 && obs.numAbandoned2 != 0 && OurContent.missionType.Contains("abandoned"))
            {
                theList.Add(new missionList(false, "O", "Abandoned units did not survive.", "", 0));
            }
            else
            {
                if (obs.numAbandoned2 > 0 && OurContent.missionType.Contains("abandoned"))
                {
                    if (success)
                    {
                        score += (obs.numAbandoned * 25);
                        // Points still count surviving abandoned units at 25 each, while the row
                        // text reports how many units profile records as activated.
                        if (profile.numHelos + profile.numMechs + profile.numTanks > 0)
                            theList.Add(new missionList(false, "O", (profile.numHelos + profile.numMechs + profile.numTanks) + " Abandoned units activated.", (obs.numAbandoned * 25) + " pts.", 0));
                        else
                            theList.Add(new missionList(false, "O", "No abandoned units activated.", (obs.numAbandoned * 25) + " pts.", 0));
                    }
                    else
                    {
                        if (profile.numHelos + profile.numMechs + profile.numTanks > 0)
                            theList.Add(new missionList(false, "O", (profile.numHelos + profile.numMechs + profile.numTanks) + " Abandoned units activated.", "", 0));
                        else
                            theList.Add(new missionList(false, "O", "No abandoned units activated.", "", 0));
                    }
                }
            }

            // Secondary defend rows use the same counting as the primary friendly-target rows.
            if (obs.friendlyTargets == 0 && obs.friendlyTargets2 != 0 && OurContent.missionType.Contains("defend"))
            {
                theList.Add(new missionList(false, "O", "Friendly targets did not survive.", "", 0));
            }
            else
            {
                if (obs.friendlyTargets2 > 0 && OurContent.missionType.Contains("defend"))
                {
                    if (success)
                    {
                        score += (obs.friendlyTargets * 150);
                        theList.Add(new missionList(false, "O", obs.friendlyTargets + " of " + obs.friendlyTargets2 + " Friendly Targets survived.", (obs.friendlyTargets * 150) + " pts.", 0));
                    }
                    else
                        theList.Add(new missionList(false, "O", obs.friendlyTargets + " of " + obs.friendlyTargets2 + " Friendly Targets survived.", "", 0));
                }
            }

            // Secondary destroy rows are scored as in the primary block.
            if (obs.enemyUnits2 > 0 && OurContent.missionType.Contains("enemy"))
            {
                if (success)
                {
                    score += ((obs.enemyUnits2 - obs.enemyUnits) * 100);
                    theList.Add(new missionList(false, "O", "Destroyed " + (obs.enemyUnits2 - obs.enemyUnits) + " of " + obs.enemyUnits2 + " Patrol Units.", ((obs.enemyUnits2 - obs.enemyUnits) * 100) + " pts.", 0));
                }
                else
                    theList.Add(new missionList(false, "O", "Destroyed " + (obs.enemyUnits2 - obs.enemyUnits) + " of " + obs.enemyUnits2 + " Patrol Units.", "", 0));
            }

            if (obs.defenceUnits2 > 0 && OurContent.missionType.Contains("enemy"))
            {
                if (success)
                {
                    score += ((obs.defenceUnits2 - obs.defenceUnits) * 200);
                    theList.Add(new missionList(false, "O", "Destroyed " + (obs.defenceUnits2 - obs.defenceUnits) + " of " + obs.defenceUnits2 + " Defence Units.", ((obs.defenceUnits2 - obs.defenceUnits) * 200) + " pts.", 0));
                }
                else
                    theList.Add(new missionList(false, "O", "Destroyed " + (obs.defenceUnits2 - obs.defenceUnits) + " of " + obs.defenceUnits2 + " Defence Units.", "", 0));
            }

            if (obs.EheloUnits2 > 0 && OurContent.missionType.Contains("support"))
            {
                if (success)
                {
                    score += ((obs.EheloUnits2 - obs.EheloUnits) * 50);
                    theList.Add(new missionList(false, "O", "Destroyed " + (obs.EheloUnits2 - obs.EheloUnits) + " of " + obs.EheloUnits2 + " Airborne Units.", ((obs.EheloUnits2 - obs.EheloUnits) * 50) + " pts.", 0));
                }
                else
                    theList.Add(new missionList(false, "O", "Destroyed " + (obs.EheloUnits2 - obs.EheloUnits) + " of " + obs.EheloUnits2 + " Airborne Units.", "", 0));
            }

            if (obs.EmechUnits2 > 0 && OurContent.missionType.Contains("support"))
            {
                if (success)
                {
                    score += ((obs.EmechUnits2 - obs.EmechUnits) * 50);
                    theList.Add(new missionList(false, "O", "Destroyed " + (obs.EmechUnits2 - obs.EmechUnits) + " of " + obs.EmechUnits2 + " Mech. Units.", ((obs.EmechUnits2 - obs.EmechUnits) * 50) + " pts.", 0));
                }
                else
                    theList.Add(new missionList(false, "O", "Destroyed " + (obs.EmechUnits2 - obs.EmechUnits) + " of " + obs.EmechUnits2 + " Mech. Units.", "", 0));
            }

            if (obs.enemyTargets2 > 0 && OurContent.missionType.Contains("target"))
            {
                if (success)
                {
                    score += ((obs.enemyTargets2 - obs.enemyTargets) * 150);
                    theList.Add(new missionList(false, "O", "Destroyed " + (obs.enemyTargets2 - obs.enemyTargets) + " of " + obs.enemyTargets2 + " Primary Targets.", ((obs.enemyTargets2 - obs.enemyTargets) * 150) + " pts.", 0));
                }
                else
                    theList.Add(new missionList(false, "O", "Destroyed " + (obs.enemyTargets2 - obs.enemyTargets) + " of " + obs.enemyTargets2 + " Primary Targets.", "", 0));
            }

            if (success)
            {
                // The Bonus Items heading repeats the three bonus tests, so it appears only when
                // at least one bonus row follows.
                if (obs.upgrades > 0 || (obs.friendlyTargets == obs.friendlyTargets2 && obs.friendlyTargets > 1 && OurContent.missionType.Contains("defend")) || (numEnemyHits == 0 && (obs.enemyUnits2 > 0 || obs.defenceUnits2 > 0)))
                {
                    theList.Add(new missionList(true, "T", " ", "", 0));
                    theList.Add(new missionList(true, "T", "Bonus Items", "", 0));
                }

                if (obs.upgrades > 0)
                {
                    score += (obs.upgrades * 150);
                    theList.Add(new missionList(false, "A", " - " + obs.upgrades + " System upgrades.", (obs.upgrades * 150) + " pts.", 0));
                }

                // Adds 500 when a defend mission keeps all of its friendly targets and there were
                // more than one.
                if (obs.friendlyTargets == obs.friendlyTargets2 && obs.friendlyTargets > 1 && OurContent.missionType.Contains("defend"))
                {
                    score += 500;
                    theList.Add(new missionList(false, "A", " - No lost targets. Excellent!", "500 pts.", 0));
                }

                // Adds 500 when numEnemyHits is 0 and there were patrol or defence units.
                if (numEnemyHits == 0 && (obs.enemyUnits2 > 0 || obs.defenceUnits2 > 0))
                {
                    score += 500;
                    theList.Add(new missionList(false, "A", " - No enemy fire. Well Done!", "500 pts.", 0));
                }

                theList.Add(new missionList(true, "T", "Total Mission Score: " + score, "", 0));
                // Copies this mission's figures into profile for the war record. This runs only on
                // success, so a failed mission only increments numFailure.
                profile.friendlyTargets1 = obs.friendlyTargets;
                profile.friendlyTargets2 = obs.friendlyTargets2;
                profile.numUpgrades = obs.upgrades;
                profile.currentProfile.numVictory++;
                profile.score = score;
                // Counts destroyed defence plus destroyed patrol units. Example: 5 defence with 1
                // left and 6 patrol with none left gives 4 + 6 = 10.
                profile.numUnits = obs.defenceUnits2 - obs.defenceUnits + obs.enemyUnits2 - obs.enemyUnits;
                profile.enemyTargets1 = obs.enemyTargets1;
                profile.enemyTargets2 = obs.enemyTargets2;
                profile.secondaryTargets1 = obs.numSecondaryObjectives1;
                profile.secondaryTargets2 = obs.numSecondaryObjectives2;

                try
                {
                    // The completion cue plays only when verbalReports is 0; sound failures are
                    // ignored.
                    if (profile.currentProfile.verbalReports == 0)
                        OurContent.soundBank2.GetCue("missioncomplete").Play();
                }
                catch
                {
                }
            }

            else
                profile.currentProfile.numFailure++;

            StartMenu(3000);
        }

        /// <summary>
        /// Stores the objective labels and counts for the coming mission, clears the run flags and
        /// shows the briefing through reState. Only the array references are kept, so reState reads
        /// whatever they hold when it runs.
        /// </summary>
        public void BeginGame(String[] theText, int[] targets, bool areB)
        {
            Objectives = null;
            ObjectivesNum = null;
            isMissionRunning = false;
            hasMissionBegun = false;
            success = false;
            title = Color.Black;
            Objectives = theText;
            ObjectivesNum = targets;
            // reState copies this into buildings.
            buildings2 = areB;
            reState();
        }

        /// <summary>
        /// Shows the profile's war record. status suppresses progress tags, and stay keeps the
        /// panel open.
        /// </summary>
        public void gameStatus()
        {
            status = true;
            set();
            stay = true;
            wind.Enabled = true;

            String name = "";
            // The gamertag prefixes the heading only when a loaded profile has a gamer; otherwise
            // the heading starts with " War Record!".
            if (profile.profileLoaded && profile.gamer != null && profile.gamer.Gamertag != null)
                name += profile.gamer.Gamertag;

            theList.Add(new missionList(true, "T", name + " War Record!", "", 0));

            if (profile.currentProfile.complete)
                theList.Add(new missionList(false, "A", "Delta Energy Complete!", "", 0));
            else
            {
                theList.Add(new missionList(false, "O", "Current Campaign: " + profile.currentProfile.campaignText, "", 0));
                theList.Add(new missionList(false, "O", "Current Mission: " + profile.currentProfile.missionText, "", 0));
            }
            // A row holding only a newline acts as a blank spacer line.
            theList.Add(new missionList(false, "O", "\n", "", 0));
            theList.Add(new missionList(false, "O", profile.currentProfile.numUnits + " Enemy units destroyed.", "", 0));
            // Destroyed counts are totals minus remaining; for example, 10 targets with 3 left
            // shows "7 of 10".
            theList.Add(new missionList(false, "O", (profile.currentProfile.enemyTargets2 - profile.currentProfile.enemyTargets1) + " of " + profile.currentProfile.enemyTargets2 + " Primary Targets Destroyed.", "", 0));
            theList.Add(new missionList(false, "O", (profile.currentProfile.friendlyTargets2 - profile.currentProfile.friendlyTargets1) + " of " + profile.currentProfile.friendlyTargets2 + " Friendly Targets Destroyed.", "", 0));
            theList.Add(new missionList(false, "O", profile.currentProfile.numTanks + " Tanks Activated.", "", 0));
            theList.Add(new missionList(false, "O", profile.currentProfile.numHelos + " Helicopters Activated.", "", 0));
            theList.Add(new missionList(false, "A", profile.currentProfile.numUpgrades + " System Upgrades.", "", 0));
            theList.Add(new missionList(false, "O", profile.currentProfile.numVictory + " Recorded Mission Victories.", "", 0));
            theList.Add(new missionList(false, "O", profile.currentProfile.numFailure + " Recorded Mission Failures.", "", 0));
            theList.Add(new missionList(false, "O", "\n", "", 0));
            theList.Add(new missionList(true, "T", "Total Game Score: " + profile.currentProfile.score, "", 0));

            StartMenu(3000);
        }


        /// <summary>
        /// Builds the briefing from Objectives and ObjectivesNum. It loads the counts into obs
        /// once, lists primary objectives, then secondary ones for categories named in missionType,
        /// and opens the panel with stay set. Each row's index ties it to a missionTrack row for
        /// later progress tags.
        /// </summary>
        public void reState()
        {
            set();
            stay = true;
            wind.Enabled = true;
            
            buildings = buildings2;
        
            // Counts go into obs only while stated is false; each setter also adds the same amount
            // to its total.
            if (!stated)
            {
                // Slots 0 to 7 map to friendly units, friendly helos, friendly mechs, defence,
                // patrol, enemy helos, enemy mechs and abandoned units.
                obs.friendlyUnits = ObjectivesNum[0];
                obs.FheloUnits = ObjectivesNum[1];
                obs.FmechUnits = ObjectivesNum[2];
                obs.defenceUnits = ObjectivesNum[3];
                obs.enemyUnits = ObjectivesNum[4];
                obs.EheloUnits = ObjectivesNum[5];
                obs.EmechUnits = ObjectivesNum[6];
                obs.numAbandoned = ObjectivesNum[7];
            }

            theList.Add(new missionList(true, "T", "Primary Mission Objectives!", "", 0));

            // Abandoned units are a primary objective unless missionType contains "abandoned";
            // index 9 links the row to its progress tag.
            if (obs.numAbandoned != 0 && !OurContent.missionType.Contains("abandoned"))
            {
                theList.Add(new missionList(false, "O", "Activate " + ObjectivesNum[7] + " " + Objectives[7], "", 9));

                if (!stated)
                    obs.numMissionObjectives += ObjectivesNum[7];
            }

            // Adds named targets (slots 8 to 18) whose label contains "Primary target" or
            // "Friendly target" to enemyTargets and friendlyTargets, unless missionType makes them
            // secondary.
            for (int loop = 0; loop < 19; loop++)
            {
                if (loop > 7 && Objectives[loop].Contains("Primary target") && !OurContent.missionType.Contains("target"))
                {
                    if (!stated)
                        obs.numMissionObjectives += ObjectivesNum[loop];
                    if (!stated)
                        obs.enemyTargets += ObjectivesNum[loop];
                }
                if (loop > 7 && Objectives[loop].Contains("Friendly target") && !OurContent.missionType.Contains("defend"))
                    if (!stated)
                        obs.friendlyTargets += ObjectivesNum[loop];
            }

            // A separate pass lists the Defend rows, so they come before the Destroy rows; only
            // the first line of each label is used.
            for (int loop = 0; loop < 19; loop++)
                if (loop > 7 && Objectives[loop].Contains("Friendly target") && !OurContent.missionType.Contains("defend"))
                {
                    char[] splitter = { '\n' };
                    theList.Add(new missionList(false, "O", "Defend " + ObjectivesNum[loop] + " " + Objectives[loop].Split(splitter)[0], "", 3));
                }

            // Adds Destroy rows for slots that have a label and a non-zero count. Defence and
            // patrol slots 3 and 4 point at rows 1 and 2, airborne and mech slots 5 and 6 at rows
            // 7 and 8, and primary targets at row 4.
            for (int loop = 0; loop < 19; loop++)
            {
                if (Objectives[loop] != "" && ObjectivesNum[loop] != 0)
                {
                    if (loop > 2 && loop < 5 && !OurContent.missionType.Contains("enemy"))
                        theList.Add(new missionList(false, "O", "Destroy " + ObjectivesNum[loop] + " " + Objectives[loop], "", loop - 2));

                    // In this loop, only these support units add to numMissionObjectives; named
                    // targets were counted in the first pass.
                    if (loop > 4 && loop < 7 && !OurContent.missionType.Contains("support"))
                    {
                        theList.Add(new missionList(false, "O", "Destroy " + ObjectivesNum[loop] + " " + Objectives[loop], "", loop + 2));
                        if (!stated)
                            obs.numMissionObjectives += ObjectivesNum[loop];
                    }

                    if (loop > 7 && Objectives[loop].Contains("Primary target") && !OurContent.missionType.Contains("target"))
                    {
                        char[] splitter = { '\n' };
                        theList.Add(new missionList(false, "O", "Destroy " + ObjectivesNum[loop] + " " + Objectives[loop].Split(splitter)[0], "", 4));
                    }
                }
            }

            // Uses the same heading rule as EndGame.
            if (OurContent.missionType.Length > 4)
            {
                theList.Add(new missionList(true, "T", " ", "", 0));
                theList.Add(new missionList(true, "T", "Secondary Objectives!", "", 0));
            }

            // The secondary section repeats the primary passes with inverted missionType checks
            // and type S rows, adding to numSecondaryObjectives instead.
            if (obs.numAbandoned != 0 && OurContent.missionType.Contains("abandoned"))
            {
                theList.Add(new missionList(false, "S", "Activate " + ObjectivesNum[7] + " " + Objectives[7], "", 9));
                if (!stated)
                    obs.numSecondaryObjectives += ObjectivesNum[7];
            }

            for (int loop = 0; loop < 19; loop++)
            {
                if (loop > 7 && Objectives[loop].Contains("Primary target") && OurContent.missionType.Contains("target"))
                {
                    if (!stated)
                        obs.numSecondaryObjectives += ObjectivesNum[loop];
                    if (!stated)
                        obs.enemyTargets += ObjectivesNum[loop];
                }

                if (loop > 7 && Objectives[loop].Contains("Friendly target") && OurContent.missionType.Contains("defend"))
                {
                    if (!stated)
                        obs.numSecondaryObjectives += ObjectivesNum[loop];
                    if (!stated)
                        obs.friendlyTargets += ObjectivesNum[loop];
                }
            }

            for (int loop = 0; loop < 19; loop++)
                if (loop > 7 && Objectives[loop].Contains("Friendly target") && OurContent.missionType.Contains("defend"))
                {
                    char[] splitter = { '\n' };
                    theList.Add(new missionList(false, "S", "Defend " + ObjectivesNum[loop] + " " + Objectives[loop].Split(splitter)[0], "", 3));
                }

            for (int loop = 0; loop < 19; loop++)
            {
                if (Objectives[loop] != "" && ObjectivesNum[loop] != 0)
                {
                    if (loop > 2 && loop < 5 && OurContent.missionType.Contains("enemy"))
                        theList.Add(new missionList(false, "S", "Destroy " + ObjectivesNum[loop] + " " + Objectives[loop], "", loop - 2));

                    if (loop > 4 && loop < 7 && OurContent.missionType.Contains("support"))
                    {
                        theList.Add(new missionList(false, "S", "Destroy " + ObjectivesNum[loop] + " " + Objectives[loop], "", loop + 2));
                        if (!stated)
                            obs.numSecondaryObjectives += ObjectivesNum[loop];
                    }
                    if (loop > 7 && Objectives[loop].Contains("Primary target") && OurContent.missionType.Contains("target"))
                    {
                        char[] splitter = { '\n' };
                        theList.Add(new missionList(false, "S", "Destroy " + ObjectivesNum[loop] + " " + Objectives[loop].Split(splitter)[0], "", 4));
                    }
                }
            }
            
            // From now on, calls only rebuild the rows from the counts already in obs.
            stated = true;
          
            StartMenu(3000);
        }

        /// <summary>
        /// Shows a one-line pop-up heading: known keys map to fixed wording, and any other text is
        /// shown as given. stay remains false, so the panel closes by itself after go.
        /// </summary>
        public void Complete(String targets)
        {
            if (endGame)
                return;
            set();

            if (targets == "Defence")
                theList.Add(new missionList(true, "T", "Defence Units Destroyed.", "", 0));

            else if (targets == "Patrol")
                theList.Add(new missionList(true, "T", "Patrol Units Destroyed.", "", 0));

            else if (targets == "Assigned")
                theList.Add(new missionList(true, "T", "Primary targets Destroyed.", "", 0));

            else if (targets == "Secondary")
                theList.Add(new missionList(true, "T", "Secondary targets Destroyed.", "", 0));

            else if (targets == "Support")
                theList.Add(new missionList(true, "T", "Support targets Destroyed.", "", 0));

            else if (targets == "abandoned")
                theList.Add(new missionList(true, "T", "Abandoned units Destroyed.", "", 0));

            else if (targets == "Defend")
                theList.Add(new missionList(true, "T", "Friendly targets Destroyed.", "", 0));

            else
                theList.Add(new missionList(true, "T", targets, "", 0));

            StartMenu(3000);
        }

        /// <summary>
        /// Shows a pop-up with a warning icon. Text containing "system" or "upgrade"
        /// (case-sensitive) also counts an upgrade for the debrief.
        /// </summary>
        public void Warn(String targets, Texture2D textu)
        {
            if (endGame)
                return;

            warning = textu;

            if (targets != null && targets != "" && (targets.Contains("system") || targets.Contains("upgrade")))
            {
                obs.upgrades++;
            }
            Complete(targets);
        }

        /// <summary>
        /// Resets the panel for a new list. It plays the key click, collapses the panel to zero
        /// height, zeroes the typing progress and row index, stops all four timers, clears
        /// runInterface and stay, and starts an empty theList. Every entry point calls it before
        /// adding rows.
        /// </summary>
        public void set()
        {
            
            menuSound = null;
            try
            {
                menuSound = OurContent.soundBank2.GetCue("menu_change");
            }
            catch
            {
            }
            menuSound.Play();
            openWindow.Y = 0;
            furtherAmount = 0;
            dataLength = 0;
            dataLength2 = 0;
            indexer = 0;
            // Stopping every timer here ends any opening, row growth or pending close left from
            // the previous panel before the new one starts.
            go.Enabled = false;
            up.Enabled = false;
            wind.Enabled = false;
            further.Enabled = false;
            runInterface = false;
            stay = false;
            if (theList!=null && theList.Count > 0)
                theList.Clear();
            
            // Callers add rows after this, and StartMenu then reads theList[0].
            theList = new List<missionList>();
        }

        /// <summary>
        /// Drops the references to the content manager, timers, textures and arrays; textures
        /// loaded through the ContentManager stay owned by it.
        /// </summary>
        public void Dispose()
        {
            Content = null;
            further = null;
            wind = null;
            up = null;
            go = null;
            spriteBatch = null;
            font = null;
            intro = null;
            warning = null;
            objectiveList = null;
            Objectives=null;
            ObjectivesNum = null;
        }

        /// <summary>
        /// Writes the current counters as XML, replacing any earlier record.xml. XmlSerializer
        /// writes the public fields and properties, so a property and its backing field both end up
        /// in the output; missionTrack, which mirrors them, is left out.
        /// </summary>
        public void Save()
        {
            // The folder is DataTest under the content root, relative to the application's base
            // directory; backslashes are turned into '/' in the combined path.
            if (!Directory.Exists(Path.Combine(AppContext.BaseDirectory, (Content.RootDirectory + @"\DataTest").Replace('\\', '/'))))
            {
                Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, (Content.RootDirectory + @"\DataTest").Replace('\\', '/')));
            }

            // FileMode.Create makes the file or truncates an existing one, and the finally block
            // closes the stream even if serialization throws.
            FileStream file = File.Open(Path.Combine(AppContext.BaseDirectory, (Content.RootDirectory + @"\DataTest\record.xml").Replace('\\', '/')), FileMode.Create);
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(missionObjectives));
                serializer.Serialize(file, obs);
            }
            finally
            {
                file.Close();
            }
        }
    }
}
