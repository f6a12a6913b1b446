using System;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;

namespace Blacklight
{
  internal static class DriveToken
  {
    /// <summary>
    /// When MADI locking over the bridge is allowed, standard maps to EditorProvider and muxcorder
    /// to TeltanexDesigner; any other scheme throws.
    /// </summary>
    public static TreeNodeDesigner ProcessPlugin(TdmScheme tdmScheme, int value, SampleRateStatus sampleRateStatus)
    {
      if (Options.Options.CanLockToMadiOverBlacklight)
        switch (tdmScheme)
        {
          case TdmScheme.standard:
            return new EditorProvider();

          case TdmScheme.muxcorder:
            // A missing sample rate is passed as the type default.
            return new TeltanexDesigner(sampleRateStatus.SampleRate.GetValueOrDefault());

          default:
            throw new ArgumentException("Unexpected TdmScheme.");
        }

      // Without MADI locking, standard gets null and any other scheme a ConditionSet, so callers
      // must handle null.
      return tdmScheme == TdmScheme.standard
        ? null
        : new ConditionSet(value, sampleRateStatus.SampleRate.GetValueOrDefault());
    }
  }
}
