using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using System.Diagnostics;
using System.Threading;

namespace GraphicsAssigner
{
    /// <summary>
    /// Shows a custom graphic taken from the meter on whichever strip the named function reports.
    /// </summary>
    public class RegistryLoader : DisableableAssignerFunction
    {
        #region fields
        /// <summary>
        /// The name of the function we want to display as a graphic.
        /// </summary>
        private string functionName;
        /// <summary>
        /// A helper function instance we assign the named function to.
        /// </summary>
        private readonly AutoEventAssignerControl helperControl;
        /// <summary>
        /// A helper function instance we assign the meter to.
        /// </summary>
        private readonly AutoEventAssignerControl meterHelperControl;
        #endregion


        /// <summary>
        /// Constructor, calls all the base class members and sets up as normal.
        /// </summary>
        /// <param name="funcName"></param>
        /// <param name="regularity"></param>
        /// <param name="regular"></param>
        /// <param name="strip"></param>
        /// <param name="functionName">Name of the function to display.</param>
        public RegistryLoader(string funcName, AssignerRegularity regularity, int regular, int strip, string functionName) : base(funcName, regularity, regular, strip, DisplayAs.CustomGraphic, null, InputValidity.Any, OutputValidity.Any, DisplayUnits.Numeric, LedColourType.Off)
        {
            // Read on the worker thread queued below, so it is set before the queue call.
            this.functionName = functionName;
            // Set up our helper assigner control to the function we want to assign to.
            helperControl = new AutoEventAssignerControl(funcName + "_HelperCtrl", AssignerRegularity.AssignTreeNode, 0, 0);
            // Register to receive updates from the helper function.
            helperControl.DisplayChanged += HelperDisplayChanged;
            // Set up a second helper for the meter.
            meterHelperControl = new AutoEventAssignerControl(funcName + "_Meter_HelperCtrl", AssignerRegularity.AssignTreeNode, 0, 0);
            // Handlers are attached before the assignment is queued, so no early update from the
            // helpers is missed.
            meterHelperControl.PrepareChanged += MeterPrepareChanged;
            meterHelperControl.DisplayChanged += MeterDisplayChanged;
            // Start a thread to assign the module we want to assign to to the helper function.
            ThreadPool.QueueUserWorkItem(AssignHelper);
        }

        /// <summary>
        /// Trace source for this function.
        /// </summary>
        private static readonly SeverityTraceSource S_TRACE_SOURCE = new SeverityTraceSource("MasterMeterDisplayFunction", true);
        /// <summary>
        /// Our thread worker for assigning the module we want its value from to the helper function.
        /// </summary>
        /// <param name="state">Unused, required delegate.</param>
        private void AssignHelper(object state)
        {
            // Runs on a thread-pool thread; any exception is traced here because an unhandled one
            // would end the process.
            try
            {
                // UncheckRegistry and ShowDevice are paired; the finally block makes sure
                // ShowDevice runs even when the assignment throws.
                Utils.CommandTableAspectToken.UncheckRegistry("FunctionConnect");
                Assigner.TheAssigner.AssignByName(helperControl, functionName, AssignerRegularity.AssignNamedOutput, 0, 0, AssignerFunctionLocation.DestinationExternal);                
            }
            catch (Exception exc)
            {
                // The trace message prefix differs from this class's name; it matches the trace
                // source name above.
                S_TRACE_SOURCE.TraceEvent(TraceEventType.Error, 0,
                    "MasterMeterDisplayFunction: {0}", exc);
            }
            finally
            {
                // Runs on success and on failure alike.
                Utils.CommandTableAspectToken.ShowDevice();
            }
        }

        /// <summary>
        /// Helper for finding out if there is a function on the strip we want its graphic.
        /// </summary>
        /// <param name="sender">The object that sent this event, we dont care about that.</param>
        /// <param name="e">The information for this event.</param>
        private void HelperDisplayChanged(object sender, ValueEventArgs e)
        {
            // This will be RegularityRegularValueEventArgs              
            RegularityRegularValueEventArgs r = e as RegularityRegularValueEventArgs;
            // A zero regularity means nothing is known yet, so the meter helper keeps its current
            // assignment.
            if (r.Regularity != 0)
            {
                // Assign_false means the named function is not present, so the meter helper gets
                // the internal "No Function" instead.
                if (r.Regularity == AssignerRegularity.Assign_false)
                {
                    // No function.
                    Assigner.TheAssigner.AssignByName(this.meterHelperControl, "No Function", AssignerRegularity.AssignNamedInput, 0, 0, AssignerFunctionLocation.InternalAssignerFunctions);
                }
                else
                {
                    // Master Meter.
                    Assigner.TheAssigner.AssignByName(this.meterHelperControl, "Meter", r.Regularity, r.Regular, 0, AssignerFunctionLocation.ThisStrip);                    
                }
            }
        }

        /// <summary>
        /// Helper for handling updates from the function value we want its graphic.
        /// </summary>
        /// <param name="sender">The object that sent this event, we dont care about that.</param>
        /// <param name="e">The information for this event.</param>
        private void MeterDisplayChanged(object sender, ValueEventArgs e)
        {
            // Pass the update along to our graphic's display.
            this.SendToDisplays(e);
        }

        /// <summary>
        /// Takes over the prepare data of the meter.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The prepare event.</param>
        private void MeterPrepareChanged(object sender, PrepareEventArgs e)
        {
            // Adopts the meter's prepare data so this graphic scales the same way as the meter,
            // then re-prepares with it.
            PrepareData = e;
            PrepareAgain();
        }

        /// <summary>
        /// Not used.
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e) { }
    }
}
