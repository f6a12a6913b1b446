/*
 * Sets the maximum accessible TDM channels to the MADI channel count at the limiting sample rate.
 */
using PRIRORA.DanteBulkIO;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;

namespace LiveDanteExpansion.DualDomain {
  sealed class LdeMaxAccessibleTdmChannelCountReporter :
      MaxAccessibleTdmChannelCountReporter {

    internal LdeMaxAccessibleTdmChannelCountReporter() : 
        base(0, DanteExpansionMadiResourcesBuilder.Instance()) {
      // Called in the constructor so the value is set before anything can read it.
      RefreshMaximumAccessibleTdmChannels();
    }

    protected override void RefreshMaximumAccessibleTdmChannels() {
      MaximumAccessibleTdmChannels = GetLimitingSampleRate().MadiConnectionChannelCount();
    }
  }
}
