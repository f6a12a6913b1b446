using System;
using System.Collections.Concurrent;
using System.Threading;
using PRIRORA.AssignerInterface;
using Xunit;

namespace PRIRORA.Tests.AssignerInterface
{
    public class AssignerSyncronisationContextTests
    {
        [Fact]
        public void PostedWorkRunsInOrderOnTheContextsOwnThread()
        {
            using (var context = new AssignerSyncronisationContext("assigner queue"))
            {
                var seen = new BlockingCollection<string>();
                context.Post(_ => seen.Add("1 " + Thread.CurrentThread.Name), null);
                context.Post(state => seen.Add("2 " + state), "second");

                Assert.True(seen.TryTake(out string first, TimeSpan.FromSeconds(10)));
                Assert.Equal("1 assigner queue", first);
                Assert.True(seen.TryTake(out string second, TimeSpan.FromSeconds(10)));
                Assert.Equal("2 second", second);
            }
        }

        [Fact]
        public void SendReturnsOnlyAfterTheWorkHasRunOnTheQueueThread()
        {
            using (var context = new AssignerSyncronisationContext("assigner send queue"))
            {
                string ranOn = null;
                context.Send(_ => { Thread.Sleep(200); ranOn = Thread.CurrentThread.Name; }, null);

                Assert.Equal("assigner send queue", ranOn);
            }
        }

        [Fact]
        public void AFailingCallbackIsLoggedAndLaterWorkStillRuns()
        {
            using (var context = new AssignerSyncronisationContext("assigner failing queue"))
            {
                var ran = new ManualResetEventSlim();
                context.Post(_ => throw new InvalidOperationException("broken work"), null);
                context.Post(_ => ran.Set(), null);

                Assert.True(ran.Wait(TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void ASendWhoseCallbackThrowsStillReturns()
        {
            using (var context = new AssignerSyncronisationContext("assigner failing send queue"))
            {
                var send = System.Threading.Tasks.Task.Run(() => context.Send(_ => throw new InvalidOperationException("broken work"), null));

                Assert.True(send.Wait(TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void ADisposedContextTakesNoMoreWorkAndDisposesOnce()
        {
            var context = new AssignerSyncronisationContext("assigner disposed queue");
            context.Dispose();
            context.Dispose();

            Assert.Throws<InvalidOperationException>(() => context.Post(_ => { }, null));
        }
    }
}
