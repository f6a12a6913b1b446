using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;

using SolteRen.Routing;

using JetBrains.Annotations;

using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.DanteRouting
   {
   /// <summary>
   ///    Routes audio signals between Dante and RENSAVIA67 IO sources and Dante IO destinations.
   /// </summary>
   internal static class DanteAudioSignalRouter
      {
      public static Result RouteSourceToDest(Address source, Address destination)
         {
         var danteAudioSource = FindDanteAudioSource(source);
         if (danteAudioSource != null) // queried source is Dante IO
            {
            return RouteSourceToDest(danteAudioSource, destination);
            }
         var rensavia67AudioSource = FindRensavia67AudioSource(source);
         if (rensavia67AudioSource != null) // queried source is RENSAVIA67 IO
            {
            return RouteSourceToDest(rensavia67AudioSource, destination);
            }

         // queried source IO not found
         TraceFailure(source, Result.UnrecognisedAddresses);
         return Result.UnrecognisedAddresses;
         }

      /// <summary>
      ///    Gets the <see cref="T:PRIRORA.RoutingEngine.Result" /> from route source to destination.
      /// </summary>
      /// <param name="source">
      ///    The source.
      /// </param>
      /// <param name="destination">
      ///    The destination.
      /// </param>
      /// <returns>
      ///    <see cref="F:PRIRORA.RoutingEngine.Result.EndpointUnrecognised" /> if
      ///    <paramref name="destination" /> isn't
      ///    recognised as a Dante IO.
      ///    Otherwise <see cref="F:PRIRORA.RoutingEngine.Result.UnrecognisedAddresses" /> if
      ///    <paramref name="source" /> is not
      ///    recognised as a Dante IO.
      ///    Otherwise <see cref="F:PRIRORA.RoutingEngine.Result.Success" />.
      /// </returns>
      public static Result RouteSourceToDest(Address source, IDanteAudioDest destination)
         {
         var danteAudioSource = FindDanteAudioSource(source);
         if (danteAudioSource != null) // queried source is Dante IO
            {
            return RouteSourceToDest(danteAudioSource, destination);
            }
         var rensavia67AudioSource = FindRensavia67AudioSource(source);
         if (rensavia67AudioSource != null) // queried source is RENSAVIA67 IO
            {
            return RouteSourceToDest(rensavia67AudioSource, destination);
            }

         // queried source IO not found
         TraceFailure(source, Result.UnrecognisedAddresses);
         return Result.UnrecognisedAddresses;
         }

      /// <summary>
      ///    Gets the <see cref="T:PRIRORA.RoutingEngine.Result" /> from route source to destination.
      /// </summary>
      /// <param name="source">
      ///    The source.
      /// </param>
      /// <param name="destination">
      ///    The destination.
      /// </param>
      /// <returns>
      ///    <see cref="F:PRIRORA.RoutingEngine.Result.EndpointUnrecognised" /> if
      ///    <paramref name="destination" /> isn't
      ///    recognised as a Dante IO.
      ///    Otherwise <see cref="F:PRIRORA.RoutingEngine.Result.Success" />.
      /// </returns>
      public static Result RouteSourceToDest(IDanteAudioSource source, Address destination)
         {
         var danteAudioDest = FindDanteAudioDest(destination);
         if (danteAudioDest == null) // queried destination IO not found
            {
            TraceFailure(destination, Result.EndpointUnrecognised);
            return Result.EndpointUnrecognised;
            }
         return RouteSourceToDest(source, danteAudioDest);
         }

      /// <summary>
      ///    Gets the <see cref="T:PRIRORA.RoutingEngine.Result" /> from route source to destination.
      /// </summary>
      /// <param name="source">
      ///    The source.
      /// </param>
      /// <param name="destination">
      ///    The destination.
      /// </param>
      /// <returns>
      ///    <see cref="F:PRIRORA.RoutingEngine.Result.EndpointUnrecognised" /> if
      ///    <paramref name="destination" /> isn't
      ///    recognised as a Dante IO.
      ///    Otherwise <see cref="F:PRIRORA.RoutingEngine.Result.Success" />.
      /// </returns>
      private static Result RouteSourceToDest(Rensavia67AudioSource source, Address destination)
         {
         var danteAudioDest = FindDanteAudioDest(destination);
         if (danteAudioDest == null) // queried destination IO not found
            {
            TraceFailure(destination, Result.EndpointUnrecognised);
            return Result.EndpointUnrecognised;
            }
         return RouteSourceToDest(source, danteAudioDest);
         }
      private static Result RouteSourceToDest(IDanteAudioSource source, IDanteAudioDest destination)
         {
         return SubscriptionSetter.MakeSubscription(source, destination);
         }

      private static Result RouteSourceToDest(Rensavia67AudioSource source, IDanteAudioDest destination)
         {
         return SubscriptionSetter.MakeSubscription(source, destination);
         }

      /// <summary>
      ///    Clear the subscription between the given endpoints.
      /// </summary>
      /// <param name="source">
      ///    The audio signal's source.
      /// </param>
      /// <param name="destination">
      ///    The destination.
      /// </param>
      /// <returns>
      ///    <see cref="Result.EndpointUnrecognised" /> if
      ///    <paramref name="destination" />
      ///    isn't recognised as a Dante IO destination.
      /// </returns>
      public static Result UnrouteSourceFromDest(Address source, Address destination)
         {
         var danteAudioSource = FindDanteAudioSource(source);
         if (danteAudioSource != null) // queried source is Dante IO
            {
            return UnrouteSourceFromDest(danteAudioSource, destination);
            }
         var rensavia67AudioSource = FindRensavia67AudioSource(source);
         if (rensavia67AudioSource != null) // queried source is RENSAVIA67 IO
            {
            return UnrouteSourceFromDest(rensavia67AudioSource, destination);
            }

         // queried source IO not found
         TraceFailure(source, Result.UnrecognisedAddresses, nameof (UnrouteSourceFromDest));
         return Result.UnrecognisedAddresses;
         }

      /// <summary>
      ///    Clear the subscription between the given endpoints.
      /// </summary>
      /// <param name="source">
      ///    The audio signal's source.
      /// </param>
      /// <param name="destination">
      ///    The audio signal's destination.
      /// </param>
      /// <returns>
      ///    <see cref="Result.UnrecognisedAddresses" /> if
      ///    <paramref name="source" /> isn't recognised
      ///    as a Dante or RENSAVIA67 IO source.
      /// </returns>
      public static Result UnrouteSourceFromDest(Address source, IDanteAudioDest destination)
         {
         var danteAudioSource = FindDanteAudioSource(source);
         if (danteAudioSource != null) // queried source is Dante IO
            {
            return UnrouteSourceFromDest(danteAudioSource, destination);
            }
         var rensavia67AudioSource = FindRensavia67AudioSource(source);
         if (rensavia67AudioSource != null) // queried source is RENSAVIA67 IO
            {
            return UnrouteSourceFromDest(rensavia67AudioSource, destination);
            }

         // queried source IO not found
         TraceFailure(source, Result.UnrecognisedAddresses, nameof (UnrouteSourceFromDest));
         return Result.UnrecognisedAddresses;
         }

      /// <summary>
      ///    Clear the subscription between the given endpoints.
      /// </summary>
      /// <param name="source">
      ///    The audio signal's source.
      /// </param>
      /// <param name="destination">
      ///    The destination.
      /// </param>
      /// <returns>
      ///    <see cref="Result.EndpointUnrecognised" /> if
      ///    <paramref name="destination" />
      ///    isn't recognised as a Dante IO
      ///    destination.
      /// </returns>
      public static Result UnrouteSourceFromDest(IDanteAudioSource source, Address destination)
         {
         var danteAudioDest = FindDanteAudioDest(destination);
         if (danteAudioDest == null) // queried destination IO not found
            {
            TraceFailure(destination, Result.EndpointUnrecognised, nameof (UnrouteSourceFromDest));
            return Result.EndpointUnrecognised;
            }
         return UnrouteSourceFromDest(source, danteAudioDest);
         }

      /// <summary>
      ///    Clear the subscription between the given endpoints.
      /// </summary>
      /// <param name="source">
      ///    The audio signal's source.
      /// </param>
      /// <param name="destination">
      ///    The destination.
      /// </param>
      /// <returns>
      ///    <see cref="Result.EndpointUnrecognised" /> if
      ///    <paramref name="destination" />
      ///    isn't recognised as a Dante IO destination.
      /// </returns>
      private static Result UnrouteSourceFromDest(Rensavia67AudioSource source, Address destination)
         {
         var danteAudioDest = FindDanteAudioDest(destination);
         if (danteAudioDest == null) // queried destination IO not found
            {
            TraceFailure(destination, Result.EndpointUnrecognised, nameof (UnrouteSourceFromDest));
            return Result.EndpointUnrecognised;
            }
         return UnrouteSourceFromDest(source, danteAudioDest);
         }

      /// <summary>
      ///    Clear the subscription between the given endpoints.
      /// </summary>
      /// <param name="source">
      ///    The audio signal's source.
      /// </param>
      /// <param name="destination">
      ///    The destination.
      /// </param>
      /// <returns>
      ///    <see cref="Result.Success" /> without change if
      ///    <paramref name="destination" />
      ///    isn't subscribed to <paramref name="source" />.
      /// </returns>
      private static Result UnrouteSourceFromDest(IDanteAudioSource source, IDanteAudioDest destination)
         {
         if (!destination.IsSubscribedToSource(source))
            {
            return Result.Success;
            }

         return SubscriptionSetter.ClearSubscription(destination);
         }

      /// <summary>
      ///    Clear the subscription between the given endpoints.
      /// </summary>
      /// <param name="source">
      ///    The audio signal's source.
      /// </param>
      /// <param name="destination">
      ///    The destination.
      /// </param>
      /// <returns>
      ///    <see cref="Result.Success" /> without change if
      ///    <paramref name="destination" />
      ///    isn't subscribed to <paramref name="source" />.
      /// </returns>
      private static Result UnrouteSourceFromDest(Rensavia67AudioSource source, IDanteAudioDest destination)
         {
         if (!destination.IsSubscribedToSource(source))
            {
            return Result.Success;
            }

         return SubscriptionSetter.ClearSubscription(destination);
         }

      /// <summary>
      ///    Find the Dante IO source registered with address <paramref name="source" />.
      /// </summary>
      /// <param name="source">
      ///    The address.
      /// </param>
      /// <returns>
      ///    The <see cref="IDanteAudioSource" />.
      /// </returns>
      [CanBeNull]
      private static IDanteAudioSource FindDanteAudioSource(Address source)
         {
         int _;
         return DanteIoRegistry.Instance.Sources.GetByAddress(source, out _);
         }

      /// <summary>
      ///    Find the RENSAVIA67 IO source registered with address <paramref name="source" />.
      /// </summary>
      /// <param name="source">
      ///    The address.
      /// </param>
      /// <returns>
      ///    The <see cref="Rensavia67AudioSource" />.
      /// </returns>
      [CanBeNull]
      private static Rensavia67AudioSource FindRensavia67AudioSource(Address source)
         {
         Rensavia67IORegistry.TryGetRensavia67AudioSource(source, out var rensavia67AudioSource);
         return rensavia67AudioSource;
         }

      /// <summary>
      ///    Find the Dante IO destination registered with address <paramref name="source" />.
      /// </summary>
      /// <param name="source">
      ///    The address.
      /// </param>
      /// <returns>
      ///    The <see cref="IDanteAudioDest" />.
      /// </returns>
      [CanBeNull]
      private static IDanteAudioDest FindDanteAudioDest(Address source)
         {
         int _;
         return DanteIoRegistry.Instance.Dests.GetByAddress(source, out _);
         }

      private static void TraceFailure(Address address, Result result, [CallerMemberName] string memberName = null)
         {
         log.TraceEvent(TraceEventType.Information, 0, $"{memberName} failed: {result} ({address})");
         }

      private static readonly SeverityTraceSource log = new SeverityTraceSource("DanteAudioSignalRouter", SourceLevels.Information);
      }

   [PartCreationPolicy(CreationPolicy.Shared)]
   [Export(typeof(IAllocatesStreamingResources))]
   [Export]
   internal sealed class DanteStreamingResourceAllocator : IAllocatesStreamingResources
      {
      private const Int16 DefaultSlot = 0;

      CommunicationsProtocol IAllocatesStreamingResources.Protocol => DanteCommunicationsProtocol.Instance;

      bool IAllocatesStreamingResources.AllocateForOriginStream(StreamingResourceSpecification source, Address destination)
         {
         switch (source.Signal)
            {
            case Signals.Audio:
            case Signals.Video:
               return false;
            case Signals.AudioSdi12:
            case Signals.AudioRensavia3:
            case Signals.AudioMadi:
            case Signals.AudioHdmi:
               source.Slot = DefaultSlot;
               return true;
            default: throw new ArgumentOutOfRangeException();
            }
         }

      bool IAllocatesStreamingResources.AllocateForThroughStream(StreamingResourceSpecification source, IStreamsOut destination)
         {
         return false;
         }
      }

   [PartCreationPolicy(CreationPolicy.Shared)]
   [Export(typeof(IServerBootstrapComponent))]
   internal sealed class DanteRoutingBootstrapComponent : InitComponentImporter<IDanteRoutingInitComponent>, IServerBootstrapComponent
      {
      [ImportingConstructor]
      private DanteRoutingBootstrapComponent()
         {
         TraceConstruction();
         }

      public new void TraceConstruction()
         {
         ((IServerBootstrapComponent) this).TraceConstructionExtension();
         }
      }

   [Export(typeof(IDanteRoutingInitComponent))]
   internal sealed class RoutingDevicesChannelsInvalidationHandler : IDanteRoutingInitComponent, IPartImportsSatisfiedNotification
      {
      private static readonly TraceSource log = new SeverityTraceSource("DanteRouting.RoutingDevicesChannelsInvalidationHandler");
      private readonly DanteIoRegistry danteIoRegistry = DanteIoRegistry.Instance;
      private readonly AudioSourceLookup audioSourceLookup = AudioSourceLookup.Instance;

      private RoutingDevicesChannelsInvalidationHandler()
         {
         }

      void IPartImportsSatisfiedNotification.OnImportsSatisfied()
         {
         Devices.DeviceCreated += this.OnDeviceCreated;
         Devices.DeviceDestroyed += this.OnDeviceDestroyed;
         }

      private readonly StubTreeActivityQueue audioDestLookup = StubTreeActivityQueue.ChangeVector;

      private void OnDeviceCreated(object sender, RoutingDeviceEventArgs e)
         {
         e.RoutingDevice.HasValidChannelsChanged += this.OnHasValidChannelsChanged;
         }

      private void OnDeviceDestroyed(object sender, RoutingDeviceEventArgs e)
         {
         e.RoutingDevice.HasValidChannelsChanged -= this.OnHasValidChannelsChanged;
         }

      /// <summary>
      ///    Watches for all current registered Dante devices losing channel connectivity, and, for devices that do, removes all
      ///    associated
      ///    channels from the IO registry so that they aren't used elsewhere in error (making changes on Dante devices with lost
      ///    connectivity doesn't
      ///    return an error condition).
      /// </summary>
      private void OnHasValidChannelsChanged(object sender, EventArgs e)
         {
         if (sender is RoutingDevice routingDevice && !routingDevice.HasValidChannels)
            {
            this.DeregisterDeviceChannels(routingDevice);
            }
         }

      private void DeregisterDeviceChannels(RoutingDevice routingDevice)
         {
         log.TraceEvent(TraceEventType.Information, 0, "Deregistering all routable channels associated with {0}.",
                        new[] { routingDevice.DebugName });
         Deregister(this.danteIoRegistry.Sources, routingDevice.DeviceTxChannels, this.LookupSource);
         Deregister(this.danteIoRegistry.Dests, routingDevice.DeviceRxChannels, this.LookupDest);
         }

      private static void Deregister<TChannel, TRoutable>(Registry<TRoutable> registry, DeviceChannels<TChannel> deviceChannels,
                                                          Func<TChannel, TRoutable> lookup)
         where TChannel : Channel where TRoutable : class, IRoutable
         {
         foreach (var danteIo in deviceChannels.AllChannels.Select(lookup).WhereNotNull())
            {
            log.TraceEvent(TraceEventType.Information, 0, "Deregistering {0}.", new object[] { danteIo });
            registry.Deregister(danteIo);
            }
         }

      private IDanteAudioSource LookupSource(TxChannel txChannel)
         {
         return this.audioSourceLookup.Lookup(txChannel);
         }

      private IDanteAudioDest LookupDest(RxChannel rxChannel)
         {
         return this.audioDestLookup.JoinCommand(rxChannel);
         }
      }

   /// <summary>
   ///    A class responsible for representing impartial implementations of Dante functionality relating to subscriptions.
   /// </summary>
   /// <remarks>
   ///    This class is intended to be thread safe.
   /// </remarks>
   internal static class SubscriptionSetter
      {
      public static Result MakeSubscription(IDanteAudioSource source, IDanteAudioDest destination)
         {
         // Get Dante subscription representation of type 'IDanteSubscription' for 'source'.
         var danteSubscription = CreateSubscription(source);
         if (danteSubscription == null)
            {
            return Result.UnrecognisedAddresses;
            }
         var result = SetSubscription(destination, danteSubscription);

         if (result == Result.Success)
            {
            log.TraceEvent(TraceEventType.Verbose, 0, $"Queued work to make subscription from {source} to {destination}");
            }
         else
            {
            log.TraceEvent(TraceEventType.Error, 0, $"Failed to request make subscription from {source} to {destination}");
            }

         return result;
         }

      public static Result MakeSubscription(Rensavia67AudioSource source, IDanteAudioDest destination)
         {
         // Get RENSAVIA67 subscription representation for 'source'.
         var rensavia67Subscription = CreateSubscription(source);
         if (rensavia67Subscription == null)
            {
            return Result.UnrecognisedAddresses;
            }
         var result = SetSubscription(destination, rensavia67Subscription);

         if (result == Result.Success)
            {
            log.TraceEvent(TraceEventType.Verbose, 0, $"Queued work to make subscription from {source} to {destination}");
            }
         else
            {
            log.TraceEvent(TraceEventType.Error, 0,
                           $"Failed to request make subscription from {source} to {destination}");
            }

         return result;
         }

      [UsedImplicitly]
      public static Result ClearSubscription(IDanteAudioDest destination)
         {
         var result = SetSubscription(destination, DanteSubscription.Blank);
         if (result == Result.Success)
            {
            log.TraceEvent(TraceEventType.Verbose, 0, "Queued work to clear subscription of {0}", destination);
            }
         else
            {
            log.TraceEvent(TraceEventType.Error, 0, "Failed to request clear subscription of {0}", destination);
            }
         return result;
         }

      private static Result SetSubscription(IDanteAudioDest destination, DanteSubscription subscription)
         {
         if (destination == null)
            {
            log.TraceEvent(TraceEventType.Error, 0, "Invalid dest");
            return Result.InvalidArgument;
            }

         var rxChannel = destination.RxChannel;
         if (rxChannel == null)
            {
            log.TraceEvent(TraceEventType.Error, 0, "Invalid rx channel for {0}", destination);
            return Result.InvalidArgument;
            }

         var hostDevice = rxChannel.HostDevice;
         if (hostDevice == null)
            {
            log.TraceEvent(TraceEventType.Error, 0, "Invalid host device for {0}", rxChannel);
            return Result.InvalidArgument;
            }

         if (!DanteSubscriptionModificationSuppressor.IsDanteSubscriptionModificationSuppressed())
            {
            // Set Dante subscription.
            hostDevice.SetSubscription(rxChannel, subscription);
            }

         return Result.Success;
         }

      private static Result SetSubscription(IDanteAudioDest destination, Rensavia67Subscription subscription)
         {
         if (destination == null)
            {
            log.TraceEvent(TraceEventType.Error, 0, "Invalid dest");
            return Result.InvalidArgument;
            }

         var rxChannel = destination.RxChannel;
         if (rxChannel == null)
            {
            log.TraceEvent(TraceEventType.Error, 0, "Invalid rx channel for {0}", destination);
            return Result.InvalidArgument;
            }

         var hostDevice = rxChannel.HostDevice;
         if (hostDevice == null)
            {
            log.TraceEvent(TraceEventType.Error, 0, "Invalid host device for {0}", rxChannel);
            return Result.InvalidArgument;
            }

         if (!DanteSubscriptionModificationSuppressor.IsDanteSubscriptionModificationSuppressed())
            {
            // Set RENSAVIA67 subscription.
            hostDevice.SetSubscription(rxChannel, subscription);
            }

         return Result.Success;
         }

      [CanBeNull]
      private static DanteSubscription CreateSubscription(IDanteAudioSource source)
         {
         var txChannel = source.TxChannel;
         if (txChannel == null)
            {
            log.TraceEvent(TraceEventType.Error, 0, "Failed to Dante TX channel from source.");
            return null;
            }

         var hostDevice = txChannel.HostDevice;
         if (hostDevice == null)
            {
            log.TraceEvent(TraceEventType.Error, 0, "Failed to obtain host device for Dante TX channel.");
            return null;
            }

         var deviceName = hostDevice.Names.BrowsedName;
         if (string.IsNullOrEmpty(deviceName))
            {
            log.TraceEvent(TraceEventType.Warning, 0, "Failed to obtain source device name.");
            return null;
            }

         var channelName = txChannel.Name;
         if (string.IsNullOrEmpty(channelName))
            {
            log.TraceEvent(TraceEventType.Warning, 0, "Failed to obtain name of channel in {0}.", deviceName);
            return null;
            }

         return new DanteSubscription(deviceName, channelName);
         }
      
      [CanBeNull]
      private static Rensavia67Subscription CreateSubscription(Rensavia67AudioSource source)
         {
         return new Rensavia67Subscription(source.SdpGuid, source.Slot);
         }

      /// <summary>
      ///    The trace source.
      /// </summary>
      private static readonly SeverityTraceSource log = new SeverityTraceSource("DanteRouting.SubscriptionSetter", SourceLevels.Information);
      }

   /// <summary>
   ///    Derived implementor of <see cref="INominatesStreams" /> for <see cref="IDanteAudioSource" />s and
   ///    <see cref="IDanteAudioDest" />s,
   ///    which utilises the underlying Dante IO routing capabilities to select appropriate streams.
   /// </summary>
   internal sealed class DanteAudioSignalStreamsNominator : Singleton<DanteAudioSignalStreamsNominator>, INominatesStreams
      {
      public DanteAudioSignalStreamsNominator()
         {
         }

      IStreamsIn INominatesStreams.NominateStream(IEnumerable<IStreamsIn> candidateStreams, IStreamsOut precedingStream)
         {
         log.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsIn for preceding stream {0}", precedingStream);
         var danteAudioSource = DanteAudioSlotAssignmentRegistry.Sources.GetAudioSource(precedingStream);
         if (danteAudioSource != null)
            {
            return this.NominateStream(candidateStreams, danteAudioSource);
            }

         if (Rensavia67IORegistry.TryGetRensavia67AudioSource(precedingStream.Tx.Address, out var rensavia67AudioSource))
            {
            return this.NominateStream(candidateStreams, rensavia67AudioSource);
            }
         return null;
         }

      IStreamsOut INominatesStreams.NominateStream(IEnumerable<IStreamsOut> candidateStreams, Address destination)
         {
         log.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsOut for destination {0}", destination);
         var danteAudioDest = DanteIoRegistry.Instance.Dests.GetByAddress(destination);
         if (danteAudioDest == null)
            {
            return null;
            }
         return this.NominateStream(candidateStreams, danteAudioDest);
         }

      /// <summary>
      ///    Gets the <see cref="IStreamsIn" /> to use to route the given source.
      /// </summary>
      /// <remarks>
      ///    The first candidate whose destination is subscribed to <paramref name="danteAudioSource" /> is used.
      /// </remarks>
      /// <param name="candidateStreams">
      ///    A collection of candidates for the <see cref="IStreamsIn" />.
      /// </param>
      /// <param name="danteAudioSource">
      ///    The source of the stream, used to match the selected <see cref="IStreamsIn" />, if suitable.
      /// </param>
      /// <returns>
      ///    The nominated <see cref="IStreamsIn" />, or <c>null</c>.
      /// </returns>
      public IStreamsIn NominateStream(IEnumerable<IStreamsIn> candidateStreams, IDanteAudioSource danteAudioSource)
         {
         PriroraAssert.Assert(candidateStreams != null, "candidateStreams is null");
         PriroraAssert.Assert(danteAudioSource != null, "danteAudioSource is null");

         // Nominate stream matching the source subscription.
         log.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsIn for Dante audio source {0}", danteAudioSource);
         foreach (var candidateStream in candidateStreams)
            {
            var danteAudioDest = DanteAudioSlotAssignmentRegistry.Dests.GetAudioDest(candidateStream);
            if (danteAudioDest != null && danteAudioDest.IsSubscribedToSource(danteAudioSource))
               {
               log.TraceEvent(TraceEventType.Verbose, "Found stream {0} with subscribed dest {1}", candidateStream, danteAudioDest);
               return candidateStream;
               }
            }

         return null;
         }

      public IStreamsIn NominateStream(IEnumerable<IStreamsIn> candidateStreams, Rensavia67AudioSource rensavia67AudioSource)
         {
         PriroraAssert.Assert(candidateStreams != null, "candidateStreams is null");
         PriroraAssert.Assert(rensavia67AudioSource != null, "rensavia67AudioSource is null");

         // Nominate stream matching the source subscription.
         log.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsIn for RENSAVIA67 audio source {0}", rensavia67AudioSource);
         foreach (var candidateStream in candidateStreams)
            {
            var danteAudioDest = DanteAudioSlotAssignmentRegistry.Dests.GetAudioDest(candidateStream);
            if (danteAudioDest != null && danteAudioDest.IsSubscribedToSource(rensavia67AudioSource))
               {
               log.TraceEvent(TraceEventType.Verbose, "Found stream {0} with subscribed dest {1}", candidateStream, danteAudioDest);
               return candidateStream;
               }
            }

         return null;
         }

      /// <summary>
      ///    Gets the <see cref="IStreamsOut" /> to use to route that provided by <paramref name="danteAudioDest" />.
      /// </summary>
      /// <remarks>
      ///    If the destination has a valid subscription, the source of this subscription is used if it is within
      ///    <paramref name="candidateStreams" />.
      /// </remarks>
      /// <param name="candidateStreams">
      ///    A collection of candidates for the <see cref="IStreamsOut" />.
      /// </param>
      /// <param name="danteAudioDest">
      ///    The destination of the stream, used to evaluate the selected <see cref="IStreamsOut" />, if suitable.
      /// </param>
      /// <returns>
      ///    The nominated <see cref="IStreamsOut" />, or <c>null</c>.
      /// </returns>
      public IStreamsOut NominateStream(IEnumerable<IStreamsOut> candidateStreams, IDanteAudioDest danteAudioDest)
         {
         PriroraAssert.Assert(candidateStreams != null, "candidateStreams is null");
         PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest is null");

         // Nominate stream matching the dest subscription.
         log.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsOut for dest {0}", danteAudioDest);

         var subscriptionDanteSource = danteAudioDest.GetSubscriptionDanteAudioSource(log);
         if (subscriptionDanteSource != null)
            {
            foreach (var candidateStream in candidateStreams)
               {
               var audioSource = DanteAudioSlotAssignmentRegistry.Sources.GetAudioSource(candidateStream);
               if (audioSource != null && audioSource.Equals(subscriptionDanteSource))
                  {
                  log.TraceEvent(TraceEventType.Verbose, "Found stream {0} with subscription source {1}", candidateStream, subscriptionDanteSource);
                  return candidateStream;
                  }
               }
            return null;
            }

         var subscriptionRensavia67Source = danteAudioDest.GetSubscriptionRensavia67AudioSource(log);
         if (subscriptionRensavia67Source != null)
            {
            foreach (var candidateStream in candidateStreams)
               {
               if (Rensavia67IORegistry.TryGetRensavia67AudioSource(candidateStream.Tx.Address, out var rensavia67Source) && rensavia67Source.Equals(subscriptionRensavia67Source))
                  {
                  log.TraceEvent(TraceEventType.Verbose, "Found stream {0} with subscription source {1}", candidateStream, subscriptionRensavia67Source);
                  return candidateStream;
                  }
               }
            return null;
            }

         log.TraceEvent(TraceEventType.Verbose, "No subscription audio source found.");
         return null;
         }

      private static readonly SeverityTraceSource log = new SeverityTraceSource("DanteAudioSignalStreamsNominator", SourceLevels.Information);
      }
   }
