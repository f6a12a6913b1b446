/*
 * Looks up the AssignerFunctionLocation for a FunctionId.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    public interface IProvidesFunctionsLocation
    {
        AssignerFunctionLocation GetFunctionsLocation(FunctionId functionId);
    }
}
