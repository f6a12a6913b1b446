/*
 * Exposes a read-only list of Package items through DisableAddin.
 */
namespace AudioEngine
{
    using System.Collections.Generic;

    public interface AspectOptions
    {
        IList<Package> DisableAddin { get; }
    }
}
