/*
 * A mutable pair of indexes, primary and secondary, that DockingPaneListServerLayout uses to pick
 * which lock flags to set for one port.
 */
namespace PRIRORA.IODevice {
    public struct ServerScopeServerLayout {
        private int primaryIndex;
        private int secondaryIndex;

        public int PrimaryIndex {
            get {
                return primaryIndex;
            }
            set {
                primaryIndex = value;
            }
        }

        public int SecondaryIndex {
            get {
                return secondaryIndex;
            }
            set {
                secondaryIndex = value;
            }
        }
    }
}
