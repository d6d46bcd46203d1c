using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Xbox360Game1.Tests
{
    // Runs the real Game1 headless (without DISPLAY, SDL renders offscreen) frame by frame, and
    // presses keys by putting them into the list MonoGame's Keyboard.GetState reads; the game's own
    // VirtualGamePad then copies them into the pad. Saves go to a fresh temporary folder.
    // Tests using it belong to [Collection("Game statics")], so no two games run at once.
    public sealed class GameRunner : IDisposable
    {
        static readonly List<Microsoft.Xna.Framework.Game> finished = new List<Microsoft.Xna.Framework.Game>();
        public readonly Game1 Game;
        public readonly Microsoft.Xna.Framework.Game Running;   // Game, or the game given to the second constructor
        public readonly string SaveRoot;
        readonly List<Keys> keys;
        readonly MethodInfo pollEvents;
        readonly object platform;

        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_NumJoysticks();
        [DllImport("libSDL2-2.0.so.0")] static extern bool SDL_JoystickIsVirtual(int deviceIndex);
        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickDetachVirtual(int deviceIndex);

        /// <summary>
        /// A new Game1, as Program.Main makes it. The statics a process starts with (the profile,
        /// the timers, the Guide) are set back first, since earlier games in this process changed them.
        /// </summary>
        public GameRunner()
            : this(null)
        {
        }

        /// <summary>
        /// Runs the game that create makes (after the reset), or a new Game1 when create is null.
        /// </summary>
        public GameRunner(Func<Microsoft.Xna.Framework.Game> create)
        {
            SaveRoot = Path.Combine(Path.GetTempPath(), "x360test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(SaveRoot);
            Environment.SetEnvironmentVariable("XNA_SAVE_ROOT", SaveRoot);
            foreach (Type type in new[] { typeof(profile), typeof(Timer2), typeof(Guide) })
                ResetStatics(type);
            Running = create == null ? new Game1() : create();
            Game = Running as Game1;
            keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Running);
            pollEvents = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
        }

        // MonoGame's glFinish, loaded with the first graphics device.
        static readonly FieldInfo glFinish = typeof(Microsoft.Xna.Framework.Game).Assembly.GetType("MonoGame.OpenGL.GL").GetField("Finish", BindingFlags.NonPublic | BindingFlags.Static);

        // MonoGame's queue of graphics work that other threads (the game's timer thread) hand to this one.
        static readonly MethodInfo runQueued = typeof(Microsoft.Xna.Framework.Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);

        /// <summary>
        /// Runs n frames; SDL's events (the virtual pad's connection and its state) are taken in
        /// before each one, and the graphics work queued by other threads is done after it, as the
        /// game's own run loop does. Each frame's drawing is finished before the next, as a window's
        /// buffer swap does: offscreen, the software renderer would queue frames and then stall the
        /// game for a minute at once, while the game's clock takes at most half a second of it. The
        /// offscreen window never gets the focus, so the game is told it is active (Game1 pauses
        /// while it is not).
        /// </summary>
        public void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                pollEvents.Invoke(platform, null);
                platform.GetType().GetProperty("IsActive").SetValue(platform, true);
                Running.RunOneFrame();
                ((Delegate)glFinish.GetValue(null)).DynamicInvoke();
                runQueued.Invoke(null, null);
            }
        }

        /// <summary>
        /// Runs frames until done answers true (menu transitions take real time); false if it never
        /// does within the given seconds and at least 100 frames (on a busy machine a frame can
        /// take seconds).
        /// </summary>
        public bool Until(Func<bool> done, double seconds = 60)
        {
            Stopwatch clock = Stopwatch.StartNew();
            for (int frames = 0; !done(); frames++)
            {
                if (clock.Elapsed.TotalSeconds > seconds && frames > 100)
                    return false;
                Frames(1);
            }
            return true;
        }

        /// <summary>
        /// True once the game has called Exit (the platform then ends its run loop).
        /// </summary>
        public bool Exiting
        {
            get { return (int)platform.GetType().GetField("_isExiting", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(platform) > 0; }
        }

        /// <summary>
        /// Holds the key down for some frames, then lets it go for as many.
        /// </summary>
        public void Press(Keys key, int frames = 3)
        {
            keys.Add(key);
            Frames(frames);
            keys.Remove(key);
            Frames(frames);
        }

        /// <summary>
        /// Holds the key down until done answers true (as Until), then lets it go.
        /// </summary>
        public void Hold(Keys key, Func<bool> done)
        {
            keys.Add(key);
            Until(done);
            keys.Remove(key);
            Frames(1);
        }

        /// <summary>
        /// Types text into the game window, as SDL's text input events do.
        /// </summary>
        public void Type(string text)
        {
            MethodInfo onTextInput = typeof(GameWindow).GetMethod("OnTextInput", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (char c in text)
                onTextInput.Invoke(Running.Window, new object[] { new TextInputEventArgs(c, Keys.None) });
        }

        /// <summary>
        /// A field of the game or of another object, public or not (Game1 keeps its parts private).
        /// </summary>
        public static T Get<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        public T Get<T>(string name)
        {
            return Get<T>(Game, name);
        }

        // The first values of the statics of each type reset, taken before any game here ran.
        static readonly Dictionary<FieldInfo, object> firstValues = new Dictionary<FieldInfo, object>();

        internal static void ResetStatics(Type type)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
            {
                if (field.IsLiteral)
                    continue;
                object value = field.GetValue(null);
                if (value is System.Collections.IList && !(value is Array))
                    ((System.Collections.IList)value).Clear();      // lists are emptied, not replaced
                else if (!field.IsInitOnly)
                {
                    if (!firstValues.ContainsKey(field))
                        firstValues[field] = value;                 // a struct is kept as a copy
                    field.SetValue(null, firstValues[field]);
                }
            }
        }

        public void Dispose()
        {
            keys.Clear();
            // The game's worker threads (the timer loop never sleeps) end as the Exit menu ends them.
            if (Game != null)
            {
                ThreadManager threads = Get<ThreadManager>("tmgr2");
                for (int i = 0; i < threads.Count; i++)
                    threads.KillThread(i);
            }
            // The game is left undisposed, and kept from the finalizers: closing its window unloads
            // the GL driver, whose entry points MonoGame keeps for the next game in this process.
            // Its graphics device goes, and its GL context with it (with every texture it holds,
            // some 300 MB a game), as MonoGame's run loop deletes the contexts of disposed devices.
            // Its music handler is let go.
            finished.Add(Running);
            Running.GraphicsDevice.Dispose();
            typeof(Microsoft.Xna.Framework.Graphics.GraphicsDevice).GetMethod("DisposeContexts", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            if (Game != null)
                MediaPlayer.MediaStateChanged -= Get<MusicPlayer>("theAudio").MediaPlayer_MediaStateChanged;
            MediaPlayer.Stop();
            // Its pad stand-in goes too, so the next game's attaches a fresh one.
            for (int i = SDL_NumJoysticks() - 1; i >= 0; i--)
                if (SDL_JoystickIsVirtual(i))
                    SDL_JoystickDetachVirtual(i);
            pollEvents.Invoke(platform, null);
            Directory.Delete(SaveRoot, true);
        }
    }
}
