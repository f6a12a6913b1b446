using PRIRORA.Severity;

namespace GenericFunction
{
    static class DriveSiteActivityQueue
    {
        /// <summary>
        /// One instance shared by all callers, created at type initialization.
        /// </summary>
        public static SeverityTraceSource queryHeader
            = new SeverityTraceSource("EnumGenericAssignerFunction");
    }
}
