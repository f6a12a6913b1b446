/*
 * Builds a function name for a MADI port by taking the prefix from
 * RedundantDspCoreComponentExtensions.BuildFunctionNamePrefix and appending the suffix given at
 * construction, with "Secondary" inserted before the suffix for secondary ports. PaneSettings
 * creates one with the suffix "PortRedundancyEnabledState", so a secondary port's name ends in
 * "SecondaryPortRedundancyEnabledState".
 */
using System;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using Func = PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.NetworkTypes;

namespace BulkIO.GenericControl
{
    internal class ActivityHelper
    {
        private readonly string suffix;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityHelper" /> class.
        /// </summary>
        /// <param name="suffix">The suffix appended to the function name.</param>
        public ActivityHelper(string suffix)
        {
            this.suffix = suffix;
        }

        public string PublishAssistant(MadiPortDriver port)
        {
            var dspCoreName = Func.RedundantDspCoreComponentExtensions.BuildFunctionNamePrefix(port);
            if (port is PrimaryMadiPortDriver)
            {
                return dspCoreName + this.suffix;
            }

            if (port is SecondaryMadiPortDriver)
            {
                return dspCoreName + "Secondary" + this.suffix;
            }

            // A port that is neither a primary nor a secondary driver is rejected, after the
            // prefix has already been computed.
            throw new NotSupportedException(string.Format("Unsupported port type {0}", port.GetType()));
        }
    }
}
