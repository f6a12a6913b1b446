/*
 * Collects hardware identity details from WMI queries and a serial-number file into a static set
 * of labelled HardwareInformationItem entries, then exports them as a CSV file on a removable
 * drive. BuildData first clears every property and list, then runs each Init step in a fixed
 * order. Each step creates its items, appends them to HardwareInformationItems and fills their
 * Value, so the CSV rows follow that order. Several steps query only when ProcessUtil reports a
 * console or a pretended console, and otherwise write "N/A". ExportUniqueConsoleIdData reads the
 * shared list, so BuildData must run first or only the LAN MAC row is written.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.TalbeVik
{
	/// <summary>
	/// All state is static, so each BuildData call replaces the previous results for every caller
	/// in the process.
	/// </summary>
	public static class HardwareInformation
	{
		#region Constructors

		/// <summary>
		///     Builds all data for all Hardware
		/// </summary>
		public static void BuildData()
		{
			// InitData must run first because each Init step appends to the lists and to
			// HardwareInformationItems, so without the reset a second BuildData would duplicate
			// every entry.
			InitData();
			// The order of these calls sets the row order in the exported CSV, starting with the
			// console serial number.
			InitConsoleSerialNumber();
			InitSsdData();
			InitProcessorData();
			InitPhysicalMemoryData();
			InitNetworkAdapterData();
			InitVideoControllerData();
			InitMotherboardData();
			InitBiosData();
		}

		#endregion

		#region Fields

		/// <summary>
		/// Passed to every WmiQuery created here, so query diagnostics and this class's own errors
		/// go to the same "HardwareInformation" source.
		/// </summary>
		private static readonly SeverityTraceSource s_trace =
			new SeverityTraceSource("HardwareInformation", SourceLevels.Information);

		/// <summary>
		/// Folder name created under the product export root on the removable drive.
		/// </summary>
		private const string m_UniqueConsoleIdData = "UniqueConsoleIdData";

		/// <summary>
		/// CSV file name written inside that folder.
		/// </summary>
		private const string m_SSLID = "PRIRORA_ID.csv";

		/// <summary>
		/// Placeholder Value used whenever data cannot be read; GetPropertyValueOrNo also returns
		/// it on failure.
		/// </summary>
		private const string m_NoResultsFound = "N/A";

		/// <summary>
		/// Read only on a real or pretended console, and only its first line is used.
		/// </summary>
		private const string m_ConsoleSerialNumberFile = @"D:\SerialNumber.txt";

		#endregion

		#region Properties

		/// <summary>
		/// Single-valued items are replaced with new objects on each build, so references kept from
		/// an earlier build still hold the old values.
		/// </summary>
		public static HardwareInformationItem ConsoleSerialNumber { get; private set; }

		public static HardwareInformationItem SsdSerialNumber { get; private set; }

		public static HardwareInformationItem SsdModel { get; private set; }

		public static HardwareInformationItem ProcessorName { get; private set; }

		public static HardwareInformationItem ProcessorDescription { get; private set; }

		/// <summary>
		/// The list properties have no setter, so the same List instance is cleared and refilled on
		/// each build and a kept reference sees the new contents.
		/// </summary>
		public static List<HardwareInformationItem> PhysicalMemoryManufacturer { get; } =
			new List<HardwareInformationItem>();

		public static List<HardwareInformationItem> PhysicalMemorySerialNumber { get; } =
			new List<HardwareInformationItem>();

		public static List<HardwareInformationItem> PhysicalMemoryCapacity { get; } = new List<HardwareInformationItem>();

		public static List<HardwareInformationItem> NetworkAdapterManufacturer { get; } =
			new List<HardwareInformationItem>();

		public static List<HardwareInformationItem> NetworkAdapterName { get; } = new List<HardwareInformationItem>();

		public static List<HardwareInformationItem> NetworkAdapterMacAddress { get; } = new List<HardwareInformationItem>();

		public static List<HardwareInformationItem> VideoControllerName { get; } = new List<HardwareInformationItem>();

		public static List<HardwareInformationItem> VideoControllerDriverDate { get; } =
			new List<HardwareInformationItem>();

		public static List<HardwareInformationItem> VideoControllerDriverVersion { get; } =
			new List<HardwareInformationItem>();

		public static HardwareInformationItem MotherboardManufacturer { get; private set; }

		public static HardwareInformationItem MotherboardProduct { get; private set; }

		public static HardwareInformationItem BiosManufacturer { get; private set; }

		public static HardwareInformationItem BiosVersion { get; private set; }

		public static HardwareInformationItem BiosReleaseDate { get; private set; }

		/// <summary>
		/// Holds every item created by the Init steps in creation order; BuildCsv walks this list.
		/// </summary>
		public static List<HardwareInformationItem> HardwareInformationItems { get; } =
			new List<HardwareInformationItem>();

		#endregion

		#region Methods

		/// <summary>
		///     Initialises the data for all Hardware
		/// </summary>
		private static void InitData()
		{
			// Set to null so the data is re-initialised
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
			// Clearing the master list together with the per-type lists keeps the two consistent
			// after a rebuild.
			HardwareInformationItems.Clear();
		}

		private static void InitConsoleSerialNumber()
		{
			// The item joins the master list before its Value is known, so it appears in the CSV
			// even when every later branch falls back to "N/A".
			ConsoleSerialNumber = new HardwareInformationItem("Console Serial Number");
			HardwareInformationItems.Add(ConsoleSerialNumber);

			// Off a console the file is never touched.
			if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
			{
				// We don't have access to the SerialNumber file, assume it doesn't exist
				ConsoleSerialNumber.Value = m_NoResultsFound;
				return;
			}

			// Any I/O failure is logged with its message and yields "N/A" instead of propagating
			// out of BuildData.
			try
			{
				// Check if the Console Serial Number file exists
				if (!File.Exists(m_ConsoleSerialNumberFile))
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, "Console Serial Number file not found");
					ConsoleSerialNumber.Value = m_NoResultsFound;
					return;
				}

				// Read the Console Serial Number file
				var readSerialText = File.ReadAllLines(m_ConsoleSerialNumberFile);

				// Ensure there is content
				if (readSerialText.Length == 0)
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, "Console Serial Number file empty");
					ConsoleSerialNumber.Value = m_NoResultsFound;
					return;
				}

				// Only the first line is kept, and a blank first line is stored as an empty string
				// rather than "N/A".
				var serialNumber = readSerialText[0];

				if (serialNumber == null)
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, "Console Serial Number read is null");
					ConsoleSerialNumber.Value = m_NoResultsFound;
					return;
				}

				ConsoleSerialNumber.Value = serialNumber;
			}
			catch (Exception e)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, e.Message);
				ConsoleSerialNumber.Value = m_NoResultsFound;
			}
		}

		/// <summary>
		///     Perform WMI query to find the SSD HDD Serial Number and the Model.
		///     Returns m_NoResultsFound in the event of an error or empty data.
		/// </summary>
		private static void InitSsdData()
		{
			SsdSerialNumber = new HardwareInformationItem("SSD Serial Number");
			HardwareInformationItems.Add(SsdSerialNumber);
			SsdModel = new HardwareInformationItem("SSD Model");
			HardwareInformationItems.Add(SsdModel);

			// Like the other gated sections, this runs on a console or when pretending to be on one.
			if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
			{
				// We can't access this WMI query, assume it doesnt exist
				SsdSerialNumber.Value = m_NoResultsFound;
				SsdModel.Value = m_NoResultsFound;
				return;
			}

			// Only drives on the IDE interface are selected; when several match, the first result
			// is used and a warning is logged.
			using (var query = new WmiQuery("SELECT * FROM Win32_DiskDrive WHERE InterfaceType=\"IDE\"", s_trace))
			{
				query.Run();

				if (query.NumResults == 0)
				{
					// WMI query found nothing! I highly doubt this should ever happen...
					s_trace.TraceEvent(TraceEventType.Error, 0, "No hard-drives attached via IDE/SATA detected");

					// It will attempt to use this query elsewhere, fill with dummy values to avoid exceptions.
					SsdSerialNumber.Value = m_NoResultsFound;
					SsdModel.Value = m_NoResultsFound;
					return;
				}

				if (query.NumResults > 1)
				{
					s_trace.TraceEvent(TraceEventType.Warning, 0, "More than one hard-drive attached via IDE/SATA");
				}

				var device = query.ResultsList[0];

				// Each property is read separately, so one unreadable property becomes "N/A"
				// without affecting the other.
				SsdSerialNumber.Value = GetPropertyValueOrNo(device, "SerialNumber");
				SsdModel.Value = GetPropertyValueOrNo(device, "Model");
			}
		}

		/// <summary>
		///     Perform WMI query to find the Processor Name and Description.
		///     Returns m_NoResultsFound in the event of an error or empty data.
		/// </summary>
		private static void InitProcessorData()
		{
			ProcessorName = new HardwareInformationItem("Processor Name");
			HardwareInformationItems.Add(ProcessorName);
			ProcessorDescription = new HardwareInformationItem("Processor Description");
			HardwareInformationItems.Add(ProcessorDescription);

			// Processor data is queried on any machine, with no console check, and only the CPU0
			// device is selected.
			using (
				var query = new WmiQuery("SELECT * FROM Win32_Processor WHERE DeviceID=\"CPU0\"", s_trace)
			)
			{
				query.Run();

				if (query.NumResults == 0)
				{
					// WMI query found nothing! I highly doubt this should ever happen...

					s_trace.TraceEvent(TraceEventType.Error, 0,
						"InitProcessorData: Unexpected WMI query result: No results found");

					// Just to be safe, initialise as dummy results
					ProcessorName.Value = m_NoResultsFound;
					ProcessorDescription.Value = m_NoResultsFound;

					return;
				}

				if (query.NumResults > 1)
				{
					s_trace.TraceEvent(TraceEventType.Warning, 0,
						"InitProcessorData: Unexpected WMI query result: {0} results found", query.NumResults);
				}

				var device = query.ResultsList[0];

				ProcessorName.Value = GetPropertyValueOrNo(device, "Name");
				ProcessorDescription.Value = GetPropertyValueOrNo(device, "Description");
			}
		}

		/// <summary>
		/// Creates three items per memory module, so when the query returns nothing the master list
		/// gains no memory rows at all.
		/// </summary>
		private static void InitPhysicalMemoryData()
		{
			using (
				var query = new WmiQuery("SELECT * FROM Win32_PhysicalMemory", s_trace)
			)
			{
				query.Run();

				if (query.NumResults == 0)
				{
					// WMI query found nothing! I highly doubt this should ever happen...

					s_trace.TraceEvent(TraceEventType.Error, 0,
						"InitPhysicalMemoryData: Unexpected WMI query result: no results found");

					return;
				}

				for (var i = 0; i < query.NumResults; i++)
				{
					var device = query.ResultsList[i];

					// Labels are 1-based: the first module (i = 0) yields "Memory 1 Manufacturer",
					// "Memory 1 Serial Number" and "Memory 1 Capacity".
					var memoryNumber = i + 1;

					var manufacturer =
						new HardwareInformationItem($"Memory {memoryNumber} Manufacturer") {
							Value = GetPropertyValueOrNo(device, "Manufacturer")
						};
					PhysicalMemoryManufacturer.Add(manufacturer);
					HardwareInformationItems.Add(manufacturer);

					var serialNumber =
						new HardwareInformationItem($"Memory {memoryNumber} Serial Number") {
							Value = GetPropertyValueOrNo(device, "SerialNumber")
						};
					PhysicalMemorySerialNumber.Add(serialNumber);
					HardwareInformationItems.Add(serialNumber);

					// Capacity is exported as the string form of the WMI value, with no unit
					// conversion.
					var capacity =
						new HardwareInformationItem($"Memory {memoryNumber} Capacity") {
							Value = GetPropertyValueOrNo(device, "Capacity")
						};
					PhysicalMemoryCapacity.Add(capacity);
					HardwareInformationItems.Add(capacity);
				}
			}
		}

		/// <summary>
		/// Unlike the other gated steps, off a console this returns without creating any items, so
		/// the three adapter lists stay empty and no adapter rows reach the CSV.
		/// </summary>
		private static void InitNetworkAdapterData()
		{
			if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole) return;

			// The filter keeps physical adapters that report a MAC address and drops virtual ones.
			using (
				var query = new WmiQuery(
					"SELECT Manufacturer, Name, MACAddress FROM Win32_NetworkAdapter WHERE PhysicalAdapter = TRUE AND NOT MACAddress = NULL",
					s_trace)
			)
			{
				query.Run();

				if (query.NumResults == 0)
				{
					s_trace.TraceEvent(TraceEventType.Error, 0,
						"InitNetworkAdapterData: Unexpected WMI query result: no results found");

					return;
				}

				for (var i = 0; i < query.NumResults; i++)
				{
					var device = query.ResultsList[i];

					// Labels are 1-based as with memory, so i = 1 produces "N/w Adapter 2
					// Manufacturer" and the matching Name and MAC Address rows.
					var adapterNumber = i + 1;

					var manufacturer =
						new HardwareInformationItem($"N/w Adapter {adapterNumber} Manufacturer") {
							Value = GetPropertyValueOrNo(device, "Manufacturer")
						};
					NetworkAdapterManufacturer.Add(manufacturer);
					HardwareInformationItems.Add(manufacturer);

					var serialNumber =
						new HardwareInformationItem($"N/w Adapter {adapterNumber} Name") {
							Value = GetPropertyValueOrNo(device, "Name")
						};
					NetworkAdapterName.Add(serialNumber);
					HardwareInformationItems.Add(serialNumber);

					var capacity =
						new HardwareInformationItem($"N/w Adapter {adapterNumber} MAC Address") {
							Value = GetPropertyValueOrNo(device, "MACAddress")
						};
					NetworkAdapterMacAddress.Add(capacity);
					HardwareInformationItems.Add(capacity);
				}
			}
		}

		/// <summary>
		/// Not gated by the console check; each controller contributes a name, a driver date and a
		/// driver version item.
		/// </summary>
		private static void InitVideoControllerData()
		{
			using (
				var query = new WmiQuery("SELECT Name, DriverDate, DriverVersion FROM Win32_VideoController", s_trace)
			)
			{
				query.Run();

				if (query.NumResults == 0)
				{
					// WMI query found nothing! I highly doubt this should ever happen...

					s_trace.TraceEvent(TraceEventType.Error, 0,
						"InitVideoControllerData: Unexpected WMI query result: no results found");

					return;
				}

				for (var i = 0; i < query.NumResults; i++)
				{
					var device = query.ResultsList[i];

					var adapterNumber = i + 1;

					var name =
						new HardwareInformationItem($"Video Controller {adapterNumber} Name") {
							Value = GetPropertyValueOrNo(device, "Name")
						};
					VideoControllerName.Add(name);
					HardwareInformationItems.Add(name);

					// DriverDate is passed through as the string WMI returns, without date
					// parsing.
					var driverDate =
						new HardwareInformationItem($"Video Controller {adapterNumber} Driver Date") {
							Value = GetPropertyValueOrNo(device, "DriverDate")
						};
					VideoControllerDriverDate.Add(driverDate);
					HardwareInformationItems.Add(driverDate);

					var driverVersion =
						new HardwareInformationItem(
							$"Video Controller {adapterNumber} Driver Version") {
								Value = GetPropertyValueOrNo(device, "DriverVersion")
							};
					VideoControllerDriverVersion.Add(driverVersion);
					HardwareInformationItems.Add(driverVersion);
				}
			}
		}

		/// <summary>
		/// The items are added before the console check, so off a console both rows still exist
		/// with "N/A".
		/// </summary>
		private static void InitMotherboardData()
		{
			MotherboardManufacturer = new HardwareInformationItem("Motherboard Manufacturer");
			HardwareInformationItems.Add(MotherboardManufacturer);
			MotherboardProduct = new HardwareInformationItem("Motherboard Product");
			HardwareInformationItems.Add(MotherboardProduct);

			if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
			{
				// We can't access this WMI query, assume it doesnt exist
				MotherboardManufacturer.Value = m_NoResultsFound;
				MotherboardProduct.Value = m_NoResultsFound;
				return;
			}

			using (
				var query = new WmiQuery("SELECT Manufacturer, Product FROM Win32_BaseBoard", s_trace)
			)
			{
				query.Run();

				// On zero results this returns without assigning either Value, unlike the
				// off-console branch.
				if (query.NumResults == 0)
				{
					// WMI query found nothing! I highly doubt this should ever happen...

					s_trace.TraceEvent(TraceEventType.Error, 0,
						"InitMotherboardData: Unexpected WMI query result: no results found");

					return;
				}

				if (query.NumResults > 1)
				{
					s_trace.TraceEvent(TraceEventType.Warning, 0,
						"More than one motherboard WMI query result found");
				}

				// When several baseboards are reported, only the first is used.
				var device = query.ResultsList[0];

				MotherboardManufacturer.Value = GetPropertyValueOrNo(device, "Manufacturer");
				MotherboardProduct.Value = GetPropertyValueOrNo(device, "Product");
			}
		}

		private static void InitBiosData()
		{
			BiosManufacturer = new HardwareInformationItem("BIOS Manufacturer");
			HardwareInformationItems.Add(BiosManufacturer);
			BiosVersion = new HardwareInformationItem("BIOS Version");
			HardwareInformationItems.Add(BiosVersion);
			BiosReleaseDate = new HardwareInformationItem("BIOS Release Date");
			HardwareInformationItems.Add(BiosReleaseDate);

			if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
			{
				// We can't access this WMI query, assume it doesnt exist
				BiosManufacturer.Value = m_NoResultsFound;
				BiosVersion.Value = m_NoResultsFound;
				BiosReleaseDate.Value = m_NoResultsFound;
				return;
			}

			using (
				var query = new WmiQuery("SELECT Manufacturer, BIOSVersion, ReleaseDate FROM Win32_BIOS", s_trace)
			)
			{
				query.Run();

				// As with the motherboard, zero results leave all three Values unassigned.
				if (query.NumResults == 0)
				{
					// WMI query found nothing! I highly doubt this should ever happen...
					s_trace.TraceEvent(TraceEventType.Error, 0,
						"InitBiosData: Unexpected WMI query result: no results found");

					return;
				}

				if (query.NumResults > 1)
				{
					s_trace.TraceEvent(TraceEventType.Warning, 0,
						"More than one BIOS WMI query result found");
				}

				var device = query.ResultsList[0];

				BiosManufacturer.Value = GetPropertyValueOrNo(device, "Manufacturer");
				// BIOSVersion is a string array in WMI, which GetPropertyValueOrNo joins with
				// commas.
				BiosVersion.Value = GetPropertyValueOrNo(device, "BIOSVersion");
				BiosReleaseDate.Value = GetPropertyValueOrNo(device, "ReleaseDate");
			}
		}

		#endregion

		#region Export

		/// <summary>
		/// Returns the property as text: string arrays are joined with ", " (for example {"A", "B"}
		/// becomes "A, B"), other values use ToString, and a null object or value gives "N/A".
		/// </summary>
		private static string GetPropertyValueOrNo(ManagementBaseObject obj, string propertyName)
		{
			try
			{
				var value = obj?.GetPropertyValue(propertyName);

				if (value is string[])
				{
					// Aggregate throws on an empty array, and the catch below turns that into
					// "N/A".
					return (value as string[]).Aggregate((accum, next) => accum + ", " + next);
				}

				return value?.ToString() ?? m_NoResultsFound;
			}
			catch (Exception)
			{
				// If we find the wrong property name or an error in the WMI query, dont break!
				// Exporting info files with incomplete data is preferred over failing.
				return m_NoResultsFound;
			}
		}

		/// <summary>
		/// Concatenates each item's GetCsv output in HardwareInformationItems order, then appends
		/// the LAN MAC row.
		/// </summary>
		private static string BuildCsv()
		{
			var sb = "";

			foreach (var hardwareInformationItem in HardwareInformationItems)
			{
				sb += hardwareInformationItem.GetCsv();
			}

			// This row comes from the NetworkAdapters configuration, not from the WMI adapter
			// data, and is appended on every export.
			sb += GetMacAddress();

			return sb;
		}

		private static string GetMacAddress()
		{
			var macAddress = "Unknown";

			// The value stays "Unknown" when no LAN adapter config exists or the adapter is not
			// available for use.
			var networkAdapter = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(NetAdapterId.Lan);
			if (networkAdapter != null && networkAdapter.AvailableForUse)
			{
				macAddress = networkAdapter.MacAddress;
			}

			// The row is label, value, trailing comma and newline, for example "Lan Adapter Mac
			// Address,Unknown,\n".
			return $"Lan Adapter Mac Address,{macAddress},\n";
		}

		/// <summary>
		///     Exports the PRIRORA ID details
		/// </summary>
		public static void ExportUniqueConsoleIdData()
		{
			try
			{
				// Uses the first removable drive in the order DriveInfo.GetDrives returns; if
				// there is none, the export is logged and skipped.
				var removableDrive = DriveInfo.GetDrives().FirstOrDefault(drive => drive.DriveType == DriveType.Removable);
				if (removableDrive == null)
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, "No removable drives found.");
					return;
				}

				// The target folder is drive root, then ProductExportRootDirName, then
				// UniqueConsoleIdData, and the file inside it is PRIRORA_ID.csv.
				var drivePath = Path.Combine(removableDrive.Name, SystemFilePaths.ProductExportRootDirName,
					m_UniqueConsoleIdData);
				// CreateDirectory also creates the export root folder if it is missing.
				if (!Directory.Exists(drivePath))
					Directory.CreateDirectory(drivePath);
				// StreamWriter overwrites any existing file, and WriteLine adds one more newline
				// after the final row.
				using (var writer = new StreamWriter(Path.Combine(drivePath, m_SSLID)))
					writer.WriteLine(BuildCsv());
			}
			catch (Exception e)
			{
				// Any failure, such as an unwritable drive, is logged with the full exception and
				// not rethrown.
				s_trace.TraceEvent(TraceEventType.Error, 0, "Failed to export unique ID data with {0}", e);
			}
		}

		#endregion
	}
}
