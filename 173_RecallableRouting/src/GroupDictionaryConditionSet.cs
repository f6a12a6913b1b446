namespace RecallableRouting
{
    using PRIRORA.BulkIO;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.ConsoleIO;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    ///   Translator responsible for converting MADI source addresses to IDs.
    /// </summary>
    internal class GroupDictionaryConditionSet : AssemblyContextConditionSet
    {
        #region Declarations

        /// <summary>
        ///   String for the MADI input type.
        /// </summary>
        private const string MadiType = "MADI";

        /// <summary>
        ///   The Severity source for this class.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("MadiSourceTranslator");

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="GroupDictionaryConditionSet"/> class.
        ///   Constructor
        /// </summary>
        public GroupDictionaryConditionSet()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///   Gets the list of source types this translator can handle. Handled types: MADI
        /// </summary>
        public string[] InsertBuilder => new[] { MadiType };

        #endregion

        #region Methods

        /// <summary>
        ///   Looks up a Device Driver by name.
        /// </summary>
        /// <param name="driverName">Driver name.</param>
        /// <returns>Desired Device Driver, or null if not found.</returns>
        private BulkIODeviceDriver FindDriverByName(string driverName)
        {
            var nameMatch = new DriverNameMatch();
            nameMatch.DriverName = driverName;
            // The first driver with an exactly equal name wins (the comparison is case-sensitive),
            // so duplicate driver names resolve to whichever is listed first.
            return DeviceManager.Instance.AllDeviceDrivers.OfType<BulkIODeviceDriver>().Where(nameMatch.Matches).FirstOrDefault();
        }

        /// <summary>
        ///   Looks up a Device Driver corresponding with an Address.
        /// </summary>
        /// <param name="driverAddress">Address.</param>
        /// <returns>Desired Device Driver, or null if not found.</returns>
        private BulkIODeviceDriver FindDriverByAddress(Address driverAddress)
        {
            var addressMatch = new DriverAddressMatch();
            // Maps the address back to its domain before redirection. Matching is then done
            // against the driver's own domain rather than a redirected one.
            addressMatch.DriverDomain = NetManager.Instance.Domains.Redirector.GetOriginalDomain(driverAddress);
            return DeviceManager.Instance.AllDeviceDrivers.OfType<BulkIODeviceDriver>().Where(addressMatch.Matches).FirstOrDefault();
        }

        /// <summary>
        ///   Calculates an ID from a channel index.
        /// </summary>
        /// <param name="channelIdx">Zero-based channel index.</param>
        /// <returns>String representing the ID.</returns>
        private string ChannelIndexToId(int channelIdx)
        {
            // IDs are one-based while input indices are zero-based: index 0 becomes "1".
            return (channelIdx + 1).ToString();
        }

        /// <summary>
        ///   Parses an ID and returns the corresponding zero-based channel index.
        /// </summary>
        /// <param name="id">ID to parse.</param>
        /// <param name="channelIdx">Zero-based channel index. -1 on error.</param>
        /// <returns>True if the ID was parsed.</returns>
        private bool TryParseChannelId(string id, out int channelIdx)
        {
            channelIdx = -1;

            int channelNum;
            if (!int.TryParse(id, out channelNum))
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Cannot parse channel index (ID: \"{0}\")", id);
                return false;
            }

            // "1" maps to index 0. "0" and negative numbers give negative indices, which
            // ElementAtOrDefault in ResolveSymbol turns into a null domain.
            channelIdx = channelNum - 1;
            return true;
        }

        /// <summary>
        ///   Translates an Address for a MADI Input into an ID.
        /// </summary>
        /// <param name="address">Address to translate.</param>
        /// <returns>ID, or null if failed.</returns>
        public DockingPaneAttributeConditionSet GenerateProject(Address address)
        {
            // The address is kept in a matcher object so that it can be passed as a method-group
            // predicate both to the driver lookup and to FindIndex.
            var inputMatch = new AddressMatch();
            inputMatch.Address = address;

            var driver = this.FindDriverByAddress(inputMatch.Address);
            if (driver == null)
            {
                Log.TraceEvent(TraceEventType.Information, 0, "No Device Driver found (Address: \"{0}\")", inputMatch.Address);
                return null;
            }

            BulkIODevicesHost host;

            if ((host = driver.Host as BulkIODevicesHost) == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Device Driver incompatible with translator (Address: \"{0}\", Type: \"{1}\")", inputMatch.Address, driver.Classification.UserFriendlyName);
                return null;
            }

            // The channel ID is the position of the input within the host's input list, so
            // reordering that list changes every exported ID.
            int tabIdx = host.InputDomains.ToList().FindIndex(inputMatch.Matches);
            if (tabIdx < 0)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve channel from \"{0}\" (Address: \"{1}\")", driver.Classification.UserFriendlyName, inputMatch.Address);
                return null;
            }

            // The ID records the driver name and the MADI type, which ResolveSymbol needs to find
            // the same driver again.
            return new DockingPaneAttributeConditionSet(this.ChannelIndexToId(tabIdx), driver.Name, MadiType);
        }

        /// <summary>
        ///   Creates an Address for a MADI Input from an ID.
        /// </summary>
        /// <param name="id"> ID </param>
        /// <returns> Address on Success, null on Failure. </returns>
        public Address? ResolveSymbol(DockingPaneAttributeConditionSet id)
        {
            // IDs of any type other than MADI are refused here, so another translator can handle
            // them.
            if (!this.InsertBuilder.Contains(id.Type))
            {
                Log.TraceEvent(TraceEventType.Information, 0, "Device Type not supported (Type: \"{0}\")", id.Type);
                return null;
            }

            var driver = this.FindDriverByName(id.Name);
            if (driver == null)
            {
                Log.TraceEvent(TraceEventType.Information, 0, "No Device Driver found (Name: \"{0}\")", id.Name);
                return null;
            }

            BulkIODevicesHost host;
            if ((host = driver.Host as BulkIODevicesHost) == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Device Driver incompatible with translator (Name: \"{0}\", Type: \"{1}\")", id.Name, driver.Classification.UserFriendlyName);
                return null;
            }

            int tabIdx;
            if (!this.TryParseChannelId(id.Id, out tabIdx))
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to parse ChannelID \"{0}\"", id.Id);
                return null;
            }

            // Returns null both for negative indices and for indices past the end, so both cases
            // are reported as a missing channel.
            Domain tabDomain = host.InputDomains.ElementAtOrDefault(tabIdx);
            if (tabDomain == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve channel {0} from \"{1}\" (Name: \"{2}\")", id.Id, driver.Classification.UserFriendlyName, id.Name);
                return null;
            }

            return tabDomain.Address;
        }

        #endregion

        /// <summary>
        /// Matches a device driver by name.
        /// </summary>
        private sealed class DriverNameMatch
        {
            /// <summary>
            /// The driver name.
            /// </summary>
            public string DriverName;

            internal bool Matches(BulkIODeviceDriver driver)
            {
                return driver.Name.Equals(this.DriverName);
            }
        }

        /// <summary>
        /// Matches a device driver by the domain it hosts.
        /// </summary>
        private sealed class DriverAddressMatch
        {
            /// <summary>
            /// The driver domain.
            /// </summary>
            public Domain DriverDomain;

            internal bool Matches(BulkIODeviceDriver driver)
            {
                // A driver matches when its host address nests the domain's address. If
                // GetOriginalDomain returned null, this dereference throws.
                return driver.NetHost.Address.Nests(this.DriverDomain.Address);
            }
        }

        /// <summary>
        /// Matches a domain by address.
        /// </summary>
        private sealed class AddressMatch
        {
            /// <summary>
            /// The address.
            /// </summary>
            public Address Address;

            internal bool Matches(Domain domain)
            {
                return domain.Address.Equals(this.Address);
            }
        }
    }
}
