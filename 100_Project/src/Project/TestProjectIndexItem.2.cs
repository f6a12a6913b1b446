using System;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;

namespace Project
{
	/// <summary>
	/// Indexed project item used for testing.
	/// </summary>
	class TestProjectIndexItem : IProjectItem
	{
		/// <summary>
		/// Convenience class so we can use the standard ProjectMemento serialization mechanism.  Non-production classes don't need to do this, since they can use standard
		/// mechanisms, however test and demo classes that might be implemented by other people should use ProjectMemento to make life easy for the developer.
		/// </summary>
		[DataContract]
		private class TestIndexItemDataMemento : ProjectMemento
		{
			private string	testString;

			[DataMember]
			public string TestString
			{
				get { return testString; }
				set { testString = value; }
			}
		}

		bool	unsavedData		= false;
		string	testString	= null;
		readonly int index;

		public TestProjectIndexItem(int index)
		{
			Console.WriteLine("TestProjectIndexItem ctor called ({0})", index);
			this.index = index;
		}

		public void SetTestString(string value)
		{
			testString = value;
			unsavedData = true;
		}

		public string GetTestString()
		{
			return testString;
		}


		#region IProjectItem Members

		/// <summary>
		/// Returns the item name for this specific sub-item.
		/// </summary>
		/// <returns>The item name for this specific sub-item.</returns>
		public string Name()
		{
			// This follows the indexed child naming rule. Index 4 gives "Test#4", whose parent is
			// "Test#".
			return "Test#" + index.ToString();
		}

		/// <summary>
		/// Returns the name of the file associated with this item.
		/// </summary>
		/// <returns>The name of the file associated with this item</returns>
		public string FileName()
		{
			// The file name equals the item name, so each index is stored separately.
			return Name();
		}

		/// <summary>
		/// Indicates the underlying data version, which must be increased if the underlying data structure or semantics are changed.  This is data version information,
		/// and not neccessarily the same as the item version information, which is service version information and may remain constant while
		/// the underlying item version is changed.
		/// </summary>
		/// <returns>The item version - currently just 1.</returns>
		public int DataMajorVersion()
		{
			return 1;
		}

		/// <summary>
		/// Returns the minor version information.
		/// </summary>
		/// <remarks>
		/// Item minor versions are normally always zero based, unless the major version is left the same for an extended period of time.
		/// </remarks>
		/// <returns>0, indicating the initial minor version.</returns>
		public int DataMinorVersion()
		{
			return 0;
		}

		/// <summary>
		/// Indicates whether the item has unsaved data.
		/// </summary>
		/// <returns>true if there is unsaved data, else false indicating the data has been flushed to storage.</returns>
		public bool UnsavedData()
		{
			Console.WriteLine("TestProjectIndexItem.UnsavedData called for {0}, returning {1}", Name(), unsavedData);
			return unsavedData;
		}

		/// <summary>
		/// Indicates that the item should change the unsaved data flag to false.  Normally invoked by the context-specific serializer after the data
		/// is saved.  No problem if this method is called when the flag is already false.
		/// </summary>
		public void ClearUnsavedDataFlag()
		{
            unsavedData = false;
		}

		/// <summary>
		/// Serializes the project item data to a ProjectItemMemento object.
		/// </summary>
		/// <param name="itemMemento">Returned project item memento object as an output parameter.</param>
		public void Save(out ProjectItemMemento itemMemento)
		{
			Console.WriteLine("TestProjectIndexItem.Save called for item index {0}", Name());

			var im = new TestIndexItemDataMemento();
			im.TestString = testString;

			IProjectItem item = this;
			// The unsaved flag is read through UnsavedData(), which also writes a console line on
			// each save.
			itemMemento = new ProjectItemMemento((ProjectMemento) im, item.Name(), item.FileName(), item.DataMajorVersion(), item.DataMinorVersion(), item.UnsavedData());
		}

		/// <summary>
		/// Initializes the project item data based on data loaded from a ProjectItemMemento object.
		/// </summary>
		/// <param name="itemMemento">The memento of type TestIndexItemDataMemento to load the item data from.</param>
		public void Load(ProjectItemMemento itemMemento)
		{
			Console.WriteLine("TestProjectIndexItem.Load called for item index {0}", Name());

			// very, very rare
			if (itemMemento == null)
			{
				Console.WriteLine("TestIndexItemDataMemento.Load(): Warning, null data.");
				return;
			}

			if (itemMemento.Memento == null)
			{
				throw new NullReferenceException("Memento is null.");				
			}

			// Only this class's own memento type is accepted. Any other type throws with both type
			// names in the message.
			if (!(itemMemento.Memento is TestIndexItemDataMemento im))
			{
				throw new InvalidCastException($@"Memento is of type {itemMemento.Memento.GetType()}, but expected {typeof(TestIndexItemDataMemento)}.");
			}

			// Loading does not change unsavedData. Data set before the load keeps its unsaved
			// state.
			testString = im.TestString;

			Console.WriteLine("TestProjectIndexItem: got loaded value {0} for {1}", testString, Name());
		}

		public void WaitForLoadCompletion()
		{
			return;
		}

		/// <summary>
		/// Clears the current item and resets it to a default empty state.
		/// </summary>
		public void Clear()
		{
			// Clearing sets an empty string rather than null and marks the item unsaved, so the
			// cleared state gets saved.
			testString = "";
			unsavedData = true;
		}

		#endregion
		#region IProjectItem Members

		void IProjectItem.SafeShutdown()
		{
			return;
		}

		#endregion
		#region IProjectItem Members

		void IProjectItem.WaitForSafeShutdownCompletion()
		{
			return;
		}

		#endregion
		#region IProjectItem Members

		/// <summary>
		/// Returns true if the passed source major version can be handled by our version of the code.
		/// </summary>
		/// <param name="majorVersion">The major version of the data memento to be loaded.</param>
		/// <returns>true if we can load this version, else false.</returns>
		bool IProjectItem.CheckValidDataVersion(int majorVersion)
		{
			// Data with the same or an older major version loads. A newer major version is
			// refused.
			return (majorVersion <= ((IProjectItem) this).DataMajorVersion());
		}

		#endregion
	}
}
