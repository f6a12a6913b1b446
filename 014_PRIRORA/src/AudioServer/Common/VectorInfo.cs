/*
 * Sets up a left/right knob pan component spanning -1 to 1 from the caller's start value,
 * assembled the same way as the aspect ratio component apart from its left/right display.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
  internal class VectorInfo : ComponentList
  {
    public VectorInfo(string caption,
                      AssignerRegularity regularity,
                      int name,
                      int parentName,
                      PanSection currentValue,
                      PanParameter childPanParameter,
                      RealValueEventArgs currentDisplayValue,
                      string[] previousName)
      : base(currentValue, childPanParameter, currentDisplayValue, -1, 1)
    {
      // The assigner gets this instance and the caller's previous names, so it is built in the
      // constructor body once the base exists.
      var function = new KnobGenericAssignerFunction(caption,
                                                     regularity,
                                                     name,
                                                     parentName,
                                                     DisplayAs.LeftRightBackend,
                                                     previousName,
                                                     this);

      // Core-family products persist the value in a memento file under output hardware config;
      // others use an offset real snapshot on the section's automation section.
      GenericStorage storage = Options.Options.IsControlRoomCoreFamily
                                 ? (GenericStorage)new MementoFileStorageGenericStorage(this,
                                                                                        regularity,
                                                                                        FileStorageCategory.OutputHardwareConfig)
                                 : new OffsetRealSnapshotStorageGenericStorage(this, currentValue.AutoSection);

      // The link-to-master grouping is fixed here, unlike the LFE gain component, which builds its
      // grouping through a replaceable method.
      SetFunctions(function,
                   storage,
                   new LinkToMasterSlaveGenericGrouping(this));
    }
  }
}
