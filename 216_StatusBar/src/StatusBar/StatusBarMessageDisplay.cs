/*
 * Implements IUserMessageDisplay by tracing each user message and passing it to StatusBarManager,
 * which caches or forwards it.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace StatusBar
{
    public class StatusBarMessageDisplay : IUserMessageDisplay
    {
        void IUserMessageDisplay.DisplayUserMessage(MsgEventArgs message)
        {
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information,0, "StatusBarMessageDisplay gets message {0}", message.Message);
            
            StatusBarManager.SendMessage(message);
        }
    }
}
