/*
 * Provides console diagnostics for Dante routing devices. A keep-alive command lists, filters,
 * adds or removes devices on the keep-alive server of the ConMon client. A CLOSE command disposes
 * the connection of a named device. Static helpers render tables with Tabulator: profiling
 * records, per-device change-flag counts (which can optionally be reset) and manufacturer/version
 * details. The keep-alive command works with no server; it stays unavailable until the ConMon
 * client exists, and every action checks for this first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet.Profiling;
using DeviceChangeFlag=SolteRen.Routing.DeviceChangeFlag;

namespace PRIRORA.DanteDotNet.Diagnostics
    {
    internal abstract class NodeEditor : ICommand
        {
        protected NodeEditor()
            {
            }

        public void AddToLevel(CmdLevel level)
            {
            }
        }

    /// <summary>
    /// MEF shares one instance of this keep-alive command, so every level it is added to uses the
    /// same server reference.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICommand))]
    internal sealed class DeploymentLoader : ICommand
        {
        #region Constants

        private const string description = "Interact with the keep-alive server of the primary ConMon client.";
        /// <summary>
        /// These names declare the arguments in AddToLevel and also look up their values in
        /// ExecuteKeepAlive, so both uses must stay identical.
        /// </summary>
        private const string optionalArgName = "deviceName";
        private const string addArg = "addDevice";
        private const string removeArg = "removeDevice";

        #endregion

        #region Fields

        /// <summary>
        /// Stays null until a ConMon client is known, either at construction or later through
        /// ClientAvailable.
        /// </summary>
        private KeepaliveServer keepaliveServer;

        #endregion

        /// <summary>
        /// If the client does not exist yet, the server reference is filled in later from the
        /// ClientAvailable event instead of failing here.
        /// </summary>
        private DeploymentLoader()
            {
            Client conmonClient = ConMonClientProvider.Instance.Client;
            if(conmonClient == null)
                {
                ConMonClientProvider.Instance.ClientAvailable += OnClientAvailable;
                }
            else
                {
                SetClient(conmonClient);
                }
            }

        private void SetClient(Client deviceChangeMonitor)
            {
            keepaliveServer = deviceChangeMonitor.KeepaliveServer;
            }

        /// <summary>
        /// Relies on the event sender implementing IProvidesConMonClient; the cast throws if it
        /// does not.
        /// </summary>
        private void OnClientAvailable(object sender, EventArgs e)
            {
            SetClient(((IProvidesConMonClient)sender).Client);
            }

        void ICommand.AddToLevel(CmdLevel level)
            {
            level.AddCmd(new Cmd(
                "KeepAlive",
                description,
                ExecuteKeepAlive,
                new OptionalArgument(
                    optionalArgName,
                    "Name of a device to filter by or configure."),
                new SwitchArgument('a',
                    addArg,
                    "Add a specific device to keep-alive."),
                new SwitchArgument('r',
                    removeArg,
                    "Remove a specific device from keep-alive.")
                ));
            }

        /// <summary>
        /// Tests run in a fixed order. With no device name, the switches are ignored and all
        /// devices are listed. With a name, -a wins over -r if both are given. With a name alone,
        /// the list is filtered, e.g. "KeepAlive amp" shows only the matching devices.
        /// </summary>
        private void ExecuteKeepAlive(UserArgumentValues args)
            {    
            if(keepaliveServer == null)
                {
                Console.WriteLine("KeepaliveServer is not available in current environment.");
                return;
                }
            string deviceName;
            if(!args.GetValueForArgument(optionalArgName, out deviceName))
                {
                ListDevices(null);
                return;
                }
            if(args.ArgumentIsPresent(addArg))
                {
                AddDevice(deviceName);
                return;
                }
            if(args.ArgumentIsPresent(removeArg))
                {
                RemoveDevice(deviceName);
                return;
                }
            ListDevices(deviceName);
            }

        /// <summary>
        /// Checks first whether the device is already monitored, so a duplicate add gets its own
        /// message. Otherwise the bool from StartMonitoringDevice picks the success or failure
        /// wording.
        /// </summary>
        private void AddDevice(string deviceName)
            {
            if(keepaliveServer.IsMonitoringDevice(deviceName))
                {
                Console.WriteLine("Keep-alive is already being performed for \"{0}\".", deviceName);
                return;
                }
            Console.WriteLine("{0} \"{1}\" to keep-alive.",
                keepaliveServer.StartMonitoringDevice ( deviceName )? "Successfully added": "Failed to add",
                deviceName
            );
            }

        /// <summary>
        /// Mirrors AddDevice: an unmonitored device is reported without calling
        /// StopMonitoringDevice, whose result otherwise picks the message.
        /// </summary>
        private void RemoveDevice(string deviceName)
            {
            if (!keepaliveServer.IsMonitoringDevice(deviceName))
                {
                Console.WriteLine("Keep-alive is not being performed for \"{0}\".", deviceName);
                return;
                }
            Console.WriteLine("{0} \"{1}\" from keep-alive.",
                keepaliveServer.StopMonitoringDevice(deviceName)? "Successfully removed":"Failed to remove",                
                deviceName
                );
          }

      /// <summary>
      /// The two empty-result messages tell apart "no devices at all" and "none match the filter".
      /// Each remaining name gets one row whose status comes from GetDeviceStatus.
      /// </summary>
      private void ListDevices(string deviceName)
            {
            string[] deviceNames = keepaliveServer.DeviceNames;
            if(deviceNames.Length == 0)
                {
                Console.WriteLine("Not performing keep-alive for any devices.");
                return;
                }
          if(!string.IsNullOrEmpty(deviceName))
            {
            // Both the filter and each name are lower-cased, so the match is a case-insensitive
            // substring test: "AMP" matches "StageAmp-2".
            string lowerFilter = deviceName.ToLower();
            deviceNames = deviceNames.Where(t => t.ToLower().Contains(lowerFilter)).ToArray();
            }
          if ( deviceNames.Length == 0)
            {
            Console.WriteLine ( "Not performing keep-alive for any devices as specified." );
            return;
            }

          Console.WriteLine(new Tabulator<string>(
                new ColumnDefinition<string>("name", t => t),
                new ColumnDefinition<string>("status", GetDeviceStatus)
            ).Tabulate(deviceNames));

            }

        /// <summary>
        /// Returns the network status as an object so the status column can show whatever type the
        /// server reports.
        /// </summary>
        private object GetDeviceStatus(string deviceName)
            {
            return keepaliveServer.GetDeviceNetworkStatus(deviceName);
            }
        }

    internal sealed class DriveContext
        {
      public DriveContext()
        {
        }
      /// <summary>
      /// Duration converts raw Stopwatch ticks to milliseconds. For example, with a Frequency of
      /// 10,000,000 ticks per second, 25,000 ticks gives 25,000 × 1000 / 10,000,000 = 2.5 ms. The
      /// start column stays in raw ticks.
      /// </summary>
      private static readonly Tabulator<TimedWorkRecord> profileOutputTabulator = new Tabulator<TimedWorkRecord>(
            new ColumnDefinition<TimedWorkRecord>("start",
                timedWorkRecord => timedWorkRecord.StartTimeTicks),
            new ColumnDefinition<TimedWorkRecord>("duration ms",
                timedWorkRecord => timedWorkRecord.DurationTicks * 1000.0 / System.Diagnostics.Stopwatch.Frequency),
            new ColumnDefinition<TimedWorkRecord>("context",
                timedWorkRecord => timedWorkRecord.CallingContext)
            );

        /// <summary>
        /// Writes the table to the console; AttachConnection returns the same table text instead.
        /// </summary>
        public static void ClearServer(IEnumerable<TimedWorkRecord> records)
            {
            Console.WriteLine(profileOutputTabulator.Tabulate(records));
            }

      public static string AttachConnection(IEnumerable<TimedWorkRecord> records)
        {
        return profileOutputTabulator.Tabulate(records);
        }
      }

    internal sealed class StreamInvoker : Routing.Command
        {
      public StreamInvoker()
        {
        }

      /// <summary>
      /// Builds a new Cmd each time the property is read, using the shared mandatory device-name
      /// argument.
      /// </summary>
      public override Cmd Cmd
            {
            get
                {
                return new Cmd("CLOSE",
                    "Close an open connection to a device",
                    CloseConnection,
                    CommonDiagnostics.MandatoryDeviceNameArg);
                }
            }

        private void CloseConnection(UserArgumentValues args)
            {
            // A null result means no existing device matched the argument, and nothing further is
            // done.
            RoutingDevice device = GetExistingDeviceFromArg(args);
            if(device == null)
                {
                return;
                }
            // The name is read before Dispose, so the message does not need the disposed device.
            string name = device.Names.Name;
            device.Dispose();            
            Console.WriteLine("Successfully closed connection to \"{0}\".", name);
            }
        }

    internal static class PageType
        {
        private static readonly Tabulator<PluginInvoker> ProfileOutputTabulator = new Tabulator<PluginInvoker>(
            new ColumnDefinition<PluginInvoker>("flag",
                timedWorkRecord => timedWorkRecord.FlagName),
            new ColumnDefinition<PluginInvoker>("count",
                timedWorkRecord => timedWorkRecord.Count));

        /// <summary>
        /// For each device, one row is made for every DeviceChangeFlag value, holding that device's
        /// count for the flag.
        /// </summary>
        public static void ClearServer(IEnumerable<RoutingDevice> existingDeviceNames, bool outputAsList, bool resetStats)
            {
            foreach(RoutingDevice device in existingDeviceNames)
                {
                // The rows are lazy, so the counts are read only when Tabulate enumerates them on
                // the next lines.
                IEnumerable<PluginInvoker> rows = Enum.GetValues(typeof(DeviceChangeFlag)).Cast<object>()
                    .Select(flag => new PluginInvoker(flag.ToString())
                        {
                        Count = device.ChangeFlagCount((DeviceChangeFlag)flag)
                        });
                Console.WriteLine(string.Format("Statistics for device : {0}", device.DebugName));
                Console.WriteLine(ProfileOutputTabulator.Tabulate(rows));
                // The reset comes after the table has been printed, so the output shows the counts
                // from before the reset.
                if(resetStats)
                    {
                    device.ResetChangeFlagDiagnosticCounts();
                    }
                }
            }

        /// <summary>
        /// Holds one flag name and its count as a row for the change-flag table.
        /// </summary>
        private class PluginInvoker
            {
            private readonly string flagName;
            private uint count;

            public PluginInvoker(string name)
                {
                flagName = name;
                }

            public string FlagName => flagName;

            public uint Count { get => count; set => count = value; }
            }
        }

        internal static class MenuItemFactory
            {
            /// <summary>
            /// Apart from name, every column reads ManufacturerVersionsHandler.LatestStatus first
            /// and then takes one field from it. Software and firmware join version and build with
            /// a space. The columns are given to Tabulator as two separate arrays.
            /// </summary>
            private static readonly Tabulator<RoutingDevice> DeviceTabulator = new Tabulator<RoutingDevice>(
                new ColumnDefinition<RoutingDevice>[]
                    {
        new ColumnDefinition<RoutingDevice>("name", device => device.Names),
                ColumnDefinition<RoutingDevice>.Build("model",
                    device => device.ManufacturerVersionsHandler.LatestStatus,
                    status => status.ModelName),
                ColumnDefinition<RoutingDevice>.Build("manf",
                    device => device.ManufacturerVersionsHandler.LatestStatus,
                    status => status.ManufacturerName)
                    },
                new ColumnDefinition<RoutingDevice>[]
                    {
                ColumnDefinition<RoutingDevice>.Build("model ver",
                    device => device.ManufacturerVersionsHandler.LatestStatus,
                    status => status.ModelVersionString),
                ColumnDefinition<RoutingDevice>.Build("manf id",
                    device => device.ManufacturerVersionsHandler.LatestStatus,
                    status => status.ManufacturerId),
                ColumnDefinition<RoutingDevice>.Build("s/w",
                    device => device.ManufacturerVersionsHandler.LatestStatus,
                    status => status.SoftwareVersion + " " + status.SoftwareVersionBuild),
                ColumnDefinition<RoutingDevice>.Build("f/w",
                    device => device.ManufacturerVersionsHandler.LatestStatus,
                    status => status.FirmwareVersion + " " + status.FirmwareVersionBuild),
                ColumnDefinition<RoutingDevice>.Build("serial id",
                    device => device.ManufacturerVersionsHandler.LatestStatus,
                    status => status.SerialId),
                ColumnDefinition<RoutingDevice>.Build("caps",
                    device => device.ManufacturerVersionsHandler.LatestStatus,
                    status => status.Capabilities)
                    }
                );

            /// <summary>
            /// Passes outputAsList to Tabulate, which decides the layout of the device table.
            /// </summary>
            public static void DeployControl(IEnumerable<RoutingDevice> existingDeviceNames, bool outputAsList)
                {
                Console.WriteLine(DeviceTabulator.Tabulate(existingDeviceNames, outputAsList));
                }
            }
    }
