using System;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.IO;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo.Device.TxBuffering;
using Xunit;

namespace PRIRORA.Tests.LiveAudioServer
{
    /// <summary>
    /// The server's exported global TX buffering request (which 049's buffering bootstrap imports): buffering is
    /// requested while the snapshot manager (013's MenuItemType) fires a recall, and withdrawn when the fire ends.
    /// </summary>
    public class SnapshotRecallTxBufferingTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static void Fire(object manager, string method, params object[] args) =>
            manager.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(manager, args);

        [Fact]
        public void BufferingIsRequestedWhileASnapshotIsBeingRecalled()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                // A fresh assigner, so the recall state function made here does not clash with other tests' ones.
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                Type managerType = typeof(SnapshotRecallStateReporter).Assembly.GetType("AudioServer.MenuItemType", true);
                object manager = typeof(Singleton<>).MakeGenericType(managerType).GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
                Fire(manager, "OnFireFrameFinished", false);

                var catalog = new TypeCatalog(Assembly.Load("LiveAudioServer").GetType("LiveAudioServer.TxBufferingRequester", true));
                using (var container = new CompositionContainer(catalog))
                {
                    var requester = container.GetExportedValue<IRequestsGlobalRenraTroTxBuffering>();
                    int changes = 0;
                    requester.RequestedStateChanged += (s, e) => changes++;
                    Assert.False(requester.RequestedState);

                    Fire(manager, "OnFireFrameStarting");
                    Assert.True(requester.RequestedState);
                    Fire(manager, "OnFireFrameStarting");
                    Assert.Equal(1, changes);

                    Fire(manager, "OnFireFrameFinished", true);
                    Assert.False(requester.RequestedState);
                    Assert.Equal(2, changes);
                }
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
