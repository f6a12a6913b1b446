using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.DspIO
{
    public sealed class DspIoRegistry : RoutableIORegistry<IDspSource, IDspDest>, IMatchesStreamsToAddresses
    {
        internal DspIoRegistry() : base(Signals.Audio)
        {
            // Must be assigned before the registries, which are built with it.
            DomainsManager = CoreComponentsImporter.DomainsManager;

            // Initialize the source and destination registries
            Sources = new Registry<IDspSource>(DomainsManager);
            Dests = new Registry<IDspDest>(DomainsManager);

            // Registers this in the constructor, so the matcher is told on first use of Instance.
            StreamToAddressMatcher.RegisterStreamToAddressMatcher(this);
        }

        #region Singleton
        /// <summary>
        /// Lazy gives one thread-safe instance, created on first read of Instance.
        /// </summary>
        private static readonly Lazy<DspIoRegistry> Lazy =  new Lazy<DspIoRegistry>(() => new DspIoRegistry()); //Singleton
        public static DspIoRegistry Instance => Lazy.Value;
        #endregion

        /// <summary>Gets the <see cref="PRIRORA.SolraLor.Domains.DomainsManager"/> used to determine matching.</summary>
        internal DomainsManager DomainsManager { get; }
        
        #region IRoutableIORegistry Overrides
        /// <summary>Gets a <see cref="Registry{TDest}"/> containing all valid Source IRoutableUiAddresses on this system</summary>
        /// <value>A Collection of valid Source IRoutableUiAddresses</value>
        public override Registry<IDspSource> Sources { get; }

        /// <summary>Gets a <see cref="Registry{TDest}"/> containing all valid Destination IRoutableUiAddresses on this system</summary>
        /// <value>A Collection of valid Destination IRoutableUiAddresses</value>
        public override Registry<IDspDest> Dests { get; }
        #endregion

        #region IMatchesStreamsToAddresses implementation
        /// <summary>
        /// Determines if the <see cref="PRIRORA.RoutingEngine.Streaming.Stream"/> contains the given <see cref="Address"/>.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="address">The address.</param>
        /// <returns><c>true</c> if the given stream contains the given address; otherwise <c>false</c>.</returns>
        public bool IsStreamUsingAddress(Stream stream, Address address)
        {
            // A stream may be both IStreamsOut and IStreamsIn, so both checks run and either match
            // returns true.
            var outStream = stream as IStreamsOut;

            if (outStream != null)
            {
                var asaDest = DspAudioSlotAssignmentRegistry.Dests.GetStreamedAudioDest(outStream);
                var dest = Dests.GetByAddress(address);

                // The null check keeps an unassigned slot from matching. The destination is looked
                // up even when no slot is assigned.
                if (asaDest != null &&  asaDest.Equals(dest))
                    return true;
            }

            var inStream = stream as IStreamsIn;

            if (inStream != null)
            {
                var asaSrc = DspAudioSlotAssignmentRegistry.Sources.GetStreamedAudioSource(inStream);
                var src = Sources.GetByAddress(address);

                // Matches only when the source assigned to the receive slot equals the source
                // registered at the address.
                if (asaSrc != null &&  asaSrc.Equals(src))
                    return true;
            }

            return false;
        }
        #endregion
    }
}
