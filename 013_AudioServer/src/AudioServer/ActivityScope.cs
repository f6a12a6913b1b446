using PRIRORA.AudioEngine.Metering;
using PRIRORA.AudioServer.Common.AudioRouting;
using PRIRORA.DisplayUtils;
using PRIRORA.Options.Key;
using PRIRORA.OscControl;
using PRIRORA.AudioServer.Common.StatusCues;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.RoutingEngine.AudioRouting;
using PRIRORA.RoutingEngine.DspInfo;
using PRIRORA.RoutingEngine.InternalRouting.Cells;
using PRIRORA.RoutingEngine.Parameters;
using PRIRORA.RoutingEngine.Source;
using PRIRORA.AssignerLib.ModalDialog;
using PRIRORA.SystemHealthMonitor.Events;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.Project;
using Utils.Xml;

namespace AudioServer
{
  /// <summary>
  /// Applies an LED colour to whatever the implementer drives.
  /// </summary>
  internal interface ActivityScope
  {
    /// <summary>
    /// The colour is the only input.
    /// </summary>
    void PrintDevice(LedColourType activeSession);
  }
}
