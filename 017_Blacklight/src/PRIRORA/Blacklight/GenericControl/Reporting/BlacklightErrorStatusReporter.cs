/*
 * Combines the error states of every Blacklight port at one DSP core redundancy rank into a single
 * HasErrors flag. At construction it subscribes to the device and lock error events of each
 * matching port's reporter. Each handler adds or removes the sending reporter from a list of ports
 * in that error, then recomputes the flag as true when either list is non-empty. HasErrorsChanged
 * fires only when the flag actually flips. The flag starts false and is only updated by events, so
 * a port already in error at construction counts only after its next event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Blacklight.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.Blacklight.GenericControl.Reporting
{
    public class BlacklightErrorStatusReporter
    {
        /// <summary>
        /// Reporters whose device error state is currently true; each appears at most once.
        /// </summary>
        private readonly List<BlacklightPortErrorStateReporter> m_errorDevicePorts;
        /// <summary>
        /// Reporters whose lock error state is currently true; each appears at most once.
        /// </summary>
        private readonly List<BlacklightPortErrorStateReporter> m_noLockPorts;
        private bool m_hasErrors;

        internal BlacklightErrorStatusReporter(RedundancyRank dspCoreRedundancyRank, GlobalBlacklightController blacklightController)
        {
            m_errorDevicePorts = new List<BlacklightPortErrorStateReporter>();
            m_noLockPorts = new List<BlacklightPortErrorStateReporter>();

            // The port list is filtered once here, so ports that join the global controller later
            // are not tracked.
            IEnumerable<BlacklightPortController> blacklightPorts = blacklightController.BlacklightPortControllers.Where(delegate(BlacklightPortController port) { return port.BlacklightPortDriver.DspCoreRedundancyRank == dspCoreRedundancyRank; }).ToList();

            foreach (var contextSet in blacklightPorts)
            {
                contextSet.BlacklightPortErrorStateReporter.DeviceErrorStateChanged += OnDeviceErrorStateChanged;
                contextSet.BlacklightPortErrorStateReporter.LockErrorStateChanged += OnLockErrorStateChanged;
            }
        }

        public bool HasErrors
        {
            get { return m_hasErrors; }
            private set
            {
                if (m_hasErrors == value)
                {
                    return;
                }

                m_hasErrors = value;
                OnHasErrorsChanged();
            }
        }

        private void OnDeviceErrorStateChanged(object sender, EventArgs e)
        {
            // Events from any sender that is not a BlacklightPortErrorStateReporter are ignored
            // without recomputing the flag.
            var errorSource = sender as BlacklightPortErrorStateReporter;

            if (errorSource == null)
            {
                return;
            }

            if (errorSource.DeviceErrorState)
            {
                // The Contains check keeps entries unique, so one Remove is enough to clear a port
                // once it recovers.
                if (!m_errorDevicePorts.Contains(errorSource))
                {
                    m_errorDevicePorts.Add(errorSource);
                }
            }
            else
            {
                // Remove on a reporter that is not in the list does nothing, so a false state for
                // a port that never failed leaves the list unchanged.
                m_errorDevicePorts.Remove(errorSource);
            }

            HandleStateActivity();
        }

        private void OnLockErrorStateChanged(object sender, EventArgs e)
        {
            var errorSource = sender as BlacklightPortErrorStateReporter;

            if (errorSource == null)
            {
                return;
            }

            if (errorSource.LockErrorState)
            {
                if (!m_noLockPorts.Contains(errorSource))
                {
                    m_noLockPorts.Add(errorSource);
                }
            }
            else
            {
                m_noLockPorts.Remove(errorSource);
            }

            HandleStateActivity();
        }

        private void HandleStateActivity()
        {
            // One port with a lock error and none with device errors is enough to give true.
            HasErrors = m_errorDevicePorts.Any() || m_noLockPorts.Any();
        }

        public event EventHandler HasErrorsChanged;

        protected virtual void OnHasErrorsChanged()
        {
            // The handler is copied into a local before the null check, so a handler removed in
            // between cannot make the call fail.
            EventHandler handler = HasErrorsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
