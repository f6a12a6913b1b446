using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using SystemFilePaths = PRIRORA.UtilsLib.SystemFilePaths;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// Static class with lazy initialization to store unique serial numbers and hardware component model names
    /// of the connected console.
    /// </summary>
	/// <remarks>
    /// These values provide a way to uniquely identify and validate a given console. While the hardware
    /// cannot change once the console has been manufactured, some are unique serial numbers (e.g., Physical
    /// Memory serial number), while others are not. For some people it may not be necessary to have
    /// exact values that uniquely identify their hardware (e.g., SSD
    /// Model number), but knowing the console uses
    /// the correct model of each component can still be useful. Other people will have more stringent requirements,
    /// as even SSDs can be switched from the same line.
	/// </remarks>
    public static class UniqueConsoleId
    {
        /// <summary>
        /// List of items created in Refresh() method
        /// </summary>
        public static List<UniqueConsoleIdItem> UniqueConsoleIdItems { get; private set; }
        private static UniqueConsoleIdItem _consoleSerialNumber;
        private static UniqueConsoleIdItem _fppSsdSerialNumber;
        private static UniqueConsoleIdItem _fppSsdModel;
        private static UniqueConsoleIdItem _fppProcessorModel;
        private static UniqueConsoleIdItem _fppPhysicalMemorySerialNumber;
        private static UniqueConsoleIdItem _fppMacAddress1;
        private static UniqueConsoleIdItem _fppMacAddress2;

        /// <summary>Setup the ids</summary>
        public static void Refresh()
        {
            // A fresh list is made on every call, so items from an earlier refresh never carry
            // over and CreateCsv only writes what this call added.
            UniqueConsoleIdItems = new List<UniqueConsoleIdItem>();

			// Off a console the list was just emptied, so this loop sets nothing and the list
			// stays empty; the item properties keep whatever an earlier refresh left in them.
			if ( !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole ) //for unit testing where we are pretending to be on a console
			{
				foreach ( UniqueConsoleIdItem id in UniqueConsoleIdItems )
					id.Id = "N/A";

				// short circuit because this only applies to the console.
				return;
			}
		

			// The order of these calls is the order the items are added to the list, and so the
			// row order of the exported CSV.
			PriroraConsoleSerialNumberFileRefresh();
			SetupFppSsd();
			SetupFppProcessor();
			SetupFppPhysicalMemory();
			SetupFppMac();
        }

        /// <summary>PRIRORA Console Serial number as read from a file.</summary>
        public static UniqueConsoleIdItem ConsoleSerialNumber
        {
            get { return _consoleSerialNumber; }
            private set { _consoleSerialNumber = value; }
        }

        /// <summary>Model number of SSD</summary>
        public static UniqueConsoleIdItem FppSsdModel
        {
            get { return _fppSsdModel; }
            private set { _fppSsdModel = value; }
        }

        /// <summary>Serial number of SSD</summary>
        public static UniqueConsoleIdItem FppSsdSerialNumber
        {
            get { return _fppSsdSerialNumber; }
            private set { _fppSsdSerialNumber = value; }
        }

        /// <summary>Model number of Processor</summary>
        public static UniqueConsoleIdItem FppProcessorModel
        {
            get { return _fppProcessorModel; }
            private set { _fppProcessorModel = value; }
        }

        /// <summary>Serial number of Physical Memory</summary>
        public static UniqueConsoleIdItem FppPhysicalMemorySerialNumber
        {
            get { return _fppPhysicalMemorySerialNumber; }
            private set { _fppPhysicalMemorySerialNumber = value; }
        }

        /// <summary>MAC Address of Platform's first network adapter</summary>
        public static UniqueConsoleIdItem FppMacAddress1
        {
            get { return _fppMacAddress1; }
            private set { _fppMacAddress1 = value; }
        }

        /// <summary>MAC Address of Platform's second network adapter</summary>
        public static UniqueConsoleIdItem FppMacAddress2
        {
            get { return _fppMacAddress2; }
            private set { _fppMacAddress2 = value; }
        }

        private static string _fileFolderName = "UniqueConsoleIdData";
        private static string _fileName = "PRIRORA_ID.csv";
        private static string _cErrorValue = "Error";
        private static string _consoleSerialNumberPath = @"D:\SerialNumber.txt";
        private static readonly string _fppSsdQuery = "SELECT * FROM Win32_DiskDrive WHERE InterfaceType=\"IDE\"";
        private static readonly string _fppPhysicalMemoryQuery = "SELECT * FROM Win32_PhysicalMemory WHERE Devicelocator=\"ChannelA-DIMM0\"";
        private static readonly string _fppProcessorQuery = "SELECT * FROM Win32_Processor WHERE DeviceID=\"CPU0\"";
        private static readonly SeverityTraceSource _activeTraceSource 
		                             = new SeverityTraceSource( "UniqueConsoleId", SourceLevels.Information );

        /// <summary>
        /// Setup the Console Serial Number from the file on the console
        /// </summary>
        private static void PriroraConsoleSerialNumberFileRefresh()
        {
            ConsoleSerialNumber = new UniqueConsoleIdItem( "Console Serial Number" );
            UniqueConsoleIdItems.Add( ConsoleSerialNumber );
            // On a console that is not Windows Embedded the item gets "N/A" unless
            // PretendOnAConsole is set, in which case the file is still read.
            if ( !ProcessUtil.IsRunningOnWindowsEmbedded )
            {
                if ( !ProcessUtil.PretendOnAConsole )
                {
                    ConsoleSerialNumber.Id = "N/A";
                    return;
                }
            }

			try
			{
				if ( !File.Exists( _consoleSerialNumberPath ) )
				{
					_activeTraceSource.TraceEvent( TraceEventType.Error, 0, "Console Serial Number file not found" );
					ConsoleSerialNumber.Id = _cErrorValue;
					return;
				}

				// Only the first line is used; any further lines in the file are ignored.
				string[] lines = File.ReadAllLines( _consoleSerialNumberPath );

				if ( lines.Length == 0 )
				{
					_activeTraceSource.TraceEvent( TraceEventType.Error, 0, "Console Serial Number file empty" );
					ConsoleSerialNumber.Id = _cErrorValue;
					return;
				}

				string newVal = lines[0];

				// Kept as a guard, though File.ReadAllLines does not put null entries in its
				// result.
				if ( newVal == null )
				{
					_activeTraceSource.TraceEvent( TraceEventType.Error, 0, "Console Serial Number read is null" );
					ConsoleSerialNumber.Id = _cErrorValue;
					return;
				}

				ConsoleSerialNumber.Id = newVal;
			}
			catch ( Exception e )
			{
				// Any read failure, such as a locked file or a denied path, is logged and turns
				// into the error value instead of stopping Refresh.
				_activeTraceSource.TraceEvent( TraceEventType.Error, 0, e.Message );
				ConsoleSerialNumber.Id = _cErrorValue;
				return;
			}
        }

        /// <summary>Setup the SSD WMI ids</summary>
        private static void SetupFppSsd()
        {
            FppSsdSerialNumber = new UniqueConsoleIdItem( "FPP SSD Serial Number" );
            FppSsdModel = new UniqueConsoleIdItem( "FPP SSD Model" );
            UniqueConsoleIdItems.Add( FppSsdSerialNumber );
            UniqueConsoleIdItems.Add( FppSsdModel );

            using ( var wmiQuery = new WmiQuery( _fppSsdQuery, _activeTraceSource ) )
            {
                wmiQuery.Run();	
                // Exactly one IDE drive must match; both zero and several give the error value,
                // because no single drive could be picked.
                if ( wmiQuery.NumResults > 1 )
                {
                    _activeTraceSource.TraceEvent( TraceEventType.Error, 0, "More than one harddrive attached via IDE/SATA" );
                    FppSsdSerialNumber.Id = _cErrorValue;
                    FppSsdModel.Id = _cErrorValue;
                    return;
                }
                if ( wmiQuery.NumResults < 1 )
                {
                    _activeTraceSource.TraceEvent( TraceEventType.Error, 0, "No harddrives attached via IDE/SATA detected" );
                    FppSsdSerialNumber.Id = _cErrorValue;
                    FppSsdModel.Id = _cErrorValue;
                    return;
                }
                // NumResults has already been checked to be 1, so a null here means the result set
                // could not be read.
                ManagementBaseObject queryObject = wmiQuery.Objects.OfType<ManagementBaseObject>().FirstOrDefault();
                if ( queryObject == null )
                {
                    _activeTraceSource.TraceEvent( TraceEventType.Error, 0, "InitFppSsd: WMI query error" );
                    FppSsdSerialNumber.Id = _cErrorValue;
                    FppSsdModel.Id = _cErrorValue;
                    return;
                }
                // The casts leave the Id null if WMI returns no value for the property.
                FppSsdSerialNumber.Id = (String)queryObject.GetPropertyValue( "SerialNumber" );
                FppSsdModel.Id = (String)queryObject.GetPropertyValue( "Model" );
            }
        }

        /// <summary>Setup the Processor WMI ids</summary>
        private static void SetupFppProcessor()
        {
            FppProcessorModel = new UniqueConsoleIdItem( "FPP Processor Model" );
            UniqueConsoleIdItems.Add( FppProcessorModel );

            using ( var wmiQuery = new WmiQuery( _fppProcessorQuery, _activeTraceSource ) )
            {
                wmiQuery.Run();	
                // The query filters on a single DeviceID, so any count other than one is reported
                // as an error.
                if ( wmiQuery.NumResults != 1 )
                {
                    _activeTraceSource.TraceEvent( TraceEventType.Error, 0, "InitFppProcessor: Unexpected WMI query result: {0} results found", wmiQuery.NumResults );
                    FppProcessorModel.Id = _cErrorValue;
                    return;
                }
                ManagementBaseObject queryObject = wmiQuery.Objects.OfType<ManagementBaseObject>().FirstOrDefault();
                if ( queryObject == null )
                {
                    _activeTraceSource.TraceEvent( TraceEventType.Error, 0, "InitFppProcessor: WMI query error" );
                    FppProcessorModel.Id = _cErrorValue;
                    return;
                }
                FppProcessorModel.Id = (String)queryObject.GetPropertyValue( "Name" );
            }
        }

        /// <summary>Setup the Physical Memory WMI ids</summary>
        private static void SetupFppPhysicalMemory()
        {
            FppPhysicalMemorySerialNumber = new UniqueConsoleIdItem( "FPP RAM Serial Number" );
            UniqueConsoleIdItems.Add( FppPhysicalMemorySerialNumber );

            using ( var wmiQuery = new WmiQuery( _fppPhysicalMemoryQuery, _activeTraceSource ) )
            {
                wmiQuery.Run();	
                // Only the ChannelA-DIMM0 module is read, so the serial belongs to that one slot,
                // not to the whole of the memory.
                if ( wmiQuery.NumResults != 1 )
                {
                    _activeTraceSource.TraceEvent( TraceEventType.Error, 0, "InitFppPhysicalMemory: Unexpected WMI query result: {0} results found", wmiQuery.NumResults );
                    FppPhysicalMemorySerialNumber.Id = _cErrorValue;
                    return;
                }
                ManagementBaseObject queryObject = wmiQuery.Objects.OfType<ManagementBaseObject>().FirstOrDefault();
                if ( queryObject == null )
                {
                    _activeTraceSource.TraceEvent( TraceEventType.Error, 0, "InitFppSsd: WMI query error" );
                    FppPhysicalMemorySerialNumber.Id = _cErrorValue;
                    return;
                }
                FppPhysicalMemorySerialNumber.Id = (String)queryObject.GetPropertyValue( "SerialNumber" );
            }
        }

        /// <summary>Setup the MAC ids</summary>
        private static void SetupFppMac()
        {
            // broadcast only has 2 network adapters, the 3rd is Virtual.
            AdapterConfig broadcastNetworkConfigForConsoleId1 = null;
            // Outside both families no adapter is looked up and MAC Address 1 becomes the error
            // value.
            if ( Options.Options.IsBroadcastFamily )
            {
                broadcastNetworkConfigForConsoleId1 = NetworkAdapters.Instance.GetAdapterConfig( NetAdapterId.Broadcast0 );
            }
            else if ( Options.Options.IsLiveFamily )
            {
                broadcastNetworkConfigForConsoleId1 = NetworkAdapters.Instance.GetAdapterConfig( NetAdapterId.Live0 );
            }
            FppMacAddress1 = new UniqueConsoleIdItem( "FPP MAC Address 1" )
            {
                Id = broadcastNetworkConfigForConsoleId1 == null ? _cErrorValue : broadcastNetworkConfigForConsoleId1.MacAddress
            };
			UniqueConsoleIdItems.Add( FppMacAddress1 );

            // only broadcast has a second physical network adapter.
            if ( Options.Options.IsBroadcastFamily )
            {
                AdapterConfig broadcastNetworkConfigForConsoleId2 = NetworkAdapters.Instance.GetAdapterConfig( NetAdapterId.Broadcast1 );
                FppMacAddress2 = new UniqueConsoleIdItem( "FPP MAC Address 2" ) { Id = broadcastNetworkConfigForConsoleId2 == null ? _cErrorValue : broadcastNetworkConfigForConsoleId2.MacAddress };
                UniqueConsoleIdItems.Add( FppMacAddress2 );
            }
        }

        /// <summary>build csv output for this class</summary>
        /// <returns>csv output</returns>
		private static string CreateCsv()
		{
			// GetCsv is expected to end each item with its own separator, because nothing is put
			// between items here.
			string output = "";
			// first write out each of the values, csv format
			foreach ( UniqueConsoleIdItem id in UniqueConsoleIdItems )
				output += id.GetCsv();

			return output;
		}

		/// <summary>
		/// Export unique identifier data from the current console.
		/// </summary>
		public static void ExportUniqueConsoleIdData()
		{
			try
			{
				// Only the first removable drive in the order GetDrives returns is used, even when
				// several are inserted.
				DriveInfo drive = DriveInfo.GetDrives().FirstOrDefault( d => d.DriveType == DriveType.Removable );
				if ( drive == null ) // no user-inserted removable devices
				{
					_activeTraceSource.TraceEvent( TraceEventType.Error, 0, "No removable drives found." );
					return;
				}

				string currDir = Path.Combine( drive.Name, SystemFilePaths.ExportRootDirName, _fileFolderName );
				// CreateDirectory also makes the missing ExportRootDirName parent, so the two
				// levels need no separate setup.
				if ( !Directory.Exists( currDir ) )
					Directory.CreateDirectory( currDir );

                // StreamWriter overwrites an existing file, so each export replaces the previous
                // one on that drive.
                using ( var id = new StreamWriter( Path.Combine( currDir, _fileName ) ) )
                {
                    id.WriteLine( CreateCsv() );
                }
			}
			catch ( Exception ex )
			{
				// Failures are only logged; the caller is never told that the export did not
				// happen.
				_activeTraceSource.TraceEvent( TraceEventType.Error, 0, "Failed to export unique ID data with {0}", ex );
			}
		}
    }
}
