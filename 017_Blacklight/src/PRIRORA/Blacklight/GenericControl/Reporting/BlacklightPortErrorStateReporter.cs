/*
 * Tracks the error state of one Blacklight port by listening to its driver's error state monitor.
 * Lock events are subscribed for any driver. Device events are subscribed only when the monitor is
 * a primary monitor. Each handler copies the monitor's state into a property that raises this
 * class's own event only when the value changes. On an error, the handler also logs a warning and
 * posts it to the status bar. The parameterless On methods raise the public events, while the
 * same-named handlers with sender arguments receive the monitor's events.
 */
using System;
using System.Diagnostics;
using System.Text;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;

namespace PRIRORA.Blacklight.GenericControl.Reporting
{
    public class BlacklightPortErrorStateReporter
    {
        private static readonly TraceSource s_log = new SeverityTraceSource("Blacklight.GenericControl.Reporting.BlacklightPortErrorStateReporter");

        /// <summary>
        /// Kept to reread the monitor's state and the port's names and device types inside the
        /// handlers.
        /// </summary>
        private readonly BlacklightPortDriver m_blacklightPortDriver;
        private bool m_deviceErrorState;
        private bool m_lockErrorState;

        public BlacklightPortErrorStateReporter(BlacklightPortDriver blacklightPortDriver)
        {
            m_blacklightPortDriver = blacklightPortDriver;

            // A secondary port's monitor is not a primary monitor, so no device error subscription
            // is made and DeviceErrorState stays false.
            var primaryBlacklightPortErrorStateMonitor = blacklightPortDriver.ErrorStateMonitor as PrimaryBlacklightPortErrorStateMonitor;

            if (primaryBlacklightPortErrorStateMonitor != null)
            {
                primaryBlacklightPortErrorStateMonitor.DeviceErrorStateChanged += OnDeviceErrorStateChanged;
            }

            blacklightPortDriver.ErrorStateMonitor.LockErrorStateChanged += OnLockErrorStateChanged;
        }

        public bool DeviceErrorState
        {
            get { return m_deviceErrorState; }
            // The setter raises DeviceErrorStateChanged only on a real change, so aggregators see
            // one event per transition.
            private set
            {
                if (m_deviceErrorState == value)
                {
                    return;
                }

                m_deviceErrorState = value;
                OnDeviceErrorStateChanged();
            }
        }

        public bool LockErrorState
        {
            get { return m_lockErrorState; }
            private set
            {
                if (m_lockErrorState == value)
                {
                    return;
                }

                m_lockErrorState = value;
                OnLockErrorStateChanged();
            }
        }

        private void OnDeviceErrorStateChanged(object sender, EventArgs e)
        {
            var primaryBlacklightPortDriver = m_blacklightPortDriver as PrimaryBlacklightPortDriver;
            // Both casts repeat the constructor's check, so this handler does nothing unless the
            // driver and its monitor are both primary.
            if (primaryBlacklightPortDriver == null)
            {
                return;
            }

            var errorStateMonitor = primaryBlacklightPortDriver.ErrorStateMonitor as PrimaryBlacklightPortErrorStateMonitor;

            if (errorStateMonitor == null)
            {
                return;
            }

            DeviceErrorState = errorStateMonitor.DeviceErrorState;
            // The warning is sent whenever the monitor reports true, even if the property was
            // already true, so two true events give one state event but two warnings.
            if (DeviceErrorState)
            {
                // ConfiguredDeviceType is nullable, and GetValueOrDefault puts the type's default
                // value in the text when nothing is configured.
                string message = string.Format("Detected device type ({0}) on {1} doesn't match configured device type ({2}).", primaryBlacklightPortDriver.DetectedDeviceType, m_blacklightPortDriver.UserFriendlyName, primaryBlacklightPortDriver.ConfiguredDeviceType.GetValueOrDefault());
                s_log.TraceEvent(TraceEventType.Warning, 0, message);
                StatusBar.SendMessage(new WarningMsgEventArgs(message));
            }
        }

        private void OnLockErrorStateChanged(object sender, EventArgs e)
        {
            // The property, and so its change event, is updated before any message is composed,
            // and a cleared lock error returns with no message.
            LockErrorState = m_blacklightPortDriver.ErrorStateMonitor.LockErrorState;

            if (!LockErrorState)
            {
                return;
            }

            // A lock error is only reported to the user when the monitor also flags it as a
            // configured lock error.
            if (m_blacklightPortDriver.ErrorStateMonitor.LockConfiguredErrorState)
            {
                var s = new StringBuilder();

                s.Append(m_blacklightPortDriver.UserFriendlyName).Append(" has no device locked");
                
                var primaryBlacklightPortDriver = m_blacklightPortDriver as PrimaryBlacklightPortDriver;
                if (primaryBlacklightPortDriver != null)
                {
                    if (primaryBlacklightPortDriver.ConfiguredDeviceType.HasValue)
                    {
                        // With a known configured type the text reads "<port name> has no device
                        // locked but configured device is <type>."; without one the clause is
                        // omitted.
                        s.Append(" but configured device is ").Append(primaryBlacklightPortDriver.ConfiguredDeviceType.Value);
                    }
                }

                s.Append(".");
                string message = s.ToString();
                s_log.TraceEvent(TraceEventType.Warning, 0, message);
                StatusBar.SendMessage(new WarningMsgEventArgs(message));    
            }
        }

        public event EventHandler DeviceErrorStateChanged;

        protected virtual void OnDeviceErrorStateChanged()
        {
            EventHandler handler = DeviceErrorStateChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler LockErrorStateChanged;

        protected virtual void OnLockErrorStateChanged()
        {
            EventHandler handler = LockErrorStateChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
