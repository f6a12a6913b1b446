/*
 * Pairs a DeviceProxy with a Connection of its own, copied from the proxy at construction. Connect
 * and Disconnect change only this port's Connection, not the proxy's. Disconnect logs and swallows
 * any exception from Close and clears the reference anyway.
 */
namespace PRIRORA.TempestSerialProtocol
{
using System;

using PRIRORA.SerialFramework;

public class SerialPort
{
   private readonly DeviceProxy _deviceProxy;
   private Connection _connection;

   public SerialPort(DeviceProxy deviceProxy)
   {
      _deviceProxy = deviceProxy;
      Connection = DeviceProxy.Connection;
   }

   public Connection Connection
   {
      get => _connection;
      private set => _connection = value;
   }

   public DeviceProxy DeviceProxy
   {
      get => _deviceProxy;
   }

   public void Connect(Connection connection)
   {
      Connection = connection;
   }

   public void Disconnect()
   {
      try
      {
         Connection.Close();
      }
      catch (Exception)
      {
         Console.WriteLine("Disconnect can't close connection");
      }

      Connection = null;
   }

   public override string ToString()
   {
      return DeviceProxy.ToString();
   }
}
}
