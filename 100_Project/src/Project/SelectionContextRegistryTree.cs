/*
 * Contract with a single method, CheckAssembly, which receives client details and a callback
 * operation type.
 */
using PRIRORA.ProjectLib;

namespace Project
{
    public interface SelectionContextRegistryTree
    {
        void CheckAssembly(ProxyClientDetails clientDetails, CallbackOpType operationType);
    }
}
