/*
 * Implements a minimal in-memory project item that holds one string value, is named "Test#"
 * followed by its index, and round-trips that value through a data-contract memento. Setting or
 * clearing the value marks the item as having unsaved data. Save copies the value and the current
 * flag into a ProjectItemMemento, and Load restores the value without touching the flag, with
 * progress written to the console.
 */
using System;
using System.Runtime.Serialization;

using PRIRORA.NetworkTypes;

namespace Project
{
    internal class QueueSiteMemoryResolver : IProjectItem
    {
        private Boolean unsavedData;
        private String testString;

        /// <summary>
        /// Fixed at construction; Name and FileName are both derived from it, so index 3 gives
        /// "Test#3" for each.
        /// </summary>
        private readonly Int32 index;

        public QueueSiteMemoryResolver(Int32 index)
        {
            Console.WriteLine("TestProjectIndexItem ctor called ({0})", index);
            this.index = index;
        }

        public void AllocateNetworkAndJoinDirectory(string value)
        {
            testString = value;
            unsavedData = true;
        }

        public string GenerateSolutionAndJoinDirectory()
        {
            return testString;
        }

        public String Name()
        {
            return "Test#" + index;
        }

        public String FileName()
        {
            return Name();
        }

        public Int32 DataMajorVersion()
        {
            return 1;
        }

        public Int32 DataMinorVersion()
        {
            return 0;
        }

        public Boolean UnsavedData()
        {
            Console.WriteLine("TestProjectIndexItem.UnsavedData called for {0}, returning {1}", Name(), unsavedData);
            return unsavedData;
        }

        public void ClearUnsavedDataFlag()
        {
            unsavedData = false;
        }

        public void Save(out ProjectItemMemento itemMemento)
        {
            Console.WriteLine("TestProjectIndexItem.Save called for item index {0}", Name());

            TestIndexItemDataMemento DataMemento = new TestIndexItemDataMemento
            {
                TestString = testString
            };

            // UnsavedData() is called here, so every save also prints its console line; saving
            // does not clear the flag, ClearUnsavedDataFlag does that.
            itemMemento = new ProjectItemMemento(DataMemento, Name(), FileName(), DataMajorVersion(), DataMinorVersion(), UnsavedData());
        }

        public void Load(ProjectItemMemento itemMemento)
        {
            Console.WriteLine("TestProjectIndexItem.Load called for item index {0}", Name());

            // A null memento only produces a warning and leaves the current value in place, while
            // a memento with null or foreign content is an error.
            if (itemMemento == null)
            {
                Console.WriteLine("TestIndexItemDataMemento.Load(): Warning, null data.");
                return;
            }

            if (itemMemento.Memento == null)
            {
                throw new NullReferenceException("Memento is null.");
            }

            TestIndexItemDataMemento DataMemento = itemMemento.Memento as TestIndexItemDataMemento;
            if (DataMemento == null)
            {
                throw new InvalidCastException(String.Format("Memento is of type {0}, but expected {1}.", itemMemento.Memento.GetType(), typeof(TestIndexItemDataMemento)));
            }

            testString = DataMemento.TestString;
            Console.WriteLine("TestProjectIndexItem: got loaded value {0} for {1}", testString, Name());
        }

        public void WaitForLoadCompletion()
        {
        }

        public void Clear()
        {
            // Clearing counts as a change, so the emptied value is reported as unsaved.
            testString = "";
            unsavedData = true;
        }

        [DataContract]
        private class TestIndexItemDataMemento : ProjectMemento
        {
            private String testString;

            [DataMember]
            public String TestString
            {
                get { return testString; }
                set { testString = value; }
            }
        }

        // IProjectItem
        void IProjectItem.SafeShutdown()
        {
        }

        /// <summary>
        /// Accepts any stored major version up to this item's own (1), so data at 0 or 1 loads and
        /// data at 2 is rejected; the minor version plays no part.
        /// </summary>
        bool IProjectItem.CheckValidDataVersion(int majorVersion)
        {
            return majorVersion <= ((IProjectItem)this).DataMajorVersion();
        }
    }
}
