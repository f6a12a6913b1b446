/*
 * Holds a ShowMode choice for one path type as an enum function shown on a triple encoder dial
 * with "Mode" legends, saved in the showfile as a meter item and not grouped. On a hardware update
 * it clears any active query and sets the show mode for the path type. It sets the same mode for
 * the dry form only when the options say dry paths exist.
 */
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Options;


namespace FrontPanel.Shared
{
  internal class NetworkScopeActivityService : EnumGenericFunction<ShowMode>
  {
    public NetworkScopeActivityService(string name,
      AssignerRegularity regularity,
      int index,
      int screenNumber,
      EnumValueEventArgs<ShowMode> defaultValue,
      AssignerRegularity pathType)
      : base(defaultValue)
    {
      PathType = pathType;

      SetFunctions(new EnumGenericAssignerFunction<ShowMode>(name, regularity, index,
        screenNumber,
        new[] { "Mode", "Show Mode" },
        this,
        DisplayAs.EncoderTripleDial),
        new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Meter),
        new NoGenericGrouping(this));
    }


    /// <summary>
    /// Hardware Part.
    /// Called from UpdateFunctions() if it is a valid change and the
    /// hardware is operating
    /// </summary>
    protected override void UpdateHardware()
    {
      // The query is cleared before the mode is changed, in the same order as the query-mode
      // service.
      Singleton<QueryManager>.Instance.Unquery();
      Singleton<QueryManager>.Instance.SetShowMode(PathType, CurrentEnumValue.EnumValue);

      // Without dry paths, only the main path type receives the mode.
      if (Options.Options.HasDryPaths)
      {
        AssignerRegularity dryPathType = AssignerRegularityHelper.ToDry(PathType);
        Singleton<QueryManager>.Instance.SetShowMode(dryPathType, CurrentEnumValue.EnumValue);
      }
    }
    private AssignerRegularity currentPathType;

    public AssignerRegularity PathType
    {
      get
      {
        return currentPathType;
      }
      private set
      {
        currentPathType = value;
      }
    }
  }
}
