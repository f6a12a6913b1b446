/*
 * A minimal IProjectItem whose only data is one string, named "Test#" followed by the index given
 * at construction, which writes a console line when it is constructed, saved or loaded. Setting
 * the string or calling Clear marks the item as having unsaved data, and ClearUnsavedDataFlag
 * resets that mark. Save wraps the string in a private data-contract memento inside a
 * ProjectItemMemento, and Load unwraps it again. Load ignores a null wrapper but throws on a null
 * or wrongly typed inner memento. The shutdown and load-completion hooks do nothing.
 */
using System;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;


// This is a skeleton example ProjectItem

namespace Project
{
    internal class XmlFileSetDatabaseEditor : IProjectItem
    {
        // Member vars
        private readonly int index;
        private string testString;
        private bool unsavedData;

        public XmlFileSetDatabaseEditor(int index)
        {
            Console.WriteLine("TestProjectIndexItem ctor called ({0})", index);

            this.index = index;
        }

        public void DetachConfig(string value)
        {
            testString = value;
            unsavedData = true;
        }

        public string DetachPane()
        {
            return testString;
        }

        // IProjectItem interface methods

        public string Name()
        {
            // The name comes from the index, so index 3 gives "Test#3"; FileName returns the same
            // value.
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
            TestIndexItemDataMemento memento = new TestIndexItemDataMemento {TestString = testString};
            IProjectItem item = this;
            // The unsaved flag stored in the memento is read through UnsavedData(), which also
            // writes a console line; Save itself leaves the flag set.
            itemMemento = new ProjectItemMemento(memento, item.Name(), item.FileName(), item.DataMajorVersion(), item.DataMinorVersion(), item.UnsavedData());
        }

        public void Load(ProjectItemMemento itemMemento)
        {
            Console.WriteLine("TestProjectIndexItem.Load called for item index {0}", Name());

            // A null wrapper counts as no data, so the current string is kept.
            if (itemMemento == null)
            {
                Console.WriteLine("TestIndexItemDataMemento.Load(): Warning, null data.");
                return;
            }
            if (itemMemento.Memento == null)
            {
                throw new NullReferenceException("Memento is null.");
            }
            TestIndexItemDataMemento memento = itemMemento.Memento as TestIndexItemDataMemento;
            if (memento == null)
            {
                throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", itemMemento.Memento.GetType(), typeof (TestIndexItemDataMemento)));
            }

            // Load leaves unsavedData unchanged, so a loaded item keeps whatever flag it had
            // before.
            testString = memento.TestString;

            Console.WriteLine("TestProjectIndexItem: got loaded value {0} for {1}", testString, Name());
        }

        public void WaitForLoadCompletion()
        {
        }

        public void Clear()
        {
            testString = "";
            unsavedData = true;
        }

        void IProjectItem.SafeShutdown()
        {
        }

        void IProjectItem.WaitForSafeShutdownCompletion()
        {
        }

        bool IProjectItem.CheckValidDataVersion(int majorVersion)
        {
            // Major versions up to and including 1 are accepted, so older data passes and newer
            // data fails; the minor version is never checked.
            return majorVersion <= ((IProjectItem) this).DataMajorVersion();
        }


        // This class is serializable by WCF
        // Only things marked DataMemberAttribute will be available in serialized data
        [DataContract]
        private class TestIndexItemDataMemento : ProjectMemento
        {
            private string testString;

            /// <summary>
            /// Only this property is serialized, so the backing field travels through it.
            /// </summary>
            [DataMember]
            public string TestString
            {
                get { return testString; }
                set { testString = value; }
            }
        }
    }
}
