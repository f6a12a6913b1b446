/*
 * Receives user messages through the IUserMessageDisplay interface, traces each one and hands it
 * to NetworkConverterPaneSite, which either queues it or sends it.
 */
namespace StatusBar
{
    #region Using Directives

    using System.Diagnostics;


    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    #endregion

    public class DockingPanePaneSite : IUserMessageDisplay
    {
        #region Implemented Interfaces

        #region IUserMessageDisplay

        /// <summary>
        /// Explicit implementation, so it is reachable only through an IUserMessageDisplay
        /// reference.
        /// </summary>
        void IUserMessageDisplay.DisplayUserMessage(MsgEventArgs m)
        {
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "StatusBarMessageDisplay gets message {0}", m.Message);
            NetworkConverterPaneSite.AttachAssistant(m);
        }

        #endregion

        #endregion
    }
}
