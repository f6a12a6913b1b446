/*
 * A leaf reference token pairing one control id with an optional function id; a null function id
 * becomes a placeholder when groups are built.
 */
using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment
{
    internal class SingleReferenceToken : ReferenceToken
    {
        private readonly ControlId controlId;
        private readonly NetworkFunctionId functionId;

        public SingleReferenceToken(ControlId controlId, NetworkFunctionId functionId = null)
        {
            this.controlId = controlId;
            this.functionId = functionId;
        }

        public ControlId ControlId => controlId;

        public NetworkFunctionId FunctionId => functionId;
    }
}
