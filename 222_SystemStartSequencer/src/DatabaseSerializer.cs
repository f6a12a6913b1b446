/*
 * Enumerates three values; Unknown is zero, so it is the default.
 */
namespace SystemStartSequencer
{
    public enum PluginAttribute
    {
        Unknown = 0,
        x86 = 1,
        x64OrUnknown = 2,
    }
}
