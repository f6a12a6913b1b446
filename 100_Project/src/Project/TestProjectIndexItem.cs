/*
 * Represents one indexed test project item, named "Test#" plus its index, that holds a single test
 * string. SetTestString and Clear mark it unsaved and ClearUnsavedDataFlag resets the flag, while
 * Load replaces the string without touching the flag. Save and Load move the string through a
 * private data contract memento, and Load checks that the memento is present and of that type.
 */
using System;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
	class TestProjectIndexItem : IProjectItem
	{
		private bool unsavedData = false;
		private string testString = "";
		/// <summary>
		/// Fixed at construction and used to build Name, so index 4 gives "Test#4".
		/// </summary>
		private readonly int itemIndex;

		public TestProjectIndexItem(int index)
		{
			Console.WriteLine("TestProjectIndexItem ctor called ({0})", index);
			itemIndex = index;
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

		public string Name()
		{
			return "Test#" + itemIndex.ToString();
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

			IProjectItem thisItem = this as IProjectItem;

			// UnsavedData is called through the interface here, so each save also logs the flag.
			itemMemento = new ProjectItemMemento(memento, thisItem.Name(), thisItem.FileName(),
				thisItem.DataMajorVersion(), thisItem.DataMinorVersion(), thisItem.UnsavedData());
		}

		public void Load(ProjectItemMemento itemMemento)
		{
			Console.WriteLine("TestProjectIndexItem.Load called for item index {0}", Name());
			// A null memento wrapper only logs and returns, while a null or wrongly typed inner
			// memento throws.
			if (itemMemento == null)
			{
				Console.WriteLine("TestIndexItemDataMemento.Load(): Warning, null data.");
				return;
			}

			if (itemMemento.Memento == null)
			{
				throw new NullReferenceException("Memento is null.");
			}

			// Make sure Data points to the expected type of object.
			var memento = itemMemento.Memento as TestIndexItemDataMemento;
			if (memento == null)
			{
				throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.",
					itemMemento.Memento.GetType(), typeof(TestIndexItemDataMemento)));
			}

			testString = memento.TestString;

			Console.WriteLine("TestProjectIndexItem: got loaded value {0} for {1}", testString, Name());
		}

		public void WaitForLoadCompletion()
		{
		}

		public void Clear()
		{
			// For now, just clear the string
			testString = "";
			// Clearing counts as a change, so the emptied string is reported as unsaved.
			unsavedData = true;
		}

		void IProjectItem.SafeShutdown()
		{
		}

		void IProjectItem.WaitForSafeShutdownCompletion()
		{
		}

		bool IProjectItem.CheckValidDataVersion(int dataMajorVer)
		{
			// Same rule as the parent item: majors 0 and 1 pass and 2 fails; it can be called only
			// through IProjectItem.
			return dataMajorVer <= (this as IProjectItem).DataMajorVersion();
		}


		[DataContract()]
		private class TestIndexItemDataMemento : ProjectMemento
		{
			private string testString;

			public TestIndexItemDataMemento()
			{
			}

			[DataMember()]
			public string TestString
			{
				get
				{
					return testString;
				}
				set
				{
					testString = value;
				}
			}
		}
	}
}
