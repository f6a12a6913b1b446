using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using NetMan = PRIRORA.SolraLor.NetManager;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// This MEF composable part implements the command that provides the possibility to build a device driver with
    /// a provided name and classification and register it into the system.
    /// </summary>
    [Export(typeof(IDeviceCommand))]
    internal sealed class ActivityListSymbolSite : IDeviceCommand
    {
        /// <summary> The name of the command. </summary>
        private const string CommandName = "BuildDevice";
        /// <summary> The description of the command. </summary>
        private const string CommandDescription = "Builds a device driver with the provided name and classification, and registers it into the system.";
        /// <summary>
        /// The builder of offline device drivers.
        /// </summary>
        private readonly OfflineDeviceDriversBuilder offlineDeviceDriversBuilder;

        /// <summary>
        /// Constructor for MEF.
        /// </summary>
        /// <param name="builder"> The device build service. </param>
        [ImportingConstructor]
        public ActivityListSymbolSite(OfflineDeviceDriversBuilder builder)
        {
            offlineDeviceDriversBuilder = builder;
        }
        /// <value> The device name argument. </value>
        private static readonly MandatoryArgument deviceNameArgument = new MandatoryArgument("deviceName", "Name to be given to the device.", Array.Empty<object>());

        /// <value> The classification argument. </value>
        private static readonly MandatoryArgument classificationArgument = new MandatoryArgument("classification", "Classification of the device. Use SUPportedCLaSsifications command to see the supported classifications.", Array.Empty<object>());
        
        /// <summary>
        /// This method builds the command object; called by <see cref="IDeviceCommand"/>.
        /// </summary>
        /// <returns> A newly built command object. </returns>
        public CmdBase BuildCmd()
        {
            return new Cmd(CommandName, CommandDescription, new CmdArgsDelegate(HandleBuildDevice), new Argument[]
            {
                deviceNameArgument,
                classificationArgument
            });
        }

        /// <summary>
        /// This method is the handler for the build command; builds and registers a device driver with the provided
        /// name and classification in the system.
        /// </summary>
        /// <param name="arguments"> A map with the arguments and their values passed on the command line. </param>
        private void HandleBuildDevice(UserArgumentValues arguments)
        {
            string deviceName;
            string classificationConfigSection = null;
            // Both arguments must be present; the second is read only when the first succeeds.
            bool flag = arguments.GetValueForArgument(deviceNameArgument.Name, out deviceName) && arguments.GetValueForArgument(classificationArgument.Name, out classificationConfigSection);
            if (flag)
            {
                // The classification is built from the user text and must match a supported key
                // exactly.
                Classification classification = new Classification(classificationConfigSection, false);
                bool flag2 = GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications.ContainsKey(classification);
                if (flag2)
                {
                    // Names must be unique among all hosts; comparison is exact and case
                    // sensitive.
                    bool flag3 = NetMan.Instance.Hosts.AllHosts.Any(host => host.Name.Equals(deviceName));
                    if (flag3)
                    {
                        Console.WriteLine("Device name is already used.");
                    }
                    else
                    {
                        // A null result means the builder refused the settings; it is reported to
                        // the console instead of thrown.
                        DanteDeviceDriver danteDeviceDriver = offlineDeviceDriversBuilder.BuildDeviceDriverFromSettings(new DeviceSettings
                        {
                            Name = deviceName,
                            Classification = classification
                        });
                        bool flag4 = danteDeviceDriver == null;
                        if (flag4)
                        {
                            Console.WriteLine("It was not possible to build a device driver with the provided arguments.");
                        }
                        else
                        {
                            // A newly built offline driver is forced to 48 kHz so it has a defined
                            // rate without a live device.
                            danteDeviceDriver.ForceOfflineSampleRate(SampleRate.Rate48000);
                        }
                    }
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
