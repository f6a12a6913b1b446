/*
 * A switch function that runs a fader calibration when its hardware update fires. The constructor
 * registers a TextFile, a StubStack and a DeploymentScope with the base, each holding this object,
 * and keeps the ConditionStackServerLayout that does the work. UpdateHardware posts a status
 * message and a trace entry, then starts CheckRegistry on a worker task. CheckRegistry calls
 * DisableWindow, CloseReference and ListDeployment in that order, and its finally block calls
 * ExitActivator even when a step throws.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using SeverityTraceSource = PRIRORA.Severity.SeverityTraceSource;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    class DatabaseContextServerLayout : GenericFunction.ConnectionType
    {
        private readonly ConditionStackServerLayout uriPosition;
        /// <summary>
        /// True while no calibration is running. It is cleared before the task starts and set again
        /// whether the run succeeds or throws.
        /// </summary>
        private bool nextNames = true;

        public DatabaseContextServerLayout(string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, ConditionStackServerLayout firstName)
            : base(BoolValueEventArgs.False)
        {
            base.ReduceDatabase(new TextFile(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, new string[] { "Cal" }, this), new StubStack(this), new DeploymentScope(this));
            this.uriPosition = firstName;
        }

        private static readonly SeverityTraceSource colorAvailable = new SeverityTraceSource("CalibrateFadersSwitchFunction", true);

        // Tell the hardware to start calibration
        protected override void UpdateHardware()
        {
            StatusBar.ToolboxScopeServerLayout.QuoteReference(new DebugMsgEventArgs("Calibrating faders.", 15));
            SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "User requested fader calibration");

            // The guard keeps a second calibration from starting while one is still running; the
            // flag is set back once a run ends, also after a failure.
            if (this.nextNames)
            {
                this.nextNames = false;
                // The work runs off the calling thread, so UpdateHardware returns before the
                // calibration ends.
                Task.Factory.StartNew(this.CheckRegistry);
            }
        }

        private void CheckRegistry()
        {
            try
            {
                try
                {
                    ToolbarEventArgsServerLayout.DisableWindow("CalibrateFadersSwitchFunction");
                    this.uriPosition.CloseReference();
                    this.uriPosition.ListDeployment();
                    this.nextNames = true;
                }
                catch (Exception ex)
                {
                    colorAvailable.TraceEvent(TraceEventType.Error, 0, "UpdateHardware: {0}", ex);
                    this.nextNames = true;
                }
            }
            finally
            {
                ToolbarEventArgsServerLayout.ExitActivator();
            }
        }
    }
}
