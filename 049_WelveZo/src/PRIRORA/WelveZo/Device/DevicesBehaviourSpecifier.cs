/*
 * Holds one process-wide instance that forwards the offline-changes question to a specifier
 * registered later. Until one is registered, AllowsOfflineChanges reports false. Registration is
 * asserted to happen once, so register before relying on the answer.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Device
{
    public class DevicesBehaviourSpecifier : ISpecifiesDevicesBehaviour
    {
        private ISpecifiesDevicesBehaviour registeredSpecifier;

        private DevicesBehaviourSpecifier()
        {
        }

        /// <summary>
        /// Lazy in its default mode builds the instance once, even when several threads ask for it
        /// at the same time.
        /// </summary>
        private static readonly Lazy<DevicesBehaviourSpecifier> instance = new Lazy<DevicesBehaviourSpecifier>(Create);

        public static DevicesBehaviourSpecifier Instance
        {
            get
            {
                return instance.Value;
            }
        }

        private static DevicesBehaviourSpecifier Create()
        {
            return new DevicesBehaviourSpecifier();
        }

        public void RegisterSpecifier(ISpecifiesDevicesBehaviour specifier)
        {
            PriroraAssert.Assert(registeredSpecifier == null, "Provider already set.");
            registeredSpecifier = specifier;
        }

        public bool AllowsOfflineChanges
        {
            get
            {
                return registeredSpecifier != null && registeredSpecifier.AllowsOfflineChanges;
            }
        }
    }
}
