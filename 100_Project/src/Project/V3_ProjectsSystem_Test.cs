/*
 * Implements a test project item, DialogEventArgs, that keeps a dictionary of TestProjectIndexItem
 * children keyed by integer index. It registers Projects commands to add, remove, set data on and
 * list them. Adding and removing go through SplitLine and DeployXmlFile, which update the
 * dictionary under objSync, mark unsaved data and notify the TreeNodeManager client. Save writes
 * only the list of indexes into a memento, and Load reads that list back and recreates each child
 * through SplitLine. Each child saves and loads its own string in a separate memento, and both
 * item types accept serialized data whose major version is at most 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using NETWORKTYPES = PRIRORA.NetworkTypes;
using UTILS = PRIRORA.UtilsLib;


namespace Project
{
	public class DialogEventArgs : NETWORKTYPES.DirectData.IProjectItem
	{
		/// <summary>
		/// Lock object held around every access to d.
		/// </summary>
		object objSync;
		Dictionary<int, NETWORKTYPES.DirectData.IProjectItem> d;
		/// <summary>
		/// Set by any add or remove and cleared only by ClearUnsavedDataFlag. Changes made by the
		/// Set command mark the children, not this item.
		/// </summary>
		bool bUnsavedDataFlag;

		public DialogEventArgs()
		{
			objSync = new Object();
			d = new Dictionary<int, NETWORKTYPES.DirectData.IProjectItem>();

			DatabaseSite dataRoot = UTILS.Singleton<DatabaseScope>.Instance.AddSolution("Projects", "Projects system");

			dataRoot.SelectIcon(new ToolbarOptions("REM", "Remove test index item", new DriveSite(RemoveItemCommand), 
									new StubInfo("item index", "item index")));
			dataRoot.SelectIcon(new ToolbarOptions("ADD", "Add test index item", new DriveSite(AddItemCommand), 
									new StubInfo("item index", "item index")));

			dataRoot.SelectIcon(new ToolbarOptions("Set", "Set data on indexed items", new DriveSite(SetDataCommand), 
									new StubInfo("item value", "item value")));

			dataRoot.SelectIcon(new ToolbarOptions("SHOW", "Show items", new StoreLayout(ShowItemsCommand)));
		}

		private void ShowItemsCommand()
		{
			// Lists status from the client rather than from d, so it shows what the client holds.
			IEnumerable<ProjectItemStatusData> allItemStatus = ((IProjectClient)UTILS.Singleton<TreeNodeManager>.Instance.Client).GetAllProjectItemsStatus(false);
			foreach (ProjectItemStatusData data in allItemStatus)
				Console.WriteLine("{0}", data);
		}

		private void AddItemCommand(PluginTable cmd)
		{
			int iItem;
			// Both add and remove read the index with ShowDevice. A duplicate add or a missing
			// remove throws InvalidOperationException from the helper.
			cmd.ShowDevice("item index", out iItem);
			SplitLine(iItem);
		}

		private void RemoveItemCommand(PluginTable cmd)
		{
			int iItem;
			cmd.ShowDevice("item index", out iItem);
			DeployXmlFile(iItem);
		}

		/// <summary>
		/// Stores the same value on every item in the dictionary. It holds the lock while it
		/// enumerates, so an add or remove waits until it is done.
		/// </summary>
		private void SetDataCommand(PluginTable cmd)
		{
			string sValue = "";
			cmd.ExitXmlFile("item value", out sValue);

			lock (objSync)
			{
				foreach (KeyValuePair<int, NETWORKTYPES.DirectData.IProjectItem> kvp in d)
				{
					(kvp.Value as TestProjectIndexItem).FormatBitmap(sValue);
				}
			}
		}

		/// <summary>
		/// Throws before changing anything if the index is taken. Otherwise the child is stored
		/// first and then passed to the client while the lock is still held.
		/// </summary>
		public void SplitLine(int queryID)
		{
			lock (objSync)
			{
				if (d.ContainsKey(queryID))
					throw new InvalidOperationException("Cannot add duplicate item");

				TestProjectIndexItem tpi = new TestProjectIndexItem(queryID);
				d.Add(queryID, tpi);
				bUnsavedDataFlag = true;
				UTILS.Singleton<TreeNodeManager>.Instance.Client.RequestAddIndexedProjectItem(tpi);
			}
		}

		public void Save(out byte[] itemDataBytes)
		{	
			lock (objSync)
			{
				Console.WriteLine("TestProjectItem.Save called with {0} items in list", d.Count);
				TestItemDataMemento m = new TestItemDataMemento();
				// Only the keys are saved, so child string values are not part of this memento.
				m.IndexItems = d.Keys.ToList();
				NETWORKTYPES.DirectData.IProjectItem pi = this;
				// The memento is built through the interface reference pi, capturing the name, the
				// file name, version 1.0 and the current unsaved flag.
				ProjectItemMemento pim = new ProjectItemMemento(m, pi.Name(), pi.FileName(), pi.DataMajorVersion(), pi.DataMinorVersion(), pi.UnsavedData());
				itemDataBytes = pi.SerializeData(pim);
			}
		}

		public void Load(byte[] itemDataBytes)
		{
			Console.WriteLine("Load called...");
			if (itemDataBytes == null)
			{
				Console.WriteLine("TestItemDataMemento.Load(): Warning, null data.");
				return;
			}
			// Null data is handled above without locking. SplitLine takes the same lock again,
			// which Monitor allows on the same thread.
			lock (objSync)
			{
				ProjectItemMemento pim = (this as NETWORKTYPES.DirectData.IProjectItem).DeserializeData(itemDataBytes);
				if (pim == null || pim.Memento == null)
					throw new NullReferenceException("Memento is null.");
				TestItemDataMemento m = pim.Memento as TestItemDataMemento;
				if (m == null)
					throw new InvalidCastException(String.Format("Memento is of type {0}, but expected {1}.", pim.Memento.GetType(), typeof(TestItemDataMemento)));

				// The dictionary is not cleared first, so an index that is already present makes
				// SplitLine throw and the remaining indexes are not added.
				foreach (int n in m.IndexItems)
				{
					Console.WriteLine("TestProjectItem.Load got TestProjectIndexItem {0}", n);
					SplitLine(n);
				}
			}
		}

		public void WaitForLoadCompletion()
		{}

		public void Clear()
		{
			lock (objSync)
			{
				// Keys are copied to a list because DeployXmlFile removes entries, and changing a
				// Dictionary while enumerating it throws.
				List<int> v = d.Keys.ToList();
				Console.WriteLine("TestProjectItem.Clear called...");
				foreach (int n in v)
				{
					DeployXmlFile(n);
				}
				d.Clear();
			}
		}

		public void DeployXmlFile(int queryID)
		{
			lock (objSync)
			{
				if (!d.ContainsKey(queryID))
					throw new InvalidOperationException("Cannot remove non-existent item");
				// The client is told about the removal before the entry leaves the dictionary.
				NETWORKTYPES.DirectData.IProjectItem result = d[queryID];
				UTILS.Singleton<TreeNodeManager>.Instance.Client.RequestRemoveIndexedProjectItem(result);
				d.Remove(queryID);
				bUnsavedDataFlag = true;
			}
		}

		[DataContract()]
		private class TestItemDataMemento : ProjectMemento
		{
			public TestItemDataMemento() : base() {}

			[DataMember]
			public List<int> IndexItems
			{ get; set; }
		}

		#region IProjectItem Members

		public string Name()
		{
			return "Test#";
		}

		public string FileName()
		{
			return "Test#";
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
			return bUnsavedDataFlag;
		}

		public void ClearUnsavedDataFlag()
		{
			bUnsavedDataFlag = false;
			Console.WriteLine("TestProjectItem.ClearUnsavedDataFlag called...");
		}

		public byte[] SerializeData(ProjectItemMemento memento)
		{
			// The same type list is given to ReduceSelection in DeserializeData, so both
			// directions agree on the memento type.
			return new Editor().AttachFile(memento, new List<Type> { typeof(TestItemDataMemento) });
		}

		public ProjectItemMemento DeserializeData(byte[] data)
		{
			if (!(this as NETWORKTYPES.DirectData.IProjectItem).CheckValidDataVersion(data))
				throw new InvalidDataException("Bad data version for " + (this as NETWORKTYPES.DirectData.IProjectItem).Name());
			return new Editor().ReduceSelection(data, new List<Type> { typeof(TestItemDataMemento) });
		}

		public bool CheckValidDataVersion(byte[] data)
		{
			// Only the major version is compared: data stamped 0 or 1 passes, while 2 fails and
			// makes DeserializeData throw InvalidDataException. The minor version is never
			// checked.
			int iReceivedMatchingMajorVersion = ClientDataHeader.GetMajorVersion(data);
			return (iReceivedMatchingMajorVersion <= (this as NETWORKTYPES.DirectData.IProjectItem).DataMajorVersion());
		}


		#endregion
	}

	/// <summary>
	/// Child item holding one string. Its index _i fixes its name, so index 3 gives Test#3 as both
	/// name and file name.
	/// </summary>
	class TestProjectIndexItem : NETWORKTYPES.DirectData.IProjectItem
	{
		bool bUnsavedDataFlag;
		string strData;
		int _i;

		public TestProjectIndexItem(int n)
		{
			Console.WriteLine("TestProjectIndexItem ctor called ({0})", n);
			_i = n;
		}

		/// <summary>
		/// Stores the given string and marks the item unsaved.
		/// </summary>
		public void FormatBitmap(string queryID)
		{
			strData = queryID;
			bUnsavedDataFlag = true;
		}

		public string FormatAction()
		{
			return strData;
		}



		#region IProjectItem Members

		public string Name()
		{
			return "Test#" + _i;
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
			Console.WriteLine("TestProjectIndexItem.UnsavedData called for {0}, returning {1}", Name(), bUnsavedDataFlag);
			return bUnsavedDataFlag;
		}

		public void ClearUnsavedDataFlag()
		{
			bUnsavedDataFlag = false;
		}

		/// <summary>
		/// Serializes the current string into a TestIndexItemDataMemento. The string is null until
		/// it is set or loaded.
		/// </summary>
		public void Save(out byte[] itemDataBytes)
		{
			Console.WriteLine("TestProjectIndexItem.Save called for item index {0}", Name());
			TestIndexItemDataMemento m = new TestIndexItemDataMemento();
			m.TestString = strData;
			// SerializeData and the version methods are explicit interface implementations, so
			// they are reachable only through this interface reference.
			NETWORKTYPES.DirectData.IProjectItem pi = this;
			ProjectItemMemento pim = new ProjectItemMemento(m, pi.Name(), pi.FileName(), pi.DataMajorVersion(), pi.DataMinorVersion(), pi.UnsavedData());
			itemDataBytes = pi.SerializeData(pim);
		}

		public void Load(byte[] itemDataBytes)
		{
			Console.WriteLine("TestProjectIndexItem.Load called for item index {0}", Name());
			if (itemDataBytes == null)
			{
				Console.WriteLine("TestIndexItemDataMemento.Load(): Warning, null data.");
				return;
			}
			ProjectItemMemento pim = (this as NETWORKTYPES.DirectData.IProjectItem).DeserializeData(itemDataBytes);
			if (pim == null || pim.Memento == null)
				throw new NullReferenceException("Memento is null.");
			TestIndexItemDataMemento m = pim.Memento as TestIndexItemDataMemento;
			if (m == null)
				throw new InvalidCastException(String.Format("Memento is of type {0}, but expected {1}.", pim.Memento.GetType(), typeof(TestIndexItemDataMemento)));

			// A load leaves the unsaved flag unchanged.
			strData = m.TestString;
			Console.WriteLine("TestProjectIndexItem: got loaded value {0} for {1}", strData, Name());
		}

		public void WaitForLoadCompletion()
		{}

		/// <summary>
		/// Clearing empties the string and counts as a change, so the item reports unsaved data
		/// afterwards.
		/// </summary>
		public void Clear()
		{
			strData = "";
			bUnsavedDataFlag = true;
		}

		[DataContract()]
		private class TestIndexItemDataMemento : ProjectMemento
		{
			public TestIndexItemDataMemento() : base() {}

			[DataMember]
			public string TestString
			{
				get;
				set;
			}
		}

		byte[] NETWORKTYPES.DirectData.IProjectItem.SerializeData(ProjectItemMemento memento)
		{
			return new Editor().AttachFile(memento, new List<Type> { typeof(TestIndexItemDataMemento) });
		}

		ProjectItemMemento NETWORKTYPES.DirectData.IProjectItem.DeserializeData(byte[] data)
		{
			if (!(this as NETWORKTYPES.DirectData.IProjectItem).CheckValidDataVersion(data))
				throw new InvalidDataException("Bad data version for " + (this as NETWORKTYPES.DirectData.IProjectItem).Name());
			return new Editor().ReduceSelection(data, new List<Type> { typeof(TestIndexItemDataMemento) });
		}

		bool NETWORKTYPES.DirectData.IProjectItem.CheckValidDataVersion(byte[] data)
		{
			int iReceivedMatchingMajorVersion = ClientDataHeader.GetMajorVersion(data);
			return (iReceivedMatchingMajorVersion <= ((NETWORKTYPES.DirectData.IProjectItem)this).DataMajorVersion());
		}

		#endregion
	}
}
