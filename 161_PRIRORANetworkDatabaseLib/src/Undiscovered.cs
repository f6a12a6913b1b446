using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkDatabaseLib {
    /// <summary>
    /// Class for dealing with undiscovered endpoints. These are endpoints which are checked on startup and whenever a new
    /// endpoint is discovered. This allows the endpoints to be specified without having to have absolutely every endpoint
    /// specified.
    ///
    /// On startup, the list is used to assemble an Endpoints object. Whenever a new endpoint is found, this is re-assembled
    /// to check for the new endpoint.
    /// </summary>
    public class Undiscovered : Singleton<Undiscovered> {
        /// <summary>
        /// Placeholder host for an unset first entry; GetUndiscovered filters it out.
        /// </summary>
        private const string DefaultIpAddressString = "0.0.0.0";
        private const int EmptyPort = 0;

        /// <summary>
        /// The Undiscovered file.
        /// </summary>
        public class UndiscoveredService : FileSerializableObject<UndiscoveredService> {
            /// <summary>
            /// Current version of file.
            /// </summary>
            public const int CurrentInfoVersion = 1;

            /// <summary>
            /// Unused default ctor.
            /// </summary>
            public UndiscoveredService() {
            }

            /// <summary>
            /// Gets the version the file format.
            /// Used in case we need to update in the future.
            /// </summary>
            public int InfoVersion { get; set; }

            /// <summary>
            /// Gets or sets the IP address of the undiscovered piece of equipment.
            /// </summary>
            public string IpAddress { get; set; }

            /// <summary>
            /// Gets or sets the discovery port of the undiscovered piece of equipment.
            /// </summary>
            public int Port { get; set; }
        }

        /// <summary>
        /// The Undiscovered file.
        /// </summary>
        public class UndiscoveredServices : FileSerializableObject<UndiscoveredServices> {
            /// <summary>
            /// Current version of file.
            /// </summary>
            public const int CurrentInfoVersion = 1;

            /// <summary>
            /// Unused default ctor.
            /// </summary>
            public UndiscoveredServices() {
            }

            /// <summary>
            /// Gets the version the file format.
            /// Used in case we need to update in the future.
            /// </summary>
            public int InfoVersion { get; set; }

            /// <summary>
            /// Gets or sets the list of undiscovered equipment.
            /// </summary>
            public List<UndiscoveredService> UndiscoveredList { get; set; }
        }

        private const string UndiscoveredFileName = "Undiscovered.xml";

        /// <summary>
        /// List of URIs to add to endpoint checking. As we add more URIs, any that already have been discovered are replaced,
        /// so this never contains a URI that has been discovered.
        /// </summary>
        private List<System.Uri> m_undiscoveredUris = new List<System.Uri>();

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("Undiscovered", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// ctor.
        /// </summary>
        public Undiscovered() {
            AddTerminalCommands();
        }

        /// <summary>
        /// Event handler for something altering the discovery addresses.
        /// 
        /// Includes Undiscovered being loaded and one of the Undiscovered endpoint ports / IP addresses, being changed.
        /// </summary>
        public event EventHandler UrisChanged;

        /// <summary>
        /// Is the given IP address an undiscovered address?
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns>true if the ipAddress contained in the list, false otherwise.</returns>
        public bool IsUndiscoveredIp(string ipAddress) {
            foreach( var uri in m_undiscoveredUris ) {
                if( uri.Host == ipAddress ) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// So Endpoints can fetch the Undiscovered URIs.
        /// </summary>
        /// <returns></returns>
        internal List<System.Uri> GetUndiscovered() {
            return new List<System.Uri>(m_undiscoveredUris.Where(uri => uri.Host != DefaultIpAddressString && uri.Port != 0));
        }

        /// <summary>
        /// The IP address that the GUI has to override the default network group.
        /// </summary>
        public string GetGuiIpAddress => 
            m_undiscoveredUris.Count >= 1 ? m_undiscoveredUris[0].Host : DefaultIpAddressString;

        /// <summary>
        /// The port that the GUI has to override the default network group.
        /// </summary>
        public int GetGuiAudioServerPort =>
            m_undiscoveredUris.Count >= 1 ? m_undiscoveredUris[0].Port : EmptyPort;

        /// <summary>
        /// Sets the IP address that the GUI has to override the default network group.
        /// </summary>
        public void SetGuiIpAddress(string ipAddress) {
            ModifyFirstEntry(ipAddress, null);
        }

        /// <summary>
        /// Sets the port that the GUI has to override the default network group.
        /// </summary>
        public void SetGuiAudioServerPort(int port) {
            ModifyFirstEntry(null, port);
        }

        private void ModifyFirstEntry(string ipAddress, int? port0) {
            // Whichever of address or port is not given keeps its current value, or the unset
            // default when the list is empty.
            int port = port0 ?? (m_undiscoveredUris.Count < 1 ? EmptyPort : m_undiscoveredUris[0].Port);
            ipAddress = ipAddress ?? (m_undiscoveredUris.Count < 1 ? DefaultIpAddressString : m_undiscoveredUris[0].Host);
            if( m_undiscoveredUris.Count < 1 ) {
                // With an empty list this creates entry 0 first so the index write below does not
                // fail.
                CreateDefaultFile(ipAddress);
            }

            m_undiscoveredUris[0] = new Uri("net.tcp://" + ipAddress + ":" + port);
            SaveUndiscovered();
            UrisChanged?.Invoke(this, EventArgs.Empty);
        }

        private string UndiscoveredFilePath() => Path.Combine(SystemFilePaths.ConfigFileDir, UndiscoveredFileName);

        private void CreateDefaultFile(string ipAddress) {
            // Replaces the whole list with one entry on port 11973, dropping any other entries.
            m_undiscoveredUris = new List<Uri> { new Uri("net.tcp://" + ipAddress + ":" + 11973) };
            SaveUndiscovered();
        }

        private void SaveUndiscovered() {
            // Save the undiscovered endpoints to a file.
            var services = new UndiscoveredServices {
                InfoVersion = UndiscoveredServices.CurrentInfoVersion,
                UndiscoveredList = new List<UndiscoveredService>()
            };
            foreach( var uri in m_undiscoveredUris ) {
                services.UndiscoveredList.Add(new UndiscoveredService {
                    InfoVersion = UndiscoveredService.CurrentInfoVersion,
                    IpAddress = uri.Host,
                    Port = uri.Port
                });
            }
            try {
                FileSerializableObject<UndiscoveredServices>.SerializeViaXmlSerializer(services, UndiscoveredFilePath());
            } catch( Exception ex ) {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("Cannot save undiscovered endpoint file: {0}", ex));
                // Rethrown unconditionally, so a failed save leaves memory changed but the file
                // unchanged and skips the UrisChanged event.
                throw;
            }
        }

        /// <summary>
        /// Called by Endpoints to update the list of undiscovered endpoints
        /// from the file.
        /// </summary>
        internal void LoadUndiscovered() {
            try {
                if( File.Exists(UndiscoveredFilePath()) ) {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Loading undiscovered endpoints...");
                    var newServices = FileSerializableObject<UndiscoveredServices>.DeserializeViaXmlSerializer(UndiscoveredFilePath());
                    foreach( var s in newServices.UndiscoveredList ) {
                        System.Uri newUri = new Uri("net.tcp://" + s.IpAddress + ":" + s.Port);
                        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, string.Format("Adding new undiscovered URI \"{0}\"", newUri));
                        // Loaded entries are appended, so loading twice without clearing
                        // duplicates every entry.
                        m_undiscoveredUris.Add(newUri);
                    }
                    UrisChanged?.Invoke(this, EventArgs.Empty);         // Makes Endpoints assemble the new list of endpoint addresses.
                }
            } catch( Exception ex ) {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("Got exception loading undiscovered endpoint file {0}", ex));
                if( ProcessUtil.UnhandledExceptionsTerminateProcess ) {
                    throw;
                }
            }
        }

        private void AddTerminalCommands() {
            // Network-related terminal commands
            CmdLevel networkTermCmdLevel = Singleton<Interp>.Instance.FindOrAddLevel("Network", "Network commands.");

            // Undiscovered
            CmdLevel undiscoveredCmdLevel = new CmdLevel("Undiscovered", "Show/Configure machines which can be found without Discovery");
            networkTermCmdLevel.AddCmd(undiscoveredCmdLevel);
            undiscoveredCmdLevel.AddCmd(new Cmd(
                "AddUndiscovered",
                "<URI> Add an IInformation endpoint to check",
                AddUndiscoveredCmd,
                new MandatoryArgument("uri", "URI of endpoint to check")));
            undiscoveredCmdLevel.AddCmd(new Cmd(
                "ShowUndiscovered",
                "Show IInformation endpoints which are checked without discovery",
                ShowUndiscoveredCmd));
            undiscoveredCmdLevel.AddCmd(new Cmd(
                "DefaultUndiscovered",
                "<IP address> Save a default file showing IInformation endpoints to check",
                DefaultUndiscoveredCmd,
                new MandatoryArgument("ipAddress", "IP address of remote")));
        }

        private void DefaultUndiscoveredCmd(UserArgumentValues args) {
            if( args.GetValueForArgument("ipAddress", out string ipAddress) ) {
                // Both the file and the in-memory list are replaced, though the message below asks
                // for a restart.
                CreateDefaultFile(ipAddress);

                // Addresses have changed.
                UrisChanged?.Invoke(this, EventArgs.Empty);
                Console.WriteLine("File created. Please restart for the changes to take effect.");
            } else {
                Console.WriteLine("Please provide a valid IP address.");
            }
        }

        private void ShowUndiscoveredCmd() {
            if( m_undiscoveredUris.Count == 0 ) {
                Console.WriteLine("There are no IInformation service endpoints to check without discovery.");
                return;
            }
            Console.WriteLine("The following IInformation endpoints will be checked without discovery:");
            foreach( var uri in m_undiscoveredUris ) {
                Console.WriteLine(string.Format("  {0}", uri));
            }
        }

        private void AddUndiscoveredCmd(UserArgumentValues args) {
            if( args.GetValueForArgument("uri", out string uri) ) {
                // A malformed URI throws from the Uri constructor here.
                m_undiscoveredUris.Add(new Uri(uri));
                SaveUndiscovered();
                // Addresses have changed.
                UrisChanged?.Invoke(this, EventArgs.Empty);
            } else {
                Console.WriteLine("Please provide a valid URI");
            }
        }
    }
}
