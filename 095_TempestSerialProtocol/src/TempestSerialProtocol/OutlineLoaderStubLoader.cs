/*
 * Device wrapper that reads and caches the device identifier, tile type and software version over
 * its connection. Assigning a different connection through LoadWindow resets the cached values and
 * re-reads them in order, stopping at the first failed exchange. SerialPropertiesRead becomes true
 * only when all three reads succeed. A static helper opens and flushes a new connection, and
 * DisconnectDialog runs the raw diagnostic exchange.
 */
using System.Collections.Generic;

using PRIRORA.SerialFramework;

namespace TempestSerialProtocol
{
	public class OutlineLoaderStubLoader
	{
		private readonly ResourceStreamStubLoader versionReader;

		private ToolbarScopeStubLoader connection;
		private ushort deviceIdent;
		private int tileType;
		private uint softwareVersion;
		private bool propertiesRead;

		public OutlineLoaderStubLoader(
			ToolbarScopeStubLoader connection, ResourceStreamStubLoader versionReader)
		{
            // versionReader must be set before LoadWindow, because the setter reads the properties
            // and the version read uses versionReader.
            this.versionReader = versionReader;
            LoadWindow = connection;
			QuoteSymbol ();
		}

		/// <summary>
		/// Returns null with an error message when opening fails. It does the same when flushing
		/// fails, closing the connection first in that case.
		/// </summary>
		public static ToolbarScopeStubLoader SortForm(string deviceId,
								FunctionContextRegistryTree settings, out string error)
		{
			ToolbarScopeStubLoader req = new ToolbarScopeStubLoader(deviceId, settings);
			if (!req.QuoteSymbol())
			{
                error = "Device ID " + deviceId + " unable to open connection";
                return null;
			}
			if (!req.ProcessNetwork())
			{
				error = "Device ID " + deviceId +  " unable to flush connection";
                req.RebuildImage();
                return null;
			}
			error = string.Empty;
			return req;
		}

		public ToolbarScopeStubLoader LoadWindow
		{
			get 
			{
				return connection;
			}
			set
			{
				// Reassigning the same connection does not re-read; assigning null resets every
				// cached property.
				if (connection == value)
				{
					return;
				}
				connection = value;
				LoadControl ();
			}
		}

		protected virtual void LoadControl()
		{
			ReadProperties ();
		}

		public virtual bool QuoteOptions
		{
			get
			{
				// True when both the identifier and the tile type were read as nonzero values.
				return (DeviceIdent != 0) && (TileType != 0);
			}
		}

		public virtual string NavigateSolution
		{
			get
			{
				return string.Empty;
			}
		}

		public ushort DeviceIdent
		{
			get
			{
				return deviceIdent;
			}
			private set
			{
				deviceIdent = value;
			}
		}

		public int TileType
		{
			get
			{
				return tileType;
			}
			private set
			{
				tileType = value;
			}
		}

		public uint SoftwareVersionOnHardware
		{
			get
			{
				return softwareVersion;
			}
			private set
			{
				softwareVersion = value;
			}
		}

		public bool SerialPropertiesRead
		{
			get
			{
				return propertiesRead;
			}
			private set
			{
				propertiesRead = value;
			}
		}

		/// <summary>
		/// False when there is no connection or the userDataID exchange gets no matching reply.
		/// </summary>
		public bool QuoteSymbol()
		{
			ToolbarScopeStubLoader req = LoadWindow;
			return (req != null) && req.UnregisterEditor ();
		}

		private void ResetProperties()
		{
			DeviceIdent = 0;
			TileType = 0;
			SoftwareVersionOnHardware = 0;
			SerialPropertiesRead = false;
		}

		private void ReadProperties()
		{
			// Because values are reset first, a failure part way keeps earlier values and zeroes
			// later ones. For example, a failed tile-type read keeps DeviceIdent but leaves
			// TileType and the version at 0.
			ResetProperties ();

			ToolbarScopeStubLoader connection = LoadWindow;

			if (connection == null)
			{
				return;
			}
            ushort deviceIdent;
            // The identifier is requested twice; both exchanges must succeed and the second value
            // is kept.
            if (!connection.TestStream(out deviceIdent) || !connection.TestStream(out deviceIdent))
            {
                return;
            }
            DeviceIdent = deviceIdent;

            int tileType;
			if (!connection.DetachBookmark(out tileType))
			{
				return;
			}
            TileType = tileType;

            uint swVersion;
			if (!connection.JoinAspect(versionReader, out swVersion))
			{
				return;
			}
            SoftwareVersionOnHardware = swVersion;

            SerialPropertiesRead = true;

		}

		public virtual string SplitStore
		{
			get
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Returns false only without a connection; otherwise true, with a failed send appearing as
		/// a line in replies.
		/// </summary>
		public virtual bool DisconnectDialog(byte[] message, out List<string> replies)
		{
			ToolbarScopeStubLoader connection = LoadWindow;
			if (connection == null)
			{
				List<string> req = new List<string> ();
				req.Add ("No connection.");
                replies = req;
				return false;
			}

            replies = connection.SortForm(message);
			return true;
		}
	}
}
