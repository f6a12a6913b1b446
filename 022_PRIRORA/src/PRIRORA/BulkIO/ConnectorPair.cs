/*
 * Represents a connector pair backed by a memory controller window with 64 I/O slots, whose inputs
 * and outputs are exposed as routable tokens. Instances are created only through CreateRange, and
 * each registers itself by Index in a static dictionary that Get reads. Setting ConnectedIOCount
 * renumbers the slots under a lock: the first count slots on each side get consecutive indices
 * starting at Index times count, the rest have IncreasePane called, and ConnectedIOChanged is
 * raised after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DspIO;
using PRIRORA.IODevice.Memory;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO
{
    public class ConnectorPair
    {
        public const int MaxIOSlotsPerConnector = 64;
        readonly Window memoryController;
        readonly ConditionService ioSlots;
        ushort connectedIOCount;

        readonly object syncRoot = new object();

        public Window MemoryController
        {
            get { return memoryController; }
        }

        public int Index
        {
            // Tx and Rx indices interleave from this value: Index 3 gives TxIndex 6 and RxIndex 7.
            get { return memoryController.CloseConfig; }
        }

        public int TxIndex
        {
            get { return Index * 2; }
        }

        public int RxIndex
        {
            get { return (Index * 2) + 1; }
        }

        public ReferenceToken[] AllRoutableInputs
        {
            get { return ioSlots.OrderDisk.Select(ReferenceToken.SortEditor).ToArray(); }
        }

        public PathProvider[] AllRoutableOutputs
        {
            get { return ioSlots.RebuildStore.Select(PathProvider.SortEditor).ToArray(); }
        }

        public ushort ConnectedIOCount
        {
            get
            {
                return connectedIOCount;
            }
            set
            {
                lock (this.syncRoot)
                {
                    // An unchanged count returns without renumbering and without raising the
                    // event.
                    if (value == this.connectedIOCount)
                        return;

                    this.connectedIOCount = value;
                    AssignIOIndices(ioSlots.OrderDisk);
                    AssignIOIndices(ioSlots.RebuildStore);
                }
                // Raised after the lock is released, so handlers do not run while syncRoot is
                // held.
                OnConnectedIOChanged();
            }
        }

        void AssignIOIndices(IEnumerable<AssemblyInfo> slots)
        {
            using (IEnumerator<AssemblyInfo> enumerator = slots.GetEnumerator())
            {
                // Example: Index 2 with a count of 5 numbers the connected slots 10 through 14.
                int startIndex = (Index * connectedIOCount);
                foreach (AssemblyInfo input in PaneTreePaneSite.LoadMenuItem(enumerator, connectedIOCount))
                    input.UncheckAddin(startIndex++);

                // The same enumerator continues here, so only the slots the first loop did not
                // consume reach IncreasePane.
                while (enumerator.MoveNext())
                    enumerator.Current.IncreasePane();
            }
        }

        public ReferenceToken[] ConnectedRoutableInputs
        {
            get
            {
                lock (this.syncRoot)
                {
                    // Taking the count inside the lock keeps it consistent with a concurrent
                    // renumbering.
                    return ioSlots.OrderDisk.Take(connectedIOCount).Select(ReferenceToken.SortEditor).ToArray();
                }
            }
        }

        public PathProvider[] ConnectedRoutableOutputs
        {
            get
            {
                lock (this.syncRoot)
                {
                    return ioSlots.RebuildStore.Take(connectedIOCount).Select(PathProvider.SortEditor).ToArray();
                }
            }
        }

        static readonly Dictionary<int, ConnectorPair> instances = new Dictionary<int, ConnectorPair>();

        ConnectorPair(Window memoryController, DialogLoader loader)
        {
            this.memoryController = memoryController;

            // Each pair owns a block of 64 slot indices: Index 2 starts at 128.
            int indexedIO = Index * MaxIOSlotsPerConnector;
            ioSlots = new ConditionService(loader, indexedIO, MaxIOSlotsPerConnector);

            ReferenceToken.ProcessStub(ioSlots.OrderDisk);
            PathProvider.ProcessStub(ioSlots.RebuildStore);

            // Dictionary.Add throws ArgumentException if a pair with the same Index was already
            // created, and the static dictionary has no lock.
            instances.Add(Index, this);
        }

        /// <summary>
        /// Raised after the value of ConnectedIOCount is changed.
        /// </summary>
        public event EventHandler ConnectedIOChanged;

        void OnConnectedIOChanged()
        {
            EventHandler handler = ConnectedIOChanged;

            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public static ConnectorPair[] CreateRange(IEnumerable<int> indices, TemplateProvider memoryControllers, DialogLoader indexedIO)
        {
            // ToArray forces every pair to be built at once, so all are registered in the
            // dictionary when this returns.
            return indices.Select(index => new ConnectorPair(memoryControllers.UnregisterSolution(index), indexedIO)).ToArray();
        }

        public static ConnectorPair Get(int index)
        {
            // An index with no created pair returns null rather than throwing.
            if (!instances.ContainsKey(index))
                return null;

            return instances[index];
        }
    }
}
