/*
 * Reaches one section, chosen by sectionIndex, on slave blocks that masterBlock supplies.
 * InvokeOnSlave finds a slave by its index, yields the default result if there is none, and
 * otherwise runs a delegate on that slave's section at sectionIndex. Single-slave calls go through
 * InvokeOnSlave, while AllControllersAndMonitors walks every slave in EditSolution. The master
 * block and section index are fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Invokes methods on a specific Source Control slave
    /// </summary>
    internal sealed class StoreInvoker : IProvidesParameterControl
    {
        /// <summary>
        /// Provides Source Control slave addressing for notifications
        /// </summary>
        private readonly RegistryService masterBlock;

        /// <summary>
        /// Belonging AudioBlock's Index
        /// </summary>
        private readonly int sectionIndex;

        public StoreInvoker(RegistryService masterBlock, int sectionIndex)
        {
            this.masterBlock = masterBlock;
            this.sectionIndex = sectionIndex;
        }


        private TResult InvokeOnSlave<TResult>(int slaveIndex, Func<ServerManager, TResult> action)
        {
            var slave = masterBlock.AllocateProcess(slaveIndex);

            if (slave == null)
            {
                // Slave missing: GetControllersAndMonitors then returns null, and
                // UpdateParameterFamily does nothing.
                return default;
            }
            // ElementAt throws ArgumentOutOfRangeException if this slave has no section at
            // sectionIndex.
            return action(slave.ShowDeployment.ElementAt(this.sectionIndex));
        }

        /// <inheritdoc />
        public void UpdateParameterFamily(int slaveIndex, Families family)
        {
            InvokeOnSlave(
                slaveIndex,
                sourceControlEngine =>
                {
                    sourceControlEngine.LoadToolbox(family);
                    // Only satisfies the Func result type; the value is discarded.
                    return true;
                });
        }

        /// <inheritdoc />
        public IEnumerable<IMapsToParameter> GetControllersAndMonitors(int slaveIndex)
        {
            return InvokeOnSlave(
                slaveIndex,
                sourceControlEngine => sourceControlEngine.DisposeOptions);
        }

        /// <inheritdoc />
        public Dictionary<int, IEnumerable<IMapsToParameter>> AllControllersAndMonitors
        {
            get
            {
                // The Select overload passes each slave's position, which becomes its key; three
                // slaves give keys 0, 1 and 2. A new dictionary is built on every get.
                return masterBlock.EditSolution.Select(CreateIndexedControllers).ToDictionary(provider => provider.index, provider => provider.parameterControllers);
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return $"I/O parameter control provider {sectionIndex}";
        }

        private DeviceProvider<IEnumerable<IMapsToParameter>, int> CreateIndexedControllers(RegistryService slaveBlock, int slaveIndex)
        {
            // Unlike InvokeOnSlave, there is no null check on the slave block here.
            return new DeviceProvider<IEnumerable<IMapsToParameter>, int>(slaveBlock.ShowDeployment.ElementAt(this.sectionIndex).DisposeOptions, slaveIndex);
        }
    }
}
