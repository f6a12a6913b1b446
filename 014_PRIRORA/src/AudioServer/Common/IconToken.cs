/*
 * Sets up a pan divergence component ranging 0 to 100 and defaulting to 0, used for both plain and
 * front/rear divergence. childPanParameter decides which, picking the default object and the
 * legends; the constructor then wires a knob assigner, a family-dependent storage and a
 * link-to-master grouping through SetFunctions.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
  internal class IconToken : ComponentList
  {
    private static readonly RealValueEventArgs divergenceDefaultValue = new RealValueEventArgs(0);
    /// <summary>
    /// Kept as a separate object from the plain divergence default, though both hold 0, so the two
    /// cases never share one default instance.
    /// </summary>
    private static readonly RealValueEventArgs frontRearDivergenceDefaultValue = new RealValueEventArgs(0);

    public IconToken(string caption,
                     AssignerRegularity regularity,
                     int name,
                     int parentName,
                     PanSection currentValue,
                     PanParameter childPanParameter)
      : base(currentValue, childPanParameter,
             childPanParameter == PanParameter.FrontRearDivergence ? frontRearDivergenceDefaultValue : divergenceDefaultValue,
             0,
             100)
    {
      // Any childPanParameter other than FrontRearDivergence gets the plain divergence legends,
      // matching the default chosen in the base call.
      var function = new KnobGenericAssignerFunction(caption,
                                                     regularity,
                                                     name,
                                                     parentName,
                                                     DisplayAs.DivergenceBackend,
                                                     childPanParameter == PanParameter.FrontRearDivergence
                                                       ? StandardLegends.PanFrontRearDivergenceLegends
                                                       : StandardLegends.PanDivergenceLegends,
                                                     this);

      // Control-room-core products store the value in a memento file under output hardware config;
      // others use an offset real snapshot on the section's automation section.
      GenericStorage storage = Options.Options.IsControlRoomCoreFamily
                                 ? (GenericStorage)new MementoFileStorageGenericStorage(this,
                                                                                        regularity,
                                                                                        FileStorageCategory.OutputHardwareConfig)
                                 : new OffsetRealSnapshotStorageGenericStorage(this, currentValue.AutoSection);

      SetFunctions(function,
                   storage,
                   new LinkToMasterSlaveGenericGrouping(this));
    }
  }
}
