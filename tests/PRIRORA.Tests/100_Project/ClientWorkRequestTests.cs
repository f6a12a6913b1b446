using System;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using Xunit;

namespace PRIRORA.Tests.ProjectLib
{
    public class ClientWorkRequestTests
    {
        /// <summary>A project client whose item-status query answers with the given function.</summary>
        private class ClientProxy : RealProxy
        {
            private readonly Func<bool, object> status;

            public ClientProxy(Func<bool, object> status) : base(typeof(IProjectClient)) { this.status = status; }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Assert.Equal(nameof(IProjectClient.GetAllProjectItemsStatus), call.MethodName);
                return new ReturnMessage(status((bool)call.Args[0]), null, 0, call.LogicalCallContext, call);
            }

            public static IProjectClient Of(Func<bool, object> status) => (IProjectClient)new ClientProxy(status).GetTransparentProxy();
        }

        [Fact]
        public void ItemStatusRequestStampsEachItemWithTheProxyClientTag()
        {
            bool? merged = null;
            var client = ClientProxy.Of(merge =>
            {
                merged = merge;
                return new[] { new ItemStatusData("Routing", "Routing.dat", ProjectItemType.PermanentNonIndexing, ModificationStatus.Unsaved, 2) };
            });
            var request = new GetItemsStatusWorkRequest("LocalFrontPanel1", ItemsGetMode.MergeRequests);

            request.Execute(client);

            Assert.Equal(RequestStatus.ExecutedOk, request.Status);
            Assert.True(merged);
            var item = Assert.IsType<ProjectItemStatusData>(request.OutputData.Single());
            Assert.Equal("LocalFrontPanel1", item.ClientName);
            Assert.Equal("Routing", item.ItemName);
        }

        [Fact]
        public void ClientFailuresEndInTheStatusNotInAnException()
        {
            var userError = new GetItemsStatusWorkRequest("AS", ItemsGetMode.NoMergeRequests);
            userError.Execute(ClientProxy.Of(m => throw new WorkRequestErrorException("Item is locked")));
            var otherError = new GetItemsStatusWorkRequest("AS", ItemsGetMode.NoMergeRequests);
            otherError.Execute(ClientProxy.Of(m => throw new InvalidOperationException("boom")));

            Assert.Equal(RequestStatus.ExecutedWithError, userError.Status);
            Assert.Equal("Item is locked", userError.StatusString);
            Assert.Equal(RequestStatus.ExecutedWithError, otherError.Status);
            Assert.Equal("Showfile command error.", otherError.StatusString);
            Assert.Contains("boom", otherError.ExceptionDetailsString);
        }

        [Fact]
        public void ProjectItemsRequestSurvivesTheProtobufRoundTrip()
        {
            ClientWorkRequest copy = ProtoBuf.Serializer.DeepClone<ClientWorkRequest>(new GetProjectItemsWorkRequest("AS"));

            Assert.IsType<GetProjectItemsWorkRequest>(copy);
        }
    }
}
