/*
 * Returns the binding for sync card connections, taken unchanged from
 * DefaultBindings.MakeDefaultNetPipeBinding.
 */
using PRIRORA.NetworkUtils.Platform;
using System.ServiceModel.Channels;

namespace PRIRORA.SyncCardInterface
{
    public static class Bindings
    {
        public static Binding MakeSyncCardNetPipeBinding()
        {
            return DefaultBindings.MakeDefaultNetPipeBinding();
        }
    }
}
