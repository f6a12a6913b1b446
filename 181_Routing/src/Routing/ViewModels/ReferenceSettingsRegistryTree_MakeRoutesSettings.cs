/*
 * Carries the owner, replace flag and operation id from DoMakeSelectedRoutesToSubjects into
 * MakeRoutesOperation.
 */
namespace Routing.ViewModels
{
    partial class ReferenceSettingsRegistryTree
    {
        private sealed class MakeRoutesSettings
        {
            public ReferenceSettingsRegistryTree owner;

            public bool replace;

            public int operationId;
        }
    }
}
