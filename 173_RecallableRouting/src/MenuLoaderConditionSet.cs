/*
 * Declares converting an Address to a BookmarkSerializerConditionSet and back, where the reverse
 * lookup may yield null.
 */
using PRIRORA.SolraLor;

namespace RecallableRouting
{
    interface MenuLoaderConditionSet
    {
        BookmarkSerializerConditionSet AttachDialog(Address address);
        Address? DeployCommand(BookmarkSerializerConditionSet compObj);
    }
}
