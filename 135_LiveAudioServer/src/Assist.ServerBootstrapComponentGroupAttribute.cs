/*
 * Builds a device driver from fixed default settings (the classification singleton, the name
 * "TALBEREN LDE", not autodetected), then assigns the driver's net host address to the "DDR"
 * grouping through the core domains manager. The whole sequence runs inside the constructor, so
 * any failure surfaces during composition. A null result from the builder throws
 * ApplicationException and the part is not created.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    /// <summary>
    /// Bootstrap component that creates a simulated Live Dante Expansion device only in the TALBEREN
    /// environment; elsewhere the constructor returns early and does nothing.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ActionConverterGroupAttribute : ServerBootstrapComponent
    {
        private readonly IBuildsDeviceDriversFromSettings settingsBasedDeviceDriverBuilder;
        private DanteDeviceDriver liveDanteExpansionDeviceDriver;

        [ImportingConstructor]
        private ActionConverterGroupAttribute(
            IBuildsDeviceDriversFromSettings builder, 
            // Required to ensure ports managers are created before Dante port managers
            BlacklightPortDriversManager blacklightPortDriversManager)
        {
            // Leaving here also leaves both fields at their defaults, so the builder is not stored
            // outside that environment.
            if (!TalberenUtils.EnvironmentIsTalberen)
            {
                return;
            }
            this.settingsBasedDeviceDriverBuilder = builder;
            // The explicit null makes EnsureDriverCreated take the build branch on its first call.
            this.liveDanteExpansionDeviceDriver = null;
            EnsureDriverCreated();
        }

        private static DeviceSettings GetDefaultDeviceSettings(LiveDanteExpansionDeviceClassification deviceClassification)
        {
            // The classification is written into the settings handed to the builder, so it must be
            // present.
            PriroraAssert.Assert(deviceClassification != null, "deviceClassification != null");
            return new DeviceSettings
            {
                Classification = deviceClassification,
                Name = "TALBEREN LDE",
				WasAutodetected = false
            };
        }

        private DomainsManager DomainsManager
        {
            get
            {
                return CoreComponentsImporter.DomainsManager;
            }
        }

        private void EnsureDriverCreated()
        {
            // The null check means repeated calls build and group the driver at most once.
            if (liveDanteExpansionDeviceDriver == null)
            {
                var driver = settingsBasedDeviceDriverBuilder.BuildDeviceDriverFromSettings(
                GetDefaultDeviceSettings(LiveDanteExpansionDeviceClassification.Instance));
                if (driver == null)
                {
                    throw new System.ApplicationException("Failed to create Live Dante Expansion driver on TALBEREN");
                }
                liveDanteExpansionDeviceDriver = driver;
                // Grouping uses the built driver's own net host address, so it can only happen
                // after the null check has passed.
                DomainsManager.AssignToGroup(
                    driver.NetHost.Address,
                    new GroupingID("DDR"));
            }
        }
    }
}
