using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// This class is responsible for changing the name of the console that Windows thinks it is on.
    /// The name must appear in the Windows installer as the answer file modifier in the package descriptor,
    /// and it is derived from the Ethernet MAC address. The new name will be applied
    /// after a reboot.
    /// </summary>
    /// <remarks>
    /// This was put in place to address the requirement that the same Windows installer should produce
    /// machine names which are unique to the console.
    /// </remarks>
    public class HostNameUtils : Singleton<HostNameUtils>
    {
        /// <summary>
        /// This is special because if a console has this name, then the network adapter to MAC address mapping has not been done.
        /// Therefore the name of the console must be updated to reflect its MAC address when this adapter becomes available.
        /// </summary>
        public const string DefaultInstallName = "L500";

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("HostNameUtils", SourceLevels.Information);

        private static readonly Regex s_allowedNameCharsRegex = new Regex(@"^[a-zA-Z0-9-]*$");

        private readonly string m_saveFilePath = Path.Combine(SystemFilePaths.ConfigFileDir, "HostName.xml");
        private readonly string m_restoreFilePath = Path.Combine(SystemFilePaths.ConfigFileDir, "HostName.Restore.xml");

        private string m_hostNameSavedToFile;
        private string m_hostNameSavedInRestoreArchive;
        private Thread m_tryUpdateHostNameFromDefaultThread;
        private bool m_hostNameRegistryWriteFailed;

        /// <summary>
        /// This sets the name of the system, effective after a reboot.
        /// </summary>
        /// <param name="newName">The new name with no spaces</param>
        /// <returns>True if the name is accepted</returns>
        public bool SetNewMachineName(string newName)
        {
            if (!ProcessUtil.IsOnAConsole)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Cannot set the console name unless on an embedded Windows OS");
                return false;
            }

            bool result = false;

            if (newName.Equals(DefaultInstallName))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "SetNewMachineName called with default install name \"{0}\"", DefaultInstallName);
            }

            if (StringIsValidWindowsHostName(newName))
            {
                SetHostNameInRegistry(newName);
                if (!m_hostNameRegistryWriteFailed)
                {
                    SaveConsoleNameToFile(newName);
                    result = true;
                }
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "SetNewMachineName: name \"{0}\" contains invalid characters", newName);
            }

            return result;
        }

        /// <summary>
        /// This creates a save file to be used to restore the current system name,
        /// for instance after a recovery.
        /// </summary>
        public void CreateHostNameRestoreFile()
        {
            if (ProcessUtil.IsOnAConsole)
            {
                SaveMemento(new Memento { Name = ProcessUtil.MachineName }, m_restoreFilePath);
            }
        }

        public void DeleteHostNameRestoreFile()
        {
            if (File.Exists(m_restoreFilePath))
            {
                try
                {
                    File.Delete(m_restoreFilePath);
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "DeleteHostNameRestoreFile threw {0}", ex);
                }
            }
        }

        /// <summary>
        /// This loads the saved host name from the restore file.
        /// </summary>
        private void LoadHostNameRestoreFile()
        {
            Memento memento = LoadMemento(m_restoreFilePath);

            if ((memento != null) && StringIsValidWindowsHostName(memento.Name))
            {
                m_hostNameSavedInRestoreArchive = memento.Name;
            }
        }

        /// <summary>
        /// Initialises the host name handling on service start.
        /// </summary>
        public void Initialise()
        {
            if (!ProcessUtil.IsOnAConsole)
            {
                return;
            }

            LoadHostNameBackupFiles();

            Singleton<NetworkAdapters>.Instance.RegisterLicenceAdapterAssignedEventHandler(TryUpdateHostNameFromDefault);
        }

        /// <summary>
        /// The machine name can be saved in two files to account for different situations which must be supported.
        /// The file we will use is selected when we attempt to update the machine name from (L500) default.
        /// </summary>
        private void LoadHostNameBackupFiles()
        {
            LoadConsoleNameFromFile();
            LoadHostNameRestoreFile();
            DeleteHostNameRestoreFile();
        }

        public void LoadConsoleNameFromFile()
        {
            m_hostNameSavedToFile = null;

            Memento memento = LoadMemento(m_saveFilePath);

            if ((memento != null) && StringIsValidWindowsHostName(memento.Name))
            {
                m_hostNameSavedToFile = memento.Name;
            }
        }

        private void TryUpdateHostNameFromDefault(object sender, EventArgs e)
        {
            if (!ProcessUtil.IsOnAConsole)
            {
                return;
            }

            if (m_tryUpdateHostNameFromDefaultThread != null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Update host name from default thread is already running");
                return;
            }

            m_tryUpdateHostNameFromDefaultThread = new Thread(TryUpdateHostNameFromDefaultLoop) 
            { Name = "Update host name from default thread", IsBackground = true, Priority = ThreadPriority.Normal };
            ThreadManager.Add(m_tryUpdateHostNameFromDefaultThread);
            m_tryUpdateHostNameFromDefaultThread.Start();
        }

        private void TryUpdateHostNameFromDefaultLoop()
        {
            ThreadManager.Add((string)null);
            int loopCountBeforeWarning = 600;

            try
            {
                AdapterConfig adapterConfig;

                while (true)
                {
                    adapterConfig = Singleton<NetworkAdapters>.Instance.GetLicenceAdapterConfiguration();

                    if ((adapterConfig != null) && adapterConfig.AvailableForUse)
                    {
                        string macAddrStr = adapterConfig.MacAddress;
                        string computerName = ProcessUtil.MachineName;

                        if (DefaultInstallName.Equals(computerName, StringComparison.InvariantCultureIgnoreCase))
                        {   // This machine has been installed with the default install name.
                            // Update the console name from the MAC.
                            string consoleName = GetProperConsoleName(macAddrStr);

                            if (String.IsNullOrWhiteSpace(consoleName))
                            {
                                s_trace.TraceEvent(TraceEventType.Error, 0, "TryUpdateHostName: could not create a host name for this machine");
                                consoleName = DefaultInstallName;
                            }

                            SetHostNameInRegistry(consoleName);
                            computerName = consoleName;
                        }
                        else if (m_hostNameSavedInRestoreArchive != null)
                        {   // Console previously had the Default Install Name but lost the saved name.
                            // Restore the console name from the recovery file.
                            SetHostNameInRegistry(m_hostNameSavedInRestoreArchive);
                            computerName = m_hostNameSavedInRestoreArchive;
                        }

                        SaveConsoleNameToFile(computerName);
                        break;
                    }

                    Thread.Sleep(1000);

                    if (loopCountBeforeWarning != 600 && loopCountBeforeWarning % 30 == 0)
                    {
                        s_trace.TraceEvent(TraceEventType.Warning, 0, "TryUpdateHostNameFromDefaultLoop: adapter not available after {0} iterations.", loopCountBeforeWarning);
                    }

                    loopCountBeforeWarning--;
                }
            }
            catch (Exception exception)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "TryUpdateHostNameFromDefaultLoop threw {0}", exception);
            }
        }

        private void SaveConsoleNameToFile(string name)
        {
            if (!Equals(m_hostNameSavedToFile, name))
            {
                SaveMemento(new Memento { Name = name }, m_saveFilePath);
                m_hostNameSavedToFile = name;
            }
        }

        private string GetProperConsoleName(string macAddrStr)
        {
            return m_hostNameSavedToFile ?? GetNameFromMacAddr(macAddrStr);
        }

        private string GetNameFromMacAddr(string macAddrStr)
        {
            if (!string.IsNullOrWhiteSpace(macAddrStr) && (macAddrStr.Length > 4))
            {
                return GetConsoleNamePrefix() + macAddrStr.Substring(macAddrStr.Length - 4, 4);
            }
            s_trace.TraceEvent(TraceEventType.Error, 0, "GetNameFromMacAddr: No valid MAC address, this normally means that the main LAN hardware is missing or faulty.");
            return "UNKNOWN";
        }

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

            s_trace.TraceEvent(TraceEventType.Error, 0, "GetConsoleNamePrefix: Cannot determine the product type!");
            return "UNKNOWN-";
        }

        /// <summary>
        /// This sets the new machine name in the registry, effective after a reboot.
        /// </summary>
        /// <param name="name">The new name with no spaces</param>
        private void SetHostNameInRegistry(string name)
        {
            m_hostNameRegistryWriteFailed = false;
            try
            {
                RegistryKey regRootKey = Registry.LocalMachine;

                RegistryKey regKey = regRootKey.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\ComputerName\ActiveComputerName");
                if (regKey != null)
                {
                    regKey.SetValue("ComputerName", name);
                    regKey.Close();
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "StoreHostNameInRegistry: Could not access registry subkey {0}", @"SYSTEM\CurrentControlSet\Control\ComputerName\ActiveComputerName");
                }

                regKey = regRootKey.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\ComputerName\ComputerName");
                if (regKey != null)
                {
                    regKey.SetValue("ComputerName", name);
                    regKey.Close();
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "StoreHostNameInRegistry: Could not access registry subkey {0}", @"SYSTEM\CurrentControlSet\Control\ComputerName\ComputerName");
                }

                regKey = regRootKey.CreateSubKey(@"SYSTEM\CurrentControlSet\services\Tcpip\Parameters\");
                if (regKey != null)
                {
                    regKey.SetValue("Hostname", name);
                    regKey.SetValue("NV Hostname", name);
                    regKey.Close();
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "StoreHostNameInRegistry: Could not access registry subkey {0}", @"SYSTEM\CurrentControlSet\services\Tcpip\Parameters\");
                }

                s_trace.TraceEvent(TraceEventType.Information, 0, "The Windows machine name was updated in registry to \"{0}\"", name);
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e);
                m_hostNameRegistryWriteFailed = true;
            }
        }

        private Memento LoadMemento(string filePath)
        {
            try
            {
                Memento memento = null;

                if (File.Exists(filePath))
                {
                    memento = Memento.DeserializeViaXmlSerializer(filePath, null);
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "LoadMemento: the file path \"" + filePath + "\" was not found");
                }

                return memento;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "LoadMemento: failed to load from file {0}", e);
                return null;
            }
        }

        private void SaveMemento(Memento memento, string filePath)
        {
            try
            {
                Memento.SerializeViaXmlSerializer(memento, filePath, null);
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "SaveMemento: failed to save {0} to {1}", e, filePath);
            }
        }

        /// <summary>
        /// Check that a name fits within 15 characters, starts with a letter or digit and
        /// contains only letters, digits or hyphens.
        /// </summary>
        /// <param name="name">Name to check against Windows naming requirements</param>
        /// <returns>True if passes</returns>
        public static bool StringIsValidWindowsHostName(string name)
        {
            return !String.IsNullOrWhiteSpace(name) && (s_allowedNameCharsRegex.IsMatch(name)) && Char.IsLetterOrDigit(name, 0) && name.Length <= 15;
        }

        public class Memento : FileSerializableObject<Memento>
        {
            public string Name { get; set; }
        }
    }
}
