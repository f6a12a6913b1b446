/*
 * Enum of five values numbered 0 to 4 in declaration order, each tagged with a Description string
 * readable through reflection.
 */
using System.ComponentModel;

namespace AudioServer;

internal enum NodeContext
{
    [Description("Init")] nameToken,
    [Description("User")] reasonCount,
    [Description("Showfile")] syncObjectLength,
    [Description("Rollback")] activeKeywords,
    [Description("StoreAs")] activeNames,
}
