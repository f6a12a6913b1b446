/*
 * Base for console I/O registries that turn a slot's range of routables into registered domains: a
 * slot domain under the owning subhost, one I/O domain per source and destination, and numbered
 * component domains under each I/O domain. Derived classes call BuildAndRegisterDomains first,
 * then attach the resulting I/O domains to their own registries and add components.
 * RebuildIODomain and AdjustNumberOfComponentDomains later reshape the component set, and
 * UpdateIODomainFormatLabels renames components from a labeller. All registration goes through the
 * shared DomainsManager, so domains are found again by address rather than held here.
 */
namespace PRIRORA.ConsoleIO
{
  using System;
  using System.Linq;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Globalization;

  using PRIRORA.SolraLor;
  using PRIRORA.SolraLor.Domains;

  using PRIRORA.NetworkUtils;

  using PRIRORA.RoutingEngine.IO;

  using PRIRORA.NetworkTypes.RoutingAssignerArgs;
  using PRIRORA.NetworkTypes.IODevice;

  using PRIRORA.Utils;
  using PRIRORA.UtilsLib;

  using PRIRORA.Severity;

  public abstract class LocalIORegistry
    {
      protected LocalIORegistry() { }

      /// <summary>
      /// Shared by every class derived from this one; its switch level decides whether the verbose
      /// messages below are built at all.
      /// </summary>
      public static readonly SeverityTraceSource Trace = new SeverityTraceSource("ConsoleIO.LocalIORegistry");

        /// <summary>
        /// Read from NetManager.Instance on each access and not stored, so every call uses the
        /// domains manager the singleton holds at that moment.
        /// </summary>
        public DomainsManager DomainsManager
        {
          get
          {
            return NetManager.Instance.Domains;
          }
        }

        #region Methods

          protected string GetDebugString(INetDecoratable netDecoratable)
        {
          PriroraAssert.Assert(netDecoratable != null, "netDecoratable is null.");
  
          return netDecoratable.ToDecoratedString(DecoratedStringFlags.Default);
        }

        #region Build and register

        /// <summary>
        /// The slot is registered before the factory is built because the factory is constructed
        /// with that slot. Sources and destinations are then built and registered separately, and a
        /// null Sources or Dests skips that half. The returned factory's SourcesByRoutable and
        /// DestsByRoutable have already had any rejected domains removed by registerIODomains.
        /// </summary>
        protected RoutableIoDomainsFactory<TSource, TDest>
          BuildAndRegisterDomains<TSource, TDest>(RoutableSlotIORange<TSource, TDest> slotIORange,
                                                  Signals signals, uint summingCount)
          where TSource : class, IRoutable
          where TDest : class, IRoutable
        {
          PriroraAssert.Assert(slotIORange != null, "slotIORange is null.");

          var ioDomainsFactory =
            new RoutableIoDomainsFactory<TSource, TDest>
            (
              registerAndReturnSlot(slotIORange),
              signals, summingCount
            );

          var sources = slotIORange.Sources;
          if (sources != null)
          {
            ioDomainsFactory.BuildSourceDomains(sources.ToArray());
            registerIODomains(ioDomainsFactory.SourcesByRoutable);
          }

          var dests = slotIORange.Dests;
          if (dests != null)
          {
            ioDomainsFactory.BuildDestDomains(dests.ToArray());
            registerIODomains(ioDomainsFactory.DestsByRoutable);
          }

          return ioDomainsFactory;
        }

        /// <summary>
        /// Finds or creates the slot domain at the subhost address nested by slot index with
        /// IoStyle.Input. If that address holds no domain, or one that is not a Slot, the as cast
        /// gives null and a new Slot is registered. Otherwise the existing slot is reused, so
        /// several ranges in the same slot share one Slot.
        /// </summary>
        private Slot registerAndReturnSlot<TSource, TDest>
          (RoutableSlotIORange<TSource, TDest> slotIORange)
          where TSource : IRoutable
          where TDest : IRoutable
        {
          PriroraAssert.Assert(slotIORange != null,"slotIORange is null.");

          var subHost = SubHostLookup.Instance.GetSubHost(slotIORange.SubHostId);

          // Create a slot sub domain
          var slotIndex = (ushort)slotIORange.SlotIndex;
          var slotAddress = subHost.Address.CreateNested(slotIndex, IoStyle.Input);

          // Check if there is a slot here already
          Slot currSlot = DomainsManager.GetDomain(slotAddress) as Slot;
          
          if (currSlot == null)
          {
            currSlot = new Slot(subHost, slotIndex, slotIORange.SlotName, Arrangement.Unspecified);
            DomainsManager.Register(currSlot);
          }

          return currSlot;
        }

