/*
 * Feeds user messages into the shared status-bar list. A private receiving control with empty
 * Display and Prepare is assigned, via the assigner, to the "Combined Status" function and names
 * this view model as its default message display; each message that reaches DisplayUserMessage
 * becomes a StatusBarListEntry prepended to the singleton StatusBarList.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.ViewModel.StatusBar
{
    public class StatusBarListViewModel : UIFramework.ViewModel, IUserMessageDisplay
    {
        private class ReceivingControl : AssignerControl
        {
            public ReceivingControl(string name) : base(name, AssignerRegularity.PerConsole, 0, 0) { }
            public override void Display(ValueEventArgs e) { }
            public override void Prepare(PrepareEventArgs e) { }
        }

        private readonly AssignerControl _assignerControl = new ReceivingControl("StatusBarListReceivingControl");

        private static readonly SeverityTraceSource _trace = new SeverityTraceSource("StatusBarListVM", true);

        public StatusBarListViewModel()
        {
            _assignerControl.SetDefaultMessageDisplay(this);

            AssignerLib.Assigner.TheAssigner.AssignById(_assignerControl.Id, AssignerControlLocation.Here, new FunctionId("Combined Status", AssignerRegularity.PerConsole, 0, 0), AssignerFunctionLocation.Here);
        }


        /// <summary>
        /// Every instance exposes the same singleton collection, so all list views show identical
        /// entries.
        /// </summary>
        public ObservableCollection<StatusBarListEntry> TheStatusBarList { get { return Singleton<StatusBarList>.Instance.StatusBarMsgList; } }

        void IUserMessageDisplay.DisplayUserMessage(MsgEventArgs msgArgs)
        {
            if (!ProcessUtil.IsInDevelopmentMode)
            {
                if (msgArgs is DebugMsgEventArgs || msgArgs is DebugErrorMsgEventArgs)
                {
                    return;
                }
            }

            _trace.TraceEvent(TraceEventType.Verbose, 0, "Status bar list adding to status list the message \"{0}\"", msgArgs.Message);

            var msgPrefix = MsgPrefix.GetMsgPrefix(msgArgs);
            var message = msgPrefix + msgArgs.Message;

            // A duration of zero seconds marks the entry persistent until acknowledged; any other
            // duration, negative included, gives a non-persistent entry.
            var isPersistent = msgArgs.Duration.GetDurationInSeconds() == 0;

            // The runtime type, not the declared one, is what MsgColour matches to choose the
            // entry's colour.
            var msgType = msgArgs.GetType();

            var statusBarListEntry = new StatusBarListEntry(message, msgType, isPersistent);

            Singleton<StatusBarList>.Instance.AddMessage(statusBarListEntry);
        }

    }
}
