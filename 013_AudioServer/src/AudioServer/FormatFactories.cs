/*
 * Defines two boolean switches and two real-valued knobs. Each one passes an assigner, a storage
 * and a grouping to its base through SetFunctions, and turns every hardware update into one call
 * on its owner. The switches use a relative grouping for non-slave regularities and a
 * link-to-master grouping for slave ones; one keeps no stored state, the other uses showfile
 * storage. The knobs use logarithmic scales with snapshot storage tied to the owner's AutoSection.
 * Their static constructors register one snapshot upgrader under two snapshot names on each of two
 * channel regularities.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
#pragma warning disable 1591

namespace AudioServer
{
  class PluginFactory : BoolGenericFunction
  {
    public PluginFactory(string name, AssignerRegularity regularity, int regular, int index, ActionQueue owner)
      : base(InitialValue)
    {
      MasterSlaveGenericGrouping grouping;
      if (!regularity.IsSlaveRegularity())
      {
        grouping = new BoolRelativeMasterSlaveGenericGrouping(this);
      }
      else
      {
        grouping = new LinkToMasterSlaveGenericGrouping(this);
      }
      var assignerFunction = new SwitchGenericAssignerFunction(
        name, regularity, regular, index, SwitchLegends, this);
      assignerFunction.SetLedStates(OnLedValue, null, null);
      SetFunctions(
        assignerFunction,
        new NoGenericStorage(this),
        grouping);
      this.owner = owner;
    }

    /// <summary>
    /// This must stay declared above InitialValue. Static fields are initialised in text order, so
    /// moving it below would leave InitialValue null when it is read.
    /// </summary>
    public static readonly BoolValueEventArgs firstFilterAndcurrentKeywords = BoolValueEventArgs.False;
    private static readonly BoolValueEventArgs InitialValue = firstFilterAndcurrentKeywords;
    private readonly ActionQueue owner;
    private static readonly string[] SwitchLegends = new[] { "SIP" };
    /// <summary>
    /// Options.SoloInPlaceFlashes is read once, when the type is initialised, so later changes to
    /// that option do not change this LED value. When the option is on the status is Slow,
    /// otherwise Constant, and both other arguments are Off.
    /// </summary>
    private static readonly SwitchGenericAssignerFunction.LedValue OnLedValue =
      new SwitchGenericAssignerFunction.LedValue(Options.Options.SoloInPlaceFlashes ? LedStatus.Slow : LedStatus.Constant, LedColourType.Off, LedColourType.Off);

    /// <summary>
    /// Every hardware update, whatever the new value, only calls DetachDevice on the owner.
    /// </summary>
    protected override void UpdateHardware()
    {
      owner.DetachDevice();
    }
  }

  class ConfigInvoker : BoolGenericFunction
  {
    public ConfigInvoker(
      string name, AssignerRegularity regularity, int regular, int index, ActionQueue owner)
      : base(GetInitialValue(regularity))
    {
      MasterSlaveGenericGrouping grouping;
      if (!regularity.IsSlaveRegularity())
      {
        grouping = new BoolRelativeMasterSlaveGenericGrouping(this);
      }
      else
      {
        grouping = new LinkToMasterSlaveGenericGrouping(this);
      }

      // Unlike PluginFactory, this switch keeps its state in showfile storage as a transient IO
      // project item.
      SetFunctions(
        new SwitchGenericAssignerFunction(
          name, regularity, regular, index, new[] { "Iso", "SIP Iso", "SIP Isolate" }, this),
        new ShowfileStorageGenericStorage(
          this, projectItemType: GenericStorageProjectItemType.TransientIO), grouping);
      this.owner = owner;
    }

    private static readonly BoolValueEventArgs NotIsolated = BoolValueEventArgs.False;
    private static readonly BoolValueEventArgs Isolated = BoolValueEventArgs.True;

    /// <summary>
    /// Functions on another domain (OnOtherDomain or OnOtherDomainSlaves) start isolated, and every
    /// other regularity starts not isolated; for example, OnChannelFirst gives False.
    /// </summary>
    private static BoolValueEventArgs GetInitialValue(AssignerRegularity regularity)
    {
      switch (regularity)
      {
        case AssignerRegularity.OnOtherDomainSlaves:
        case AssignerRegularity.OnOtherDomain:
          return Isolated;
        default:
          return NotIsolated;
      }
    }
    private readonly ActionQueue owner;

    protected override void UpdateHardware()
    {
      owner.RebuildMethod();
    }
  }

  class CommandInvoker : RealGenericFunction
  {
    /// <summary>
    /// windowLength is a const, so reading it here does not depend on static initialisation order.
    /// </summary>
    private static readonly RealValueEventArgs InitialValue = new RealValueEventArgs(windowLength);

    public CommandInvoker(
      string name,
      int regular,
      AssignerRegularity regularity,
      int index,
      ToolboxInfo owner)
      : base(InitialValue, windowLength, 5000, 21)
    {
      this.owner = owner;

      // The knob uses the high-pass frequency legends on a logarithmic scale, and its grouping is
      // factor-relative whatever the regularity.
      SetFunctions(new KnobGenericAssignerFunction(
                     name, regularity, regular, index,
                     DisplayAs.TickLegendCikerange4,
                     StandardLegends.HpfFreqLegends,
                     this, false, ScaleType.Logarithmic),
                   new FactorRealSnapshotStorageGenericStorage(
                     this,
                     owner.AutoSection),
                   new FactorRelativeMasterSlaveGenericGrouping(this));
    }

    public const double windowLength = 20;

    /// <summary>
    /// This runs once, before the first instance is created or a static field is read. Reading the
    /// const windowLength alone does not trigger it, because consts are compiled in. One upgrader
    /// object is shared by all four registrations.
    /// </summary>
    static CommandInvoker()
    {
      var upgrader = new RealValueSnapshotUpgrader(200, windowLength, 22);
      SnapshotStorageGenericStorage.RegisterUpgrader(
        upgrader, "SimpleDelayHighPass", AssignerRegularity.OnChannelFirst);
      SnapshotStorageGenericStorage.RegisterUpgrader(
        upgrader, "SimpleDelayHighPass", AssignerRegularity.OnChannelNotFirst);
      SnapshotStorageGenericStorage.RegisterUpgrader(
        upgrader, "ShortSimpleDelayHighPass", AssignerRegularity.OnChannelFirst);
      SnapshotStorageGenericStorage.RegisterUpgrader(
        upgrader, "ShortSimpleDelayHighPass", AssignerRegularity.OnChannelNotFirst);
    }
    private readonly ToolboxInfo owner;

    /// <summary>
    /// The owner is only asked to call OpenVector; the new value is not passed.
    /// </summary>
    protected override void UpdateHardware()
    {
      owner.OpenVector();
    }
  }

  class GroupType : RealGenericFunction
  {
    private static readonly RealValueEventArgs InitialValue = new RealValueEventArgs(windowLength);

    public GroupType(
      string name,
      int regular,
      AssignerRegularity regularity,
      int index,
      ToolboxInfo owner)
      : base(InitialValue, 200, windowLength, maximum: windowLength - 1)
    {
      this.owner = owner;

      SetFunctions(new KnobGenericAssignerFunction(
                     name, regularity, regular, index,
                     DisplayAs.TickLegendCikerange4,
                     StandardLegends.LpfFreqLegends,
                     this, false, ScaleType.Logarithmic),
                   new FactorRealSnapshotStorageGenericStorage(
                     this,
                     owner.AutoSection),
                   new FactorRelativeMasterSlaveGenericGrouping(this));
    }

    public const double windowLength = 20000;

    /// <summary>
    /// This mirrors CommandInvoker's registration, but uses the low-pass snapshot names and 5000 as
    /// the upgrader's first argument.
    /// </summary>
    static GroupType()
    {
      var upgrader = new RealValueSnapshotUpgrader(5000, windowLength, 22);
      SnapshotStorageGenericStorage.RegisterUpgrader(
        upgrader, "SimpleDelayLowPass", AssignerRegularity.OnChannelFirst);
      SnapshotStorageGenericStorage.RegisterUpgrader(
        upgrader, "SimpleDelayLowPass", AssignerRegularity.OnChannelNotFirst);

      SnapshotStorageGenericStorage.RegisterUpgrader(
        upgrader, "ShortSimpleDelayLowPass", AssignerRegularity.OnChannelFirst);
      SnapshotStorageGenericStorage.RegisterUpgrader(
        upgrader, "ShortSimpleDelayLowPass", AssignerRegularity.OnChannelNotFirst);
    }
    private readonly ToolboxInfo owner;

    /// <summary>
    /// Updates go to ToggleVector on the owner, where CommandInvoker calls OpenVector on the same
    /// ToolboxInfo type.
    /// </summary>
    protected override void UpdateHardware()
    {
      owner.ToggleVector();
    }
  }
}
