/*
 * Exposes, as an IHasEnabledState, whether the remote IsAllowedDevicesListFeatureEnabled function
 * is on. The constructor creates a cached assigner control and assigns it to that remote function
 * by id. The control's DisplayChanged events are turned into IsEnabledChanged events that carry a
 * BoolValueEventArgs, while IsEnabled reads the last cached display value whenever it is asked.
 * Until an LED value has arrived, IsEnabled reports false.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.IO
{

    public class AllowedDevicesIsFeatureEnabledStateMonitor : IHasEnabledState
    {
        public bool IsEnabled
        {
            get
            {
                // If the last value is null or is not an LedValueEventArgs, the conditional yields
                // null, which does not equal On, so the result is false.
                return (_cachedDisplayStatus.LastDisplayEventArgs as LedValueEventArgs)?.LedStatus == LedStatus.On;
            }
        }
        public event EventHandler IsEnabledChanged;

        private readonly CachedEventAssignerControl _cachedDisplayStatus;

        private void IsFeatureEnabledChangedEventHandler(object sender, ValueEventArgs args)
        {
            if (args is LedValueEventArgs ledValueArgs)
            {
                // The event is raised on every LED update, even when the state is unchanged,
                // because nothing compares against the previous value.
                OnIsFeatureEnabledChanged(ledValueArgs.LedStatus == LedStatus.On);
                return;
            }

            // A non-LED value is only traced and does not raise IsEnabledChanged, so subscribers
            // hear nothing for it.
            SeverityTraceSource.TraceEvent(TraceEventType.Error, 0,
                "{0} called but ValueEventArgs type ({1}) isn't expected type ({2})",
                nameof(IsFeatureEnabledChangedEventHandler), args.GetType(), typeof(LedValueEventArgs)
            );
        }

        private void OnIsFeatureEnabledChanged(bool isEnabled) => IsEnabledChanged?.Invoke(this, new BoolValueEventArgs(isEnabled));

        public AllowedDevicesIsFeatureEnabledStateMonitor() : base()
        {
            _cachedDisplayStatus = new CachedEventAssignerControl(CONTROL_ID);

            // Because the handler is attached before AssignById, any display value pushed during
            // assignment already reaches it.
            _cachedDisplayStatus.DisplayChanged += IsFeatureEnabledChangedEventHandler;
            Assigner.TheAssigner.AssignById(_cachedDisplayStatus,
                new NetworkFunctionId("IsAllowedDevicesListFeatureEnabled", AssignerRegularity.DEFAULT, 0, 0,
                    AssignerFunctionLocation.REMOTE));
        }

        private static readonly SeverityTraceSource SeverityTraceSource =
            new SeverityTraceSource(nameof(AllowedDevicesIsFeatureEnabledStateMonitor));
        /// <summary>
        /// Static initialisers run before any instance constructor, so this id is already set when
        /// the constructor uses it, even though it is declared below.
        /// </summary>
        private static readonly ControlId CONTROL_ID = new ControlId("AllowedDevicesIsFeatureEnabledStateMonitorCtrl",
            regularity: AssignerRegularity.REQUIRED_IF_FUNCTION);
    }
}
