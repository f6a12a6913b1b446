/*
 * Shares a single static trace source, created once under a fixed name, for logging.
 */
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    static class DriveSiteActivityQueue
    {
        public static SeverityTraceSource queryHeader
            = new SeverityTraceSource("EnumGenericAssignerFunction");
    }
}
