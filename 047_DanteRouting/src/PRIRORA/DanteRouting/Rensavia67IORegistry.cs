namespace PRIRORA.DanteRouting
{
    using System.Collections.Generic;
    using PRIRORA.SolraLor;
    using PRIRORA.TempestDante.IODevice;

    /// <summary>
    /// An RENSAVIA67 IO registry.
    /// </summary>
    public static class Rensavia67IORegistry
    {
        /// <summary>
        /// Maps addresses to Rensavia67 audio sources
        /// </summary>
        private static readonly Dictionary<Address, Rensavia67AudioSource> ioToRensavia67AudioSource = new Dictionary<Address, Rensavia67AudioSource>();

        /// <summary>
        /// Tries to get the RENSAVIA67 audio source of the specified address.
        /// </summary>
        /// <param name="address">The very IO address</param>
        /// <param name="rensavia67AudioSource">The RENSAVIA67 audio source</param>
        /// <returns><c>true</c> if the specified very IO address is already in set, <c>false</c> otherwise</returns>
        public static bool TryGetRensavia67AudioSource(Address address, out Rensavia67AudioSource? rensavia67AudioSource)
        {
            // The out value is null when the address is not registered.
            return ioToRensavia67AudioSource.TryGetValue(address, out rensavia67AudioSource);
        }

        /// <summary>
        /// Registers the specified address.
        /// </summary>
        /// <param name="address">The address</param>
        /// <param name="sdpDevice">The SDP device.</param>
        public static void Register(Address address, SdpDevice sdpDevice)
        {
            // Address IO indexes are one-based and slots are zero-based, so IO index 1 maps to
            // slot 0. An IO index of 0 wraps to 65535 in the ushort cast. Registering the same
            // address twice throws because Add rejects duplicate keys.
            ioToRensavia67AudioSource.Add(address, new Rensavia67AudioSource(sdpDevice.Guid, (ushort)(address.IO - 1)));
        }

        /// <summary>
        /// Deregisters the specified address.
        /// </summary>
        /// <param name="address">The address</param>
        public static void Deregister(Address address)
        {
            // Removing an address that was never registered is a no-op; the bool result is
            // discarded on purpose.
            _ = ioToRensavia67AudioSource.Remove(address);
        }
    }
}
