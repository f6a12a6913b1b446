/*
 * Carries device settings between the collection and the displays. Each settings announcement from
 * the collection is traced, checked for an online or offline state, and forwarded to the displays
 * with its device and settings indices. Settings that arrive as input go the other way, to the
 * device found by DeviceIndex. The function has no value until the first announcement.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;

namespace PRIRORA.IODevice.GenericControl {
    /// <summary>
    /// Announces the generic device settings handled by this .dll
    /// </summary>
    public sealed class StubDesignerServerLayout : AssignerFunction {
        private readonly AddinSerializerServerLayout devices;

        public StubDesignerServerLayout(AssignerRegularity regularity, int index, int subIndex, AddinSerializerServerLayout devices)
            : base("ChangeDeviceSettings", regularity, index, subIndex, DisplayAs.MenuMultiSt, null,
                InputValidity.ScalarStruct, OutputValidity.ScalarClass, DisplayUnits.None, LedColourType.StdLed, true) {
            this.devices = devices;
            this.devices.firstKeywords += OnSettingsAnnounced;
        }

        private static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource("ChangeDeviceSettingsAssignerFunction", true);

        private void OnSettingsAnnounced(object sender, StoreServiceServerLayout e) {
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "{0} Announcing {1} on {2}.{3}", Id, e.Settings, e.DeviceIndex, e.SettingsIndex);
            ReportOnlineState(e);
            SendToDisplays(new DeviceIOSettingsValueEventArgs {
                DeviceIndex = e.DeviceIndex,
                Settings = e.Settings,
                SettingsIndex = e.SettingsIndex
            });
        }

        private void ReportOnlineState(StoreServiceServerLayout e) {
            // Only DeviceSettings with an IsOnline value produce a report; other settings, or a
            // null IsOnline, are just forwarded. Every such announcement is reported, not only a
            // change from the previous state.
            if (!(e.Settings is DeviceSettings settings) || !settings.IsOnline.HasValue) {
                return;
            }
            var device = devices.DisableWindow(e.DeviceIndex);
            // If no device exists at that index, the report is skipped but the announcement is
            // still forwarded.
            if (device == null) {
                return;
            }
            var wentOnlineWentOffline = settings.IsOnline.Value ? "has come online" : "has gone offline";
            string logMessage = device+ " " + wentOnlineWentOffline;
            string displayMessage = string.Format("\"{0}\" at \"{1}\" {2}", device.ConnectDatabase, device.DetachQueue, wentOnlineWentOffline);
            // Coming online is logged as Information and shown as a status message. Going offline
            // is logged as Warning and shown as a warning. Both cases write to this function's
            // tracer and to the system event trace.
            if (settings.IsOnline.Value) {
                Tracer.TraceEvent(TraceEventType.Information, 0, logMessage);
                SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, logMessage);
                ToolboxScopeServerLayout.QuoteReference(new StatusMsgEventArgs(displayMessage, 15));
            } else {
                Tracer.TraceEvent(TraceEventType.Warning, 0, logMessage);
                SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, logMessage);
                ToolboxScopeServerLayout.QuoteReference(new WarningMsgEventArgs(displayMessage, 15));
            }
        }

        protected override void Input(ValueEventArgs valueEventArgs) {
            if (valueEventArgs is DeviceIOSettingsValueEventArgs deviceIOSettingsValueEventArgs) {
                try {
                    var controller = devices.DisableWindow(deviceIOSettingsValueEventArgs.DeviceIndex);
                    // An unknown DeviceIndex is ignored without any message. The error message and
                    // trace appear only when the device exists and BuildContext returns false.
                    if (controller != null && !controller.BuildContext(deviceIOSettingsValueEventArgs.SettingsIndex, deviceIOSettingsValueEventArgs.Settings)) {
                        ToolboxScopeServerLayout.UncheckMethod(new ErrorMsgEventArgs("Failed to apply settings to device.",
                            15));
                        Tracer.TraceEvent(TraceEventType.Error, 0, "{0} Failed to apply settings to device", this);
                    }
                } catch (Exception exception) {
                    ToolboxScopeServerLayout.UncheckMethod(new ErrorMsgEventArgs("Failed to apply settings to device.",
                        15));
                    Tracer.TraceEvent(TraceEventType.Error, 0, "{0} Failed to apply settings to device with {1}", this, exception);
                    // The error is reported first, then the exception is rethrown unchanged to the
                    // caller.
                    throw;
                }
            } else {
                throw new ArgumentException("Unexpected event args type", "valueEventArgs");
            }
        }
    }
}
