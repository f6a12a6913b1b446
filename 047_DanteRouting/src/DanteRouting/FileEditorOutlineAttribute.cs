using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DanteDotNet.Routing;
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using SolteRen.Routing;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Removes registry entries for a device's channels when the device reports that its channels
    /// are no longer valid.
    /// </summary>
    [Export(typeof (IDanteRoutingInitComponent))]
    internal sealed class FileEditorOutlineAttribute : IDanteRoutingInitComponent, IPartImportsSatisfiedNotification
    {
        #region Private Members

        private static readonly TraceSource s_Trace =
            new SeverityTraceSource("DanteRouting.RoutingDevicesChannelsInvalidationHandler");

        private readonly DanteIoRegistry m_AudioIoRegistry = DanteIoRegistry.Instance;
        private readonly AudioSourceLookup m_AudioSourceLookup = AudioSourceLookup.Instance;
        private readonly TemplateAttributeOutlineAttribute m_DanteDestHelpers = TemplateAttributeOutlineAttribute.OpenCondition;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Hidden default constructor.
        /// </summary>
        private FileEditorOutlineAttribute()
        {
        }

        #endregion Constructors

        #region Initialisation

        /// <summary>
        /// Devices are hooked here, once MEF has finished composing this part.
        /// </summary>
        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            Devices.DeviceCreated += OnDeviceCreated;
            Devices.DeviceDestroyed += OnDeviceDestroyed;
        }

        #endregion Initialisation

        #region Event Handlers

        /// <summary>
        /// Each device gets its own handler, which is removed again when the device is destroyed so
        /// the device holds no reference to this part.
        /// </summary>
        private void OnDeviceCreated(object sender, RoutingDeviceEventArgs args)
        {
            args.RoutingDevice.HasValidChannelsChanged += OnHasValidChannelsChanged;
        }

        private void OnDeviceDestroyed(object sender, RoutingDeviceEventArgs args)
        {
            args.RoutingDevice.HasValidChannelsChanged -= OnHasValidChannelsChanged;
        }

        /// <summary>
        /// Called by Dante API when the validity of a device's channels changes.
        /// </summary>
        /// <param name="sender">
        /// The device that has been updated.
        /// </param>
        /// <param name="args">
        /// Empty argument.
        /// </param>
        private void OnHasValidChannelsChanged(object sender, EventArgs args)
        {
            // Senders that are not RoutingDevice are ignored.
            var device = sender as RoutingDevice;
            if (device != null)
            {
                // Only the loss of valid channels does anything; the channels becoming valid again
                // does not register anything here.
                if (device.HasValidChannels)
                {
                    return;
                }

                DeregisterChannels(device);
            }
        }
        
        #endregion Event Handlers

        #region Private Member Functions

        /// <summary>
        /// Both the transmit side (sources) and the receive side (destinations) of the device are
        /// deregistered.
        /// </summary>
        private void DeregisterChannels(RoutingDevice device)
        {
            s_Trace.TraceEvent(TraceEventType.Information, 0,
                "Deregistering all routable channels associated with {0}.",
                device.DebugName);

            DeregisterRoutables(m_AudioIoRegistry.Sources, device.DeviceTxChannels, LookupAudioSource);
            DeregisterRoutables(m_AudioIoRegistry.Dests, device.DeviceRxChannels, LookupAudioDest);
        }

        private static void DeregisterRoutables<TChannel, TRoutable>(Registry<TRoutable> registry, DeviceChannels<TChannel> channels, Func<TChannel, TRoutable> lookup)
            where TChannel : Channel
            where TRoutable : class, IRoutable
        {
            // Channels with no matching routable object are skipped by the null filter.
            foreach (var item in channels.AllChannels
                .Select(lookup).WhereNotNull())
            {
                s_Trace.TraceEvent(TraceEventType.Information, 0,
                    "Deregistering {0}.", item);

                registry.Deregister(item);
            }
        }

        /// <summary>
        /// Delegate for <see cref="Enumerable.Select{TSource,TResult}(System.Collections.Generic.IEnumerable{TSource},Func{TSource,TResult})"/>
        /// for de-registering all <see cref="IDanteAudioSource"/> instances linked to the current
        /// device.
        /// </summary>
        /// <param name="channel">
        /// The <see cref="TxChannel"/> to handle disconnection for.
        /// </param>
        /// <returns>
        /// The <see cref="IDanteAudioSource"/> linked to the channel, or <see langword="null"/>.
        /// </returns>
        private IDanteAudioSource LookupAudioSource(TxChannel channel)
        {
            return m_AudioSourceLookup.Lookup(channel);
        }
        
        /// <summary>
        /// Delegate for <see cref="Enumerable.Select{TSource,TResult}(System.Collections.Generic.IEnumerable{TSource},Func{TSource,TResult})"/>
        /// for de-registering all <see cref="IDanteAudioDest"/> instances linked to the current
        /// device.
        /// </summary>
        /// <param name="channel">
        /// The <see cref="RxChannel"/> to handle disconnection for.
        /// </param>
        /// <returns>
        /// The <see cref="IDanteAudioDest"/> linked to the channel, or <see langword="null"/>.
        /// </returns>
        private IDanteAudioDest LookupAudioDest(RxChannel channel)
        {
            return m_DanteDestHelpers.RegisterTreeNode(channel);
        }
        
        #endregion Private Member Functions
    }
}
