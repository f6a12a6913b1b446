using System;
using System.Diagnostics;
using System.IO;
using diag = System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils
{
    /// <summary>
    /// Saves and loads one adapter's IP settings as an XML file named after its NetAdapterId.
    /// </summary>
    public class SettingsRestoreUtils
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SettingsRestoreUtils", diag.SourceLevels.Warning);
        private readonly NetAdapterId m_id;
        private readonly string m_connectionName;

        /// <summary>
        /// Only the DHCP flag matters in DHCP mode; the address fields keep their defaults.
        /// </summary>
        public class Memento : FileSerializableObject<Memento>
        {
            /// <summary>
            /// Calls only the base constructor, so the address fields are null until set and
            /// DhcpMode starts true.
            /// </summary>
            public Memento(string id)
            {
                Identifier = id;
                DhcpMode = true;
            }

            public Memento()
            {
                IpAddress = "0.0.0.0";
                NetMask = "0.0.0.0";
                DnsAddresses = "";
                GatewayAddress = "0.0.0.0";
                ConnectionName = "";
            }

            public string Identifier { get; set; }
            public string ConnectionName { get; set; }
            public bool DhcpMode { get; set; }
            public string IpAddress { get; set; }
            public string NetMask { get; set; }
            public string DnsAddresses { get; set; }
            public string GatewayAddress { get; set; }
        }

        public SettingsRestoreUtils(NetAdapterId id, string connName)
        {
            m_id = id;
            m_connectionName = connName;
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be read, so the caller must keep its
        /// current settings.
        /// </summary>
        public Memento LoadIpSettings()
        {
            Memento data = null;
            try
            {
                string fullPath = GetIpSettingsFilePath();
                if (File.Exists(fullPath))
                {
                    data = Memento.DeserializeViaXmlSerializer(fullPath);
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "LoadIpSettings: no IP settings file found for {0}", m_id);
                }
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "LoadIpSettings: failed to load settings from file for {0}: {1}", m_id, ex);
                data = null;
            }
            
            return data;
        }

        /// <summary>
        /// Returns null, and writes nothing, when the settings fail validation; a write error is
        /// logged and null is returned.
        /// </summary>
        public Memento SaveIpSettings( IpSettings settings )
        {
            Memento data = CreateSettingsMemento( settings );
            if (null != data)
            {
                try
                {
                    var fullPath = GetIpSettingsFilePath();
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "SaveIpSettings: {0} saving:\"{1}\"", m_id, settings);
                    Memento.SerializeViaXmlSerializer(data, fullPath);
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "SaveIpSettings: failed to save {0}: {1}", m_id, ex);
                    return null;
                }
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "SaveIpSettings: not saving {0} settings due to invalid IP data", m_id);
            }
            return data;
        }

        private Memento CreateSettingsMemento( IpSettings settings )
        {
            // none of the settings can be NULL since they were just read
            // from the device via WMI.
            // But the DHCP settings do NOT need valid IP settings, so let's just check for the "Dhcp enabled" value first.
            // The IP and DnsAddr values come back NULL when in DHCP mode, so we need to check for this first since
            // the dotted string IP validator does not seem to deal with NULLs very well!
            if (settings.DhcpMode ||
                IpAddressUtils.IsLegalAdapterIpv4Address( settings.UnvalidatedIpAddress ) && IpAddressUtils.ValidIpv4String( settings.NetMask ))
            {
                Memento data = new Memento(m_id.ToString())
                {
                    ConnectionName = m_connectionName,
                    DhcpMode = settings.DhcpMode
                };
                if (!data.DhcpMode)
                {
                    data.IpAddress = settings.IpAddr;
                    data.NetMask = settings.NetMask;
                    data.DnsAddresses = settings.DnsAddrs;
                    data.GatewayAddress = settings.Gateway;
                }
                return data;
            }
            return null;
        }

        private string GetIpSettingsFilePath()
        {
            // For example, id Eth1 gives ConfigFileDir\AdapterIpSettings_Eth1.xml.
            return Path.Combine(SystemFilePaths.ConfigFileDir, "AdapterIpSettings_" + m_id + ".xml");
        }
    }
}
