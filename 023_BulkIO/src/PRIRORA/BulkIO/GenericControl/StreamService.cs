/*
 * Builds a function name from a port driver's prefix and a fixed suffix. A primary port yields
 * prefix plus suffix, a secondary port puts "Secondary" in between, and any other driver type
 * throws NotSupportedException. For example, the suffix "PortRedundancyEnabledState" on a
 * secondary port gives prefix + "SecondaryPortRedundancyEnabledState".
 */
using System;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.NetworkTypes;

namespace PRIRORA.BulkIO.GenericControl
{
    internal class StreamService
    {
        private readonly string functionNameSuffix;

        public StreamService(string functionNameSuffix)
        {
            this.functionNameSuffix = functionNameSuffix;
        }

        public string ReplacePage(MadiPortDriver portDriver)
        {
            string namePrefix = portDriver.BuildFunctionNamePrefix();
            if (portDriver is PrimaryMadiPortDriver)
                return namePrefix + functionNameSuffix;
            if (portDriver is SecondaryMadiPortDriver)
                return namePrefix + "Secondary" + functionNameSuffix;

            throw new NotSupportedException(string.Format("Unsupported port type {0}", portDriver.GetType()));
        }
    }
}
