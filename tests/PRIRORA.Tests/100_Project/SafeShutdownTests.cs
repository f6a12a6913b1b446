using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using Xunit;

namespace PRIRORA.Tests.ProjectLib
{
    /// <summary>
    /// The server's safe shutdown of its clients: each client is put into shutdown mode, its items
    /// are shut down and waited for, and it is left waiting for a load.
    /// </summary>
    public class SafeShutdownTests
    {
        /// <summary>A project client that records the calls the server's requests make on it.</summary>
        private class RecordingClient : RealProxy
        {
            private readonly ItemStatusData[] items;
            private readonly string failingItem;
            public readonly List<string> Calls = new List<string>();

            public RecordingClient(ItemStatusData[] items, string failingItem = null) : base(typeof(IProjectClient))
            {
                this.items = items;
                this.failingItem = failingItem;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Calls.Add(call.MethodName + "(" + string.Join(",", call.Args) + ")");
                if (failingItem != null && call.MethodName == nameof(IProjectClient.SafeShutdownProjectItem) && (string)call.Args[0] == failingItem)
                {
                    return new ReturnMessage(new InvalidOperationException("item refuses to shut down"), call);
                }
                object result = call.MethodName == nameof(IProjectClient.GetAllProjectItemsStatus) ? items : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>A proxy for a client in the server's process: requests run on the client and reply at once.</summary>
        private sealed class InProcessProxy : ProxyClient
        {
            private readonly IProjectClient client;

            public InProcessProxy(string tag, RecordingClient client)
                : base(new ProxyClientDetails(ComponentType.FrontPanel, "Desk", "127.0.0.1", "Group", 1, true) { TagName = tag }, Guid.NewGuid())
            {
                this.client = (IProjectClient)client.GetTransparentProxy();
                RxManager = new RequestRxManager();
            }

            public override ProxyClient Clone() => this;

            public override bool CommsReady => true;

            protected override void ExecuteWorkRequest(ClientWorkRequest request)
            {
                request.Execute(client);
                ReceiveRequestReply(request);
            }

            protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request) => ProcessingStatus.Idle;
        }

        /// <summary>A proxy whose client accepts a request and then reports Busy for ever.</summary>
        private sealed class StuckProxy : ProxyClient
        {
            public StuckProxy()
                : base(new ProxyClientDetails(ComponentType.FrontPanel, "Desk", "127.0.0.1", "Group", 1, true) { TagName = "RemoteFrontPanel1" }, Guid.NewGuid())
            {
                RxManager = new RequestRxManager();
            }

            public readonly System.Threading.ManualResetEventSlim Polled = new System.Threading.ManualResetEventSlim();

            public override ProxyClient Clone() => this;

            public override bool CommsReady => true;

            protected override void ExecuteWorkRequest(ClientWorkRequest request)
            {
            }

            protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
            {
                Polled.Set();
                return ProcessingStatus.Busy;
            }
        }

        [Fact]
        public void CancellingARequestWhileTheClientStaysBusyEndsTheRequest()
        {
            var proxy = new StuckProxy();
            var request = new GetItemsStatusWorkRequest("RemoteFrontPanel1", ItemsGetMode.NoMergeRequests);
            var run = System.Threading.Tasks.Task.Run(() => proxy.ProcessRequest(request));
            Assert.True(proxy.Polled.Wait(5000));

            proxy.CancelAnyCurrentRequest();

            Assert.True(((System.IAsyncResult)run).AsyncWaitHandle.WaitOne(5000), "ProcessRequest still waits on a busy client after the cancel");
            Assert.IsAssignableFrom<OperationCanceledException>(run.Exception.InnerException);
            Assert.Equal(RequestStatus.ExecutedWithError, request.Status);
        }

        private static ItemStatusData Item(string name, ProjectItemType type = ProjectItemType.PermanentNonIndexing) =>
            new ItemStatusData(name, name + ".dat", type, ModificationStatus.None, 1);

        [Fact]
        public void EveryClientShutsDownItsItemsLastFirstAndIsLeftWaitingForALoad()
        {
            var desk = new RecordingClient(new[] { Item("Routing"), Item("Scene 3", ProjectItemType.TemporaryIndexed), Item("Cues", ProjectItemType.PermanentIndexing) });
            var remote = new RecordingClient(new ItemStatusData[0]);
            var shutdown = new SafeShutdownClientsWorkElement(7, "Safe shutdown all clients",
                new ProxyClient[] { new InProcessProxy("LocalFrontPanel1", desk), new InProcessProxy("RemoteFrontPanel1", remote) });

            shutdown.Run();

            // The items are read while the steps are built, before the first step runs; the
            // dynamically added collection member (Scene 3) is left to its master item.
            Assert.Equal(new[]
            {
                "GetAllProjectItemsStatus(False)", "NotifyCommandModeChange(BusyShuttingDown)",
                "SafeShutdownProjectItem(Cues)", "SafeShutdownProjectItem(Routing)",
                "WaitForSafeShutdownCompletion(Cues)", "WaitForSafeShutdownCompletion(Routing)",
                "NotifyCommandModeChange(BusyLoadingOrClearing)"
            }, desk.Calls.ToArray());
            Assert.Equal(new[] { "GetAllProjectItemsStatus(False)", "NotifyCommandModeChange(BusyShuttingDown)", "NotifyCommandModeChange(BusyLoadingOrClearing)" }, remote.Calls.ToArray());
            Assert.Equal(100, shutdown.CompletionPercent);
        }

        [Fact]
        public void AnItemThatFailsToShutDownStopsTheShutdownWithAnError()
        {
            var desk = new RecordingClient(new[] { Item("Routing"), Item("Cues") }, failingItem: "Cues");
            var remote = new RecordingClient(new[] { Item("Routing") });
            var shutdown = new SafeShutdownClientsWorkElement(8, "Safe shutdown all clients",
                new ProxyClient[] { new InProcessProxy("LocalFrontPanel1", desk), new InProcessProxy("RemoteFrontPanel1", remote) });
            var errors = new List<WorkElementErrorEventArgs>();
            shutdown.WorkElementStatusChange += (s, e) => { if (e is WorkElementErrorEventArgs error) errors.Add(error); };

            Assert.ThrowsAny<InvalidOperationException>(() => shutdown.Run());

            Assert.Equal("SafeShutdownProjectItem(Cues)", desk.Calls.Last());
            Assert.Empty(remote.Calls);
            Assert.NotEmpty(errors);
        }
    }
}
