/*
 * A test project item that holds one string and an unsaved-data flag, named from the index given
 * to its constructor. HideProject stores the string and marks the item dirty, and EnableAddin
 * returns it. Save copies the string into a private data-contract memento, wrapped in a
 * ProjectItemMemento with name, file name, version 1.0 and the current dirty flag. Load reads the
 * string back from such a memento. Save leaves the flag set, so ClearUnsavedDataFlag must be
 * called separately.
 */
using System;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;

namespace Project
{
    /// <summary>
    ///     Test child project item.
    /// </summary>
    internal class ActivatorLayoutMethodTree : IProjectItem
    {
        /// <summary>
        /// Serializable payload carried inside ProjectItemMemento; Load accepts only this exact
        /// type.
        /// </summary>
        [DataContract]
        private class TestIndexItemDataMemento : ProjectMemento
        {
            private string testString;

            [DataMember]
            public string TestString
            {
                get => testString;
                set => testString = value;
            }
        }

        /// <summary>
        /// Set by HideProject and Clear, and reset only by ClearUnsavedDataFlag.
        /// </summary>
        private bool unsavedData;
        private string testString;
        private readonly int index;

        public ActivatorLayoutMethodTree(int index)
        {
            Console.WriteLine("TestProjectIndexItem ctor called ({0})", index);
            this.index = index;
        }

        public void HideProject(string value)
        {
            testString = value;
            unsavedData = true;
        }

        public string EnableAddin()
        {
            return testString;
        }

        public string Name()
        {
            // Index 3 gives "Test#3"; the same string also serves as the file name.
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
            TestIndexItemDataMemento memento = new TestIndexItemDataMemento();
            memento.TestString = testString;
            IProjectItem item = this;
            // The memento records the dirty flag as it stands now; Save itself does not reset it.
            itemMemento = new ProjectItemMemento(memento, item.Name(), item.FileName(), item.DataMajorVersion(),
                item.DataMinorVersion(), item.UnsavedData());
        }

        public void Load(ProjectItemMemento itemMemento)
        {
            Console.WriteLine("TestProjectIndexItem.Load called for item index {0}", Name());
            // A null wrapper only logs and keeps the current string, while a null or foreign
            // payload inside it throws.
            if (itemMemento == null)
            {
                Console.WriteLine("TestIndexItemDataMemento.Load(): Warning, null data.");
                return;
            }
            if (itemMemento.Memento == null)
                throw new NullReferenceException("Memento is null.");
            if (!(itemMemento.Memento is ActivatorLayoutMethodTree.TestIndexItemDataMemento memento))
                throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", itemMemento.Memento.GetType(), typeof(TestIndexItemDataMemento)));
            testString = memento.TestString;
            Console.WriteLine("TestProjectIndexItem: got loaded value {0} for {1}", testString, Name());
        }

        public void WaitForLoadCompletion()
        {
        }

        public void Clear()
        {
            // Clearing counts as a change, so the item reports unsaved data afterwards.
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
            // Accepts any major version up to 1, so 0 and 1 pass and 2 fails.
            return majorVersion <= this.DataMajorVersion();
        }
    }
}
