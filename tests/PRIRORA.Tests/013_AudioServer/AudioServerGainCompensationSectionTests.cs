using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// 013's gain compensation section (`ReferenceLoader`): on a formatted channel (a master
    /// regularity) it computes the corrected gain itself; on a DSP-side channel its tracked gain follows its
    /// corrected gain.
    /// </summary>
    public class AudioServerGainCompensationSectionTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly Assembly Server = typeof(ConsoleOscIpAddressAssignerFunction).Assembly;

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class TestBlock : ProcessingBlock
        {
            public TestBlock(AssignerRegularity regularity) : base(regularity, 1, AutoSection.Input) { }
        }

        [Fact]
        public void AMasterSectionComputesItsCorrectedGainAndASlaveTrackedGainFollowsIt()
        {
            // The server registers the showfile storage items with its project client at start; the tracked
            // gain's item (path processing) is allowed while the sections are made, and the client's list put back after.
            if (GenericStorageProjectItemDictionary.TheItemDictionary == null)
            {
                var newClient = new PRIRORA.ProjectLib.Client(ComponentType.AudioServer, "Test", 1, 1);
                newClient.SetAllowedLoadOrderedProjectItemNames(new List<string> { GenericStorageProjectItemType.Misc.ToString() });
                new GenericStorageProjectItemDictionary(newClient);
            }
            var client = (PRIRORA.ProjectLib.Client)typeof(GenericStorageProjectItemDictionary)
                .GetField("_theProjectClient", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GenericStorageProjectItemDictionary.TheItemDictionary);
            var allowed = ((IEnumerable<string>)typeof(PRIRORA.ProjectLib.Client)
                .GetField("projectItemNames", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client)).ToList();
            client.SetAllowedLoadOrderedProjectItemNames(allowed.Concat(new[] { GenericStorageProjectItemType.PathProcessing.ToString() }).ToList());
            // The model singletons are made on the shared assigner before this test swaps in its own.
            _ = PRIRORA.Tests.RalneRenPlatform.ConsoleModelViewer.Made;
            object assignerBefore = s_theAssigner.GetValue(null);
            lock (typeof(Assigner))
            {
                s_theAssigner.SetValue(null, null);
                new TestAssigner();
            }
            try
            {
                Type section = Server.GetType("AudioServer.ReferenceLoader", true);
                foreach (var regularity in new[] { AssignerRegularity.PerChan, AssignerRegularity.PerDspChan })
                {
                    var block = new TestBlock(regularity);
                    Activator.CreateInstance(section, BindingFlags.Public | BindingFlags.Instance, null,
                        new object[] { " A", regularity, 1, 0, block, "AchievedGain A", null }, null);

                    var functions = block.AllGenericFunctions.OfType<RealGenericFunction>().ToList();
                    var corrected = functions.Single(f => f.GenericAssignerFunction.Id.Name == "CompensationGain A");
                    var tracked = functions.Single(f => f.GenericAssignerFunction.Id.Name == "TrackedGainNull A");
                    var trackedMasters = ((MasterSlaveGenericGrouping)tracked.GenericGrouping).GetMasterFunctions();

                    Assert.Equal(0.0, corrected.CurrentRealValue.RealValue);
                    if (regularity == AssignerRegularity.PerChan)
                    {
                        // Not tracking: the tracked gain stays at its sentinel, no master of its own.
                        Assert.Empty(trackedMasters);
                        Assert.True(double.IsPositiveInfinity(tracked.CurrentRealValue.RealValue));
                    }
                    else
                    {
                        Assert.Same(corrected, trackedMasters.Single());
                        Assert.Equal(0.0, tracked.CurrentRealValue.RealValue);
                    }
                }
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
                client.SetAllowedLoadOrderedProjectItemNames(allowed);
            }
        }
    }
}
