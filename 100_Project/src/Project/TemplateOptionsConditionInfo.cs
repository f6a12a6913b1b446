using System;
using System.Diagnostics;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

// ReSharper disable once CheckNamespace
namespace Project
{
	/// <summary>
	/// Restores one client from its latest archive when one is found, or clears it to defaults when
	/// none is.
	/// </summary>
	class TemplateOptionsConditionInfo : WindowServiceConditionInfo
	{
		/// <summary>
		/// Client to restore.
		/// </summary>
		private readonly ProxyClientDetails m_Proxy;

		/// <summary>
		/// Code to handle zip data archive restore operations.
		/// </summary>
		private readonly AspectListConditionInfo m_Restorer;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="origSeq">Sequence number of the request</param>
		/// <param name="reader">GUI client tag</param>
		/// <param name="proxyClient">Client to restore</param>
		public TemplateOptionsConditionInfo(int origSeq, string reader, ProxyClient proxyClient)
			: base(origSeq, reader, new System.Collections.Generic.List<ProxyClient> { proxyClient })
		{
			m_Proxy = proxyClient.Details;
			m_Restorer = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo;
		}

		/// <summary>
		/// Main work function.
		/// </summary>
		protected override void DoTheWork()
		{
			try
			{
				//extract the latest zip data archive from disk and see if it has all the required clients.
				SymbolLoaderConditionInfo options = new SymbolLoaderConditionInfo(AssistantTableConditionInfo.wrapperSet);

				// On a false result the client is cleared and falls back to defaults instead of
				// failing.
				if (m_Restorer.FormatLine(m_Proxy, options))
				{
					m_Restorer.CheckSelection(m_Proxy);

					RestoreFromArchive(options);
				}
				else
				{
					//if zip archive not found or not requested...
					// ... reset data
					// ... restore defaults
					// (files on disk will be invalid and not loadable)

					RestoreDefaults();
				}

				// set up the next time (after the restore or defaulting)
				m_Restorer.AddMenu(m_Proxy);
			}
			catch (Exception e)
			{
				AssistantTableConditionInfo.wrapperSet.TraceEvent(TraceEventType.Warning, 0, "LoadClientFromLatestWorkElement.DoTheWork: encountered exception: {0}", e);
				// Rethrown after logging, so the caller still sees the failure.
				throw;
			}
		}

		/// <summary>
		/// Restores the default state for the client.
		/// </summary>
		private void RestoreDefaults()
		{
			// The project state is cleared before the clients, so no stale project data is left
			// while the clients reset.
			Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ClearProjectData();
			ClearClientsWorkElement clearClientsWorkElement = new ClearClientsWorkElement(this, "Fail-safe client clear during restore", ProxyClientsForLoad,
				ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData);
			clearClientsWorkElement.Run();
		}

		private void RestoreFromArchive(SymbolLoaderConditionInfo options)
		{
			LogRestoreSource(options);

			// Only this source needs unzipping to the temp dir; any other source is read directly
			// from the background path.
			if (options.Source == SymbolLoaderConditionInfo.ToolboxDictionaryConditionInfo.outputDisposed)
			{
				DataDirectoryPath = SystemFilePaths.ProjectTempDir;
				UnzipArchive(options.CurZipDataPath);
			}
			else
			{
				DataDirectoryPath = options.CurBgndPath;
			}

			// Needs DataDirectoryPath to be set by one of the branches above.
			DeleteConfig();

			ConnectAssistant();
		}

		private void LogRestoreSource(SymbolLoaderConditionInfo options)
		{
			//which archive are we opening? (logging only)
			string restoreType = options.Source == SymbolLoaderConditionInfo.ToolboxDictionaryConditionInfo.wrapperSet ? "background" : "user";
			string restoreFile = options.Source == SymbolLoaderConditionInfo.ToolboxDictionaryConditionInfo.wrapperSet
				? string.Format("{0} \"{1}\"", options.CurBgndPath, options.CurZipDataPath)
				: options.CurZipDataPath;

			// Argument 3 is not used by the format string; {4} is the ListPane value.
			string restoreMsg = string.Format("Restoring last {0} data to {1} from {2} ({4})", restoreType, m_Proxy.TagName, restoreFile, options.CurZipDataPath, m_Restorer.ListPane(m_Proxy));

			AssistantTableConditionInfo.wrapperSet.TraceEventAlways(TraceEventType.Information, 0, restoreMsg);
		}

		/// <summary>
		/// Unzips the zip data archive to the data directory.
		/// </summary>
		private void UnzipArchive(string archive)
		{
			ZipWorkElement zipWorkElement = new ZipWorkElement(this, "UnZip data archive", archive, DataDirectoryPath, ZipMode.Uncompress);
			zipWorkElement.Run();
		}
	}
}
