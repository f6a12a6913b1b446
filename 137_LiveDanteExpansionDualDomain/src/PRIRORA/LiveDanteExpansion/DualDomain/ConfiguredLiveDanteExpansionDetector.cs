/*
 * Detects configured LDE devices by combining the options converter, the Dante devices host and a
 * single LDE device checker inside ConfiguredDeviceDetector.
 */
using System.ComponentModel.Composition;
using LiveDanteExpansion.DualDomain;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.LiveDanteExpansion.DualDomain
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class ConfiguredLiveDanteExpansionDetector : ConfiguredDeviceDetector
    {
        [ImportingConstructor]
        private ConfiguredLiveDanteExpansionDetector(ComponentOptionsDriveConverter configuredLiveDanteExpansionIoSpecifier)
            : base(
                configuredLiveDanteExpansionIoSpecifier,
                DanteDevicesHost.Instance,
                new IChecksDetectedDevices[] { LiveDanteExpansionDeviceChecker.Instance })
        {
            // The detector registers itself with ConfiguredDevicesReporter during construction, so
            // the reporter knows of it as soon as MEF creates the shared instance.
            ConfiguredDevicesReporter.RegisterConfiguredDeviceDetectors(this);
        }
    }
}
