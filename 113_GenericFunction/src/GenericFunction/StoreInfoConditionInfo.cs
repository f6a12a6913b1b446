/*
 * Holds one public, reassignable static trace source named EnumGenericAssignerFunction.
 */
namespace PRIRORA.GenericFunctionLib
{
    internal static class StoreInfoConditionInfo
    {
        public static PRIRORA.Severity.SeverityTraceSource activeManager = new PRIRORA.Severity.SeverityTraceSource("EnumGenericAssignerFunction");
    }
}
