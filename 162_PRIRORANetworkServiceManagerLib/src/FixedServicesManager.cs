/*
 * Keeps a table of component/service pairs that must listen on a fixed port, stores it as
 * FixedPorts.xml in the configuration directory, and makes it available both to code and to
 * terminal commands under Network > FixedServicesManager. The constructor loads the file and
 * registers the commands. GetFixedPort answers from the in-memory copy and returns 0 when no port
 * is fixed. SetFixedPort reloads the file, edits the matching entry, saves, then raises
 * PortNumbersChanged. CreateDefaultFile replaces the whole table with one default entry and
 * follows the same save-then-notify order. m_fixedServices is the shared state and stays null
 * until a file loads or an entry is written.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using Options;

namespace PRIRORA.NetworkServiceManagerLib
{
    public class FixedServicesManager : Singleton<FixedServicesManager>
    {
        /// <summary>
        /// The leading backslash means ConfigFileDir must have no trailing separator, or the joined
        /// path gets a doubled separator.
        /// </summary>
        private const string FixedPortFileName = @"\FixedPorts.xml";

        public FixedServicesManager()
        {
            LoadFile();
            AddTerminalCommands();
        }

        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("FixedServicesManager", SourceLevels.Information);

        public event EventHandler<PortNumbersChangedEventArgs> PortNumbersChanged;

        private string FixedPortFilePath()
        {
            return SystemFilePaths.ConfigFileDir + FixedPortFileName;
        }

        /// <summary>
        /// Populates the list of FixedServices
        /// </summary>
        private void LoadFile()
        {
            try
            {
                // A missing file is not an error: m_fixedServices keeps whatever it held before,
                // which is null on first construction.
                if (File.Exists(FixedPortFilePath()))
                {
                    var filePath = FixedPortFilePath();
                    ((TraceSource)s_trace).TraceEvent(TraceEventType.Information, 0, "LoadFile: Loading fixed ports file from " + filePath);
                    m_fixedServices = FixedServices.DeserializeViaXmlSerializer(filePath);
                }
            }
            catch (Exception e)
            {
                ((TraceSource)s_trace).TraceEvent(TraceEventType.Error, 0, $"Encountered exception loading fixed ports file {e}");
                // Unlike SaveFile, a load failure is rethrown only when this process flag is set.
                // Otherwise it is logged and swallowed, and the previous in-memory table stays in
                // use.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }
        
        public void SetFixedPort(string networkComponentType, string serviceName, int portNumber)
        {
            ((TraceSource)s_trace).TraceEvent(TraceEventType.Information, 0,
                $"SetFixedPort: Setting port for {networkComponentType}-{serviceName} to {portNumber}");

            // The file is reloaded first so that edits made on disk since the last load are kept,
            // and the save below writes them back along with this change.
            LoadFile();

            // Set mode to fixed port
            if (portNumber == 0)
            {
                // A port of 0 means "not fixed", which matches what GetFixedPort returns for an
                // absent entry. RemoveAll drops every duplicate entry for the pair. When no table
                // exists, nothing is removed and SaveFile writes nothing.
                m_fixedServices?.FixedServiceList?.RemoveAll(fsi => fsi.Component == networkComponentType && fsi.Service == serviceName);
            }
            else
            {
                // Matching uses exact, case-sensitive string equality on both component and
                // service, and Find takes only the first match. Any non-zero port, negative ones
                // included, is stored as given, with no range check here.
                var newFixedService = m_fixedServices?.FixedServiceList.Find(fsi =>
                    fsi.Component == networkComponentType && fsi.Service == serviceName);
                if (newFixedService == null)
                {
                    newFixedService = new FixedServiceInfo
                    {
                        Component = networkComponentType,
                        Service = serviceName,
                        Port = portNumber
                    };
                    // The table is created on demand only when there is something to add, so a
                    // removal never causes an empty file to be written.
                    if (m_fixedServices == null)
                    {
                        m_fixedServices = new FixedServices()
                        {
                            InfoVersion = FixedServices.CurrentInfoVersion,
                            FixedServiceList =
                                new List<FixedServiceInfo>()
                            {
                            }
                        };
                    }

                    m_fixedServices.FixedServiceList.Add(newFixedService);
                }
                else
                {
                    // An existing entry is updated in place, so its InfoVersion and its position
                    // in the list stay the same.
                    newFixedService.Port = portNumber;
                }
            }
            
            // Listeners are told after saving, and are told even when the save was skipped; a
            // failed save throws before they are told.
            SaveFile();

            PortNumbersChanged?.Invoke(this, new PortNumbersChangedEventArgs(networkComponentType, serviceName));
        }

        private void SaveFile()
        {
            try
            {
                // With no table, nothing is written, and any existing file on disk is left
                // untouched.
                if (m_fixedServices != null)
                {
                    FixedServices.SerializeViaXmlSerializer(m_fixedServices, FixedPortFilePath());
                }
            }
            catch (Exception e)
            {
                ((TraceSource)s_trace).TraceEvent(TraceEventType.Error, 0, $"Failed to save file: {e}");
                // Save failures are always rethrown after logging, so callers never notify
                // listeners about a change that was not persisted.
                throw;
            }
        }

        private void CreateDefaultFile()
        {
            var networkComponentTypeName = "Error - AudioServer component type not known";
            // The broadcast check comes first, so if both family flags are set the broadcast name
            // wins. If neither is set, the placeholder error text is still written as the
            // component name.
            if (Options.Options.IsBroadcastFamily)
            {
                networkComponentTypeName = "BroadcastAudioServer";
            }
            else if (Options.Options.IsLiveFamily)
            {
                networkComponentTypeName = "LiveAudioServer";
            }
            else
            {
                ((TraceSource)s_trace).TraceEvent(TraceEventType.Error, 0, "CreateDefaultFile: Don't know how to create default file for this product.");
            }

            // Set mode to fixed port
            m_fixedServices = new FixedServices()
            {
                InfoVersion = FixedServices.CurrentInfoVersion,
                FixedServiceList =
                    new List<FixedServiceInfo>()
                    {
                        new FixedServiceInfo
                        {
                            InfoVersion = FixedServiceInfo.CurrentInfoVersion,
                            Component = networkComponentTypeName,
                            Service = "PRIRORA.NetworkDatabaseLib.IInformationService",
                            Port = 11973
                        }
                    }
            };
            // As in SetFixedPort, listeners are notified after the file is saved.
            SaveFile();

            PortNumbersChanged?.Invoke(this, 
                new PortNumbersChangedEventArgs(networkComponentTypeName, 
                    "PRIRORA.NetworkDatabaseLib.IInformationService"));
        }


        /// <summary>
        /// Reads only the in-memory table without reloading, so it reflects the file as of the last
        /// load or write. For example, with no entry for the pair, or with no table at all, it
        /// returns 0.
        /// </summary>
        public int GetFixedPort(string componentType, string serviceTypeName)
        {
            var fixedService = m_fixedServices?.FixedServiceList.Find(fsi =>
                fsi.Component == componentType && fsi.Service == serviceTypeName);

            if (fixedService != null)
            {
                ((TraceSource)s_trace).TraceEvent(TraceEventType.Information, 0,
                    $"GetFixedPort: Return port {fixedService.Port} for service {serviceTypeName} component {componentType}");
                return fixedService.Port;
            }
            else
            {
                return 0;
            }
        }
        
        /// <summary>
        /// Carries only the pair that changed, not the new port; handlers call GetFixedPort to read
        /// the current value, where 0 means the mapping was removed.
        /// </summary>
        public class PortNumbersChangedEventArgs : EventArgs
        {
            public PortNumbersChangedEventArgs(string networkComponentTypeName, string serviceName)
            {
                NetworkComponentTypeName = networkComponentTypeName;
                ServiceName = serviceName;
            }

            public string NetworkComponentTypeName { get; }
            public string ServiceName { get; }
        }

        /// <summary>
        /// One persisted row of the table. XmlSerializer needs these public get/set properties to
        /// write and read the entry.
        /// </summary>
        public class FixedServiceInfo : FileSerializableObject<FixedServiceInfo>
        {
            public const int CurrentInfoVersion = 1;

            public int InfoVersion { get; set; }

            public string Component { get; set; }

            public string Service { get; set; }

            public int Port { get; set; }
        }
        public class FixedServices : FileSerializableObject<FixedServices>
        {
            public const int CurrentInfoVersion = 1;

            public int InfoVersion { get; set; }

            public List<FixedServiceInfo> FixedServiceList
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Null until a file is loaded, SetFixedPort adds a first entry, or CreateDefaultFile
        /// builds a table.
        /// </summary>
        private FixedServices m_fixedServices;

        private void AddTerminalCommands()
        {
            // FindOrAddLevel reuses an existing "Network" level, so other components can register
            // their commands under the same level.
            var networkCommandLevel = Singleton<Interp>.Instance.FindOrAddLevel(
                "Network", "Network commands.");

            var fixedServicesManagerCommandLevel = new CmdLevel(
                "FixedServicesManager",
                "Show/Configure which services we fix port numbers for...");

            fixedServicesManagerCommandLevel.AddCmd(
                new Cmd("CreateDefaultFile",
                    "Create a default \"FixedPorts\" file.",
                    CreateDefaultFileCmd));

            fixedServicesManagerCommandLevel.AddCmd(
                new Cmd("SetFixed",
                    "Set a fixed port number for a component/service",
                    SetFixedCmd, new MandatoryArgument("componentType", "Component Type"),
                    new MandatoryArgument("service", "Full name of service"),
                    new MandatoryArgument("port", "port number")));

            fixedServicesManagerCommandLevel.AddCmd(
                new Cmd("Fixed",
                        "Show services with fixed port numbers allocated",
                        ShowFixedCmd));

            networkCommandLevel.AddCmd(fixedServicesManagerCommandLevel);
        }

        private void SetFixedCmd(UserArgumentValues args)
        {
            args.GetValueForArgument("componentType", out string componentType);
            args.GetValueForArgument("service", out string serviceType);
            // Entering 0 as the port removes the pair's fixed mapping, as in SetFixedPort.
            args.GetInt32ValueForArgument("port", out int portNumber);
            SetFixedPort(componentType, serviceType, portNumber);
        }

        private void ShowFixedCmd()
        {
            // Shows the in-memory table without reloading it, so edits made on disk after the last
            // load do not appear here.
            if (m_fixedServices == null || m_fixedServices.FixedServiceList.Count == 0)
            {
                Console.WriteLine("No services use fixed ports - port numbers will be allocated automatically.");
                return;
            }

            Console.WriteLine($"Services which will use a fixed port allocation:");

            foreach (var fixedService in m_fixedServices.FixedServiceList)
            {
                Console.WriteLine($"  Component:\"{fixedService.Component}\" Service:\"{fixedService.Service}\" will open on port:{fixedService.Port}");
            }
        }

        private void CreateDefaultFileCmd()
        {
            CreateDefaultFile();
            // Listeners have already been notified by CreateDefaultFile; this message is only
            // console output for the operator.
            Console.WriteLine("File created - you must restart for the changes to take effect.");
        }
    }
}
