/*
 * Contract with a single read-write FunctionContext property, LinkedPartner.
 */
using PRIRORA.GenericFunctionLib;


namespace PRIRORA.GenericFunctionLib {
    public interface ViewList {
        FunctionContext LinkedPartner { get; set; }

    }
}
