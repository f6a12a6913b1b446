/*
 * Project item whose name is "Test#" followed by its index, the indexed child form that the item
 * manager parses. It holds one string and marks itself unsaved whenever that string is set or
 * cleared. Save copies the string into a private DataContract memento and Load copies it back,
 * with console traces along the way.
 */
using System;
using System.Runtime.Serialization;

using PRIRORA.NetworkTypes;

namespace Project
{
    /// <summary>
    /// A mock project item for testing purposes.
    /// </summary>
    internal class TextFileTableActivityService : IProjectItem
    {
        private bool unsavedData;

        private string testString;

        private readonly int itemIndex;

        public TextFileTableActivityService(int index)
        {
            Console.WriteLine("TestProjectIndexItem ctor called ({0})", index);
            // The index is used only to build the name, so two instances with the same index
            // report the same Name.
            itemIndex = index;
        }

        /// <summary>
        /// Set a string that will be available in the Xml output and modifiable by an Xml input system.
        /// </summary>
        /// <param name="value">The string to set.</param>
        public void NavigateActionAndClonePane(string value)
        {
            testString = value;
            // Any set, even to the value already held, marks the item unsaved.
            unsavedData = true;
        }

        /// <summary>Get the test string.</summary>
        /// <returns>The test sting we hold.</returns>
        public string RebuildComponentAndClonePane()
        {
            return testString;
        }

        #region IProjectItem interface


        public string Name()
        {
            // Index 3 gives "Test#3"; an index of zero or less still forms a name, but
            // GetIndexedItemNameAndIndex rejects it because the parsed index is below 1.
            return "Test#" + itemIndex;
        }

        public string FileName()
        {
            // The file name is the item name, so it also carries the '#' and the index.
            return Name();
        }

        public int DataMajorVersion()
        {
            return 1;
        }

        public int DataMinorVersion()
        {
            return 0; // minor versioning is uninteresting to this demo item.
        }

        public bool UnsavedData()
        {
            System.Console.WriteLine("TestProjectIndexItem.UnsavedData called for {0}, returning {1}",
                Name(), unsavedData);
            return unsavedData;
        }
        
        public void ClearUnsavedDataFlag()
        {
            unsavedData = false;
        }

        public void Save(out ProjectItemMemento itemMemento)
        {
            System.Console.WriteLine("TestProjectIndexItem.Save called for item index {0}",
                Name());
            TestIndexItemDataMemento dataMem = new TestIndexItemDataMemento();

            dataMem.TestString = testString;

            IProjectItem thisAsProjectItem = (IProjectItem)this;
            // The unsaved flag goes into the memento as it stands; Save does not clear it, which
            // is left to ClearUnsavedDataFlag.
            itemMemento = new ProjectItemMemento(
                dataMem, thisAsProjectItem.Name(), thisAsProjectItem.FileName(), 
                thisAsProjectItem.DataMajorVersion(), 
                thisAsProjectItem.DataMinorVersion(), thisAsProjectItem.UnsavedData());
        }

        public void Load(ProjectItemMemento itemMemento)
        {
            System.Console.WriteLine("TestProjectIndexItem.Load called for item index {0}",
                Name());

            // A null memento is tolerated and leaves the string unchanged, while inner data that
            // is null or of another type throws.
            if (itemMemento == null)
            {
                System.Console.WriteLine("TestIndexItemDataMemento.Load(): Warning, null data.");
                return;
            }
            if (itemMemento.Memento == null)
            {
                throw new NullReferenceException("Memento is null.");
            }

            TestIndexItemDataMemento memento = itemMemento.Memento as TestIndexItemDataMemento;

            if (memento == null)
            {
                throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.",
                    itemMemento.Memento.GetType(), typeof(TestIndexItemDataMemento)));
            }
            
            // Load leaves the unsaved flag as it was.
            testString = memento.TestString;

            System.Console.WriteLine("TestProjectIndexItem: got loaded value {0} for {1}", testString, Name());
        }

        /// <summary>
        /// Returns at once, since Load finishes its work before returning.
        /// </summary>
        public void WaitForLoadCompletion()
        {          
        }
        
        public void Clear()
        {
            testString = "";
            // Clearing counts as a change, so the item reports unsaved data afterwards.
            unsavedData = true;
        }

        void IProjectItem.SafeShutdown()
        {
            
        }

        bool IProjectItem.CheckValidDataVersion(int majorVersion)
        {
            // Accepts data major versions up to and including 1, so versions 0 and 1 load but 2 is
            // refused.
            return majorVersion <= ((IProjectItem)this).DataMajorVersion();
        }

        #endregion  // IProjectItem implementation

        /// <summary>
        /// Test-item type implementation of memento, for serialization output and deserialization specifically.
        /// </summary>
        [DataContract]
        private class TestIndexItemDataMemento : ProjectMemento
        {
            /// <summary>
            /// Default constructor. Cannot reference non-static members of the containing class.
            /// </summary>
            public TestIndexItemDataMemento()
                : base()
            {
            }

            /// <summary>
            /// Serialized only through the DataMember property below, because under DataContract
            /// the unmarked field itself is skipped.
            /// </summary>
            private string testString;

            /// <summary>
            /// A string property.
            /// </summary>
            [DataMember]
            public string TestString 
            { get { return testString; } set { testString = value; } }
        }
    }//end class TextFileTableActivityService
}
