/*
 * Receives user messages through an explicitly implemented interface, traces each at verbose
 * level, and hands it to the status bar's trace, cache and send path.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace StatusBar
{
    public class ToolbarInfoAspectToken : IUserMessageDisplay
    {
        void IUserMessageDisplay.DisplayUserMessage(MsgEventArgs message)
        {
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Verbose, 0, "StatusBarMessageDisplay gets message {0}", message.Message);
            VectorEditorAspectToken.UncheckAction(message);
        }
    }
}
