/*
 * A bootstrap component that runs only when the process is neither on a console nor pretending to
 * be. It builds a Live Dante Expansion device driver from settings made in code, named with the
 * fixed name, and assigns the driver's network host address to the DDR group. On a console the
 * constructor returns at once and does nothing.
 */
namespace LiveAudioServer
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Attributes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Composition;
    using PRIRORA.UtilsLib.Interfaces;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Groups;

    [Export(typeof(IServerBootstrapComponent)),
     PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ToolbarEditorBuilderType : IServerBootstrapComponent
    {
        [ImportingConstructor]
        private ToolbarEditorBuilderType(IBuildsDeviceDriversFromSettings driverBuilder, LiveDanteExpansionDeviceClassification classification, DomainsManager domainsManager)
        {
            if (!ActivatorManagerBuilderType.ClearCommand)
            {
                return;
            }
            // A null driver is fatal: ApplicationException stops construction, so the group
            // assignment runs only for a driver that was built.
            DanteDeviceDriver driver = driverBuilder.BuildDeviceDriverFromSettings(CreateDeviceSettings(classification));
            if (driver == null)
            {
                throw new ApplicationException("Failed to create Live Dante Expansion driver on TALBEREN");
            }
            domainsManager.AssignToGroup(driver.NetHost.Address, new GroupingID("DDR"));
        }

        private static DeviceSettings CreateDeviceSettings(LiveDanteExpansionDeviceClassification classification)
        {
            DeviceSettings settings = new DeviceSettings();
            settings.Classification = (Classification)classification;
            // This is the same fixed name that PartitionTableBuilderType reports when the process
            // is off console.
            settings.Name = ActivatorManagerBuilderType.parentName;
            settings.WasAutodetected = false;
            return settings;
        }
    }
}
