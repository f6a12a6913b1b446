/*
 * Builds the solo bus controls for one instance: a gain knob, a button that resets it to 0, a mute
 * switch, one ActionTable per solo channel and a default main solo feed point. InsertActivator
 * works out the gain for a path feeding a solo channel from the mute, that channel's ActionTable
 * switch and the knob. Every instance joins a static list, so when a solo channel path raises its
 * lockDisposed event, UncheckCommand can collect the formats and push them to all instances.
 * Changes to gain or mute call ResolveAspect, which also refreshes each solo channel path through
 * CopyDevice.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Audio.Routing.ProcessingBlock;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
  internal class PartitionTable : StoreInvoker
  {
    #region constructors

    public PartitionTable(AssignerRegularity queryHeader, int currentKeywords)
      : base(queryHeader, currentKeywords, true)
    {
      this.cancelPosition = new Dictionary<int, ActionTable>();

      this.StoreFunction(this.parentCategory = new ProjectLayout("SoloGain", queryHeader, currentKeywords, 0, this));
      this.StoreAssignerFunction(new LedEventTriggerSwitchAssignerFunction("SoloGain0dB", queryHeader, currentKeywords, 0,
        StandardLegends.ZeroGainLegends, this.SortLine, LedStatus.On, LedStatus.Off, LedColourType.Green));
      this.StoreFunction(this.parentKeywords = new NodeToken("SoloMute", queryHeader, currentKeywords, 0, this), LedColourType.Yellow);

      // One ActionTable per solo channel number from Min to Max inclusive, keyed by that number
      // for CloneDatabase and InsertActivator.
      for (int key = AssignerRegularityHelper.Min(AssignerRegularity.SoloChan); key <= AssignerRegularityHelper.Max(AssignerRegularity.SoloChan); key++)
      {
        this.cancelPosition.Add(key, new ActionTable(key, this) );
      }

      // Instance 1 defaults to feeding post all; every other instance defaults to pre fader.
      var defaultValue = currentKeywords == 1 ? PathMainSoloFeedPoint.PostAll : PathMainSoloFeedPoint.PreFader;
      this.StoreFunction(this.DefaultPathSoloMainFeedPointFunction = new ControlTable("DefaultMainSoloFeed", queryHeader, currentKeywords, 0, defaultValue));
      // these have to come after the storage is set up
      new EnumToSwitch<PathMainSoloFeedPoint>(this.DefaultPathSoloMainFeedPointFunction.GenericAssignerFunction.Id, "MainSoloFeedNone", new string[] { "None" }, PathMainSoloFeedPoint.None);
      new EnumToSwitch<PathMainSoloFeedPoint>(this.DefaultPathSoloMainFeedPointFunction.GenericAssignerFunction.Id, "MainSoloFeedPreFader", new string[] { "PreF", "Pre Fader" }, PathMainSoloFeedPoint.PreFader);
      new EnumToSwitch<PathMainSoloFeedPoint>(this.DefaultPathSoloMainFeedPointFunction.GenericAssignerFunction.Id, "MainSoloFeedPostAll", new string[] { "PstA", "Post All" }, PathMainSoloFeedPoint.PostAll);

      // solo post-all toggle -
      // may 2018: decide to have this gloabl, not per path instance
      new EnumToSwitch<PathMainSoloFeedPoint>(this.DefaultPathSoloMainFeedPointFunction.GenericAssignerFunction.Id, "MainSoloFeedTogglePostAll", new string[] { "TgPA", "Toggle Post All" },
        new List<PathMainSoloFeedPoint>() { PathMainSoloFeedPoint.PreFader, PathMainSoloFeedPoint.PostAll },
        new Dictionary<PathMainSoloFeedPoint, LedValueEventArgs>() { { PathMainSoloFeedPoint.PostAll, LedValueEventArgs.On } });

      // Registering here lets the static UncheckCommand reach every instance, and the handler
      // makes raising filterCollection refresh the solo channel paths.
      filterPosition.Add(this);
      this.filterCollection += this.DisposeProcess;
      StoreInvoker.ListDatabase();
    }

    #endregion constructors

    #region properties

    public ControlTable DefaultPathSoloMainFeedPointFunction
    {
      get { return this.nodeSet; }
      private set { this.nodeSet = value; }
    }

    /// <summary>
    /// Linear gain of the knob, or 0.0 while muted.
    /// </summary>
    public double FindPartition => this.parentKeywords.CurrentBoolValue.BoolValue ? 0.0 : this.parentCategory.GenerateResource;

    #endregion properties

    #region functions

    private void ExtractDisk()
    {
    }
    #endregion functions

    #region static functions

    private static void EnableDockingPane(AssignerRegularity queryHeader)
    {
      // Subscribes every existing solo channel path, whatever regularity is passed in.
      foreach (var pathFormatter in PartitionTable.AttachMenu(null))
      {
        pathFormatter.lockDisposed += PartitionTable.UncheckCommand;
      }
    }

    private static void UncheckCommand(PathFormatter queryHeader)
    {
      // A set, so a format shared by several paths is stored only once; paths without a format are
      // skipped.
      var formats = new HashSet<Format>();

      foreach (var pathFormatter in PartitionTable.AttachMenu(null))
      {
        Format format = pathFormatter.SearchMethod();
        if (format != null)
        {
          formats.Add(format);
        }
      }

      StoreInvoker.DisposeDevice = formats.ToArray();
      foreach (var soloPartition in filterPosition)
      {
        // Each instance rebuilds with the path that raised the event.
        soloPartition.BuildTemplate(null, queryHeader);
      }
      StoreInvoker.ListDatabase();
    }
    #endregion static functions

    public void PrintQueue(int queryHeader)
    {
      // Looks up the solo channel path by number; the change notification is raised only when the
      // path is found and resolved.
      var pathFormatter = PartitionTable.ClosePackage(queryHeader);
      if (pathFormatter == null)
      {
        StoreInvoker.queryHeader.TraceEvent(TraceEventType.Error, 0, "Failed to find solo chan PathFormatter for regular {0}", queryHeader);
        return;
      }

      this.ResolveAspect(null, pathFormatter);
      this.SplitToolbar();
    }

    // Something may have changed on solo bus - update the gain
    private void DisposeProcess(object queryHeader, EventArgs currentKeywords)
    {
      this.CopyDevice();
    }

    public bool CloneDatabase(int queryHeader)
    {
      var toReturn = false;

      ActionTable busToSoloChan;
      // An unknown solo channel is logged and reported as false rather than thrown.
      if (!cancelPosition.TryGetValue(queryHeader, out busToSoloChan))
      {
        StoreInvoker.queryHeader.TraceEvent(TraceEventType.Error, 0, "BusFeedingSoloChan called with unknown SoloChannel {0}", queryHeader);
      }
      else
      {
        toReturn = busToSoloChan.FreeCondition;
      }
      return toReturn;
    }

    public event EventHandler childPath;

    protected void SplitToolbar()
    {
      this.childPath?.Invoke(this, EventArgs.Empty);
    }

    private static PathFormatter ClosePackage(int queryHeader)
    {
      return ProcessStack.SelectQueue.JoinBitmap(AssignerRegularity.SoloChan, queryHeader);
    }

    private static IEnumerable<PathFormatter> AttachMenu(int? queryHeader)
    {
      // With null, this takes every solo channel number, built with Enumerable.Range from the
      // minimum for as many numbers as there are regulars; otherwise it takes only the given
      // number. Numbers with no path are dropped.
      var numIds = queryHeader == null
        ? Enumerable.Range(
          AssignerRegularityHelper.Min(AssignerRegularity.SoloChan),
          AssignerRegularityHelper.NumRegulars(AssignerRegularity.SoloChan))
        : new[] { queryHeader.Value };

      return numIds.Select(PartitionTable.ClosePackage).Where(path => path != null);
    }

    protected override IEnumerable<PathFormatter> FreePane()
    {
      return PartitionTable.AttachMenu(null);
    }

    private void SortLine()
    {
      // Reset driven by the SoloGain0dB button, sharing one 0.0 event value.
      this.parentCategory.SetValue(PartitionTable.nodeHeader, false);
    }

    private void CopyDevice()
    {
      // Only the first item of each outline tuple that is a ContextLoader gets ReplaceBookmark;
      // other items are skipped.
      foreach (var chanPath in PartitionTable.AttachMenu(null).SelectMany(this.ViewOutline).Select(dpd => dpd.Item1 as ContextLoader).Where(dpn => dpn != null))
      {
        chanPath.ReplaceBookmark();
      }
    }

    public override void ResolveAspect(Bookmark queryHeader = null, PathFormatter currentKeywords = null)
    {
      base.ResolveAspect(queryHeader, currentKeywords);
      this.CopyDevice();
    }

    protected override double InsertActivator(PathFormatter queryHeader)
    {
      double toReturn = 0.0;
      var aspectKeywords = queryHeader.ClearSolution;
      // Gain stays 0.0 when muted or when the channel's ActionTable switch is off. The indexer
      // throws KeyNotFoundException if the path's channel has no table. Example: unmuted, switch
      // on, knob gain 0.5 and base result 0.8 give 0.4.
      if (!this.parentKeywords.CurrentBoolValue.BoolValue && this.cancelPosition[aspectKeywords].FreeCondition)
      {
        toReturn = this.parentCategory.GenerateResource;
      }
      toReturn *= base.InsertActivator(queryHeader);
      return toReturn;
    }

    private static readonly RealValueEventArgs nodeHeader = new RealValueEventArgs(0.0);

    private readonly ProjectLayout parentCategory;
    private readonly NodeToken parentKeywords;

    private static readonly List<PartitionTable> filterPosition = new List<PartitionTable>();

    private readonly Dictionary<int, ActionTable> cancelPosition;

    private ControlTable nodeSet;

    /// <summary>
    /// Runs once before first use, so the subscription in EnableDockingPane is set up whenever the
    /// solo channel regularity is created.
    /// </summary>
    static PartitionTable()
    {
      ProcessStack.SelectQueue.CallWhenRegularityCreated(AssignerRegularity.SoloChan, EnableDockingPane);
    }
  }  // end PartitionTable
}  // end AudioServer namespace
