/*
 * Joins several status bar network functions into one combined function. Each listed bar function
 * gets its own control assigned to it, and every message a bar displays is forwarded through the
 * shared combiner function. A true input on any combiner function makes every control, across all
 * combiners, send true back to its bar. Controls also send true whenever they are prepared.
 */
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using PRIRORA.Severity;

namespace PRIRORA.StatusBarLib {
    public class StatusBarCombiner {
        /// <summary>
        /// Static, so it holds the controls from every StatusBarCombiner built and
        /// CombinerFunction.Input signals all of them.
        /// </summary>
        private static readonly List<CombinerControl> controls = new List<CombinerControl>();

        public StatusBarCombiner(FunctionId combinerFuncId, params NetworkFunctionId[] barFuncs) {
            // One CombinerFunction is shared by all the controls made in this constructor call.
            var combinerAssignerFunction = new CombinerFunction(combinerFuncId);
            foreach (NetworkFunctionId statusBarFunctionId in barFuncs) {
                var statusBarControl = new CombinerControl(combinerAssignerFunction);
                controls.Add(statusBarControl);
                Assigner.TheAssigner.AssignById(statusBarControl, statusBarFunctionId);
            }    
        }

        private class CombinerControl : AssignerControl {
            private readonly CombinerFunction parent;
            /// <summary>
            /// Static counter that gives each control a distinct PerAutomatic association id, starting at
            /// 1.
            /// </summary>
            private static int associationId = 1;

            public CombinerControl(CombinerFunction parent)
                : base("Status Bar Combiner", AssignerRegularity.PerAutomatic, associationId++) {
                this.parent = parent;
            }

            public override void DisplayMessage(MsgEventArgs msg) {
                parent.AllSendMessage(msg);
            }

            public override void Display(ValueEventArgs e) {
            }

            public override void Prepare(PrepareEventArgs e) {
                SendTrue();
            }

            public void SendTrue() {
                Send(BoolValueEventArgs.True);
            }
        }

        private class CombinerFunction : AssignerFunction {
            public CombinerFunction(FunctionId nameToken)
                : base(nameToken, DisplayAs.DisplayAsStatusBar) {}

            /// <summary>
            /// Only a true boolean input reaches every control's SendTrue.
            /// </summary>
            protected override void Input(ValueEventArgs e) {
                var b = e as BoolValueEventArgs;
                if (b == null || !b.BoolValue) 
				{
					return;	 // Ignore if null or False
				}

                foreach (CombinerControl c in controls) {
                    c.SendTrue();
                }
            }
        }
    }
}
