using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.EventManagement;
using PRIRORA.AudioServer.Initialisation;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.EventManagement.Hosts.AudioServerInterfaces;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The start's "Event Management" step hands the event manager 013's EventManagerPathAccess: the paths it gives
    /// are the registered path store's. The path builder, block builder and the process's assigner are put back.
    /// </summary>
    [Collection("Console")]
    public class AudioServerEventManagerPathAccessTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        [Fact]
        public void TheEventManagerGetsAChannelsPathAndNoneBeyondTheLast()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            lock (typeof(Assigner))
            {
                s_theAssigner.SetValue(null, null);
                new TestAssigner();
            }
            EarlyStaticConstruction.ConstructThem();
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            var pathStore = new PathStoreScope();
            try
            {
                pathStore.InsertPaths(AssignerRegularity.PerChan);
                IEventManagerPathAccessor access = new EventManagerPathAccess();
                int last = AssignerRegularity.PerChan.Max();

                IEventManagerAccessiblePath path = access.GetPath(AssignerRegularity.PerChan, last);

                Assert.Equal(new RegularAndRegularity(AssignerRegularity.PerChan, last), path.RegularAndRegularity);
                Assert.Equal(PathBuilder.Instance.PathStore.FindPath(AssignerRegularity.PerChan, last).InUse, path.InUse);
                Assert.Null(access.GetPath(AssignerRegularity.PerChan, last + 1));
            }
            finally
            {
                pathStore.Dispose();
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
