/*
 * Holds one shared trace source named "EnumToSwitch", created once and read through a static
 * property.
 */
using PRIRORA.Severity;

namespace PRIRORA.Assigner
{
    internal static class ConditionSerializerGroupAttribute
    {
        private static readonly SeverityTraceSource traceSource=new SeverityTraceSource("EnumToSwitch");

        
        public static SeverityTraceSource ClearServer
        {
            get
            {
                return ConditionSerializerGroupAttribute.traceSource;
            }
        }
    }
}
