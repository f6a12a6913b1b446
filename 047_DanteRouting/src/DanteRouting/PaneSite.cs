namespace PRIRORA.DanteRouting
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Threading;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine.IO;
    using PRIRORA.UtilsLib;
    
    /// <summary>
    /// Looks up the Dante audio source corresponding to a TxChannel that has been registered in the system.
    /// 
    /// When a source is deregistered from the DanteIORegistry, it is removed from the lookup again.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PaneSite
    {
        #region -- Fields --
        private readonly RoutingDeviceRegistry _nameRegistry;
        /// <summary>
        /// Lookups take a shared read lock, so many threads can resolve sources at once while adds
        /// and removes are exclusive.
        /// </summary>
        private readonly ReaderWriterLockSlim lockSlim = new ReaderWriterLockSlim();
        private readonly Dictionary<TxChannel, IDanteAudioSource> channelLookups = new Dictionary<TxChannel, IDanteAudioSource>();
        #endregion

        #region -- Constructors --
        [ImportingConstructor]
        private PaneSite(DanteIORegistry dios, 
            RoutingDeviceRegistry deviceRegistry)
        {
            this._nameRegistry = deviceRegistry;
            dios.Sources.ItemsRegistered += this.OnSourcesRegistered;
            dios.Sources.ItemDeregistered += this.OnSourceDeregistered;
        }
        #endregion

        #region -- Public methods --
        /// <summary>
        /// Lookup method.
        /// </summary>
        /// <param name="txChannel"></param>
        /// <returns></returns>
        public IDanteAudioSource FormatLine(TxChannel txChannel)
        {
            using ( this.lockSlim.Read() )
            {
                // Returns null for an unregistered channel rather than throwing.
                return this.channelLookups.TryGetValueOrDefault(txChannel, null);
            }
        }

        public IDanteAudioSource FormatLine(String deviceName, string channelName)
        {
            // Either a missing device or a missing channel yields null; callers cannot tell the
            // two apart.
            var device = this._nameRegistry.GetDeviceByProvisionalName(deviceName);
            if (device == null)
            {
                return null;
            }

            var tx = device.DeviceTxChannels.GetChannelByNameOrLabel(channelName);
            if (tx == null)
            {
                return null;
            }

            return this.FormatLine(tx);
        }
        #endregion

        #region -- Event Handling --
        #region Registration
        /// <summary>
        /// Whenever a new audio source is registered in the system, it must be added to the TxChannel --
        /// - IDanteAudioSource lookup.
        /// </summary>
        /// <param name="source"></param>
        private void AddSource(IDanteAudioSource source)
        {
            using ( this.lockSlim.Write() )
            {
                var cx = source.TxChannel;

                // A TxChannel registered twice throws, so a duplicate source registration fails
                // loudly instead of replacing the first.
                if ( this.channelLookups.ContainsKey(cx) )
                {
                    throw new InvalidOperationException("AudioSourceLookup already has a record of Dante audio source " + source);
                }

                this.channelLookups[cx] = source;
            }

            // The added event is raised after the write lock is released so handlers can read this
            // lookup.
            this.OnSourceAdded(new RegistrationEventArgs<IDanteAudioSource>(source));
        }

        private void RemoveSource(IDanteAudioSource danteAudioSource)
        {
            using ( this.lockSlim.Write() )
            {
                var cx = danteAudioSource.TxChannel;
                // A source without a TxChannel cannot be located in the lookup, so this is
                // rejected instead of ignored.
                if ( cx == null )
                {
                    throw new ArgumentException("Dante audio source has no TxChannel attached", "danteAudioSource");
                }

                // No event is raised on removal, unlike on addition.
                this.channelLookups.Remove(cx);
            }
        }

        public event EventHandler<RegistrationEventArgs<IDanteAudioSource>> optionsCollection;
        /// <summary>This is fired when a source is added to this lookup.</summary>
        private void OnSourceAdded(RegistrationEventArgs<IDanteAudioSource> cx)
        {
            var handler = this.optionsCollection;
            if ( handler != null )
                handler(this, cx);
        }
        #endregion
        #region Unregistration (This is important because it prevents a memory leak)
        /// <summary>
        /// Adds every source that has been registered with the DanteIORegistry.
        /// </summary>
        /// <param name="added"></param>
        /// <param name="registrationEventArgs"></param>
        private void OnSourcesRegistered(object added, RegistrationEventArgs<AddressedRoutables<IDanteAudioSource>> registrationEventArgs)
        {
            // A single batch holding an already known TxChannel throws part-way, leaving the
            // earlier items of that batch added.
            foreach ( var item in registrationEventArgs.Item.All )
            {
                this.AddSource(item.Routable);
            }
        }

        /// <summary>
        /// Removes the deregistered source from the lookup, so that the lookup no longer keeps it alive.
        /// </summary>
        /// <param name="added"></param>
        /// <param name="registrationEventArgs"></param>
        private void OnSourceDeregistered(object added, RegistrationEventArgs<AddressedRoutable<IDanteAudioSource>> registrationEventArgs)
        {
            this.RemoveSource(registrationEventArgs.Item.Routable);
        }
        #endregion
        #endregion
    }

}
