/*
 * Drives Timer2's static timer list from the test thread while a ThreadManager thread loops over
 * actionTimer. Each test resets the statics, starts that thread, requests or registers timers,
 * then waits on blocking request calls or on tick counters. Counters are bumped with Interlocked
 * on the timer thread and read with Volatile on the test thread. Every test ends by killing thread
 * 0.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Xunit;

namespace Xbox360Game1.Tests
{
    // Timer2's timers, run by the game's timer thread (a ThreadManager thread looping over
    // actionTimer, as Game1 starts it) while another thread asks for timers.
    [Collection("Game statics")]
    public class TimerTests
    {
        static ThreadManager StartTimerThread()
        {
            // Statics of profile and Timer2 are reset first, so timers or state left by an earlier
            // test in the collection cannot tick or be paused here.
            GameRunner.ResetStatics(typeof(profile));
            GameRunner.ResetStatics(typeof(Timer2));
            ThreadManager threads = new ThreadManager(null);
            threads.AddThread2(Timer2.actionTimer, 0, 1);
            return threads;
        }

        // The blocking request methods return once the timer thread has carried them out.
        static T Within<T>(Func<T> request)
        {
            // The request runs on a pool thread, so a call that never returns fails the test after
            // 30 seconds instead of hanging it; Result is read only after the wait succeeded.
            Task<T> task = Task.Run(request);
            Assert.True(task.Wait(TimeSpan.FromSeconds(30)), "the timer thread never carried out the request");
            return task.Result;
        }

        /// <summary>
        /// Polls every millisecond for up to 30 seconds. done is checked once more after the loop,
        /// so a condition that becomes true right at the deadline still passes.
        /// </summary>
        static bool Until(Func<bool> done)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < 30)
                Thread.Sleep(1);
            return done();
        }

        [Fact]
        public void RequestsFromAnotherThreadAreCarriedOutWithOrWithoutTimers()
        {
            ThreadManager threads = StartTimerThread();
            Timer3 timer = Within(() => Timer2.TimerGet2(10));
            // The timer is enabled by hand, so the pause and resume below show up in Enabled.
            timer.Enabled = true;

            Within(() => { Timer2.TimerPause2(); return 0; });
            Assert.False(timer.Enabled);
            Within(() => { Timer2.TimerResume2(); return 0; });
            Assert.True(timer.Enabled);
            Within(() => { Timer2.TimerKill2(); return 0; });
            Within(() => { Timer2.TimerPause2(); return 0; });
            Assert.True(timer.Enabled);         // no longer in the list
            threads.KillThread(0);
        }

        [Fact]
        public void SharedTimerRunsWithoutListTimersAndIsNotNeededByThem()
        {
            ThreadManager threads = StartTimerThread();
            int listTicks = 0, sharedTicks = 0;
            // TimerGet is called straight from the test thread here, while the test above went
            // through TimerGet2 on a pool thread.
            Timer3 first = Timer2.TimerGet(10), second = Timer2.TimerGet(10);
            first.Elapsed += (sender, e) => { };
            second.Elapsed += (sender, e) => Interlocked.Increment(ref listTicks);
            first.Enabled = second.Enabled = true;
            Assert.True(Until(() => Volatile.Read(ref listTicks) > 0));      // ourTimer unset

            // Emptying the list leaves only the shared timer, so a tick on it shows that ticking
            // does not depend on list entries.
            Within(() => { Timer2.TimerKill2(); return 0; });
            Timer3 shared = new Timer3(10);
            shared.Elapsed += (sender, e) => Interlocked.Increment(ref sharedTicks);
            shared.Enabled = true;
            Timer2.ourTimer = shared;
            Assert.True(Until(() => Volatile.Read(ref sharedTicks) > 0));    // empty list
            threads.KillThread(0);
        }

        [Fact]
        public void FailingCallbackIsKeptAndTheTimersAfterItStillRun()
        {
            ThreadManager threads = StartTimerThread();
            // A shared timer is set here, so the list timers tick with ourTimer present, unlike
            // the first half of the previous test.
            Timer2.ourTimer = new Timer3(10);
            int ticks = 0;
            Timer3 failing = Timer2.TimerGet(10), counting = Timer2.TimerGet(10);
            failing.Elapsed += (sender, e) => throw new InvalidOperationException("tick");
            counting.Elapsed += (sender, e) => Interlocked.Increment(ref ticks);
            failing.Enabled = counting.Enabled = true;

            // counting was registered after the failing timer, so a single tick from it shows the
            // loop went on past the exception.
            Assert.True(Until(() => Volatile.Read(ref ticks) > 0));
            Assert.Equal("tick", Timer2.exc?.Message);
            threads.KillThread(0);
        }
    }
}
