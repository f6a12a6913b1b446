using System;
using System.Linq;
using System.Reflection;
using AudioServer;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.GenericControl;
using Xunit;

namespace PRIRORA.Tests.LiveAudioServer
{
    /// <summary>
    /// The server's input source control section builder (the export ProcessDesigner takes): a channel section's
    /// controllers, each mapped to its parameter, and the section's supplementary functions, named as the section names them.
    /// </summary>
    public class InputSourceControlSectionBuilderTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void ASectionGetsItsMappedControllersAndSupplementaryFunctions()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                var builder = (IBuildsInputSourceControlSectionParameterControllers)Activator.CreateInstance(
                    Assembly.Load("LiveAudioServer").GetType("LiveAudioServer.InputSourceControlSectionParameterControllersBuilder", true), true);

                AssignerFunction[] supplementary;
                ParameterController[] controllers = builder.BuildParameterControllers(
                    stem => new FunctionId(stem + " A", AssignerRegularity.PerDspChan, 2, 0), AutoSection.Input, out supplementary);

                Assert.Contains(controllers, c => c is AnalogueGainParameterController);
                Assert.Contains(controllers, c => c is GainOffsetParameterController);
                Assert.All(controllers, c => Assert.NotNull(c.MappingKey));
                var names = supplementary.Select(f => f.Id.Name).ToList();
                Assert.Contains("MomentaryGainAudition A", names);
                Assert.Contains("NudgeIncrementActiveNetIoGainCompensationPoint A", names);
                Assert.Contains("LedStatusActiveNetIoGainCompensatingTrim A", names);
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
