using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Device
{
    using Device = SolteRen.Browsing.Device;

    /// <summary>
    /// Resolves device names to <seealso cref="OwnerId"/>s and vice versa.
    /// </summary>
    public sealed class OwnershipResolver
    {
        /// <summary>
        /// The constructor is public, so separate instances can exist alongside Instance.
        /// </summary>
        public OwnershipResolver()
        {
        }

        /// <summary>
        /// Lazy builds the instance on first access, and its default mode is thread-safe.
        /// </summary>
        private static readonly Lazy<OwnershipResolver> instance = new Lazy<OwnershipResolver>(() => new OwnershipResolver());

        /// <summary>
        /// Gets the <seealso cref="OwnershipResolver"/> singleton.
        /// </summary>
        public static OwnershipResolver Instance
        {
            get { return instance.Value; }
        }

        /// <summary>
        /// Resolves the device name to a <seealso cref="Device"/> instance.
        /// </summary>
        /// <param name="ownerNameString">The exact name of the owner. Note that this is distinct from the remote device name.</param>
        /// <returns>The resolved <seealso cref="Device"/>, or null if not resolved.</returns>
        public Device ResolveNameToDevice(string ownerNameString)
        {
            PriroraAssert.Assert(ownerNameString != null, "ownerNameString != null");
            // The name must match exactly, with case counted; with duplicate names the first valid
            // device wins.
            return Device.GetAllValidDevices().FirstOrDefault(device => device.Name == ownerNameString);
        }

        /// <summary>
        /// Resolves the owner name to an <seealso cref="OwnerId"/>.
        /// </summary>
        /// <param name="ownerName">The name of the owner. Note that this is distinct from the remote device name.</param>
        /// <returns>The resolved <seealso cref="OwnerId"/>, or null if not resolved.</returns>
        public OwnerId Resolve(OwnerName ownerName)
        {
            PriroraAssert.Assert(ownerName != null, "ownerName != null");

            // OwnerName.None maps straight to OwnerId.None without searching devices.
            if (ownerName.Equals(OwnerName.None))
            {
                return OwnerId.None;
            }

            var ownerNameString = ownerName.ToString();
            var device = ResolveNameToDevice(ownerNameString);
            // Returns null when no valid device has this name, which is distinct from
            // OwnerId.None.
            return device == null ? null : device.DanteInstanceId.ToOwnerId();
        }
    }
}
