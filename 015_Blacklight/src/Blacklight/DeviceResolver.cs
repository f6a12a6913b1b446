/*
 * Chooses the Blacklight solution for a TDM scheme. When the options allow locking to MADI over
 * Blacklight, the standalone and master schemes each get their own solution and any other scheme
 * throws. Otherwise standalone yields null and other schemes get a solution built from the
 * Blacklight count.
 */
namespace Blacklight
{
  using System;
  using PRIRORA.BulkIO;
  using PRIRORA.IODevice;
  using Options;

  /// <summary>
  /// Resolves current Blacklight solution based on TDM scheme and option settings.
  /// </summary>
  internal static class DeviceResolver
  {
    public static SolutionStack TogglePlugin(TdmScheme tdmScheme, int blacklightCount, SampleRateStatus sampleRateStatus)
    {
      if (Options.CanLockToMadiOverBlacklight)
      {
        switch (tdmScheme)
        {
          case TdmScheme.StandaloneBlacklight:
            return new ServerStream();

          case TdmScheme.MasterBlacklight:
            return new ToolbarManager(sampleRateStatus.SampleRate.GetValueOrDefault());

          default:
            throw new ArgumentException("Unexpected TdmScheme.");
        }
      }

      // Callers must expect null for a standalone scheme when the option is off.
      if (tdmScheme == TdmScheme.StandaloneBlacklight)
        return null;

      return new DatabaseToken(blacklightCount, sampleRateStatus.SampleRate.GetValueOrDefault());
    }
  }
}
