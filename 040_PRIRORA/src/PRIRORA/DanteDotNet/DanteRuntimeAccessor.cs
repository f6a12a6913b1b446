using SolteRen;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet
{
    /// <summary>
    /// Singleton object accessor.
    /// </summary>
    public class DanteRuntimeAccessor
    {
        /// <summary>
        /// Private singleton object instance.
        /// </summary>
        private static DanteRuntimeAccessor _instance;

        /// <summary>
        /// Private singleton object initiator instance.
        /// </summary>
        /// <remarks>Lock synchronizes threads executing inside the DanteRuntime.Instance property or the DanteRuntime constructor.</remarks>
        private static readonly object InstanceLock = new object();

        /// <summary>
        /// Dante runtime instance.
        /// </summary>
        private readonly DanteRuntime _danteRuntime;

        /// <summary>
        /// Trace source used by the Dante runtime.
        /// </summary>
        private readonly SeverityTraceSource _traceSource = new SeverityTraceSource("TempestDante.DanteRuntime", SourceLevels.Information);

        /// <summary>
        /// Private default constructor.
        /// </summary>
        private DanteRuntimeAccessor()
        {
            // Creating a second accessor throws, so a reference to the singleton is never replaced
            // after it is published.
            lock (InstanceLock)
            {
                if (_instance != null)
                {
                    throw new InvalidOperationException(GetType() + " has already been initialised");
                }

                // The instance is published before the runtime is built, so a thread reading
                // Instance during construction can see a null DanteRuntime.
                _instance = this;
            }

            // This creates the lazy DAPI environment singleton if it does not exist yet. It runs
            // outside InstanceLock, though Instance still holds that lock while it waits for this
            // constructor to return.
            try
            {
                _danteRuntime = new DanteRuntime(DapiEnvironmentAccessor.Instance.DapiEnvironment, _traceSource);
            }
            catch
            {
                lock (InstanceLock)
                {
                    if (ReferenceEquals(_instance, this))
                    {
                        _instance = null;
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Provides access to the singleton.
        /// </summary>
        public static DanteRuntimeAccessor Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    // Return the instance if it has been initialized
                    // or create a new one if it wasn't initialized.
                    return _instance ?? new DanteRuntimeAccessor();
                }
            }
        }

        /// <summary>
        /// Member variable accessor.
        /// </summary>
        public DanteRuntime DanteRuntime => _danteRuntime;
    }
}
