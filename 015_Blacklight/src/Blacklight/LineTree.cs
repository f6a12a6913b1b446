/*
 * Bootstrap component that registers terminal slot assignments again whenever the environment's
 * sample rate changes. The constructor subscribes to SampleRateChanged. On each change, unless the
 * product is in the broadcast family, it gathers the primary port drivers whose DSP core rank is
 * Main and passes them to AssemblyStream.BuildAssistant.
 */
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace Blacklight
{
    [Export(typeof (IServerBootstrapComponent))]
    internal class LineTree : ServerBootstrapComponent
    {
        private readonly AssemblyStream assignmentRegistrar;
        private readonly BlacklightPortDriversManager portDriversManager;

        [ImportingConstructor]
        private LineTree(AssemblyStream assignmentRegistrar, BlacklightPortDriversManager portDriversManager, IBlacklightEnvironment environment)
        {
            this.assignmentRegistrar = assignmentRegistrar;
            this.portDriversManager = portDriversManager;
            environment.SampleRateStatus.SampleRateChanged += this.OnSampleRateChanged;
        }

        private void RegisterMainPortAssignments()
        {
            // Backup-rank drivers and drivers that are not primary are filtered out. The query is
            // lazy and is evaluated inside BuildAssistant.
            var players = portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>().Where(port => port.DspCoreRedundancyRank == RedundancyRank.Main);
            assignmentRegistrar.BuildAssistant(players);
        }

        private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            if (Options.Options.IsBroadcastFamily)
            {
                return;
            }

            RegisterMainPortAssignments();
        }
    }
}
