/*
 * Bridges user messages and the status bar. StatusBarMessageDisplay sends every user message
 * through StatusBar.SendMessage. StatusBarMessageReporter.Init assigns a control to the
 * per-console StatusBarListener function, then relays messages from the "Combined Status" function
 * through it as values.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.StatusBarLib {
    public class StatusBarMessageDisplay : IUserMessageDisplay {
        void IUserMessageDisplay.DisplayUserMessage(MsgEventArgs msg) {
            StatusBar.SendMessage(msg);
        }
    }

    public class StatusBarMessageReporter : Singleton<StatusBarMessageReporter> {
        public void Init() {
            var acd = new AutoEventAssignerControl("StatusBarReporterControl");
            Assigner.TheAssigner.AssignById(acd, new NetworkFunctionId("StatusBarListener", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Unknown));
            
            
            // The forwarding control only relays; acd is the control that actually sends on the
            // network.
            var ac = new ForwardingControl("StatusBarListenerControl", acd);
            Assigner.TheAssigner.AssignByName(ac, "Combined Status", AssignerRegularity.PerConsole, 0, 0);
        }

        private class ForwardingControl : AssignerControl {
            private readonly AssignerControl target;

            public ForwardingControl(string nameToken, AssignerControl reg)
                : base(nameToken, AssignerRegularity.PerConsole, 0) {
                target = reg;
            }

            public override void DisplayMessage(MsgEventArgs m) {
                // Null messages are dropped rather than wrapped.
                if (m != null) {
                    target.Send(new MsgValueEventArgs(m));
                }
            }

            public override void Display(ValueEventArgs e) {}
            public override void Prepare(PrepareEventArgs e) {}
        }
    }
}
