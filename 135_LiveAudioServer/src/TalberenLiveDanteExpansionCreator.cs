/*
 * In the TALBEREN environment, the constructor stores the driver builder and builds one expansion
 * driver from fixed, non-autodetected settings, then assigns its net host address to the "DDR"
 * domain group. In any other environment the constructor returns at once, leaving both fields at
 * their defaults and creating no driver. A failed or non-Dante build throws ApplicationException
 * from the constructor.
 */
namespace LiveAudioServer
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.Blacklight;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Groups;
    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.TalbeVik.IO;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Composition;

    /// <summary>
    /// Builds a non-autodetected expansion driver only in the TALBEREN environment; elsewhere the
    /// constructor returns with no driver builder stored.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    sealed class TalberenLiveDanteExpansionCreator : ServerBootstrapComponent
    {
        readonly IBuildsDeviceDriversFromSettings driverBuilder;

        DanteDeviceDriver danteDriver;

        [ImportingConstructor]
        TalberenLiveDanteExpansionCreator(IBuildsDeviceDriversFromSettings driverBuilder, BlacklightPortDriversManager blacklightPortDriversManager)
        {
            // Outside TALBEREN, driverBuilder stays null, so CreateDriver must not be reached on
            // this path.
            if (!TalberenUtils.EnvironmentIsTalberen)
                return;

            this.driverBuilder = driverBuilder;
            danteDriver = null;

            CreateDriver();
        }

        static DeviceSettings CreateDeviceSettings(LiveDanteExpansionDeviceClassification deviceClassification)
        {
            // The settings name the device "TALBEREN LDE" and mark it as not autodetected.
            PriroraAssert.Assert(deviceClassification != null, "deviceClassification != null");

            return new DeviceSettings()
            {
                Classification = deviceClassification,
                Name = "TALBEREN LDE",
                WasAutodetected = false
            };
        }

        DomainsManager Domains
        {
            get { return CoreComponentsImporter.DomainsManager; }
        }

        void CreateDriver()
        {
            // The null check means a driver is built and grouped at most once.
            if (danteDriver == null)
            {
                // The as-cast turns a built driver that is not a DanteDeviceDriver into null,
                // which the next check treats as a failure.
                var driver = driverBuilder.BuildDeviceDriverFromSettings(CreateDeviceSettings(LiveDanteExpansionDeviceClassification.Instance)) as DanteDeviceDriver;

                if (driver == null)
                {
                    throw new ApplicationException("Failed to create Live Dante Expansion driver on TALBEREN");
                }

                // The driver is stored before grouping, so it remains set even if AssignToGroup
                // throws.
                danteDriver = driver;

                // The driver is grouped by its net host address under the group ID "DDR".
                Domains.AssignToGroup(driver.NetHost.Address, new GroupingID("DDR"));
            }
        }
    }
}
