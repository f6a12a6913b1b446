/*
 * Composition part run at server bootstrap that re-registers audio slot assignments when the
 * sample rate changes. The constructor subscribes to the environment's sample-rate event. On each
 * change outside the broadcast family, every primary port driver whose DSP core redundancy rank is
 * NOT is passed to MenuItemTree.LoadCondition.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace Blacklight
{
    [Export(typeof(IServerBootstrapComponent))]
    internal class DriveSet : IServerBootstrapComponent
    {
        readonly MenuItemTree menuItemTree;
        readonly BlacklightPortDriversManager portDriversManager;

        [
            ImportingConstructor
        ]
        public DriveSet(MenuItemTree listenerActions, BlacklightPortDriversManager portDriversManager,
            IBlacklightEnvironment environment)
        {
            menuItemTree = listenerActions;
            this.portDriversManager = portDriversManager;
            environment.SampleRateStatus.SampleRateChanged += OnSampleRateChanged;
        }

        void RegisterNonRedundantPorts()
        {
            // Non-primary drivers and drivers of any other rank are filtered out. The query stays
            // lazy until LoadCondition enumerates it.
            var ports =
                from z in portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>()
                where z.DspCoreRedundancyRank == RedundancyRank.NOT
                select z;
            menuItemTree.LoadCondition(ports);
        }

        void OnSampleRateChanged(object sender, SampleRateEventArgs args)
        {
            if (Options.Options.IsBroadcastFamily)
                return;
            RegisterNonRedundantPorts();
        }
    }
}
