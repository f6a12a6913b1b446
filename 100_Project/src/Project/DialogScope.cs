/*
 * A project index item identified by an integer that keeps one string and a dirty flag. SortPath
 * and Clear set the string and mark the item dirty, UnsavedData reports the flag and
 * ClearUnsavedDataFlag resets it. Save wraps the string in a private data-contract memento inside
 * a ProjectItemMemento and serializes it with DatabaseSet through the explicitly implemented
 * interface methods. Load reverses this, rejecting data whose header major version exceeds 1 and
 * throwing on a missing or mistyped memento.
 */
using System;

namespace Project
{
    internal class DialogScope : PRIRORA.NetworkTypes.DirectData.IProjectItem 
    {
#pragma warning disable 414
        /// <summary>
        /// Dirty flag: set by SortPath and Clear, reset by ClearUnsavedDataFlag and read by
        /// UnsavedData.
        /// </summary>
        private bool categoryInstance = false;
#pragma warning restore 414
	    private string managerCount;
        private readonly int rootOutput = 0;

        public DialogScope(int childHandler)
        {
            Console.WriteLine("TestProjectIndexItem ctor called ({0})", childHandler);
            // The index fixes the name for the item's lifetime; for example, index 7 gives both
            // Name and FileName the value "Test#7".
            rootOutput = childHandler;
        }

        public void SortPath(String childHandler) { managerCount = childHandler; categoryInstance = true; }
        public string CopyIcon() { return managerCount; }

        #region IProjectItem implementation

        public string Name()
        {
            return "Test#" + rootOutput;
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
            Console.WriteLine("TestProjectIndexItem.UnsavedData called for {0}, returning {1}", Name(), categoryInstance);
            return categoryInstance;
        }

        public void ClearUnsavedDataFlag()
        {
            categoryInstance = false;
        }

        public void Save(out byte[] itemDataBytes)
        {
            Console.WriteLine("TestProjectIndexItem.Save called for item index {0}", Name());
            
            TestIndexItemDataMemento memento = new TestIndexItemDataMemento {TestString = managerCount};

		    // The cast to the interface is needed because SerializeData, DeserializeData and
		    // CheckValidDataVersion are implemented explicitly and cannot be reached through the
		    // class type.
		    PRIRORA.NetworkTypes.DirectData.IProjectItem thisProjectItem = this;
            // The memento records the current dirty flag together with the name, the file name and
            // version 1.0.
            PRIRORA.NetworkTypes.ProjectItemMemento itemMemento = new PRIRORA.NetworkTypes.ProjectItemMemento(memento, thisProjectItem.Name(), thisProjectItem.FileName(), thisProjectItem.DataMajorVersion(),
                thisProjectItem.DataMinorVersion(), thisProjectItem.UnsavedData());
            itemDataBytes = thisProjectItem.SerializeData(itemMemento);
        }

        public void Load(byte[] itemDataBytes)
        {
            Console.WriteLine("TestProjectIndexItem.Load called for item index {0}", Name());
            
            // Null data leaves the current string unchanged rather than clearing it.
            if (itemDataBytes == null)
            {
                Console.WriteLine("TestIndexItemDataMemento.Load(): Warning, null data.");
                return;
            }

			PRIRORA.NetworkTypes.DirectData.IProjectItem thisProjectItem = this;
            PRIRORA.NetworkTypes.ProjectItemMemento dataMemento = thisProjectItem.DeserializeData(itemDataBytes);

                                    
            // A missing memento and one of another type throw different exception types, so
            // callers can tell the two cases apart.
            if (dataMemento == null || dataMemento.Memento == null)
            {
                throw new NullReferenceException("Memento is null.");
            }
            
                        
            TestIndexItemDataMemento memento = dataMemento.Memento as TestIndexItemDataMemento;
            if (memento == null)
            {
                throw new InvalidCastException(
                    String.Format("Memento is of type {0}, but expected {1}.", dataMemento.Memento.GetType(), typeof(TestIndexItemDataMemento)));
            }
            
            managerCount = memento.TestString;
            Console.WriteLine("TestProjectIndexItem: got loaded value {0} for {1}", managerCount, Name());
        }

        public void WaitForLoadCompletion()
        {
            // no async load within item so nothing to wait for
        }

        public void Clear()
        {
            // Clearing counts as a change, so the item becomes dirty even though its string is now
            // empty.
            managerCount = "";
            categoryInstance = true;
        }

        #endregion

        #region IProjectItem implementation

	    byte[] PRIRORA.NetworkTypes.DirectData.IProjectItem.SerializeData(PRIRORA.NetworkTypes.ProjectItemMemento childHandler)
        {
            DatabaseSet serializer = new DatabaseSet();
            // The list names the private memento type for the serializer, matching the list used
            // when deserializing.
            return serializer.RebuildNode(childHandler, new System.Collections.Generic.List<Type> { typeof(TestIndexItemDataMemento) });
	    }

	    PRIRORA.NetworkTypes.ProjectItemMemento PRIRORA.NetworkTypes.DirectData.IProjectItem.DeserializeData(byte[] childHandler)
        {
            // The version is checked first, so data with a newer major version is rejected with
            // InvalidDataException before DatabaseSet sees it.
            if (!((PRIRORA.NetworkTypes.DirectData.IProjectItem)this).CheckValidDataVersion(childHandler))
            {
                throw new System.IO.InvalidDataException("Bad data version for " + ((PRIRORA.NetworkTypes.DirectData.IProjectItem)this).Name());
            }

            DatabaseSet serializer = new DatabaseSet();
            return serializer.DetachMenu(childHandler, new System.Collections.Generic.List<Type> { typeof(TestIndexItemDataMemento) });
	    }

	    bool PRIRORA.NetworkTypes.DirectData.IProjectItem.CheckValidDataVersion(Byte[] childHandler)
        {
            int majorVersion = PRIRORA.NetworkTypes.DirectData.ClientDataHeader.GetMajorVersion(childHandler);
            // An older or equal major version passes; for example, header major 1 is accepted and
            // 2 is rejected. The minor version is not checked.
            return majorVersion <= ((PRIRORA.NetworkTypes.DirectData.IProjectItem)this).DataMajorVersion();
        }

        #endregion

        /// <summary>
        /// TestString is the only DataMember, so it is the only state carried through Save and
        /// Load.
        /// </summary>
        [System.Runtime.Serialization.DataContract]
        private class TestIndexItemDataMemento : PRIRORA.NetworkTypes.ProjectMemento
        {
            private string reasonPosition;

            public TestIndexItemDataMemento()
            {
            }

            [System.Runtime.Serialization.DataMember]
            public string TestString
            {
                get { return reasonPosition; }
                set { reasonPosition = value; }
            }
        }
    }
}
