/*
 * Turns a sync card format into a CFrameRate by testing the format against six known values in a
 * fixed order. The first value that matches chooses a frames-per-second of 25, 30 or 24 and an
 * alternate flag. The first three tests give the flag false and the last three give it true. A
 * format matching none of the six gets CFrameRate.DefaultFrameRate.
 */
using PRIRORA.NetworkTypes.TimecodeLib;

namespace SyncCard
{
  /// <summary>
  /// Helper methods for the RX message handlers.
  /// </summary>
  public static class SelectionAttributeServerLayout
  {
    /// <summary>
    /// Maps a sync card format to a frame rate.
    /// </summary>
    /// <param name="config">The sync card format.</param>
    /// <returns>The corresponding frame rate.</returns>
    public static CFrameRate EnablePane(ConfigTreeServerLayout config)
        {
        int framesPerSecond;
        bool isAlternate;
        // The tests run in order and the first match wins. If a format matched more than one
        // value, the earlier test would decide, so reordering these branches can change the
        // result.
        if (config.SearchPartition(ConfigTreeServerLayout.StoreDictionaryServerLayout.activeManager))
            {
            framesPerSecond = 25;
            isAlternate = false;
            }
        else if (config.SearchPartition(ConfigTreeServerLayout.StoreDictionaryServerLayout.wrapperDisposed))
            {
            framesPerSecond = 30;
            isAlternate = false;
            }
        else if (config.SearchPartition(ConfigTreeServerLayout.StoreDictionaryServerLayout.firstName))
            {
            framesPerSecond = 24;
            isAlternate = false;
            }
        else if (config.SearchPartition(ConfigTreeServerLayout.StoreDictionaryServerLayout.filterInitialized))
            {
            // For example, a format matching filterInitialized fails the three tests above and
            // returns new CFrameRate(25, true).
            framesPerSecond = 25;
            isAlternate = true;
            }
        else if (config.SearchPartition(ConfigTreeServerLayout.StoreDictionaryServerLayout.timerInstance))
            {
            framesPerSecond = 30;
            isAlternate = true;
            }
        else if (config.SearchPartition(ConfigTreeServerLayout.StoreDictionaryServerLayout.firstKeywords))
            {
            framesPerSecond = 24;
            isAlternate = true;
            }
        else
            return CFrameRate.DefaultFrameRate;

        // Both locals are set on every branch that reaches this line, because the no-match case
        // has already returned the default.
        return new CFrameRate(framesPerSecond, isAlternate);
    }
    }
    }
