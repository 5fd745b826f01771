/*
 * Tests how Program.TakeProfile picks a profile and how Updater.CleanupPrevious removes update
 * leftovers. Other launchers are imitated by threads that hold the named mutexes
 * "TalleTro.Launcher.Perfil1" to "Perfil10". The tests expect TakeProfile to return the mutex it
 * took and to set AppConfig.Profile, and they release that mutex themselves.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

// The forms and the profile mutexes are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalleTro.Launcher.Tests
{
    public class ProfileTests
    {
        // Another launcher holding a profile: under Mono named mutexes are per process, so a thread stands in.
        private sealed class Holder : IDisposable
        {
            /// <summary>
            /// Set by Dispose to let the holding thread release its mutex and end.
            /// </summary>
            private readonly ManualResetEvent release = new ManualResetEvent(false);
            private readonly Thread thread;

            public Holder(int profile)
            {
                // The constructor waits on this, so the mutex is surely owned before the test goes
                // on.
                var taken = new ManualResetEvent(false);
                thread = new Thread(() =>
                {
                    using (var m = new Mutex(true, "TalleTro.Launcher.Perfil" + profile))
                    {
                        taken.Set();
                        release.WaitOne();
                        // ReleaseMutex has to run on the owning thread, which is why that thread
                        // stays alive until Dispose.
                        m.ReleaseMutex();
                    }
                });
                thread.Start();
                taken.WaitOne();
            }

            /// <summary>
            /// Safe to call twice: the event is already set and Join on a finished thread returns
            /// at once. The first test relies on this when holders[3] is disposed again in finally.
            /// </summary>
            public void Dispose() { release.Set(); thread.Join(); }
        }

        /// <summary>
        /// The mutex is released on the test thread, which took it inside TakeProfile.
        /// </summary>
        private static void Free(Mutex m) { m.ReleaseMutex(); m.Dispose(); }

        [Fact]
        public void TakesTheFirstFreeProfileAndNoneWhenAllTenAreTaken()
        {
            var holders = new Holder[10];
            for (int p = 1; p <= 10; p++) holders[p - 1] = new Holder(p);
            try
            {
                // With all ten profiles held, the test expects null.
                Assert.Null(Program.TakeProfile(0, false));
                holders[3].Dispose();
                // A profile asked for without --aguardar is not honoured.
                Mutex m = Program.TakeProfile(7, false);
                Assert.Equal(4, AppConfig.Profile);
                Free(m);
            }
            finally { foreach (var h in holders) h.Dispose(); }
        }

        [Fact]
        public void WaitsForTheRequestedProfileAndFallsBackOutsideOneToTen()
        {
            var holder = new Holder(3);
            // The holder lets go after 500 ms, so TakeProfile(3, true) has to block until then.
            new Thread(() => { Thread.Sleep(500); holder.Dispose(); }).Start();
            Mutex m = Program.TakeProfile(3, true);
            Assert.Equal(3, AppConfig.Profile);
            Free(m);

            using (new Holder(1))
            {
                // 11 is outside 1 to 10, and with profile 1 held the test expects profile 2.
                m = Program.TakeProfile(11, true);
                Assert.Equal(2, AppConfig.Profile);
                Free(m);
            }
        }

        [Fact]
        public void CleanupRemovesWhatAnUpdateLeftBehind()
        {
            // Writes into the test's own output folder: the ".old" file must be deleted and the
            // other file kept.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string old = Path.Combine(dir, "cef", "libcef.dll.old"), kept = Path.Combine(dir, "cef", "keep.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(old));
            File.WriteAllText(old, "");
            File.WriteAllText(kept, "");
            Updater.CleanupPrevious();
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(kept));
            File.Delete(kept);
        }
    }
}
