/*
 * Creates an event control for controlId and a straight-through function for functionId that is
 * wired to it, so values pass directly between the two. After construction, only their ids are
 * exposed.
 */
using FrontPanel.Shared;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared
{
    public class StraightThroughFunctionControlPair
    {
        private readonly EventAssignerControl control;
        private readonly AssignerFunction function;

        public StraightThroughFunctionControlPair(FunctionId functionId, ControlId controlId)
        {
            control = new EventAssignerControl(controlId);
            function = new StraightThroughFunction(functionId, control);
        }

        public FunctionId FunctionId
        {
            get { return function.Id; }
        }
        public ControlId ControlId
        {
            get { return control.Id; }
        }
    }
}
