/*
 * Builds per-direction usage readouts for the Transmit and Receive directions, and adds a hook
 * that blocks automatic ownership while a snapshot loads, all as MEF exports. Each
 * ServerServiceMethodTree export constructor uses DanteDirections.ForEach to create one
 * DualDomainUsageFunction subclass per direction, giving six readouts in all. The base constructor
 * subscribes each one to its reporter's UsageChanged event. On every change the base refreshes the
 * 0..MaximumBandwidth range if the maximum moved, then calls the subclass PublishValue.
 * PublishValue sends a value to displays only when it differs from the last value sent.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.ConsoleIO.Diagnostics;

namespace LiveAudioServer
{
   // ReSharper disable once ClassNeverInstantiated.Global
   [Export(typeof(ServerServiceMethodTree))]
   sealed class AllocatedUsageFunctions : ServerServiceMethodTree
   {
      [ImportingConstructor]
      AllocatedUsageFunctions(AggregatedAllocatedResourcesUsageReporter reporter)
      {
         // Creates one AllocatedUsageFunction per direction. The instance is not stored; its
         // subscription to reporter.UsageChanged, made in the base constructor, keeps it reachable
         // and updated.
         DanteDirections.ForEach(directionId => new AllocatedUsageFunction(reporter, directionId));
      }

      sealed class AllocatedUsageFunction : DualDomainUsageFunction
      {
         public AllocatedUsageFunction(AggregatedAllocatedResourcesUsageReporter reporter, SignalFlows direction) : base("AllocatedUsage", direction, DisplayAs.Analog, reporter)
         {
            // Marks the output informational and publishes the current channel count once, so
            // displays have a value before the first UsageChanged.
            InitialiseOutput();
         }

         protected override void PublishValue()
         {
            uint value = CurrentUsage.ChannelsInUse;
            // Duplicate suppression: a count of 12 followed by another 12 sends nothing. Because
            // lastPublished is null before the first call, the first value is always sent.
            if (lastPublished.HasValue && lastPublished.Value == value)
               return;

            SendToDisplays(new IntValueEventArgs((int)value));
            lastPublished = value;
         }

         /// <summary>
         /// Last value sent to displays; null until the first publish.
         /// </summary>
         uint? lastPublished;
      }
   }

   // ReSharper disable once ClassNeverInstantiated.Global
   [Export(typeof(IServerBootstrapComponent))]
   sealed class ServerServiceImporter : InitComponentImporter<ServerServiceMethodTree>, IServerBootstrapComponent
   {
      [ImportingConstructor]
      ServerServiceImporter()
      {
         TraceConstruction();
      }



      public void TraceConstruction()
      {
         this.TraceConstructionExtension();
      }
   }

   // ReSharper disable once ClassNeverInstantiated.Global
   [Export(typeof(ServerServiceMethodTree))]
   sealed class ProjectedHeadroomFunctions : ServerServiceMethodTree
   {
      [ImportingConstructor]
      ProjectedHeadroomFunctions(AggregatedProjectedResourcesUsageReporter reporter)
      {
         // Same pattern: one headroom readout per direction, kept alive by its subscription to the
         // reporter.
         DanteDirections.ForEach(directionId => new ProjectedHeadroomFunction(reporter, directionId));
      }

      sealed class ProjectedHeadroomFunction : DualDomainUsageFunction
      {
         public ProjectedHeadroomFunction(IReportsDualDomainResourcesUsage reporter, SignalFlows direction) : base("ProjectedHeadroom", direction, DisplayAs.Analog, reporter)
         {
            InitialiseOutput();
         }

         protected override void PublishValue()
         {
            // Reads CurrentUsage once, so the headroom and the channel count checked below come
            // from a single lookup.
            BandwidthUsage bandwidthUsage = CurrentUsage;
            uint latestHeadroom = bandwidthUsage.Headroom;

            // Lifted comparison: a null lastPublished never equals a value, so the first call
            // always publishes.
            if (lastPublished != null && lastPublished == latestHeadroom)
               return;

            SendToDisplays(new IntValueEventArgs((int)latestHeadroom));
            lastPublished = latestHeadroom;

            // The early return above means this runs only when headroom changes. The warning fires
            // on the move to zero (for example 4 to 0 with 16 channels in use) and is skipped if
            // no channels are in use.
            if (latestHeadroom == 0 && bandwidthUsage.ChannelsInUse != 0)
               StatusBar.SendMessage(new WarningMsgEventArgs("All Dante dual-domain " + DirectionName + " have now been used."));
         }

         uint? lastPublished;
      }
   }

   /// <summary>
   /// Shared base that binds a readout to one direction and one usage reporter, keeps its display
   /// range in step with the maximum bandwidth, and leaves value publishing to subclasses.
   /// </summary>
   abstract class DualDomainUsageFunction : OutputOnlyAssignerFunction
   {
      protected DualDomainUsageFunction(string name, SignalFlows direction, DisplayAs displayAs, IReportsDualDomainResourcesUsage reporter) :
         base(CreateFunctionId(name, direction), displayAs, (ValueEventArgs)null)
      {
         PriroraAssert.Assert(!string.IsNullOrEmpty(name));
         PriroraAssert.Assert(direction != SignalFlows.Nowhere);
         PriroraAssert.Assert(reporter != null);

         this.direction = direction;
         this.reporter = reporter;

         // Every usage change from the reporter reaches OnUsageChanged for this direction.
         reporter.UsageChanged += OnUsageChanged;
      }

      static FunctionId CreateFunctionId(string name, SignalFlows direction)
      {
         PriroraAssert.Assert(!string.IsNullOrEmpty(name));
         PriroraAssert.Assert(direction != SignalFlows.Nowhere);

         // The enum interpolates by member name. For example, "ProjectedUsage" with Receive gives
         // "DualDomainRoutingReporting.DanteReceive.ProjectedUsage", so each name and direction
         // pair gets a distinct id.
         return new FunctionId($"DualDomainRoutingReporting.Dante{direction}.{name}", AssignerRegularity.Informational, 0);
      }

      protected abstract void PublishValue();

      protected void InitialiseOutput()
      {
         SetOutputValidity(OutputValidity.Informational);
         PublishValue();
      }

      protected string DirectionName => FormLoaderMethodTree.PublishLine(direction);
      /// <summary>
      /// Re-fetched on every read, so values track the reporter's latest Usage. The per-direction
      /// map must hold an entry for this direction.
      /// </summary>
      protected BandwidthUsage CurrentUsage => reporter.Usage.BandwidthUsageByDanteDirection[direction];

      void UpdateRangeIfChanged()
      {
         // Re-prepares without display only when the cached maximum is unset or differs. For
         // example, a cached 64 against a new maximum of 128 triggers it.
         if (maximumBandwidth == null || maximumBandwidth != CurrentUsage.MaximumBandwidth)
            PrepareAgainNoDisplay();
      }

      protected override void CollatePrepareData()
      {
         // Creates prepare data lazily. If a different PrepareEventArgs type is already assigned,
         // the type check below skips the range setup.
         PrepareData ??= new IntPrepareEventArgs();

         if (PrepareData is IntPrepareEventArgs intPrepareData)
         {
            // Caches the maximum that UpdateRangeIfChanged compares against. The travel range
            // becomes 0..maximum, for example 0..64.
            maximumBandwidth = (int)CurrentUsage.MaximumBandwidth;
            intPrepareData.TravelMin = 0;
            intPrepareData.TravelMax = maximumBandwidth.Value;
         }

         base.CollatePrepareData();
      }

      void OnUsageChanged(object sender, EventArgs e)
      {
         // The range is refreshed before the value, so the next published value is sent against
         // the current range.
         UpdateRangeIfChanged();

         PublishValue();
      }

      readonly SignalFlows direction;
      readonly IReportsDualDomainResourcesUsage reporter;

      /// <summary>
      /// Maximum behind the last prepared range; null until the first prepare.
      /// </summary>
      int? maximumBandwidth;
   }

   // ReSharper disable once ClassNeverInstantiated.Global
   [Export(typeof(ServerServiceMethodTree))]
   sealed class ProjectedUsageFunctions : ServerServiceMethodTree
   {
      [ImportingConstructor]
      ProjectedUsageFunctions(AggregatedProjectedResourcesUsageReporter reporter)
      {
         DanteDirections.ForEach(directionId => new ProjectedUsageFunction(reporter, directionId));
      }

      sealed class ProjectedUsageFunction : DualDomainUsageFunction
      {
         public ProjectedUsageFunction(AggregatedProjectedResourcesUsageReporter reporter, SignalFlows direction) : base("ProjectedUsage", direction, DisplayAs.Analog, reporter)
         {
            InitialiseOutput();
         }

         protected override void PublishValue()
         {
            uint value = CurrentUsage.ChannelsInUse;
            // Sends the projected count only when it changed; the first call always sends.
            if (lastPublished.HasValue && lastPublished.Value == value)
               return;

            SendToDisplays(new IntValueEventArgs((int)value));
            lastPublished = value;
         }

         uint? lastPublished;
      }
   }

   static class DanteDirections
   {
      /// <summary>
      /// Fixed order: Transmit, then Receive. Nowhere is excluded, which matches the asserts in the
      /// base constructor.
      /// </summary>
      static readonly SignalFlows[] Directions = { SignalFlows.Transmit, SignalFlows.Receive };

      public static void ForEach(Action<SignalFlows> action)
      {
         foreach (SignalFlows directionId in Directions)
            action(directionId);
      }
   }

   // ReSharper disable once ClassNeverInstantiated.Global
   [Export(typeof(IInhibitsAutomaticLocalOwnership))]
   sealed class SnapshotLoadOwnershipInhibitor : IInhibitsAutomaticLocalOwnership
   {
      [ImportingConstructor]
      SnapshotLoadOwnershipInhibitor(SnapshotLoader snapshotLoader)
      {
         this.snapshotLoader = snapshotLoader;
      }

      /// <summary>
      /// Ignores the address and state, so automatic ownership is inhibited for every device while
      /// snapshotLoader.IsLoadingSnapshot is true.
      /// </summary>
      bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address, OwnershipState ownershipState)
      {
         return snapshotLoader.IsLoadingSnapshot;
      }

      readonly SnapshotLoader snapshotLoader;
   }
}
