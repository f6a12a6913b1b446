/*
 * Matches Dante device drivers to numbered connection ports by MAC address and reports each match
 * to the configurer delegate as a port number and device name. It keeps two lookups under one
 * lock: the MAC seen on each port, fed by the connection monitor, and drivers keyed by each of
 * their MACs, fed by device integration, rename and network changes. Either kind of update retries
 * the match, so configuration happens once both sides are known, whichever arrives first.
 * SubscribeToEventNotifications must be called after construction for any updates to arrive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib;

namespace PRIRORA.DualDomainRouting
{
	public class DualDomainDeviceAutoAssociator
	{
		public delegate void DualDomainDeviceConfigurerFunc( int portNumber, string name );

		public DualDomainDeviceAutoAssociator( int connections, ConnectedDeviceDetectionMonitor connectedDeviceDetectionMonitor, DualDomainDeviceConfigurerFunc dualDomainDeviceConfigurerFunc )
		{
			this.connectedDeviceDetectionMonitor = connectedDeviceDetectionMonitor;
			configurerFunc = dualDomainDeviceConfigurerFunc;
			lock( syncObject )
			{
				// Every port starts as an empty string, which TryFindConnectionIndex skips, so an
				// unused port never matches a device.
				connectedMacAddresses = new string[connections];

				for( var i = 0; i < connections; i++ )
				{
					connectedMacAddresses[ i ] = string.Empty;
				}

				deviceDriversByMacAddress = new Dictionary< string, DanteDeviceDriver >( connections );
			}
		}

		public void SubscribeToEventNotifications()
		{
            DeviceCollection danteHostedDevices = (DanteDevicesHost.Instance as DevicesHost)?.HostedDevices;
            PriroraAssert.Assert( danteHostedDevices != null, nameof(danteHostedDevices) + " != null" );
			// Only devices integrated after this subscription are seen; per-device events are
			// hooked in OnHostedDeviceIntegrated.
			danteHostedDevices.HostedDeviceIntegrated += OnHostedDeviceIntegrated;
			connectedDeviceDetectionMonitor.ConnectedDeviceChanged += OnConnectedDeviceChanged;
		}

		private void OnHostedDeviceIntegrated( object sender, DeviceEventArgs e )
		{
			if ( !( e?.DeviceDriver is DanteDeviceDriver device ) )
			{
				return;
			}

			// Name and network changes re-run registration because either can change the MAC list
			// or give a device a usable name.
			device.NameChanged += OnDeviceNameChanged;
			device.NetworkConnectionsChanged += OnDeviceNetworkConnectionsChanged;

			RegisterDevice( device );
		}

		private void OnDeviceNameChanged(object sender, EventArgs e)
		{
			if ( !( sender is DanteDeviceDriver device ) )
			{
				return;
			}

			RegisterDevice( device );
		}

		private void OnDeviceNetworkConnectionsChanged( object sender, EventArgs e )
		{
			if ( !( sender is DanteDeviceDriver device ) )
			{
				return;
			}

			RegisterDevice( device );
		}

		private void RegisterDevice( DanteDeviceDriver device )
		{
			var macAddresses = device.GetMacAddressStrings();
			RegisterDeviceDriverLookupByMacAddresses( macAddresses, device );
			ConfigureConnectedDevice( macAddresses );
		}

		private void OnConnectedDeviceChanged( object sender, ConnectedDeviceEventArgs e )
		{
			var macAddressString = e.MacAddress.ToString();
			// ConnectionIndex must lie between 0 and connections minus 1, the size of the port
			// array.
			int connectionIndex = e.ConnectionIndex;
			lock( syncObject )
			{
				// A repeated report of the same MAC on the same port returns early and does not
				// reconfigure.
				if( connectedMacAddresses[ connectionIndex ].Equals( macAddressString ) )
				{
					return; // no change
				}

				connectedMacAddresses[ connectionIndex ] = macAddressString;
			}

			// The previous MAC on this port stays in the driver lookup; only the new MAC is tried.
			ConfigureConnectedDevice( new List< string > { macAddressString } );
		}

		private void ConfigureConnectedDevice( List< string > macAddresses )
		{
			lock( syncObject )
			{
				if ( !TryFindConnectionIndex( macAddresses, out var connectedMacAddress, out var portNum ) || !deviceDriversByMacAddress.TryGetValue( connectedMacAddress, out var device ) )
				{
					return;
				}

				// A device with no name yet is skipped; a later name change registers it again and
				// completes the match.
				if ( !string.IsNullOrEmpty( device.Name ) )
				{
					// The delegate runs while the lock is held, so no other update can run at the
					// same time.
					configurerFunc( portNum, device.Name );
				}
			}
		}

		private bool TryFindConnectionIndex( List< string > macAddresses, out string connectedMacAddress, out int connectionIndex )
		{
			connectionIndex = -1;
			connectedMacAddress = null;

			// The first MAC in list order that sits on any port wins: for a device with MACs A and
			// B where only B is on port 2, the result is B and 2.
			foreach( var macString in macAddresses )
			{
				if ( string.IsNullOrEmpty( macString ) )
				{
					continue;
				}

				var index = Array.FindIndex( connectedMacAddresses, connected => macString == connected );
				if ( index == -1 )
				{
					continue;
				}

				connectionIndex = index;
				connectedMacAddress = connectedMacAddresses[ connectionIndex ];
				break;
			}
			return connectionIndex != -1;
		}

		private void RegisterDeviceDriverLookupByMacAddresses( List< string > macAddresses, DanteDeviceDriver device )
		{
			lock( syncObject )
			{
				foreach ( var macString in macAddresses )
				{
					if ( !string.IsNullOrEmpty( macString ) )
					{
						// Indexing by key overwrites, so a MAC last registered by another driver
						// now points to this one.
						deviceDriversByMacAddress[ macString ] = device;
						trace.TraceEvent( TraceEventType.Verbose, 0, "RegisterDeviceDriverLookupByMacAddresses: Associating MAC address " + macString + " with " + device.Name );
					}
					else
					{
						trace.TraceEvent( TraceEventType.Verbose, 0, "RegisterDeviceDriverLookupByMacAddresses: Unable to associate 'IsNullOrEmpty' MAC address with " + device.Name );
					}
				}
			}
		}

		private const int InvalidConnectionIndex = -1;
		private readonly string[] connectedMacAddresses;
		private readonly Dictionary<string, DanteDeviceDriver> deviceDriversByMacAddress;
		private readonly ConnectedDeviceDetectionMonitor connectedDeviceDetectionMonitor;
		private readonly DualDomainDeviceConfigurerFunc configurerFunc;
		private readonly object syncObject = new object();
		private static readonly SeverityTraceSource trace = new SeverityTraceSource( "DualDomainDeviceAutoAssociator", SourceLevels.Information );
	}
}
