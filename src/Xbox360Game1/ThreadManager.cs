#region Using Statements
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework;
#endregion

namespace Xbox360Game1
{
    /// <summary>
    /// Runs each ThreadCode it is given over and over on its own background thread (the physics
    /// step, the AI cycle and the timer poll) until the thread is killed. A thread is known by the
    /// slot index AddThread2 returns; a killed slot is reused by the next AddThread2.
    /// </summary>
    public class ThreadManager : GameComponent
    {
        class ThreadPair
        {
            public Thread thread;
            public ThreadCode code;
            public volatile bool alive = true;
        }

        List<ThreadPair> threads = new List<ThreadPair>();

        public ThreadManager(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// Number of thread slots, killed ones included; slot indices run from 0 to Count - 1.
        /// </summary>
        public int Count
        {
            get { lock (threads) return threads.Count; }
        }

        /// <summary>
        /// Starts code in a loop, sleeping sleepTime milliseconds after each run (0 only yields),
        /// and returns the slot index. hardwareThread picked the Xbox 360 core the thread was
        /// pinned to; the PC leaves the choice to the scheduler.
        /// </summary>
        public int AddThread2(ThreadCode code, int sleepTime, int hardwareThread)
        {
            ThreadPair pair = new ThreadPair();
            pair.code = code;
            pair.thread = new Thread(() => Run(pair, sleepTime));
            pair.thread.IsBackground = true;
            int index;
            lock (threads)
            {
                index = threads.FindIndex(t => !t.alive);
                if (index == -1)
                {
                    index = threads.Count;
                    threads.Add(pair);
                }
                else
                    threads[index] = pair;
            }
            pair.thread.Start();
            return index;
        }

        void Run(ThreadPair pair, int sleepTime)
        {
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan last = TimeSpan.Zero;
            while (pair.alive)
            {
                TimeSpan now = clock.Elapsed;
                pair.code(new GameTime(now, now - last));
                last = now;
                Thread.Sleep(sleepTime);
            }
        }

        /// <summary>
        /// Stops the thread in slot index after its current run and waits for it to end, so its
        /// code is no longer running when this returns. An empty or unknown slot is ignored.
        /// </summary>
        public void KillThread(int index)
        {
            ThreadPair pair;
            lock (threads)
            {
                if (index < 0 || index >= threads.Count)
                    return;
                pair = threads[index];
            }
            pair.alive = false;
            if (pair.thread != Thread.CurrentThread)
                pair.thread.Join();
        }

        /// <summary>
        /// The game is gone (it may have failed before its exit menu killed the threads): so are its threads.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            for (int i = 0; i < Count; i++)
                KillThread(i);
            base.Dispose(disposing);
        }
    }
}
