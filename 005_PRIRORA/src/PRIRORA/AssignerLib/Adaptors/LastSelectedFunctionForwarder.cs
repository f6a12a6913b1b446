using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib.Adaptors
    {
    /// <summary>
    /// LastSelectedFunctionForwarder
    /// </summary>
    public class LastSelectedFunctionForwarder
        {
        // ReSharper disable once InconsistentNaming
        private static readonly SeverityTraceSource TS = new SeverityTraceSource("LastSelectedFunctionForwarder", SourceLevels.Information);

        /// <summary>
        /// The <see cref="T:PRIRORA.AssignerLib.Adaptors.LastSelectedFunctionForwarder" /> watches a group of FunctionIds (<code>ledFunctionsIds</code>)
        /// on Assigner for a Led Press and forwards all events on <code>switchedFunctionIds</code> to Assigner for any that are Pressed.
        /// <p>The functions listed in <code>ledFunctionIds</code> should return either a NonActive or Active Led status according to whether they are
        /// in 'Pressed' mode. On a change of Status to Active (pressed) the class will create a new reference and tell
        /// Assigner that the <code>ledFunctionIds</code> FunctionIds should now extend to the <code>switchedFunctionIds</code></p>
        /// NB. This function is not designed to work in the Logical Assigner path
        /// </summary>
        /// <param name="functionId">This is the FunctionId used to create the Function that is the first parameter to switchedFunctionIds</param>
        /// <param name="switchedLedFunctionIds">The functionIds of each Control that should be mass-controlled by ledFunctionsIds</param>
        public LastSelectedFunctionForwarder(FunctionId functionId, params FunctionId[] switchedLedFunctionIds) : this(functionId, switchedLedFunctionIds, switchedLedFunctionIds) { }

        public LastSelectedFunctionForwarder(
            FunctionId functionId, FunctionId[] ledFunctionsIds, FunctionId[] switchedFunctionIds)
            {
            // Each LED function gets one tracker whose position in ledFunctionsIds becomes the
            // selection index.
            var numberOfLeds = ledFunctionsIds.Length;
            // We need an IDD function to tell us which output Control needs to be updated

            selectorFunction = new ReadonlyIntAssignerFunction(functionId.Name + ".SelectedEntry", functionId.Regularity, functionId.Regular, functionId.Index, 0);

            for (var x = 0; x < numberOfLeds; x++)
                {
                var ledTrackerControl = new LedTrackerControl(functionId.Name + ".LedTracker." + x.ToString(), functionId.Regularity, functionId.Regular, functionId.Index, this, x);
                Assigner.TheAssigner.AssignById(ledTrackerControl, ledFunctionsIds[x]);
                }

            // The index lambda returns 0 for a null value, so an empty selection forwards to the
            // first switched function.
            new FunctionForwardingAssignerFunction<IntValueEventArgs>(functionId, selectorFunction.Id, AssignerFunctionLocation.Here, (f => f?.IntValue ?? 0), AssignerFunctionLocation.Here, switchedFunctionIds.ToArray());
            }

        private readonly ReadonlyIntAssignerFunction selectorFunction;

        private class LedTrackerControl : DisplayIfValidEventAssignerControl
            {
            private readonly int selectionCounter;
            private readonly LastSelectedFunctionForwarder lastSelectedFunctionForwarder;

            public LedTrackerControl(string name, AssignerRegularity regularity, int regular, int index, LastSelectedFunctionForwarder lastSelectedFunctionForwarder, int selectionCounter) : base(name, regularity, regular, index)
                {
                this.lastSelectedFunctionForwarder = lastSelectedFunctionForwarder;
                this.selectionCounter = selectionCounter;
                DisplayIfValidChanged += LedDisplayIfValidChanged;
                }

            private void LedDisplayIfValidChanged(object sender, ValueEventArgs e)
                {
                if (e is LedValueEventArgs led)
                    {
                    // Any status other than Off counts as selected, and an LED turning off never
                    // changes the selection, so the last one lit stays selected.
                    if(led.LedStatus!=LedStatus.Off)
                        {
                        LastSelectedFunctionForwarder.TS.TraceEvent(TraceEventType.Verbose, "{0} about to select entry {1}", Id, selectionCounter);
                        lastSelectedFunctionForwarder.selectorFunction.SendValue(selectionCounter);
                        }
                    }
                else if(e != null)
                    {
                    LastSelectedFunctionForwarder.TS.TraceEvent(TraceEventType.Error, "LedDisplayIfValidChanged received unsupported value {0}", e);
                    }
                }
            }
        }
    }
