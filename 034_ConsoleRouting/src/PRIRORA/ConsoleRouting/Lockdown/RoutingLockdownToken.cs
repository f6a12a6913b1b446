/*
 * Base type for the reasons an address can be held in lockdown. Each token carries a flag that
 * tells the registry whether to ignore it while a project load or clear is in progress, and it
 * prints as its DisplayName.
 */
using System;

namespace PRIRORA.ConsoleRouting.Lockdown
{
    public abstract class RoutingLockdownToken
    {
        private readonly bool m_suspendLockdownOnProjectLoadAndClear;
        public abstract string DisplayName { get; }

        /// <summary>
        /// The flag defaults to false, which means the token is never suspended.
        /// </summary>
        public RoutingLockdownToken
            (Boolean shouldSuspendLockdownOnProjectLoadAndClear = false)
        {
            m_suspendLockdownOnProjectLoadAndClear = shouldSuspendLockdownOnProjectLoadAndClear;
        }

        public Boolean SuspendLockdownOnProjectLoadAndClear  => m_suspendLockdownOnProjectLoadAndClear;

        /// <summary>
        /// Lets a token be placed straight into log messages and read by its DisplayName.
        /// </summary>
        public override String ToString() 
            => DisplayName;
    }
}
