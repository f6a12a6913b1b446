/*
 * Sets up the LFE gain knob of a pan section, ranging -10000 to 10 with the default at the bottom
 * of the range. Storage depends on product family, and the grouping comes from
 * BuildGenericGrouping, which is public through IHasReplaceableGenericGrouping so a grouping for
 * another purpose can be built on demand.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
  internal class ReferenceConverter : ComponentList, IHasReplaceableGenericGrouping
  {
    private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(-10000);

    public ReferenceConverter(string caption,
                              AssignerRegularity regularity,
                              int name,
                              int parentName,
                              PanSection currentValue)
      : base(currentValue, PanParameter.LfeGain, defaultValue, -10000, 10, -85)
    {
      var function = new KnobGenericAssignerFunction(caption,
                                                     regularity,
                                                     name,
                                                     parentName,
                                                     DisplayAs.LfeBackend,
                                                     StandardLegends.PanLfeLegends,
                                                     this);

      GenericStorage storage = Options.Options.IsControlRoomCoreFamily
                                 ? (GenericStorage)new MementoFileStorageGenericStorage(this,
                                                                                        regularity,
                                                                                        FileStorageCategory.OutputHardwareConfig)
                                 : new OffsetRealSnapshotStorageGenericStorage(this, currentValue.AutoSection);

      // Called with no argument, so the editing grouping is the one installed at construction.
      SetFunctions(function,
                   storage,
                   BuildGenericGrouping());
    }

    /// <summary>
    /// PatternSet gets a format-locked grouping; Editing and any other purpose get an
    /// offset-relative master/slave grouping, e.g. passing PatternSet returns the builder's result
    /// while passing Editing returns a new OffsetRelativeMasterSlaveGenericGrouping.
    /// </summary>
    public GenericGrouping BuildGenericGrouping(GenericGroupingPurpose groupingPurpose = GenericGroupingPurpose.Editing)
    {
      if (groupingPurpose == GenericGroupingPurpose.PatternSet)
      {
        return FormatLockableGroupingBuilder.BuildFormatLockedGrouping(this);
      }

      return new OffsetRelativeMasterSlaveGenericGrouping(this);
    }
  }
}
