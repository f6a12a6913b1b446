/*
 * A two-valued int enum that ImageLoader.ToggleConnection takes as its context argument.
 */
namespace PRIRORA.GenericFunctionLib
{
    public enum ContextInvoker : int
    {
        childHandler = 0,
        sessionPosition = 1
    }
}
