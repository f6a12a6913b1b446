/*
 * Meters a Dante device by giving each of its metered components a meter slot number. The slot
 * range is sized from the component count at construction. Whenever the range's numbers change, or
 * the provider reports that its components changed, the current numbers are sent again, in order,
 * to the components' meter slot parameters. When the server drops the client, both subscriptions
 * are removed.
 */
using System.Collections.Generic;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;
using System;
using PRIRORA.UtilsLib;
using System.Linq;
using SolteRen;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.TempestDante.IODevice {
  internal class DanteDeviceMeteringClient : MeteringClient {
    private readonly IProvidesMeteredComponents meteredComponentsProvider;
    private readonly SlotRange slotRange;
    public DanteDeviceMeteringClient(IProvidesMeteredComponents meteredComponentsProvider, DeviceId deviceId, DanteChannelRanges channelRanges)
      : base(deviceId, channelRanges) {
      this.meteredComponentsProvider = meteredComponentsProvider;
      this.meteredComponentsProvider.MeteredComponentsUpdated += HandleMeteredComponentsUpdated;
      int count = this.meteredComponentsProvider.MeteredComponents.Count();
      // The count is read once here; later component updates resend the slot numbers but do not
      // resize the range.
      this.slotRange = new SlotRange((uint)count);
      this.slotRange.NumbersChanged += HandleSlotNumbersChanged;
    }

    public override SlotRange SlotRange { get { return slotRange; } }

    protected override void HandleDroppedFromServer() {
      base.HandleDroppedFromServer();

      slotRange.NumbersChanged -= HandleSlotNumbersChanged;
      meteredComponentsProvider.MeteredComponentsUpdated -= HandleMeteredComponentsUpdated;
    }
    /// <summary>
    /// Components without a meter slot parameter are skipped before pairing, and Zip stops at the
    /// shorter sequence. With three components, one of them lacking the parameter, and four slot
    /// numbers, two set requests are sent, with the first two numbers.
    /// </summary>
    private void RequestMeterSlots(IEnumerable<int> slotNumbers) {
      var slotAssignments = this.meteredComponentsProvider.MeteredComponents
        .Select(p => p.MeterSlotParameter)
        .WhereNotNull()
        .Zip(slotNumbers, (parameter, slotNumber) => new ComponentListDirectoryManager<MeterSlotDeviceParameter, int>(parameter, slotNumber));
      
      foreach (var assignment in slotAssignments) {
        assignment.signalLevelParameter.RequestSet(assignment.slotNumber);
      }
    }

    private void HandleSlotNumbersChanged(object sender, EventArgs e) {
      RequestMeterSlots(this.slotRange.Numbers);
    }

    private void HandleMeteredComponentsUpdated(object sender, EventArgs e) {
      RequestMeterSlots(this.slotRange.Numbers);
    }
  }
}
