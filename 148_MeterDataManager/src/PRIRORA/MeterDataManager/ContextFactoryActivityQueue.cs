using System;
using System.Collections.Generic;

namespace PRIRORA.MeterDataManager
{
    /// <summary>
    ///          Event args carrying the meter data endpoint addresses.
    /// </summary>
    internal sealed class ContextFactoryActivityQueue : EventArgs
    {
        /// <summary>
        /// The set is held by reference, not copied, so later changes by the creator show through
        /// MeterDataEndpoints.
        /// </summary>
        private readonly HashSet<string> meterDataEndpoints;
        /// <summary>Constructor for the event args carrying the meter data endpoints.</summary>
        public ContextFactoryActivityQueue(HashSet<string> meterDataEndpoints) => this.meterDataEndpoints = meterDataEndpoints;

        /// <summary>Returns the meter data endpoints</summary>
        public HashSet<string> MeterDataEndpoints => meterDataEndpoints;
    }
}
