/*
 * A single shared MEF part that gathers what device coordinators need. The importing constructor
 * takes every exported component factory, and property imports set the net manager and the
 * parameter control profiler. The factories are copied into an array once, so reading
 * FunctionFactories later does not enumerate the imported sequence again.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Device related MEF resources.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class DeviceControlResources
    {
        private readonly IBuildsDeviceControlComponent[] functionFactories;

        private NetManager netManager;
        private Profiler parameterControlProfiler;

        [ImportingConstructor]
        public DeviceControlResources([ImportMany] IEnumerable<IBuildsDeviceControlComponent> functionFactories)
        {
            this.functionFactories = functionFactories.ToArray();
        }

        /// <summary>
        /// Gets the manager.
        /// </summary>
        /// <value>
        /// The manager.
        /// </value>
        [Import]
        public NetManager NetManager
        {
            get { return netManager; }
            // The private setter is there for the MEF property import; the assert expects the
            // import to be non-null.
            private set
            {
                Debug.Assert(value != null);
                netManager = value;
            }
        }

        /// <summary>
        /// Gets the parameter ID profiler.
        /// </summary>
        /// <value>
        /// The parameter path profiler.
        /// </value>
        [Import]
        public Profiler ParameterControlProfiler
        {
            get { return parameterControlProfiler; }
            private set
            {
                Debug.Assert(value != null);
                parameterControlProfiler = value;
            }
        }

        /// <summary>
        /// Returns the same array on each call; DeviceControlCoordinator builds one component from
        /// each entry.
        /// </summary>
        public IBuildsDeviceControlComponent[] FunctionFactories
        {
            get { return functionFactories; }
        }
    }
}
