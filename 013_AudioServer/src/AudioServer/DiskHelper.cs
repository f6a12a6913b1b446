namespace AudioServer
{
    using System;
    using System.Diagnostics;
    using PRIRORA.Severity;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Class to determine the status of ConsoleConfig Changes in progress
    /// </summary>
    internal class DiskHelper : AssignerFunction
    {
        /// <summary>
        /// Flag is set during Config In Progress
        /// </summary>
        private bool configInProgress;

        /// <summary>
        /// Tracing for this class.
        /// </summary>
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("ConsoleConfigInProgressAssignerFunction", SourceLevels.Information);

        /// <summary>
        /// Initializes a new instance of the <see cref="DiskHelper"/> class.
        /// </summary>
        public DiskHelper() : base("Console Config In Progress", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch, PRIRORA.NetworkTypes.LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
        }

        /// <summary>
        /// Event to indicate console config change being started or completed
        /// </summary>
        public event EventHandler<WindowProvider> ConfigStateChanged;

        /// <summary>
        /// callback for console config In Progress change
        /// </summary>
        /// <param name="state">the state of the console config change</param>
        private void OnConfigStateChanged(SymbolInfo state)
        {
            // The handler is copied to a local first, so that unsubscribing on another thread
            // between the check and the call cannot leave it null.
            EventHandler<WindowProvider> handler = this.ConfigStateChanged;
            if (handler != null)
            {
                handler(this, new WindowProvider(state));
            }
        }

        /// <summary>
        /// Method to receive a value update, and update its state.
        /// </summary>
        /// <param name="e">The switch value arguments.</param>
        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            // Only switch input is handled here; any other value is traced as an error and changes
            // nothing.
            SwitchValueEventArgs switchValueEventArgs = e as SwitchValueEventArgs;
            if (switchValueEventArgs != null)
            {
                if (switchValueEventArgs.SwitchValue == SwitchEventType.Press)
                {
                    //Start
                    Trace.TraceEvent(TraceEventType.Information, 0, "Console Config Begins.");
                    // The flag is set before listeners are told, so the state is already marked in
                    // progress while they run.
                    this.configInProgress = true;
                    this.OnConfigStateChanged(SymbolInfo.Started);
                    this.SendToDisplays(PRIRORA.NetworkTypes.LedValueEventArgs.On);
                }
                else if (switchValueEventArgs.SwitchValue == SwitchEventType.Release)
                {
                    //End
                    if (this.configInProgress)
                    {
                        Trace.TraceEvent(TraceEventType.Information, 0, "Console Config Complete.");
                        this.OnConfigStateChanged(SymbolInfo.Completed);
                    }

                    // The flag is cleared and the LED turned off on every release, even one with
                    // no change in progress.
                    this.configInProgress = false;
                    this.SendToDisplays(PRIRORA.NetworkTypes.LedValueEventArgs.Off);
                }
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Input: Expected a switch value but got {0}", e);
            }
        }

        /// <summary>
        /// Container class for consoleConfig progress event argument data
        /// </summary>
        //defined as class to allow for interrrogation of the 'State' from casted argument
        public class WindowProvider : System.EventArgs
        {
            /// <summary>
            /// Member variable to hold the state of the Console Config In Progress Assigner
            /// </summary>
            private SymbolInfo state;

            /// <summary>
            /// Initializes a new instance of the <see cref="WindowProvider" /> class.
            /// Constructor to set the Assigner state
            /// </summary>
            /// <param name="state">The assigner state</param>
            public WindowProvider(SymbolInfo state)
            {
                this.State = state;
            }

            /// <summary>
            /// Gets the Console Config In Progress state to notify the Start of Config or the End of Config
            /// </summary>
            /// <value>
            /// The console config assigner state.
            /// </value>
            public SymbolInfo State
            {
                get
                {
                    return this.state;
                }

                private set
                {
                    this.state = value;
                }
            }
        }

        /// <summary>
        /// Enumerated type to represented the Start/End states of Console Config
        /// </summary>
        public enum SymbolInfo
        {
            /// <summary>
            /// Signals the start of Config
            /// </summary>
            Started,

            /// <summary>
            /// Signals the end of Config
            /// </summary>
            Completed
        }
    }
}
