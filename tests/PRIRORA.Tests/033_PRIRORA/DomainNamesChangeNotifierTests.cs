using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using Xunit;

namespace PRIRORA.Tests.ConsoleIO
{
    /// <summary>
    /// The domain names change notifier hands the domains renamed in the node's domains manager to
    /// its handlers in batches.
    /// </summary>
    public class DomainNamesChangeNotifierTests
    {
        private sealed class Handler : IHandlesDomainNameChanges
        {
            public readonly List<Address> Renamed = new List<Address>();
            public readonly ManualResetEventSlim Called = new ManualResetEventSlim();

            public void HandleDomainNameChanges(Address[] renamedDomains)
            {
                lock (Renamed)
                {
                    Renamed.AddRange(renamedDomains);
                }
                Called.Set();
            }
        }

        [Fact]
        public void A_renamed_domain_reaches_the_handlers_in_a_batch()
        {
            var host = new Host(new HostID(0x7E41), "CIORenamed");
            NetManager.Instance.Domains.Register(host);
            var handler = new Handler();
            DomainNamesChangeNotifier.AddHandler(handler);
            try
            {
                host.Name = "CIORenamedTwice";
                host.Name = "CIORenamedThrice";

                Assert.True(handler.Called.Wait(10000));
                lock (handler.Renamed)
                {
                    Assert.Contains(host.Address, handler.Renamed);
                }
            }
            finally
            {
                var handlers = (List<IHandlesDomainNameChanges>)typeof(DomainNamesChangeNotifier)
                    .GetField("handlers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                lock (handlers)
                {
                    handlers.Remove(handler);
                }
            }
        }
    }
}
