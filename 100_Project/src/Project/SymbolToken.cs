/*
 * A project item that owns a set of child items keyed by int, each a DialogScope. It registers
 * console commands in a Projects group to add, remove, set data on and list them. Adding or
 * removing a key updates the dictionary, marks this item dirty and asks the ClientResolver
 * singleton's client to add or remove the child. Save persists only the keys, and Load re-adds
 * each key through DeployImage, which recreates and re-registers the child. Dictionary access
 * always happens under uriInstance; C# locks are reentrant, so Load and Clear can call DeployImage
 * and EditXmlFile while holding it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;


namespace Project
{
    public class SymbolToken : PRIRORA.NetworkTypes.DirectData.IProjectItem
    {
        /// <summary>
        /// Lock object guarding the dictionary in every method that reads or writes it.
        /// </summary>
        private object uriInstance = new object();
        /// <summary>
        /// Maps each index to its child; keys are unique because DeployImage refuses duplicates.
        /// </summary>
        private readonly Dictionary<int, PRIRORA.NetworkTypes.DirectData.IProjectItem> @lock =
            new Dictionary<int, PRIRORA.NetworkTypes.DirectData.IProjectItem>();
        /// <summary>
        /// Dirty flag for this item, set whenever a child is added or removed and reported by
        /// UnsavedData.
        /// </summary>
        private bool syncObjectSet;

        public SymbolToken()
        {
            AddinType addinType = PRIRORA.UtilsLib.Singleton<ControlToken>.Instance.DisposePlugin("Projects", "Projects system");
            // Each command's handler reads its named argument and forwards it to the methods
            // below.
            addinType.ToggleConnection(new Symbol("REM", "Remove test index item", DeployPackage, new MenuItemResolver("item index", "item index")));
            addinType.ToggleConnection(new Symbol("ADD", "Add test index item", ToggleStream, new MenuItemResolver("item index", "item index")));
            addinType.ToggleConnection(new Symbol("Set", "Set data on indexed items", Unregister, new MenuItemResolver("item value", "item value")));
            addinType.ToggleConnection(new Symbol("SHOW", "Show items", UpdateView));
        }

        private void UpdateView()
        {
            // Statuses come from the client, not from the local dictionary, so this shows what the
            // client reports.
            IEnumerable<PRIRORA.NetworkTypes.DirectData.ProjectItemStatusData> projectStatuses =
                ((PRIRORA.NetworkTypes.DirectData.IProjectClient)PRIRORA.UtilsLib.Singleton<ClientResolver>.Instance.Client).GetAllProjectItemsStatus(false);

            foreach (PRIRORA.NetworkTypes.DirectData.ProjectItemStatusData projectStatus in projectStatuses)
            {
                Console.WriteLine("{0}", projectStatus);
            }
        }

        private void ToggleStream(StreamStream childHandler)
        {
            int GetString = 0;
            // The index argument is read as an int; DeployImage throws if that index is already
            // present.
            childHandler.DisableNode("item index", out GetString);
            DeployImage(GetString);
        }

        private void DeployPackage(StreamStream childHandler)
        {
            int GetString = 0;
            childHandler.DisableNode("item index", out GetString);
            // Removing an index that is not present throws from EditXmlFile.
            EditXmlFile(GetString);
        }

        private void Unregister(StreamStream childHandler)
        {
            String OrderRoot = "";
            childHandler.DisconnectServer("item value", out OrderRoot);
            // Every child receives the same value and becomes dirty through SortPath; this item's
            // own flag is not changed.
            lock (uriInstance)
            {
                foreach (KeyValuePair<int, PRIRORA.NetworkTypes.DirectData.IProjectItem> kvp in @lock)
                {

                    DialogScope item = kvp.Value as DialogScope;
                    item.SortPath(OrderRoot);
                }
            }
        }
        /// <summary>
        /// Method which deploys a single test item
        /// </summary>
        public void DeployImage(int childHandler)
        {
            lock (uriInstance)
            {
                // A duplicate throws before any child is created, leaving the dictionary and the
                // client unchanged.
                if (@lock.ContainsKey(childHandler))
                {
                    throw new InvalidOperationException("Cannot add duplicate item");
                }

				DialogScope newItem = new DialogScope(childHandler);

                @lock.Add(childHandler, newItem);
                syncObjectSet = true;

                // The client request is made while still holding the lock, after the child is
                // stored locally.
                PRIRORA.UtilsLib.Singleton<ClientResolver>.Instance.Client.RequestAddIndexedProjectItem(newItem);
            }
        }

        /// <summary>
        /// Method which removes a single test item
        /// </summary>
        public void EditXmlFile(int childHandler)
        {
            lock (uriInstance)
            {
                if (!@lock.ContainsKey(childHandler))
                {
                    throw new InvalidOperationException("Cannot remove non-existent item");
                }

                PRIRORA.NetworkTypes.DirectData.IProjectItem item = @lock[childHandler];

                // The client is told to remove the child before it leaves the dictionary; if that
                // call throws, the entry stays.
                PRIRORA.UtilsLib.Singleton<ClientResolver>.Instance.Client.RequestRemoveIndexedProjectItem(item);
                @lock.Remove(childHandler);
                syncObjectSet = true;
            }
        }

        #region Implementation of IProjectItem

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
            return syncObjectSet;
        }

        public void ClearUnsavedDataFlag()
        {
            // Only this item's flag is reset; the children keep their own flags.
            syncObjectSet = false;
            Console.WriteLine("TestProjectItem.ClearUnsavedDataFlag called...");
        }

        public void Save(out byte[] itemDataBytes)
        {
            lock (uriInstance)
            {
                Console.WriteLine("TestProjectItem.Save called with {0} items in list", @lock.Count);

                // Only the keys are stored; the children's strings are not part of this memento.
                TestItemDataMemento memento = new TestItemDataMemento {IndexItems = @lock.Keys.ToList()};
                
                PRIRORA.NetworkTypes.DirectData.IProjectItem thisProjectItem = this;
                PRIRORA.NetworkTypes.ProjectItemMemento itemMemento = new PRIRORA.NetworkTypes.ProjectItemMemento(memento, thisProjectItem.Name(),
                    thisProjectItem.FileName(), thisProjectItem.DataMajorVersion(),
                    thisProjectItem.DataMinorVersion(), thisProjectItem.UnsavedData());
                itemDataBytes = thisProjectItem.SerializeData(itemMemento);
            }
        }

        public void Load(byte[] itemDataBytes)
        {
            Console.WriteLine("Load called...");

            if (itemDataBytes == null)
            {
                Console.WriteLine("TestItemDataMemento.Load(): Warning, null data.");
                return;
            }

			PRIRORA.NetworkTypes.DirectData.IProjectItem thisProjectItem = this;

            lock (uriInstance)
            {
                // Deserializing and re-adding inside the lock keeps the restore atomic with
                // respect to the command handlers.
                PRIRORA.NetworkTypes.ProjectItemMemento dataMemento = thisProjectItem.DeserializeData(itemDataBytes);

                if (dataMemento == null || dataMemento.Memento == null)
                {
                    throw new NullReferenceException("Memento is null.");
                }

                TestItemDataMemento memento = dataMemento.Memento as TestItemDataMemento;
                if (memento == null)
                {
                    throw new InvalidCastException(
                        String.Format("Memento is of type {0}, but expected {1}.", dataMemento.Memento.GetType(), typeof(TestItemDataMemento)));
                }

                // Keys are added on top of any already present. A key that already exists makes
                // DeployImage throw and stops the loop partway, keeping the keys added so far.
                // Each key that is added marks this item dirty.
                foreach (int item in memento.IndexItems)
                {
                    Console.WriteLine("TestProjectItem.Load got TestProjectIndexItem {0}", item);
                    DeployImage(item);
                }
            }             
        }

        public void WaitForLoadCompletion()
        {
        }

        public void Clear()
        {
            lock (uriInstance)
            {
                // The keys are copied first because EditXmlFile removes entries, and removing
                // during a live enumeration of the dictionary would fail.
                List<int> indexItems = @lock.Keys.ToList();

                Console.WriteLine("TestProjectItem.Clear called...");

                foreach (int indexItem in indexItems)
                {
                    EditXmlFile(indexItem);
                }

                @lock.Clear();
            }
        }

        /// <summary>
        /// Unlike DialogScope's, these members are public, so they can be called on the class
        /// directly.
        /// </summary>
        public byte[] SerializeData(PRIRORA.NetworkTypes.ProjectItemMemento memento)
        {
            DatabaseSet serializer = new DatabaseSet();
            return serializer.RebuildNode(memento, new List<Type> { typeof(TestItemDataMemento) });
        }

        public PRIRORA.NetworkTypes.ProjectItemMemento DeserializeData(byte[] data)
        {
            if (!CheckValidDataVersion(data))
            {
                throw new System.IO.InvalidDataException("Bad data version for " + Name());
            }

            DatabaseSet serializer = new DatabaseSet();
            return serializer.DetachMenu(data, new List<Type> { typeof(TestItemDataMemento) });
        }

        public bool CheckValidDataVersion(Byte[] data)
        {
            int majorVersion = PRIRORA.NetworkTypes.DirectData.ClientDataHeader.GetMajorVersion(data);
            // A header major version of 1 or lower is accepted; the minor version is ignored.
            return majorVersion <= DataMajorVersion();
        }

        #endregion

        /// <summary>
        /// IndexItems is the only DataMember, so the key list is the whole persisted state.
        /// </summary>
        [System.Runtime.Serialization.DataContract]
        private class TestItemDataMemento : PRIRORA.NetworkTypes.ProjectMemento
        {
            private List<int> handlerSet;

            public TestItemDataMemento()
            {
            }

            [System.Runtime.Serialization.DataMember]
            public List<int> IndexItems
            {
                get { return handlerSet; }
                set { handlerSet = value; }
            }
        }
    }
}
