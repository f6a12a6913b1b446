/*
 * Defines an AssignerFunction subtype that forwards its four constructor arguments to the base and
 * fixes every other base setting.
 */
using System;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    class DirectoryProviderAspectToken : AssignerFunction
    {
        /// <summary>
        /// Base settings fixed here: string display, open input and output validity, percentage
        /// units, a green LED, null sixth argument, true last.
        /// </summary>
        public DirectoryProviderAspectToken(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle)
            : base(queryID, activeFont, sessionCache, uriHandle, DisplayAs.String, null, InputValidity.Open, OutputValidity.Open, DisplayUnits.Percentage, LedColourType.Green, true)
        {
        }
    }
}
