/*
 * Holds one static trace source, shared by all code in the library namespace, built with the given
 * source name.
 */
using PRIRORA.UtilsLib;

using PRIRORA;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Options;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    static internal class MemoryInvokerConditionSet
    {
        public static SeverityTraceSource wrapperLength = new SeverityTraceSource("EnumGenericAssignerFunction");
    }
}
