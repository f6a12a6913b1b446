using System;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: disposable.Dispose()
    /// </summary>
    internal static class ResourceSerializer
    {
        internal static void ChangeLine(IDisposable disposable)
        {
            disposable.Dispose();
        }
    }
}
