/*
 * Shows a status-bar warning when a primary Blacklight device reports a lost connection, naming
 * the port by its configured mode. UncheckStream reads the current system model, then subscribes
 * to model changes, to a one-time notice that port mode functions are built, and to device status
 * pushes. Once the functions are built, one assigner control per port records that port's
 * displayed mode in a dictionary. The status handler reads that dictionary and the model under one
 * shared lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
  static class SymbolDesignerEditorSerializer
  {
    private static Model _systemModel;
    /// <summary>
    /// One entry per port from AllRegulars of EightPorts. Each entry is Undefined until the port's
    /// mode control reports a value; the status handler indexes it by port number.
    /// </summary>
    private static readonly Dictionary<int, BlacklightPortMode> _configuredBlacklightInstances =
      AssignerRegularityHelper.AllRegulars(AssignerRegularity.EightPorts).ToDictionary(x => x, x => BlacklightPortMode.Undefined);

    private static readonly object _syncRoot = new object();

    public static void UncheckStream()
    {
      lock (_syncRoot)
      {
        _systemModel = Singleton<SystemModel>.Instance.CurrentModel;
      }
      Singleton<SystemModel>.Instance.ModelChanged += OnModelChanged;
      BlacklightPortFunctionsBuilder.BlacklightPortModeFunctionsBuilt += OnBlacklightPortModeFunctionsBuilt;
      AudioEngine.Instance.BlacklightStatusPushHandler.BlacklightDeviceStatusChanged += OnBlacklightDeviceStatusChanged;
    }

    private static void OnModelChanged(object sender, EventArgs e)
    {
      lock (_syncRoot)
      {
        _systemModel = Singleton<SystemModel>.Instance.CurrentModel;
      }
    }

    private static void OnBlacklightPortModeFunctionsBuilt(object sender, EventArgs e)
    {
      // Unsubscribes first, so the controls are created only once even if the event fires again.
      BlacklightPortFunctionsBuilder.BlacklightPortModeFunctionsBuilt -= OnBlacklightPortModeFunctionsBuilt;
      foreach (var blacklightPort in AssignerRegularityHelper.AllRegulars(AssignerRegularity.EightPorts))
      {
        // A copy of the loop variable is captured by the lambda, so each handler records its own
        // port.
        var port = blacklightPort;
        var control = new AutoEventAssignerControl("ConfiguredBlacklightPortMode", AssignerRegularity.EightPorts, port, 0);
        control.DisplayChanged += (invoker, x) => OnPortModeDisplayChanged(x, port);
        Assigner.TheAssigner.AssignById(control.Id, AssignerControlLocation.Local,
          new FunctionId("ConfiguredBlacklightPortMode", AssignerRegularity.EightPorts, port, 0), AssignerFunctionLocation.Local);
      }
    }

    // ReSharper disable once SuggestBaseTypeForParameter
    private static void OnPortModeDisplayChanged(ValueEventArgs e, int port)
    {
      // Values that are not a BlacklightPortMode enum are ignored.
      var edArgs = e as EnumValueEventArgs<BlacklightPortMode>;
      if (edArgs == null)
        return;

      lock (_syncRoot)
      {
        _configuredBlacklightInstances[port] = edArgs.EnumValue;
      }
    }

    private static void OnBlacklightDeviceStatusChanged(object sender, BlacklightDeviceStatusEventArgs e)
    {
      if (e?.BlacklightDeviceStatus == null)
        return;

      var blacklightDeviceStatus = e.BlacklightDeviceStatus;

      // Ignore mirror status updates
      if (blacklightDeviceStatus.DeviceType != BlacklightDeviceType.Primary)
        return;

      // The status index is zero-based while messages number ports from one, so index 0 becomes
      // port 1.
      var portNumber = blacklightDeviceStatus.BlacklightPortIndex + 1;

      string prefix;
      lock (_syncRoot)
      {
        // While the model is Unknown, no message is sent.
        if (_systemModel == Model.Unknown)
          return;

        // Only providing disconnection status for Blacklight.
        // Radeus output port status is currently not solicited.

        // Deal only with single port configured devices unless the system is in single port, active dual redundancy mode like Orion 2, Model 3, or Model 12.
        // If the system is in single port, dual redundancy mode don't enunciate the disconnect for the mirrored core port (port 2).
        if (portNumber > 1 && _systemModel != Model.Model2 && _systemModel != Model.Model3 && _systemModel != Model.Model12)
          return;

        // Reached for port 1 in any known model, and for higher ports only in Model2, Model3 or
        // Model12. An XLR mode gives the X-Light prefix; anything else, including Undefined, gives
        // BLII.
        prefix = _configuredBlacklightInstances[portNumber] == BlacklightPortMode.XLR ? "X-Light" : "BLII";
      }

      StatusBar.SendMessage(new WarningMsgEventArgs(
        $"{prefix} Port {portNumber} {blacklightDeviceStatus.DspCoreRedundancyRank} connection lost.", 
        MsgAssignerArgs.StatusMessageDuration.Medium));
    }
  }
}
