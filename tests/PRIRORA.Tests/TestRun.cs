using System.Threading;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The compiler's marker for a module initializer, which the .NET Framework 4.8 reference
    /// assemblies do not hold.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace PRIRORA.Tests
{
    /// <summary>
    /// The whole suite runs in one process, one collection after another; the services, listeners and
    /// timers of earlier tests keep pool threads busy, and Mono's pool grows slowly, so the timers of
    /// later tests would fire late. The pool starts with room for them.
    /// </summary>
    internal static class TestRun
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void GivePoolRoom()
        {
            ThreadPool.SetMinThreads(128, 128);
        }
    }
}
