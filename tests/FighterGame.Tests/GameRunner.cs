using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Game = FighterGame.Game;

namespace FighterGame.Tests
{
    /// <summary>
    /// Runs the real game headless (no DISPLAY: SDL draws offscreen) one frame at a time, and
    /// presses keys by putting them into the list MonoGame's Keyboard.GetState() reads.
    /// </summary>
    sealed class GameRunner : IDisposable
    {
        readonly List<Keys> keys;
        public readonly Game Game;

        // A fresh save root unless a test passes the one an earlier game saved to.
        public GameRunner(string saveRoot = null)
        {
            SaveRoot = saveRoot ?? Path.Combine(Path.GetTempPath(), "fighter-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XNA_SAVE_ROOT", SaveRoot);
            // What the game keeps in statics starts as in a new process.
            Game.tutorial = new tutorial();
            Game = new Game();
            // The game's platform hands Keyboard the list that its key events fill.
            keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Game.RunOneFrame();
            Game.IsFixedTimeStep = false;
        }

        public string SaveRoot { get; private set; }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++) Game.RunOneFrame();
        }

        // Held for one frame, then released for one.
        public void Press(params Keys[] presses)
        {
            foreach (Keys key in presses)
            {
                keys.Add(key);
                Frames(1);
                keys.Remove(key);
                Frames(1);
            }
        }

        public void Hold(Keys key, int frames)
        {
            keys.Add(key);
            Frames(frames);
            keys.Remove(key);
            Frames(1);
        }

        // Frames until the game gets there (a turn's effects and camera moves take a few hundred).
        public void Until(Func<bool> reached)
        {
            for (int i = 0; i < 3000 && !reached(); i++) Frames(1);
            Assert.True(reached());
        }

        // The splash, then A claims the keyboard player and the saved records are loaded.
        public void ToModeSelect()
        {
            Frames(125);
            Press(Keys.A);
            Frames(3);
        }

        // A private field of the game, or a field of one ("InputState.padnum_decided").
        public T Get<T>(string path)
        {
            object value = Game;
            foreach (string name in path.Split('.'))
                value = value.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(value);
            return (T)value;
        }

        // The game is left undisposed (about 200 MB until the run ends): a new game made after a
        // disposed one crashed the test host here (SIGSEGV in native code).
        public void Dispose()
        {
            keys.Clear();
        }
    }
}
