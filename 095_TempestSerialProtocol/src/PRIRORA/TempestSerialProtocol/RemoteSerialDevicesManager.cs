/*
 * Base class for managers that hold a SerialPortsStore and leave port discovery to
 * RescanSerialPorts in derived classes. FinishInit starts that rescan once on a thread-pool task
 * and does not wait for it. Stop disconnects and drops every stored port.
 */
namespace PRIRORA.TempestSerialProtocol
{
using System;
using System.Diagnostics;
using System.Threading.Tasks;

using PRIRORA.SerialFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

public abstract class RemoteSerialDevicesManager
{
   private readonly SerialPortsStore _serialPortsStore;

   private static readonly SeverityTraceSource Tracer = new("RemoteSerialDevicesManager");

   public static string ToHexString(int n)
   {
      // Formats the number as uppercase hex with a 0x prefix, so 255 gives "0xFF".
      return $"0x{n:X}";
   }

   public abstract void RescanSerialPorts();

   public SerialPortsStore SerialPortsStore
   {
      get => _serialPortsStore;
   }

   protected RemoteSerialDevicesManager(SerialPortsStore serialPortsStore)
   {
      _serialPortsStore = serialPortsStore;
   }

   protected void FinishInit()
   {
      Task.Run(RunFinishInit);
   }

   public virtual void Stop()
   {
      SerialPortsStore.DropAllPorts();
   }

   public virtual bool RestartFpgaAtPort(SerialPort port, out string errorString)
   {
      var conn = port.Connection;
      if (conn is null)
      {
         errorString = "Connection on port is null";
         return false;
      }

      // Only sends the reload command and does not wait for a reply.
      var success = conn.SendReloadFpga(out errorString);
      if (!success)
      {
         return false;
      }

      return true;
   }

   private void RunFinishInit()
   {
      try
      {
         ThreadManager.AddAndSetDebugName("PRIRORA.TempestSerialProtocol.RemoteSerialDevicesManager.FinishInit");
         RescanSerialPorts();
      }
      catch (Exception ex)
      {
         ((TraceSource)Tracer).TraceEvent(TraceEventType.Error, 0, "FinishInit: Exception: {0}", ex);

         // The exception is traced, and it is rethrown only when the process is set to terminate
         // on unhandled exceptions. The debug name is cleared either way.
         if (ProcessUtil.UnhandledExceptionsTerminateProcess)
         {
            throw;
         }
      }
      finally
      {
         ThreadManager.ClearDebugName();
      }
   }
}
}
