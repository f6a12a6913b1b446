/*
 * Wraps grouped AssemblyManagerDriveConverter entries: each subclass gets its groups by passing
 * addresses to its collection's EnableResourceAndAddCommand, and the base class keeps those groups
 * plus a flattened view.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
    internal abstract class FunctionDriveConverter
    {
        public AssemblyManagerDriveConverter[][] Addresses { get; private set; }
        public AssemblyManagerDriveConverter[] FlattenedAddresses { get; private set; }

        protected FunctionDriveConverter(IEnumerable<AssemblyManagerDriveConverter[]> addresses)
        {
            // The groups sequence is enumerated once here, and both properties are built from this
            // array.
            Addresses = addresses.ToArray();

            // Group order is kept, but entries whose Address is not a component are dropped, so
            // this array can be shorter than all groups combined; zipping two such arrays stops at
            // the shorter one.
            FlattenedAddresses =
                Addresses.SelectMany(group => group).Where(address => address.Address.IsComponent).ToArray();
        }
    }

    internal sealed class BookmarkInvokerDriveConverter : FunctionDriveConverter
    {
        public BookmarkInvokerDriveConverter(VectorStackDriveConverter sourceCollection, IEnumerable<Address> sources)
            : base(sourceCollection.EnableResourceAndAddCommand(sources)) { }
    }

    internal sealed class ToolbarInfoDriveConverter : FunctionDriveConverter
    {
        public ToolbarInfoDriveConverter(TextFileServiceDriveConverter handlerCollection, IEnumerable<Address> details)
            : base(handlerCollection.EnableResourceAndAddCommand(details)) { }
    }
}
