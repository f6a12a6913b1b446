using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer
{
    ///<summary>
    /// A class to indicate in a limited way when a console config is in progress
    ///</summary>
    internal class ConnectionProvider : AssignerFunction
    {
        /// <summary>
        /// activeSession is raised when config begins, and parentLock when it completes.
        /// </summary>
        public enum SymbolResolver
        {
            activeSession,
            parentLock
        }

        ///<summary>The trace source for this function.</summary>
        private static readonly SeverityTraceSource managerID = new SeverityTraceSource("ConsoleConfigInProgressAssignerFunction", System.Diagnostics.SourceLevels.Information);

        ///<summary>See if the console is in progress.</summary>
        private bool parentOutput;

        /// <summary>
        /// A simple constructor.
        /// </summary>
        public ConnectionProvider()
            : base("Console Config In Progress", AssignerRegularity.PerConsole | AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off,
                   InputValidity.InputValidUnknown, OutputValidity.OutputValidUnknown, DisplayUnits.DisplayUnitsUnknown,
                   LedColourType.Red, true)
        {
        }

        /// <summary>
        /// Our EventArgs.
        /// </summary>
        public class LineToken : EventArgs
        {
            #region #### properties ############################################################################

            ///<summary>
            /// The current state of the console.
            ///</summary>
            private SymbolResolver activeSession;

            #endregion

            #region #### constructor ###########################################################################

            ///<summary>
            /// A simple constructor.
            ///</summary>
            ///<param name="token">The new state of the console.</param>
            public LineToken(SymbolResolver token)
            {
                State = token;
            }

            /// <summary>
            /// The current state of the console.
            /// </summary>
            public SymbolResolver State
            {
                get { return activeSession; }
                private set { activeSession = value; }
            }
            #endregion
        }

        //# Event Handlers #################################################################################

        ///<summary>
        /// Raised when the console enters or leaves "config in progress" mode.
        ///</summary>
        public event EventHandler<LineToken> idCount;

        /// <summary>
        /// Raise a event to say we are active or not.
        /// </summary>
        private void ToggleEmulator(SymbolResolver token)
        {
            // Handlers run on the thread that delivered the input. With none attached, nothing
            // happens.
            idCount?.Invoke(this, new LineToken(token));
        }

        #region #### functions & methods ##################################################################

        /// <summary>
        /// Perform our input processing.
        /// </summary>
        /// <param name="e">The input to this input processor.</param>
        protected override void Input(ValueEventArgs e)
        {
            // Non-switch input is traced as an error and otherwise ignored, leaving the flag and
            // LED untouched.
            if (!(e is SwitchValueEventArgs switchEvent))
            {
                managerID.TraceEvent(TraceEventType.Error, 0,
                                        "Input: Expected a switch value but got {0}", e);
                return;
            }

            // Other switch values have no effect.
            switch (switchEvent.SwitchValue)
            {
                case SwitchEventType.Press:
                    managerID.TraceEvent(TraceEventType.Information, 0,
                                         "Console Config Begins.");
                    // There is no nesting count. A second Pushed without a Released raises
                    // activeSession again.
                    parentOutput = true;
                    // Listeners hear of the start before the LED turns on.
                    ToggleEmulator(SymbolResolver.activeSession);
                    SendToDisplays(LedValueEventArgs.On);
                    break;
                case SwitchEventType.Release:
                    // Completion is raised only after a matching Pushed, so a stray Released never
                    // announces an end that did not begin.
                    if (parentOutput)
                    {
                        managerID.TraceEvent(TraceEventType.Information, 0,
                                             "Console Config Complete.");
                        ToggleEmulator(SymbolResolver.parentLock);
                    }
                    // The flag is cleared and the LED turned off on every Released, matched or
                    // not, so the display always ends up off.
                    parentOutput = false;
                    SendToDisplays(LedValueEventArgs.Off);
                    break;
            }
        }

        #endregion
    }
}
