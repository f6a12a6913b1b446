using System.Collections.Concurrent;
using System.ServiceModel.Discovery;
using PRIRORA.ConnectivityDiscoveryLib;
using Xunit;

namespace PRIRORA.Tests.ConnectivityDiscovery
{
    /// <summary>
    /// ServiceDiscovery is the service discovery for one contract: each pass runs one timed find and
    /// reports its completion to subscribers.
    /// </summary>
    [Collection("HostNetwork")]
    public class ServiceDiscoveryTests
    {
        [Fact]
        public void DiscoveryPassReportsCompletion()
        {
            var discovery = new ServiceDiscovery<IServerNameService>();
            var completed = new BlockingCollection<FindCompletedEventArgs>();
            discovery.FindCompleted += (s, e) => completed.Add(e);

            discovery.ReplaceDeployment();
            // A pass already in flight is not started again.
            discovery.ReplaceDeployment();

            // With nobody answering, Mono ends the find with an error; the pass still completes.
            Assert.True(completed.TryTake(out _, 20000));
            Assert.False(completed.TryTake(out _, 2000));

            // Once a pass has reported, the next one can start.
            discovery.ReplaceDeployment();
            Assert.True(completed.TryTake(out _, 20000));
        }
    }
}
