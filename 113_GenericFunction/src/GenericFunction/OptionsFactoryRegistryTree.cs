/*
 * Exposes one static trace source, created when the type is first initialised, to code within this
 * assembly.
 */
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    internal static class OptionsFactoryRegistryTree
    {
        public static SeverityTraceSource urlList = new SeverityTraceSource("EnumGenericAssignerFunction", true);
    }
}
