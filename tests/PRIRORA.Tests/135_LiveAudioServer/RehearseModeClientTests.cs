using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.SolraLor;
using PRIRORA.Tests.LocalIOGenericControl;
using Xunit;

namespace PRIRORA.Tests.LiveAudioServer
{
    /// <summary>
    /// The live rehearse mode client that the core registrations hand 175's rehearsal environment, with its
    /// rehearsal paths specifier: an address on a rehearsed path's sub host is read as that path's regularity.
    /// </summary>
    [Collection("Routing engine")]
    public class RehearseModeClientTests
    {
        private static readonly FieldInfo s_theViewer = typeof(PathNumMapViewer).GetField("s_theViewer", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly FieldInfo s_sampleRateChanged = typeof(SampleRateStatus).GetField("SampleRateChanged", BindingFlags.NonPublic | BindingFlags.Instance);

        [Fact]
        public void An_address_on_a_rehearsed_paths_sub_host_gives_its_regularity()
        {
            object settingsBefore = InternalIOBootstrapTests.ProgramSettings();
            object mapViewerBefore = s_theViewer.GetValue(null);
            var handlersBefore = (Delegate)s_sampleRateChanged.GetValue(ConsoleSampleRateStatus.Instance);
            object assignerBefore = s_theAssigner.GetValue(null);
            s_theViewer.SetValue(null, null);
            try
            {
                // A fresh assigner, so the map controls made here do not clash with other tests' ones.
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                // This console's channel paths are mapped: the specifier follows their map controls.
                new PathNumMapViewer();

                var client = new global::LiveAudioServer.AssistantStackActivityQueue();

                Assert.Equal(new[] { AssignerRegularity.PerChan, AssignerRegularity.PerDryChan }, client.RehearsalPathsSpecifier.Regularities.ToArray());
                var host = new HostID(1);
                Assert.Equal(AssignerRegularity.PerDryChan, client.GetRegularityFromAddress(new Address(host, (ushort)AssignerRegularity.PerDryChan.ToSubHostId())));
                Assert.Equal(AssignerRegularity.NotSet, client.GetRegularityFromAddress(new Address(host, (ushort)AssignerRegularity.PerAux.ToSubHostId())));
            }
            finally
            {
                s_sampleRateChanged.SetValue(ConsoleSampleRateStatus.Instance, handlersBefore);
                s_theViewer.SetValue(null, mapViewerBefore);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
                InternalIOBootstrapTests.ViewerField.SetValue(null, settingsBefore);
            }
        }
    }
}
