/*
 * StatusBarAssigners builds one shared source function from functionId and, for each network
 * function id, a combiner control assigned to that id at its location. Each control relays
 * displayed messages to the shared source, so messages from several network functions reach one
 * output. On Prepare a control sends a true boolean value.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace StatusBar
{
    public class StatusBarAssigners
    {
        private class StatusBarCombinerControl : AssignerControl
        {
            private readonly StatusBarSourceFunction target;

            public StatusBarCombinerControl(StatusBarSourceFunction target) :
                base("Status Bar Combiner", AssignerRegularity.SupportsSourcesMask, nextNumber++, 0)
            {
                this.target = target;
            }

            /// <summary>
            /// A static counter shared by every control, so each one gets a distinct number
            /// starting at 1.
            /// </summary>
            static int nextNumber = 1;

            public override void DisplayMessage(MsgEventArgs m)
            {
                target.AllSendMessage(m);
            }

            public override void Display(ValueEventArgs e)
            {
            }

            public override void Prepare(PrepareEventArgs e)
            {
                Send(BoolValueEventArgs.True);
            }
        }

        private class StatusBarSourceFunction : AssignerFunction
        {
            public StatusBarSourceFunction(FunctionId functionId) :
                base(functionId, DisplayAs.EnergyInMicrojoules, null,
                    InputValidity.Ignore, OutputValidity.Ignore, DisplayUnits.AbsoluteValue, LedColourType.StandardLed, true)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// Static, so controls from every instance stay referenced; nothing removes them.
        /// </summary>
        private static readonly List<StatusBarCombinerControl> controls =
            new List<StatusBarCombinerControl>();

        public StatusBarAssigners(FunctionId functionId, params NetworkFunctionId[] networkFunctionIds)
        {
            var toolbarSource = new StatusBarSourceFunction(functionId);

            // With no ids, the source function is still created but no control feeds it.
            foreach (var networkFunctionId in networkFunctionIds)
            {
                var control = new StatusBarCombinerControl(toolbarSource);
                controls.Add(control);

                Assigner.TheAssigner.AssignById
                    (control, networkFunctionId, networkFunctionId.Location);
            }
        }
    }
}
