/*
 * Re-registers DSP audio slot assignments for primary Blacklight ports each time the sample rate
 * changes, except in the broadcast family. The constructor subscribes to the environment's sample
 * rate event. The handler selects the primary port drivers of redundancy rank A from the drivers
 * manager and passes them to the ServerList, which registers sources and destinations port by
 * port.
 */
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;

namespace Blacklight
{
    [Export(typeof (IServerBootstrapComponent))]
    internal class AssistantDictionary : ServerBootstrapComponent
    {
        private readonly ServerList assignmentRegistrar;
        private readonly BlacklightPortDriversManager portDriversManager;

        [ImportingConstructor]
        public AssistantDictionary(ServerList registrar, BlacklightPortDriversManager driversManager, IBlacklightEnvironment environment)
        {
            assignmentRegistrar = registrar;
            portDriversManager = driversManager;
            // The handler is attached once, at construction, so registration runs only on later
            // sample rate changes and not when the component is created.
            environment.SampleRateStatus.SampleRateChanged += OnSampleRateChanged;
        }

        private void RegisterPrimaryPortAssignments()
        {
            {
                var primaryPorts = portDriversManager.AllBlacklightPortDrivers
                            .OfType<PrimaryBlacklightPortDriver>()
                            .Where(port => port.DspCoreRedundancyRank == RedundancyRank.A);
                assignmentRegistrar.ShowNetwork(primaryPorts);
            }
        }

        private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            if (Options.Options.IsBroadcastFamily)
            {
                return;
            }

            RegisterPrimaryPortAssignments();
        }
    }
}
