/*
 * Keeps a static list of Timer3 objects and ticks them from the game loop through actionTimer,
 * which also carries out get, pause, resume and kill requests. Each method ending in 2 sets a
 * volatile flag and spins until actionTimer clears it. Those methods must run on another thread
 * while actionTimer keeps being called, or they never return; the plain methods act on the list
 * directly.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
#endregion

namespace Xbox360Game1
{
    public static class Timer2
    {
        private static List<TimerEntry> ourTimers = new List<TimerEntry>();

        public static Exception exc = null;

        /// <summary>
        /// The spinning methods set these request flags and actionTimer clears them; volatile makes
        /// each spin loop reread its flag.
        /// </summary>
        private static volatile bool get = false;
        private static volatile bool pause = false;
        private static volatile bool resume = false;
        private static volatile bool kill = false;
        /// <summary>
        /// theTime carries the interval from TimerGet2 to actionTimer, and theTimer carries the new
        /// timer back.
        /// </summary>
        private static int theTime = 0;

        /// <summary>
        /// actionTimer ticks this apart from the list, and pausing, resuming and killing never
        /// touch it.
        /// </summary>
        public static Timer3 ourTimer;

        /// <summary>
        /// enabled holds the state TimerPause saves for TimerResume to restore; a new entry starts
        /// false.
        /// </summary>
        private struct TimerEntry
        {
            public Timer3 theTimer;
            public bool enabled;

            public TimerEntry(int interval)
            {
                theTimer = new Timer3(interval);
                enabled = false;
            }
        }

        public static volatile bool threadSwitch = false;

        private static Timer3 theTimer;

        public static void actionTimer(GameTime gameTime)
        {
            try
            {
                // threadSwitch is true only while timers are ticking.
                threadSwitch = true;
                for (int i = 0; i < ourTimers.Count; i++)
                {
                    // List timers are skipped while the profile is paused.
                    if (ourTimers[i].theTimer.Enabled && ourTimers[i].theTimer.sender2 != null && profile.isPaused == false)
                        ourTimers[i].theTimer.Tick(gameTime);
                }
                // ourTimer ignores the pause and is checked once each pass, with or without list
                // timers.
                if (ourTimer != null && ourTimer.Enabled && ourTimer.sender2 != null)
                    ourTimer.Tick(gameTime);
                threadSwitch = false;

                // Requests made through the blocking methods on other threads are carried out here,
                // on this thread, by the plain methods.
                if (get == true)
                {
                    theTimer = TimerGet(theTime);
                    get = false;
                }
                if (pause == true)
                {
                    TimerPause();
                    pause = false;
                }
                if (resume == true)
                {
                    TimerResume();
                    resume = false;
                }
                if (kill == true)
                {
                    TimerKill();
                    kill = false;
                }
            }
            catch (Exception e)
            {
                // The error is kept in exc; the timers not reached run on the next pass.
                exc = e;
            }
        }

        public static Timer3 TimerGet2(int interval)
        {
            theTime = interval;
            get = true;
            // theTimer is read only after actionTimer has stored it and cleared get.
            while (get == true) { }

            return theTimer;
                
        }

        public static Timer3 TimerGet(int interval)
        {
            // Timers are appended, so the list keeps creation order and the new one is last.
            ourTimers.Add(new TimerEntry(interval));
            return ourTimers[ourTimers.Count - 1].theTimer;
        }

        public static void TimerPause2()
        {
            pause = true;
            while (pause == true) { }

        }

        public static void TimerPause()
        {
            try
            {
                for (int i = 0; i < ourTimers.Count; i++)
                {
                    // TimerEntry is a struct, so the entry is copied, changed and written back;
                    // changing ourTimers[i].enabled in place would not compile.
                    TimerEntry temp = ourTimers[i];
                    // Pausing twice without a resume saves whatever Enabled reads after the first
                    // Stop, so the first saved states are lost.
                    temp.enabled = ourTimers[i].theTimer.Enabled;
                    temp.theTimer.Stop();
                    ourTimers[i] = temp;
                }
            }
            catch
            {
                
            }
        }

        public static void TimerResume2()
        {
            resume = true;
            while (resume == true) { }

        }

        public static void TimerResume()
        {
            try
            {
                for (int i = 0; i < ourTimers.Count; i++)
                {
                    TimerEntry temp = ourTimers[i];
                    temp.theTimer.Enabled = temp.enabled;
                    ourTimers[i] = temp;
                }
            }
            catch
            {
                
            }
        }

        public static void TimerKill2()
        {
            kill = true;
            while (kill == true) { }

        }

        public static void TimerKill()
        {
            try
            {
                // Walking backward keeps RemoveAt from shifting entries not yet visited.
                for (int i = ourTimers.Count - 1; i >= 0; i--)
                {
                    ourTimers[i].theTimer.Dispose();
                    ourTimers.RemoveAt(i);
                }
            }
            catch
            {
                
            }
        }
    }
}
