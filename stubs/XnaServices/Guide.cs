// Stands in for XNA's Microsoft.Xna.Framework.GamerServices.Guide and GamerServicesComponent: the
// console's own overlay UI. The keyboard box collects what is typed into the game window until Enter
// (Esc cancels); the message box prints to standard output and takes the button from keys 1..N (Esc,
// or Backspace, the virtual pad's B, as B cancels the console's box: none). Both are read each frame by GamerServicesComponent.Update, which also runs the callbacks of
// finished requests. IsTrialMode answers true: nothing is ever bought here.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        Error,
        Warning
    }

    public static class Guide
    {
        static GuideResult open;                // the box on screen, null when none
        static string[] openButtons;            // its buttons; null for the keyboard box
        static readonly StringBuilder typed = new StringBuilder();
        static readonly List<GuideResult> finished = new List<GuideResult>();

        /// <summary>
        /// The purchase check: true (trial, unpaid). Only a test's own call sets it otherwise.
        /// </summary>
        public static bool IsTrialMode { get; set; } = true;

        public static bool IsVisible
        {
            get { return open != null; }
        }

        // The one local gamer is always signed in, so there is nothing to show.
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        // There is no marketplace: nothing is bought and IsTrialMode stays as it is.
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return StorageDevice.BeginShowSelector(player, callback, state);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return StorageDevice.EndShowSelector(result);
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description,
            string defaultText, AsyncCallback callback, object state)
        {
            Open(callback, state, null);
            typed.Clear().Append(defaultText);
            Console.WriteLine(title + "\n" + description + "\n(type in the game window; Enter accepts, Esc cancels)");
            return open;
        }

        /// <summary>
        /// The text typed, or null when the box was cancelled.
        /// </summary>
        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return (string)((GuideResult)result).Value;
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text,
            IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Open(callback, state, new List<string>(buttons).ToArray());
            Console.WriteLine(title + "\n" + text);
            for (int i = 0; i < openButtons.Length; i++)
                Console.WriteLine("  " + (i + 1) + ": " + openButtons[i]);
            Console.WriteLine("  Esc or Backspace: none");
            return open;
        }

        /// <summary>
        /// The index of the button picked, or null when the box was dismissed with Esc or Backspace.
        /// </summary>
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)((GuideResult)result).Value;
        }

        static void Open(AsyncCallback callback, object state, string[] buttons)
        {
            if (open != null)
                throw new InvalidOperationException("The Guide is already visible.");
            open = new GuideResult(callback, state);
            openButtons = buttons;
        }

        /// <summary>
        /// Marks a request done; its callback runs in the next GamerServicesComponent.Update.
        /// </summary>
        internal static void Finish(GuideResult result, object value)
        {
            result.Value = value;
            result.IsCompleted = true;
            lock (finished)
                finished.Add(result);
        }

        internal static void TextInput(char character, Keys key)
        {
            if (open == null || openButtons != null)
                return;
            if (key == Keys.Back || character == '\b')
            {
                if (typed.Length > 0)
                    typed.Length--;
            }
            else if (!char.IsControl(character))
                typed.Append(character);
        }

        internal static void Update(KeyboardState now, KeyboardState before)
        {
            if (open != null)
            {
                if (Pressed(Keys.Escape, now, before) || (openButtons != null && Pressed(Keys.Back, now, before)))
                    Close(null);
                else if (openButtons == null)
                {
                    if (Pressed(Keys.Enter, now, before))
                        Close(typed.ToString());
                }
                else
                {
                    for (int i = 0; i < openButtons.Length && i < 9; i++)
                        if (Pressed(Keys.D1 + i, now, before) || Pressed(Keys.NumPad1 + i, now, before))
                        {
                            Close(i);
                            break;
                        }
                }
            }

            GuideResult[] due;
            lock (finished)
            {
                due = finished.ToArray();
                finished.Clear();
            }
            foreach (GuideResult result in due)
                if (result.Callback != null)
                    result.Callback(result);
        }

        static bool Pressed(Keys key, KeyboardState now, KeyboardState before)
        {
            return now.IsKeyDown(key) && before.IsKeyUp(key);
        }

        static void Close(object value)
        {
            GuideResult result = open;
            open = null;
            Finish(result, value);
        }
    }

    /// <summary>
    /// The IAsyncResult of the Guide's and the storage device's requests; Value is what End returns.
    /// </summary>
    internal class GuideResult : IAsyncResult
    {
        internal readonly AsyncCallback Callback;
        internal object Value;

        internal GuideResult(AsyncCallback callback, object state)
        {
            Callback = callback;
            AsyncState = state;
        }

        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle
        {
            get { return new ManualResetEvent(IsCompleted); }
        }

        public bool CompletedSynchronously { get; internal set; }

        public bool IsCompleted { get; internal set; }
    }

    public class GamerServicesComponent : GameComponent
    {
        KeyboardState before;

        public GamerServicesComponent(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            Game.Window.TextInput += (sender, e) => Guide.TextInput(e.Character, e.Key);
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            KeyboardState now = Keyboard.GetState();
            Guide.Update(now, before);
            before = now;
            base.Update(gameTime);
        }
    }
}