        /// <summary>
        /// Registers all I/O domains in one call. Any that the manager rejects trip the assert and
        /// are then removed from the caller's map, so the map left behind holds only accepted
        /// domains.
        /// </summary>
        private void registerIODomains<TKey>(Dictionary<TKey, Io> ioDomainsByRoutable)
        {
          var rejectedIODomains = DomainsManager.Register(ioDomainsByRoutable.Values.Cast<Domain>().ToArray());
          PriroraAssert.Assert(rejectedIODomains.Count == 0, "rejectedIODomains.Count is not 0.");

          if (rejectedIODomains.Count != 0)
          {
            // Join matches each rejected domain to the map entry holding the same Domain and
            // yields its key. ToList collects the keys before removal so the dictionary is not
            // changed while the join still reads it.
            rejectedIODomains.Join(ioDomainsByRoutable, domain => domain, pair => (Domain)pair.Value, (domain, pair) => pair.Key)
                             .ToList()
                             .ForEach (key => ioDomainsByRoutable.Remove(key));
          }
        }

        #endregion Build and register

        /// <summary>
        /// Removes the routable's I/O domain from the domains manager by its address. The routable
        /// must already have a domain in the given registry, or InvalidOperationException is
        /// thrown.
        /// </summary>
        protected void DeregisterRoutable<TRoutable>(TRoutable routable, Registry<TRoutable> registry)
          where TRoutable : class, IRoutable
        {
          PriroraAssert.Assert(routable != null, "routable is null.");
          PriroraAssert.Assert(registry != null, "registry is null.");

          // Get the domain for the routable from the registry
          var routableDomain = registry.GetDomain(routable);

          if (routableDomain == null)
          {
            throw new InvalidOperationException("No I/O domain associated with " + routable);
          }

          DomainsManager.Deregister(routableDomain.Address);
        }

        #region Rebuild

        /// <summary>
        /// Replaces every sub-domain of an I/O domain with components numbered 1 to componentCount.
        /// Old sub-domains are deregistered by address and disposed where they implement
        /// IDisposable. An ArgumentException from that step is traced and returns false with
        /// nothing new added. With componentCount 0 the domain is only emptied and no labels are
        /// applied.
        /// </summary>
        protected bool RebuildIODomain(Io ioDomain, int componentCount, ILabelsFormat formatLabeller)
        {
          PriroraAssert.Assert(ioDomain != null, "ioDomain is null.");
          PriroraAssert.Assert(componentCount >= 0, "componentCount is not >= 0.");

          // Checked first so the decorated string is only built when verbose tracing is on.
          if (Trace.Switch.Level == SourceLevels.Verbose)
          {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "Rebuilding \"{0}\".", GetDebugString(ioDomain));
          }

          Domain[] oldDomains;
          try
          {
            oldDomains = DomainsManager.Deregister(DomainsManager.GetSubDomains(ioDomain.Address).Select(domain => domain.Address).ToArray()).ToArray();
            if (oldDomains.Length > 0)
            {
              oldDomains.OfType<IDisposable>().DisposeAll();
            }
          }
          catch (ArgumentException ex)
          {
            Trace.TraceEvent
            (
              TraceEventType.Error, 0,
              "Error deregistering old components of \"{0}\": {1}.",
              GetDebugString(ioDomain),
              ex.Message
            );

            return false;
          }

          if (componentCount > 0)
          {
            AddComponentDomains(ioDomain, 1, componentCount);
            if (formatLabeller != null)
            {
              UpdateIODomainFormatLabels(ioDomain, formatLabeller);
            }
          }

          return true;
        }

