/*
 * Sets up the feed-LFE-only switch of a pan section as an on/off value that starts false. A switch
 * assigner with the LFE-only legends drives it, storage depends on product family, and grouping
 * uses the boolean relative master/slave variant.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
  internal class NodeOptions : PaneInfo
  {
    /// <summary>
    /// One shared false instance serves every NodeOptions as its default.
    /// </summary>
    private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.GetBoolValueEventArgs(false);

    public NodeOptions(string caption,
                       AssignerRegularity regularity,
                       int name,
                       int parentName,
                       PanSection panSection)
      : base(panSection, PanParameter.FeedLfeOnly, defaultValue)
    {
      var function = new SwitchGenericAssignerFunction(caption,
                                                       regularity,
                                                       name,
                                                       parentName,
                                                       StandardLegends.PanFeedLfeOnlyLegends,
                                                       this);

      // For non-core products this is a plain SnapshotStorageGenericStorage, not the offset real
      // variant used by the knob components in this namespace.
      GenericStorage storage = Options.Options.IsControlRoomCoreFamily
                                 ? (GenericStorage)new MementoFileStorageGenericStorage(this,
                                                                                        regularity,
                                                                                        FileStorageCategory.OutputHardwareConfig)
                                 : new SnapshotStorageGenericStorage(this, panSection.AutoSection);

      SetFunctions(function,
                   storage,
                   new BoolRelativeMasterSlaveGenericGrouping(this));
    }
  }
}
