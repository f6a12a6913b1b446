/*
 * Sets up a knob-controlled pan component whose value spans -1 to 1 and starts from the caller's
 * display value. The constructor builds the assigner, picks a storage backend by product family
 * and attaches a link-to-master grouping, then hands all three to SetFunctions.
 */
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
  internal class AspectContext : ComponentList
  {
    public AspectContext(string caption,
                         AssignerRegularity regularity,
                         int name,
                         int parentName,
                         PanSection currentValue,
                         PanParameter childPanParameter,
                         RealValueEventArgs currentDisplayValue,
                         string[] previousName)
      : base(currentValue, childPanParameter, currentDisplayValue, -1, 1)
    {
      // The assigner is given this instance, which cannot be passed in the base call, so it is
      // built here in the constructor body once the base exists.
      var function = new KnobGenericAssignerFunction(caption,
                                                     regularity,
                                                     name,
                                                     parentName,
                                                     DisplayAs.AspectRatioBackend,
                                                     previousName,
                                                     this);

      // Control-room-core products keep the value in a memento file under the output hardware
      // config category; all others keep it as an offset real snapshot tied to the pan section's
      // automation section.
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
