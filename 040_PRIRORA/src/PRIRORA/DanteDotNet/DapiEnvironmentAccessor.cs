using System;
using SolteRen;

namespace PRIRORA.DanteDotNet
{
    /// <summary>
    /// Singleton object accessor.
    /// </summary>
    public class DapiEnvironmentAccessor
    {
        /// <summary>
        /// Private singleton object instance.
        /// </summary>
        private static readonly Lazy<DapiEnvironmentAccessor> Lazy = new Lazy<DapiEnvironmentAccessor>
            (() => new DapiEnvironmentAccessor());
        
        /// <summary>
        /// Dante environment instance.
        /// </summary>
        private readonly DapiEnvironment _dapiEnvironment;

        /// <summary>
        /// Private default constructor.
        /// </summary>
        private DapiEnvironmentAccessor()
        {
            // Lazy with its default mode runs this exactly once across threads, even when several
            // threads reach Instance at the same time.
            _dapiEnvironment = new DapiEnvironment();
        }

        /// <summary>
        /// Provides access to the singleton.
        /// </summary>
        public static DapiEnvironmentAccessor Instance
        {
            get
            {
                return Lazy.Value;
            }
        }

        /// <summary>
        /// Member variable accessor.
        /// </summary>
        public DapiEnvironment DapiEnvironment => _dapiEnvironment;
    }
}
