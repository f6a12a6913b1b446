using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.IO.Device
{
    /// <summary>
    /// The port that hosts a device slot: its bulk inputs and outputs and its devices' gain and
    /// attention LED controls, which the device view models show a range of.
    /// </summary>
    public interface IHostsDevices
    {
        BulkIoViewModel[] BulkInputs { get; }

        BulkIoViewModel[] BulkOutputs { get; }

        SelectableRealAssignerControlData[] AdcGains { get; }

        SelectableRealAssignerControlData[] DacGains { get; }

        LedSwitchAssignerControlViewModel[] AttentionLedsClearers { get; }
    }
}
