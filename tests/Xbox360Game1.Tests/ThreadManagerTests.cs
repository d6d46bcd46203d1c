using System.Threading;
using Xbox360Game1;
using Xunit;

namespace Xbox360Game1.Tests
{
    public class ThreadManagerTests
    {
        // Reset and the menus kill the physics and AI loops before the level changes under them,
        // and the exit path passes 5, an affinity number, as a slot.
        [Fact]
        public void KilledThreadNeverRunsAgainAndStrayIndicesAreIgnored()
        {
            ThreadManager manager = new ThreadManager(null);
            int runs = 0;
            int index = manager.AddThread2(gameTime => Interlocked.Increment(ref runs), 0, 5);
            while (Volatile.Read(ref runs) < 3)
                Thread.Sleep(1);

            manager.KillThread(5);
            manager.KillThread(index);
            int afterKill = Volatile.Read(ref runs);
            Thread.Sleep(50);

            Assert.Equal(afterKill, Volatile.Read(ref runs));
        }
    }
}
