/*
 * Builds one toolbar function and, for each network id passed in, a control assigned to that id,
 * so that a message reaching any of those controls is re-sent from the shared function. The static
 * list holds every control created by any instance. Each control ignores incoming values and
 * answers a prepare by sending true.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;

namespace StatusBar
{
    public class AspectAspectToken
    {
        static readonly List<CombinerControl> controls = new List<CombinerControl>();

        public AspectAspectToken(FunctionId functionId, params NetworkFunctionId[] networkIds)
        {
            var i = new CombinerFunction(functionId);
            foreach (NetworkFunctionId id in networkIds)
            {
                var c = new CombinerControl(i);
                AspectAspectToken.controls.Add(c);
                // Each control is assigned at the location carried by its own network id.
                Assigner.TheAssigner.AssignById(c, id, id.Location);
            }
        }

        private class CombinerControl : AssignerControl
        {
            private readonly CombinerFunction function;
            /// <summary>
            /// Shared by all combiner controls, so ids run 1, 2, 3 in creation order across every
            /// instance.
            /// </summary>
            static int nextId = 1;

            public CombinerControl(CombinerFunction combinerFunction) : base("Status Bar Combiner", AssignerRegularity.FilterSeq, nextId++, 0)
            {
                function = combinerFunction;
            }
            public override void DisplayMessage(MsgEventArgs m)
            {
                function.AllSendMessage(m);
            }
            public override void Display(ValueEventArgs e)
            {
            }

            public override void Prepare(PrepareEventArgs e)
            {
                this.Send(BoolValueEventArgs.True);
            }
        }

        private class CombinerFunction : AssignerFunction
        {
            public CombinerFunction(FunctionId functionId) : base(functionId, DisplayAs.Toolbar, null, InputValidity.Unrequired, OutputValidity.Unrequired, DisplayUnits.None, LedColourType.Solid, true) { }

            protected override void Input(ValueEventArgs e)
            {
            }
        }
    }
}
