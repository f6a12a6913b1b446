/*
 * Routes each DAW path's straight-through functions to the DAW number currently chosen for that
 * path. Work runs in two phases. First, DisposeGroup is called once per function name while
 * mapping is inactive. It creates one function per DAW path, with matching function and control
 * ids, and assigns each control to no function. Then QuoteActivity switches mapping on, subscribes
 * to the StubScope's change event and assigns every path. After that, each change event reassigns
 * only the affected path. Any later attempt to add functions fails an assertion and is ignored.
 */
namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.AssignerLib;
    using PRIRORA.DawControl;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    class XmlFileTree
    {
        static readonly SeverityTraceSource MidiTrace = new SeverityTraceSource("DawPortToDawFunctionMapper");
        /// <summary>
        /// Read once at type initialisation, so the global assigner must already exist when this
        /// class is first used.
        /// </summary>
        static readonly FunctionId none = Assigner.TheAssigner.NoFunction.Id;
        bool mappingActive;
        /// <summary>
        /// Keyed by DAW path; each list holds one function per name added, in the order
        /// DisposeGroup was called.
        /// </summary>
        readonly Dictionary<int, List<StraightThroughFunction>> dawFunctions;
        readonly StubScope dawNumberSource;

        public XmlFileTree(StubScope dawNumberSource)
        {
            this.dawNumberSource = dawNumberSource;
            this.mappingActive = false;
            this.dawFunctions = new Dictionary<int, List<StraightThroughFunction>>();
            // Pre-creates an empty list for every DAW path, so the dictionary lookups below find
            // every regular.
            foreach (int daw in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerControlledDaw))
            {
                dawFunctions.Add(daw, new List<StraightThroughFunction>());
            }
        }

        /// <summary>
        /// Creates a straight-through function for every DAW path and assigns it to no function.
        /// </summary>
        /// <param name="functionName">The function name.</param>
        /// <param name="index">The function index.</param>
        public void DisposeGroup(string functionName, int index = 0)
        {
            // New functions may be added only before activation; the guard prevents paths that
            // would never get an initial assignment.
            if (mappingActive)
            {
                PriroraAssert.Assert(false, "DawPortToDawFunctionMapper.CreateDawFunctions: Attempt to add new function \"" + functionName + "\" but mapping is already active");
                return;
            }

            foreach (int daw in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerControlledDaw))
            {
                StraightThroughFunction function = new StraightThroughFunction(new FunctionId(functionName, AssignerRegularity.PerControlledDaw, daw, index), new ControlId(functionName, AssignerRegularity.PerControlledDaw, daw, index));
                // Leaves the control unassigned until activation decides its DAW.
                Assigner.TheAssigner.AssignById(function.ControlId, none);
                dawFunctions[daw].Add(function);
            }
        }

        /// <summary>
        /// Activates the mapping, registers for DAW number change events and assigns the functions of every DAW path.
        /// </summary>
        public void QuoteActivity()
        {
            // Set before subscribing, so no function can be added once events start arriving.
            mappingActive = true;
            dawNumberSource.firstHandler += OnDawNumChanged;
            foreach (int daw in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerControlledDaw))
            {
                AssignDawFunctions(daw);
            }
        }

        /// <summary>
        /// Reacts on changes of the DAW number by assigning the functions of the DAW path appropriately.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments (a <see cref="DawNumEventArgs"/>).</param>
        void OnDawNumChanged(object sender, EventArgs e)
        {
            // Only DawNumEventArgs carry a path number; any other arguments are traced as an error
            // and cause no reassignment.
            if (e is DawNumEventArgs eventArgs)
            {
                int daw = eventArgs.Daw;
                AssignDawFunctions(daw);
            }
            else
            {
                MidiTrace.TraceEvent(TraceEventType.Error, 0, "DawFirstPortChanged called with invalid EventArgs {0}.", e);
            }
        }

        void AssignDawFunctions(int dawPath)
        {
            // Asks the source which DAW the path currently maps to; null means none.
            int? daw = dawNumberSource.ReplaceCondition(dawPath);
            // dawPath must be one of the PerControlledDaw regulars, because any other key makes
            // the indexer throw KeyNotFoundException.
            foreach (StraightThroughFunction function in dawFunctions[dawPath])
            {
                ControlId controlId = function.ControlId;
                // Keeps the name and index and swaps in the mapped DAW. For example, path 2 mapped
                // to DAW 3 routes control (X, path 2) to function (X, DAW 3); an unmapped path
                // goes to no function.
                FunctionId functionId = daw.HasValue ? new FunctionId(function.FunctionId.Name, AssignerRegularity.PerControlledDaw, daw.Value, function.FunctionId.Index) : none;
                Assigner.TheAssigner.AssignById(controlId, functionId);
            }
        }
    }
}
