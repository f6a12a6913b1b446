/*
 * Keeps a stereo on/off switch with memento file storage and no grouping, and passes every change
 * to the path format object. UpdateHardware tells that object to apply its latest format, marked
 * Loaded while storage is loading and Set otherwise.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
  internal class ToolboxScope : BoolGenericFunction
  {
    private readonly IAppliesPathFormat _iAppliesPathFormat;

    public ToolboxScope(string caption,
                        AssignerRegularity regularity,
                        int name,
                        int parentName,
                        BoolValueEventArgs currentValue,
                        IAppliesPathFormat path)
      : base(currentValue)
    {
      _iAppliesPathFormat = path;

      SetFunctions(new SwitchGenericAssignerFunction(caption,
                                                     regularity,
                                                     name,
                                                     parentName,
                                                     StandardLegends.StereoLegends,
                                                     this),
                   new MementoFileStorageGenericStorage(this, regularity),
                   new NoGenericGrouping(this));
    }

    protected override void UpdateHardware()
    {
      // A change that arrives while storage is loading reports Loaded; any other change reports
      // Set.
      _iAppliesPathFormat.ApplyLatestFormat(GenericStorage.Loading
                                              ? FormatChangeType.Loaded
                                              : FormatChangeType.Set);
    }
  }
}
