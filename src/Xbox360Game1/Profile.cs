/*
 * Keeps one player's profile and this session's battle counts in static state, and moves the
 * profile to and from an Xbox storage device as an XML file named after the profile with a .sav
 * ending. Game code raises request flags such as saveRequest or loadRequest and calls the matching
 * method. Each method starts an XNA Begin call, and its callback finishes the work, updates the
 * flags and raises notifyActive with an id for the step that ended: 0 device chosen, 1 name list
 * or most failures, 2 delete, 3 load or new profile, 4 save. devicePending lets only one container
 * request run at a time. Failures go through killRequests and a warning that msg shows through the
 * Guide. Timer3 and OneShotTimer turn thread-pool timer ticks into events raised from the game
 * loop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;

namespace Xbox360Game1
{
    public class profile
    {
        /// <summary>
        /// XmlSerializer writes and reads the whole struct, so each public field here is what lands
        /// in a .sav file.
        /// </summary>
        public struct playerProfile 
        {
            // Campaign mode

            public string filename;
            public string userName;
            public int team;
            public int campaign;
            public string campaignText;
            public string missionText;
            /// <summary>
            /// Progress values per mission; the constructor makes four, with only the first set to
            /// 1.
            /// </summary>
            public int[] mission;

            // New Empire stats.
            public int numTanks;
            public int numHelos;
            public int numMechs;
            public int numUpgrades;
            public int numUnits;

            public int numVictory;
            public int numFailure;

            public int friendlyTargets1;
            public int friendlyTargets2;
            public int enemyTargets1;
            public int enemyTargets2;
            public int secondaryTargets1;
            public int secondaryTargets2;

            // Options
            public int preferredCrewman;    // crewman to start in
            public int driverOrder;         // crewman order in "Change Crew"
            public int gunnerOrder;
            public int commanderOrder;
            public int hudPanel;            // HUD type to use
            public int verbalReports;
            public int music;
            public int vibrate;
            public int difficulty;
            public int score;
            public bool complete;

            /// <summary>
            /// Zeroes every mission entry and then sets the first to 1, so mission must already
            /// hold at least one entry, as the constructor makes it; on a default struct mission is
            /// null and this throws.
            /// </summary>
            public void init()
            {
                for (int i = 0; i < mission.Length; i++)
                    mission[i] = 0;
                mission[0] = 1;
               
            }
            // Constructor
            public playerProfile(string filename)
            {
                // Set all the username strings.
                this.filename = filename;
                userName = "";
                team = 0;
                campaign = 0;
                // Four missions; init below relies on this array existing.
                this.mission = new int[4];

                numTanks = 0;
                numHelos = 0;
                numMechs = 0;
                numUpgrades = 0;
                numUnits = 0;
			
			    numVictory = 0;
	            numFailure = 0;

                friendlyTargets1 = 0;
                friendlyTargets2 = 0;
                enemyTargets1 = 0;
                enemyTargets2 = 0;
                secondaryTargets1 = 0;
                secondaryTargets2 = 0;


                preferredCrewman = 0;           // commander
                driverOrder = 1;                // only two drivers by default
                gunnerOrder = 1;                // only two gunners by default
                commanderOrder = 0;             // only one commander by default
                hudPanel = 0;                   // classic HUD by default
                verbalReports = 0;              // off by default
                music = 0;                      // off by default
                vibrate = 1;                    // Xbox360 only ever reports this to be off
                difficulty = 0;

                score = 0;
                campaignText = "War College";
                missionText = "Tank vs. tank";
                complete = false;
                // Runs last, so mission ends as 1,0,0,0.
                init();
            }
        }

        /// <summary>
        /// Adds the static session counters into currentProfile without clearing them, so a second
        /// call for the same session counts it twice; resetRecord zeroes them. Example:
        /// currentProfile.numTanks 5 and numTanks 3 give 8. Nothing is written to disk here; Save
        /// does that.
        /// </summary>
        static public void commitRecord()
        {
            currentProfile.numTanks += numTanks;
            currentProfile.numHelos += numHelos;
            currentProfile.numMechs += numMechs;
            currentProfile.numUpgrades += numUpgrades;

            currentProfile.friendlyTargets1 += friendlyTargets1;
            currentProfile.friendlyTargets2 += friendlyTargets2;
            currentProfile.enemyTargets1 += enemyTargets1;
            currentProfile.enemyTargets2 += enemyTargets2;
            currentProfile.secondaryTargets1 += secondaryTargets1;
            currentProfile.secondaryTargets2 += secondaryTargets2;

            currentProfile.numUnits += numUnits;
            currentProfile.score += score;

        }

        /// <summary>
        /// Zeroes only the static session counters; currentProfile keeps whatever commitRecord
        /// added.
        /// </summary>
        static public void resetRecord()
        {
            numTanks = 0;
            numHelos = 0;
            numMechs = 0;
            numUpgrades = 0;

            friendlyTargets1 = 0;
            friendlyTargets2 = 0;
            enemyTargets1 = 0;
            enemyTargets2 = 0;
            secondaryTargets1 = 0;
            secondaryTargets2 = 0;

            numUnits = 0;
            score = 0;
        }

        // API Callback
        public delegate void Activation(int id);
        /// <summary>
        /// Raised without a null check throughout, so a handler must be attached before any storage
        /// or Guide callback runs, or the raise throws.
        /// </summary>
        public static event profile.Activation notifyActive;                // callback

        public static bool isPaused = false;

        public static SpriteFont spriteFont;                                // Font
        public static MenuWindow menuMain = null;

        public static StorageDevice device = null;                          // Storage device
        /// <summary>
        /// Starts with an empty filename, which Save treats as nothing to save.
        /// </summary>
        public static playerProfile currentProfile = new playerProfile("");                         // current profile

        /// <summary>
        /// Counts for the current session only, kept apart from currentProfile until commitRecord
        /// adds them in.
        /// </summary>
        public static int numTanks;
        public static int numHelos;
        public static int numUpgrades;
        public static int numMechs;

        public static int friendlyTargets1; // Target types 1 - 17
        public static int friendlyTargets2; // Target types 18 - 34
        public static int enemyTargets1; // Target types 1 - 17
        public static int enemyTargets2; // Target types 18 - 34
        public static int secondaryTargets1; // Target types 1 - 17
        public static int secondaryTargets2; // Target types 18 - 34

        public static int numUnits;
        public static int score;

        public static SignedInGamer gamer = null;                           // person signed in
        public static bool profileLoaded = false;                           // is there a profile loaded currently

        public static bool deviceCancel = false;                            // did the user cancel the device choice
        public static bool deviceError = false;                             // error in contacting the device

        public static bool signedIn = false;                                // signed in managed by game1 (this game)

        /// <summary>
        /// Every Begin call adds one before it starts (its callback may finish first), and its
        /// callback takes one away after its try/catch, unless killRequests has set it back to 0.
        /// </summary>
        public static int devicePending = 0;                                // number of pending requests to the device (should really only be 1 at a time)

        /// <summary>
        /// Delete, Load, Save and Filenames return before clearing their flag while devicePending
        /// is above zero, so a blocked request stays set.
        /// </summary>
        public static bool deleteRequest = false;                           // delete request
        public static bool saveRequest = false;                             // save request
        public static bool loadRequest = false;                             // load request
        public static bool textRequest = false;                             // text request
        public static bool filesRequest = false;                            // filenames request
        public static bool msgRequest = false;                              // message request
        public static bool showSelector = false;                            // visible request

        /// <summary>
        /// Text for the next message box; code that sets it also sets msgRequest so msg shows it.
        /// </summary>
        public static string warning = "";                                  // warning messages
        /// <summary>
        /// Set to "Delete" before a message is shown to make msgCallback turn the first button into
        /// a delete request; cleared after every message.
        /// </summary>
        public static string obj = "";                                      // for delete

        /// <summary>
        /// Once set, Load, Delete, Save and Filenames stop reaching the device and Show no longer
        /// opens the selector; no method in this class sets it back to false.
        /// </summary>
        public static bool noStorage = false;                               // no storage device

        public static bool connected;

        /// <summary>
        /// Labels for the next message box; msg falls back to a single OK and sets this back to
        /// null after each show.
        /// </summary>
        public static string[] buttons = null;
        public static int buttonSelected = 0;

        public static PlayerIndex ourControl;

        /// <summary>
        /// Profile name that containerDeleteCallBack removes.
        /// </summary>
        public static string delete = null;

        public static string[] profileNames = null;

        /// <summary>
        /// Scratch array and separators used by containerFilesCallBack to cut folder and ending off
        /// file names.
        /// </summary>
        private static string[] name = null;
        private static char[] theC = { '\\' };
        private static char[] theP = { '.' };

        private static string[] butt = { "OK" };

        public static string theName = " ";

        public static int errors = 0;


        /// <summary>
        /// show the storage device selector if a gamer is signed in and no device is chosen yet
        /// </summary>
        public static void Show()
        {
            try
            {
                if (gamer == null)            // user is not signed in so there is no user to create a profile for
                    noStorage = true;
                else
                {
                    // Once storage is marked absent, the selector request is dropped rather than
                    // kept.
                    if (noStorage)
                        showSelector = false;
                    // The selector opens only when no Guide dialog is up, storage is not marked
                    // absent and no device is chosen yet; while a Guide dialog is showing,
                    // showSelector is left unchanged.
                    if (!Guide.IsVisible && !noStorage && device == null)
                    {
                        // endShow receives the result once the player has dealt with the selector.
                        StorageDevice.BeginShowSelector(ourControl, new AsyncCallback(endShow), null);
                        showSelector = false;
                    }
                }
            }
            catch
            {
                noStorage = true;
                deviceError = true;
            }
        } // end Show()

        /// <summary>
        /// Opens the on-screen keyboard for a new profile name; keyboardInput checks and applies
        /// what is typed.
        /// </summary>
        public static void Keyboard()
        {
            try
            {
                // While a Guide dialog is showing nothing happens and textRequest stays set.
                if (!Guide.IsVisible)
                {
                    Guide.BeginShowKeyboardInput(ourControl, "New Profile Name.", "The name must be alphanumeric and less than 20 characters in length.", "", new AsyncCallback(keyboardInput), null);
                    textRequest = false;
                }
            }
            catch
            {
                deviceError = true;
            }
        } // end Keyboard()

        /// <summary>
        /// Starts opening the container for a delete; containerDeleteCallBack removes the file
        /// named by the static delete field.
        /// </summary>
        public static void Delete(string name)
        {
            if (devicePending > 0)          // don't go on as older requests are taking effect - implies false devicePending
                return;
            // The request is dropped here even if the device turns out to be missing below.
            deleteRequest = false;
            try
            {
                if (noStorage == false && device != null && device.IsConnected)
                {
                    devicePending++;
                    device.BeginOpenContainer("Delta Energy", new AsyncCallback(containerDeleteCallBack), null);
                }
                else
                {
                    // The warning shows only the first time storage is found missing; afterwards
                    // noStorage is set and later calls fail without a message.
                    if(noStorage == false)
                        messageBox();
                    noStorage = true;
                }
            }
            catch (Exception e)
            {
                // killRequests puts devicePending back to 0, including the count just added before
                // the Begin call threw.
                killRequests();
                noStorage = true;
                deviceError = true;
                messageBox2(e.Message);
                notifyActive(1);
            }
        }

        /// <summary>
        /// Starts reading the profile named in currentProfile.filename, so the wanted name must be
        /// placed there before this call.
        /// </summary>
        public static void Load()
        {
            if (devicePending > 0)
                return;

            try
            {
                if (noStorage == false && device != null && device.IsConnected)
                {
                    // Cleared first so profileLoaded only becomes true again once
                    // containerLoadCallBack has a profile.
                    profileLoaded = false;
                    devicePending++;
                    device.BeginOpenContainer("Delta Energy", new AsyncCallback(containerLoadCallBack), null);
                    loadRequest = false;
                }
                else
                {
                    // Same first-time-only warning as in Delete.
                    if(noStorage == false)
                    messageBox();
                    noStorage = true;
                }
            }
            catch (Exception e)
            {
                killRequests();
                noStorage = true;
                deviceError = true;
                messageBox2(e.Message);
                // The in-memory profile falls back to a blank one with an empty filename, which
                // Save then refuses to write.
                currentProfile = new playerProfile("");
                profileLoaded = false;
                notifyActive(3);
            }
        }

        public static void Save()
        {
            // Without a signed-in gamer or a profile name the request is dropped, not kept.
            if (!signedIn || currentProfile.filename == "")
            {
                saveRequest = false;
                return;
            }

            // A pending device call leaves saveRequest set for a later try.
            if (devicePending > 0)
                return;
            try
            {
                // When storage is already marked absent, nothing happens and saveRequest is left
                // set.
                if (noStorage == false)
                {
                    if (device != null && device.IsConnected)
                    {
                        devicePending++;
                        device.BeginOpenContainer("Delta Energy", new AsyncCallback(containerSaveCallBack), null);
                        saveRequest = false;
                    }
                    else
                    {
                        if (noStorage == false)
                            messageBox();
                        noStorage = true;
                        notifyActive(1);
                    }
                }

              
            }
            catch (Exception e)
            {
                killRequests();
                noStorage = true;
                deviceError = true;
                messageBox2(e.Message);
                notifyActive(1);
            }
        }

        /// <summary>
        /// Starts listing the saved profiles; containerFilesCallBack fills profileNames.
        /// </summary>
        public static void Filenames()
        {
            if (devicePending > 0)
                return;
            filesRequest = false;
            // Cleared up front, so readers see null until the callback fills in the new list.
            profileNames = null;

            try
            {
                if (noStorage == false && device != null && device.IsConnected)
                {
                    devicePending++;
                    device.BeginOpenContainer("Delta Energy", new AsyncCallback(containerFilesCallBack), null);
                }
                else
                {
                    // Unlike Load and Delete, no warning is raised here; listeners still get id 1.
                    noStorage = true;
                    notifyActive(1);
                }
            }
            catch (Exception)
            {
                killRequests();
                noStorage = true;
                deviceError = true;
                notifyActive(1);
            }
        }

        /// <summary>
        /// Marks storage failed and queues a warning carrying the exception text.
        /// </summary>
        public static void messageBox2(string e)
        {
            // killRequests runs first because it clears msgRequest, which is then set again for
            // this warning.
            killRequests();
            msgRequest = true;
            noStorage = true;
            deviceError = true;
            warning = "Error writing to, or reading from the storage device. Select a new storage device from the Options Menu.\n\n" + e;
            filesRequest = true; // save call for screen to update
        }

        /// <summary>
        /// Same order as messageBox2, with fixed text for a missing or disconnected device.
        /// </summary>
        public static void messageBox()
        {
            killRequests();
            msgRequest = true;
            noStorage = true;
            deviceError = true;
            warning = "There is currently no active storage device from which to load and save profiles. You can select one from the Options Menu at any time.\n\n";
            filesRequest = true; // save call for screen to update
        }

        /// <summary>
        /// True when any character has no glyph in spriteFont, which must be loaded first; empty
        /// text gives false. Example: with a font lacking '@', "Tank@1" gives true.
        /// </summary>
        public static bool unsupported(string text)
        {
            bool flag = false;
            for (int i = 0; i < text.Length; i++)
                if (!spriteFont.Characters.Contains(text[i]))
                    flag = true;
            return flag;
        }

        /// <summary>
        /// Finishes the name dialog Keyboard opened and, when the name passes, replaces
        /// currentProfile with a fresh profile of that name.
        /// </summary>
        public static void keyboardInput(IAsyncResult result)
        {
            // Outside the try, so a failure ending the dialog does not reach the DefaultGame
            // fallback below.
            string newName = Guide.EndShowKeyboardInput(result);
            bool flag = false;
            try
            {
                // A cancelled or empty entry still makes a profile, named DefaultGame.
                if (newName == null || newName.Length == 0)
                {
                    newName = "DefaultGame";
                    warning = "The profile has been given the name: " + newName;
                    msgRequest = true;
                }
                else if (newName.Length > 20)
                {
                    // Up to 20 characters pass: 20 is accepted, while 21 sets flag and no profile
                    // is made.
                    warning = "The profile name supplied is greater than 20 characters, Please choose one of lesser length.";
                    msgRequest = true;
                    flag = true;
                }
                else
                {
                    // Only characters the sprite font can draw are allowed.
                    flag = unsupported(newName);
                    if (flag)
                    {
                        warning = "The profile name contains character(s) that are not supported by the game. Please choose another.";
                        msgRequest = true;
                    }
                }
                if (!flag)
                {
                    currentProfile = new playerProfile(newName);
                    profileLoaded = true;
                    // The new profile is queued for saving only when a connected device is known;
                    // otherwise it lives in memory only.
                    if (noStorage == false && device != null && device.IsConnected)
                        saveRequest = true;
                    notifyActive(3);
                }
            }
            catch
            {
                // Any error in the checks, such as spriteFont being null in unsupported, still
                // yields a DefaultGame profile.
                msgRequest = true;
                newName = "DefaultGame";
                warning = "The profile has been given the name: " + newName;
                currentProfile = new playerProfile(newName);
                profileLoaded = true;
                notifyActive(3);
            }
        }

        /// <summary>
        /// Opens the Guide message box with warning and the current buttons, with focus on button
        /// 0.
        /// </summary>
        public static void msg()
        {
            try
            {
                if (buttons == null)
                {
                    buttons = butt;
                }
                // -1 marks that no choice has come back yet; msgCallback overwrites it.
                buttonSelected = -1;
                Guide.BeginShowMessageBox(ourControl,
                                         "Please Note!",
                                          warning,
                                          buttons,
                                          0,
                                          MessageBoxIcon.Warning,
                                         new AsyncCallback(msgCallback), null);
                // Cleared only after the box opened; if BeginShowMessageBox throws, the empty
                // catch leaves msgRequest set.
                msgRequest = false;
                // Custom buttons last for one message only.
                buttons = null;
            }
            catch
            {
            }
        }

        public static void msgCallback(IAsyncResult result)
        {
            // A dismissed box gives null, stored as -1.
            buttonSelected = Guide.EndShowMessageBox(result) ?? -1;
            // Choosing button 0 of a message raised with obj set to "Delete" raises deleteRequest;
            // any other choice leaves it alone.
            if (obj == "Delete")
            {
                if (buttonSelected == 0)
                {
                    deleteRequest = true;
                }
            }
            obj = "";
        }

        /// <summary>
        /// Takes the device the player chose and always raises id 0, whether or not one was chosen.
        /// </summary>
        public static void endShow(IAsyncResult result)
        {
            try
            {
               
                // A null device leaves storage marked absent, so progress is not saved until a
                // device is chosen again.
                device = StorageDevice.EndShowSelector(result);
                theName = result.ToString();
                if (device == null)
                {
                    warning = "The game progress will not be saved until a storage device is selected. You can select a device from the Options Menu at any time.";
                    msgRequest = true;
                    noStorage = true;
                }

                notifyActive(0);
            }
            catch
            {
                warning = "The game progress will not be saved until a storage device is selected. You can select a device from the Options Menu at any time.";
                msgRequest = true;
                noStorage = true;
                notifyActive(0);
            }
        } // end endShow()

        /// <summary>
        /// Ends the container open started by Filenames and replaces profileNames with the saved
        /// profile names.
        /// </summary>
        public static void containerFilesCallBack(IAsyncResult result)
        {
            try
            {
                StorageContainer container = device.EndOpenContainer(result);
                if (container != null)
                {
                    profileNames = container.GetFileNames("*.sav");
                    if (profileNames != null)
                    {
                        // Cuts each entry down to the profile name: "dir\\Tank1.sav" becomes
                        // "Tank1". Only the ending after the last dot is dropped, so "a.b.sav"
                        // becomes "a.b".
                        for (int i = 0; i < profileNames.Length; i++)
                        {
                            name = profileNames[i].Split(theC);
                            profileNames[i] = name[name.Length - 1];
                            name = profileNames[i].Split(theP);
                            profileNames[i] = string.Join(".", name, 0, name.Length - 1);
                        }
                    }
                    container.Dispose();
                }
                // Also raised when the container is null, in which case profileNames stays null.
                notifyActive(1);
            }
            catch (Exception e)
            {
                killRequests();
                noStorage = true;
                deviceError = true;
                messageBox2(e.Message);
                notifyActive(1);
            }
             
            if (devicePending > 0) devicePending--;

        } // end containerFilesCallBack()

        /// <summary>
        /// Removes the named .sav file and raises id 2 on success and on failure alike.
        /// </summary>
        public static void containerDeleteCallBack(IAsyncResult result)
        {
            try
            {
                StorageContainer container = device.EndOpenContainer(result);
                if (container != null && delete != null)
                {
                    // The ending is added to the field itself, so delete holds the full file name
                    // afterwards.
                    delete += ".sav";
                    container.DeleteFile(delete);

                }
                container.Dispose();
                notifyActive(2);
            }
            catch (Exception e)
            {
                killRequests();
                noStorage = true;
                deviceError = true;
                messageBox2(e.Message);
                notifyActive(2);
            }

            if (devicePending > 0) devicePending--;
        }

        /// <summary>
        /// Reads the .sav for currentProfile.filename; on success the file replaces currentProfile
        /// whole, filename included.
        /// </summary>
        public static void containerLoadCallBack(IAsyncResult result)
        {
            try
            {
                using StorageContainer container = device.EndOpenContainer(result);
                if (container != null)
                {
                    if (container.FileExists(currentProfile.filename + ".sav"))
                    {
                        using Stream stream = container.OpenFile(currentProfile.filename + ".sav", FileMode.Open, FileAccess.Read);
                        XmlSerializer serializer = new XmlSerializer(typeof(playerProfile));
                        currentProfile = (playerProfile)serializer.Deserialize(stream);
                        stream.Close();
                        container.Dispose();
                        profileLoaded = true;
                        notifyActive(3);
                    }
                    else
                    {
                        // A missing file is not an error: profileLoaded stays false and
                        // saveRequest asks for the in-memory profile to be written, which creates
                        // the file.
                        container.Dispose();
                        profileLoaded = false;
                        notifyActive(3);
                        saveRequest = true;
                    }

                }
            }
            catch (Exception e)
            {
                killRequests();
                noStorage = true;
                deviceError = true;
                profileNames = null;
                // On failure the profile becomes a fresh DefaultGame one, and listeners get id 3
                // and then id 1. If the container is null, no id is raised at all.
                currentProfile = new playerProfile("DefaultGame");
                messageBox2(e.Message);
                notifyActive(3);
                notifyActive(1);
            }
            if (devicePending > 0) devicePending--;
        } // end containerLoadCallBack()

        /// <summary>
        /// Writes currentProfile as XML to its filename plus .sav, deleting any old file first,
        /// then raises id 4.
        /// </summary>
        public static void containerSaveCallBack(IAsyncResult result)
        {
            try
            {
                using StorageContainer container = device.EndOpenContainer(result);
                if (container.FileExists(currentProfile.filename + ".sav"))
                    container.DeleteFile(currentProfile.filename + ".sav");

                using Stream stream = container.OpenFile(currentProfile.filename + ".sav", FileMode.Create, FileAccess.Write);
                XmlSerializer serializer = new XmlSerializer(typeof(playerProfile));
                serializer.Serialize(stream, currentProfile);
                stream.Close();
                container.Dispose();
                // A written profile counts as loaded, so a new profile saved for the first time
                // also sets this.
                profileLoaded = true;
                notifyActive(4);
            }
            catch (Exception e)
            {
                killRequests();
                noStorage = true;
                deviceError = true;
                messageBox2(e.Message);
                // Save failures report id 1, not 4.
                notifyActive(1);
            }
            if (devicePending > 0) devicePending--;
        } // end containerSaveCallBack()


        /// <summary>
        /// Clears the error and cancel marks and the pending count, but leaves noStorage and the
        /// request flags as they are.
        /// </summary>
        public static void resetVariables()
        {
            deviceCancel = false;
            deviceError = false;
            devicePending = 0;
        }

        /// <summary>
        /// Drops every queued request and the pending count, so device calls are no longer blocked;
        /// profileNames is cleared too, so the list must be fetched again.
        /// </summary>
        public static void killRequests()
        {
            devicePending = 0;
            profileNames = null;

            deleteRequest = false;
            saveRequest = false;
            loadRequest = false;
            textRequest = false;
            msgRequest = false;
            showSelector = false;
        }
    }// end profile class
    /// <summary>
    /// Interval timer whose thread tick is not handled right away. The tick only records the
    /// sender, and Tick raises Elapsed from the game loop.
    /// </summary>
    public class Timer3
    {
        /// <summary>
        /// Period in milliseconds; -1 keeps the timer from firing.
        /// </summary>
        protected int interval;
        protected TimerCallback timerDelegate;
        /// <summary>
        /// Created stopped; Start or Start(int) arms it.
        /// </summary>
        protected Timer timer;
        protected Stopwatch stopwatch;
        /// <summary>
        /// Set on a timer thread and taken by Tick on the game thread; null means no tick since the
        /// last Tick.
        /// </summary>
        public object sender2 = null;

        /// <summary>
        /// Interval -1 means Start alone never fires it; use Start(int) or set Interval first.
        /// </summary>
        public Timer3()
        {
            Initialize(-1);
        }

        public Timer3(int interval)
        {
            Initialize(interval);
        }

        public void Initialize(int interval)
        {
            stopwatch= new Stopwatch();
            this.interval = interval;
            this.timerDelegate = new TimerCallback(OnElapsedEvent);
            // Due time -1 leaves the timer stopped; the state object is this instance, which later
            // reaches Elapsed as the sender.
            this.timer = new Timer(timerDelegate,this, -1, interval);
        }

        public delegate void ElapsedEventHandler(Object sender, ElapsedEventArgs e);
        public event ElapsedEventHandler Elapsed;
        
     
        /// <summary>
        /// Runs on a thread-pool thread, so it only records that a tick happened; with no Elapsed
        /// handler the tick is dropped.
        /// </summary>
        protected virtual void OnElapsedEvent(Object sender)
        {
            if (Elapsed != null)
            {
                sender2 = sender;
            }
        }

        /// <summary>
        /// Raises Elapsed on every call, so handlers must treat a null sender as no tick, and
        /// Elapsed must have a handler or this throws. ElapsedTime is the stopwatch total in
        /// milliseconds, which Pause keeps and Stop resets.
        /// </summary>
        public void Tick(GameTime gameTime)
        {
            ElapsedEventArgs e = new ElapsedEventArgs(stopwatch.ElapsedMilliseconds);
            // The tick is taken and cleared at once, so one arriving meanwhile is kept for the next call.
            Elapsed(Interlocked.Exchange(ref sender2, null), e);
        }

        public class ElapsedEventArgs : EventArgs
        {
            private readonly double elapsedTime;
            public ElapsedEventArgs(double elapsedTime)
            {
                this.elapsedTime = elapsedTime;
            }

            public double ElapsedTime
            {
                get { return this.elapsedTime; }
            }
        }

        public int Interval
        {
            // Storing a value does not reschedule a running timer; it applies at the next Start.
            set { this.interval = value; }
            get { return this.interval; }
        }

        public bool Enabled
        {
            set
            {
                if (value)
                    Start();
                else
                    Stop();
            }
            // Reports the stopwatch, so a one-shot timer that has fired reads as disabled.
            get { return (stopwatch.IsRunning); }
        }

        /// <summary>
        /// Resumes the stopwatch from its current total and restarts the full interval; any
        /// exception, such as after Dispose, is swallowed.
        /// </summary>
        public virtual void Start()
        {
            try
            {
               stopwatch.Start();
               timer.Change(this.interval, this.interval);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Same as Start with a new interval, but exceptions reach the caller.
        /// </summary>
        public virtual void Start(int interval)
        {
            this.Interval = interval;
            stopwatch.Start();
            this.timer.Change(this.interval, this.interval);
        }
        public virtual void Pause()
        {
            this.stopwatch.Stop();
            // Start goes on from here: the stopwatch keeps its total and the timer waits.
            this.timer.Change(-1, -1);       // pause
        }
        /// <summary>
        /// Unlike Pause, this sets the elapsed total back to zero.
        /// </summary>
        public virtual void Stop()
        {
            this.stopwatch.Reset();
            this.timer.Change(-1, -1);       // disable
        }

        public virtual void Dispose()
        {
            this.timer.Dispose();            // free up timer resources
        }
    }// end Timer3

    /// <summary>
    /// Timer3 that switches itself off after its first tick. Example: after Start(500), at 500 ms
    /// the tick is recorded, the timer stops and the stopwatch resets, so the next Tick passes this
    /// timer as sender with ElapsedTime 0.
    /// </summary>
    public class OneShotTimer : Timer3
    {
      /// <summary>
      /// Takes the -1 interval of Timer3(), so it needs Start(int) or Interval set before it fires.
      /// </summary>
      public OneShotTimer()
      {
      }
      protected override void OnElapsedEvent(Object sender)
      {
        // Stop runs on the timer thread right after the tick is recorded.
        base.OnElapsedEvent(sender);
        base.Stop();
      }
    }

}
