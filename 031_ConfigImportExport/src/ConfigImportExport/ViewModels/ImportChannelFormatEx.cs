/*
 * Maps each import channel format to the number of legs it carries, and builds a FormatId from the
 * format's description text together with that count. GetFormatId depends on GetLegCount, which
 * reads the fixed table below.
 */
namespace PRIRORA.ConfigImportExport.ViewModels
{
    #region using...
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;
    #endregion

    public static class ImportChannelFormatEx
    {
        /// <summary>
        /// Get the counts of handlers.
        /// </summary>
        private static readonly IDictionary<ImportChannelFormat, int>
            handlerCount = new Dictionary<ImportChannelFormat, int>
                               {
                                   { ImportChannelFormat.Mono, 1 },
                                   { ImportChannelFormat.Stereo, 2 },
                                   { ImportChannelFormat.Lcr, 3 },
                                   { ImportChannelFormat.FourPointZero, 4 },
                                   { ImportChannelFormat.FivePointOne, 6 }
                               };

        /// <summary>
        /// Get the channel format id.
        /// </summary>
        public static FormatId GetFormatId(this ImportChannelFormat format)
        {
            return new FormatId(format.ToDescription(), format.GetLegCount());
        }

        /// <summary>
        /// Get the number of handlers.
        /// </summary>
        public static int GetLegCount(this ImportChannelFormat format)
        {
            // A format missing from the table, such as an out-of-range cast value, makes the
            // indexer throw KeyNotFoundException instead of returning zero.
            return handlerCount[format];
        }
    }
}
