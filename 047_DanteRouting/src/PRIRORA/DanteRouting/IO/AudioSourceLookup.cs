/*
 * Keeps a table of Dante audio sources keyed by tx channel, filled only from the Sources
 * registration events of DanteIoRegistry.Instance, which the single instance subscribes to when it
 * is created. Each registered source is added under the writer lock and then announced through
 * AudioSourceAvailable, while a deregistered one is removed with no event. Callers find a source
 * either by TxChannel directly or by device and channel names, which are first resolved to a
 * TxChannel and then looked up the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting.IO
{
    /// <summary>
    /// Singleton class that monitors the IO registry for registration
    /// events relating to Dante audio sources, and uses these to maintain
    /// a lookup table for sources (by tx channel).
    /// </summary>
    public sealed class AudioSourceLookup
    {
        #region Private Fields -----------------------------------------------

        /// <summary>
        /// Lets several Lookup calls read at once while adding or removing a source is exclusive.
        /// It is created with no recursion allowed, so a thread holding the write lock cannot also
        /// take the read lock.
        /// </summary>
        private readonly ReaderWriterLockSlim sourcesLock = new ReaderWriterLockSlim();

        private readonly Dictionary<TxChannel, IDanteAudioSource> sources = 
            new Dictionary<TxChannel, IDanteAudioSource>();
        /// <summary>
        /// This field must stay declared above Instance, because static initializers run in textual
        /// order and Instance reads instance.Value during type initialization.
        /// </summary>
        private static readonly Lazy<AudioSourceLookup> instance =
            new Lazy<AudioSourceLookup>(() => new AudioSourceLookup());

        #endregion

        #region Private Constructors -----------------------------------------

        /// <summary>
        /// Sources registered before this runs are never added, since the table changes only
        /// through these two handlers.
        /// </summary>
        private AudioSourceLookup()
        {
            var registry = DanteIoRegistry.Instance;
            registry.Sources.ItemsRegistered += Sources_ItemsRegistered;
            registry.Sources.ItemDeregistered += Sources_ItemDeregistered;
        }

        #endregion

        #region Public Fields ------------------------------------------------

        /// <summary>
        /// Reading instance.Value here builds the lookup, and so subscribes it to the registry, as
        /// soon as the type is initialized rather than on first use of Instance.
        /// </summary>
        public static AudioSourceLookup Instance = instance.Value;

        #endregion

        #region Public Methods -----------------------------------------------

        /// <summary>
        /// Looks up the audio source attached to the specified tx channel.
        /// Returns null if no such source could be found.
        /// </summary>
        /// <param name="txChannel">the channel of the required source</param>
        /// <returns>the <see cref="IDanteAudioSource"/> with the specified
        /// tx channel, or null if no such source exists</returns>
        [CanBeNull]
        public IDanteAudioSource Lookup([NotNull] TxChannel txChannel)
        {
            PriroraAssert.Assert(txChannel != null, "txChannel != null");

            // The read lock is held only for the dictionary access and is released when the using
            // block ends, and a missing channel yields null.
            using (sourcesLock.Read())
                return sources.TryGetValueOrDefault(txChannel);
        }

        [CanBeNull]
        public IDanteAudioSource Lookup([NotNull] string txDeviceName, [NotNull] string txChannelName)
        {
            // The browsed name is matched with ordinal, case-sensitive equality, and if several
            // devices share the name, the first one enumerated is used.
            var routingDevice = RoutingDevice.GetAllRoutingDevices().FirstOrDefault(
                device => device.Names.BrowsedName == txDeviceName);
            if (routingDevice == null)
                return null;

            var txChannel = routingDevice.DeviceTxChannels.GetChannelByName(txChannelName);

            if (txChannel == null)
                return null;

            // Delegating keeps both overloads on the same locked path.
            return Lookup(txChannel);
        }

        #endregion

        #region Private Methods ----------------------------------------------

        private void AddSource([NotNull] IDanteAudioSource danteAudioSource)
        {
            PriroraAssert.Assert(danteAudioSource != null, "danteAudioSource != null");

            using (sourcesLock.Write())
            {
                var txChannel = danteAudioSource.TxChannel;
                // A duplicate channel throws inside the using block, so the lock is still released
                // and no event is raised. In Sources_ItemsRegistered the throw also skips the rest
                // of that batch.
                if (sources.ContainsKey(txChannel))
                {
                    throw new InvalidOperationException("AudioSourceLookup already has a record of Dante audio source " +
                                                        danteAudioSource);
                }

                sources[txChannel] = danteAudioSource;
            }

            // The event is raised after the write lock is released, so a handler can call Lookup
            // without running into lock recursion.
            OnAudioSourceAvailable(new RegistrationEventArgs<IDanteAudioSource>(danteAudioSource));
        }

        private void RemoveSource([NotNull] IDanteAudioSource danteAudioSource)
        {
            PriroraAssert.Assert(danteAudioSource != null, "danteAudioSource != null");

            using (sourcesLock.Write())
            {
                var txChannel = danteAudioSource.TxChannel;

                if (txChannel == null)
                {
                    throw new ArgumentException("Dante audio source has no TxChannel attached",
                                                "danteAudioSource");
                }

                sources.Remove(txChannel);
            }
        }

        #endregion

        #region Public Events ------------------------------------------------

        /// <summary>
        /// Occurs when a new Dante audio source is registered.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<IDanteAudioSource>> AudioSourceAvailable;

        private void OnAudioSourceAvailable(RegistrationEventArgs<IDanteAudioSource> e)
        {
            AudioSourceAvailable?.Invoke(this, e);
        }

        #endregion

        #region Private Event Handlers ---------------------------------------

        private void Sources_ItemsRegistered(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioSource>> e)
        {
            foreach (var pair in e.Item.All)
            {
                AddSource(pair.Routable);
            }
        }

        private void Sources_ItemDeregistered(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioSource>> e)
        {
            RemoveSource(e.Item.Routable);
        }

        #endregion
    }
}
