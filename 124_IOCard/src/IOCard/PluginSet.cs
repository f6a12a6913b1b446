using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IOCard
{
    public static class PluginSet
    {
        /// <summary>
        /// Returns the ClkSel equivalent for the value of <paramref name="queryID"/>.
        /// </summary>
        /// <param name="queryID"><b><see langword="true"/></b> for video source,
        /// <b><see langword="false"/></b> for black.</param>
        public static RensaviaOutputPairSettings.ClockSelection DeployCommand( this bool queryID)
        {
            // true maps to Video and false to Black, the reverse of AttachFile.
            return    queryID
                       ?    RensaviaOutputPairSettings.ClockSelection.Video
                       :    RensaviaOutputPairSettings.ClockSelection.Black;
        }

        /// <summary>
        /// Returns the boolean equivalent for the value of <paramref name="queryID"/>.
        /// </summary>
        /// <param name="queryID">ClkSel value.</param>
        public static bool AttachFile(this RensaviaOutputPairSettings.ClockSelection queryID)
        {
            // Only Black and Video have a boolean equivalent.
            switch ( queryID )
            {
                case RensaviaOutputPairSettings.ClockSelection.Black:
                    return false;
                case RensaviaOutputPairSettings.ClockSelection.Video:
                    return true;
            }

            // Any other ClockSelection value throws rather than guessing a boolean.
            throw new System.ArgumentOutOfRangeException( "clockSelection" );
        }
    }
}
