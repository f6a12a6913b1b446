/*
 * Extension methods that assign a control through the shared assigner, either to the common
 * no-function id or to a function id built from the control's own id.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.ClientControl
{
    public static class AssignerControlExtensions
    {
        public static void AssignToNoFunction(this AssignerLib.AssignableControl control)
        {
            Assigner.TheAssigner.AssignById(control, CommonFunctionIds.NoFunctionId);
        }

        public static void AssignToCorrespondingFunction(this AssignerLib.AssignableControl control, AssignerFunctionLocation functionLocation = AssignerFunctionLocation.Here)
        {
            var controlId = control.Id;
            // The control id's parts are copied unchanged; only the location comes from the
            // caller, defaulting to Here.
            var functionId = new NetworkFunctionId(controlId.Name, controlId.Regularity, controlId.Regular, controlId.Index, functionLocation);
            Assigner.TheAssigner.AssignById(control, functionId);
        }
    }
}
