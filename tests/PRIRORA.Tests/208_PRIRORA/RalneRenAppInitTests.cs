using System;
using PRIRORA.RalneRen.AppInit;
using Xunit;

namespace PRIRORA.Tests.RalneRenAppInit
{
    public class WaitActionWithProgressTests
    {
        private sealed class Wait : WaitActionWithProgress
        {
            public Wait() : base(86, 95)
            {
            }

            public bool Ran { get; private set; }

            protected override void BlockingWaitAction()
            {
                Ran = true;
                throw new TimeoutException("no clients");
            }
        }

        [Fact]
        public void AWaitThatFailsIsTracedAndTheStartGoesOn()
        {
            var wait = new Wait();

            wait.WaitWhilstSendingProgressToSssClient();

            Assert.True(wait.Ran);
        }
    }
}
