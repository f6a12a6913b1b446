/*
 * Fixed sync card capabilities: twelve GPI inputs, twelve GPO outputs, the supported internal
 * frame rates and the allowed timecode sources.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace PRIRORA.SyncCardInterface
{
    public static class SyncCardConstants
    {
        public const int NumGpis = 12;

        public const int NumGpos = 12;

        /// <summary>
        /// AsReadOnly wraps the list, so callers cannot add or remove rates even by casting.
        /// </summary>
        public static readonly IEnumerable<eFrameRate> SupportedInternalFrameRates = new List<eFrameRate>
        {
            eFrameRate.FPS2997,
            eFrameRate.FPS24,
            eFrameRate.FPS23976,
            eFrameRate.FPS2398
        }.AsReadOnly();

        /// <summary>
        /// The sources are combined with bitwise OR, so test membership with a mask or HasFlag, not
        /// equality.
        /// </summary>
        public static readonly TimecodeSourceNames SupportedSourceNames = TimecodeSourceNames.External
                                                                          | TimecodeSourceNames.Internal;

        public static readonly TimecodeSourceNames DefaultTimecodeSource = TimecodeSourceNames.Internal;
    }
}
