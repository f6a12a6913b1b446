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
    }
}
