using System;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;

namespace Project
{
    /// <summary>
    ///     Test project item library.
    /// </summary>
    internal class XmlFileScopeActivityQueue : IProjectItem
    {
        readonly int _index;
        private bool _unsavedData = false;
        private string _sensorDisplayed;

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="index">Project item index.</param>
        public XmlFileScopeActivityQueue(int index)
        {
            Console.WriteLine("TestProjectIndexItem ctor called ({0})", index);
            _index = index;
        }

        /// <summary>
        ///     Set the string value and mark data as unsaved.
        /// </summary>
        public void OrderBuilder(string strVal)
        {
            _sensorDisplayed = strVal;
            _unsavedData = true;
        }

        /// <summary>
        ///     Return the current string.
        /// </summary>
        /// <returns>The current string.</returns>
        public string ConnectOutline()
        {
            return _sensorDisplayed;
        }

        #region IProjectItem impl...
        /// <summary>
        ///     A Project Item Name
        /// </summary>
        public string Name()
        {
            // The name is always in indexed child form, e.g. index 2 gives "Test#2", so this item
            // is routed to a "Test#" parent.
            return "Test#" + _index;
        }

        /// <summary>
        ///     A Project Item file name
        /// </summary>
        public string FileName()
        {
            return Name();
        }

        /// <summary>
        ///     A Project Item major data version number
        /// </summary>
        public int DataMajorVersion()
        {
            return 1;
        }


        /// <summary>
        ///     A Project Item minor data version number
        /// </summary>
        public int DataMinorVersion()
        {
            return 0;
        }


        /// <summary>
        ///     Check unsaved data flag.
        /// </summary>
        /// <returns>Whether data is unsaved.</returns>
        public bool UnsavedData()
        {
            // The flag is read through this method during Save, so each save logs the flag it
            // records.
            Console.WriteLine("TestProjectIndexItem.UnsavedData called for {0}, returning {1}", Name(), _unsavedData);
            return _unsavedData;
        }


        /// <summary>
        ///     Clear unsaved data flag.
        /// </summary>
        public void ClearUnsavedDataFlag()
        {
            _unsavedData = false;
        }


        /// <summary>
        ///     Save project item state.
        /// </summary>
        /// <param name="itemMemento">Project item memento object.</param>
        public void Save(out ProjectItemMemento itemMemento)
        {
            Console.WriteLine("TestProjectIndexItem.Save called for item index {0}", Name());
            var projectMemento = new TestIndexItemDataMemento();
            projectMemento.TestString = _sensorDisplayed;
            IProjectItem tempThis = this;
            // The memento records the unsaved flag at save time; clearing the flag is left to the
            // caller through ClearUnsavedDataFlag.
            itemMemento = new ProjectItemMemento(projectMemento, tempThis.Name(), tempThis.FileName(),
                tempThis.DataMajorVersion(), tempThis.DataMinorVersion(), tempThis.UnsavedData());
        }


        /// <summary>
        ///     Load project item state.
        /// </summary>
        /// <param name="itemMemento">Project item memento object.</param>
        public void Load(ProjectItemMemento itemMemento)
        {
            //
            //  if no data was saved, exit.
            //
            Console.WriteLine("TestProjectIndexItem.Load called for item index {0}", Name());
            // A null memento means nothing was saved for this item, so the current value is kept
            // instead of failing.
            if (itemMemento == null)
            {
                Console.WriteLine("TestIndexItemDataMemento.Load(): Warning, null data.");
                return;
            }

            if (itemMemento.Memento == null)
            {
                throw new NullReferenceException("Memento is null.");
            }

            // Any memento of another type is refused with a cast error rather than loading partial
            // data.
            TestIndexItemDataMemento dataMemento = itemMemento.Memento as TestIndexItemDataMemento;
            if (dataMemento == null)
            {
                throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.",
                    itemMemento.Memento.GetType(), typeof(TestIndexItemDataMemento)));
            }

            _sensorDisplayed = dataMemento.TestString;
            Console.WriteLine("TestProjectIndexItem: got loaded value {0} for {1}", _sensorDisplayed, Name());
        }


        /// <summary>
        ///     Wait for project item loading to completed.
        /// </summary>
        public void WaitForLoadCompletion()
        {
        }


        /// <summary>
        ///     A Project Item that should reset to its initial state.
        /// </summary>
        public void Clear()
        {
            // Clearing counts as a change, so the reset state is reported as unsaved and gets
            // written on the next save.
            _sensorDisplayed = "";
            _unsavedData = true;
        }


        /// <summary>
        ///     Safe-shutdown project item.  Asyncronous.
        /// </summary>
        void IProjectItem.SafeShutdown()
        {
        }

        /// <summary>
        ///     Wait for safe-shutdown completion.
        /// </summary>
        void IProjectItem.WaitForSafeShutdownCompletion()
        {
        }

        /// <summary>
        ///     Check valid data version.
        /// </summary>
        /// <returns>Whether supplied value is valid for the class instance.</returns>
        bool IProjectItem.CheckValidDataVersion(int requestMajorRev)
        {
            // Data of this major version or older is accepted; only a newer major version is
            // refused.
            return (requestMajorRev <= ((IProjectItem) this).DataMajorVersion());
        }

        /// <summary>
        ///     TestIndexItem memento.
        /// </summary>
        [DataContract]
        class TestIndexItemDataMemento : ProjectMemento
        {
            string _testString;

            /// <summary>
            ///     Constructor.
            /// </summary>
            public TestIndexItemDataMemento()
            {
            }

            /// <summary>
            ///     Test string.
            /// </summary>
            [DataMember]
            public string TestString
            {
                get { return _testString; }
                set { _testString = value; }
            }
        }

        #endregion
    }
}
