/*
 * A test project item that owns indexed TestProjectIndexItem children keyed by int. Its
 * constructor registers console commands under the "Projects" root, so a user can add, remove,
 * fill and list items. Every add and remove goes through FreeCondition and BuildComponent, which
 * hold _lockObject while they change the dictionary, set the unsaved flag and notify the server
 * client. Save stores only the list of keys. Load replays each key through FreeCondition, so
 * restored children are recreated empty and announced to the server again. Clear removes the
 * children one by one through BuildComponent for the same reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Project
{
    public class ServerConverterServerLayout : IProjectItem
    {
        /// <summary>
        /// Guards _items in every method that reads or changes it. C# lock is re-entrant, so Load
        /// and Clear can call FreeCondition and BuildComponent while they already hold it.
        /// </summary>
        private object _lockObject = new object();
        /// <summary>
        /// Only FreeCondition adds entries, so every value here is a TestProjectIndexItem.
        /// </summary>
        readonly Dictionary<int, IProjectItem> _items = new Dictionary<int, IProjectItem>();
        /// <summary>
        /// Set by each add or remove and cleared only by ClearUnsavedDataFlag; Save copies its
        /// current value into the memento.
        /// </summary>
        private bool _anyUnsavedData = false;
        public ServerConverterServerLayout()
        {
            // The four commands are attached to the root that PathConverter returns for
            // "Projects"; ADD, REM and Set each declare the single argument that their handler
            // reads by name.
            PartitionSerializer testRoot = Singleton<PathConverter>.Instance.OrderStream("Projects", "Projects system");
            testRoot.CheckMenuItem(new TreeNodeSerializer("REM", "Remove test index item", RemoveIndexItem, new TextFileManager("item index", "item index")));
            testRoot.CheckMenuItem(new TreeNodeSerializer("ADD", "Add test index item", AddIndexItem, new TextFileManager("item index", "item index")));
            testRoot.CheckMenuItem(new TreeNodeSerializer("Set", "Set data on indexed items", SetItemData, new TextFileManager("item value", "item value")));
            testRoot.CheckMenuItem(new TreeNodeSerializer("SHOW", "Show items", TestSolution));
        }

        private void TestSolution()
        {
            // A direct cast, so a Client that does not implement IProjectClient throws
            // InvalidCastException here instead of listing anything.
            IEnumerable<ItemStatusData> items = ((IProjectClient)Singleton<StubProviderServerLayout>.Instance.Client).GetAllProjectItemsStatus(false);
            foreach (ItemStatusData item in items)
            {
                Console.WriteLine("{0}", item);
            }
        }

        private void AddIndexItem(DriveInfo args)
        {
            int itemIndex = 0;
            // The index is read from the argument named "item index"; an index that already exists
            // makes FreeCondition throw.
            args.ExitActivator("item index", out itemIndex);
            FreeCondition(itemIndex);
        }

        private void RemoveIndexItem(DriveInfo args)
        {
            int itemIndex = 0;
            // An index that is not present makes BuildComponent throw before the server is
            // notified.
            args.ExitActivator("item index", out itemIndex);
            BuildComponent(itemIndex);
        }

        private void SetItemData(DriveInfo args)
        {
            string data = "";
            args.UncheckMethod("item value", out data);

            // This'll set data of all items to the same value
            lock (_lockObject)
            {
                // The "as" cast always succeeds because FreeCondition is the only writer. Setting
                // data marks each child unsaved, but not this parent.
                foreach (var item in _items)
                {
                    (item.Value as TestProjectIndexItem).SomeTestData(data);
                }
            }
        }

        public void FreeCondition(int index)
        {
            lock (_lockObject)
            {
                // Checked before any change, so a duplicate leaves the dictionary, the flag and
                // the server untouched.
                if (_items.ContainsKey(index))
                    throw new InvalidOperationException("Cannot add duplicate item");

                TestProjectIndexItem item = new TestProjectIndexItem(index);

                _items.Add(index, item);
                _anyUnsavedData = true;

                // Signal the server of this new project item
                Singleton<StubProviderServerLayout>.Instance.Client.RequestAddIndexedProjectItem(item);
            }
        }

        public void BuildComponent(int index)
        {
            lock (_lockObject)
            {
                // Checked first, so a missing index makes no server call and changes nothing.
                if (!_items.ContainsKey(index))
                    throw new InvalidOperationException("Cannot remove non-existent item");

                IProjectItem item = _items[index];
                // Signal the server of this removed project item
                Singleton<StubProviderServerLayout>.Instance.Client.RequestRemoveIndexedProjectItem(item);

                _items.Remove(index);
                _anyUnsavedData = true;
            }
        }

        // IProjectItem interface implementation
        public string Name()
        {
            return "Test#";
        }

        public string FileName()
        {
            return "Test#";
        }

        public int DataMajorVersion()
        {
            return 1;
        }

        public int DataMinorVersion()
        {
            return 0;
        }

        public bool UnsavedData()
        {
            return _anyUnsavedData;
        }

        public void ClearUnsavedDataFlag()
        {
            // Affects only this parent's flag; each child keeps its own unsaved flag.
            _anyUnsavedData = false;
            Console.WriteLine("TestProjectItem.ClearUnsavedDataFlag called...");
        }

        public void Save(out ProjectItemMemento itemMemento)
        {
            lock (_lockObject)
            {
                Console.WriteLine("TestProjectItem.Save called with {0} items in list", _items.Count);
                TestItemDataMemento memento = new TestItemDataMemento();
                // Only the keys are stored, and ToList copies them, so later adds or removes do
                // not change a memento already taken. Child test data is not part of this memento.
                memento.IndexItems = _items.Keys.ToList();

                // Save does not reset the unsaved flag; the memento only records its current
                // value.
                itemMemento = new ProjectItemMemento(memento, Name(), FileName(), DataMajorVersion(), DataMinorVersion(), UnsavedData());
            }
        }

        public void Load(ProjectItemMemento itemMemento)
        {
            Console.WriteLine("Load called...");

            // A null memento only logs, and the current items stay as they are.
            if (itemMemento == null)
            {
                Console.WriteLine("TestItemDataMemento.Load(): Warning, null data.");
                return;
            }

            lock (_lockObject)
            {
                if (itemMemento.Memento == null)
                    throw new NullReferenceException("Memento is null.");

                TestItemDataMemento memento = itemMemento.Memento as TestItemDataMemento;

                // Prevent crash if our memento is passed something not within its type (e.g. calling the loading in this object from other structures that don't know our initial arg types)
                if (memento == null)
                    throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", itemMemento.Memento.GetType(), typeof(TestItemDataMemento)));

                // Existing items are not cleared first. For example, with item 1 present and
                // stored keys [0, 1, 2], key 0 is added, key 1 throws InvalidOperationException,
                // and key 2 is never loaded.
                foreach (int indexedItem in memento.IndexItems)
                {
                    Console.WriteLine("TestProjectItem.Load got TestProjectIndexItem {0}", indexedItem);
                    FreeCondition(indexedItem);
                }
            }
        }

        public void WaitForLoadCompletion()
        {
            // Nothing to wait for in this test
        }

        public void Clear()
        {
            List<int> currentKeys;
            lock (_lockObject)
            {
                // Need to remove each indexed item explicitly so the BuildComponent mechanism is called
                currentKeys = _items.Keys.ToList();

                Console.WriteLine("TestProjectItem.Clear called...");
                // Remove all indexed items
                foreach (int index in currentKeys)
                {
                    BuildComponent(index);
                }
                // Clear the structure
                _items.Clear();
            }
        }

        public bool CheckValidDataVersion(int dataMajorVer)
        {
            // Test data version check
            return dataMajorVer <= DataMajorVersion();
        }

        /// <summary>
        /// Only IndexItems is marked as a DataMember, so the list of keys is the only data this
        /// memento serializes.
        /// </summary>
        [DataContract]
        class TestItemDataMemento : ProjectMemento
        {
            // Data version
            // 1.0 Initial version

            // Indexed items
            [DataMember]
            public List<int> IndexItems { get; set; }

            public TestItemDataMemento() : base()
            {
            }
        }
    }
}
