using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleIO
{
  /// <summary>
  /// Notifies its registered handlers when Dsp route names change.
  /// </summary>
  /// <remarks>
  /// Dsp route names can change when a domain name changes or a signal's association with a label changes. Changes
  /// can occur singly or in batches. For example, changing the notes in a tag could result in the association of each
  /// signal in that tag being changed at once, and thus results in the representation of multiple Dsp route names
  /// changing.
  /// </remarks>
  public static class DspRouteNamesChangeNotifier
  {
    private static readonly SeverityTraceSource s_traceSource =
      new SeverityTraceSource("ConsoleIO.DspRouteNamesChangeNotifier");

    private static readonly List<IHandlesDspRouteNameChanges> s_dspRouteNameChangesHandlers =
      new List<IHandlesDspRouteNameChanges>();

    /// <summary>
    /// Created once by the static constructor; every subscribed event feeds addresses into it, and
    /// it hands them to RefreshHandlers in batches.
    /// </summary>
    private static Batcher<Address> s_batcher;

    /// <summary>
    /// Static constructor, initializes the DspRouteNamesChangeNotifier.
    /// </summary>
    static DspRouteNamesChangeNotifier()
    {
      // Runs on first use of the class, so the domains manager must already be importable before
      // any handler is added.
      SubscribeToNameChanges();
    }

    /// <summary>
    /// Adds a given Dsp route name change handler.
    /// </summary>
    public static void AddHandler(IHandlesDspRouteNameChanges dspRouteNameChangesHandler)
    {
      PriroraAssert.Assert(dspRouteNameChangesHandler != null, "dspRouteNameChangesHandler != null");
      // The handler list is locked here and in RefreshHandlers so a handler added while a batch is
      // being delivered does not change the list during the foreach.
      lock (s_dspRouteNameChangesHandlers)
      {
        s_dspRouteNameChangesHandlers.Add(dspRouteNameChangesHandler);
      }
    }

    private static void SubscribeToNameChanges()
    {
      var domainsManager = CoreComponentsImporter.DomainsManager;
      PriroraAssert.Assert(domainsManager != null, "domainsManager != null");

      // The batcher collects changed addresses and delivers them together, so a tag change that
      // alters many associations at once reaches each handler as one call with an array rather
      // than one call per signal.
      s_batcher = new Batcher<Address>(
        "DspRouteNamesUpdateBatcher", s_traceSource, RefreshHandlers, 1000);

      domainsManager.DomainNameChanged += (sender, e) => s_batcher.Add(e.Id);
      // Label association events only feed the batcher when labelling integration is enabled;
      // otherwise only domain name changes trigger a refresh.
      if (Options.Options.HasLabellingSystemIntegration)
      {
        LabellingManager.Instance.LabelAssociationRegistered += (sender, e) =>
                                                                s_batcher.Add(e.LabelAssociation.Address);

        LabellingManager.Instance.LabelAssociationChanged += (sender, e) =>
                                                             s_batcher.Add(e.LabelAssociation.Address);

        // The deregistered event carries the address directly as its item, not a label
        // association.
        LabellingManager.Instance.LabelAssociationDeregistered += (sender, e) => s_batcher.Add(e.Item);

        LabellingManager.Instance.LabelWithAssociationChanged += (sender, e) =>
                                                                 s_batcher.Add(e.LabelAssociation.Address);
      }
    }

    private static void RefreshHandlers(Address[] changedAddresses)
    {
      lock (s_dspRouteNameChangesHandlers)
      {
        s_traceSource.TraceEvent(
          TraceEventType.Verbose,
          0,
          "Refreshing {0} dsp route name reporters.", s_dspRouteNameChangesHandlers.Count);
        // Handlers run while the lock is held, so a handler that calls AddHandler from another
        // thread blocks until every handler in this batch has finished.
        foreach (var dspRouteNameChangesHandler in s_dspRouteNameChangesHandlers)
        {
          dspRouteNameChangesHandler.HandleDspRouteNameChanges(changedAddresses);
        }
      }
    }
  }
}
