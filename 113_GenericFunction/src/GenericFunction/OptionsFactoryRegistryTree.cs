using PRIRORA.Severity;

namespace GenericFunction
{
    internal static class OptionsFactoryRegistryTree
    {
        /// <summary>
        /// Shared trace source for enum assigners.
        /// </summary>
        public static SeverityTraceSource urlList = new SeverityTraceSource("EnumGenericAssignerFunction", true);
    }
}
