/*
 * Test project item that stores one string and names itself "Test#" plus its index, which fits the
 * indexed child form under a parent named "Test#". Setting or clearing the string raises an
 * unsaved flag; Save wraps the string in a private data-contract memento stamped with version 1.0
 * and the current flag, and Load reads it back. Shutdown and load waits return at once, and most
 * calls write a console line.
 */
using System;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    #region IndexedTestItem
    /// <summary>
	/// Test project item that indexes.
	/// </summary>
    internal class VectorLayoutConditionSet : IProjectItem
    {
        /// <summary>
        /// Raised by UnregisterView and Clear and lowered only by ClearUnsavedDataFlag; Save leaves
        /// it unchanged.
        /// </summary>
        private bool unsavedData = false;
        private string testString;
        /// <summary>
        /// Fixed at construction and used for both Name and FileName, e.g. index 2 gives "Test#2".
        /// </summary>
        private readonly int index;

        public VectorLayoutConditionSet(int index)
        {
            Console.WriteLine("TestProjectIndexItem ctor called ({0})", index);
            this.index = index;
        }

        public void UnregisterView(string value)
        {
            testString = value;
            unsavedData = true;
        }

        public string SplitTeltanex()
        {
            return testString;
        }

        #region IProjectItem Members

        public string Name()
        {
            return "Test#" + index;
        }

        public string FileName()
        {
            return Name();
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
            var memento = new TestIndexItemDataMemento();
            memento.TestString = testString;

            IProjectItem testItem = this;
            // Values are read through the interface; UnsavedData also writes a console line as a
            // side effect.
            itemMemento = new ProjectItemMemento(memento, testItem.Name(), testItem.FileName(), testItem.DataMajorVersion(), testItem.DataMinorVersion(), testItem.UnsavedData());
        }

        /// <summary>
        /// A null wrapper only warns and leaves the string as it was; a null inner memento throws
        /// NullReferenceException, and one of another type throws InvalidCastException. The unsaved
        /// flag is not touched.
        /// </summary>
        public void Load(ProjectItemMemento itemMemento)
        {
            Console.WriteLine("TestProjectIndexItem.Load called for item index {0}", Name());
            if (itemMemento == null)
            {
                Console.WriteLine("TestIndexItemDataMemento.Load(): Warning, null data.");
                return;
            }

            if (itemMemento.Memento == null)
            {
                throw new NullReferenceException("Memento is null.");
            }

            var memento = itemMemento.Memento as TestIndexItemDataMemento;
            if (memento == null)
            {		
                throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", itemMemento.Memento.GetType(), typeof(TestIndexItemDataMemento)));
            }

            testString = memento.TestString;
            Console.WriteLine("TestProjectIndexItem: got loaded value {0} for {1}", testString, Name());
        }

        public void WaitForLoadCompletion()
        {
            // Immediate load, no wait needed.
        }

        public void Clear()
        {
            testString = "";
            unsavedData = true;
        }

        void IProjectItem.SafeShutdown()
        {
            // immediate, nothing asynch going on with this project item.
        }

        void IProjectItem.WaitForSafeShutdownCompletion()
        {
            // immediate, nothing asynch going on with this project item.
        }

        bool IProjectItem.CheckValidDataVersion(int majorVersion)
        {
            // Accepts any major version up to 1, so data at 0 or 1 passes and 2 is rejected.
            return majorVersion <= (this as IProjectItem).DataMajorVersion();
        }

        #endregion

        /// <summary>
        /// Only TestString is a data member, and the nested private type means only this item
        /// creates or reads it.
        /// </summary>
        [DataContract]
        class TestIndexItemDataMemento : ProjectMemento
        {
            private string testString;

            #region Serialisation
            [DataMember]
            public string TestString
            {
                get { return testString; }
                set { testString = value; }
            }
            #endregion
        }
    }
    #endregion
}
