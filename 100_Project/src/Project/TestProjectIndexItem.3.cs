/*
 * A child project item named by an int index that holds one string of test data. Setting the
 * string or calling Clear marks it unsaved, and ClearUnsavedDataFlag resets that mark. Save puts
 * the string into a TestIndexItemDataMemento, and Load restores it from one. Name and FileName
 * both give "Test#" followed by the index.
 */
using System;
using System.Runtime.Serialization;

using PRIRORA.NetworkTypes;

namespace Project
{
    internal class TestProjectIndexItem : IProjectItem
    {
        private bool _anyUnsavedData = false;
        private string _someTestData;

        /// <summary>
        /// Set once at construction, so Name and FileName stay the same for the item's whole life.
        /// </summary>
        private readonly int _index;

        public TestProjectIndexItem(int index)
        {
            Console.WriteLine("TestProjectIndexItem ctor called ({0})", index);
            _index = index;
        }

        public void SomeTestData(string someTestData)
        {
            _someTestData = someTestData;
            // Any assignment marks the item unsaved, even when the value does not change.
            _anyUnsavedData = true;
        }

        public string SomeTestData()
        {
            return _someTestData;
        }

        // IProjectItem
        public string Name()
        {
            // Tag preceeding since directory listing sorts alphabetically, not numerically (1,10,11,12..19,2,21,20,22,...99,3,...)
            return "Test#" + _index;
        }

        /// <summary>
        /// Equal to Name, so index 7 gives the file name "Test#7".
        /// </summary>
        public string FileName()
        {
            // For our test we have our own file structure
            return Name();
        }

        public int DataMajorVersion()
        {
            // Test data version
            return 1;
        }

        public int DataMinorVersion()
        {
            return 0;
        }

        public bool UnsavedData()
        {
            // Logs on every call, including the call made inside Save.
            Console.WriteLine("TestProjectIndexItem.UnsavedData called for {0}, returning {1}", Name(), _anyUnsavedData);
            return _anyUnsavedData;
        }

        public void ClearUnsavedDataFlag()
        {
            _anyUnsavedData = false;
        }

        public void Save(out ProjectItemMemento itemMemento)
        {
            Console.WriteLine("TestProjectIndexItem.Save called for item index {0}", Name());

            TestIndexItemDataMemento memento = new TestIndexItemDataMemento();
            // A null string, as on a new item that has never been set, is stored unchanged.
            memento.TestString = _someTestData;

            // Save reads the unsaved flag but leaves it set.
            itemMemento = new ProjectItemMemento(memento, Name(), FileName(), DataMajorVersion(), DataMinorVersion(), UnsavedData());
        }

        public void Load(ProjectItemMemento itemMemento)
        {
            Console.WriteLine("TestProjectIndexItem.Load called for item index {0}", Name());
            // A null memento only logs, and the current string stays as it is.
            if (itemMemento == null)
            {
                Console.WriteLine("TestIndexItemDataMemento.Load(): Warning, null data.");
                return;
            }

            if (itemMemento.Memento == null)
                throw new NullReferenceException("Memento is null.");

            TestIndexItemDataMemento memento = itemMemento.Memento as TestIndexItemDataMemento;

            // Prevent crash if our memento is passed something not within its type (e.g. calling the loading in this object from other structures that don't know our initial arg types)
            if (memento == null)
                throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", itemMemento.Memento.GetType(), typeof(TestIndexItemDataMemento)));

            // Loading replaces the string but does not change the unsaved flag.
            _someTestData = memento.TestString;
            Console.WriteLine("TestProjectIndexItem: got loaded value {0} for {1}", _someTestData, Name());
        }

        public void WaitForLoadCompletion()
        {
            // Nothing in this test
        }

        public void Clear()
        {
            // Sets an empty string rather than null, and marks the item unsaved; a newly built
            // item has null data and a false flag.
            _someTestData = "";
            _anyUnsavedData = true;
        }

        /// <summary>
        /// An explicit interface implementation, so it can only be called through an IProjectItem
        /// reference; versions 0 and 1 pass, 2 fails.
        /// </summary>
        bool IProjectItem.CheckValidDataVersion(int dataMajorVer)
        {
            // Test data version check
            return dataMajorVer <= DataMajorVersion();
        }

        /// <summary>
        /// Only TestString is marked as a DataMember, so the test string is the only data this
        /// memento serializes.
        /// </summary>
        [DataContract]
        class TestIndexItemDataMemento : ProjectMemento
        {
            // Data version
            // 1.0 Initial version

            [DataMember]
            public string TestString { get; set; }

            public TestIndexItemDataMemento() : base()
            {
            }
        }
    }
}
