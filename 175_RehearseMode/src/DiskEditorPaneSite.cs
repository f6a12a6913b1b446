/*
 * Tracks how many record channels the configuration's regularities expose and reports when that
 * total changes. The constructor snapshots the regularities, computes ChannelCount and then
 * subscribes to the configuration's sessionPosition event. Each such event recomputes the total,
 * raises containerInstance only if it differs, and always hands the regularity to pathMonitor,
 * whose callback is DisableNode.
 */
namespace RehearseMode
{
  using System;
  using System.Diagnostics;
  using System.Linq;
  using PRIRORA.SolraLor;
  using PRIRORA.SolraLor.Domains;
  using PRIRORA.NetworkTypes;
  using PRIRORA.NetworkTypes.RoutingAssignerArgs;
  using Utils;

  /// <summary>
  /// A regular engine for rehearsal mode
  /// </summary>
  internal sealed partial class DiskEditorPaneSite
  {
    /// <summary>
    /// The configuration.
    /// </summary>
    private readonly ProjectSitePaneSite configuration;

    /// <summary>
    /// The regularities of the configuration.
    /// </summary>
    private readonly AssignerRegularity[] regularities;

    /// <summary>
    /// Perform scoped memory.
    /// </summary>
    private readonly MemoryScopePaneSite<AssignerRegularity> pathMonitor;

    /// <summary>
    /// Initializes a new instance of the <see cref="DiskEditorPaneSite"/> class.
    /// </summary>
    /// <param name="configuration">The namespace of the configuration.</param>
    internal DiskEditorPaneSite(ProjectSitePaneSite configuration)
    {
      this.configuration = configuration;
      // ToArray takes a snapshot, so the set of regularities counted is fixed at construction.
      this.regularities = configuration.DetachMenu.ToArray();
      this.pathMonitor = new MemoryScopePaneSite<AssignerRegularity>("PathMonitor", AddinStackPaneSite.sessionPosition, this.DisableNode, 1000);
      // Counting before subscribing means the first change event compares against a real total
      // rather than zero.
      this.UpdateChannelCount();
      configuration.sessionPosition += this.OnDisplayedRegularsChanged;
    }

    private System.Collections.Generic.IEnumerable<AssignerRegularity> Regularities
    {
      get
      {
        return this.regularities;
      }
    }

    private int channelCount;

    /// <summary>
    /// Gets the channel count.
    /// </summary>
    public int ChannelCount
    {
      get
      {
        return this.channelCount;
      }

      private set
      {
        this.channelCount = value;
      }
    }

    private void UpdateChannelCount()
    {
      // Sums CountChannels over every regularity, starting from 0; for example, regularities with
      // 2 and 3 record channels give 5.
      this.ChannelCount = this.Regularities.Aggregate(0, this.AddChannelCount);
    }

    private int CountChannels(AssignerRegularity regularity)
    {
      var counter = new RecordChannelCounter { domains = AddinStackPaneSite.AttachContext, subHost = this.configuration.SearchServer(regularity) };
      // Each regular number from OrderDisk is folded into the running total by AddRecordChannels.
      return this.configuration.OrderDisk(regularity).Aggregate(0, counter.AddRecordChannels);
    }

    private void OnDisplayedRegularsChanged(object sender, BookmarkLayoutPaneSite e)
    {
      var regularity = e.RebuildNode;
      AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Information, 0, "Displayed regulars of {0} have changed.", regularity);

      // The old total is kept so the event fires only on a real change; 5 before and 5 after
      // raises nothing.
      var channelCount = this.ChannelCount;

      this.UpdateChannelCount();

      if (channelCount != this.ChannelCount)
      {
        this.OnChannelCountChanged();
      }

      // This runs on every change, even when the count stayed the same.
      this.pathMonitor.DisableNode(regularity);
    }

    /// <summary>
    /// The state changed.
    /// </summary>
    public event EventHandler<SolutionSetPaneSite> userDataAvailable;

    private void OnStateChanged(SolutionSetPaneSite e)
    {
      var handler = this.userDataAvailable;

      if (handler != null)
      {
        handler(this, e);
      }
    }

    /// <summary>
    ///   The channel count changed.
    /// </summary>
    public event EventHandler<PRIRORA.NetworkTypes.IntValueEventArgs> containerInstance;

    private void OnChannelCountChanged()
    {
      var handler = this.containerInstance;

      if (handler != null)
      {
        // Handlers receive the new total, not the difference.
        handler(this, new PRIRORA.NetworkTypes.IntValueEventArgs(this.ChannelCount));
      }
    }

    private int AddChannelCount(int total, AssignerRegularity regularity)
    {
      return total + this.CountChannels(regularity);
    }

    #region Nested type: RecordChannelCounter

    private sealed class RecordChannelCounter
    {
      public PRIRORA.SolraLor.Domains.IManagesDomains domains;

      public SubHost subHost;

      public int AddRecordChannels(int total, int regular)
      {
        var subHostAddress = this.subHost.Address.CreateNested((ushort)regular, IoStyle.PointToPoint);
        var subDomains = this.domains.GetSubDomains(subHostAddress, IoStyle.PointToPoint, 0);
        // Only the first sub-domain whose name contains "Record" is used, and a regular with none
        // adds nothing. Example: total 4 and a record domain with 3 sub-domains returns 7.
        var recordDomain = subDomains.FirstOrDefault(IsRecordDomain);
        if (recordDomain == null)
        {
          return total;
        }

        return total + this.domains.GetSubDomains(recordDomain.Address, IoStyle.PointToPoint, 0).Count();
      }

      private static bool IsRecordDomain(Domain domain)
      {
        // string.Contains compares ordinally and case-sensitively, so "record" in lower case does
        // not match.
        return domain.Name.Contains("Record");
      }
    }

    #endregion
  }
}
