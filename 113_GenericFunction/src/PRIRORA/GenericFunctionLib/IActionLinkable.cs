/*
 * Exposes a settable partner assigner function used for action linking.
 */
namespace PRIRORA.GenericFunctionLib
{
    public interface IActionLinkable
    {
        GenericAssignerFunction LinkedPartner { get; set; }
    }
}
