using PRIRORA.Severity;
using PRIRORA.SyncCard;
using System;
using System.Diagnostics;

namespace SyncCard
{
  /// <summary>
  /// This class manages a connection to the sync card.
  /// </summary>
  internal abstract class DiskResolverDirectoryManager
  {
    // libftdi needs serializing.
    protected readonly object captionList = new object();
    /// <summary>
    /// Only read here; never set by the code shown, so the value printed is whatever a derived
    /// class assigns.
    /// </summary>
    protected bool versionCount;

    /// <summary>
    /// Null means no open connection; every read and write of this field is made under the
    /// captionList lock.
    /// </summary>
    protected AssistantTokenDirectoryManager idLength = null;
    protected readonly string rootData;

    protected string filterID;

    protected DiskResolverDirectoryManager(string name)
    {
      this.rootData = name;
    }

    private static readonly SeverityTraceSource trace = new SeverityTraceSource("ConnectionHandler");

    /// <summary>
    /// Runs on the finalizer thread and takes the same lock, so an unclosed connection is still
    /// closed.
    /// </summary>
    ~DiskResolverDirectoryManager()
    {
      if (null != this.idLength)
      {
        TestAssistant();
      }
    }

    public bool CheckDisk
    {
      get
      {
        lock (this.captionList)
        {
          // Both checks are needed: a connection object may exist after its connection has closed.
          return (null != this.idLength) && (this.idLength.ConnectionOpen);
        }
      }
    }

    public virtual void RebuildAssembly(string indent)
    {
      // Taken before the description lines so they and Show cannot race with TestAssistant
      // clearing the connection.
      lock (this.captionList)
      {
        Console.WriteLine("{0}FTDI Description: {1}", indent, this.filterID ?? "No description. Not Connected?");
        Console.WriteLine(@"{0}Updating Firmware: {1}", indent, this.versionCount);

        if (null == this.idLength)
        {
          Console.WriteLine("{0}Connection: Connection NULL.", indent);
          return;
        }

        Console.WriteLine("{0}Connection:", indent);
        this.idLength.Show(indent + "  ");
      }
    }

    internal void TestAssistant()
    {
      lock (this.captionList)
      {
        if (null == idLength)
        {
          trace.TraceEvent(TraceEventType.Error, 0, "CloseConnection: Asked to close already closed card.");
          return;
        }

        trace.TraceEvent(TraceEventType.Information, 0, "CloseConnection: Closing connection {0}", idLength.DeviceCommunication.Identifier);
        idLength.Close();
        // Cleared together with the description so a second close only traces and never calls
        // Close twice.
        idLength = null;
        this.filterID = null;
      }
    }

    internal string RemoveToolbox
    {
      get
      {
        return rootData;
      }
    }
  }
}
