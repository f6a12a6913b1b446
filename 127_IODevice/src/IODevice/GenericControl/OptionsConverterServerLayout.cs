/*
 * Shared MEF part holding the imports that AspectManagerServerLayout instances need. Every
 * exported GroupTableServerLayout is copied into an array at construction. NetManager and the
 * profiler come through property imports, which are filled after the importing constructor runs,
 * so both are null inside the constructor.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;

namespace PRIRORA.IODevice.GenericControl {
    /// <summary>
    /// Stores MEF imports commonly used between IODevices and low level devices
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class OptionsConverterServerLayout {
        private readonly GroupTableServerLayout[] factories;
        private NetManager netManager;
        private DatabaseStreamServerLayout profiler;

        [ImportingConstructor]
        public OptionsConverterServerLayout([ImportMany] IEnumerable<GroupTableServerLayout> factories) {
            this.factories = System.Linq.Enumerable.ToArray(factories);
        }

        [Import]
        public NetManager NetManager {
            get {
                return netManager;
            }
            private set {
                netManager = value;
            }
        }

        [Import]
        public DatabaseStreamServerLayout ParameterControlProfiler {
            get {
                return profiler;
            }
            private set {
                profiler = value;
            }
        }

        /// <summary>
        /// Returns the stored array itself, so every caller shares one instance.
        /// </summary>
        public GroupTableServerLayout[] DeployIcon {
            get {
                return factories;
            }
        }
    }
}
