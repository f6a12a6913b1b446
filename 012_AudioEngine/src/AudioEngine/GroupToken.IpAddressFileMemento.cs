/*
 * Converts the engine's address table, keyed by redundancy rank and then by network rank, into a
 * flat list that XmlSerializer can write, and converts such a list back into the table. The
 * constructor writes one row per RedundancyRank value, uses empty strings where an address is
 * missing, and stamps the current version. ToAddressDictionary rebuilds the table from the rows
 * and skips any row whose rank name no longer parses. It keeps the secondary address only for
 * files of version 2 or later.
 */
namespace AudioEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.NetworkTypes.Redundancy;

    public partial class GroupToken
    {
        /// <summary>
        /// XmlSerializer needs the public parameterless constructor and the public get/set
        /// properties. Rows are matched to ranks by name, not by position.
        /// </summary>
        [Serializable]
        public class IpAddressFileMemento
        {
            #region Versioning
            // Version 1 supports a single ip address for each redundancy rank (primary network only)
            // Version 2 supports a primary and a secondary ip address for each redundancy rank.
            private const int CurrentVersion = 2;

            /// <summary>
            /// Read back from the file on load, so it describes the file rather than the running
            /// code. A file without this element deserializes as 0 and is then treated like version
            /// 1.
            /// </summary>
            public int FileVersion { get; set; }
            #endregion versioning

            /// <summary>
            /// for dsp redundancy pairs of address for primary or secondary dsp
            /// </summary>
            [Serializable]
            public class RankAndAddress
            {
                public RankAndAddress()
                {
                }

                public string RedundancyRank { get; set; }
                public string IpAddr { get; set; }
                public string SecondaryIpAddr { get; set; }
            }

            public IpAddressFileMemento(Dictionary<RedundancyRank, Dictionary<NetworkRank, string>> addresses)
            {
                this.FileVersion = IpAddressFileMemento.CurrentVersion;

                this.IpAddrStrings = new List<RankAndAddress>();
                // The loop runs over Enum.GetValues, not over the keys of addresses, so the list
                // always has one row per rank. A rank missing from addresses becomes a row with
                // two empty strings.
                foreach (RedundancyRank rank in Enum.GetValues(typeof(RedundancyRank)))
                {
                    Dictionary<NetworkRank, string> addressForNetwork;
                    if (!addresses.TryGetValue(rank, out addressForNetwork))
                    {
                        addressForNetwork = new Dictionary<NetworkRank, string>();
                    }

                    string primaryAddress;
                    if (!addressForNetwork.TryGetValue(NetworkRank.Primary, out primaryAddress))
                    {
                        primaryAddress = string.Empty;
                    }

                    string secondaryAddress;
                    if (!addressForNetwork.TryGetValue(NetworkRank.Secondary, out secondaryAddress))
                    {
                        secondaryAddress = string.Empty;
                    }

                    // The rank is written as its enum name, and ToAddressDictionary must parse it
                    // back, so renaming an enum member makes its old rows unreadable.
                    this.IpAddrStrings.Add(new RankAndAddress
                    {
                        RedundancyRank = rank.ToString(),
                        IpAddr = primaryAddress,
                        SecondaryIpAddr = secondaryAddress
                    });
                }
            }

            /// <summary>
            /// Used by XmlSerializer. IpAddrStrings stays null until the list element is read, and
            /// ToAddressDictionary allows for that.
            /// </summary>
            public IpAddressFileMemento()
            {
            }

            public List<RankAndAddress> IpAddrStrings { get; set; }

            #region methods
            public Dictionary<RedundancyRank, Dictionary<NetworkRank, string>> ToAddressDictionary()
            {
                Dictionary<RedundancyRank, Dictionary<NetworkRank, string>> retVal = new Dictionary<RedundancyRank, Dictionary<NetworkRank, string>>();

                if (this.IpAddrStrings != null)
                {
                    foreach (RankAndAddress rankAddress in this.IpAddrStrings)
                    {
                        RedundancyRank rank;
                        // A name that does not parse is traced and skipped, so the result can lack
                        // a rank; GroupToken.LoadIpAddresses then keeps that rank's existing
                        // entry.
                        if (Enum.TryParse<RedundancyRank>(rankAddress.RedundancyRank, out rank))
                        {
                            Dictionary<NetworkRank, string> addr = new Dictionary<NetworkRank, string>();
                            addr.Add(NetworkRank.Primary, rankAddress.IpAddr);
                            // Example: with FileVersion 2, SecondaryIpAddr is kept as written;
                            // with FileVersion 1 or 0, the secondary is empty even if the XML
                            // holds a value.
                            addr.Add(NetworkRank.Secondary, this.FileVersion > 1 ? rankAddress.SecondaryIpAddr : string.Empty);
                            // Dictionary.Add throws if two rows name the same rank.
                            retVal.Add(rank, addr);
                        }
                        else
                        {
                            GroupToken.TraceSource.TraceEvent(TraceEventType.Error, 0, "IpAddressFileMemento doesn't recognise RedundancyRank.{0}", rankAddress.RedundancyRank);
                        }
                    }
                }

                return retVal;
            }
            #endregion methods
        }

    }
}
