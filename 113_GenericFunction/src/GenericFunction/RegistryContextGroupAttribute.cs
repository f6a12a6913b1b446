/*
 * Holds one static trace source named "EnumGenericAssignerFunction", created before the class is
 * first used.
 */
namespace PRIRORA.GenericFunctionLib
{
    using PRIRORA.Severity;

    static class RegistryContextGroupAttribute
    {
        public static SeverityTraceSource handlerCount = new SeverityTraceSource("EnumGenericAssignerFunction");
    }
}
