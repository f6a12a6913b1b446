/*
 * Declares two read-only integer properties that every implementer must expose.
 */
namespace AssignerGroups.Debugger
{
    interface LineOptions
    {
        int JoinXmlFile { get; }
        int FindPane { get; }
    }
}
