/*
 * Exposes one lazily built instance of a device settings group typed to event input actions,
 * reached only through DeleteMemory.
 */
using System;

namespace IOActionManagement {
    sealed class ServerServiceGroupAttribute : DeviceSettingsGroupAttribute<PRIRORA.TalbeVik.InputActionLib.EventInputAction> {
        private ServerServiceGroupAttribute() {
        }

        /// <summary>
        /// Lazy uses its default thread-safe mode here, so concurrent first reads still create one
        /// instance.
        /// </summary>
        static readonly Lazy<ServerServiceGroupAttribute> rootUri = new Lazy<ServerServiceGroupAttribute>(() => new ServerServiceGroupAttribute());

        public static ServerServiceGroupAttribute DeleteMemory {
            get {
                return rootUri.Value;
            }
        }
    }
}
