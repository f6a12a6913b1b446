using System;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;

namespace Project
{
	// demo item - only the dll is needed to discover is a project item type
	// the dll can be included in any solution that requires TestProject project item type support.
	internal class OptionsCollectionGroupAttribute : IProjectItem
	{
		/// <summary>
		/// The index becomes part of Name(), so each instance must be given a distinct index.
		/// </summary>
		public OptionsCollectionGroupAttribute(int index)
		{
			Console.WriteLine("TestProjectIndexItem ctor called ({0})", index);
			itemIndex = index;
		}

		/// <summary>
		/// Only data members are written; this class is the memento type that Load expects back.
		/// </summary>
		[DataContract]
		class TestIndexItemDataMemento : ProjectMemento
		{
			string testString;

			[DataMember]
			public string TestString { 
				get {
					return testString;
				} set {
					testString = value;
				} 
			}
		}

		public void GenerateConnectionAndClearServer(string value)
		{
			testValue = value;
			// Any change marks the item dirty until ClearUnsavedDataFlag is called.
			unsavedData = true;
		}

		public string ChangeServerAndClearServer()
		{
			return testValue;
		}

		//
		// IProjectItem interface : ID/Unsaved data management
		//

		public string Name()
		{
			// Name() is required to be unique in the solution
			return "Test#" + itemIndex;
		}

		// Filename() is required to be unique in the solution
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

		//
		// IProjectItem interface : Serialization
		//

		public void Save(out ProjectItemMemento itemMemento)
		{
			Console.WriteLine("TestProjectIndexItem.Save called for item index {0}", Name());

			var itemData = new TestIndexItemDataMemento();
			itemData.TestString = testValue;

			IProjectItem project = this;

			// saves the item type name to the memento as the ProjectItemManager uses it
			// to determine which item type is the default when no serialize scheme is defined
			itemMemento = new ProjectItemMemento(itemData, project.Name(), project.FileName(),
													project.DataMajorVersion(), project.DataMinorVersion(), project.UnsavedData());
		}

		public void Load(ProjectItemMemento itemMemento)
		{
			Console.WriteLine("TestProjectIndexItem.Load called for item index {0}", Name());

			// A null memento is only logged and the current value is kept, but a memento with no
			// content throws.
			if (itemMemento == null)
			{
				Console.WriteLine("TestIndexItemDataMemento.Load(): Warning, null data.");
				return;
			}

			if (itemMemento.Memento == null)
			{
				throw new System.NullReferenceException("Memento is null.");
			}

			// A memento of any other type is rejected with both type names rather than loaded
			// partly.
			var itemData = itemMemento.Memento as TestIndexItemDataMemento;

			if (itemData == null)
			{
				throw new InvalidCastException(String.Format("Memento is of type {0}, but expected {1}.", itemMemento.Memento.GetType(), typeof(TestIndexItemDataMemento)));
			}

			testValue = itemData.TestString;

			Console.WriteLine("TestProjectIndexItem: got loaded value {0} for {1}", testValue, Name());
		}

		public void WaitForLoadCompletion()
		{
		}

		//
		// IProjectItem interface : Clear
		//

		public void Clear()
		{
			// Clearing counts as a change, so the empty value is still reported as unsaved.
			testValue = "";
			unsavedData = true;
		}

		//
		// IProjectItem interface : shutdown
		//		
		void IProjectItem.SafeShutdown()
		{
		}

		bool IProjectItem.CheckValidDataVersion(int majorVersion)
		{
			// Older and equal major versions load; anything newer than 1 is refused.
			return majorVersion <= (this as IProjectItem).DataMajorVersion();
		}


		bool unsavedData;
		string testValue;

		readonly int itemIndex;
	}
}
