/*
 * Holds one string as a project item, tracks whether it changed since the last load or save, and
 * round-trips it through a data-contract memento. OpenWindow and Clear set the string and mark it
 * unsaved. Save wraps the string with the item's name, file name, version 1.0 and current unsaved
 * flag. Load checks the wrapper and restores the string without touching the flag.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using System;
using System.Runtime.Serialization;

namespace Project
{
    class EditorTreeEditorSerializer : PRIRORA.NetworkTypes.IProjectItem
    {
        /// <summary>
        /// Only the member marked DataMember, TestString, is part of the serialized memento.
        /// </summary>
        [DataContract]
        private class TestIndexItemDataMemento : ProjectMemento
        {
            #region Constructor

            //------------------------------------------------
            public TestIndexItemDataMemento() { }
            //------------------------------------------------

            #endregion

            #region Properties

            //------------------------------------------------
            [DataMember]
            public string TestString { get; set; }
            //------------------------------------------------

            #endregion
        }

        /// <summary>
        /// Set by OpenWindow and Clear and reset only by ClearUnsavedDataFlag; Save and Load leave
        /// it as it is, so it stays true after a save until ClearUnsavedDataFlag runs.
        /// </summary>
        private bool mUnsaved;
        private string mTestString; // Data to save

        private readonly int mIndex;

        public EditorTreeEditorSerializer(int parentUri)
        {
            Console.WriteLine("TestProjectIndexItem ctor called ({0})", parentUri);
            mIndex = parentUri;
        }

        public void OpenWindow(string parentUri)
        {
            mTestString = parentUri;
            mUnsaved = true;
        }
        public string RebuildDockingPane()
        {
            return mTestString;
        }

        public string Name()
        {
            // With index 3 the name is "Test#3", and FileName returns the same string.
            return ("Test#" + mIndex);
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

        public bool UnsavedData() // Returns true if there is data the user has changed since it was last loaded or saved.
        {
            Console.WriteLine("TestProjectIndexItem.UnsavedData called for {0}, returning {1}", Name(), mUnsaved);
            return mUnsaved;
        }

        public void ClearUnsavedDataFlag()
        {
            mUnsaved = false;
        }

        public void Save(out ProjectItemMemento itemMemento)
        {
            Console.WriteLine("TestProjectIndexItem.Save called for item index {0}", Name());

            TestIndexItemDataMemento memento = new TestIndexItemDataMemento();
            memento.TestString = mTestString;
            IProjectItem item = this as IProjectItem;
            // The unsaved flag is stored as it is at save time, and calling UnsavedData here also
            // writes a log line.
            itemMemento = new ProjectItemMemento(memento, item.Name(), item.FileName(), item.DataMajorVersion(), item.DataMinorVersion(), item.UnsavedData());
        }

        public void Load(ProjectItemMemento itemMemento)
        {
            Console.WriteLine("TestProjectIndexItem.Load called for item index {0}", Name());

            // A null wrapper is only logged and the current string is kept, while the malformed
            // cases below throw.
            if (itemMemento == null)
            {
                // Bad data. How did we get here?
                Console.WriteLine("TestIndexItemDataMemento.Load(): Warning, null data.");
                return;
            }

            if (itemMemento.Memento == null)
            {
                // Bad data. How did we get here?
                throw new NullReferenceException("Memento is null.");
            }

            // The as cast yields null for any other memento type, which the next check turns into
            // an InvalidCastException naming both types.
            TestIndexItemDataMemento memento = itemMemento.Memento as TestIndexItemDataMemento;

            if (memento == null)
            {
                // Bad data. How did we get a different memento type?
                throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", itemMemento.Memento.GetType(), typeof(TestIndexItemDataMemento)));
            }

            mTestString = memento.TestString;
            Console.WriteLine("TestProjectIndexItem: got loaded value {0} for {1}", mTestString, Name());
        }

        public void WaitForLoadCompletion() { }

        public void Clear()
        {
            // Clearing counts as a change, so the empty string is marked unsaved.
            mTestString = "";
            mUnsaved = true;
        }

        void IProjectItem.SafeShutdown()
        {
        }

        void IProjectItem.WaitForSafeShutdownCompletion()
        {
        }

        bool IProjectItem.CheckValidDataVersion(int parentUri)
        {
            // With major version 1, stored versions 0 and 1 pass and 2 fails.
            return (parentUri <= (this as IProjectItem).DataMajorVersion());
        }
    }
}
