/*
 * Drives one LED output of a ComponentQueuePaneSite from prepare and value events. It combines a
 * stored validity and base colour with each LED value to set the main symbol, the alternate view
 * and ReplacePage. RemoveProcess records validity and base colour and drops the last value;
 * EnablePlugin keeps the last LED value and renders it. Construction flags and two properties
 * decide whether the output is forced off (lockLength) and whether valid LED values are ignored
 * (childNode). The last value is rendered again when NavigateComponent is set and when the static
 * ConnectionTokenPaneSite.wrapperID event fires.
 */
using System;

using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace USBTiles {
  public class DatabaseListPaneSite : ConditionInvokerPaneSite {
    /// <summary>
    /// Constructor flags: sessionPosition turns on lockLength, idInstance turns on childNode, and
    /// childHandler is the empty set.
    /// </summary>
    [Flags]
    public enum ServerStreamPaneSite {
      childHandler = 0,
      sessionPosition = 1,
      idInstance = 2,
    }

    private ComponentQueuePaneSite messageDisposed;
    private ValueEventArgs versionDisposed;
    private LedColourType previousVariable;
    /// <summary>
    /// messageCount and firstLock keep the constructor flags so that the properties can restore
    /// lockLength and childNode from them.
    /// </summary>
    private readonly bool messageCount;
    private readonly bool firstLock;
    private bool childNode;
    private bool lockLength;
    private bool generatorPosition;
    private bool rootSyncObject;
    private OutputValidity wrapper = OutputValidity.Invalid;

    public DatabaseListPaneSite(ComponentQueuePaneSite childHandler, ServerStreamPaneSite sessionPosition = ServerStreamPaneSite.childHandler) {
      messageCount = lockLength = sessionPosition.HasFlag(ServerStreamPaneSite.sessionPosition);
      firstLock = childNode = sessionPosition.HasFlag(ServerStreamPaneSite.idInstance);
      messageDisposed = childHandler;
      childHandler.AssignerOutputHandler = this;
      ConnectionTokenPaneSite.wrapperID += CheckDirectory;
    }

    public bool NavigateComponent {
      get {
        return rootSyncObject;
      }
      set {
        rootSyncObject = value;
        // Clearing this falls back to the constructor flag, and it also overrides whatever
        // SelectNetwork last set, because both setters write lockLength.
        lockLength = value || messageCount;
        if (versionDisposed != null) {
          EnablePlugin(versionDisposed); // Force an update.
        }
      }
    }

    public bool SelectNetwork {
      get {
        return generatorPosition;
      }
      set {
        generatorPosition = value;
        // Unlike NavigateComponent, this setter does not render the last value again, so the
        // change shows only on the next event.
        if (value) {
          lockLength = true;
          childNode = false;
        }
        else {
          lockLength = messageCount;
          childNode = firstLock;
        }
      }
    }

    private void CheckDirectory(object childHandler, EventArgs sessionPosition) {
      if (versionDisposed != null) {
        EnablePlugin(versionDisposed);
      }
    }

    void ConditionInvokerPaneSite.ClearDrive(PrepareEventArgs childHandler) {
      RemoveProcess(childHandler);
    }

    public void RemoveProcess(PrepareEventArgs childHandler) {
      if (childHandler == null) {
        return;
      }
      ComponentQueuePaneSite flagLed = messageDisposed;
      wrapper = childHandler.OutputValid;
      previousVariable = childHandler.BaseColour;
      if (wrapper != OutputValidity.Valid || lockLength) {
        flagLed.ReplacePage = 0;
        flagLed.GenerateSymbol = ConditionTablePaneSite.DetachMenu(LedColourType.Off);
      }
      // With the last value dropped, NavigateComponent and the static event have nothing to render
      // again until EnablePlugin runs.
      versionDisposed = null;
    }

    void ConditionInvokerPaneSite.UnregisterDrive(ValueEventArgs childHandler) {
      EnablePlugin(childHandler);
    }

    public void EnablePlugin(ValueEventArgs childHandler) {
      LedValueEventArgs ledValueEventArgs = childHandler as LedValueEventArgs;

      if (ledValueEventArgs == null) {
        return;
      }
      // Stored before the checks, so a value skipped while childNode is set is still rendered
      // again later.
      versionDisposed = childHandler;
      ComponentQueuePaneSite flagLed = messageDisposed;
      if ((wrapper == OutputValidity.Valid) && (ledValueEventArgs.LedStatus != LedStatus.NotAssigned)) {
        // With childNode set, a valid assigned value leaves the output as it was.
        if (!childNode) {
          // Example: main and base both Off give UnusedHint; any other pair goes through
          // GetDisplayColour.
          LedColourType colour = (ledValueEventArgs.MainColour == LedColourType.Off) && (previousVariable == LedColourType.Off) ? LedColourType.UnusedHint :
            LedColour.GetDisplayColour(ledValueEventArgs.MainColour, previousVariable);
          flagLed.GenerateSymbol = ConditionTablePaneSite.DetachMenu(colour);
          if ((ledValueEventArgs.AltColour == LedColourType.Off) && !lockLength) {
            flagLed.ConnectView = ConnectionTokenPaneSite.lineEnabled;
          }
          else {
            flagLed.ConnectView = ConditionTablePaneSite.DetachMenu(ledValueEventArgs.AltColour);
          }
          flagLed.BatchBuildRegistry(ledValueEventArgs.LedStatus);
        }
      }
      else if ((wrapper != OutputValidity.Valid) || lockLength) {
        flagLed.ReplacePage = 0;
        flagLed.GenerateSymbol = ConditionTablePaneSite.DetachMenu(LedColourType.Off);
      }
      else {
        flagLed.GenerateSymbol = ConnectionTokenPaneSite.lineEnabled;
        flagLed.ReplacePage = 1;
      }
    }
  }
}
