/*
 * Keeps a provider's metered components bound to meter slots. The constructor sizes a slot range
 * from the component count and subscribes to two events. When the provider's components change, or
 * the range's numbers change, the current numbers are pushed in order to the components' meter
 * slot parameters. Both subscriptions are removed when the server drops this client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
  internal class ActivityDesignerDatabaseEditor : MeteringClient
  {
    private readonly IProvidesMeteredComponents outputID;
    private readonly SlotRange firstLog;

    public ActivityDesignerDatabaseEditor(IProvidesMeteredComponents outputID, DeviceId firstLog, DanteChannelRanges timerHandle)
      : base(firstLog, timerHandle)
    {
      this.outputID = outputID;
      this.outputID.MeteredComponentsUpdated += this.SortStream;
      int e = this.outputID.MeteredComponents.Count();
      // The count includes components whose MeterSlotParameter is null, so the range can hold more
      // numbers than there are parameters to receive them.
      this.firstLog = new SlotRange((uint) e);
      this.firstLog.NumbersChanged += this.JoinCondition;
    }

    public override SlotRange SlotRange
    {
      get { return this.firstLog; }
    }

    protected override void HandleDroppedFromServer()
    {
      base.HandleDroppedFromServer();
      this.firstLog.NumbersChanged -= this.JoinCondition;
      this.outputID.MeteredComponentsUpdated -= this.SortStream;
    }

    /// <summary>
    /// Zip pairs numbers and non-null parameters by position and stops at the shorter list, so
    /// three numbers and two parameters give two RequestSet calls.
    /// </summary>
    private void BatchBuildMemory(IEnumerable<int> outputID)
    {
      foreach (var value in outputID.Zip(this.outputID.MeteredComponents.Select(x => x.MeterSlotParameter).WhereNotNull(), (numberDrive, parameter) => new { signalLevelParameter = parameter, slotNumber = numberDrive }))
      {
        value.signalLevelParameter.RequestSet(value.slotNumber);
      }
    }

    private void JoinCondition(object outputID, EventArgs firstLog)
    {
        this.BatchBuildMemory(this.firstLog.Numbers);
    }

    private void SortStream(object outputID, EventArgs firstLog)
    {
        this.BatchBuildMemory(this.firstLog.Numbers);
    }
  }
}
