/*
 * Builds 24 selectable destinations for one instance number, registers them as an audio slot,
 * labels each with the name of its routed source and tracks which one is selected. The constructor
 * must call ClearStore before the labelling loop, because ClearStore is what fills nodeLength; the
 * loop then pairs each destination with a name labeller and a label. DeleteNetwork and SelectQueue
 * both end in AllocateImage on the 1-based selected entry. AddAspect reports the label text for
 * one entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DspIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
  class DirectoryFactory
  {
    #region constants

    /// <summary>
    /// Number of destinations built, and the valid range 1..24 for every 1-based index taken by the
    /// public methods.
    /// </summary>
    public const int queryHeader = 24;

    #endregion constants

    public DirectoryFactory(AssignerRegularity queryHeader, int currentKeywords, BookmarkList firstUserData)
    {
      this.currentKeywords = currentKeywords;

      // The selection is 1-based and starts at the first destination, so AllocateImage reads
      // nodeLength[0] until DeleteNetwork changes it.
      this.firstUserData = 1;

      this.timerMap = new PathTree(queryHeader, currentKeywords, AutoSection.OpIoSrc, this, firstUserData, LedColourType.Red);

      this.ClearStore();

      this.namesSet = new Dictionary<IDspDest, RoutedSourceNameLabeller>();
      this.nextReason = new SolutionInfo[DirectoryFactory.queryHeader];

      int destIndex = 0;

      const string nameLabelTemplate = "StudioMonitorMonitorSourceNameLabel";

      foreach (var studio in this.nodeLength)
      {
        this.namesSet[studio] = studio.UpdatePackage();
        this.nextReason[destIndex] = new SolutionInfo(nameLabelTemplate, queryHeader, currentKeywords, destIndex, this.namesSet[studio], timerMap, 0);
        ++destIndex;
      }
      // Hooks the path's selector function to the labeller map, which is complete only once the
      // loop above has run.
      this.OpenFile(timerMap.ClearDeployment);
    }

    public PathTree IncreasePlugin
      => this.timerMap;

    public string ClearView
      => DeviceLoader.BuildAssistant(this.currentKeywords);

    private void ClearStore()
    {
      int muteId = 1;
      // Ids run on from 1: this extra destination gets Index 1 and studio n gets Index n + 1, so
      // studio 24 ends at 25.
      this.parentQuery = new StoreEventArgs(this.timerMap) { Index = muteId++ };

      for (int studio = 1; studio <= DirectoryFactory.queryHeader; ++studio)
      {
        this.nodeLength[studio - 1] = new ProcessCollection(studio, this, this.timerMap) { Index = muteId++ };
      }

      // The extra destination comes first in the registered list, followed by the 24 in studio
      // order.
      IDspDest[] destinations = new IDspDest[] { this.parentQuery }.Concat(this.nodeLength).ToArray();

      this.previousOutput = new FileSite(this.timerMap);

      FileSite[] sources = new[]
      {
        this.previousOutput
      };

      var sio = LocalAudioIORegistry.Instance;

      var lsr = new AudioSlotIORange(SubHostIdAssignerRegularityExtensions.ToSubHostId(AssignerRegularity.BusPath), this.currentKeywords)
      {
        SlotName = this.ClearView,
        Dests = destinations,
        Sources = sources
      };

      sio.Register(lsr);
    }

    public void CloneView()
    {
      for (int studio = 1; studio <= DirectoryFactory.queryHeader; ++studio)
      {
        if (this.nodeLength != null)
        {
          this.nodeLength[studio - 1].lockDisposed();
        }
      }

      this.previousOutput?.lockDisposed();
    }

    private void AllocateImage()
    {
      this.nodeLength[this.firstUserData - 1].OpenTextFile();
    }

    /// <summary>
    /// Reacts only when the given number equals the current selection, reapplying it; any other
    /// value is ignored.
    /// </summary>
    public void SelectQueue(int queryHeader)
    {
      // are we commanding a change of studio focus?
      if (queryHeader == this.firstUserData)
      {
        this.AllocateImage();
      }
    }

    public void DeleteNetwork(int queryHeader)
    {
      if (queryHeader < 1 || queryHeader > DirectoryFactory.queryHeader)
        throw new ArgumentOutOfRangeException("source");
      this.firstUserData = queryHeader;
      this.AllocateImage();
    }

    /// <summary>
    /// Prefers the label built in the constructor; for example, AddAspect(3) reads nextReason[2].
    /// Falls back to the destination's own text, then to an empty string when neither exists.
    /// </summary>
    public string AddAspect(int queryHeader)
    {
      PriroraAssert.Assert(queryHeader >= 1 && queryHeader <= DirectoryFactory.queryHeader);
      var ddn = this.nextReason[queryHeader - 1];
      if (ddn != null)
      {
        return ddn.BatchBuildNode();
      }
      var ss = this.nodeLength[queryHeader - 1];
      if (ss == null)
      {
        return String.Empty;
      }
      return ss.FormatAction();
    }

    public Format PublishView
    {
      get { return this.timerMap.ShowAction; }
      set { this.timerMap.ShowAction = value; }
    }

    public void OpenFile(IntRealGenericFunction queryHeader)
    {
      MultiDspRoutePointSwitching.AdaptDestSelectorFunction(queryHeader, this.namesSet, 1);
    }

    #region members

    private StoreEventArgs parentQuery;
    private readonly ProcessCollection[] nodeLength = new ProcessCollection[DirectoryFactory.queryHeader];

    private readonly int currentKeywords;
    private int firstUserData;
    private readonly PathTree timerMap;
    private FileSite previousOutput;

    private readonly Dictionary<IDspDest, RoutedSourceNameLabeller> namesSet;
    private readonly SolutionInfo[] nextReason = new SolutionInfo[DirectoryFactory.queryHeader];

    #endregion members
  }  // end DirectoryFactory
}  // end namespace
