/*
 * Prints a table of the OSC devices held in the device settings when the ShowDevices diagnostics
 * command runs. A tabulator shared by all calls, built once when the class is initialised, defines
 * one column per device property, and the callback fetches the settings from the settings manager
 * singleton and hands their device list to that tabulator.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.OscControl.Assigner.Diagnostics
{
    /// <summary>
    /// Implements a diagnostics command to show all OSC devices.
    /// </summary>
    static class ShowOscDevicesCommand
    {
        #region Constant Definitions

        /// <summary>
        /// Columns print in the order listed, and each one reads a single property of a device, so
        /// showing another property needs only another column definition here.
        /// </summary>
        static readonly Tabulator<OscDeviceData> s_tabulator =
            new Tabulator<OscDeviceData>(
                new ColumnDefinition<OscDeviceData>(
                    "Index",
                    device => device.DeviceIndex
                ),
                new ColumnDefinition<OscDeviceData>(
                    "Name",
                    device => device.Name
                ),
                new ColumnDefinition<OscDeviceData>(
                    "IP Address",
                    device => device.IpAddress
                ),
                new ColumnDefinition<OscDeviceData>(
                    "Host RX Port",
                    device => device.HostRxPort
                ),
                new ColumnDefinition<OscDeviceData>(
                    "Local Incoming Port",
                    device => device.IncomingPort
                ),
                new ColumnDefinition<OscDeviceData>(
                    "Device Type",
                    device => device.DeviceType
                ),
                new ColumnDefinition<OscDeviceData>(
                    "Echos Parameters",
                    device => device.EchoParametersToDevice
                )
            );

        #endregion

        #region Command Instance

        /// <summary>
        /// Gets the command.
        /// </summary>
        public static Cmd Cmd { get; } = new Cmd("ShowDevices", "Prints all registered OSC devices.", Callback);

        #endregion
        
        #region Command Callback

        /// <summary>
        /// Callback for when the command is received.
        /// </summary>
        /// <param name="args">the command arguments.</param>
        static void Callback(UserArgumentValues args)
        {
            // The settings are requested again on every run of the command rather than kept by
            // this class.
            var settings = Singleton<OscDeviceSettingsManager>.Instance.GetDevicesSettings();
            var oscDevices = settings.OscDevices;
            Console.WriteLine(s_tabulator.Tabulate(oscDevices, false));
            // An empty line separates the table from any console output that follows.
            Console.WriteLine();
        }

        #endregion
    }
}
