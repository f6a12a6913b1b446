/*
 * Collects a snapshot of hardware details and exposes each one as static HardwareInformationItem
 * properties. The details are the console serial number (read from a file), the boot disk, the
 * processor, memory modules, network adapters, video controllers, the motherboard and the BIOS,
 * and most are read through WMI queries. BuildData drives everything. It first resets all shared
 * static state, then runs one init method per component in a fixed order. Each init method creates
 * labelled items, fills their values through GetPropertyString, and appends them to the combined
 * HardwareInformationItems list. Several components are queried only on a console or when
 * pretending to be one. ProcessorCheck rebuilds this data to compare the processor name with a
 * fixed string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;

using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;

namespace PRIRORA.RalneRen.Platform
{
    /// <summary>
    /// Provides static access to information about hardware components.
    /// 
    /// The properties are queried each time BuildData is called.  This means that any data that
    /// should change in the application lifetime (such as power supply states, system
    /// temperature, etc) should not be implemented through this class.
    /// </summary>
    /// <remarks>
    /// Uses WMI queries to get the system attributes.
    /// </remarks>
    public static class HardwareInformation
    {
        #region Private Constants
        /// <summary>
        /// String which is written when value is null or not available/retrievable.
        /// </summary>
        private const string nullString = "N/A";

        /// <summary>
        /// Location on Console CF card for where the console serial number is stored.
        /// Note that this is separate from the BIOS!
        /// </summary>
        private const string consoleSerialNumberLocation = @"D:\SerialNumber.txt";
        #endregion

        #region Private Fields
        /// <summary>
        /// Each single-valued field is null until BuildData first runs. InitData sets it back to
        /// null at the start of every rebuild, and its init method then assigns a fresh item.
        /// </summary>
        private static HardwareInformationItem consoleSerialNumber;
        private static HardwareInformationItem ssdSerialNumber;
        private static HardwareInformationItem ssdModel;
        private static HardwareInformationItem processorName;
        private static HardwareInformationItem processorDescription;
        /// <summary>
        /// The lists for each component are index-aligned: position i in each memory list comes
        /// from the same WMI result, and the same holds for the network and video lists. The lists
        /// are created once and then cleared and refilled in place, so a caller holding one sees
        /// its contents replaced on the next BuildData.
        /// </summary>
        private static List<HardwareInformationItem> physicalMemoryManufacturer = new List<HardwareInformationItem>();
        private static List<HardwareInformationItem> physicalMemorySerialNumber = new List<HardwareInformationItem>();
        private static List<HardwareInformationItem> physicalMemoryCapacity = new List<HardwareInformationItem>();
        private static List<HardwareInformationItem> networkAdapterManufacturer = new List<HardwareInformationItem>();
        private static List<HardwareInformationItem> networkAdapterName = new List<HardwareInformationItem>();
        private static List<HardwareInformationItem> networkAdapterMacAddress = new List<HardwareInformationItem>();
        private static List<HardwareInformationItem> videoControllerName = new List<HardwareInformationItem>();
        private static List<HardwareInformationItem> videoControllerDriverDate = new List<HardwareInformationItem>();
        private static List<HardwareInformationItem> videoControllerDriverVersion = new List<HardwareInformationItem>();
        private static HardwareInformationItem motherboardManufacturer;
        private static HardwareInformationItem motherboardProduct;
        private static HardwareInformationItem biosManufacturer;
        private static HardwareInformationItem biosVersion;
        private static HardwareInformationItem biosReleaseDate;
        /// <summary>
        /// Holds every item the init methods create, in creation order, which follows the call
        /// order in BuildData. The console serial number is first and the BIOS release date is
        /// last.
        /// </summary>
        private static List<HardwareInformationItem> hardwareInformationItems = new List<HardwareInformationItem>();
        /// <summary>
        /// One trace source is shared by every init method for errors and warnings, and it is also
        /// passed into each WmiQuery.
        /// </summary>
        private static readonly SeverityTraceSource mth = new SeverityTraceSource("HardwareInformation", System.Diagnostics.SourceLevels.Information);
        #endregion

        #region Public Methods
        /// <summary>
        /// Clears the data and calls init methods for individual properties.
        /// </summary>
        public static void BuildData()
        {
            // InitData must run first. Every init method appends to HardwareInformationItems and
            // to the component lists, so without clearing, a second BuildData call would duplicate
            // every entry.
            InitData();

            // The order of the calls below is the order in which items appear in
            // HardwareInformationItems.
            InitConsoleSerialNumberData();

            InitSolidStateDriveSerialNumberData();

            InitProcessorData();

            InitPhysicalMemoryData();

            InitNetworkAdapterData();

            InitVideoControllerData();

            InitMotherboardData();

            InitBiosData();
        }

        #endregion

        #region Public Properties
        public static HardwareInformationItem ConsoleSerialNumber
        {
            get { return consoleSerialNumber; }
            private set { consoleSerialNumber = value; }
        }

        public static HardwareInformationItem SsdSerialNumber
        {
            get { return ssdSerialNumber; }
            private set { ssdSerialNumber = value; }
        }

        public static HardwareInformationItem SsdModel
        {
            get { return ssdModel; }
            private set { ssdModel = value; }
        }

        public static HardwareInformationItem ProcessorName
        {
            get { return processorName; }
            private set { processorName = value; }
        }

        public static HardwareInformationItem ProcessorDescription
        {
            get { return processorDescription; }
            private set { processorDescription = value; }
        }

        /// <summary>
        /// Get-only list properties return the live field, which BuildData clears and refills.
        /// </summary>
        public static List<HardwareInformationItem> PhysicalMemoryManufacturer
        {
            get { return physicalMemoryManufacturer; }
        }

        public static List<HardwareInformationItem> PhysicalMemorySerialNumber
        {
            get { return physicalMemorySerialNumber; }
        }

        public static List<HardwareInformationItem> PhysicalMemoryCapacity
        {
            get { return physicalMemoryCapacity; }
        }

        public static List<HardwareInformationItem> NetworkAdapterManufacturer
        {
            get { return networkAdapterManufacturer; }
        }

        public static List<HardwareInformationItem> NetworkAdapterName
        {
            get { return networkAdapterName; }
        }

        public static List<HardwareInformationItem> NetworkAdapterMacAddress
        {
            get { return networkAdapterMacAddress; }
        }

        public static List<HardwareInformationItem> VideoControllerName
        {
            get { return videoControllerName; }
        }

        public static List<HardwareInformationItem> VideoControllerDriverDate
        {
            get { return videoControllerDriverDate; }
        }

        public static List<HardwareInformationItem> VideoControllerDriverVersion
        {
            get { return videoControllerDriverVersion; }
        }

        public static HardwareInformationItem MotherboardManufacturer
        {
            get { return motherboardManufacturer; }
            private set { motherboardManufacturer = value; }
        }

        public static HardwareInformationItem MotherboardProduct
        {
            get { return motherboardProduct; }
            private set { motherboardProduct = value; }
        }

        public static HardwareInformationItem BiosManufacturer
        {
            get { return biosManufacturer; }
            private set { biosManufacturer = value; }
        }

        public static HardwareInformationItem BiosVersion
        {
            get { return biosVersion; }
            private set { biosVersion = value; }
        }

        public static HardwareInformationItem BiosReleaseDate
        {
            get { return biosReleaseDate; }
            private set { biosReleaseDate = value; }
        }

        /// <summary>
        /// These are the same item objects that the individual properties and lists refer to, so a
        /// value seen through one is the value seen through the other.
        /// </summary>
        public static List<HardwareInformationItem> HardwareInformationItems
        {
            get { return hardwareInformationItems; }
        }

        #endregion

        #region Private Methods
        private static void InitData()
        {
            ConsoleSerialNumber = null;
            SsdSerialNumber = null;
            SsdModel = null;
            ProcessorName = null;
            ProcessorDescription = null;
            PhysicalMemoryManufacturer.Clear();
            PhysicalMemorySerialNumber.Clear();
            PhysicalMemoryCapacity.Clear();
            NetworkAdapterManufacturer.Clear();
            NetworkAdapterName.Clear();
            NetworkAdapterMacAddress.Clear();
            VideoControllerName.Clear();
            VideoControllerDriverDate.Clear();
            VideoControllerDriverVersion.Clear();
            MotherboardManufacturer = null;
            MotherboardProduct = null;
            BiosManufacturer = null;
            BiosVersion = null;
            BiosReleaseDate = null;
            HardwareInformationItems.Clear();
        }

        /// <summary>
        /// The item is added to the combined list before any check, so it appears there even when
        /// the read fails; every failure path sets its value to the "N/A" placeholder.
        /// </summary>
        private static void InitConsoleSerialNumberData()
        {
            ConsoleSerialNumber = new HardwareInformationItem("Console Serial Number");
            HardwareInformationItems.Add(ConsoleSerialNumber);

            // The file is read when either IsOnAConsole or PretendOnAConsole is true; only when
            // both are false is it skipped.
            if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
            {
                ConsoleSerialNumber.Value = nullString;
                return;
            }

            try
            {
                if (!File.Exists(consoleSerialNumberLocation))
                {
                    mth.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Console Serial Number file not found");
                    ConsoleSerialNumber.Value = nullString;
                    return;
                }

                // Only the first line is used, taken as-is with no trimming; any further lines are
                // ignored.
                var lines = File.ReadAllLines(consoleSerialNumberLocation);

                if (lines.Length == 0)
                {
                    mth.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Console Serial Number file empty");
                    ConsoleSerialNumber.Value = nullString;
                    return;
                }

                var serialNumber = lines[0];

                if (serialNumber == null)
                {
                    mth.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Console Serial Number read is null");
                    ConsoleSerialNumber.Value = nullString;
                    return;
                }

                ConsoleSerialNumber.Value = serialNumber;
            }
            catch (Exception ex)
            {
                // Any failure while checking or reading the file is logged with its message and
                // falls back to the placeholder rather than leaving BuildData through an
                // exception.
                mth.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, ex.Message);
                ConsoleSerialNumber.Value = nullString;
            }
        }

        /// <summary>
        /// Reports a single disk. The drives are sorted so that fixed media come before all others,
        /// then by ascending WMI Index, and the first entry supplies both the serial number and the
        /// model.
        /// </summary>
        private static void InitSolidStateDriveSerialNumberData()
        {
            SsdSerialNumber = new HardwareInformationItem("SSD Serial Number");
            HardwareInformationItems.Add(SsdSerialNumber);
            SsdModel = new HardwareInformationItem("SSD Model");
            HardwareInformationItems.Add(SsdModel);

            using (var wmi = new WmiQuery(@"SELECT * FROM Win32_DiskDrive", mth))
            {
                wmi.Run();

                if (wmi.NumResults == 0) //no drives -> error
                {
                    mth.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "No hard-drives attached");
                    SsdSerialNumber.Value = nullString;
                    SsdModel.Value = nullString;
                    return;
                }

                // Sorting happens on this new list, so wmi.ResultsList keeps its own order.
                var sortedResults = new List<ManagementObject>(wmi.ResultsList);

                sortedResults.Sort((x, y) =>
                {
                    // A drive whose MediaType is missing reads as the placeholder and so counts as
                    // not fixed.
                    bool xValue = GetPropertyString(x, "MediaType").Contains("Fixed");
                    bool yValue = GetPropertyString(y, "MediaType").Contains("Fixed");

                    if (xValue && !yValue)
                    {
                        return -1;
                    }
                    if (!xValue && yValue)
                    {
                        return 1;
                    }

                    // An Index that is missing or not an integer counts as 0. Example: a removable
                    // drive at Index 0 and fixed drives at Index 2 and 1 sort as fixed 1, fixed 2,
                    // removable 0, so fixed drive 1 is reported.
                    if (!int.TryParse(GetPropertyString(x, "Index"), out var xIndex)) xIndex = 0;
                    if (!int.TryParse(GetPropertyString(y, "Index"), out var yIndex)) yIndex = 0;

                    return xIndex - yIndex;
                });

                // NumResults was checked above, so the list holds at least one entry.
                ManagementObject mo = sortedResults[0];
                SsdSerialNumber.Value = GetPropertyString(mo, "SerialNumber");
                SsdModel.Value = GetPropertyString(mo, "Model");
            }
        }

        private static void InitProcessorData()
        {
            ProcessorName = new HardwareInformationItem("Processor Name");
            HardwareInformationItems.Add(ProcessorName);
            ProcessorDescription = new HardwareInformationItem("Processor Description");
            HardwareInformationItems.Add(ProcessorDescription);

            // Only the processor with DeviceID CPU0 is queried, and this happens whether or not
            // the code is running on a console.
            using (var wmi = new WmiQuery(@"SELECT * FROM Win32_Processor WHERE DeviceID=""CPU0""", mth))
            {
                wmi.Run();

                if (wmi.NumResults == 0)
                {
                    mth.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "InitProcessorData: Unexpected WMI query result: No results found");
                    ProcessorName.Value = nullString;
                    ProcessorDescription.Value = nullString;
                    return;
                }

                if (wmi.NumResults > 1)
                {
                    // More than one match is only logged as a warning, and the first result is
                    // still used.
                    mth.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, @"InitProcessorData: Unexpected WMI query result: {0} results found", wmi.NumResults);
                }

                var mo = wmi.ResultsList[0];
                ProcessorName.Value = GetPropertyString(mo, "Name");
                ProcessorDescription.Value = GetPropertyString(mo, "Description");
            }
        }

        private static void InitPhysicalMemoryData()
        {
            // This is queried whether or not the code is running on a console.
            using (var wmi = new WmiQuery(@"SELECT * FROM Win32_PhysicalMemory", mth))
            {
                wmi.Run();

                // With no results, no memory items are added, and the three memory lists stay
                // empty.
                if (wmi.NumResults == 0)
                {
                    mth.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "InitPhysicalMemoryData: Unexpected WMI query result: no results found");
                    return;
                }

                for (int i = 0; i < wmi.NumResults; ++i)
                {
                    var mo = wmi.ResultsList[i];

                    // labelNumber is 1-based for display while i stays 0-based for ResultsList.
                    // Example: two modules give labels "Memory 1 …" and "Memory 2 …", two entries
                    // in each memory list, and six new entries in HardwareInformationItems,
                    // interleaved module by module.
                    int labelNumber = i + 1;

                    var item = new HardwareInformationItem(string.Format(@"Memory {0} Manufacturer", labelNumber));
                    item.Value = GetPropertyString(mo, "Manufacturer");
                    PhysicalMemoryManufacturer.Add(item);
                    HardwareInformationItems.Add(item);

                    item = new HardwareInformationItem(string.Format(@"Memory {0} Serial Number", labelNumber));
                    item.Value = GetPropertyString(mo, "SerialNumber");
                    PhysicalMemorySerialNumber.Add(item);
                    HardwareInformationItems.Add(item);

                    item = new HardwareInformationItem(string.Format(@"Memory {0} Capacity", labelNumber));
                    // Capacity is the raw WMI value as text, in bytes, with no unit conversion.
                    item.Value = GetPropertyString(mo, "Capacity");
                    PhysicalMemoryCapacity.Add(item);
                    HardwareInformationItems.Add(item);
                }
            }
        }

        private static void InitNetworkAdapterData()
        {
            // Note:
            // To find out about network adapter device names in WMI, use the command:
            // wmic nic get
            // within a command prompt.

            if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
            {
                // Off a console this returns before creating any items. The network lists
                // therefore stay empty, and no placeholder entries appear in
                // HardwareInformationItems, unlike the console serial, motherboard and BIOS
                // sections.
                return;
            }

            // The query keeps only physical adapters that report a MAC address, and it selects
            // just the three properties read below.
            using (var wmi = new WmiQuery(@"SELECT Manufacturer, Name, MACAddress FROM Win32_NetworkAdapter WHERE PhysicalAdapter = TRUE AND NOT MACAddress = NULL", mth))
            {
                wmi.Run();

                if (wmi.NumResults == 0)
                {
                    mth.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "InitNetworkAdapterData: Unexpected WMI query result: no results found");
                    return;
                }

                // One Manufacturer, Name and MAC Address item is created per adapter, numbered
                // from 1 in the same interleaved pattern as memory.
                for (int i = 0; i < wmi.NumResults; ++i)
                {
                    var mo = wmi.ResultsList[i];

                    int labelNumber = i + 1;

                    var item = new HardwareInformationItem(string.Format(@"N/w Adapter {0} Manufacturer", labelNumber));
                    item.Value = GetPropertyString(mo, "Manufacturer");
                    NetworkAdapterManufacturer.Add(item);
                    HardwareInformationItems.Add(item);

                    item = new HardwareInformationItem(string.Format(@"N/w Adapter {0} Name", labelNumber));
                    item.Value = GetPropertyString(mo, "Name");
                    NetworkAdapterName.Add(item);
                    HardwareInformationItems.Add(item);

                    item = new HardwareInformationItem(string.Format(@"N/w Adapter {0} MAC Address", labelNumber));
                    item.Value = GetPropertyString(mo, "MACAddress");
                    NetworkAdapterMacAddress.Add(item);
                    HardwareInformationItems.Add(item);
                }
            }
        }

        private static void InitVideoControllerData()
        {
            // This is queried whether or not the code is running on a console, and it creates one
            // Name, Driver Date and Driver Version item per controller, numbered from 1.
            using (var wmi = new WmiQuery(@"SELECT Name, DriverDate, DriverVersion FROM Win32_VideoController", mth))
            {
                wmi.Run();

                if (wmi.NumResults == 0)
                {
                    mth.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "InitVideoControllerData: Unexpected WMI query result: no results found");
                    return;
                }

                for (int i = 0; i < wmi.NumResults; ++i)
                {
                    var mo = wmi.ResultsList[i];

                    int labelNumber = i + 1;

                    var item = new HardwareInformationItem(string.Format(@"Video Controller {0} Name", labelNumber));
                    item.Value = GetPropertyString(mo, "Name");
                    VideoControllerName.Add(item);
                    HardwareInformationItems.Add(item);

                    item = new HardwareInformationItem(string.Format(@"Video Controller {0} Driver Date", labelNumber));
                    // DriverDate is stored as the text WMI returns, with no date conversion.
                    item.Value = GetPropertyString(mo, "DriverDate");
                    VideoControllerDriverDate.Add(item);
                    HardwareInformationItems.Add(item);

                    item = new HardwareInformationItem(string.Format(@"Video Controller {0} Driver Version", labelNumber));
                    item.Value = GetPropertyString(mo, "DriverVersion");
                    VideoControllerDriverVersion.Add(item);
                    HardwareInformationItems.Add(item);
                }
            }
        }

        private static void InitMotherboardData()
        {
            // The items are created and listed before the console check, so off a console they
            // still appear, holding the placeholder.
            MotherboardManufacturer = new HardwareInformationItem("Motherboard Manufacturer");
            HardwareInformationItems.Add(MotherboardManufacturer);
            MotherboardProduct = new HardwareInformationItem("Motherboard Product");
            HardwareInformationItems.Add(MotherboardProduct);

            if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
            {
                MotherboardManufacturer.Value = nullString;
                MotherboardProduct.Value = nullString;
                return;
            }

            using (var wmi = new WmiQuery(@"SELECT Manufacturer, Product FROM Win32_BaseBoard", mth))
            {
                wmi.Run();

                if (wmi.NumResults == 0)
                {
                    mth.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "InitMotherboardData: Unexpected WMI query result: no results found");
                    return;
                }

                if (wmi.NumResults > 1)
                {
                    // Several baseboard results only produce a warning, and the first result is
                    // used.
                    mth.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "More than one motherboard WMI query result found");
                }

                var mo = wmi.ResultsList[0];
                MotherboardManufacturer.Value = GetPropertyString(mo, "Manufacturer");
                MotherboardProduct.Value = GetPropertyString(mo, "Product");
            }
        }

        private static void InitBiosData()
        {
            // As with the motherboard, the items are listed before the console check so they
            // appear with the placeholder off a console.
            BiosManufacturer = new HardwareInformationItem("BIOS Manufacturer");
            HardwareInformationItems.Add(BiosManufacturer);
            BiosVersion = new HardwareInformationItem("BIOS Version");
            HardwareInformationItems.Add(BiosVersion);
            BiosReleaseDate = new HardwareInformationItem("BIOS Release Date");
            HardwareInformationItems.Add(BiosReleaseDate);

            if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
            {
                BiosManufacturer.Value = nullString;
                BiosVersion.Value = nullString;
                BiosReleaseDate.Value = nullString;
                return;
            }

            using (var wmi = new WmiQuery(@"SELECT Manufacturer, BIOSVersion, ReleaseDate FROM Win32_BIOS", mth))
            {
                wmi.Run();

                if (wmi.NumResults == 0)
                {
                    mth.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "InitBiosData: Unexpected WMI query result: no results found");
                    return;
                }

                if (wmi.NumResults > 1)
                {
                    // Several BIOS results only produce a warning, and the first result is used.
                    mth.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "More than one BIOS WMI query result found");
                }

                var mo = wmi.ResultsList[0];
                BiosManufacturer.Value = GetPropertyString(mo, "Manufacturer");
                // WMI returns BIOSVersion as a string array, which GetPropertyString joins into
                // one comma-separated string. ReleaseDate is kept as raw WMI text.
                BiosVersion.Value = GetPropertyString(mo, "BIOSVersion");
                BiosReleaseDate.Value = GetPropertyString(mo, "ReleaseDate");
            }
        }

        /// <summary>
        /// Turns any WMI property into display text and does not let exceptions escape. A null
        /// object or a null value gives the placeholder. A string array is joined with ", " and
        /// then trimmed; for example, {"X", "Y"} becomes "X, Y". Any other value is converted with
        /// ToString and trimmed.
        /// </summary>
        private static string GetPropertyString(ManagementBaseObject mo, string propertyName)
        {
            try
            {
                var resultObj = mo?.GetPropertyValue(propertyName);

                if (resultObj is string[] arr)
                {
                    // An empty array makes Aggregate throw, and the catch below turns that into
                    // the placeholder.
                    return arr.Aggregate((x, y) => $@"{x}, {y}").Trim();
                }

                return resultObj?.ToString().Trim() ?? nullString;
            }
            catch (Exception)
            {
                // This also covers GetPropertyValue throwing for a property name the object does
                // not have.
                return nullString;
            }
        }
        #endregion
    }
}

namespace PRIRORA.RalneRen.Platform
{
    using PRIRORA.RalneRen.Platform;

    /// <summary>
    /// Holds the processor name string that IsThis_legacy_x_26_core_i7_4790s_1p5GHz compares
    /// against.
    /// </summary>
    internal static class ProcessorCheck //This is intentionally internal
    {
        public static readonly string DesiredProcessorName = "Intel(R) Core(TM) i7-4790S CPU @ 3.20GHz";

        /// <summary>
        /// Rebuilds the hardware information and checks whether the processor is the desired one.
        /// </summary>
        public static bool IsThis_legacy_x_26_core_i7_4790s_1p5GHz()
        {
            // BuildData resets and re-queries every static value in HardwareInformation, not just
            // the processor, so this check also refreshes the whole snapshot.
            HardwareInformation.BuildData();
            // This is an exact, case-sensitive comparison against the trimmed WMI Name. A failed
            // query yields the placeholder, which does not match.
            return HardwareInformation.ProcessorName.Value == DesiredProcessorName;
        }
    }
}
