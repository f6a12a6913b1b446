using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;

namespace Project
{
	/// <summary>
	/// Test project item, indexed under the "Test#" indexing item.
	/// Implements our Save/Load pattern.
	/// </summary>
	internal class ImageTypeSymbolSite : IProjectItem
	{
		/// <summary>
		/// Only members marked DataMember are written by the data contract serializer, so the index
		/// and flag are never part of the saved data.
		/// </summary>
		[DataContract]
		private class TestIndexItemDataMemento : ProjectMemento
		{
			[DataMember]
			public string TestString
			{
				get { return testString; }
				set { testString = value; }
			}

			private string testString;
		}

		/* Test data flags */
		private bool unsavedData;
		private string testString;
		private readonly int index;

		public ImageTypeSymbolSite(int index)
		{
			System.Console.WriteLine("TestProjectIndexItem ctor called ({0})", index);
			this.index = index;
		}

		/// <summary>
		/// Set the test string and mark the item as having unsaved data.
		/// </summary>
		/// <param name="value">The test string.</param>
		public void HideCommand(string value)
		{
			testString = value;
			unsavedData = true;
		}

		/// <summary>
		/// Data access so test code can confirm we read our data correctly.
		/// </summary>
		/// <returns></returns>
		public string DisconnectReference()
		{
			return testString;
		}

		/*
		 *  IProjectItem implementation.
		 */

		public string Name()
		{
			// The name carries the "Test#" parent prefix plus the index, making each instance an
			// indexed child of "Test#".
			return "Test#" + index.ToString();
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
			System.Console.WriteLine("TestProjectIndexItem.UnsavedData called for {0}, returning {1}", Name(), unsavedData);
			return unsavedData;
		}

		public void ClearUnsavedDataFlag()
		{
			unsavedData = false;
		}

		public void Save(out ProjectItemMemento itemMemento)
		{
			System.Console.WriteLine("TestProjectIndexItem.Save called for item index {0}", Name());
			TestIndexItemDataMemento memento = new TestIndexItemDataMemento {TestString = testString};

			IProjectItem item = this;
			// The unsaved flag is copied into the memento as it stands; Save does not clear it.
			itemMemento = new ProjectItemMemento(memento, item.Name(), item.FileName(), item.DataMajorVersion(), item.DataMinorVersion(), item.UnsavedData());
		}

		public void Load(ProjectItemMemento itemMemento)
		{
			System.Console.WriteLine("TestProjectIndexItem.Load called for item index {0}", Name());
			// A null memento leaves the current data unchanged, while a memento with missing or
			// wrong-typed content throws.
			if (itemMemento == null)
			{
				System.Console.WriteLine("TestIndexItemDataMemento.Load(): Warning, null data.");
				return;
			}

			if (itemMemento.Memento == null)
				throw new System.NullReferenceException("Memento is null.");

			
			var memento = itemMemento.Memento as TestIndexItemDataMemento;
			if (memento == null)
				throw new System.InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", itemMemento.Memento.GetType(), typeof (TestIndexItemDataMemento)));

			testString = memento.TestString;
			System.Console.WriteLine("TestProjectIndexItem: got loaded value {0} for {1}", testString, Name());
		}


		public void WaitForLoadCompletion()
		{
		}

		public void Clear()
		{
			testString = "";
			// Clearing counts as a change, so the emptied state is reported as unsaved data.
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
			// Data saved by any older or equal major version is accepted; only newer major
			// versions are refused.
			return majorVersion <= ((IProjectItem) this).DataMajorVersion();
		}
	}
}
