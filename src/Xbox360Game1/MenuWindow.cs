/*
 * Runs one screen of a gamepad-driven menu. It holds a list of entries, plays a slide-and-fade
 * transition in and out, turns controller edges into selection, option and confirm actions, and
 * draws the whole screen each frame. The caller sets runningState to Starting (or calls WakeUp)
 * and then, every frame, calls Update to advance the transition, ProcessInput to get the window
 * that should be current next, and Draw inside an already begun SpriteBatch. The methods share
 * state through several fields: selectedItem, the errors flash colour that ProcessInput turns red
 * and Draw fades back to white, the theS slide direction, the calc pulse, and the theProblem flag
 * that Draw raises and ProcessInput consumes. The last entry of itemList is treated as the back
 * entry throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xbox360Game1 {
    /// <summary>
    /// Each window is one node in a graph of menus: entries point at other MenuWindow instances
    /// through itemLink, and ProcessInput hands back whichever instance the caller should drive
    /// from then on.
    /// </summary>
    public class MenuWindow {
        /// <summary>
        /// Length of one transition, fixed at 800 ms by the constructor; Update divides elapsed
        /// time by it, so at about 16 ms per frame a transition lasts roughly 50 frames.
        /// </summary>
        System.TimeSpan changeSpan;
        /// <summary>
        /// Current phase of the window. Draw renders nothing while it is Inactive, and Update moves
        /// Starting to Active and Ending to Inactive once changeProgress reaches 1.
        /// </summary>
        WindowState windowState;
        /// <summary>
        /// Ordered entries of this screen. The last one acts as "back": B and Back return its link,
        /// confirming it resets the selection, and Draw shows the B hint under it.
        /// </summary>
        public List<MenuItem> itemList;
        /// <summary>
        /// Index into itemList. ProcessInput clamps it into 0..Count-1 after every move, with no
        /// wrap-around, and resets it to 0 on a Y deletion or when the back entry is confirmed.
        /// </summary>
        public int selectedItem;
        /// <summary>
        /// Fraction of the running transition, from 0 up to 1. It grows only while Starting or
        /// Ending and is reset to 0 rather than carried over, so Active windows always see 0.
        /// </summary>
        double changeProgress;

        /// <summary>
        /// Kept for the whole lifetime because Draw reloads the selected option's picture by name
        /// on every frame, not only at construction.
        /// </summary>
        Microsoft.Xna.Framework.Content.ContentManager Content;

        /// <summary>
        /// spriteFont comes from the caller and draws descriptions, option values and lock
        /// messages; font is loaded here and draws the title and entry names.
        /// </summary>
        Microsoft.Xna.Framework.Graphics.SpriteFont spriteFont;
        Microsoft.Xna.Framework.Graphics.SpriteFont font;
        /// <summary>
        /// Behaviour hangs on substrings of this text: "Saved Profiles", "Main" and "Successfully"
        /// pick the A hint texture, "Saved Games" enables Y deletion, "Mission" enables the lock
        /// checks, "Main Menu" shows the profile name, and a newline splits the title into lines.
        /// </summary>
        public string menuTitle;

        /// <summary>
        /// If this is null, Draw stops right after computing the transition, so nothing but the
        /// pulse update happens for the window.
        /// </summary>
        Microsoft.Xna.Framework.Graphics.Texture2D backgroundImage;
        /// <summary>
        /// menuImage is stretched into every panel (list box, description box, picture frame,
        /// campaign box); menuSelect is the row bar and the selection glow; arrow marks further
        /// options to the left or right.
        /// </summary>
        Microsoft.Xna.Framework.Graphics.Texture2D menuImage;
        Microsoft.Xna.Framework.Graphics.Texture2D menuSelect;
        Microsoft.Xna.Framework.Graphics.Texture2D arrow;

        /// <summary>
        /// Hint textures drawn under the list; they are only loaded when the title is non-empty and
        /// otherwise stay null.
        /// </summary>
        Microsoft.Xna.Framework.Graphics.Texture2D buttonA;
        Microsoft.Xna.Framework.Graphics.Texture2D buttonY;
        Microsoft.Xna.Framework.Graphics.Texture2D buttonB;

        /// <summary>
        /// Read through an entry's itemLink: entries whose target window is dead are drawn grey,
        /// rejected on confirm, and do not pulse.
        /// </summary>
        public bool dead; //true for unavailable entries
        /// <summary>
        /// Set on the target window by ProcessInput just before it is returned; this class only
        /// writes it.
        /// </summary>
        public MenuWindow previousLink = null; //link to the one before

        /// <summary>
        /// numStrings is a shared scratch buffer that Draw refills for title lines, wrapped
        /// description lines, campaign text and entry text, so each use overwrites the last; ourTex
        /// holds the picture of the selected option for the current frame only.
        /// </summary>
        int numLines = 0; //for centering and word wrapping
        string[] numStrings = null;
        Microsoft.Xna.Framework.Graphics.Texture2D ourTex = null;
        /// <summary>
        /// Newline separator used by every Split in Draw except the description wrap, which also
        /// splits on spaces.
        /// </summary>
        char[] numChars = { '\n' };

        /// <summary>
        /// Left-stick deflection accumulated per ProcessInput call at 2.5 units per full tilt.
        /// Going past ±10 counts as a D-pad press and then wraps to the opposite bound. Example:
        /// stick held fully down gives -2.5 per call, so the fifth call reaches -12.5 and steps
        /// down; posy wraps to 10 and needs nine more calls (10 - 22.5) before the next step.
        /// </summary>
        float posx = 0f;
        float posy = 0f;

        /// <summary>
        /// Slide direction for transitions: when true Draw shifts the list right by the remaining
        /// offset, when false it shifts it left. Example: Starting with ease 0 puts x1 at 330 + 800
        /// = 1130 when true and at -470 when false.
        /// </summary>
        bool theS = true;
        /// <summary>
        /// Smoothed copy of the selected index, clamped to 0..7 and eased 15% per frame, which
        /// moves the highlight, the description panel and the picture smoothly instead of letting
        /// them jump.
        /// </summary>
        float theOffset = 0f;

        /// <summary>
        /// Triangle-wave pulse advanced once per Draw: theCount steps by counterSign and the sign
        /// flips once it passes 15 or drops below 1, so the count runs 0, 1 ... 16, 15 ... 0 and
        /// around again.
        /// </summary>
        int theCount = 0;
        int counterSign = 1;

        /// <summary>
        /// Pulse amount theCount/50, so 0 to 0.32, which grows the selected text, the hints and the
        /// arrows. It is 0 while the selected target is dead, and it is assigned partway through
        /// Draw, so draws earlier in the frame use the previous frame's value.
        /// </summary>
        float calc = 0f;

        /// <summary>
        /// Colour multiplier for feedback: ProcessInput sets it to red on a rejected action and
        /// Draw lerps it 10% per frame back to white. Example: from (1,0,0), green is 0.1 after one
        /// frame and about 0.65 after ten (1 - 0.9^10).
        /// </summary>
        Microsoft.Xna.Framework.Vector3 errors = new Microsoft.Xna.Framework.Vector3(1f, 1f, 1f);

        /// <summary>
        /// Lock message for mission entries, cleared and rebuilt each Draw; when it is non-empty
        /// the A hint is swapped for the Y hint.
        /// </summary>
        string theMessage = "";

        /// <summary>
        /// Raised by Draw when the list is empty or drawing throws; the next ProcessInput clears it
        /// and returns profile.menuMain.
        /// </summary>
        bool theProblem = false;


        /// <summary>
        /// Loads the textures and font through the given ContentManager right away, so the content
        /// must exist when the window is built. The window starts Inactive, with selection 0 and no
        /// transition in progress.
        /// </summary>
        public MenuWindow(Microsoft.Xna.Framework.Graphics.SpriteFont spriteFont, string menuTitle, Microsoft.Xna.Framework.Graphics.Texture2D backgroundImage, Microsoft.Xna.Framework.Content.ContentManager Cont) {

            Content = Cont;

            itemList = new List<MenuItem>();
            // 800 ms is the same span for starting and ending; changing it changes both.
            changeSpan = System.TimeSpan.FromMilliseconds(800.0);
            selectedItem = 0;
            changeProgress = 0.0;
            windowState = WindowState.Inactive;

            this.spriteFont = spriteFont;
            this.menuTitle = menuTitle;
            this.backgroundImage = backgroundImage;

            menuImage = Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures\\intro2");
            menuSelect = Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures\\intro");
            arrow = Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures\\cursor_arrow");

            // The A hint texture depends on the title, tested in this order: "Saved Profiles",
            // then "Main" or "Successfully", otherwise the default; B always uses the default
            // texture and Y has its own.
            if(menuTitle != null && menuTitle != "") {
                if(menuTitle.Contains("Saved Profiles")) {
                    buttonA = Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures\\commandY3");
                }  else if(menuTitle.Contains("Main") || menuTitle.Contains("Successfully")) {
                    buttonA = Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures\\commandY5");
                } else {
                    buttonA = Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures\\commandY4");
                }
                buttonB = Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures\\commandY4");
                buttonY = Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures\\commandY6");
            }

            font = Content.Load<Microsoft.Xna.Framework.Graphics.SpriteFont>("Font\\Texture");
            // ContentManager returns a single cached instance per asset name, so this negative
            // spacing also applies to any other user of this font loaded through the same manager.
            font.Spacing = -9.5f;
        }

        /*MENU ITEM: just a container for the actual entries and its properties */
        public struct MenuItem {
            /// <summary>
            /// MenuItem is a value type, so code that changes a copy taken from itemList must write
            /// it back, as ProcessInput does with RemoveAt and Insert. itemSelectionIndex indexes
            /// itemSelection, itemTexture and itemDescription in parallel, so those arrays need
            /// matching lengths; itemLink must be non-null for Draw, which reads itemLink.dead on
            /// every visible row.
            /// </summary>
            public string itemText;
            public string[] itemSelection;
            public int itemSelectionIndex;
            public MenuWindow itemLink;
            public string[] itemTexture;
            public string itemCampaign;
            public string[] itemDescription;

            /// <summary>
            /// Positional constructor; note that defa comes before the textures here, while in the
            /// AddMenuItem overloads it is the last argument.
            /// </summary>
            public MenuItem(string itemText, MenuWindow itemLink, string[] select, int defa, string[] ourTextures, string campaign, string[] description) {
                this.itemText = itemText;
                this.itemSelection = select;
                this.itemTexture = ourTextures;
                this.itemSelectionIndex = defa;
                this.itemLink = itemLink;
                this.itemCampaign = campaign;
                this.itemDescription = description;
            }
        }

        //Overloading adding menu items
        public void AddMenuItem(string itemText, MenuWindow itemLink) {
            // Plain entry with no options, picture, campaign or description, so left and right do
            // nothing on it and Draw shows only its name.
            MenuItem itemToAdd = new MenuItem(itemText, itemLink, null, 0, null, null, null);
            itemList.Add(itemToAdd);
        }

        public void AddMenuItem(string itemText, MenuWindow itemLink, string[] select, int defa) {
            // Entry with a list of options starting at index defa. No range check is done, so defa
            // must be a valid index into select or Draw's lookups throw.
            MenuItem itemToAdd = new MenuItem(itemText, itemLink, select, defa, null, null, null);
            itemList.Add(itemToAdd);
        }

        public void AddMenuItem(string itemText, MenuWindow itemLink, string[] select, string[] tex, int defa) {
            // tex gives one texture name per option, matched by index; individual names may be
            // null, and Draw then shows no picture for that option.
            MenuItem itemToAdd = new MenuItem(itemText, itemLink, select, defa, tex, null, null);
            itemList.Add(itemToAdd);
        }

        public void AddMenuItem(string itemText, MenuWindow itemLink, string[] select, string[] tex, string campaign, string[] description, int defa) {
            // Full entry: campaign text appears in a box under the list, and the description for
            // the current option is word-wrapped beside it.
            MenuItem itemToAdd = new MenuItem(itemText, itemLink, select, defa, tex, campaign, description);
            itemList.Add(itemToAdd);
        }

        /// <summary>
        /// Writes the field directly, skipping the runningState setter, so theS and the back-entry
        /// selection reset are not applied here.
        /// </summary>
        public void WakeUp() {
            windowState = WindowState.Starting; //make this window start up
        }


        /// <summary>
        /// Getter returns the phase as is; the setter also prepares the slide direction and
        /// selection for the new phase.
        /// </summary>
        public WindowState runningState {
            get {
                return windowState;
            }
            set {
                // Starting slides in from the right and, if the selection was left on the back
                // entry, moves it to the top. Example: with 4 entries and selectedItem 3 it
                // becomes 0; with an empty list, Count - 1 is -1 and nothing changes.
                if(value == WindowState.Starting) { //prepare for start up
                    theS = true;
                    if(itemList != null) {
                        if(selectedItem == itemList.Count - 1)
                            selectedItem = 0;
                    }
                }
                // Ending slides out to the left by default; ProcessInput overwrites theS right
                // after setting Ending whenever it leaves.
                if(value == WindowState.Ending) { //shut down
                    theS = false;
                }

                windowState = value;
            }
        }

        /// <summary>
        /// The argument must be in milliseconds, because it is divided by
        /// changeSpan.TotalMilliseconds. Example: a 16 ms frame adds 0.02, so 50 calls finish a
        /// transition.
        /// </summary>
        public void Update(double timePassedSinceLastFrame) {
            if(windowState == WindowState.Starting || windowState == WindowState.Ending)  //update transition
                changeProgress += timePassedSinceLastFrame / changeSpan.TotalMilliseconds;

            // The phase changes in the same call that crosses 1, and progress restarts at 0, so
            // Draw's Active branch sees ease 0.
            if(changeProgress >= 1.0) { //animate until over
                changeProgress = 0.0;

                if(windowState == WindowState.Starting)
                    windowState = WindowState.Active;
                else if(windowState == WindowState.Ending)
                    windowState = WindowState.Inactive;
            }
        }
        /*PROCESS INPUT: Handling UP,DOWN, A, B, and when the user selects the menu */
        public MenuWindow ProcessInput(Microsoft.Xna.Framework.Input.GamePadState lastGamePadState,
                        Microsoft.Xna.Framework.Input.GamePadState currentGamePadState) {

            // Returns the window the caller should drive next, with this meaning stay. Buttons
            // count only on the frame they go from Released to Pressed, so the caller must pass
            // the previous frame's state and holding a button does not repeat. Any exception
            // inside returns profile.menuMain.
            try {
                // Covers a window with no entries and one whose last Draw failed; the flag is
                // cleared so the next call starts fresh.
                if(itemList == null || itemList.Count == 0 || theProblem) {
                    theProblem = false;
                    return profile.menuMain;
                }

                // While the selected entry has no link, all input is ignored and this window stays
                // current.
                if(itemList[selectedItem].itemLink == null) return this;

                // The length check uses both sticks, but only the left stick's X and Y are
                // accumulated.
                if((currentGamePadState.ThumbSticks.Left.Length() > 0.1f) || (currentGamePadState.ThumbSticks.Right.Length() > 0.1f)) {
                    posx += currentGamePadState.ThumbSticks.Left.X * 2.5f;
                    posy += currentGamePadState.ThumbSticks.Left.Y * 2.5f;
                }

                // Down and up are both applied before clamping, so pressing them in the same frame
                // cancels out.
                if((lastGamePadState.DPad.Down == Microsoft.Xna.Framework.Input.ButtonState.Released && currentGamePadState.DPad.Down == Microsoft.Xna.Framework.Input.ButtonState.Pressed) || posy < -10f) {
                    selectedItem++;
                    try {
                        // Sound is best effort: a missing bank or cue is swallowed so input
                        // handling continues.
                        OurContent.soundBank2.GetCue("menu_change").Play();
                    } catch { }
                }
                if((lastGamePadState.DPad.Up == Microsoft.Xna.Framework.Input.ButtonState.Released && currentGamePadState.DPad.Up == Microsoft.Xna.Framework.Input.ButtonState.Pressed) || posy > 10f) {
                    selectedItem--;
                    try {
                        OurContent.soundBank2.GetCue("menu_change").Play();
                    } catch { }
                }



                // Clamp instead of wrap. Example: with 5 entries at index 4, a down press gives 5,
                // which is put back to 4.
                if(selectedItem >= itemList.Count) selectedItem = itemList.Count - 1;
                if(selectedItem < 0) selectedItem = 0;

                // Copy of the selected struct; an option change is edited on this copy and then
                // written back at the same index.
                MenuItem itemToAdd = itemList[selectedItem];

                // Left lowers the option index and stops at 0, so the write-back and sound only
                // happen when the value really changes.
                if((lastGamePadState.DPad.Left == Microsoft.Xna.Framework.Input.ButtonState.Released && currentGamePadState.DPad.Left == Microsoft.Xna.Framework.Input.ButtonState.Pressed) || posx < -10f) { //change stat set up
                    if(itemToAdd.itemSelection != null) { //changes setting
                        if(itemToAdd.itemSelectionIndex > 0) {
                            itemToAdd.itemSelectionIndex--;

                            itemList.RemoveAt(selectedItem);
                            itemList.Insert(selectedItem, itemToAdd);
                            try {
                                OurContent.soundBank2.GetCue("menu_change").Play();
                            } catch { }
                        }
                    }
                }
                // Right raises the index up to itemSelection.Length - 1. Example: with 3 options
                // at index 2, nothing happens.
                if((lastGamePadState.DPad.Right == Microsoft.Xna.Framework.Input.ButtonState.Released && currentGamePadState.DPad.Right == Microsoft.Xna.Framework.Input.ButtonState.Pressed) || posx > 10f) {
                    if(itemToAdd.itemSelection != null) {
                        if(itemToAdd.itemSelectionIndex < itemToAdd.itemSelection.Length - 1) {
                            itemToAdd.itemSelectionIndex++;
                            itemList.RemoveAt(selectedItem);
                            itemList.Insert(selectedItem, itemToAdd);
                            try {
                                OurContent.soundBank2.GetCue("menu_change").Play();
                            } catch { }
                        }
                    }
                }

                // The stick accumulators wrap only after both axes were tested, so each threshold
                // crossing triggers exactly one step and the next needs a full 20-unit swing.
                if(posx < -10f) posx = 10f;
                if(posx > 10f) posx = -10f;
                if(posy < -10f) posy = 10f;
                if(posy > 10f) posy = -10f;

                // Y on a "Saved Games" title asks to delete the selected save: the back entry and
                // "<empty>" slots are skipped, the request is stored on profile and shown through
                // profile.msg(), and this window stays current unless another button also fires
                // this frame.
                if(lastGamePadState.Buttons.Y == Microsoft.Xna.Framework.Input.ButtonState.Released && currentGamePadState.Buttons.Y == Microsoft.Xna.Framework.Input.ButtonState.Pressed) {
                    if(menuTitle.Contains("Saved Games") && selectedItem < itemList.Count - 1) {
                        if(itemList[selectedItem].itemText != "<empty>") {
                            profile.delete = itemList[selectedItem].itemText;
                            profile.obj = "Delete";
                            profile.warning = "Are you sure you want to delete the profile: '" + itemList[selectedItem].itemText + "'";
                            string[] buttons = { "Yes", "No" };
                            profile.buttons = buttons;
                            selectedItem = 0;
                            profile.msg();
                        }
                    }
                }

                // B or Back leaves through the back entry's link. theS is set after the Ending
                // setter, so this exit slides right; with no back link the press is ignored.
                if((lastGamePadState.Buttons.B == Microsoft.Xna.Framework.Input.ButtonState.Released && currentGamePadState.Buttons.B == Microsoft.Xna.Framework.Input.ButtonState.Pressed)
                    || (lastGamePadState.Buttons.Back == Microsoft.Xna.Framework.Input.ButtonState.Released && currentGamePadState.Buttons.Back == Microsoft.Xna.Framework.Input.ButtonState.Pressed)) {

                    if(itemList[itemList.Count - 1].itemLink != null) {

                        runningState = WindowState.Ending;
                        try {
                            OurContent.soundBank2.GetCue("menu_select").Play();
                        } catch { }
                        theS = true;
                        return itemList[itemList.Count - 1].itemLink;
                    } else
                        return this;
                }

                // A or clicking either stick confirms the selected entry; each failed check below
                // plays "fail", flashes errors red and keeps this window.
                if((lastGamePadState.Buttons.A == Microsoft.Xna.Framework.Input.ButtonState.Released && currentGamePadState.Buttons.A == Microsoft.Xna.Framework.Input.ButtonState.Pressed)
                    || (lastGamePadState.Buttons.LeftStick == Microsoft.Xna.Framework.Input.ButtonState.Released && currentGamePadState.Buttons.LeftStick == Microsoft.Xna.Framework.Input.ButtonState.Pressed)
                    || (lastGamePadState.Buttons.RightStick == Microsoft.Xna.Framework.Input.ButtonState.Released && currentGamePadState.Buttons.RightStick == Microsoft.Xna.Framework.Input.ButtonState.Pressed)) {

                    // Trial lock for mission screens, keyed as entry * 10 + option. Example: entry
                    // 0 option 2 gives 2 and passes, entry 0 option 3 gives 3 and is blocked,
                    // entry 1 option 0 gives 10 and is blocked; the back entry is exempt.
                    if(selectedItem != itemList.Count - 1 && menuTitle.Contains("Mission")) {
                        if((selectedItem * 10 + itemList[selectedItem].itemSelectionIndex) > 2 && Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode) {
                            try {
                                OurContent.soundBank2.GetCue("fail").Play();
                            } catch { }
                            errors = Microsoft.Xna.Framework.Color.Red.ToVector3();
                            return this;
                        }
                    }
                    // Entries shown as "<empty>" and entries whose target is dead cannot be
                    // opened; itemLink is non-null here because of the earlier check.
                    if(itemList[selectedItem].itemText.Contains("<empty>") || itemList[selectedItem].itemLink.dead) {
                        try {
                            OurContent.soundBank2.GetCue("fail").Play();
                        } catch { }
                        errors = Microsoft.Xna.Framework.Color.Red.ToVector3();
                        return this;
                    }

                    // Proceeds only with a link and one of: a title without "Mission", the back
                    // entry, or a description for the current option that lacks "version". So on
                    // mission screens an entry without descriptions is always rejected.
                    if(itemList[selectedItem].itemLink != null && (!menuTitle.Contains("Mission") || selectedItem == itemList.Count - 1 || (itemList[selectedItem].itemDescription != null && !itemList[selectedItem].itemDescription[itemList[selectedItem].itemSelectionIndex].Contains("version")))) {

                        // Progress lock against the profile. Example: with campaign 1 and
                        // mission[1] = 3, entry 0 accepts any option, entry 1 accepts options 0 to
                        // 2, and entry 2 or later is blocked.
                        if(menuTitle.Contains("Mission") && selectedItem < itemList.Count - 1 && (selectedItem > profile.currentProfile.campaign || (selectedItem == profile.currentProfile.campaign && itemList[selectedItem].itemSelectionIndex >= profile.currentProfile.mission[profile.currentProfile.campaign]))) {
                            try {
                                OurContent.soundBank2.GetCue("fail").Play();
                            } catch { }
                            errors = Microsoft.Xna.Framework.Color.Red.ToVector3();
                            return this;
                        }

                        // From here the move is accepted: this window starts its Ending transition
                        // while the returned window is expected to be started by the caller.
                        runningState = WindowState.Ending;
                        try {
                            OurContent.soundBank2.GetCue("menu_select").Play();
                        } catch { }


                        // Confirming the back entry behaves like B, but also resets the selection
                        // so the screen reopens at the top.
                        if(selectedItem == itemList.Count - 1) { //back
                            selectedItem = 0;
                            theS = true;
                            return itemList[itemList.Count - 1].itemLink;
                        } else {
                            // The target learns where it came from through previousLink before
                            // being returned.
                            itemList[selectedItem].itemLink.previousLink = this;
                            // Overrides the false the Ending setter just stored. It is false
                            // (slide left) only when the target is not the back link and has a
                            // non-empty list; targets with no entries, such as message screens,
                            // and the back target give true (slide right).
                            theS = itemList[itemList.Count - 1].itemLink != itemList[selectedItem].itemLink && itemList[selectedItem].itemLink.itemList != null ? itemList[selectedItem].itemLink.itemList.Count == 0 : true;
                            return itemList[selectedItem].itemLink;
                        }
                    } else {
                        // Reached when there is no link, or when a non-back mission entry has no
                        // usable description.
                        try {
                            OurContent.soundBank2.GetCue("fail").Play();
                        } catch { }
                        errors = Microsoft.Xna.Framework.Color.Red.ToVector3();
                        return this;
                    }

                } else
                    return this;
            } catch {
                // Any failure while reading the list or profile falls back to the main menu rather
                // than stopping the game.
                return profile.menuMain;
            }
        }

        public void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch) {

            // Draws the current frame into the caller's SpriteBatch. It ends and restarts that
            // batch several times to switch blend states, so it must be called between Begin and
            // End and leaves a batch begun. Any exception restarts the batch and raises
            // theProblem.
            try {
                // The pulse advances on every call, even while Inactive, so it keeps its phase
                // between visits.
                theCount += counterSign;
                if(theCount > 15 || theCount < 1) { //reverse the pulse direction at the bounds
                    counterSign *= -1;
                }


                // Inactive windows draw nothing, so a caller can call Draw on several windows each
                // frame.
                if(windowState == WindowState.Inactive) return;

                // SmoothStep turns the linear progress into an ease-in/ease-out curve; for
                // example, progress 0.25 gives about 0.156.
                float ease = Microsoft.Xna.Framework.MathHelper.SmoothStep(0f, 1f, (float)changeProgress);

                // x and y start at 200: y is the top of the list and grows per row, and x stays
                // fixed as the reference for the option text; x1 is the horizontal anchor of the
                // list column.
                int x = 200, y = x;
                float x1 = 330;

                float alpha;

                Microsoft.Xna.Framework.Color tint;

                // bg scales rows: (int)(35 * 1.2) = 42 px per row and (int)(36 * 1.2) = 43 px in
                // the box and hint maths; smaller narrows the panels.
                float bg = 1.2f;
                float smaller = 0.9f;

                float alphaC;
                // Starting slides in from 800 px away and fades alpha 0 to 0.75 while the tint
                // moves from blue-ish to white; Ending does the reverse toward a green-ish tint.
                // Example: Starting with ease 0.5 and theS true puts x1 at 730 with alpha 0.375.
                // Active keeps alpha at 0.75 because progress is 0.
                switch(windowState) {
                    case WindowState.Starting:
                        if(!theS) x1 -= 800f * (1f - ease); else x1 += 800f * (1f - ease);
                        alpha = ease;
                        alpha *= 0.75f;

                        alphaC = 1f;
                        tint = new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(0.6f + (ease * 0.4f), 0.6f + (ease * 0.4f), 1f, alpha));
                        break;
                    case WindowState.Ending:

                        if(!theS) x1 -= 800f * ease; else x1 += 800f * ease;
                        alpha = 1f - ease;
                        alpha *= 0.75f;

                        alphaC = 1f;
                        tint = new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(1f - (ease * 0.4f), 1f, 1f - (ease * 0.4f), alpha));
                        break;
                    case WindowState.Active:
                    default:
                        alpha = 1f - ease;
                        alpha *= 0.75f;

                        alphaC = 1f;
                        tint = new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(1f, 1f, 1f, alpha));
                        break;

                }

                // An empty list is flagged here so that ProcessInput leaves the screen.
                if(itemList == null || itemList.Count == 0) {
                    theProblem = true;
                    return;
                }


                ourTex = null;

                // Fades the red feedback back to white by 10% per frame.
                errors = Microsoft.Xna.Framework.Vector3.Lerp(errors, Microsoft.Xna.Framework.Vector3.One, 0.1f);

                // The picture follows the current option. Repeated loads of the same name return
                // ContentManager's cached texture, so this per-frame load costs little after the
                // first.
                if(itemList[selectedItem].itemTexture != null && itemList[selectedItem].itemTexture[itemList[selectedItem].itemSelectionIndex] != null) {
                    ourTex = Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures\\" + itemList[selectedItem].itemTexture[itemList[selectedItem].itemSelectionIndex]);
                } else
                    ourTex = null;
                

                // Selections beyond 7 pin the highlight to row 7 while the list scrolls instead.
                // Example: moving from 0 to 3 gives 0.45, then about 0.83, approaching 3.
                theOffset = Microsoft.Xna.Framework.MathHelper.Lerp(theOffset, Microsoft.Xna.Framework.MathHelper.Clamp((float)selectedItem, 0f, 7f), 0.15f);
                // Anchor for the picture and description panels, 250 px left of the list and 42 px
                // lower per offset unit, so the panels follow the highlight.
                Microsoft.Xna.Framework.Vector2 backLoc = new Microsoft.Xna.Framework.Vector2(x1 - 250f, y + bg * 35f * theOffset - 10f);


                
                // White at the current alpha; the title multiplies it by alpha again because it is
                // drawn under AlphaBlend, which expects premultiplied colours.
                Microsoft.Xna.Framework.Color midTint = new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.White.ToVector3(), alpha));

                //draw background
                if(backgroundImage != null)
                    spriteBatch.Draw(backgroundImage, new Microsoft.Xna.Framework.Vector2(), null, tint * 1.25f, 0, Microsoft.Xna.Framework.Vector2.Zero, 1f,
                        Microsoft.Xna.Framework.Graphics.SpriteEffects.None, alphaC);
                else
                    return;

                // The profile line is centred on x1 + 182: drawn at scale 1.5, half its width is
                // 0.75 times the measured width. "Guest" is shown when the profile has no file
                // name.
                if(menuTitle.Contains("Main Menu")) {
                    if(profile.currentProfile.filename != null && profile.currentProfile.filename != "") spriteBatch.DrawString(font, "Current Profile: " + profile.currentProfile.filename, new Microsoft.Xna.Framework.Vector2(x1 + 182f - 0.75f * font.MeasureString("Current Profile: " + profile.currentProfile.filename).X, y - 130f), new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.White.ToVector3(), alpha)), 0f, Microsoft.Xna.Framework.Vector2.Zero, new Microsoft.Xna.Framework.Vector2(1.5f, 1.5f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 1f);
                    else spriteBatch.DrawString(font, "Current Profile: Guest", new Microsoft.Xna.Framework.Vector2(x1 + 182f - 0.75f * font.MeasureString("Current Profile: Guest").X, y - 130f), new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.White.ToVector3(), alpha)), 0f, Microsoft.Xna.Framework.Vector2.Zero, new Microsoft.Xna.Framework.Vector2(1.5f, 1.5f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 1f);
                }

                // A single entry with empty text marks a message screen: only the background and
                // the title lines are drawn, and only when the title contains a newline.
                if(itemList.Count == 1 && itemList[0].itemText == "") {
                    if(menuTitle.Contains("\n")) {
                        spriteBatch.End();
                        spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.BlendState.AlphaBlend);
                        // Each title line is centred on x1 + 180, since at scale 2 half the width
                        // equals the measured width, and lines are 29 px apart starting at y - 73.
                        numStrings = menuTitle.Split(numChars);

                        for(int i = 0; i < numStrings.Length; i++)
                            spriteBatch.DrawString(font, numStrings[i], new Microsoft.Xna.Framework.Vector2(x1 + 180f - 1f * font.MeasureString(numStrings[i]).X, 29 * (i) + y - 73f), new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(midTint.ToVector3() * alpha, alpha)), 0f, Microsoft.Xna.Framework.Vector2.Zero, new Microsoft.Xna.Framework.Vector2(2f, 2f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 1f);

                        // Returns to NonPremultiplied so the remaining draws use the same blend
                        // state as the rest of Draw.
                        spriteBatch.End();
                        spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.BlendState.NonPremultiplied);
                    }


                    return;
                }

                //Draw inner items (text, selection items, ...)
                if(itemList[selectedItem].itemDescription != null) {

                    // Greedy word wrap of the current option's description: both newlines and
                    // spaces split words, so authored line breaks only separate words.
                    char[] numCharsTwo = {'\n',' ' };
                    string workingString = "", newString = "";
                    string[] fullString = itemList[selectedItem].itemDescription[itemList[selectedItem].itemSelectionIndex].Split(numCharsTwo);
                    // One slot per word bounds the line count, since every line holds at least one
                    // word.
                    numStrings = new string[fullString.Length];
                    numLines = 0;

                    // The first word always opens the first line, even if it is wider than the
                    // limit.
                    workingString = fullString[0] + " ";

                    for(int i = 1; i < fullString.Length; i++) {
                        // A word joins the line while both widths at scale 1.4 sum below 210,
                        // which is below 150 unscaled. Example: a 100 px line plus a 40 px word
                        // fits (196), but plus a 60 px word it does not (224).
                        if(i < fullString.Length && 1.4f * spriteFont.MeasureString(workingString).X + 1.4f * spriteFont.MeasureString(fullString[i] + " ").X < 210)
                            workingString += fullString[i] + " ";
                        else {
                            numStrings[numLines] = workingString;
                            workingString = fullString[i] + " ";
                            numLines++;
                        }
                    }
                    // Flushes the line still being built, so numLines counts it.
                    numStrings[numLines] = workingString;
                    numLines++;

                    // The panel stretches 0.0475 per line vertically and rises about 2 px per line
                    // to keep the text framed.
                    spriteBatch.Draw(menuImage, backLoc + new Microsoft.Xna.Framework.Vector2(650, 27 - 1.995f * numLines), null, new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(1f, 1f, 1f, alpha * 1.2f)), 0,
                    new Microsoft.Xna.Framework.Vector2(0, 0), new Microsoft.Xna.Framework.Vector2(0.2f*smaller, 0.0475f*(float)numLines), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, alphaC);
                    // Each line is drawn twice, 1 px apart at two depths, giving a drop shadow;
                    // 0.7 times the width is half of the 1.4-scaled width, so lines centre on
                    // backLoc.x + 768.
                    for(int i = 0; i < numLines; i++) {
                        spriteBatch.DrawString(spriteFont, numStrings[i], backLoc + new Microsoft.Xna.Framework.Vector2(768f - 0.7f * spriteFont.MeasureString(numStrings[i]).X, 31f + 29 * i), new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.White.ToVector3(), alpha * 1f)), 0f, Microsoft.Xna.Framework.Vector2.Zero, 1.4f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.5f);
                        spriteBatch.DrawString(spriteFont, numStrings[i], backLoc + new Microsoft.Xna.Framework.Vector2(767f - 0.7f * spriteFont.MeasureString(numStrings[i]).X, 30f + 29 * i), new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.White.ToVector3(), alpha * 1f)), 0f, Microsoft.Xna.Framework.Vector2.Zero, 1.4f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 1f);
                    }
                }

                // The lock message is only rebuilt when a picture exists, so without one it stays
                // empty and the A hint is used.
                theMessage = "";
                if(ourTex != null) {
                    // The picture frame is tinted by errors, so a rejected confirm flashes it red.
                    spriteBatch.Draw(menuImage, backLoc + new Microsoft.Xna.Framework.Vector2(-18f, 17), null, new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(errors, alpha * 0.75f)), 0,
                        new Microsoft.Xna.Framework.Vector2(0f, 0f), new Microsoft.Xna.Framework.Vector2(0.18f, 0.25f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, alphaC);
                    spriteBatch.Draw(ourTex, backLoc + new Microsoft.Xna.Framework.Vector2(-7f, 33), null, new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.White.ToVector3(), alpha)), 0,
                    new Microsoft.Xna.Framework.Vector2(0, 0), new Microsoft.Xna.Framework.Vector2(1.02f, 0.96f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, alphaC);

                    // The negation of the confirm checks: it matches when the trial key is above 2
                    // in trial mode, or the entry is past the profile's campaign, or the option
                    // has reached its mission count.
                    if(menuTitle.Contains("Mission") && selectedItem < itemList.Count - 1 && !(selectedItem <= profile.currentProfile.campaign && (selectedItem * 10 + itemList[selectedItem].itemSelectionIndex <= 2 || !Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode) && (selectedItem != profile.currentProfile.campaign || itemList[selectedItem].itemSelectionIndex < profile.currentProfile.mission[profile.currentProfile.campaign]))) {

                        // The trial reason takes precedence, then an earlier or current campaign
                        // asks for the previous mission, and a later campaign asks for the
                        // previous campaign.
                        if(selectedItem * 10 + itemList[selectedItem].itemSelectionIndex > 2 && Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode) {
                            theMessage = "Purchase full game\n         to play.";
                        } else if(selectedItem <= profile.currentProfile.campaign) {
                            theMessage = "Complete previous\n      Mission first.";
                        } else {
                            theMessage = "Complete previous\n    Campaign first.";
                        }

                        // Dark blue shadow first, then the errors-tinted text 2 px higher, both
                        // growing and shifting with the pulse.
                        spriteBatch.DrawString(spriteFont, theMessage, backLoc + new Microsoft.Xna.Framework.Vector2(2f-calc*15f, 80f-5*calc), new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.DarkBlue.ToVector3(), alpha * 2f)), 0f, Microsoft.Xna.Framework.Vector2.Zero, 1.2f+calc*0.25f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 1f);
                        spriteBatch.DrawString(spriteFont, theMessage, backLoc + new Microsoft.Xna.Framework.Vector2(0f - calc*15f, 78f-5*calc), new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(errors, alpha * 3f)), 0f, Microsoft.Xna.Framework.Vector2.Zero, 1.2f+calc*0.25f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 1f);

                    }
                }
                
                // Hint row under the list at y + min(Count, 8) * 43 + 36. Example: 5 entries give
                // 200 + 215 + 36 = 451. A campaign text longer than one character pushes it 152 px
                // lower with a 54 px margin instead of 36. The back entry shows B, except on a
                // title exactly equal to "Main Menu".
                if(selectedItem == itemList.Count - 1 && menuTitle != "Main Menu") {
                    if(itemList[selectedItem].itemCampaign == null || itemList[selectedItem].itemCampaign == "" || itemList[selectedItem].itemCampaign.Length <= 1)
                        spriteBatch.Draw(buttonB, new Microsoft.Xna.Framework.Vector2((x1) + (54f) - calc * 35f, y + (int)Microsoft.Xna.Framework.MathHelper.Clamp((float)itemList.Count, 0f, 8f) * ((int)(36f * bg)) + ((30f * bg)) - calc * 35f / 5.6f), null, new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.White.ToVector3(), alpha)), 0,
                        Microsoft.Xna.Framework.Vector2.Zero, new Microsoft.Xna.Framework.Vector2(0.4f + 0.1f * calc, 0.4f + 0.15f * calc), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.1f);
                    else
                        spriteBatch.Draw(buttonB, new Microsoft.Xna.Framework.Vector2((x1) + (54f) - calc * 35f, (152) + y + (int)Microsoft.Xna.Framework.MathHelper.Clamp((float)itemList.Count, 0f, 8f) * ((int)(36f * bg)) + ((45f * bg)) - calc * 35f / 5.6f), null, new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.White.ToVector3(), alpha)), 0,
                        Microsoft.Xna.Framework.Vector2.Zero, new Microsoft.Xna.Framework.Vector2(0.4f + 0.1f * calc, 0.4f + 0.15f * calc), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.1f);
                } else {
                    // Other entries show A only when their target is not dead and no lock message
                    // is set; otherwise Y is shown, except on an exact "Main Menu" title.
                    if(!itemList[selectedItem].itemLink.dead && theMessage == "") {

                        if(itemList[selectedItem].itemCampaign == null || itemList[selectedItem].itemCampaign == "" || itemList[selectedItem].itemCampaign.Length <= 1)
                            spriteBatch.Draw(buttonA, new Microsoft.Xna.Framework.Vector2((x1) + (54f) - calc * 35f, y + (int)Microsoft.Xna.Framework.MathHelper.Clamp((float)itemList.Count, 0f, 8f) * ((int)(36f * bg)) + ((30f * bg)) - calc * 35f / 5.6f), null, new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.White.ToVector3(), alpha)), 0,
                        Microsoft.Xna.Framework.Vector2.Zero, new Microsoft.Xna.Framework.Vector2(0.4f + 0.1f * calc, 0.4f + 0.15f * calc), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.1f);
                        else
                            spriteBatch.Draw(buttonA, new Microsoft.Xna.Framework.Vector2((x1) + (54f) - calc * 35f, (152) + y + (int)Microsoft.Xna.Framework.MathHelper.Clamp((float)itemList.Count, 0f, 8f) * ((int)(36f * bg)) + ((45f * bg)) - calc * 35f / 5.6f), null, new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.White.ToVector3(), alpha)), 0,
                        Microsoft.Xna.Framework.Vector2.Zero, new Microsoft.Xna.Framework.Vector2(0.4f + 0.1f * calc, 0.4f + 0.15f * calc), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.1f);
                    } else {
                        if(menuTitle != "Main Menu") {
                            if(itemList[selectedItem].itemCampaign == null || itemList[selectedItem].itemCampaign == "" || itemList[selectedItem].itemCampaign.Length <= 1) 
                          

                            spriteBatch.Draw(buttonY, new Microsoft.Xna.Framework.Vector2((x1) + (54f) - calc * 35f, y + (int)Microsoft.Xna.Framework.MathHelper.Clamp((float)itemList.Count, 0f, 8f) * ((int)(36f * bg)) + ((30f * bg)) - calc * 35f / 5.6f), null, new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.White.ToVector3(), alpha)), 0,
                        Microsoft.Xna.Framework.Vector2.Zero, new Microsoft.Xna.Framework.Vector2(0.4f + 0.1f * calc, 0.4f + 0.15f * calc), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.1f);
                             else
                                spriteBatch.Draw(buttonY, new Microsoft.Xna.Framework.Vector2((x1) + (54f) - calc * 35f, (152) + y + (int)Microsoft.Xna.Framework.MathHelper.Clamp((float)itemList.Count, 0f, 8f) * ((int)(36f * bg)) + ((45f * bg)) - calc * 35f / 5.6f), null, new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.White.ToVector3(), alpha)), 0,
                        Microsoft.Xna.Framework.Vector2.Zero, new Microsoft.Xna.Framework.Vector2(0.4f + 0.1f * calc, 0.4f + 0.15f * calc), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.1f);
                        }
                    }
                }

                // Campaign box under the list. Failures here are swallowed so that the title and
                // the list still draw.
                try {
                    if(itemList[selectedItem].itemCampaign != null && itemList[selectedItem].itemCampaign != "") {

                        // Box placed at the list's bottom row count (at most 8) plus 60 px.
                        spriteBatch.Draw(menuImage, new Microsoft.Xna.Framework.Vector2(x1 - 50f, y + (int)Microsoft.Xna.Framework.MathHelper.Clamp((float)itemList.Count, 0f, 8f) * ((int)(36f * bg)) + ((50f * bg))), null, new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(1f, 1f, 1f, alpha * 0.75f)), 0,
                        new Microsoft.Xna.Framework.Vector2(0, 0), new Microsoft.Xna.Framework.Vector2(0.4f*smaller, 0.2f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, alphaC);

                        numStrings = itemList[selectedItem].itemCampaign.Split(numChars);

                        // With descriptions, the text is plain white at scale 1.4 and centred on
                        // x1 + 177; without them, the text is errors-tinted, larger, shadowed and
                        // pulses.
                        if(itemList[selectedItem].itemDescription != null && itemList[selectedItem].itemDescription.Length > 0) {
                            for(int i = 0; i < numStrings.Length; i++) {
                                spriteBatch.DrawString(spriteFont, numStrings[i], new Microsoft.Xna.Framework.Vector2(x1 + 177 - 0.7f * spriteFont.MeasureString(numStrings[i]).X, 15f + y + (int)Microsoft.Xna.Framework.MathHelper.Clamp((float)itemList.Count, 0f, 8f) * ((int)(36f * bg)) + ((45f * bg)) + (29 * i)), new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.White.ToVector3(), alpha * 2f)), 0f, Microsoft.Xna.Framework.Vector2.Zero, 1.4f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 1f);
                            }
                        } else { //Invalid Campaign
                            for(int i = 0; i < numStrings.Length; i++) {
                                spriteBatch.DrawString(spriteFont, numStrings[i], new Microsoft.Xna.Framework.Vector2(x1 + 177 - 3.75f * calc - 0.75f * spriteFont.MeasureString(numStrings[i]).X, 22f - 2 * calc + y + (int)Microsoft.Xna.Framework.MathHelper.Clamp((float)itemList.Count, 0f, 8f) * ((int)(36f * bg)) + ((50f * bg)) + (46 * i)), new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(errors, alpha * 2f)), 0f, Microsoft.Xna.Framework.Vector2.Zero, 1.5f + calc / 25f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.5f);
                                spriteBatch.DrawString(spriteFont, numStrings[i], new Microsoft.Xna.Framework.Vector2(x1 + 177 - 3.75f * calc - 0.75f * spriteFont.MeasureString(numStrings[i]).X, 20f - 2 * calc + y + (int)Microsoft.Xna.Framework.MathHelper.Clamp((float)itemList.Count, 0f, 8f) * ((int)(36f * bg)) + ((50f * bg)) + (46 * i)), new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(errors, alpha * 2f)), 0f, Microsoft.Xna.Framework.Vector2.Zero, 1.5f + calc / 25f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 1f);
                            }
                        }
                    }
                } catch { }


                // The title needs AlphaBlend; only its first line is drawn here, centred on x1 +
                // 180, and the batch then returns to NonPremultiplied.
                spriteBatch.End();
                spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.BlendState.AlphaBlend);
                numStrings = menuTitle.Split(numChars);

                spriteBatch.DrawString(font, numStrings[0], new Microsoft.Xna.Framework.Vector2(x1 + 180f - 1f * font.MeasureString(numStrings[0]).X, y - 73), new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(midTint.ToVector3() * alpha, alpha)), 0f, Microsoft.Xna.Framework.Vector2.Zero, new Microsoft.Xna.Framework.Vector2(2f, 2f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 1f);

                spriteBatch.End();
                spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.BlendState.NonPremultiplied);
                // Gives the list box 0.03 extra height when the last entry is a "Menu" or "Exit"
                // row, to cover the extra gap the row loop adds before such rows.
                float extraLine = 0f;
                if(itemList[itemList.Count - 1].itemText.Contains("Menu") || itemList[itemList.Count - 1].itemText.Contains("Exit")) extraLine = 0.03f;

                // Box height scales with min(Count, 8) + 1 rows, matching the eight-row visible
                // window.
                spriteBatch.Draw(menuImage, new Microsoft.Xna.Framework.Vector2(x1 - 50f, y - 30), null, new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(1f, 1f, 1f, alpha * 0.75f)), 0,
                        new Microsoft.Xna.Framework.Vector2(0, 0), new Microsoft.Xna.Framework.Vector2(0.4f*smaller, 0.06f * (Microsoft.Xna.Framework.MathHelper.Clamp((float)itemList.Count, 0f, 8f) + 1f) + extraLine), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);

                // Dead targets stop the pulse so the grey entry stays still.
                if(!itemList[selectedItem].itemLink.dead)
                    calc = theCount / 50f;
                else calc = 0f;

                //Light explosion around selected item
                spriteBatch.End();
                // Additive glow behind the selected row, drawn only while Active. The if without
                // braces covers the whole if/else below, while the End after it always runs.
                spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.BlendState.Additive);
                if(windowState == WindowState.Active)

                    if(itemList[selectedItem].itemText.Contains("Menu") || itemList[selectedItem].itemText.Contains("Exit"))
                        spriteBatch.Draw(menuSelect, new Microsoft.Xna.Framework.Vector2(295, y + 13 + theOffset * ((int)(35f * bg))), null, new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.White.ToVector3() * errors * 4, alpha * 0.5f)), 0,
                        new Microsoft.Xna.Framework.Vector2(0, 0), new Microsoft.Xna.Framework.Vector2(0.3725f*smaller, 0.14f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);

                    else {
                        try {
                            spriteBatch.Draw(menuSelect, new Microsoft.Xna.Framework.Vector2(295, (y - 5) + theOffset * ((int)(35f * bg))), null, new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.White.ToVector3() * errors * 4, alpha * 0.5f)), 0,
                            new Microsoft.Xna.Framework.Vector2(0, 0), new Microsoft.Xna.Framework.Vector2(0.3725f*smaller, 0.14f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);

                            // Arrows switch back to NonPremultiplied and sit on either side of the
                            // current option text: the right one while more options follow, the
                            // flipped left one while the index is above 0.
                            if(itemList[selectedItem].itemSelection != null) {
                                spriteBatch.End();
                                spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.BlendState.NonPremultiplied);
                                if(itemList[selectedItem].itemSelection.Length - 1 > itemList[selectedItem].itemSelectionIndex)
                                    spriteBatch.Draw(arrow, new Microsoft.Xna.Framework.Vector2((x1 + 265f - calc * 35f * smaller) + (.5f * smaller) * spriteFont.MeasureString(itemList[selectedItem].itemSelection[itemList[selectedItem].itemSelectionIndex]).X, -calc * 25f - 15 + y + theOffset * ((int)(35f * bg))), null, new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.White.ToVector3(), alpha * 2f)), 0f,
                                    new Microsoft.Xna.Framework.Vector2(0, 0), new Microsoft.Xna.Framework.Vector2(1f*smaller+calc, 1 + calc), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);
                                if(itemList[selectedItem].itemSelectionIndex > 0)
                                    spriteBatch.Draw(arrow, new Microsoft.Xna.Framework.Vector2((x1 + 240f - calc * 35f * smaller) - (.67f * smaller) * spriteFont.MeasureString(itemList[selectedItem].itemSelection[itemList[selectedItem].itemSelectionIndex]).X, -calc * 25f - 15 + y + theOffset * ((int)(35f * bg))), null, new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.White.ToVector3(), alpha * 2f)), 0f,
                                        new Microsoft.Xna.Framework.Vector2(0, 0), new Microsoft.Xna.Framework.Vector2(1f*smaller+calc, 1 + calc), Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally, 0);
                            }
                        } catch { }
                    }
                spriteBatch.End();

                spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.BlendState.NonPremultiplied);
                // Draws at most eight rows, from clamp(selectedItem - 7) to eight rows later or
                // Count, so the selection stays within the last visible row. Example: 12 entries
                // with selection 10 show rows 3 to 10.
                for(int i = (int)Microsoft.Xna.Framework.MathHelper.Clamp((float)(selectedItem - 7), 0f, (float)itemList.Count); i < Microsoft.Xna.Framework.MathHelper.Clamp(Microsoft.Xna.Framework.MathHelper.Clamp((float)(selectedItem - 7), 0f, (float)itemList.Count) + 8, 0f, (float)itemList.Count); i++) {

                    // Extra 21 px gap, (int)(18 * 1.2), before "Menu" or "Exit" rows, which sets
                    // them apart from the rest of the list.
                    if(itemList[i].itemText.Contains("Menu") || itemList[i].itemText.Contains("Exit"))
                        y += ((int)(18 * bg));

                    Microsoft.Xna.Framework.Vector2 itemLoc = new Microsoft.Xna.Framework.Vector2((float)x1, (float)y);
                    // Anchored to x and theOffset rather than to row i, so this position follows
                    // the highlight; only the selected row uses it.
                    Microsoft.Xna.Framework.Vector2 itemSetLoc = new Microsoft.Xna.Framework.Vector2((float)x1 + 200f, (float)(( x) + theOffset * ((int)(35f * bg)) + 10));

                    Microsoft.Xna.Framework.Color itemColor = new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(0.2f, 0.5f, 0.9f, alpha));

                    // Gold marks the selection and light blue the others, and a dead target turns
                    // the row grey even when selected; the colour assigned just above is always
                    // replaced.
                    if(i == selectedItem) itemColor = Microsoft.Xna.Framework.Color.Gold;
                    else itemColor = Microsoft.Xna.Framework.Color.LightBlue * 1f;
                    if(itemList[i].itemLink.dead) itemColor = Microsoft.Xna.Framework.Color.DarkGray * 1f;

                    // Plain entries: a bar, then the name centred on the row, with 0.72 times the
                    // width equal to half of the 1.44 scale. The selected name grows with the
                    // pulse and shifts to stay centred. Multi-line names are measured by their
                    // first line only.
                    if(itemList[i].itemSelection == null) {
                        if(!itemList[i].itemLink.dead)
                            spriteBatch.Draw(menuSelect, itemLoc + new Microsoft.Xna.Framework.Vector2(-33f, -5f), null, new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.CornflowerBlue.ToVector3(), alpha * 0.5f)), 0f,
                            new Microsoft.Xna.Framework.Vector2(0, 0), new Microsoft.Xna.Framework.Vector2(0.3725f*smaller, 0.12f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);
                        else
                            spriteBatch.Draw(menuSelect, itemLoc + new Microsoft.Xna.Framework.Vector2(-33f, -5f), null, new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.DarkGray.ToVector3(), alpha * 0.7f)), 0f,
                            new Microsoft.Xna.Framework.Vector2(0, 0), new Microsoft.Xna.Framework.Vector2(0.3725f*smaller, 0.12f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);

                        // Only the first line is measured, though the full text is drawn.
                        numStrings = itemList[i].itemText.Split(numChars);

                        spriteBatch.End();
                        spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.BlendState.AlphaBlend);

                        if(i == selectedItem) {
                            spriteBatch.DrawString(font, itemList[i].itemText, itemLoc + new Microsoft.Xna.Framework.Vector2(178f - bg *  0.6f * font.MeasureString(numStrings[0]).X - calc * 0.45f * bg * 0.8f * font.MeasureString(numStrings[0]).X, -3f - 1.4f * calc * bg* 0.5625f * spriteFont.MeasureString(numStrings[0]).Y), new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(itemColor.ToVector3() * errors * 1, alpha * 1f)), 0f, Microsoft.Xna.Framework.Vector2.Zero, new Microsoft.Xna.Framework.Vector2(bg * 1.2f + calc * 0.9f, bg * 1.2f + calc * 1.8f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, alphaC);
                        } else {
                            spriteBatch.DrawString(font, itemList[i].itemText, itemLoc + new Microsoft.Xna.Framework.Vector2(178f - bg * 0.6f * font.MeasureString(numStrings[0]).X, -3f), new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(itemColor.ToVector3() * 1, alpha * 1f)), 0f, Microsoft.Xna.Framework.Vector2.Zero, bg * 1.2f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, alphaC);
                        }

                        spriteBatch.End();
                        spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.BlendState.NonPremultiplied);
                    } else {
                        // Option entries: a bar, the name left-aligned 20 px in, and for the
                        // selected row its current value near the right edge with a dark blue
                        // shadow.
                        if(!itemList[i].itemLink.dead)
                            spriteBatch.Draw(menuSelect, itemLoc + new Microsoft.Xna.Framework.Vector2(-33f, -5f), null, new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.CornflowerBlue.ToVector3(), alpha * 0.5f)), 0f,
                            new Microsoft.Xna.Framework.Vector2(0, 0), new Microsoft.Xna.Framework.Vector2(0.3725f*smaller, 0.12f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);
                        else
                            spriteBatch.Draw(menuSelect, itemLoc + new Microsoft.Xna.Framework.Vector2(-33f, -5f), null, new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.DarkGray.ToVector3(), alpha * 0.7f)), 0f,
                            new Microsoft.Xna.Framework.Vector2(0, 0), new Microsoft.Xna.Framework.Vector2(0.3725f*smaller, 0.12f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);

                        spriteBatch.End();
                        spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.BlendState.AlphaBlend);

                        // For a selected mission entry with campaign text, its name plus "
                        // Campaign" is drawn as a label at a fixed height (x + 247) under the
                        // list.
                        numStrings = (itemList[i].itemText + " Campaign").Split(numChars);
                        if(i == selectedItem)
                            if(itemList[selectedItem].itemCampaign != null) {
                                if(menuTitle.Contains("Mission"))
                                    spriteBatch.DrawString(spriteFont, numStrings[0], new Microsoft.Xna.Framework.Vector2(x1 + 178f - bg * 0.625f*smaller * spriteFont.MeasureString(numStrings[0]).X, x + 247f), new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.LightGray.ToVector3(), alpha * 3f)), 0f, Microsoft.Xna.Framework.Vector2.Zero, bg * 1.25f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 1f);
                            }
                        if(i == selectedItem)
                            spriteBatch.DrawString(spriteFont, itemList[i].itemSelection[itemList[i].itemSelectionIndex], itemSetLoc + new Microsoft.Xna.Framework.Vector2(82f - 0.6f * spriteFont.MeasureString(itemList[selectedItem].itemSelection[itemList[selectedItem].itemSelectionIndex]).X, -7 - calc * 18), new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(Microsoft.Xna.Framework.Color.DarkBlue.ToVector3(), alpha)), 0f, Microsoft.Xna.Framework.Vector2.Zero, new Microsoft.Xna.Framework.Vector2(1.2f*smaller, bg * 1f + calc * 1.8f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, alphaC);

                        spriteBatch.DrawString(font, itemList[i].itemText, itemLoc + new Microsoft.Xna.Framework.Vector2(-20, 0), new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(itemColor.ToVector3(), alpha * 3f)), 0f, Microsoft.Xna.Framework.Vector2.Zero, bg * 1.2f*smaller, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, alphaC);

                        // The value's colour is multiplied by errors, so a rejected confirm
                        // flashes the value itself.
                        if(i == selectedItem)
                            spriteBatch.DrawString(spriteFont, itemList[i].itemSelection[itemList[i].itemSelectionIndex], itemSetLoc + new Microsoft.Xna.Framework.Vector2(80f - 0.6f * spriteFont.MeasureString(itemList[selectedItem].itemSelection[itemList[selectedItem].itemSelectionIndex]).X, -5 - calc * 18), new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(itemColor.ToVector3()*errors, alpha * 3f)), 0f, Microsoft.Xna.Framework.Vector2.Zero, new Microsoft.Xna.Framework.Vector2(1.2f*smaller, bg * 1f + calc * 1.8f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, alphaC);

                        spriteBatch.End();
                        spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.BlendState.NonPremultiplied);
                    }
                    // The next row starts 42 px lower; together with the extra gap above, this
                    // makes y differ from the glow's theOffset position.
                    y += ((int)(35f * bg));
                }
            } catch {
                // Any failure while drawing sends the next ProcessInput back to profile.menuMain,
                // and the batch is restarted so the caller's End still has a batch to close.
                theProblem = true;
                spriteBatch.End();
                spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.BlendState.NonPremultiplied);
            }
        }
    }
}
