using System;
using System.Diagnostics;

using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Function for MonitorSectionExternalSourceLabel.
    /// </summary>
    /// <seealso cref="SolutionInfo" />
    internal class SolutionInfo : TextGenericFunction
    {
        /// <summary>
        /// The trace source.
        /// </summary>
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("MonitorSectionExternalSourceLabelFunction", SourceLevels.Warning);

        /// <summary>
        /// The name.
        /// </summary>
        private static readonly string[] Names = { "MonL", "Mon Label" };

        /// <summary>
        /// Keep a reference to the processing block passed to us, used to update the monitor source name.
        /// </summary>
        private readonly ProcessingBlock processingBlock;

        /// <summary>
        /// Keep a local reference to the source name labeller we are using for name changed notification.
        /// </summary>
        private readonly RoutedSourceNameLabeller routedSourceNameLabeller;

        /// <summary>
        /// The socket id.
        /// </summary>
        private readonly int socketId;

        /// <summary>
        /// The external source.
        /// </summary>
        private readonly int externalSource;

        /// <summary>
        /// Identifier for the monitor source used to actually update the source name.
        /// </summary>
        /// <remarks>
        /// Defaults to <c>ChSelect + 1</c>.
        /// </remarks>
        private readonly int monitorSourceId;

        /// <summary>
        /// Initialises a new instance of the <see cref="SolutionInfo" /> class.
        /// </summary>
        /// <param name="assignerName">
        /// The assigner name.
        /// </param>
        /// <param name="visibility">
        /// The assigner visibility.
        /// </param>
        /// <param name="socket">
        /// The socket.
        /// </param>
        /// <param name="chSelect">
        /// Value for parameter "ChSelect".
        /// </param>
        /// <param name="labeller">
        /// The routed source name labeller.
        /// </param>
        /// <param name="block">
        /// The processing block.
        /// </param>
        /// <param name="source">
        /// The external source.
        /// </param>
        public
            SolutionInfo(
                string assignerName,
                AssignerRegularity visibility,
                int socket,
                int chSelect,
                RoutedSourceNameLabeller labeller,
                ProcessingBlock block,
                int source = 0)
            : base(new TextValueEventArgs(string.Empty), false)
        {
            // Trace at Verbose is only emitted when the source level is raised above the Warning
            // default set on the trace source.
            Trace.TraceEvent(
                TraceEventType.Verbose,
                0,
                $"Creating Function for {assignerName}, {visibility}, {socket}, {chSelect}");

            // Fields are assigned before SetFunctions so that any callback raised while wiring the
            // functions sees the labeller and block already set.
            routedSourceNameLabeller = labeller;
            processingBlock = block;
            socketId = socket;
            externalSource = source;
            // The monitor source id is one-based while chSelect is zero-based, so a chSelect of 0
            // addresses monitor source 1.
            monitorSourceId = chSelect + 1;

            // Text values are kept in the showfile as a local name, so a user label survives a
            // reload while the routed name is always fetched live.
            SetFunctions(
                new SourceLabelAssignerFunction(assignerName, visibility, socket, chSelect, Names, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.LocalNameStorage),
                new NoGenericGrouping(this));

            // The subscription is never removed, so the labeller keeps this function reachable for
            // its own lifetime. The labeller is dereferenced here without a null check, although
            // GetRoutedName tests it for null.
            routedSourceNameLabeller.RoutedSourceNameChanged += new EventHandler(OnRoutedSourceNameChanged);
        }

        /// <summary>
        /// Generates the name using Hardware State or every Generic Function state.
        /// </summary>
        /// <returns>
        /// The name.
        /// </returns>
        public string BatchBuildNode()
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, $"GetSourceNameLabel");

            // An empty or whitespace stored label falls back to the routed source name.
            return GetSourceLabelFromDisplayValue(CurrentTextValue);
        }

        /// <summary>
        /// Update source name hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            Trace.TraceEvent(
                TraceEventType.Verbose,
                0,
                $"UpdateHardware update monitor source name for monitor {socketId} source {monitorSourceId}");

            // The block is tested as a main monitor first; a block that matched both types would
            // take this branch only.
            var mainMonitor = processingBlock as VectorType;
            if (mainMonitor != null)
            {
                Trace.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    $"Updating main monitor from external source number {externalSource}");
                // Main monitors need the external source number as well as the monitor source id;
                // studio monitors take only the id.
                mainMonitor.NavigateEditor(externalSource, monitorSourceId);
                return;
            }

            var studioMonitor = processingBlock as PathTree;
            if (studioMonitor != null)
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "Updating studio monitor");
                studioMonitor.BuildVector(monitorSourceId);
                return;
            }

            // Any other block type leaves the hardware name unchanged and only logs a warning.
            Trace.TraceEvent(
                TraceEventType.Warning,
                0,
                $"Unable to update monitor source name for monitor {socketId} source {monitorSourceId}");
        }

        /// <summary>
        /// Gets the name of the routed if the labeller exists.
        /// </summary>
        private string GetRoutedName()
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "GetRoutedName");

            if (routedSourceNameLabeller != null)
            {
                return routedSourceNameLabeller.GetRoutedSourceName();
            }

            return string.Empty;
        }

        /// <summary>
        /// Handles routed source name changes.
        /// </summary>
        private void OnRoutedSourceNameChanged(object sender, EventArgs e)
        {
            Trace.TraceEvent(
                TraceEventType.Verbose,
                0, "RoutedSourceNameChanged - " + CurrentTextValue.TxtValue);

            // Only a blank user label shows the routed name, so a routed name change is pushed to
            // the assigner only then; a user label hides it.
            if (string.IsNullOrWhiteSpace(CurrentTextValue.TxtValue))
            {
                RefreshAssignerFunction();
            }
        }

        /// <summary>
        /// Converts the display value to a source label.
        /// </summary>
        protected string GetSourceLabelFromDisplayValue(ValueEventArgs displayValue)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "GetSourceLabelFromDisplayValue");

            // If we have been assigned a textual display value that isn't empty, we'll use it..
            var currentValue = displayValue as TextValueEventArgs;
            // Whitespace-only labels count as empty, so "  " shows the routed name rather than
            // blanks.
            if (currentValue != null && !string.IsNullOrWhiteSpace(currentValue.TxtValue))
            {
                Trace.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    $"     Returning {currentValue.TxtValue}");
                return currentValue.TxtValue;
            }

            // ..otherwise, use the routed name
            Trace.TraceEvent(TraceEventType.Verbose, 0, "     Returning the routed name");
            return GetRoutedName();
        }

        /// <summary>
        /// Converts between source label and textual display value.
        /// </summary>
        /// <seealso cref="TextGenericAssignerFunction" />
        private sealed class SourceLabelAssignerFunction : TextGenericAssignerFunction
        {
            /// <summary>
            /// The generic function instance.
            /// </summary>
            private readonly SolutionInfo parentFunction;

            /// <summary>
            /// Initialises a new instance of the <see cref="SourceLabelAssignerFunction" /> class.
            /// </summary>
            public SourceLabelAssignerFunction(
                string assignerName,
                AssignerRegularity visibility,
                int socket,
                int chSelect,
                string[] names,
                TextGenericFunction function)
                : base(assignerName, visibility, socket, chSelect, names, function)
            {
                // If the function passed in is not a SolutionInfo, parentFunction stays null and
                // ConvertToOutput will throw.
                parentFunction = function as SolutionInfo;
            }

            /// <summary>
            /// Converts the given display value to an output value.
            /// </summary>
            public override ValueEventArgs ConvertToOutput(
                ValueEventArgs currentDisplayVal,
                ValueEventArgs currentUngroupedVal,
                ValueEventArgs currentVal) =>
                new TextValueEventArgs(parentFunction.GetSourceLabelFromDisplayValue(currentDisplayVal));
        }
    }
}
