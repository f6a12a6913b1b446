/*
 * Extends the platform power status manager for this surface. It passes a flag and a table giving
 * FusionRackMount one fan controller. It then subscribes to the good and bad events of each PSU
 * status function the base exposes. Each event posts a long-lived status-bar message naming the
 * PSU by letter and writes a matching trace.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PowerStatus;
using PRIRORA.TalbeVik;
using PRIRORA.StatusBarLib;

namespace ControlSurface
{
  public class StoreLoader : PowerStatusManager
  {
    private static readonly Dictionary<PhysicalModel, int> s_physicalModelToFanControllerCount = new Dictionary<PhysicalModel, int>
    {
      { PhysicalModel.FusionRackMount, 1 }
    };

    public StoreLoader() : base(true, s_physicalModelToFanControllerCount)
    {
      // The subscription happens once, in the constructor, so only PSU functions present in
      // PsuStatusAssignerFunctions at construction are covered.
      foreach (PsuStatusAssignerFunction psuStatusAssignerFunction in PsuStatusAssignerFunctions)
      {
        psuStatusAssignerFunction.OnPsuGood += RebuildPath;
        psuStatusAssignerFunction.OnPsuBad += DisconnectBitmap;
      }
    }

    private static void RebuildPath(object sender, EventArgs e)
    {
      PsuStatusAssignerFunction psuStatusAssignerFunction = sender as PsuStatusAssignerFunction;
      // Events from a sender that is not a PSU status function are ignored silently.
      if (psuStatusAssignerFunction == null)
      {
        return;
      }

      // The letter is 'A' plus the PSU index, so index 0 gives "PSU A Good." and index 1 gives
      // "PSU B Good.".
      string msg = "PSU " + ((char)('A' + psuStatusAssignerFunction.Index)) + " Good.";

      StatusBar.SendMessage(new MsgEventArgs(msg, MsgAssignerArgs.StatusMessageDuration.Long));
      PowerStatusManager.s_trace.TraceEvent(TraceEventType.Information, 0, msg);
    }

    private static void DisconnectBitmap(object sender, EventArgs e)
    {
      PsuStatusAssignerFunction psuStatusAssignerFunction = sender as PsuStatusAssignerFunction;
      if (psuStatusAssignerFunction == null)
      {
        return;
      }

      string msg = "PSU " + ((char)('A' + psuStatusAssignerFunction.Index)) + " Failure!";

      // A failure uses error-type status-bar args and an Error trace, whereas the good path uses
      // plain args and an Information trace.
      StatusBar.SendMessage(new ErrorMsgEventArgs(msg, MsgAssignerArgs.StatusMessageDuration.Long));
      PowerStatusManager.s_trace.TraceEvent(TraceEventType.Error, 0, msg);
    }
  }
}
