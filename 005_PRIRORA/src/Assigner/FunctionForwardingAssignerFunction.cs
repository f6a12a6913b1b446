using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;

namespace PRIRORA.AssignerLib
    {
    internal static class FunctionForwardingTrace
        {
        // ReSharper disable once InconsistentNaming
        public static readonly SeverityTraceSource TS = new SeverityTraceSource("FunctionForwardingAssignerFunction", SourceLevels.Warning);
        }
    }

namespace PRIRORA.AssignerLib.Adaptors
    {
    /// <summary>
    /// FunctionForwardingAssignerFunction
    /// </summary>
    public partial class FunctionForwardingAssignerFunction<TSelectionValueEventArgs>: AssignerFunction where TSelectionValueEventArgs :ValueEventArgs
        {
        /// <summary>
        /// Used until real prepare data arrives, so the function reports both input and output as
        /// invalid rather than holding null.
        /// </summary>
        private static readonly PrepareEventArgs defaultPrepareData = new PrepareEventArgs { InputValid = InputValidity.InputInvalid, OutputValid = OutputValidity.OutputInvalid };

        public delegate int ValueEventArgsToIndex(TSelectionValueEventArgs args);
        private readonly Dictionary<EventAssignerControl, PrepareEventArgs> dictionaryOfPhysicalControlPrepareData;
        private readonly ValueEventArgsToIndex index;
        private readonly object lockObject;
        private readonly EventAssignerControl[] displayControls;
        /// <summary>
        /// Read without the lock by Input and the change handlers; each reader copies it to a local
        /// before use.
        /// </summary>
        private EventAssignerControl selected;

        // NB A function forwarder is ONLY part of the Physical-Assigner system, so no RootID handling required

        /// <summary>
        /// Amalgamates the Controls in the Physical Assigner by:
        /// 1: an AssignerFunction at the original FID ...
        /// 2: ... which creates a new AssignerControl on each remote Surface 'surface' ...
        /// 3: ... which class object controls its own display by the following rule:
        /// for surface in 0..n-1 {
        /// a) Control: do (massively forwarded) functionCreated.Display() and surface.outputOfSelf = controlOut.PrepareDisplay}
        /// Function: on Display of new value self.localValue to display = index(self.localValue), assign displayControl = self.outputControls[index(Control_DisplayValueChanged)], then {
        /// ...1: UPDATE CONTROL (remote) with self.outputOfSelf,
        /// ...2: DO CONTROL (remote) .Display() on current control }
        /// </summary>
        /// <param name="functionName"></param>
        /// <param name="functionRegularity"></param>
        /// <param name="functionRegular"></param>
        /// <param name="functionIndex"></param>
        /// <param name="selectorFunctionId">The function that tells us which output Control is selected</param>
        /// <param name="valueEventArgsToIndex">Conversion function from 'thing' to Display() array index of output</param>
        /// <param name="switchedFunctionsIds"></param>
        public FunctionForwardingAssignerFunction(string functionName, AssignerRegularity functionRegularity, int functionRegular, int functionIndex, FunctionId selectorFunctionId, ValueEventArgsToIndex valueEventArgsToIndex, IReadOnlyCollection<FunctionId> switchedFunctionsIds) : this(new FunctionId(functionName, functionRegularity, functionRegular, functionIndex), selectorFunctionId, valueEventArgsToIndex, switchedFunctionsIds) { }

        public FunctionForwardingAssignerFunction(string functionName, AssignerRegularity functionRegularity, int functionRegular, int functionIndex,
            FunctionId selectorFunctionId, AssignerFunctionLocation selectorFunctionLocation,
            ValueEventArgsToIndex valueEventArgsToIndex, AssignerFunctionLocation switchedFunctionsLocation,
            params FunctionId[] switchedFunctionsIds) : this(new FunctionId(functionName, functionRegularity, functionRegular, functionIndex), selectorFunctionId, selectorFunctionLocation, valueEventArgsToIndex, switchedFunctionsLocation, switchedFunctionsIds) { }

        private void UpdatePrepareData(PrepareEventArgs prepareEventArgs)
            {
            // A clone is stored so later changes to the control's own prepare data don't alter
            // this function's copy.
            PrepareData = (PrepareEventArgs)prepareEventArgs.Clone();
            // Controls are re-prepared without a Display call; the caller refreshes the display
            // separately where needed.
            PrepareAllControls(PrepareDisplayAction.DontCallDisplay);
            }

        protected override void CollatePrepareData()
            {
            // Prepare data that is already set is kept, so the default applies only before any
            // control has reported.
            if (PrepareData == null)
                {
                PrepareData = defaultPrepareData;
                }
            }

        private void StaggerControl_PrepareChanged(object sender, PrepareEventArgs prepareEventArgs)
            {
            // Method intentionally left empty.
            }

        private void SelectorControl_DisplayChanged(object sender, ValueEventArgs valueEventArgs)
            {
            var selection = valueEventArgs as TSelectionValueEventArgs;
            PriroraAssert.Assert(selection != null, "FunctionForwardingAssignerFunction.SelectorControl_DisplayChanged: e must be non-null and of type TSelectionValueEventArgs.");
            var tryIndex = index(selection);
            // An index outside 0..Length-1 clears the selection, after which Input drops every
            // event until a valid index arrives.
            selected = tryIndex >= 0 && tryIndex < displayControls.Length ? displayControls[tryIndex] : null;
            var selectedControl = selected;
            if (selectedControl != null)
                {
                PrepareEventArgs xmlItems = null;
                lock (lockObject)
                    {
                    // The selected control may not have reported prepare data yet, in which case
                    // the function's current prepare data is kept.
                    dictionaryOfPhysicalControlPrepareData.TryGetValue(selectedControl, out xmlItems);
                    }

                if (xmlItems != null)
                    {
                    UpdatePrepareData(xmlItems);
                    }

                // Refreshing after the prepare update means the new control's value is displayed
                // against its own prepare data.
                selectedControl.RefreshDisplay();
                }
            else
                {
                // Logged as an error only in development mode; elsewhere an out-of-range selection
                // is treated as information.
                FunctionForwardingTrace.TS.TraceEvent(ProcessUtil.IsInDevelopmentMode ? TraceEventType.Error : TraceEventType.Information, $"SelectorControl for {Id} yielded invalid Control index {tryIndex}");
                }
            }

        private void DisplayControl_PrepareChanged(object sender, PrepareEventArgs prepareEventArgs)
            {
            if (sender is EventAssignerControl eventAssignerControl)
                {
                lock (lockObject)
                    {
                    // Prepare data is stored for every control, selected or not, so a later switch
                    // to it can use the latest copy.
                    dictionaryOfPhysicalControlPrepareData[eventAssignerControl] = prepareEventArgs;
                    }

                if (selected == eventAssignerControl)
                    {
                    UpdatePrepareData(prepareEventArgs);
                    }
                }
            }

        private void DisplayControl_DisplayChanged(object sender, ValueEventArgs valueEventArgs)
            {
            // Display values from controls that aren't selected are ignored, so only the selected
            // function drives the displays.
            if (selected == sender as EventAssignerControl)
                {
                SendToDisplays(valueEventArgs);
                }
            }

        protected internal override void Input(ValueEventArgs e)
            {
            var selectedControl = selected;
            if (selectedControl != null)
                {
                selectedControl.Send(e);
                }
            }
        }
    }
