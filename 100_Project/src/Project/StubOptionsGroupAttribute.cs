/*
 * Pairs a requested project item with its request type. ToString joins the item's Name() and the
 * type with a colon, so RequestedItem must be set first.
 */
namespace Project
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;

    class StubOptionsGroupAttribute
    {
        public IProjectItem RequestedItem { get; set; }
        public RequestType ItemRequestType { get; set; }

        public override string ToString()
        {
            return RequestedItem.Name() + ":" + ItemRequestType;
        }
    }
}
