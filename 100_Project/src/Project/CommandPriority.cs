/*
 * Defines two command priority levels; Normal is first, so it is the enum's default value.
 */
namespace PRIRORA.ProjectLib
{
    enum CommandPriority { Normal, High }
}
