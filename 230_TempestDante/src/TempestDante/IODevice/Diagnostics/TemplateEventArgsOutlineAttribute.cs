/*
 * Provides the BuildDevice diagnostic command, which creates an offline device driver from a name
 * and a classification typed at the console. The command checks the classification against the
 * global driver factory's supported set and the name against every known host. Only then does it
 * ask the imported offline builder for a driver, and it fixes that driver's offline sample rate.
 * Each rejected case prints a console message and returns.
 */
namespace PRIRORA.TempestDante.IODevice.Diagnostics
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics;
    using PRIRORA.TempestDante.IODevice.Diagnostics;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using Construction;
    using PRIRORA.NetworkTypes.IODevice;

    [Export(typeof(IDeviceCommand))]
    internal sealed class TemplateEventArgsOutlineAttribute : IDeviceCommand
    {
        private const string CommandName = "BuildDevice";
        private const string CommandDescription = "Builds a device driver with the provided name and classification, and registers it into the system.";

        private static readonly MandatoryArgument DeviceNameArgument =
            new MandatoryArgument(
                "deviceName",
                "Name to be given to the device.");

        private static readonly MandatoryArgument ClassificationArgument =
            new MandatoryArgument(
                "classification",
                "Classification of the device. Use SUPportedCLaSsifications command to see the supported classifications.");

        private readonly OfflineDeviceDriversBuilder offlineDeviceDriversBuilder;

        [ImportingConstructor]
        public TemplateEventArgsOutlineAttribute(OfflineDeviceDriversBuilder offlineDeviceDriversBuilder)
        {
            this.offlineDeviceDriversBuilder = offlineDeviceDriversBuilder;
        }

        public CmdBase BuildCmd()
        {
            return new Cmd(
                CommandName,
                CommandDescription,

                BuildDevice,

                DeviceNameArgument,
                ClassificationArgument);
        }

        private void BuildDevice(UserArgumentValues arguments)
        {
            string name;
            string classificationName;
            // Short-circuits: the classification is only read once the name was read, and a
            // failure of either falls through to the "Invalid arguments" message.
            if (arguments.GetValueForArgument(DeviceNameArgument.Name, out name)
                && arguments.GetValueForArgument(ClassificationArgument.Name, out classificationName))
            {
                // A new Classification is built from the typed text, so the lookup below relies on
                // Classification equality matching the keys held by the factory.
                var classification = new Classification(classificationName, false);
                if (GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications.ContainsKey(classification))
                {
                    // The name comparison is ordinal and case-sensitive: with an existing host
                    // "Stage1", the name "Stage1" is rejected but "stage1" is accepted.
                    if (NetManager.Instance.Hosts.AllHosts.Any(host => host.Name.Equals(name)))
                    {
                        Console.WriteLine("Device name is already used.");
                        return;
                    }

                    var deviceDriver = offlineDeviceDriversBuilder.BuildDeviceDriverFromSettings(
                        new DeviceSettings
                        {
                            Name = name,
                            Classification = classification
                        });

                    if (deviceDriver == null)
                    {
                        Console.WriteLine("It was not possible to build a device driver with the provided arguments.");
                        return;
                    }

                    // The freshly built offline driver is set to 48 kHz; this is the only use made
                    // of the driver here.
                    deviceDriver.ForceOfflineSampleRate(SampleRate.Rate48Khz);
                }
                else
                {
                    Console.WriteLine("Invalid classification. Use SUPportedCLaSsifications command to see the supported classifications.");
                }
            }
            else
            {
                Console.WriteLine("Invalid arguments provided.");
            }
        }
    }
}
