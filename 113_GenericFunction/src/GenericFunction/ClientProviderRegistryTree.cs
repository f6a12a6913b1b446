/*
 * Passes the current value through unchanged from ExtractBuilder and DisposeDirectory, so a change
 * is neither taken out of nor added to the parent. DisposeTemplate always reports the call as
 * handled and returns the children from SearchConfig as an array.
 */
using PRIRORA.NetworkTypes;
using System.Collections.ObjectModel;
using System.Linq;

namespace PRIRORA.GenericFunctionLib
{
    public class ClientProviderRegistryTree : QueueSerializerRegistryTree
    {
        public ClientProviderRegistryTree(DeploymentTokenRegistryTree owner, bool firstOption = true, bool secondOption = false) : base(owner, firstOption, secondOption)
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

        /// <summary>
        /// With no children the caller gets null, not an empty array, while handled is still true.
        /// </summary>
        public override DeploymentTokenRegistryTree[] DisposeTemplate(out bool handled)
        {
            handled = true;
            ReadOnlyCollection<DeploymentTokenRegistryTree> childrenValue = SearchConfig();
            if (childrenValue.Count > 0)
            {
                return childrenValue.ToArray();
            }
            else
            {
                return null;
            }
        }
    }
}
