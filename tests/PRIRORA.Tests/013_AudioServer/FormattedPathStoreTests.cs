using System.IO;
using System.Linq;
using PRIRORA.AudioServer.Initialisation;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The formatted paths (013's DiskLoader.ListMemory: one PathFormatter per master path over a pool of its DSP-side
    /// paths) as the rest of the server reads them: a DSP-side path stands for its master, and each formatted path
    /// registers its routing slot under its regularity's sub host.
    /// </summary>
    public class FormattedPathStoreTests
    {
        /// <summary>
        /// A function on a channel's DSP-side path solos at its master's (the channel's) priority, as the talkback inject
        /// block gives its pre-trim solo.
        /// </summary>
        [Fact]
        public void ADspSidePathSolosAtItsMastersPriority()
        {
            var orderResource = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly.GetType("AudioServer.FormType", true).GetMethod("OrderResource");

            Assert.Equal(orderResource.Invoke(null, new object[] { AssignerRegularity.PerChan }),
                orderResource.Invoke(null, new object[] { AssignerRegularity.PerDspChan }));
            Assert.NotNull(orderResource.Invoke(null, new object[] { AssignerRegularity.PerDspChan }));
        }

        /// <summary>
        /// Every master regularity the shipped "Paths" settings list has its sub host on the node's local host, where its
        /// formatted paths register their routing slots (QueueContext's slot range).
        /// </summary>
        [Fact]
        public void EveryFormattedRegularityOfThePathsStepHasItsSubHost()
        {
            if (PRIRORA.UtilsLib.ProcessUtil.SoftwarePlatform == PRIRORA.UtilsLib.SoftwarePlatform.Unset)
                PRIRORA.UtilsLib.ProcessUtil.SetSoftwarePlatform(PRIRORA.UtilsLib.SoftwarePlatform.Linux);
            PRIRORA.Tests.ConsoleIO.LocalTriggerIORegistryTests.Registry();
            var formatted = File.ReadAllLines(PathInitialisation.SettingsFilePath)
                .Select(line => line.Split('#')[0].Trim()).Where(name => name.Length > 0)
                .Select(name => (AssignerRegularity)System.Enum.Parse(typeof(AssignerRegularity), name))
                .Where(AssignerRegularityHelper.IsMasterRegularity).ToList();

            Assert.Contains(AssignerRegularity.PerChan, formatted);
            foreach (var regularity in formatted)
                Assert.NotNull(SubHostLookup.Instance.GetSubHost(regularity.ToSubHostId()));
        }
    }
}
