/*
 * Keeps the mapping of DAW ports to DAWs and derives per-DAW data from it: console channel display
 * numbers, each DAW's first port, and each port's DAW type. The constructor registers one
 * assignment function per port and a FirstPort and DawType function per DAW, then fills in display
 * numbers. When a port's assignment changes, SavePane recomputes display numbers and first ports,
 * clears and then re-sets that port's DAW type on the manager, and raises events. The events come
 * in this order: deassigned, assignment changed, then one first-port event for each DAW whose
 * first port moved. Lookups such as ConnectConfig and FindRegistry read the cached dictionaries
 * under their own locks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DawControl;
using PRIRORA.DawControl.Assigner;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
  internal class ActionSet
    : ProcessingBlock
  {
    static readonly SeverityTraceSource trace = new SeverityTraceSource("DawControlConfigBlock");

    public static readonly FunctionId reasonCollection = new FunctionId("MasterDaw", AssignerRegularity.Global);

    /// <summary>
    /// Per-port assignment function keyed by port; its CurrentIntValue is the DAW number, which
    /// counts as a real assignment only when PageTree.DeleteConfig accepts it.
    /// </summary>
    readonly Dictionary<int, PageTree> portDawAssignments = new Dictionary<int, PageTree>();
    /// <summary>
    /// Per-DAW type selector, read by UpdatePortDawType to choose the type a port gets.
    /// </summary>
    readonly Dictionary<int, DirectoryDesigner> dawTypes = new Dictionary<int, DirectoryDesigner>();
    /// <summary>
    /// Per-DAW read-only function that receives a new first port from UpdateDawFirstPorts only when
    /// that port changes.
    /// </summary>
    readonly Dictionary<int, ReadonlyNullableIntAssignerFunction> firstPortFunctions = new Dictionary<int, ReadonlyNullableIntAssignerFunction>();
    readonly DawControlManager dawControlManager;
    /// <summary>
    /// Holds one display number per ConsolePerDawChan regular; written by UpdateDisplayNumbers and
    /// read by ConnectConfig.
    /// </summary>
    readonly NetworkSerializer displayNumbers;
    /// <summary>
    /// First display number of each DAW's channels, or null when the DAW has no ports; read and
    /// written only under firstDisplayNumbersLock.
    /// </summary>
    readonly Dictionary<int, int?> firstDisplayNumbers = new Dictionary<int, int?>();
    /// <summary>
    /// Cached first assigned port per DAW; it starts null for every DAW and is refreshed only by
    /// UpdateDawFirstPorts, under dawFirstPortsLock.
    /// </summary>
    readonly Dictionary<int, int?> dawFirstPorts = new Dictionary<int, int?>();
    readonly object firstDisplayNumbersLock = new object();
    readonly object dawFirstPortsLock = new object();

    public ActionSet(DawControlManager manager)
      : base(AssignerRegularity.Global, 0, AutoSection.DawControlSetupMeter, ColourConstants.DawControlSetupColour, true, false)
    {
      dawControlManager = manager;
      displayNumbers = FunctionDictionary.ShowNetwork.AttachWindow(AssignerRegularity.ConsolePerDawChan);

      StoreFunction(new VectorSet(reasonCollection));

      foreach (int port in AssignerRegularityHelper.AllRegulars(AssignerRegularity.DawPort))
      {
        PageTree portDawAssignment = new PageTree("PortDawAssignment", AssignerRegularity.DawPort, port, 0, port, this);
        StoreFunction(portDawAssignment);
        portDawAssignments[port] = portDawAssignment;
      }

      foreach (int daw in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Daw))
      {
        lock (firstDisplayNumbersLock)
        {
          // Every DAW gets an entry up front, so the indexer reads in FindRegistry and
          // UpdateDawFirstPorts never miss a key.
          firstDisplayNumbers[daw] = null;
        }

        lock (dawFirstPortsLock)
        {
          dawFirstPorts[daw] = null;
        }

        ReadonlyNullableIntAssignerFunction firstPort =
          new ReadonlyNullableIntAssignerFunction("FirstPort", AssignerRegularity.Daw, daw, 0, null);
        base.StoreAssignerFunction(firstPort);
        firstPortFunctions[daw] = firstPort;

        DirectoryDesigner dawType = new DirectoryDesigner("DawType", AssignerRegularity.Daw, daw, 0, daw, this);
        StoreFunction(dawType);
        dawTypes[daw] = dawType;
        new EnumToSwitch<DawType>("DawType", AssignerRegularity.Daw, daw, 0, "DawTypeHui", new[] {"HUI", "DAW Control HUI"}, DawType.Hui, AssignerFunctionLocation.HeaderBody, ColourConstants.DawControlHuiColour);
        new EnumToSwitch<DawType>("DawType", AssignerRegularity.Daw, daw, 0, "DawTypeMcu", new[] {"MCU", "DAW Control MCU"}, DawType.Mcu, AssignerFunctionLocation.HeaderBody, ColourConstants.DawControlMcuColour);
      }

      // Fills in display numbers from the assignments as they stand at construction, so
      // ConnectConfig can answer before any SavePane call.
      UpdateDisplayNumbers();
    }

    public event EventHandler fontHeader;

    void RaisePortDawDeassigned(int port)
    {
	    fontHeader?.Invoke( this, new DawPortEventArgs( port ) );
    }

    public event EventHandler nextData;

    void RaisePortDawAssignmentChanged(int port)
    {
	    nextData?.Invoke( this, new DawPortEventArgs( port ) );
    }

    public event EventHandler lastMessage;

    void RaiseDawFirstPortChanged(int daw)
    {
	    lastMessage?.Invoke( this, new DawNumEventArgs( daw ) );
    }

    /// <summary>
    /// Sets the port to None and raises the deassigned event before setting the new type, so
    /// listeners such as QueueOptions tear down the old setup first. The new type comes from the
    /// assigned DAW's DawType switch; it stays None when the port's value fails
    /// PageTree.DeleteConfig.
    /// </summary>
    void UpdatePortDawType(int port)
    {
	    dawControlManager.SetPortDawType( port, DawType.None );

	    RaisePortDawDeassigned( port );

	    int daw = portDawAssignments[ port ].CurrentIntValue;
	    DawType dawType = PageTree.DeleteConfig( daw ) ? dawTypes[ daw ].CurrentEnumValue.EnumValue : DawType.None;
	    dawControlManager.SetPortDawType( port, dawType );
    }

    /// <summary>
    /// Handles a change to one port's assignment. Display numbers and first ports are recomputed
    /// before any event is raised, so handlers that call ConnectConfig, EnableSymbol or
    /// FindRegistry already see the new state.
    /// </summary>
    public void SavePane(int port)
    {
      PriroraAssert.Assert(port >= AssignerRegularityHelper.Min(AssignerRegularity.DawPort) && port <= AssignerRegularityHelper.Max(AssignerRegularity.DawPort));

      UpdateDisplayNumbers();

      IReadOnlyList<int> changedDaws = UpdateDawFirstPorts();

      UpdatePortDawType(port);
      RaisePortDawAssignmentChanged(port);

      foreach (int daw in changedDaws)
      {
        RaiseDawFirstPortChanged(daw);
      }
    }

    /// <summary>
    /// Re-applies the DAW type to every port whose raw assignment equals this DAW; each such port
    /// briefly goes to None and raises a deassigned event.
    /// </summary>
    public void BatchBuildPackage(int daw)
    {
      PriroraAssert.Assert(daw >= AssignerRegularityHelper.Min(AssignerRegularity.Daw) && daw <= AssignerRegularityHelper.Max(AssignerRegularity.Daw));

      foreach (int port in AssignerRegularityHelper.AllRegulars(AssignerRegularity.DawPort))
      {
        if (portDawAssignments[port].CurrentIntValue == daw)
        {
          UpdatePortDawType(port);
        }
      }
    }

    /// <summary>
    /// Maps a console channel regular to its DAW and its 1-based channel within that DAW: dawChan =
    /// display number - DAW's first display number + 1, so display number 20 with a first number of
    /// 17 gives channel 4. On failure it returns false, with daw set to 0 or to the port's DAW, and
    /// dawChan left at 1.
    /// </summary>
    public bool ConnectConfig(int consolePerDawChanRegular, out int daw, out int dawChan)
    {
      PriroraAssert.Assert(consolePerDawChanRegular >= AssignerRegularityHelper.Min(AssignerRegularity.ConsolePerDawChan) && consolePerDawChanRegular <= AssignerRegularityHelper.Max(AssignerRegularity.ConsolePerDawChan));

      bool found = false;
      dawChan = 1;
      int port = DawPortChanMapping.GetPortNum(AssignerRegularity.ConsolePerDawChan, consolePerDawChanRegular);
      if (EnableSymbol(port, out daw))
      {
        IList<int> numbers = displayNumbers.ResolveOutline;
        if (consolePerDawChanRegular >= 0 && consolePerDawChanRegular < numbers.Count)
        {
          int displayNumber = numbers[consolePerDawChanRegular];
          // A value of -1 marks a channel that has no display number.
          if (displayNumber != -1)
          {
            lock (firstDisplayNumbersLock)
            {
              if (firstDisplayNumbers.TryGetValue(daw, out int? firstDisplayNumber) && firstDisplayNumber.HasValue)
              {
                dawChan = displayNumber - firstDisplayNumber.Value + 1;
                found = true;
              }
              else
              {
                trace.TraceEvent(TraceEventType.Error, 0, "GetChanAssignedDawNumAndDawChan: Failed to find first display number for DAW {0}.", daw);
              }
            }
          }
          else
          {
            trace.TraceEvent(TraceEventType.Error, 0, "GetChanAssignedDawNumAndDawChan: failed to find display number for regular {0}.", consolePerDawChanRegular);
          }
        }
        else
        {
          trace.TraceEvent(TraceEventType.Error, 0, "GetChanAssignedDawNumAndDawChan: invalid consolePerDawChanRegular {0}.", consolePerDawChanRegular);
        }
      }

      return found;
    }

    /// <summary>
    /// Returns true with the DAW when the port's assignment value passes PageTree.DeleteConfig;
    /// otherwise it returns false with daw set to 0. A port missing from the dictionary is also
    /// traced as an error.
    /// </summary>
    public bool EnableSymbol(int port, out int daw)
    {
      PriroraAssert.Assert(port >= AssignerRegularityHelper.Min(AssignerRegularity.DawPort) && port <= AssignerRegularityHelper.Max(AssignerRegularity.DawPort));

      daw = 0;
      bool assigned = false;
      if (portDawAssignments.TryGetValue(port, out PageTree assignment))
      {
        int assignedDaw = assignment.CurrentIntValue;
        if (PageTree.DeleteConfig(assignedDaw))
        {
          daw = assignedDaw;
          assigned = true;
        }
      }
      else
      {
        trace.TraceEvent(TraceEventType.Error, 0, "GetPortDawNumber: Failed to find DAW assignment function for port {0}.", port);
      }

      return assigned;
    }

    /// <summary>
    /// Lists ports whose raw assignment value equals daw, without the DeleteConfig check and
    /// without taking a lock.
    /// </summary>
    public IReadOnlyList<int> GenerateView(int daw)
    {
	    List<int> ports = new List<int>();
	    foreach ( KeyValuePair<int, PageTree> entry in portDawAssignments ) {
		    int port = entry.Key;
		    if ( entry.Value.CurrentIntValue == daw ) {
			    ports.Add( port );
		    }
	    }

	    return ports;
    }

    /// <summary>
    /// Returns the cached first port for a DAW, or null when it has none. An out-of-range DAW also
    /// returns null and is traced as an error.
    /// </summary>
    public int? FindRegistry(int daw)
    {
      int? firstPort = null;
      if (daw >= AssignerRegularityHelper.Min(AssignerRegularity.Daw) && daw <= AssignerRegularityHelper.Max(AssignerRegularity.Daw))
      {
        lock (dawFirstPortsLock)
        {
          firstPort = dawFirstPorts[daw];
        }
      }
      else
      {
        trace.TraceEvent(TraceEventType.Error, 0, "GetDawFirstPort called with invalid DAW {0}.", daw);
      }

      return firstPort;
    }

    /// <summary>
    /// Numbers console channels consecutively from 1: DAW by DAW in AllRegulars order, and within a
    /// DAW port by port in dictionary order, with regularsPerPort numbers per port. Example with 8
    /// per port, DAW 1 on ports 2 and 3 and DAW 2 on port 1: ports 2, 3 and 1 get 1..8, 9..16 and
    /// 17..24, with first numbers 1 and 17. Ports matching no DAW keep the values in the fetched
    /// list.
    /// </summary>
    void UpdateDisplayNumbers()
    {
      List<int> numbers = displayNumbers.DetachDirectory();

      int nextNumber = 1;
      int regularsPerPort = DawPortChanMapping.GetRegularsPerPort(AssignerRegularity.ConsolePerDawChan);
      foreach (int daw in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Daw))
      {
        int? firstNumber = null;
        foreach (KeyValuePair<int, PageTree> entry in portDawAssignments)
        {
          if (entry.Value.CurrentIntValue == daw)
          {
            if (!firstNumber.HasValue)
            {
              firstNumber = nextNumber;
            }

            int port = entry.Key;
            int firstRegular = DawPortChanMapping.GetRegular(AssignerRegularity.ConsolePerDawChan, port, 0);
            for (int portChan = 0; portChan < regularsPerPort; portChan++)
            {
              numbers[firstRegular + portChan] = nextNumber++;
            }
          }
        }

        lock (firstDisplayNumbersLock)
        {
          firstDisplayNumbers[daw] = firstNumber;
        }
      }

      // Writes the whole list back in one call after every DAW has been numbered.
      displayNumbers.EditTextFile(numbers);
    }

    /// <summary>
    /// For each DAW, finds the first validly assigned port in AllRegulars order and compares it
    /// with the cache. Both the value and HasValue are compared, so null and port 0 count as
    /// different. Only changed DAWs are stored, pushed to their FirstPort function and returned, so
    /// SavePane raises events for those DAWs alone.
    /// </summary>
    IReadOnlyList<int> UpdateDawFirstPorts()
    {
      Dictionary<int, int?> firstPorts = new Dictionary<int, int?>();
      List<int> changedDaws = new List<int>();
      foreach (int daw in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Daw))
      {
        firstPorts[daw] = null;
      }

      foreach (int port in AssignerRegularityHelper.AllRegulars(AssignerRegularity.DawPort))
      {
        int assignedDaw;
        if (EnableSymbol(port, out assignedDaw))
        {
          int? current = firstPorts[assignedDaw];
          if (!current.HasValue)
          {
            firstPorts[assignedDaw] = port;
          }
        }
      }

      foreach (int daw in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Daw))
      {
        bool changed = false;
        lock (dawFirstPortsLock)
        {
          int? oldFirstPort = dawFirstPorts[daw];
          int? newFirstPort = firstPorts[daw];
          if (oldFirstPort.GetValueOrDefault() != newFirstPort.GetValueOrDefault() || oldFirstPort.HasValue != newFirstPort.HasValue)
          {
            changed = true;
            dawFirstPorts[daw] = firstPorts[daw];
          }
        }

        if (changed)
        {
          // Sent outside the lock, using the newly computed value.
          firstPortFunctions[daw].SendValue(firstPorts[daw]);
          changedDaws.Add(daw);
        }
      }

      return changedDaws;
    }
  }
}
