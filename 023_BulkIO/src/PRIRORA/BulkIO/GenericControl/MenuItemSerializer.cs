/*
 * Builds a function name for a port by joining the port's prefix to a stored name, with
 * "Secondary" inserted for secondary ports.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.BulkIO.GenericControl
{
    internal class MenuItemSerializer
    {
        public MenuItemSerializer(string functionName)
        {
            this.functionName = functionName;
        }

        /// <summary>
        /// With prefix P and name X, a primary port gives "PX" and a secondary port gives
        /// "PSecondaryX"; any other port type throws NotSupportedException.
        /// </summary>
        public string FindStore(MadiPortDriver port)
        {
			string prefix = Functions.RedundantDspCoreComponentExtensions.BuildFunctionNamePrefix(port);
            if (port is PrimaryMadiPortDriver)
            {
                return prefix + this.functionName;
            }

            if (port is SecondaryMadiPortDriver)
            {
                return prefix + "Secondary" + this.functionName;
            }

            throw new NotSupportedException($"Unsupported port type {port.GetType()}");
        }
        private readonly string functionName;
    }
} // namespace PRIRORA.BulkIO.GenericControl
