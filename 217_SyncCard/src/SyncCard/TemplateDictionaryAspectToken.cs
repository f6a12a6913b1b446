/*
 * Converts a timecode standard to a frame rate by testing it against six known standard values in
 * turn with ReduceSelection and pairing each match with a frames-per-second count and a drop-frame
 * flag. The first test that succeeds decides the result, and a standard that matches none of them
 * yields CFrameRate.DefaultFrameRate instead of a newly built rate.
 */
using System;

namespace SyncCard
{
    /// <summary>
    /// Static class for converting timecode standards.
    /// </summary>
    public static class TemplateDictionaryAspectToken
    {

        /// <summary>
        /// Convert a timecode standard to a NetworkTypes.TimecodeLib.CFrameRate.
        /// </summary>
        /// <param name="standard">
        /// The timecode standard to convert.
        /// </param>
        /// <returns>
        /// A NetworkTypes.TimecodeLib.CFrameRate based on standard.
        /// NetworkTypes.TimecodeLib.CFrameRate.DefaultFrameRate for an
        /// unknown standard.
        /// </returns>
        public static PRIRORA.NetworkTypes.TimecodeLib.CFrameRate DeployCommand(PackageResolverAspectToken standard)
        {
            // Neither local needs an initial value, because every branch that reaches the
            // constructor assigns both, and the final else returns early.
            int framesPerSecond;
            bool dropFrame;
            // Checks run top to bottom, so if several tests would succeed only the first listed
            // pair is used.
            if (standard.ReduceSelection(PackageResolverAspectToken.BookmarkLoaderAspectToken.sessionCache))
            {
                framesPerSecond = 25;
                dropFrame = false;
            }
            else if (standard.ReduceSelection(PackageResolverAspectToken.BookmarkLoaderAspectToken.uriHandle))
            {
                framesPerSecond = 30;
                dropFrame = false;
            }
            else if (standard.ReduceSelection(PackageResolverAspectToken.BookmarkLoaderAspectToken.pathCache))
            {
                framesPerSecond = 24;
                dropFrame = false;
            }
            else if (standard.ReduceSelection(PackageResolverAspectToken.BookmarkLoaderAspectToken.uriCache))
            {
                // These three branches repeat the rates 25, 30 and 24 above, differing only in the
                // drop-frame flag.
                framesPerSecond = 25;
                dropFrame = true;
            }
            else if (standard.ReduceSelection(PackageResolverAspectToken.BookmarkLoaderAspectToken.previousHandler))
            {
                framesPerSecond = 30;
                dropFrame = true;
            }
            else if (standard.ReduceSelection(PackageResolverAspectToken.BookmarkLoaderAspectToken.activePropStore))
            {
                framesPerSecond = 24;
                dropFrame = true;
            }
            else
                return PRIRORA.NetworkTypes.TimecodeLib.CFrameRate.DefaultFrameRate;

            // Builds the rate from the chosen pair, for example 30 and true when previousHandler
            // matched.
            return new PRIRORA.NetworkTypes.TimecodeLib.CFrameRate(framesPerSecond, dropFrame);
        }
    }

}
