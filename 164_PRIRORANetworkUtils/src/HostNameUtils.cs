/*
 * Manages the Windows machine name by checking candidate names, writing a chosen name into the
 * registry and keeping a copy in an XML file in the config directory. LoadConsoleNameFromFile
 * reads that file into m_hostNameSavedToFile. On a console, TryUpdateHostNameFromDefault then
 * replaces the stock install name with the saved name, or with one built from the MAC address,
 * before writing it out. SetHostName writes any non-blank name to both the registry and the file.
 * The cached field lets the file be rewritten only when the name changes, so
 * LoadConsoleNameFromFile must run before TryUpdateHostNameFromDefault if a saved name is to win.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text.RegularExpressions;

using Microsoft.Win32;

using PRIRORA.Severity;

using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils
{
    public class HostNameUtils
    {
        /// <summary>
        /// Host name of a stock install; TryUpdateHostNameFromDefault matches it ignoring case, so
        /// "l500" also counts.
        /// </summary>
        public const string DefaultInstallName = "L500";

        private const string MementoFileName = "HostName.xml";

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("HostNameUtils", SourceLevels.Information);

        /// <summary>
        /// Also matches the empty string, which StringIsValidWindowsHostName rejects through its
        /// blank check.
        /// </summary>
        private static readonly Regex s_allowedNameCharsRegex = new Regex("^[a-zA-Z0-9-]*$");

        private readonly string m_saveFilePath = Path.Combine(SystemFilePaths.ConfigFileDir, MementoFileName);

        /// <summary>
        /// Null until a valid file is loaded or a name is saved; SaveConsoleNameToFile compares
        /// against it to skip rewriting an unchanged name.
        /// </summary>
        private string m_hostNameSavedToFile;

        /// <summary>
        /// The name must be non-blank, use only letters, digits and hyphens, start with a letter or
        /// digit and be at most 15 characters, the NetBIOS limit. For example "LIVE-4D5E" passes,
        /// "-ABC" fails the first-character check, and "LIVE_4D5E" fails the character set.
        /// </summary>
        public static bool StringIsValidWindowsHostName(string name)
        {
            return !string.IsNullOrWhiteSpace(name)
                && s_allowedNameCharsRegex.IsMatch(name)
                && char.IsLetterOrDigit(name, 0)
                && name.Length <= 15;
        }

        /// <summary>
        /// Blank names are ignored; other names are written without being checked by
        /// StringIsValidWindowsHostName.
        /// </summary>
        public void SetHostName(string name)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                SetHostNameInRegistry(name);
                SaveConsoleNameToFile(name);
            }
        }

        public void LoadConsoleNameFromFile()
        {
            // Cleared first so that a missing, unreadable or invalid file leaves no name from an
            // earlier load.
            m_hostNameSavedToFile = null;
            Memento memento = LoadMemento();
            if (memento != null && StringIsValidWindowsHostName(memento.Name))
            {
                m_hostNameSavedToFile = memento.Name;
            }
        }

        public void TryUpdateHostNameFromDefault(ref string currentHostName, string macAddrStr)
        {
            // Off a console this method changes nothing, neither registry nor file.
            if (ProcessUtil.IsOnAConsole)
            {
                // If this a stock install, set up a unique host name.
                if (DefaultInstallName.Equals(currentHostName, StringComparison.InvariantCultureIgnoreCase))
                {
                    string properHostName = GetProperConsoleName(macAddrStr);

                    if (string.IsNullOrWhiteSpace(properHostName))
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "TryUpdateHostName: could not create a host name for this machine");
                    }
                    SetHostNameInRegistry(properHostName);
                    currentHostName = properHostName;
                }

                // Runs for default and non-default names alike, so the file follows whatever name
                // the console currently has.
                SaveConsoleNameToFile(currentHostName);
            }
        }

        private void SaveConsoleNameToFile(string name)
        {
            // The static object.Equals is used so that a null cached name compares without
            // throwing.
            if (!Equals(m_hostNameSavedToFile, name))
            {
                var memento = new Memento { Name = name };
                SaveMemento(memento);
                // SaveMemento catches its own exceptions, so the cache is updated even when the
                // write did not succeed.
                m_hostNameSavedToFile = name;
            }
        }

        private string GetProperConsoleName(string macAddrStr)
        {
            // A name loaded from the file takes precedence over one derived from the MAC address.
            return m_hostNameSavedToFile ?? GetNameFromMacAddr(macAddrStr);
        }

        private string GetNameFromMacAddr(string macAddrStr)
        {
            // Takes the last four characters. For example "001A2B3C4D5E" on a live-family system
            // gives "LIVE-4D5E". A string of exactly four characters falls through to "UNKNOWN".
            if (!string.IsNullOrWhiteSpace(macAddrStr) && macAddrStr.Length > 4)
            {
                return GetConsoleNamePrefix() + macAddrStr.Substring(macAddrStr.Length - 4, 4); 
            }

            s_trace.TraceEvent(TraceEventType.Error, 0, "GetNameFromMacAddr: No valid MAC address, this normally means that the main LAN hardware is missing or faulty.");
            return "UNKNOWN";
        }

        /// <summary>
        /// The live family is checked first, so it wins if both family flags are set.
        /// </summary>
        private string GetConsoleNamePrefix()
        {
            if (Options.Options.IsLiveFamily)
            {
                return "LIVE-";
            }

            if (Options.Options.IsBroadcastFamily)
            {
                return "SYST-";
            }

            return "UNKNOWN-";
        }

        /// <summary>
        /// Writes the name to the active and pending ComputerName keys and to the Tcpip Hostname
        /// and NV Hostname values. Each key that cannot be opened is logged and skipped. An
        /// exception stops the remaining writes and is logged, not rethrown.
        /// </summary>
        private void SetHostNameInRegistry(string name)
        {
            try
            {
                RegistryKey localMachineKey = Registry.LocalMachine;
                const string activeKeyPath = @"SYSTEM\CurrentControlSet\Control\ComputerName\ActiveComputerName";
                RegistryKey activeKey = localMachineKey.CreateSubKey(activeKeyPath);
                if (activeKey != null)
                {
                    activeKey.SetValue("ComputerName", name);
                    activeKey.Close();
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "StoreHostNameInRegistry: Could not access registry subkey {0}", activeKeyPath);
                }

                const string currPath = @"SYSTEM\CurrentControlSet\Control\ComputerName\ComputerName";
                RegistryKey currKey = localMachineKey.CreateSubKey(currPath);
                if (currKey != null)
                {
                    currKey.SetValue("ComputerName", name);
                    currKey.Close();
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "StoreHostNameInRegistry: Could not access registry subkey {0}", currPath);
                }

                const string tcpPath = @"SYSTEM\CurrentControlSet\services\Tcpip\Parameters\";
                RegistryKey tcpKey = localMachineKey.CreateSubKey(tcpPath);
                if (tcpKey != null)
                {
                    tcpKey.SetValue("Hostname", name);
                    tcpKey.SetValue("NV Hostname", name);
                    tcpKey.Close();
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "StoreHostNameInRegistry: Could not access registry subkey {0}", tcpPath);
                }

                s_trace.TraceEvent(TraceEventType.Information, 0, "The Windows machine name was updated in registry to \"{0}\"", name);
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
            }
        }

        private Memento LoadMemento()
        {
            try
            {
                Memento memento = null;
                if (File.Exists(m_saveFilePath))
                {
                    // Any deserialization error lands in the catch below, and the caller then sees
                    // null, the same as for a missing file.
                    memento = FileSerializableObject<Memento>.DeserializeViaXmlSerializer(m_saveFilePath);
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "LoadMemento: the file path \"" + m_saveFilePath + "\" was not found");
                }

                return memento;
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "LoadMemento: failed to load from file {0}", ex);
                return null;
            }
        }

        private void SaveMemento(Memento memento)
        {
            try
            {
                FileSerializableObject<Memento>.SerializeViaXmlSerializer(memento, m_saveFilePath);
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "SaveMemento: failed to save {0}", ex);
            }
        }

        /// <summary>
        /// XML-serialized record holding the single saved host name.
        /// </summary>
        public class Memento : FileSerializableObject<Memento>
        {
            public string Name
            {
                get;
                set;
            }
        }
    }

    /// <summary>
    /// Carries whether a network adapter is available; the value is fixed when the object is
    /// constructed.
    /// </summary>
    public class AdapterAvailabilityEventArgs : EventArgs
    {
        public AdapterAvailabilityEventArgs(bool adapterAvailable)
        {
            this.AdapterAvailable = adapterAvailable;
        }

        public bool AdapterAvailable { get; private set; }
    }
}
