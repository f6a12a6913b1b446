/*
 * Reports the allocated indices at Partition regularity. It is exported to MEF as a
 * SymbolContextStubLoader, and the importing constructor receives its helper and devices host.
 * After the base class handles SelectContext or OpenAssistant, it raises AllocatedIndicesChanged
 * so that listeners can reread AllocatedIndices, which returns a new array copied from
 * CopyContextAndTestStream.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.GenericControl {
    [Export(typeof(SymbolContextStubLoader))]
    internal sealed class PartitionIndicesReporter : GroupSerializerRegistryTree, IReportsAllocatedIndices, SymbolContextStubLoader {
        public const AssignerRegularity Regularity = AssignerRegularity.Partition;

        [ImportingConstructor]
        public PartitionIndicesReporter(SolutionHelperRegistryTree helper, DevicesHost devicesHost)
            : base(helper, devicesHost, Regularity) {
            new DatabaseLoaderRegistryTree(Regularity, this);
        }

        protected override void SelectContext(ContextLayoutRegistryTree layout) {
            // The base call comes first, so handlers that read AllocatedIndices see the state
            // after the base has handled the layout.
            base.SelectContext(layout);
            RaiseAllocatedIndicesChanged();
        }

        protected override void OpenAssistant(ContextLayoutRegistryTree layout) {
            base.OpenAssistant(layout);
            RaiseAllocatedIndicesChanged();
        }

        int[] IReportsAllocatedIndices.AllocatedIndices {
            get { return CopyContextAndTestStream.ToArray(); }
        }

        public event EventHandler AllocatedIndicesChanged;

        private void RaiseAllocatedIndicesChanged() {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot cause a NullReferenceException.
            var handler = AllocatedIndicesChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
