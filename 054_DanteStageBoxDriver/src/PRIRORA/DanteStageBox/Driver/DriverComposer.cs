using DanteStageBox;
using DanteStageBox.Driver;

using PRIRORA.DanteStageBox.Driver.Models;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    public static class DriverComposer
    {
        public static void ComposeDriver()
        {
            // Registers the parameter id types with Snapshot before any driver is created, so
            // snapshots holding these ids can be read back.
            Snapshot.AddKnownTypes(typeof(DeviceParameterId),
                typeof(AnalogueInputParameterId),
                typeof(AnalogueOutputParameterId),
                typeof(GpiOutputParameterId));

            ConfigureGainCompensationData();

            ConfigureEnumeratedParameterHandling();

            ConfigureData();
        }

        static void ConfigureGainCompensationData()
        {
        }

        static void ConfigureEnumeratedParameterHandling()
        {
        }

        static void ConfigureData()
        {
            // Four factories are registered, one for each box model: compensated and uncompensated
            // eight in/out, and compensated and uncompensated sixteen in.
            GlobalDanteDeviceDriversFactory.Instance
                .RegisterDeviceDriverFactories(
                    new PackageSettingsDriveConverter.DialogHelperDriveConverter(
                        new UncompensatedEightInOutClassification()),
                    new BuilderConverterDriveConverter.ClientProviderDriveConverter(
                        new CompensatedEightInOutClassification()),
                    new StoreContextDriveConverter.MenuItemResolverDriveConverter(
                        new UncompensatedSixteenInClassification()),
                    new DialogLayoutDriveConverter.StoreConverterDriveConverter(
                        new CompensatedSixteenInClassification()));
        }
    }
}
