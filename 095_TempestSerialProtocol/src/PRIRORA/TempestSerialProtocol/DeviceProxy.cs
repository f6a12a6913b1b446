/*
 * Wraps one Connection and caches the device ident, tile type and software version read from it.
 * Assigning a different Connection resets the cache and queries the device in a fixed order:
 * ident, then tile type, then version. It stops at the first query that fails, and
 * SerialPropertiesRead becomes true only when all three succeed. The constructor assigns the
 * connection before sending INIT_TILE, so the properties are read before the tile is initialised.
 */
namespace PRIRORA.TempestSerialProtocol
{
using System.Collections.Generic;

using PRIRORA.SerialFramework;

public class DeviceProxy
{
   private readonly IExtractsSoftwareVersion _softwareVersionExtractor;
   private Connection _connection;
   private ushort _deviceIdent;
   private int _tileType;
   private uint _softwareVersionOnHardware;
   private bool _serialPropertiesRead;

   public DeviceProxy(Connection connection, IExtractsSoftwareVersion softwareVersionExtractor)
   {
      _softwareVersionExtractor = softwareVersionExtractor;
      // Because _connection starts null, a non-null connection here triggers
      // HandleConnectionChanged. That virtual call runs before any derived constructor body.
      Connection = connection;
      InitDevice();
   }

   /// <summary>
   /// Returns null, with errorString set, if the open or the flush fails. If the flush fails, the
   /// connection it opened is closed.
   /// </summary>
   public static Connection OpenAndInitConnection(string deviceId, CommsDriver commsDriver, out string errorString)
   {
      var connection = new Connection(deviceId, commsDriver);
      if (!connection.Open())
      {
         errorString = "Device ID " + deviceId + " unable to open connection";
         return null;
      }

      if (!connection.Flush())
      {
         errorString = "Device ID " + deviceId + " unable to flush connection";
         connection.Close();
         return null;
      }

      errorString = string.Empty;
      return connection;
   }

   public Connection Connection
   {
      get => _connection;

      set
      {
         // Assigning the same instance again does not re-read the properties.
         if (ReferenceEquals(_connection, value))
         {
            return;
         }

         _connection = value;
         HandleConnectionChanged();
      }
   }

   protected virtual void HandleConnectionChanged()
   {
      ReadSerialProperties();
   }

   /// <summary>
   /// Both values must be nonzero, and a failed read leaves them at 0.
   /// </summary>
   public virtual bool HasDevice => DeviceIdent != 0 && TileType != 0;

   public virtual string DeviceId => string.Empty;

   public ushort DeviceIdent
   {
      get => _deviceIdent;
      private set
      {
         _deviceIdent = value;
      }
   }

   public int TileType
   {
      get => _tileType;
      private set
      {
         _tileType = value;
      }
   }

   public uint SoftwareVersionOnHardware
   {
      get => _softwareVersionOnHardware;
      private set
      {
         _softwareVersionOnHardware = value;
      }
   }

   public bool SerialPropertiesRead
   {
      get => _serialPropertiesRead;
      private set
      {
         _serialPropertiesRead = value;
      }
   }

   public bool InitDevice()
   {
      var connection = Connection;
      // Returns false when there is no connection or no INIT_TILE reply arrives.
      var ret = connection?.InitTile() ?? false;
      return ret;
   }

   private void ResetSerialProperties()
   {
      DeviceIdent = 0;
      TileType = 0;
      SoftwareVersionOnHardware = 0;
      SerialPropertiesRead = false;
   }

   private void ReadSerialProperties()
   {
      // Resetting first means a partial failure keeps the earlier values and leaves the later ones
      // at 0. For example, a failed GetTileId keeps DeviceIdent, leaves TileType at 0, and
      // HasDevice is then false.
      ResetSerialProperties();

      if (Connection is null)
      {
         return;
      }

      ushort deviceIdent;
      if (!(Connection.GetIsTile(out deviceIdent) && Connection.GetIsTile(out deviceIdent)))
      {
         return;
      }

      DeviceIdent = deviceIdent;

      int tileType;
      if (!Connection.GetTileId(out tileType))
      {
         return;
      }

      TileType = tileType;

      uint softwareVersionOnHardware;
      if (!Connection.GetSoftwareVersion(_softwareVersionExtractor, out softwareVersionOnHardware))
      {
         return;
      }

      SoftwareVersionOnHardware = softwareVersionOnHardware;

      SerialPropertiesRead = true;
   }

   public virtual string DeviceSummary => string.Empty;

   public virtual bool SendDiagnosticData(byte[] data, out List<string> statusStrings)
   {
      var connection = Connection;
      if (connection is null)
      {
         statusStrings = new List<string> { "No connection." };
         return false;
      }

      // Returns true whenever a connection exists, and the outcome of the send shows only in
      // statusStrings.
      statusStrings = connection.SendAndConfirmRawData(data, Commands.DefaultTimeoutSeconds * 3);
      return true;
   }
}
}
