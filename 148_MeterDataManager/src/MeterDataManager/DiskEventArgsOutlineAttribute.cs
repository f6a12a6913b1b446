/*
 * Event arguments carrying a set of meter data endpoint strings; the caller's set is stored as is,
 * and the property returns that same instance.
 */
using System;
using System.Collections.Generic;

namespace MeterDataManager
{
    internal sealed class DiskEventArgsOutlineAttribute : EventArgs
    {
        private readonly HashSet<string> meterDataEndpoints;

        public DiskEventArgsOutlineAttribute(HashSet<string> meterDataEndpoints)
        {
            this.meterDataEndpoints = meterDataEndpoints;
        }

        public HashSet<string> MeterDataEndpoints => meterDataEndpoints;
    }
}
