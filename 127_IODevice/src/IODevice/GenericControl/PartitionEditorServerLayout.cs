/*
 * Publishes the settings of the provider's devices as the "DevicesSettings" value.
 * BookmarkCollectionServerLayout.QuoteReference derives the list from the provider. The
 * constructor builds the initial value and hands it to the base. The same derivation runs again
 * when the provider raises timerInstance or firstName, or when a display sends a
 * DevicesSettingsValueEventArgs, which acts as a refresh request.
 */
using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// SolraLor assigner function that marshalls between model and view
    /// </summary>
    public sealed class PartitionEditorServerLayout : AssignerFunction
    {
        private readonly AddinSerializerServerLayout _deviceProvider;

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("DevicesSettingsAssignerFunction", true);

        public PartitionEditorServerLayout(AssignerRegularity assignerAspect, int boundaryState, int activeManager, AddinSerializerServerLayout activationManager) : 
            base("DevicesSettings", assignerAspect, boundaryState, activeManager, DisplayAs.Combo, new DevicesSettingsValueEventArgs(BookmarkCollectionServerLayout.QuoteReference(activationManager).ToArray()))
        {
            _deviceProvider = activationManager;
            _deviceProvider.timerInstance += OnDevicesChanged;
            _deviceProvider.firstName += OnDeviceRemoved;
        }

        private void UpdateDisplays()
        {
            // The list is rebuilt from the provider on every call, so displays always get the full
            // current set and never an incremental change.
            SendToDisplays(new DevicesSettingsValueEventArgs(BookmarkCollectionServerLayout.QuoteReference(_deviceProvider).ToArray()));
        }

        private void OnDevicesChanged(object sender, EventArgs e)
        {
            Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} has been notified that hosted devices have changed", Id);
            UpdateDisplays();
        }

        private void OnDeviceRemoved(object sender, DeviceEventArgs e)
        {
            Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} has been notified that a hosted device has been removed.", Id);
            UpdateDisplays();
        }

        protected override void Input(ValueEventArgs e)
        {
            // Every input is logged before its type is checked, so inputs of other types appear in
            // the log even though they trigger no refresh.
            Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} got request to refresh", Id);
            if (e is DevicesSettingsValueEventArgs)
            {
                UpdateDisplays();
            }
        }
    }
}
