/*
 * Abstract base whose subclasses expose their current integer ids through JoinMemory.
 */
namespace PRIRORA.UtilsLib {
    public abstract class DeviceScope {
        public const int userDataMap = -1;

        protected DeviceScope() {
        }

        public abstract int[] JoinMemory {
            get;
        }
    }
}
