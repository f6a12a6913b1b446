/*
 * Provides a test project item that owns a set of TestProjectIndexItem children keyed by integer
 * index, with console commands under the Projects level to add, remove, set and show them. Adding
 * or removing a child updates the dictionary, marks the item as unsaved and asks the project
 * client to add or remove the matching indexed item. Save writes only the list of indices into a
 * data contract memento, and Load recreates the children by calling AddItem for each saved index.
 * All dictionary access is guarded by itemsLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Element = System.Int32;

namespace PRIRORA.ProjectLib
{
	public class TestProjectItem : IProjectItem
	{
		private bool unsavedData = false;
		private readonly object itemsLock = new object();

		/// <summary>
		/// Maps each index to its child; keys are unique, so AddItem and RemoveItem check for
		/// presence first and throw otherwise.
		/// </summary>
		private readonly Dictionary<Element, IProjectItem> indexItems = new Dictionary<Element, IProjectItem>();

		public TestProjectItem()
		{
			CmdLevel subMenu = Singleton<Interp>.Instance.FindOrAddLevel("Projects", "Projects system");
			subMenu.AddCmd(new Cmd("REM", "Remove test index item", RemoveItemCommand,
				new MandatoryArgument("item index", "item index")));
			subMenu.AddCmd(new Cmd("ADD", "Add test index item", AddItemCommand,
				new MandatoryArgument("item index", "item index")));
			subMenu.AddCmd(new Cmd("Set", "Set data on indexed items", SetItemValueCommand,
				new MandatoryArgument("item value", "item value")));
			subMenu.AddCmd(new Cmd("SHOW", "Show items", ShowItemsCommand));
		}

		private void ShowItemsCommand()
		{
			// Lists item status as reported by the project client, not the contents of indexItems.
			var itemStatus = ((IProjectClient)Singleton<Project>.Instance.Client).GetAllProjectItemsStatus(false);
			foreach (var item in itemStatus)
			{
				Console.WriteLine("{0}", item);
			}
		}

		private void AddItemCommand(UserArgumentValues args)
		{
			Element idx = 0;
			args.GetInt32ValueForArgument("item index", out idx);
			AddItem(idx);
		}

		private void RemoveItemCommand(UserArgumentValues args)
		{
			Element idx = 0;
			args.GetInt32ValueForArgument("item index", out idx);
			RemoveItem(idx);
		}

		private void SetItemValueCommand(UserArgumentValues args)
		{
			string str = "";
			args.GetValueForArgument("item value", out str);

			lock (itemsLock)
			{
				// Applies the same string to every child and marks each child unsaved; the
				// parent's own flag is not changed.
				foreach (var kvp in indexItems)
				{
					var item = kvp.Value as TestProjectIndexItem;
					if (item != null)
					{
						item.SetTestString(str);
					}
				}
			}
		}

		public void AddItem(Element itemIndex)
		{
			lock (itemsLock)
			{
				if (indexItems.ContainsKey(itemIndex))
				{
					throw new InvalidOperationException("Cannot add duplicate item");
				}

				var indexItem = new TestProjectIndexItem(itemIndex);
				indexItems.Add(itemIndex, indexItem);
				unsavedData = true;

				// The client request is made while itemsLock is held, after the child is already
				// in the dictionary.
				Singleton<Project>.Instance.Client.RequestAddIndexedProjectItem(indexItem);
			}
		}

		public void RemoveItem(Element itemIndex)
		{
			lock (itemsLock)
			{
				if (!indexItems.ContainsKey(itemIndex))
				{
					throw new InvalidOperationException("Cannot remove non-existent item");
				}

				var indexItem = indexItems[itemIndex];
				// Here the client is asked to remove the child before it leaves the dictionary,
				// the reverse of the order in AddItem.
				Singleton<Project>.Instance.Client.RequestRemoveIndexedProjectItem(indexItem);
				indexItems.Remove(itemIndex);
				unsavedData = true;
			}
		}

		public string Name()
		{
			return "Test#";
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
			return unsavedData;
		}

		public void ClearUnsavedDataFlag()
		{
			unsavedData = false;
			Console.WriteLine("TestProjectItem.ClearUnsavedDataFlag called...");
		}

		public void Save(out ProjectItemMemento itemMemento)
		{
			lock (itemsLock)
			{
				Console.WriteLine("TestProjectItem.Save called with {0} items in list", indexItems.Count);
				var memento = new TestItemDataMemento();
				// Only the keys are saved, so items 3 and 7 give IndexItems [3, 7].
				memento.IndexItems = indexItems.Keys.ToList();
				var thisItem = this as IProjectItem;
				itemMemento = new ProjectItemMemento(memento, thisItem.Name(), thisItem.FileName(),
					thisItem.DataMajorVersion(), thisItem.DataMinorVersion(), thisItem.UnsavedData());
			}
		}

		public void Load(ProjectItemMemento itemMemento)
		{
			Console.WriteLine("Load called...");
			if (itemMemento == null)
			{
				Console.WriteLine("TestItemDataMemento.Load(): Warning, null data.");
				return;
			}

			lock (itemsLock)
			{
				if (itemMemento.Memento == null)
				{
					throw new NullReferenceException("Memento is null.");
				}

				// Make sure Data points to the expected type of object.
				var memento = itemMemento.Memento as TestItemDataMemento;
				if (memento == null)
				{
					throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.",
						itemMemento.Memento.GetType(), typeof(TestItemDataMemento)));
				}

				// Each saved index goes through AddItem, so an index that is already present, or
				// repeated in the memento, throws InvalidOperationException and leaves the earlier
				// indices added. AddItem re-enters itemsLock, which Monitor allows on the same
				// thread.
				foreach (var idx in memento.IndexItems)
				{
					Console.WriteLine("TestProjectItem.Load got TestProjectIndexItem {0}", idx);
					AddItem(idx);
				}
			}
		}

		public void WaitForLoadCompletion()
		{
		}

		public void Clear()
		{
			lock (itemsLock)
			{
				// The keys are copied first because RemoveItem changes the dictionary during the
				// loop.
				var indexList = indexItems.Keys.ToList();
				Console.WriteLine("TestProjectItem.Clear called...");

				foreach (var idx in indexList)
				{
					RemoveItem(idx);
				}

				indexItems.Clear();
			}
		}

		void IProjectItem.SafeShutdown()
		{
		}

		void IProjectItem.WaitForSafeShutdownCompletion()
		{
		}

		public bool CheckValidDataVersion(int dataMajorVer)
		{
			// Accepts any major version up to 1: 0 or 1 pass, and 2 fails.
			return dataMajorVer <= (this as IProjectItem).DataMajorVersion();
		}

		[DataContract()]
		private class TestItemDataMemento : ProjectMemento
		{
			private List<Element> indexItems;

			public TestItemDataMemento()
			{
			}

			[DataMember()]
			public List<Element> IndexItems
			{
				get
				{
					return indexItems;
				}
				set
				{
					indexItems = value;
				}
			}
		}

	}
}
