/*
 * Interface with a single void method taking client details and a callback operation type.
 */
using PRIRORA.ProjectLib;

namespace Project
{
    public interface FormCollectionServerLayout
    {
        void ToggleBookmark(ProxyClientDetails nextPropStore, CallbackOpType syncObjectCache);
    }
}
