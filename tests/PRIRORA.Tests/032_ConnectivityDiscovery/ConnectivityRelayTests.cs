using System;
using System.Collections.Generic;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.ConnectivityDiscovery
{
    /// <summary>
    /// A connectivity setter (NodeQueue) registers itself with the shared relay (AssistantScope),
    /// which hands its mode and connection changes on to subscribers and its mode requests back.
    /// </summary>
    public class ConnectivityRelayTests
    {
        private class Setter : NodeQueue
        {
            public readonly List<FileCollection> Requests = new List<FileCollection>();
            public override void GenerateReference(FileCollection mode) => Requests.Add(mode);
            public void Report(FileCollection mode, bool active) { CleanDockingPane = mode; SplitFunction = active; }
        }

        [Fact]
        public void RelayForwardsTheOneSettersChangesAndRequests()
        {
            var relay = Singleton<AssistantScope>.Instance;
            var modes = new List<FileCollection>();
            var active = new List<bool>();
            relay.InsertForm(m => modes.Add(m));
            relay.CleanDeployment(a => active.Add(a));
            Assert.Equal(FileCollection.queryID, relay.UpdateBitmap);
            Assert.False(relay.OrderQueue);

            var setter = new Setter();
            setter.Report(FileCollection.activeFont, true);
            relay.DeleteSymbol(FileCollection.queryID);

            Assert.Equal(new List<FileCollection> { FileCollection.activeFont }, modes);
            Assert.Equal(new List<bool> { true }, active);
            Assert.Equal(FileCollection.activeFont, relay.UpdateBitmap);
            Assert.True(relay.OrderQueue);
            Assert.Equal(new List<FileCollection> { FileCollection.queryID }, setter.Requests);

            // Only one setter may ever register.
            Assert.Throws<InvalidOperationException>(() => new Setter());
        }
    }
}
