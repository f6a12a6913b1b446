using System.Xml.Serialization;

using PRIRORA.UtilsLib;
using System.Net;

namespace PRIRORA.NetworkUtils.Platform
{
    public partial class SettingsRestoreUtils
    {
        public class Memento : FileSerializableObject<Memento>
        {
            /// <summary>
            /// creates a memento for the given adapter, in DHCP mode by default
            /// </summary>
            public Memento(string adapterUniqueIdentifier)
            {
                Identifier = adapterUniqueIdentifier;
                DhcpMode = true;
            }

            /// <summary>
            /// the parameterless constructor is needed by the xml serialization and must be public
            /// </summary>
            public Memento()
            {
                IpAddress = IPAddress.Any.ToString();
                NetMask = IPAddress.Any.ToString();
                DnsAddresses = string.Empty;
                GatewayAddress = IPAddress.Any.ToString();
                ConnectionName = string.Empty;
            }

            #region serializable members, must remain public

            /// <summary>
            /// Written and read back by XmlSerializer; renaming a property breaks reading existing
            /// files.
            /// </summary>
            public string Identifier { get; set; }

            public string ConnectionName { get; set; }
            public bool DhcpMode { get; set; }
            public string IpAddress { get; set; }
            public string NetMask { get; set; }
            public string DnsAddresses { get; set; }
            public string GatewayAddress { get; set; }

            #endregion
        }
    }
}
