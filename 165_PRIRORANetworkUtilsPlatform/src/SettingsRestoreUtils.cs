using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils.Platform
{
    public partial class SettingsRestoreUtils
    {
        readonly string m_connectionName;
        readonly string m_adapterUniqueIdentifier;

        public SettingsRestoreUtils(string adapterUniqueIdentifier, string connName)
        {
            m_adapterUniqueIdentifier = adapterUniqueIdentifier;
            m_connectionName = connName;
        }

        #region members and properties

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(SettingsRestoreUtils), SourceLevels.Information);
        #endregion

        /// <summary>
        /// Loads the saved ip settings of this adapter from file.
        /// </summary>
        /// <returns>The saved settings memento, or null if there is none or it could not be read</returns>
        public Memento LoadIpSettings()
        {
            try
            {
                // One file per adapter, named from its unique identifier; Save builds the same
                // path, and both must match.
                var fileSpec = Path.Combine(UtilsLib.SystemFilePaths.ConfigFileDir, "AdapterIpSettings_" + m_adapterUniqueIdentifier + ".xml");
                if (File.Exists(fileSpec))
                {
                    // Any read or parse failure is logged and treated as no file, returning null.
                    return FileSerializableObject<Memento>.DeserializeViaXmlSerializer(fileSpec, null);
                }
                s_trace.Information($"{nameof(LoadIpSettings)}: no IP settings file found for {m_adapterUniqueIdentifier} ({m_connectionName})");
            }
            catch (Exception e)
            {
                s_trace.Error($"{nameof(LoadIpSettings)}: failed to load settings from file for {m_adapterUniqueIdentifier} ({m_connectionName}): {e}");
            }
            return null;
        }

        /// <summary>
        /// This is the method that saves a set of ip settings to disk, via a memento.
        /// </summary>
        /// <param name="settings"></param>
        public Memento SaveIpSettings(IpSettings settings)
        {
            // Null means the settings failed validation, and nothing is written.
            var memento = CreateSettingsMemento(settings);
            if (memento != null)
            {
                try
                {
                    var fileSpec = Path.Combine(UtilsLib.SystemFilePaths.ConfigFileDir, "AdapterIpSettings_" + this.m_adapterUniqueIdentifier + ".xml");
                    s_trace.Information($"{nameof(SaveIpSettings)}: {m_adapterUniqueIdentifier}({m_connectionName}) saving:\"{settings}\"");
                    // Write errors are logged and null is returned, so callers do not treat
                    // unwritten settings as saved.
                    FileSerializableObject<Memento>.SerializeViaXmlSerializer(memento, fileSpec, null);
                }
                catch (Exception e)
                {
                    s_trace.Error($"{nameof(SaveIpSettings)}: failed to save {m_adapterUniqueIdentifier} ({m_connectionName}): {e}");
                    return null;
                }
            }
            else
            {
                s_trace.Warning($"{nameof(SaveIpSettings)}: impossible to save. Settings memento is null for {m_adapterUniqueIdentifier}({m_connectionName}).");
            }

            return memento;
        }

        /// <summary>
        /// Validate the settings and create a settings memento if valid
        /// </summary>
        /// <param name="settings">The settings to save</param>
        /// <returns>The settings memento or null if settings are invalid</returns>
        private Memento CreateSettingsMemento(IpSettings settings)
        {
            // DHCP settings are always accepted; static ones need a legal address and a valid
            // mask.
            if ((settings.DhcpMode)
                || (IpAddressUtils.IsLegalAdapterIpv4Address(settings.UnvalidatedIpAddress) && settings.NetMask.ValidIpv4String()))
            {
                // The name taken at construction is stored, not the adapter's current one.
                var memento = new Memento(m_adapterUniqueIdentifier) { ConnectionName = m_connectionName, DhcpMode = settings.DhcpMode };

                if (!memento.DhcpMode)
                {
                    // NIC configuration uses GUID as file ID. The following information comes 
                    // from Windows registry which could be from a previous configuration. Instead,
                    // get the IP config again, and save it to rule out the switching
                    // interference.
                    memento.IpAddress = settings.IpAddr;
                    memento.NetMask = settings.NetMask;
                    memento.DnsAddresses = settings.DnsAddrs;
                    memento.GatewayAddress = settings.Gateway;
                }
                return memento;
            }
            return null;
        }
    }
}
