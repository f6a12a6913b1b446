/*
 * Finds the FTDI driver DLL in the system folder, lists attached FTDI devices, and provides a
 * lock-guarded base for a connection that owns a CommandInterpreter. GetDeviceInfoList is an
 * extension on FTDI that first reads the device count and then fills an array of that size. It
 * returns null rather than throwing when anything fails. ConnectionHandler keeps its interpreter
 * and description under lockObject. CloseConnection releases the interpreter and clears both
 * fields, and the finalizer calls it if an interpreter is still held.
 */
using System;
using System.Diagnostics;
using System.IO;
using FTD2XX_NET;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SyncCard
{
  internal static class CardSearch
  {
    public static string DriverPath
    {
      get
      {
        // The path is built as system folder, then separator, then "FTD2XX.DLL"; whether the file
        // exists is only checked by DriverInstalled.
        String path = Environment.GetFolderPath(Environment.SpecialFolder.System)
                      + Path.DirectorySeparatorChar
                      + "FTD2XX.DLL";
        PriroraAssert.Assert(path != null);
        return path;
      }
    }

    public static bool DriverInstalled
    {
      // True only when the DLL file is present; this says nothing about whether any device is
      // attached.
      get { return File.Exists(DriverPath); }
    }


    /// <summary>
    /// Returns null on a bad status, on zero devices, on a failed list call or on an exception,
    /// never an empty array, so callers must test for null.
    /// </summary>
    public static FTDI.FT_DEVICE_INFO_NODE[] GetDeviceInfoList(this FTDI ftdi, SeverityTraceSource traceInstance)
    {
      PriroraAssert.Assert(ftdi != null);
      PriroraAssert.Assert(traceInstance != null);

      try
      {
        // Determine the number of FTDI devices connected to the machine.
        uint ftdiDeviceCount = 0;
        FTDI.FT_STATUS ftStatus = ftdi.GetNumberOfDevices(ref ftdiDeviceCount);

        // Check status.
        if (ftStatus != FTDI.FT_STATUS.FT_OK)
        {
          traceInstance.TraceEvent(TraceEventType.Error, 0,
            "GetDeviceInfoList: Failed to get number of FTDI devices error: " + ftStatus);
          return null;
        }

        // Any devices connected ?
        if (ftdiDeviceCount == 0)
        {
          traceInstance.TraceEvent(TraceEventType.Warning, 0,
            "GetDeviceInfoList: number of FTDI devices is 0");
          return null;
        }

        // Sized from the count just read, so GetDeviceList fills one node per reported device.
        var devices = new FTDI.FT_DEVICE_INFO_NODE[ftdiDeviceCount];

        // Populate our device list
        ftStatus = ftdi.GetDeviceList(devices);

        // A failing status here returns null without a trace entry, unlike the earlier checks.
        return ftStatus == FTDI.FT_STATUS.FT_OK ? devices : null;
      }
      catch (Exception e)
      {
        traceInstance.TraceEvent(TraceEventType.Error, 0,
          "GetDeviceInfoList: Exception: " + e.Message);
        return null;
      }
    }
  }

  internal abstract class ConnectionHandler
  {
    /// <summary>
    /// Static, so every handler instance logs to the same source.
    /// </summary>
    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ConnectionHandler");

    /// <summary>
    /// Guards myInterpreter and myDescription in IsConnected, Show and CloseConnection, so a close
    /// cannot interleave with a read of those fields.
    /// </summary>
    protected readonly object lockObject = new object();
    protected string myDescription;

    protected bool myFirmwareUpdateRequired;

    protected CommandInterpreter myInterpreter;
    protected readonly string myNodeID;

    protected ConnectionHandler(string nodeId)
    {
      myNodeID = nodeId;
    }

    /// <summary>
    /// The finalizer closes the connection if it is still open.
    /// </summary>
    ~ConnectionHandler()
    {
      if (myInterpreter != null)
      {
        CloseConnection();
      }
    }

    public bool IsConnected
    {
      get
      {
        lock (lockObject)
        {
          // A null interpreter counts as disconnected; otherwise the interpreter's own open check
          // decides.
          return myInterpreter != null && myInterpreter.ConnectionOpen();
        }
      }
    }

    public virtual void Show(string margin)
    {
      lock (lockObject)
      {
        Console.WriteLine(String.Format("{0}FTDI Description: {1}", margin, myDescription ?? "No description. Not Connected?"));
        Console.WriteLine(String.Format("{0}Updating Firmware: {1}", margin, myFirmwareUpdateRequired));
        if (myInterpreter == null)
        {
          Console.WriteLine(String.Format("{0}Connection: Connection NULL.", margin));
          return;
        }

        Console.WriteLine(String.Format("{0}Connection:", margin));

        myInterpreter.Show(margin + "  ");
      }
    }

    /// <summary>
    /// After this, IsConnected is false and Show prints the "Connection NULL" line; a second call
    /// only logs an error and returns.
    /// </summary>
    internal void CloseConnection()
    {
      lock (lockObject)
      {
        if (myInterpreter == null)
        {
          traceSource.TraceEvent(TraceEventType.Error, 0, "CloseConnection: Asked to close already closed card.");
          return;
        }

        traceSource.TraceEvent(TraceEventType.Information, 0,
          "CloseConnection: Closing connection {0}",
          myInterpreter.Serial);

        myInterpreter.Close();
        myInterpreter = null;
        myDescription = null;
      }
    }

    internal string NodeId
    {
      get { return myNodeID; }
    }
  }
}
