/*
 * Implements a project item holding one string that can be saved to and restored from a
 * serializable memento, logging to the console as it goes. Setting the string or clearing it marks
 * the item as having unsaved data. Save reports that flag in the memento but leaves it set, so the
 * caller clears it afterwards through ClearUnsavedDataFlag. The item's name and file name are both
 * "Test#" plus the constructor index, and its data version is 1.0.
 */
using PRIRORA.NetworkTypes;
using System;
using System.Runtime.Serialization;

namespace Project
{
	internal class ConnectionScopeDirectoryManager : IProjectItem
	{
		/// <summary>
		/// Set only by ExitClient and Clear, and reset only by ClearUnsavedDataFlag; Load leaves it
		/// unchanged.
		/// </summary>
		private bool unsavedData = false;
		private string testString;
		private readonly int index;

		public ConnectionScopeDirectoryManager(int index)
		{
			Console.WriteLine("TestProjectIndexItem ctor called ({0})", index);

			this.index = index;
		}

		public void ExitClient(string value)
		{
			this.testString = value;
			this.unsavedData = true;
		}

		public string AllocateCommand()
		{
			return this.testString;
		}

		public string Name()
		{
			// Index 4 gives "Test#4", the name the item is known and saved under.
			return "Test#" + this.index;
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
			Console.WriteLine("TestProjectIndexItem.UnsavedData called for {0}, returning {1}", Name(), this.unsavedData);

			return this.unsavedData;
		}

		public void ClearUnsavedDataFlag()
		{
			this.unsavedData = false;
		}

		/// <summary>
		/// The interface calls read the flag at save time, so the memento records true if the item
		/// changed since the last clear.
		/// </summary>
		public void Save(out ProjectItemMemento itemMemento)
		{
			Console.WriteLine("TestProjectIndexItem.Save called for item index {0}", Name());

			var memento = new TestIndexItemDataMemento();

			memento.TestString = this.testString;

			IProjectItem _this = this;

			itemMemento = new ProjectItemMemento(memento, _this.Name(), _this.FileName(),
				_this.DataMajorVersion(), _this.DataMinorVersion(), _this.UnsavedData());
		}

		/// <summary>
		/// A null wrapper only logs a warning and keeps the current string. A wrapper with no
		/// memento, or one of another type, throws instead.
		/// </summary>
		public void Load(ProjectItemMemento itemMemento)
		{
			Console.WriteLine("TestProjectIndexItem.Load called for item index {0}", Name());

			if (itemMemento == null)
			{
				Console.WriteLine("TestIndexItemDataMemento.Load(): Warning, null data.");
				return;
			}

			if (itemMemento.Memento == null)
			{
				throw new NullReferenceException("Memento is null.");
			}

			var memento = itemMemento.Memento as TestIndexItemDataMemento;

			if (memento == null)
			{
				throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.",
					itemMemento.Memento.GetType(), typeof(TestIndexItemDataMemento)));
			}

			this.testString = memento.TestString;

			Console.WriteLine("TestProjectIndexItem: got loaded value {0} for {1}", this.testString, Name());
		}

		public void WaitForLoadCompletion()
		{

		}

		public void Clear()
		{
			// Clearing counts as a change, so the empty string is reported as unsaved data.
			this.testString = "";
			this.unsavedData = true;
		}

		void IProjectItem.SafeShutdown()
		{
			
		}

		void IProjectItem.WaitForSafeShutdownCompletion()
		{
			
		}

		/// <summary>
		/// Only TestString is a data member, so it is the only state the serializer writes and
		/// reads back.
		/// </summary>
		[DataContract]
		private class TestIndexItemDataMemento : ProjectMemento
		{
			private string testString;

			public TestIndexItemDataMemento()
			{
			}

			[DataMember]
			public string TestString
			{
				get
				{
					return this.testString;
				}
				set
				{
					this.testString = value;
				}
			}
		}
		bool IProjectItem.CheckValidDataVersion(int version)
		{
            // Accepts any version up to the major version 1, so 0 and 1 pass and 2 fails.
            return version <= (this as IProjectItem).DataMajorVersion();
        }
	}
}
