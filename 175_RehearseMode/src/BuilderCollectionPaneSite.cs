using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
  /// <summary>
  ///   Configures the paths of each regularity during rehearsal mode.
  /// </summary>
  internal sealed class BuilderCollectionPaneSite : IDisposable
  {
    private readonly ControlPaneSite domainSite;

    private readonly ActivityDictionaryPaneSite nodeAssigner;

    private readonly ReferenceCollectionPaneSite register;

    private IEnumerator<DomainEditorPaneSite> rehearsalSlots;

    private readonly AddinDesignerPaneSite domainSiteAssigner = new AddinDesignerPaneSite();

    private readonly ActionSerializerPaneSite directoryPathAssigner = new ActionSerializerPaneSite();

    /// <summary>
    ///   Initializes a new instance of the <see cref="BuilderCollectionPaneSite" /> class.
    /// </summary>
    /// <param name="domainSite">The domain site.</param>
    /// <param name="register">The register.</param>
    internal BuilderCollectionPaneSite(ControlPaneSite domainSite, ReferenceCollectionPaneSite register)
    {
      this.domainSite = domainSite;
      this.register = register;
      // The slot enumerator is shared by every regularity and channel, so each configured path
      // takes the next slot and none is handed out twice.
      this.RehearsalSlotsEnumerator = DomainEditorPaneSite.RebuildStore.GetEnumerator();
      // The node assigner is built from the directory path assigner's enumerator, so this line
      // must come after the field initialisers that create that assigner.
      this.nodeAssigner = new ActivityDictionaryPaneSite(this.AttachAssistant.AttachAssistant.GetEnumerator());

      // Regularities are configured in order, and the first failure stops the loop, so later
      // regularities get no paths at all.
      foreach (var regularity in domainSite.RebuildStore.DetachMenu)
      {
        if (!this.ConfigurePathsOfRegularity(regularity))
        {
          break;
        }
      }
    }

    private IEnumerator<DomainEditorPaneSite> RehearsalSlotsEnumerator
    {
      get { return this.rehearsalSlots; }
      set { this.rehearsalSlots = value; }
    }

    /// <summary>
    /// Gets the directory path assigner.
    /// </summary>
    public ActionSerializerPaneSite AttachAssistant { get { return this.directoryPathAssigner; } }

    /// <summary>
    /// Gets the domain site assigner.
    /// </summary>
    public AddinDesignerPaneSite DisconnectServer { get { return this.domainSiteAssigner; } }

    /// <summary>
    /// Gets the node assigner.
    /// </summary>
    public ActivityDictionaryPaneSite AttachContext { get { return this.nodeAssigner; } }

    /// <summary>
    ///   Configures the paths of the <see cref="AssignerRegularity" />.
    /// </summary>
    /// <param name="regularity">The regularity.</param>
    /// <returns><c>true</c> If configuration finished successfully.</returns>
    private bool ConfigurePathsOfRegularity(AssignerRegularity regularity)
    {
      var context = new RegularityContext { regularity = regularity, owner = this };
      // The matching Stop trace is written in the finally block, so every Start is paired with a
      // Stop even when an exception is thrown.
      AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Start, 0, "ConfigurePathsOfRegularity {0}.", context.regularity);
      
      try
      {
        var subHostContext = new SubHostContext { context = context };
        // With nothing in the directory path assigner's OrderDisk, no regularity can be
        // configured, so the constructor loop stops here.
        if (!this.AttachAssistant.OrderDisk.Any())
        {
          return false;
        }

        var subHost = this.domainSite.RebuildStore.SearchServer(context.regularity);
        if (subHost == null)
        {
          // A regularity with no sub-host is treated as a configuration error rather than being
          // skipped.
          throw new ArgumentException("No sub-host", "regularity");
        }

        subHostContext.subHostAddress = subHost.Address;

        // All stops at the first channel that returns false, so the channels after it are never
        // configured.
        return this.domainSite.RebuildStore.OrderDisk(context.regularity).Select(context.CreateChannel).All(subHostContext.ConfigurePath);
      }
      finally
      {
        AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Stop, 0, "ConfigurePathsOfRegularity {0}.", context.regularity);
      }
    }

    /// <summary>
    /// The configure path.
    /// </summary>
    /// <param name="subHostAddress">The domain.</param>
    /// <param name="channel">The channel.</param>
    /// <returns><c>true</c> If the path extracted from <paramref name="channel"/> was configured successfully.</returns>
    private bool ConfigurePath(Address subHostAddress, PartitionResolverPaneSite channel)
    {
      // The channel number is cast to ushort, so a value outside 0 to 65535 wraps around instead
      // of being rejected.
      var regularPath = subHostAddress.CreateNested((ushort)channel.Regular, IoStyle.PointToPoint);
      var toDomain = AddinStackPaneSite.AttachContext.GetDomain(regularPath);
      if (toDomain == null)
      {
        AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ConfigurePath: {0} maps to no domain.", channel);
        // A channel that maps to no domain is skipped, but it does not count as a failure and it
        // uses no rehearsal slot.
        return true;
      }

      AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ConfigurePath: {0} mapped to \"{1}\".", channel, toDomain);

      // A slot is taken before the node assigner is asked, so when ChangeMethod fails, that slot
      // is still used up.
      if (!this.RehearsalSlotsEnumerator.MoveNext())
      {
        AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Information, 0, "ConfigurePath: exhausted resources at {0}.", channel);
        return false;
      }

      if (!this.AttachContext.ChangeMethod(toDomain))
      {
        return false;
      }

      // The three assignments below all use the same Current slot, so they must run before the
      // enumerator moves again.
      this.AttachAssistant.AttachContext(this.RehearsalSlotsEnumerator.Current);
      this.DisconnectServer.DetachMenu(channel);
      this.register.SearchServer(this.RehearsalSlotsEnumerator.Current, channel);
      return true;
    }

    /// <summary>
    ///   Finalises an instance of the <see cref="BuilderCollectionPaneSite" /> class.
    /// </summary>
    ~BuilderCollectionPaneSite()
    {
      this.Dispose(false);
    }

    /// <summary>
    ///   Disposes the instance; allows it to be garbage-collected.
    /// </summary>
    public void Dispose()
    {
      this.Dispose(true);

      GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
      // Only explicit disposal drops the enumerator; the finalizer path does nothing.
      if (!disposing)
      {
        return;
      }

      this.RehearsalSlotsEnumerator = null;
    }

    #region Nested type: RegularityContext

    /// <summary>
    ///   Holds the regularity whose paths are configured.
    /// </summary>
    private sealed class RegularityContext
    {
      public BuilderCollectionPaneSite owner;

      public AssignerRegularity regularity;

      /// <summary>
      /// Creates the channel.
      /// </summary>
      /// <param name="regular">
      /// The channel.
      /// </param>
      /// <returns>
      /// The <see cref="PartitionResolverPaneSite"/>.
      /// </returns>
      public PartitionResolverPaneSite CreateChannel(int regular)
      {
        return new PartitionResolverPaneSite
        {
          Regularity = this.regularity,
          Regular = regular
        };
      }
    }

    #endregion

    #region Nested type: SubHostContext

    /// <summary>
    /// Holds the sub-host address of one regularity so that ConfigurePath can be passed to All as a
    /// single-argument delegate.
    /// </summary>
    private sealed class SubHostContext
    {
      public RegularityContext context;

      public Address subHostAddress;

      /// <summary>
      /// Configures the path of a channel.
      /// </summary>
      /// <param name="channel">
      /// The channel.
      /// </param>
      /// <returns>
      /// The <see cref="bool"/>.
      /// </returns>
      public bool ConfigurePath(PartitionResolverPaneSite channel)
      {
        return this.context.owner.ConfigurePath(this.subHostAddress, channel);
      }
    }

    #endregion
  }
}
