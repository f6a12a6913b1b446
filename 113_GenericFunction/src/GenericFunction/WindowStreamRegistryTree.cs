/*
 * Acts as a project item for one GenericStorageProjectItemType and saves and restores the values
 * of the functions registered with it. Instance lists decide which functions are saved, cleared or
 * owned. Static collections are shared by every item: allFunctions, the by-name dictionary built
 * from it on the first real Load, legacyFunctions and legacyValues. Loading the LegacyBeforeLoad
 * item empties legacyValues. Loading a normal item diverts values whose names are in
 * legacyFunctions into legacyValues. Loading LegacyLoadOnly then applies them, so legacy values
 * arrive only when loads run in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
	public class WindowStreamRegistryTree : IProjectItem
	{
		private readonly GenericStorageProjectItemType itemType;
		/// <summary>
		/// Reported as the data major version, so CheckValidDataVersion accepts stored versions up
		/// to 3; for example, 2 and 3 pass and 4 fails.
		/// </summary>
		public const int propStoreDisposed = 3;
		public const int valuesID = 1;
		private bool hasLegacyData;

		/// <summary>
		/// Both flags start true, so a new item reports unsaved data until a Load or
		/// ClearUnsavedDataFlag resets unsavedData.
		/// </summary>
		private bool unsavedData = true;
		private bool notSavedSinceLoad = true;

		private readonly List<ClientStreamRegistryTree> clearableFunctions = new List<ClientStreamRegistryTree>();
        private readonly List<ClientStreamRegistryTree> savedFunctions = new List<ClientStreamRegistryTree>();
		private readonly List<ClientStreamRegistryTree> ownFunctions = new List<ClientStreamRegistryTree>();
		private static readonly SeverityTraceSource itemTrace = new SeverityTraceSource("GenericStorageProjectItem", SourceLevels.Warning, true, false);
		/// <summary>
		/// Every function registered by any item, with or without legacy status, which is the
		/// source for functionsByName.
		/// </summary>
		private static readonly List<ClientStreamRegistryTree> allFunctions = new List<ClientStreamRegistryTree>();
		private static readonly Dictionary<string, ClientStreamRegistryTree> legacyFunctions = new Dictionary<string, ClientStreamRegistryTree>();
		private static readonly List<FuncStore> legacyValues = new List<FuncStore>();
		/// <summary>
		/// Built once, from allFunctions as it stands at the first non-legacy Load with a memento.
		/// Functions registered after that are not found by later loads.
		/// </summary>
		private static Dictionary<string, ClientStreamRegistryTree> functionsByName;

		public WindowStreamRegistryTree(GenericStorageProjectItemType type)
		{
			itemType = type;
		}

		#region IProjectItem Members

		string IProjectItem.Name()
		{
			return itemType.ToString();
		}

		string IProjectItem.FileName()
		{
			return itemType.ToString();
		}

		int IProjectItem.DataMajorVersion()
		{
			return propStoreDisposed;
		}

		int IProjectItem.DataMinorVersion()
		{
			return valuesID;
		}

		void IProjectItem.Load(ProjectItemMemento memento)
		{
			// The two legacy types take no memento data. One resets the shared legacy list and the
			// other replays it.
			if (this.itemType == GenericStorageProjectItemType.LegacyBeforeLoad)
			{
				legacyValues.Clear();
				return;
			}
			else if (this.itemType == GenericStorageProjectItemType.LegacyLoadOnly)
			{
				// Load any legacy data.
				foreach (var m2 in legacyValues)
				{
					ClientStreamRegistryTree c2;
					// Applies each diverted value to the legacy function with the same signature
					// string, and traces values that have no such function.
					if (legacyFunctions.TryGetValue(m2.NameKey, out c2))
						c2.ChangeOutline(m2.FuncVal);
					else
					{
						itemTrace.TraceEvent(TraceEventType.Error, 0,
							"Data found in legacy values list has no function {0}",
							m2.NameKey);
					}
				}
				return;
			}
			if (memento == null)
			{
				itemTrace.TraceEvent(TraceEventType.Warning, 0,
					"No project data for project item \"{0}\".",
					((IProjectItem)this).Name());
			}
			else
			{
				try
				{
					hasLegacyData = false;
					notSavedSinceLoad = true;

					// Exceptions thrown here and below propagate to the caller, but the finally
					// block still clears unsavedData.
					if (memento.Memento == null) throw new NullReferenceException("Memento is null.");
					if (functionsByName == null) BuildFunctionDictionary();

					var _memento = memento.Memento as GenericStorageMemento;
					if (_memento == null)
						throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.",
							memento.Memento.GetType(), typeof(GenericStorageMemento)));

					// Set when at least one stored value names a function missing from the
					// dictionary, which produces a single warning for the whole item.
					bool _noEx = false;
					foreach (var _keepValue in _memento.SortWindow)
					{
						if (!this.LoadValue(_keepValue))
							_noEx = true;
					}

					if (_noEx)
					{
						itemTrace.TraceEvent(TraceEventType.Warning, 0,
							"Some functions for project item \"{0}\" were not found.", ((IProjectItem)this).Name());
					}
				}
				finally
				{
					unsavedData = false;
				}
			}
		}

		void IProjectItem.WaitForLoadCompletion()
		{
		}

		private void BuildFunctionDictionary()
		{
			functionsByName = new Dictionary<string, ClientStreamRegistryTree>();
			allFunctions.ForEach(AddToDictionary);
		}

		private bool LoadValue(FuncStore store)
		{
			var c2 = new FunctionMatcher();

			// The FunctionMatcher's field receives the lookup result so that its Matches method
			// can test ownFunctions for the found instance.
			if (functionsByName.TryGetValue(store.NameKey, out c2.function))
			{
				if (itemTrace.Switch.ShouldTrace(TraceEventType.Verbose) &&
					!ownFunctions.Exists(c2.Matches))
				{
					itemTrace.TraceEvent(TraceEventType.Verbose, 0,
						"LoadFromMementoData: {0} has moved to new item from {1}",
						store.NameKey, itemType);
				}

				// A legacy value is held for the LegacyLoadOnly load instead of being applied.
				// hasLegacyData makes UnsavedData report true until the next Save.
				if (legacyFunctions.ContainsKey(store.NameKey))
				{   // This function has been moved to Legacy because it is no longer used
					legacyValues.Add(store);
					hasLegacyData = true;
					return true;
				}

				// Replace value as-is--will throw in down-stream if invalid.
				c2.function.ChangeOutline(store.FuncVal);

				return true;
			}
			else
			{
				itemTrace.TraceEvent(TraceEventType.Information, 0,
					"LoadFromMementoData: ({0}) : function {1} does not exist in dictionary.", itemType, store.NameKey);
				return false;
			}
		}

		/// <summary>
		/// The legacy types produce a null memento. Other items save only the functions registered
		/// through ProcessPaneAndTestStream.
		/// </summary>
		void IProjectItem.Save(out ProjectItemMemento memento)
		{
			if (this.itemType == GenericStorageProjectItemType.LegacyBeforeLoad ||
				this.itemType == GenericStorageProjectItemType.LegacyLoadOnly)
			{
				memento = null;
				return;
			}
            var _memento = new GenericStorageMemento(savedFunctions);
			var pi = (IProjectItem)this;
			// UnsavedData is evaluated here, before notSavedSinceLoad is reset, so pending legacy
			// data is still reported for this save.
			memento = new ProjectItemMemento(_memento, pi.Name(), pi.FileName(),
				pi.DataMajorVersion(), pi.DataMinorVersion(), pi.UnsavedData());

			notSavedSinceLoad = false;
		}

		void IProjectItem.ClearUnsavedDataFlag()
		{
			unsavedData = false;
		}

		bool IProjectItem.UnsavedData()
		{
			// We're OK with not saving Legacy item when they are empty
			if (this.itemType == GenericStorageProjectItemType.LegacyBeforeLoad ||
				this.itemType == GenericStorageProjectItemType.LegacyLoadOnly)
				return false;

			// Call to UnsavedData is made on signature save, so can't set variables false.
			if (hasLegacyData == false ||
				notSavedSinceLoad == false)
			{ return unsavedData; }

			return true;
		}

		void IProjectItem.Clear()
		{
			// We can't clear the Legacy item
			if (this.itemType == GenericStorageProjectItemType.LegacyBeforeLoad ||
				this.itemType == GenericStorageProjectItemType.LegacyLoadOnly)
				return;

			// Resets every clearable function, including those added only through
			// ExtractPageAndTestStream, to EnableCondition.GenerateSolution.
			foreach (var _list in clearableFunctions)
			{   // This sets the function to it's un-grouped initial value,
				// even if it has been previously set as grouped!
				_list.ChangeOutline(_list.EnableCondition.GenerateSolution);
			}
			unsavedData = true;
		}

		void IProjectItem.SafeShutdown()
		{
			// For now, don't do anything
		}

		bool IProjectItem.CheckValidDataVersion(int version)
		{
			if (this.itemType == GenericStorageProjectItemType.LegacyBeforeLoad ||
				this.itemType == GenericStorageProjectItemType.LegacyLoadOnly)
				return true;	// always true

			return version <= ((IProjectItem)this).DataMajorVersion();
		}
		#endregion

		/// <summary>
		/// Registers a function that this item saves, clears and owns, and that counts toward the
		/// shared name dictionary.
		/// </summary>
		public void ProcessPaneAndTestStream(ClientStreamRegistryTree function)
		{
			savedFunctions.Add(function);
			clearableFunctions.Add(function);
			ownFunctions.Add(function);
			allFunctions.Add(function);
		}

		public void ExtractPageAndTestStream(ClientStreamRegistryTree function)
		{
			clearableFunctions.Add(function);
		}

		public void QuoteDeploymentAndTestStream(ClientStreamRegistryTree function)
		{
			// Dictionary.Add throws ArgumentException when two legacy functions share a signature
			// string.
			legacyFunctions.Add(function.EnableCondition.GenericAssignerFunction.Id.SignatureString(), function);
			allFunctions.Add(function);
		}

        public void AllocateSymbolAndTestStream(DeploymentTokenRegistryTree sender,
            ValueEventArgs e)
		{
			// Marks the item dirty for any sender and any event arguments.
			unsavedData = true;
		}

		private static void AddToDictionary(ClientStreamRegistryTree function)
		{
			// Throws ArgumentException if two functions in allFunctions share a signature string,
			// for example a function registered through both ProcessPaneAndTestStream and
			// QuoteDeploymentAndTestStream.
			functionsByName.Add(function.EnableCondition.GenericAssignerFunction.Id.SignatureString(), function);
		}

		private sealed class FunctionMatcher
		{
			public ClientStreamRegistryTree function;

			/// <summary>
			/// Compares by reference, so only the exact instance found in the dictionary matches.
			/// </summary>
			public bool Matches(ClientStreamRegistryTree other)
			{
				return other == this.function;
			}
		}
	}
}
