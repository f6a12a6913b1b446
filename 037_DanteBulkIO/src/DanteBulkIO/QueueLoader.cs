/*
 * Builds the Dante rehearse mode pane and its two functions. SearchPartition wraps the given
 * domains in a DeploymentTable and enables a pane from the imported page stream layout. It tags
 * that pane as Dante, then creates the RecorderNumber and RehearseModeState functions with the
 * pane as their LoadAspect.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using RehearseMode;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;

namespace DanteBulkIO
{
    /// <summary>
    /// Creates the Dante RecorderNumber and RehearseModeState functions.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class QueueLoader
    {
        public const AssignerRegularity RehearseModeRegularity = AssignerRegularity.Dante;
        private readonly PageStreamServerLayout.QueueTypeServerLayout pageStreams;

        [ImportingConstructor]
        private QueueLoader(PageStreamServerLayout.QueueTypeServerLayout pageStreams)
        {
            this.pageStreams = pageStreams;
        }

        /// <summary>
        /// Each call enables a new pane and creates a new pair of functions. The Dante controller
        /// calls it once, from FinishInit.
        /// </summary>
        public void SearchPartition(MadiPortNetDomains inputDomains)
        {
            var pageStream =
                this.pageStreams.EnablePane(new DeploymentTable(inputDomains));
            pageStream.AttachNode = "Dante";
            new TextFileHelperServerLayout(new FunctionId("RecorderNumber", RehearseModeRegularity, 1, 1))
            { LoadAspect = pageStream };
            new OptionsTypeServerLayout(new FunctionId("RehearseModeState", RehearseModeRegularity, 1, 1))
            { LoadAspect = pageStream };
        }
    }
}
