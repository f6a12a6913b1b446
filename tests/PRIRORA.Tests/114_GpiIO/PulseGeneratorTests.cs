using System.Diagnostics;
using System.Threading;
using PRIRORA.GpiIO;
using Xunit;

namespace PRIRORA.Tests.GpiIO
{
    public class PulseGeneratorTests
    {
        [Fact]
        public void ConfigurePulse_CallsBackWithIndexAndStateOnceThePulseTimeHasPassed()
        {
            PulseEventArgs ended = null;
            using (var done = new ManualResetEventSlim())
            {
                var watch = Stopwatch.StartNew();
                PulseGenerator.Instance.ConfigurePulse(4, true, e => { ended = e; done.Set(); });

                Assert.True(done.Wait(5000));
                Assert.True(watch.ElapsedMilliseconds >= 400, watch.ElapsedMilliseconds.ToString());
            }
            Assert.Equal(4, ended.Index);
            Assert.True(ended.State);
        }

        [Fact]
        public void ConfigurePulse_FinishesPulsesInTheOrderGiven()
        {
            var order = new System.Collections.Concurrent.ConcurrentQueue<int>();
            using (var done = new CountdownEvent(2))
            {
                PulseGenerator.Instance.ConfigurePulse(1, false, e => { order.Enqueue(e.Index); done.Signal(); });
                PulseGenerator.Instance.ConfigurePulse(2, false, e => { order.Enqueue(e.Index); done.Signal(); });

                Assert.True(done.Wait(5000));
            }
            Assert.Equal(new[] { 1, 2 }, order.ToArray());
        }

        [Fact]
        public void ConfigurePulse_AThrowingCallbackDoesNotDropTheRestOfItsBatch()
        {
            using (var done = new ManualResetEventSlim())
            {
                // Queued from a callback, on the pulse thread, so both wait in one batch.
                PulseGenerator.Instance.ConfigurePulse(1, false, first =>
                {
                    PulseGenerator.Instance.ConfigurePulse(2, false, e => { throw new System.InvalidOperationException(); });
                    PulseGenerator.Instance.ConfigurePulse(3, false, e => done.Set());
                });

                Assert.True(done.Wait(5000));
            }
        }
    }
}
