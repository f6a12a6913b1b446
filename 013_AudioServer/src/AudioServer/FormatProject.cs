/*
 * Defines the solo feed functions and the base that routes a solo source to solo-bus stores.
 * DiskSite and ResourceProvider are enum functions that call their owner only when the selected
 * value changes. StubResolver places a ResourceProvider and a ConditionType in its store, then
 * answers which feed point and which buses it uses. PackageToken holds the store and solo source
 * and reads a channel from the processing block that matches the feed point. It also connects to
 * or disconnects from each centre-section store listed by SplitAddin, and each disconnect method
 * acts only for its own feed point.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.PathLib.Path;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
  class DiskSite
    : DeploymentDesigner<PathMainSoloFeedPoint>
  {
    public DiskSite(
      string name, AssignerRegularity regularity, int regular, int index, XmlFileAttribute owner,
      PathMainSoloFeedPoint defaultValue, IEnumerable<PathMainSoloFeedPoint> values, bool isFixed = false,
      ControlTable defaultFeedPoint = null)
      : base(name, regularity, regular, index, FeedLegends, defaultValue, isFixed, values)
    {
      this.owner = owner;
      // Seeding lastValue with the default means an update that leaves the default selected does
      // not call the owner.
      lastValue = defaultValue;
      this.defaultFeedPoint = defaultFeedPoint;
      // The handler lets a Common selection follow later changes in the default feed point
      // function.
      if (defaultFeedPoint != null)
        defaultFeedPoint.userData += OnDefaultFeedPointChanged;
    }

    private static readonly SeverityTraceSource Log = new SeverityTraceSource("SoloMainFeedPointFunction");
    private static readonly string[] FeedLegends = { "Feed" };

    private readonly XmlFileAttribute owner;

    private PathMainSoloFeedPoint? lastValue;

    public PathMainSoloFeedPoint ClearNetwork
    {
      get
      {
        // Common means "use the default feed point function's value", so Common with a default set
        // to KillMessage yields KillMessage. With no default function, it logs an error and falls
        // back to CreativeLifecycle.
        var value = CurrentEnumValue.EnumValue;
        if (value == PathMainSoloFeedPoint.Common)
        {
          if (defaultFeedPoint == null)
          {
            Log.TraceEvent(
              TraceEventType.Error, 0,
              "FeedPointToUse can't find default feed point function but feed is set to use default.");
            return PathMainSoloFeedPoint.CreativeLifecycle;
          }
          return defaultFeedPoint.CurrentEnumValue.EnumValue;
        }
        return value;
      }
    }
    private readonly ControlTable defaultFeedPoint;

    protected override void UpdateHardware()
    {
      if (!lastValue.HasValue || CurrentEnumValue.EnumValue != lastValue.Value)
      {
        lastValue = CurrentEnumValue.EnumValue;
        UpdateOwner();
      }
    }

    private void OnDefaultFeedPointChanged(object sender, EventArgs e)
    {
      // A change of the default matters only while this function follows it; any other selection
      // ignores it.
      if (CurrentEnumValue.EnumValue == PathMainSoloFeedPoint.Common)
      {
        UpdateOwner();
      }
    }

    private void UpdateOwner()
    {
      owner.CloseSymbol();
    }
  }

  class ResourceProvider
    : DeploymentDesigner<SoloBusToFeed>
  {
    /// <summary>
    /// buses must hold at least one entry, because buses[0] becomes the default and an empty array
    /// throws.
    /// </summary>
    public ResourceProvider(
      string name, AssignerRegularity regularity, int regular, int index, StubResolver owner,
      SoloBusToFeed[] buses, bool isFixed)
      : base(
        name, regularity, regular, index,
        StandardLegends.SoloBusAssignmentFunctionLegends, buses[0], isFixed, buses)
    {
      this.owner = owner;
    }
    private readonly StubResolver owner;

    /// <summary>
    /// Unlike in DiskSite, this starts null, so the first hardware update always calls
    /// QuoteOptions.
    /// </summary>
    private SoloBusToFeed? lastValue;

    protected override void UpdateHardware()
    {
      if (!lastValue.HasValue || CurrentEnumValue.EnumValue != lastValue.Value)
      {
        lastValue = CurrentEnumValue.EnumValue;
        owner.QuoteOptions();
      }
    }
  }

  /// <summary>
  /// A feed from a solo bus to a source
  /// </summary>
  class StubResolver
    : PackageToken
  {
    public StubResolver(
      string name, MethodStack store, AssignerRegularity[] regularities, string[] legends, SoloBusToFeed[] buses,
      PathMainSoloFeedPoint feedPoint, MenuLayout soloSource,
      bool isFixed, string additionalName = null, LedColourType? ledColour = null, bool childNode = false)
      : base(store, soloSource)
    {
      // Copying into a set collapses duplicate regularities and makes the membership check in
      // SortResource a lookup.
      this.regularities = new HashSet<AssignerRegularity>(regularities);

      this.store = store;
      this.feedPoint = feedPoint;
      var regularity = store.Regularity;
      var regular = store.Regular;
      // Both functions take the store's own regularity and regular, not the regularities array. A
      // fixed resolver offers only CustomMix1, whatever buses were passed.
      store.StoreFunction(
        idMapAndcurrentKeywords = new ResourceProvider(
          name + "BusToFeed", regularity, regular, 0, this, isFixed ? CustomMixOnly : buses, isFixed), ledColour);
      store.StoreFunction(
        nameInstance = new ConditionType(name, regularity, regular, 0, this, legends, regularities, childNode: childNode),
        ledColour);
      if (!string.IsNullOrEmpty(additionalName))
        store.StoreAssignerFunction(
          ((ConditionType)nameInstance).FormatSymbol(
            additionalName, legends));
      // The switch is built from the ConditionType assigner's Id and is not kept in a field.
      new LatchToMomentarySwitch(nameInstance.GenericAssignerFunction.Id, "Momentary." + name, true, null);
    }
    private static readonly SoloBusToFeed[] CustomMixOnly = { SoloBusToFeed.CustomMix1 };
    private readonly MethodStack store;
    private readonly HashSet<AssignerRegularity> regularities;
    public bool SortOutline
    {
      get { return nameInstance.CurrentBoolValue.BoolValue; }
    }

    protected readonly ConditionType nameInstance;

    protected readonly ResourceProvider idMapAndcurrentKeywords;

    private readonly PathMainSoloFeedPoint feedPoint;

    protected override IEnumerable<StoreInvoker> SplitAddin
    {
      get
      {
        // This is lazy: each enumeration asks the centre section again for one store per regular
        // of each regularity in the set.
        return regularities.SelectMany(regularity =>
        {
          return
            AssignerRegularityHelper.AllRegulars(regularity).Select(regular => TempestCentreSection.TheCentreSection.FreeNetwork(regularity, regular));
        });
      }
    }

    public override PathMainSoloFeedPoint FreeClient()
    {
      return feedPoint;
    }

    public override void EnableDeployment()
    {
      nameInstance.UncheckDockingPane();
    }

    /// <summary>
    /// Regularities outside the set always give false; otherwise the store decides, using this solo
    /// source.
    /// </summary>
    public override bool SortResource(AssignerRegularity regularity, int regular)
    {
      if (!regularities.Contains(regularity))
        return false;
      return store.SortResource(SoloSourceImplemented, regularity, regular);
    }

    /// <summary>
    /// This is true when the bus currently chosen in the ResourceProvider feeds the solo bus for
    /// this regularity and regular.
    /// </summary>
    public override bool CleanServer(AssignerRegularity regularity, int regular)
    {
      return idMapAndcurrentKeywords.CurrentEnumValue.EnumValue.FeedsSoloBus(regularity, regular);
    }

    public virtual void QuoteOptions()
    {
      EnableDeployment();
    }
  }

  abstract class PackageToken
    : Bookmark
  {
    protected readonly StoreInfo wrapperEnabledAndcurrentKeywords;

    private MenuLayout soloSource;

    protected abstract IEnumerable<StoreInvoker> SplitAddin { get; }

    public abstract bool CleanServer(AssignerRegularity regularity, int regular);

    public abstract PathMainSoloFeedPoint FreeClient();

    public abstract bool SortResource(AssignerRegularity regularity, int regular);

    public abstract void EnableDeployment();

    protected PackageToken(
      StoreInfo store, MenuLayout soloSource)
    {
      wrapperEnabledAndcurrentKeywords = store;
      SoloSourceImplemented = soloSource;
    }

    protected static readonly SeverityTraceSource rootFont = new SeverityTraceSource("PathSoloSource");

    public MenuLayout SoloSourceImplemented
    {
      get { return soloSource; }
      private set { soloSource = value; }
    }

    PRIRORA.AudioServer.Common.AudioUtils.FormatComponent Bookmark.ConnectAssembly
    {
      get { return wrapperEnabledAndcurrentKeywords.FormatComponent; }
    }

    int? Bookmark.CheckComponent()
    {
      int channel;
      int? result = null;
      // The lock is taken on the object GenerateQueue returns. result stays null unless
      // RegisterDisk is set and the block for the current feed point yields a channel.
      lock (wrapperEnabledAndcurrentKeywords.DisposeResource.GenerateQueue())
      {
        if (wrapperEnabledAndcurrentKeywords.DisposeResource.RegisterDisk)
        {
          // CoarseLabel reads the feed indicator block, and KillMessage reads through
          // ChangeXmlFile; any other feed point passes through this switch unchanged.
          switch (FreeClient())
          {
            case PathMainSoloFeedPoint.CoarseLabel:
              var feedIndicator =
                wrapperEnabledAndcurrentKeywords.DisposeResource.GetProcessingBlock(
                  ProcessingBlockType.FeedIndicator) as ControlInfo;
              // as ControlInfo gives null when the block is missing or of another type, and then
              // no channel is read.
              if (feedIndicator != null && feedIndicator.ToggleTextFile(out channel, 0))
                result = channel;
              break;
            case PathMainSoloFeedPoint.KillMessage:
              if (wrapperEnabledAndcurrentKeywords.DisposeResource.ChangeXmlFile().ChangeNetwork(out channel, 0))
                result = channel;
              break;
          }
          // CommandSectionCreate is handled here with the solo bus feed indicator. The two
          // switches share no case, so while FreeClient returns the same value both times, only
          // one of them can set result.
          switch (FreeClient())
          {
            case PathMainSoloFeedPoint.CommandSectionCreate:
              var soloBusFeedIndicator =
                wrapperEnabledAndcurrentKeywords.DisposeResource.GetProcessingBlock(
                  ProcessingBlockType.SoloBusFeedIndicator) as ControlInfo;
              if (soloBusFeedIndicator != null && soloBusFeedIndicator.ToggleTextFile(out channel, 0))
                result = channel;
              break;
          }
        }
      }
      return result;
    }

    PRIRORA.AudioServer.Common.AudioUtils.IPannerGains Bookmark.PublishForm()
    {
      // A subclass that overrides DetachAssistant to return false gets no panner gains.
      if (!DetachAssistant())
        return null;
      return wrapperEnabledAndcurrentKeywords.PublishForm();
    }

    protected virtual bool DetachAssistant()
    {
      return true;
    }

    public void ResolveAspect()
    {
      // Only stores whose FindPage returns true for this token are resolved.
      foreach (var store in SplitAddin)
      {
        if (store.FindPage(this))
          store.ResolveAspect(this, null);
      }
    }

    public void ProcessPartition()
    {
      // Each of these three methods acts for one feed point, the same three that CheckComponent
      // reads a channel for; for any other feed point they do nothing.
      if (FreeClient() == PathMainSoloFeedPoint.KillMessage)
        DisconnectAll();
    }

    public void CloseAspect()
    {
      if (FreeClient() == PathMainSoloFeedPoint.CoarseLabel)
        DisconnectAll();
    }

    public void GenerateOptions()
    {
      if (FreeClient() == PathMainSoloFeedPoint.CommandSectionCreate)
        DisconnectAll();
    }

    private void DisconnectAll()
    {
      // Unlike ResolveAspect, this calls BuildTemplate on every store without a FindPage check.
      foreach (var store in SplitAddin)
      {
        store.BuildTemplate(this, null);
      }
    }

    internal enum MenuLayout
    {
      queryHeader, currentKeywords, firstUserData, timerMap
    }
  }
}
