/*
 * MEF-exported device command "BuildDevice" that builds an offline device driver from a name and a
 * classification typed on the command line. BuildCmd wraps BuildDevice with the two mandatory
 * arguments. BuildDevice checks the classification against GlobalDanteDeviceDriversFactory's
 * supported set, then checks the name against every host known to NetManager. Only then does it
 * ask the injected OfflineDeviceDriversBuilder for a driver. Each failure path prints one message
 * and returns.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Command to build a Dante Device Driver and register it into the system.
    /// </summary>
    [Export(typeof(IDeviceCommand))]
    sealed class ActivityHelperDriveConverter : IDeviceCommand
    {
        private const string Name = "BuildDevice";
        private const string Description = "Builds a device driver with the provided name and classification, and registers it into the system.";

        private readonly OfflineDeviceDriversBuilder driversBuilder;

        [ImportingConstructor]
        public ActivityHelperDriveConverter(OfflineDeviceDriversBuilder driversBuilder) { this.driversBuilder = driversBuilder; }

        /// <summary>
        /// Static, so all instances share these argument objects. Their Name values are also the
        /// keys read back in BuildDevice.
        /// </summary>
        private static readonly MandatoryArgument deviceNameArgument = new MandatoryArgument("deviceName", "Name to be given to the device.");
        private static readonly MandatoryArgument classificationArgument = new MandatoryArgument("classification", "Classification of the device. Use SUPportedCLaSsifications command to see the supported classifications.");

        public CmdBase BuildCmd() {
            return new Cmd(Name, Description, BuildDevice,
                deviceNameArgument, classificationArgument);
        }

        private void BuildDevice(UserArgumentValues arguments) {
            if (arguments.GetValueForArgument(deviceNameArgument.Name, out string name) &&
                arguments.GetValueForArgument(classificationArgument.Name, out string classificationString)) {
                // The lookup depends on how Classification keys compare in
                // SupportedClassifications, using the object built here from the raw string with
                // false.
                var classification = new PRIRORA.NetworkTypes.IODevice.Classification(classificationString, false);
                if (GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications.ContainsKey(classification)) {
                    // Any existing host whose name equals the requested one blocks the build
                    // before the builder is called.
                    if (PRIRORA.SolraLor.NetManager.Instance.Hosts.AllHosts.Any(host => host.Name.Equals(name))) {
                        Console.WriteLine("Device name is already used.");
                        return;
                    }

                    var driverBuilt = driversBuilder.BuildDeviceDriverFromSettings(new PRIRORA.NetworkTypes.IODevice.DeviceSettings {
                        Name = name,
                        Classification = classification
                    });
                    // A null result only prints a message. A built driver has its offline sample
                    // rate forced to FS48000.
                    if (driverBuilt == null) { Console.WriteLine("It was not possible to build a device driver with the provided arguments."); }
                    else { driverBuilt.ForceOfflineSampleRate(PRIRORA.NetworkTypes.SampleRate.FS48000); }
                } else { Console.WriteLine("Invalid classification. Use SUPportedCLaSsifications command to see the supported classifications."); }
            } else { Console.WriteLine("Invalid arguments provided."); }
        }
    }
}
