using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;

namespace StatusBar
{
    /// <summary>
    /// Forwards all user messages to the status bar.
    /// The App Interface will ask any control that implements IUserMessageDisplay to
    /// attempt to display user messages. This object has the opportunity to become
    /// that user message display.
    /// 
    /// This merely implements the IUserMessageDisplay interface. The StatusBar handles
    /// the actual message display.
    /// </summary>
    public class ToolboxTokenServerLayout : IUserMessageDisplay
    {
        public ToolboxTokenServerLayout()
        { }

        #region IUserMessageDisplay Members

        /// <summary>
        /// Explicit implementation, so callers reach it only through an IUserMessageDisplay
        /// reference.
        /// </summary>
        void IUserMessageDisplay.DisplayUserMessage(MsgEventArgs eventArgs)
        {
            // Traced at Verbose before QuoteReference, which logs the same message again at its
            // own severity.
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Verbose, 0, "StatusBarMessageDisplay gets message {0}", eventArgs.Message);
            ToolboxScopeServerLayout.QuoteReference(eventArgs);
        }

        #endregion
    }
}
