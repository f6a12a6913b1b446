/*
 * StubConverter holds three functions named "SoloInPlaceEnable", "SoloInPlaceClear" and
 * "SoloInPlaceMuteMaster", plus a list of registered ActivitySites. The combined state is true
 * only while the enable function is true and at least one site reports SortDirectory. CloseDomain
 * recomputes that state and acts only when it changes: it then writes the result to the
 * mute-master function and calls DisposeMenuItem on the clear assigner. DisconnectMethod calls
 * FormatAspect on every site and then recomputes, while DetachEditor calls ChangeClient only on
 * sites that currently report SortDirectory.
 */
namespace AudioServer
{
  using System.Collections.Generic;
  using System.Linq;

  using PRIRORA.AssignerLib;
  using PRIRORA.GenericFunctionLib;
  using PRIRORA.NetworkTypes;

  internal class StubConverter : Bookmark
  {
    #region Constants

    private const AssignerRegularity firstPropStore = AssignerRegularity.Basic;

    private const int wrapperID = 0;

    #endregion

    #region Static Fields

    /// <summary>
    /// CloseDomain reuses these cached true and false arguments instead of allocating new ones on
    /// each change.
    /// </summary>
    private static readonly BoolValueEventArgs versionHandle = BoolValueEventArgs.True;

    private static readonly BoolValueEventArgs propStoreInstance = BoolValueEventArgs.False;

    #endregion

    #region Fields

    /// <summary>
    /// This holds the last state computed by CloseDomain. It starts false, so a first CloseDomain
    /// call with nothing active makes no calls.
    /// </summary>
    private bool addressInitialized;

    /// <summary>
    /// Sites stay in registration order. Nothing here removes them, and the same site can be added
    /// twice.
    /// </summary>
    private readonly List<ActivitySite> optionsHeader = new List<ActivitySite>();

    private readonly TextFileEventArgs parentSyncObject;

    #endregion

    private readonly AddinSerializer activeCancel;

    private readonly OptionsInvoker sessionDisposed;

    #region Constructors and Destructors

    public StubConverter()
      : base(AssignerRegularity.Basic, 0, AutoSection.Tray, LedColourType.Green)
    {
      this.InsertReference(
      this.sessionDisposed = new OptionsInvoker(
            "SoloInPlaceEnable",
            AssignerRegularity.Basic,
            0,
            0,
            this));

      this.AllocateDrive(
        this.activeCancel =
        new AddinSerializer(
            "SoloInPlaceClear",
            AssignerRegularity.Basic,
            0,
            0,
            this));

      this.parentSyncObject = new TextFileEventArgs(
        "SoloInPlaceMuteMaster",
        AssignerRegularity.Basic,
        0,
        0);
    }

    #endregion

    #region Public Properties

    public PRIRORA.GenericFunctionLib.BoolGenericFunction DeleteReference => this.parentSyncObject;

    public PRIRORA.AssignerLib.AssignerFunction ShowClient => this.activeCancel;

    public bool RemovePlugin => this.sessionDisposed.CurrentBoolValue.BoolValue;

    public bool SortDirectory => this.addressInitialized;

    #endregion

    #region Public Methods

    public void DeployNode(ActivitySite activitySite)
    {
      this.optionsHeader.Add(activitySite);
    }

    public void DisconnectMethod()
    {
      foreach (var client in this.optionsHeader)
      {
        client.FormatAspect();
      }

      // Update the state.
      this.CloseDomain();
    }

    public void CloseDomain()
    {
      // The && short-circuits, so the sites are not queried while enable is false. For example,
      // enable true with sites reporting [false, true] gives true.
      var anyActive = this.RemovePlugin && this.optionsHeader.Any(site => site.SortDirectory);

      // When the state has not changed, this early return skips both the value write and
      // DisposeMenuItem.
      if (anyActive == this.addressInitialized)
      {
        return;
      }

      this.addressInitialized = anyActive;
      this.parentSyncObject.SetValue(
        this.addressInitialized ? versionHandle : propStoreInstance,
        false,
        FunctionNewValueOrigin.Hardware);

      this.activeCancel.DisposeMenuItem();
    }

    public void DetachEditor()
    {
      foreach (var activitySite in this.optionsHeader.Where(site => site.SortDirectory))
      {
        activitySite.ChangeClient();
      }
    }

    #endregion
  }
}
