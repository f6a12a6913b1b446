/*
 * EnvironmentAccessor is exported as a single shared part and creates one Environment when it is
 * constructed. The constructor refuses to run twice. Instance returns the existing accessor, or
 * constructs one under the same static lock.
 */
using System;
using System.ComponentModel.Composition;

namespace PRIRORA.DanteDotNet
{
    public class Environment : SolteRen.Environment
    {
        internal Environment()
        {
        }
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class EnvironmentAccessor
    {
        [ImportingConstructor]
        private EnvironmentAccessor()
        {
            // Monitor locks are reentrant, so the call from Instance, which already holds this
            // lock, does not deadlock.
            lock (_syncRoot)
            {
                if (_instance != null)
                {
                    throw new InvalidOperationException(GetType() + " has already been initialised");
                }

                // The instance is claimed before the environment is built. The catch below
                // releases the claim if building throws, so a later call can retry.
                _instance = this;
                // The environment is created before the lock is released, so a caller of Instance
                // waits until it is set.
                try
                {
                    _Environment = new Environment();
                }
                catch
                {
                    lock (_syncRoot)
                    {
                        if (ReferenceEquals(_instance, this))
                        {
                            _instance = null;
                        }
                    }

                    throw;
                }
            }
        }

        private static readonly object _syncRoot = new object();

        private static EnvironmentAccessor _instance;

        public static EnvironmentAccessor Instance
        {
            get
            {
                lock (_syncRoot)
                {
                    // The constructor assigns _instance itself, so the new object it returns
                    // becomes the shared one.
                    return _instance ?? new EnvironmentAccessor();
                }
            }
        }

        private readonly Environment _Environment;

        public Environment Environment => _Environment;
    }
}
