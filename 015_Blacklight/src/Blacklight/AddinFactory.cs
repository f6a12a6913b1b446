/*
 * Re-checks the main-core primary port drivers each time the sample rate changes. The constructor
 * keeps the injected token and drivers manager and subscribes to the environment's sample-rate
 * event. Each event, unless the broadcast-family option is set, filters the manager's drivers and
 * passes them to the token's CheckComponent.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib.Platform.Composition;

namespace Blacklight
{
    [Export(typeof(IServerBootstrapComponent))]
    internal class AddinFactory : ServerBootstrapComponent
    {
        private readonly IconToken iconToken;
        private readonly BlacklightPortDriversManager portDriversManager;

        [ImportingConstructor]
        private AddinFactory(IconToken iconToken, PRIRORA.Blacklight.BlacklightPortDriversManager portDriversManager, PRIRORA.Blacklight.IBlacklightEnvironment environment)
        {
            this.iconToken = iconToken;
            this.portDriversManager = portDriversManager;

            environment.SampleRateStatus.SampleRateChanged += OnSampleRateChanged;
        }

        private void CheckMainPrimaryPortDrivers()
        {
            // The type filter drops non-primary drivers and the rank filter drops backup-core
            // ones. The Where query is deferred, so the driver array is read only when the result
            // is enumerated.
            var primaryBlacklightPortDrivers = portDriversManager.AllBlacklightPortDrivers.OfType<PRIRORA.Blacklight.PrimaryBlacklightPortDriver>().Where(portDriver => portDriver.DspCoreRedundancyRank == RedundancyRank.Main);
            iconToken.CheckComponent(primaryBlacklightPortDrivers);
        }

        private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            if (Options.Options.IsBroadcastFamily)
            {
                return;
            }

            CheckMainPrimaryPortDrivers();
        }
    }
}