        /// <summary>
        /// Grows or shrinks the Input-style components to newComponentCount instead of rebuilding
        /// them, so surviving components are kept. Example: with 2 components and a new count of 5,
        /// components 3, 4 and 5 are added. With 5 and a new count of 3, the domains after the
        /// first three, in the order GetSubDomains returns them, are deregistered. Equal counts
        /// change only the labels.
        /// </summary>
        protected bool AdjustNumberOfComponentDomains
          (Io ioDomain, int newComponentCount, ILabelsFormat formatLabeller)
        {
          var currDomains = DomainsManager.GetSubDomains
          (
            ioDomain.Address,
            IoStyle.Input,
            Signals.None
          );

          int currNumComponents = currDomains.Length;

          if (currNumComponents < newComponentCount)
          {
            // Add new components
            int firstNewComponentIndex = currNumComponents + 1;
            int numComponentsToAdd = newComponentCount - currNumComponents;

            if (Trace.Switch.Level == SourceLevels.Verbose)
            {
              Trace.TraceEvent
              (
                TraceEventType.Verbose, 0,
                "Registering {0} additional new components for {1}.",
                numComponentsToAdd,
                GetDebugString(ioDomain)
              );
            }

            // A failed add is traced as an error, and the method goes on to the relabelling step.
            if (!AddComponentDomains(ioDomain, firstNewComponentIndex, numComponentsToAdd))
            {
              Trace.TraceEvent
              (
                TraceEventType.Error, 0,
                "Failed to add {0} components to \"{1}\".", numComponentsToAdd, ioDomain
              );
            }
          }
          else if (currNumComponents > newComponentCount)
          {
            // Remove superfluous components
            var aspectsToRemove =
              currDomains
              .Skip(newComponentCount)
              .Select(domain => domain.Address)
              .ToArray();

            // Whatever Deregister returns is disposed where it implements IDisposable, the same
            // handling RebuildIODomain gives the old domains.
            var rejectedIODomains = DomainsManager.Deregister(aspectsToRemove);
            if (rejectedIODomains.Any())
            {
              rejectedIODomains.OfType<IDisposable>().DisposeAll();
            }
          }

          // Labels are reapplied after any resize because the component set may have changed; with
          // no components there is nothing to rename.
          if (newComponentCount > 0 && formatLabeller != null)
          {
            UpdateIODomainFormatLabels(ioDomain, formatLabeller);
          }

          return true;
        }

        /// <summary>
        /// Builds numComponentsToAdd components numbered from firstComponentIndex. Each is named by
        /// its number in invariant culture and carries the I/O domain's signals, and all are
        /// registered in one call. A count of zero returns true without touching the manager, and
        /// any rejection is traced and returns false.
        /// </summary>
        protected bool AddComponentDomains(Io ioDomain, int firstComponentIndex, int numComponentsToAdd)
        {
          if (0 == numComponentsToAdd)
          {
            return true;
          }

          var signalsToSet = ioDomain.CarriedSignals;

          Domain[] newComponentDomains;

          // Build component domains. Notice that the component numbers are one-based.
          newComponentDomains =
            Enumerable.Range(firstComponentIndex, numComponentsToAdd)
            .Select<int, Domain>(componentNumber => new Component(ioDomain, (ushort)componentNumber, componentNumber.ToString(CultureInfo.InvariantCulture), signalsToSet, 1))
            .ToArray();

          // Add the component domains to the domains manager
          var rejectedIODomains = DomainsManager.Register(newComponentDomains);
          if (rejectedIODomains.Count > 0)
          {
            Trace.TraceEvent
            (
              TraceEventType.Error, 0,
              "Failed to register {0} components: {1}.",
              rejectedIODomains.Count,
              rejectedIODomains.AsString()
            );

            return false;
          }
          return true;
        }

        /// <summary>
        /// Tags the I/O domain with its format name, then pairs its Input-style components in order
        /// with the labeller's ComponentLabels. Zip stops at the shorter sequence, so extra
        /// components or extra labels are left alone. A null or empty label keeps the component's
        /// current name, such as the numeric name given by AddComponentDomains.
        /// </summary>
        protected void UpdateIODomainFormatLabels(Io ioDomain, ILabelsFormat formatLabeller)
        {
          PriroraAssert.Assert(ioDomain != null, "ioDomain is null.");
          PriroraAssert.Assert(formatLabeller != null, "formatLabeller is null.");

          formatLabeller.TagIoWithFormatName(ioDomain);

          var nestedDomains = DomainsManager.GetSubDomains
          (
            ioDomain.Address,
            IoStyle.Input,
            Signals.None
          );

          // Update component name to reflect format, including format number, for e.g. ToneReferenceFormat

          foreach (var componentDetail in nestedDomains.Zip
          (
            formatLabeller.ComponentLabels, (component, formatLabel) => new { component, formatLabel }
          ))
          {
            var currFormatLabel = componentDetail.formatLabel;
            if (!string.IsNullOrEmpty(currFormatLabel))
            {
              componentDetail.component.Name = currFormatLabel;
            }
          }
        }
        #endregion Rebuild

        #endregion Methods
    }
}
