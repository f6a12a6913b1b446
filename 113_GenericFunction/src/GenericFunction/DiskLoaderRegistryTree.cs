/*
 * Returns current unchanged from both ExtractBuilder and DisposeDirectory, ignoring the change and
 * previous values, and always passes true and false to the base constructor.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class DiskLoaderRegistryTree : QueueSerializerRegistryTree
    {
        public DiskLoaderRegistryTree(DeploymentTokenRegistryTree owner) : base(owner, true, false)
        {

        }


        protected override ValueEventArgs ExtractBuilder(ValueEventArgs change, ValueEventArgs previous, ValueEventArgs current, bool applyThreshold)
        {
            return current;
        }

        protected override ValueEventArgs DisposeDirectory(ValueEventArgs change, ValueEventArgs previous, ValueEventArgs current)
        {
            return current;
        }
    }
}
