/*
 * Holds a QueryMode choice for one path type as an enum function shown on a triple encoder dial
 * with "Mode" legends, saved in the showfile as a meter item and not grouped. When the base class
 * asks for a hardware update, UpdateHardware clears any active query and then writes the current
 * mode to the path type and to its dry form.
 */
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
  internal class BitmapTokenActivityService : EnumGenericFunction<QueryMode>
  {
    public BitmapTokenActivityService(string name,
      AssignerRegularity regularity,
      int index,
      int screenNumber,
      EnumValueEventArgs<QueryMode> defaultValue,
      AssignerRegularity pathType)
      : base(defaultValue)
    {
      // The path type is fixed here, and the private setter keeps it from changing later.
      PathType = pathType;

      SetFunctions(new EnumGenericAssignerFunction<QueryMode>(name, regularity, index,
        screenNumber,
        new[] { "Mode", "Query Mode" },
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
      // The dry form is worked out from PathType on each update rather than stored.
      AssignerRegularity dryPathType = AssignerRegularityHelper.ToDry(PathType);

      // Any active query is cleared before the new mode is set, and the mode is then written for
      // both paths with no check on whether dry paths exist.
      Singleton<QueryManager>.Instance.Unquery();
      Singleton<QueryManager>.Instance.SetQueryMode(PathType, CurrentEnumValue.EnumValue);
      Singleton<QueryManager>.Instance.SetQueryMode(dryPathType, CurrentEnumValue.EnumValue);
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
