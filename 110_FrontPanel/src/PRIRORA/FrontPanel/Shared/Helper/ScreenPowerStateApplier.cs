using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Options;

using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.Helper
{
    /// <summary>
    /// Class to apply screen Power states when standby or wake from standby is requested.
    /// </summary>
    public class ScreenPowerStateApplier
    {
        #region Constructor
        /// <summary>
        /// ScreenPowerStateApplier Constructor.
        /// </summary>
        public ScreenPowerStateApplier()
        {
            // Construction requires surface hibernation support and allows only one instance per
            // process.
            PriroraAssert.Assert(Options.Options.SupportsSurfaceHibernation, "ScreenPowerStateApplier requires SupportsSurfaceHibernation to be true");
            PriroraAssert.Assert(instance == null, "Trying to create multiple ScreenPowerStateAppliers");

            /* Manage the lifecycle of our thread */
            Thread screenPowerUpdateThread = new Thread(this.ScreenPowerThreadProc) { IsBackground = true, Name = "Screen Power Update Thread" };
            // The background thread will not keep the process alive at shutdown.
            screenPowerUpdateThread.Start();
            ThreadManager.Add(screenPowerUpdateThread);

            instance = this;
        }
        #endregion

        #region Constants
        /// <summary>
        /// Time in ms to sleep after each screen power update.
        /// </summary>
        private const int PollIntervalMilliseconds = 1000;
        #endregion

        #region Log
        private static readonly SeverityTraceSource log = new SeverityTraceSource("ScreenPowerStateApplier", SourceLevels.Warning);
        #endregion

        #region Methods
        /// <summary>
        /// Method sets standbyScreenDeviceIds and signals screenPowerUpdateEvent to trigger a screen power update.
        /// </summary>
        /// <param name="standbyScreenDeviceIds">DeviceIds of which screens should enter StandBy.</param>
        internal void SetRequiredScreenStandby(IEnumerable<string> standbyScreenDeviceIds)
        {
            // The reference is replaced, not copied, so the caller must not change the collection
            // later. A burst of calls wakes the thread once, because AutoResetEvent does not count
            // signals.
            this.standbyScreenDeviceIds = standbyScreenDeviceIds;
            this.screenPowerUpdateEvent.Set();
        }

        /// <summary>
        /// Thread method controlling screen power state of the system.
        /// Sits waiting on screenPowerUpdateEvent signal, sets screens into the correct power state when signalled.
        /// </summary>
        private void ScreenPowerThreadProc()
        {
            // The worker thread registers itself with ThreadManager when it starts.
            ThreadManager.Add((string)null);

            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                // The thread blocks here until signalled, so the shutdown flag is only rechecked
                // after a further Set.
                this.screenPowerUpdateEvent.WaitOne();
                List<string> standbyScreens = new List<string>();

                // Find screens requiring power management
                foreach (ScreenSettings screenSettings in ScreenConfiguration.Instance.GetScreens().Where(screenSetting => screenSetting.TurnOffOnStandby || screenSetting.TurnOffOnHibernate))
                {
                    // Screens not listed are woken to Normal; only screens flagged to turn off on
                    // standby or hibernate are touched.
                    bool shouldStandby = this.standbyScreenDeviceIds.Contains(screenSettings.DeviceId);
                    log.TraceEvent(TraceEventType.Information, 0, "Setting Screen {0} ({1}) to standby {2}", screenSettings.Name, screenSettings.DeviceId, shouldStandby);

                    if (screenSettings.SupportsVCPPowerStates)
                    {
                        PowerState powerState = shouldStandby ? screenSettings.StandbyPowerState : PowerState.On;

                        // A failed power change is logged, and that screen is not counted as in
                        // standby.
                        if (ScreenUtils.SetScreenPower(screenSettings.DeviceName, screenSettings.DeviceIndex, powerState))
                        {
                            log.TraceEvent(TraceEventType.Information, 0, "Screen {0} ({1}) set power to {2}", screenSettings.Name, screenSettings.DeviceId, powerState);

                            if (shouldStandby)
                            {
                                standbyScreens.Add(screenSettings.DeviceId);
                            }
                        }
                        else
                        {
                            log.TraceEvent(TraceEventType.Warning, 0, "Screen {0} ({1}) failed to set power to {2}", screenSettings.Name, screenSettings.DeviceName, powerState);
                        }
                    }
                    else if (shouldStandby)
                    {
                        // Screens without VCP power control are counted as in standby without any
                        // hardware call.
                        standbyScreens.Add(screenSettings.DeviceId);
                    }
                }

                log.TraceEvent(TraceEventType.Information, 0, "ScreenPowerUpdateThread set {0} screens to standby", standbyScreens.Count);
                // The sleep limits updates to about one per second; signals that arrive during it
                // are handled on the next loop.
                Thread.Sleep(PollIntervalMilliseconds);
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Reference to this static instance, to make it act like a singleton.
        /// </summary>
        private static ScreenPowerStateApplier instance;

        /// <summary>
        /// Stores the DeviceIds of the screens that should be in standby.
        /// </summary>
        private IEnumerable<string> standbyScreenDeviceIds = new List<string>();

        /// <summary>
        /// AutoResetEvent set when a new standby screens message is received.
        /// </summary>
        private readonly AutoResetEvent screenPowerUpdateEvent = new AutoResetEvent(false);
        #endregion
    }
}
