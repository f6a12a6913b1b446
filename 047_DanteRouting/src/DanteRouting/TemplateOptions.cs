/*
 * Keeps a thread-safe index from each TX channel to its registered Dante audio source, following
 * the IO registry's Sources registry. Registrations and deregistrations there add and remove
 * entries under a write lock, and each addition raises containerSet once the lock is released.
 * Lookups by channel take a read lock. Lookups by device and channel name first resolve the
 * channel through the routing device registry and return null when any step finds nothing.
 */
namespace PRIRORA.DanteRouting
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Diagnostics.Contracts;
    using System.Threading;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine.IO;
    using PRIRORA.UtilsLib;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1134:AttributesMustNotShareLine", Justification = "MEF attribute clarity.")]
    internal sealed class TemplateOptions
    {
        private readonly RoutingDeviceRegistry routingDeviceRegistry;
        /// <summary>
        /// Guards sourcesByTxChannel: many lookups may read at once, while register and deregister
        /// hold it exclusively.
        /// </summary>
        private readonly ReaderWriterLockSlim sourcesLock = new ReaderWriterLockSlim();
        private readonly Dictionary<TxChannel, IDanteAudioSource> sourcesByTxChannel = new Dictionary<TxChannel, IDanteAudioSource>();

        [ImportingConstructor]
        private TemplateOptions(DanteIORegistry danteIORegistry, RoutingDeviceRegistry routingDeviceRegistry)
        {
            this.routingDeviceRegistry = routingDeviceRegistry;
            danteIORegistry.Sources.ItemRegistered += HandleSourceRegistered;
            danteIORegistry.Sources.ItemDeregistered += HandleSourceDeregistered;
        }

        /// <summary>
        /// Returns null when no source is registered for the channel.
        /// </summary>
        public IDanteAudioSource CheckAction(TxChannel txChannel)
        {
            using (sourcesLock.Read())
            {
                return sourcesByTxChannel.TryGetValueOrDefault(txChannel);
            }
        }

        /// <summary>
        /// Example: an unknown device name returns null without taking the lock, and a known device
        /// with no channel matching by name or label also returns null.
        /// </summary>
        public IDanteAudioSource CheckAction(string deviceName, string channelName)
        {
            RoutingDevice device = routingDeviceRegistry.GetDeviceByProvisionalName(deviceName);
            if (device == null)
            {
                return null;
            }

            TxChannel txChannel = device.DeviceTxChannels.GetChannelByNameOrLabel(channelName);
            if (txChannel == null)
            {
                return null;
            }

            return CheckAction(txChannel);
        }

        /// <summary>
        /// A duplicate TX channel throws InvalidOperationException before the map changes, and no
        /// event is raised. A null channel makes ContainsKey throw ArgumentNullException.
        /// </summary>
        private void Register(IDanteAudioSource danteAudioSource)
        {
            TxChannel txChannel;
            using (sourcesLock.Write())
            {
                txChannel = danteAudioSource.TxChannel;

                if (sourcesByTxChannel.ContainsKey(txChannel))
                {
                    throw new InvalidOperationException("AudioSourceLookup already has a record of Dante audio source " + danteAudioSource);
                }

                sourcesByTxChannel[txChannel] = danteAudioSource;
            }

            // Raised after the write lock is released, so handlers that call CheckAction are not
            // doing so while this thread holds the write lock.
            OnSourceRegistered(new RegistrationEventArgs<IDanteAudioSource>(danteAudioSource));
        }

        private void Deregister(IDanteAudioSource danteAudioSource)
        {
            TxChannel txChannel;
            using (sourcesLock.Write())
            {
                txChannel = danteAudioSource.TxChannel;
                // A source with no channel throws ArgumentException; removing a channel that is
                // not in the map is a silent no-op.
                if (txChannel == null)
                {
                    throw new ArgumentException("Dante audio source has no TxChannel attached", "danteAudioSource");
                }

                sourcesByTxChannel.Remove(txChannel);
            }
        }

        /// <summary>
        /// Raised only for additions; there is no matching event for removals.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<IDanteAudioSource>> containerSet;

        private void OnSourceRegistered(RegistrationEventArgs<IDanteAudioSource> args)
        {
            // The delegate is copied first, so a handler removed between the null check and the
            // call cannot cause a null invocation.
            var handler = containerSet;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void HandleSourceRegistered(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioSource>> args)
        {
            Register(args.Item.Routable);
        }

        private void HandleSourceDeregistered(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioSource>> args)
        {
            Deregister(args.Item.Routable);
        }
    }
}
