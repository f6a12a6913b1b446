/*
 * Watches a component's redundancy and posts status bar messages when it changes. It posts an
 * information message when the enabled state flips and a warning when the component becomes
 * active. Each change event runs Check, which compares the new value with the last processed one.
 * The first event only records a baseline, and changes on an unfitted hardware object are
 * silenced, though the baseline still advances.
 */
using System.Diagnostics;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;

namespace PRIRORA.IODevice.GenericControl.Reporting
{
    public sealed class RedundancyReporter
    {
        private readonly IHasRedundancy _redundantComponent;
        private Redundancy? _lastProcessedRedundancy;

        private static readonly TraceSource TraceSource =
            new SeverityTraceSource("BulkIO.GenericControl.Reporting.RedundancyReporter");

        public RedundancyReporter(IHasRedundancy redundantComponent)
        {
            _redundantComponent = redundantComponent;

            _redundantComponent.RedundancyChanged += _redundantComponent_RedundancyChanged;
        }

        private Redundancy? LastProcessedRedundancy
        {
            get { return _lastProcessedRedundancy; }
            set { _lastProcessedRedundancy = value; }
        }

        private string FriendlyName => _redundantComponent.UserFriendlyName;

        private bool IsReportable
        {
            get
            {
                // With no previous value there is nothing to compare against, so the first event
                // after construction only sets the baseline.
                if (!LastProcessedRedundancy.HasValue) return false;

                if (_redundantComponent is HardwareObject hardwareObject && !hardwareObject.IsFitted)
                    return false;

                return true;
            }
        }

        private void Check()
        {
            var redundancy = _redundantComponent.Redundancy;

            if (IsReportable)
            {
                CheckEnabled(redundancy);
                CheckStatus(redundancy);
            }

            // The baseline is updated even when not reportable; a change that happens while
            // unfitted is therefore not reported once the object is fitted.
            LastProcessedRedundancy = redundancy;
        }

        private void CheckEnabled(Redundancy redundancy)
        {
            // Read-only redundancy never produces an enabled or disabled message.
            if (redundancy.IsReadOnly) return;
            
            if (LastProcessedRedundancy.HasValue
                && LastProcessedRedundancy.Value.IsEnabled == redundancy.IsEnabled) return;

            // For example, a previous IsEnabled of false followed by true posts "Redundancy has
            // been enabled on" plus the friendly name.
            var message = string.Format("Redundancy has been {0} on {1}.", redundancy.IsEnabled ? "enabled" : "disabled",
                FriendlyName);

            TraceSource.TraceEvent(TraceEventType.Information, 0, message);

            StatusBar.SendMessage(new StatusMsgEventArgs(message, NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Short));
        }

        private void CheckStatus(Redundancy redundancy)
        {
            // A warning requires redundancy to be enabled and its status to be active.
            if (!redundancy.IsEnabled || !redundancy.RedundancyStatus.IsActive()) return;
            // A repeat of the same enabled state and status is silent, but re-enabling while the
            // status is active warns again.
            if (LastProcessedRedundancy.HasValue
                && LastProcessedRedundancy.Value.IsEnabled == redundancy.IsEnabled
                && LastProcessedRedundancy.Value.RedundancyStatus == redundancy.RedundancyStatus) return;

            var message = string.Format("{0} has become the active resource in its redundant pair.", FriendlyName);

            TraceSource.TraceEvent(TraceEventType.Warning, 0, message);

            StatusBar.SendMessage(new WarningMsgEventArgs(message, NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Short));
        }

        private void _redundantComponent_RedundancyChanged(object sender, RedundancyEventArgs e)
        {
            Check();
        }
    }
}
