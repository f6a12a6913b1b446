/*
 * Keeps one remote front-panel sync function per slot, numbered from 1 to
 * DockingPaneTokenRegistryTree.CheckMenuItem. Each function is valid only while its remote panel
 * client is connected and no sync is running. When the client list changes, every slot looks up
 * its tagged client again. When a ProjectDictionaryRegistryTree command changes state, the
 * sync-in-progress flag is pushed to all slots. Triggering a slot asks the server to sync from the
 * local front panel to that slot's remote panel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
 public   class VectorProviderRegistryTree
 {
	 private readonly List<DirectoryCollectionRegistryTree> cancelInitialized = new List<DirectoryCollectionRegistryTree>();

	 public VectorProviderRegistryTree()
	 {
			// Slots start at 1. With a count of 3, the slots are tagged RemoteFrontPanel1,
			// RemoteFrontPanel2 and RemoteFrontPanel3.
			for (int i = 1; i <= DockingPaneTokenRegistryTree.CheckMenuItem; i++)
			{
				cancelInitialized.Add(new DirectoryCollectionRegistryTree(i));
			}
			Singleton<NodeRegistryTree>.Instance.Server.Clients.parentVersion += new EventHandler(UnregisterEditor);
			Singleton<NodeRegistryTree>.Instance.Server.DisposeDirectory.containerCollection += new EventHandler<TextFileDictionaryRegistryTree>(InsertPane);
	 }

     private static readonly SeverityTraceSource urlList = new SeverityTraceSource("RemoteSyncStatusHandler", System.Diagnostics.SourceLevels.Warning, true, false);
	 private void UnregisterEditor(object urlList, EventArgs cancelInitialized)
	 {
			this.cancelInitialized.ForEach(LoadControl);
	 }

	 /// <summary>
	 /// A command counts as syncing while its state is either the parentVersion or the urlList
	 /// value. All slots are updated only when this differs from "any slot syncing". For example,
	 /// going from all false to running sets every slot to true.
	 /// </summary>
	 private void InsertPane(object urlList, TextFileDictionaryRegistryTree cancelInitialized)
	 {
			if (cancelInitialized.Data.CommandType == typeof (ProjectDictionaryRegistryTree))
			{
				TeltanexLayoutRegistryTree teltanexLayoutRegistryTree = new TeltanexLayoutRegistryTree();
				teltanexLayoutRegistryTree.urlList = cancelInitialized.Data.State == PageResolverRegistryTree.parentVersion || cancelInitialized.Data.State == PageResolverRegistryTree.urlList;
				if (teltanexLayoutRegistryTree.urlList != this.cancelInitialized.Any(QuoteOptions))
				{
					VectorProviderRegistryTree.urlList.TraceEvent(TraceEventType.Information, 0, "CommandExecutionStatechanged: sync in prog={0}", teltanexLayoutRegistryTree.urlList);
					this.cancelInitialized.ForEach(teltanexLayoutRegistryTree.TestStream);
				}
			}
	 }

	 private static void LoadControl(DirectoryCollectionRegistryTree urlList)
		{
			urlList.RebuildImage();
		}

	 private static bool QuoteOptions(DirectoryCollectionRegistryTree urlList)
		{
			return urlList.SortForm;
		}
	 private class DirectoryCollectionRegistryTree
		{
			const string urlList = "LocalFrontPanel1";
			const string cancelInitialized = "Syn";
			const string parentVersion = "Remote Sync";
			/// <summary>
			/// Guards both flags. Each setter recomputes validity while holding the lock, and
			/// because Monitor is reentrant, ResolveDockingPane can read the getters inside it.
			/// </summary>
			private readonly object queryCache = new object();
			/// <summary>
			/// childUrl is sync in progress; userDataID is whether a remote panel with this slot's
			/// tag is connected.
			/// </summary>
			private bool childUrl;
			private bool userDataID;
			private readonly string categoryID;
			private readonly int keywordsCount;
			private readonly EventTriggerSwitchAssignerFunction containerCollection;

			public DirectoryCollectionRegistryTree(int urlList)
			{
				keywordsCount = urlList;
				containerCollection = new EventTriggerSwitchAssignerFunction("Sync Remote Front Panel", AssignerRegularity.Local, 0, urlList, new[] { QuoteSymbol, parentVersion }, CheckMenuItem, null, null, null);
				categoryID = "RemoteFrontPanel" + urlList;
			}

			public bool SortForm
			{
				get
				{
					lock (queryCache)
					{
						return childUrl;
					}
				}
				set
				{
					lock (queryCache)
					{
						childUrl = value;
						ResolveDockingPane();
					}
				}
			}

			private bool LoadWindow
			{
				get
				{
					lock (queryCache)
					{
						return userDataID;
					}
				}
				set
				{
					lock (queryCache)
					{
						userDataID = value;
						ResolveDockingPane();
					}
				}
			}

			private string QuoteSymbol
			{
				// The first legend is "Syn" followed by the slot number, for example "Syn2".
				get { return cancelInitialized + keywordsCount; }
			}

			/// <summary>
			/// When the slot's client is found, the second legend becomes "Sync" plus its machine
			/// name and the slot is marked present. Otherwise the legend falls back to "Remote
			/// Sync".
			/// </summary>
			public void RebuildImage()
			{
				DeviceEventArgsRegistryTree deviceEventArgsRegistryTree = Singleton<NodeRegistryTree>.Instance.Server.Clients.QuoteDisk(categoryID);
				if (deviceEventArgsRegistryTree != null)
				{
					containerCollection.ReplaceLegends(new[] { QuoteSymbol, "Sync " + deviceEventArgsRegistryTree.Details.MachineName });
					LoadWindow = true;
				}
				else
				{
					containerCollection.ReplaceLegends(new[] { QuoteSymbol, parentVersion });
					LoadWindow = false;
				}
			}

			private void ResolveDockingPane()
			{
				// Truth table: present and idle gives Valid; absent, or syncing, gives Invalid.
				var property = LoadWindow && !SortForm;
				VectorProviderRegistryTree.urlList.TraceEvent(TraceEventType.Information, 0, "UpdateFuncValidity call with {0} for {1}", property, categoryID);
				containerCollection.SetInputValidity(property ? InputValidity.Valid : InputValidity.Invalid, true);
			}

			/// <summary>
			/// Does nothing while a sync is running. Among front-panel clients, it picks the one
			/// tagged LocalFrontPanel1 as the source and this slot's tagged client as the target,
			/// and asks the server only when both are found.
			/// </summary>
			private void CheckMenuItem()
			{
				if (!SortForm)
				{
					VectorProviderRegistryTree.urlList.TraceEvent(TraceEventType.Information, 0, "SyncRemoteFpData called for {0}", categoryID);
					 List<DeviceEventArgsRegistryTree> source = Singleton<NodeRegistryTree>.Instance.Server.Clients.ExtractBuilder().Where(HideMethod).ToList();
					DeviceEventArgsRegistryTree urlList = source.FirstOrDefault(ExtractBuilder);
					DeviceEventArgsRegistryTree cancelInitialized = source.FirstOrDefault(DisposeDirectory);
					if (urlList != null && cancelInitialized != null)
					{
						Singleton<NodeRegistryTree>.Instance.Server.ProcessSolution(urlList, cancelInitialized);
					}
				}
			}

			private static bool HideMethod(DeviceEventArgsRegistryTree urlList)
			{
				return urlList.Details.Type == ComponentType.FrontPanel;
			}

			private static bool ExtractBuilder(DeviceEventArgsRegistryTree urlList)
			{
				return urlList.Details.TagName == DirectoryCollectionRegistryTree.urlList;
			}

			private bool DisposeDirectory(DeviceEventArgsRegistryTree urlList)
			{
				return urlList.Details.TagName == categoryID;
			}
		}
	 /// <summary>
	 /// Holds one flag value and applies it to each slot it is passed over.
	 /// </summary>
	 private sealed class TeltanexLayoutRegistryTree
	 {
	  public bool urlList;

	  public void TestStream(DirectoryCollectionRegistryTree urlList)
	  {
	   urlList.SortForm = this.urlList;
	  }
	 }
 }
}
