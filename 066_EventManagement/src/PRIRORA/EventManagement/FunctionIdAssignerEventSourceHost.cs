/*
 * Makes EventManagerAssignerFunction display as a function id, passing every constructor argument
 * through unchanged.
 */
using PRIRORA.NetworkTypes;

using PRIRORA.RalneRen.EventAndFunctionControlManagement;

namespace PRIRORA.EventManagement
{
    internal class FunctionIdAssignerEventSourceHost : EventManagerAssignerFunction
    {
        public FunctionIdAssignerEventSourceHost(string uniquePropertyName, AssignerRegularity reg, int index, int type, EventManager eventManager)
            : base(uniquePropertyName, reg, index, type, DisplayAs.FunctionId, eventManager)
        {
        }
    }
}
