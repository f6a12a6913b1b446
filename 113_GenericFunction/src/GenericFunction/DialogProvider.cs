/*
 * A two-valued int enum that ToolboxProvider.DeleteNetwork takes as its last argument.
 */
namespace PRIRORA.GenericFunctionLib
{
    public enum DialogProvider : int
    {
        childHandler = 0,
        sessionPosition = 1
    }
}
