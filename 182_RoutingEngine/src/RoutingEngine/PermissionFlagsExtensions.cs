/*
 * HasFlags is true only when every bit of required is set in flags, so a zero mask always passes.
 */
namespace PRIRORA.RoutingEngine
{
    public static class PermissionFlagsExtensions
    {
        public static bool HasFlags(this CommandSetServerLayout flags, CommandSetServerLayout required)
        {
            // For example, flags 0110 with required 0100 give true, while required 1100 gives
            // false.
            return (flags & required) == required;
        }
    }
}
