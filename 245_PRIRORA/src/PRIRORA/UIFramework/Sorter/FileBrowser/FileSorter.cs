using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UIFramework.FileBrowser;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.UIFramework.Sorter.FileBrowser
{
	/// <summary>
	/// File implementation of <see cref="IFileSystemTreeNodeSorter"/>
    /// <para>
    /// Sorting parameters:
    /// <see cref="FileBrowserSortParameters.Alphanumeric"/>, <see cref="FileBrowserSortParameters.ModifiedDateTime"/>
    /// </para>
    /// Sorting oder: <see cref="SortOrder"/> (descending or ascending),
    /// ascending: default: lowest index first
	/// </summary>
	public class FileSorter : BaseSorter<FileBrowserSortParameters>, IFileSystemTreeNodeSorter, IGenericSorter<FileBrowserSortParameters>
	{
        /// <summary>Initializes a new instance</summary>
        /// <param name="isSortingPersisted"> <code>true</code> if sorting is to be initialized and stored persistently across application sessions (in config file);
	    /// for persistence this argument is mandatory</param>
        /// <param name="persistedCfgKey">The sorting configuration key (in the config file)</param>
        public FileSorter(bool isSortingPersisted = false, string persistedCfgKey = "")
		{
			// Order here sets the order of ValidValueNames shown to the user.
			AllowedSortParameters = new[]
			{
				FileBrowserSortParameters.ModifiedDateTime,
                FileBrowserSortParameters.Alphanumeric,
			};

			this.isSortingPersisted = isSortingPersisted;
			// All persisted sorters created without a key share "DefaultKey" and so overwrite each
			// other's stored choice.
			sortingCfgKey = string.IsNullOrEmpty(persistedCfgKey)
				? "DefaultKey"
				: persistedCfgKey;

			// Must run after isSortingPersisted and sortingCfgKey are set, since it reads both.
			InitializeSortingParameters();

			ValidValueNames = new List<string>(AllowedSortParameters.Select(param => param.ToDescription()));

			CallFilterParametersChanged();
		}
		
		private readonly bool isSortingPersisted = false;
		private readonly string sortingCfgKey = null;
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("FileSorter");
		private static readonly FileBrowserSettingsUtils settingsUtils = FileBrowserSettingsUtils.Instance;

		/// <summary>
		/// The parameter by which file system nodes are sorted
		/// </summary>
		public FileBrowserSortParameters SortParam
		{

			// The change notification fires only on a real change, so repeatedly setting the same
			// parameter raises nothing.
			protected set
			{
				if (CurrentSortParam != value)
				{
					CurrentSortParam = value;
					OnPropertyChanged("SortParam");
				}
			}
			get { return CurrentSortParam; }
		}


		#region IFileSystemTreeNodeSorter members

		/// <summary>
		/// Name of the currently used sort parameter
		/// </summary>
		public string ValueName
		{
			get { return CurrentSortParam.ToDescription(); }
		}

		/// <summary>
		/// Filters the given collection by the item type of each item (folder within folder or file).
		/// Sorting is in ordered folder and file nodes with folder nodes preceding files </summary>
		/// <param name="nodes">This are the nodes to be sorted by first their item type</param>
		/// <returns>The folder nodes followed by the file nodes, each sorted by <see cref="SortParam"/>;
		/// the given nodes if they are empty or no sort parameter applies</returns>
		public IEnumerable<FileSystemNodeViewModel> GetSortedNodes(IEnumerable<FileSystemNodeViewModel> nodes)
		{
			// Returns null for null input and the same empty sequence for empty input, rather than
			// a new list.
			if (nodes == null || !nodes.Any())
			{
				return nodes;
			}
			// Nodes that are both or neither directory and file match neither query and are
			// dropped from the sorted result.
			var directories = nodes.Where(arg => arg.IsDir && !arg.IsFile);
			var files = nodes.Where(arg => !arg.IsDir && arg.IsFile);
			switch (SortParam)
			{
				case FileBrowserSortParameters.ModifiedDateTime:
					// Both lists are sorted separately and appended, so folders always precede
					// files regardless of the key.
					var directoriesByDate = directories.OrderBy(arg => arg.SortableModificationTimeStr, NaturalSortComparer).ToList();
					var filesByDate = files.OrderBy(arg => arg.SortableModificationTimeStr, NaturalSortComparer).ToList();
					directoriesByDate.AddRange(filesByDate);
					return directoriesByDate;
				case FileBrowserSortParameters.Alphanumeric:
					var directoriesByName = directories.OrderBy(arg => arg.DisplayName, NaturalSortComparer).ToList();
					var filesByName = files.OrderBy(arg => arg.DisplayName, NaturalSortComparer).ToList();
					directoriesByName.AddRange(filesByName);
					return directoriesByName;
				// No ordering is applied; nodes are returned as given, including those dropped
				// above.
				case FileBrowserSortParameters.None: return nodes;
				default: return nodes;
			}
		}

		#endregion

		/// <summary>
		/// Provides the means to set the sort parameter and order
		/// </summary>
		/// <param name="param">The sort parameter.</param>
		public void ApplySorting(FileBrowserSortParameters param)
		{
			// Choosing the current parameter again toggles the order; choosing a new one resets it
			// to ascending.
			if (param == CurrentSortParam)
			{
				InvertSortOrder();
			}
			else
			{
				SortParam = param;
				SortOrder = SortOrder.Ascending;
			}

			// Raised unconditionally because either branch may change the sort direction.
			OnPropertyChanged("IsReverseSort");
			CallFilterParametersChanged();

			// persist sorting settings
			if (isSortingPersisted)
			{
				StoreSortingParameters();
			}
		}

		private void InitializeSortingParameters()
		{
			// set default values
			SortParam = FileBrowserSortParameters.Alphanumeric;
			SortOrder = SortOrder.Ascending;

			if (isSortingPersisted)
			{
				// initialize sorting parameter and order from user settings, if possible
				int sortParam;
				// Stored ints are cast without range checks, so a value edited in the file can
				// yield an undefined enum member.
				if (settingsUtils.SortParametersCfg.TryGetValue(sortingCfgKey, out sortParam))
					SortParam = (FileBrowserSortParameters) sortParam;
				int sortOrder;
				if (settingsUtils.SortOrdersCfg.TryGetValue(sortingCfgKey, out sortOrder))
					SortOrder = (SortOrder) sortOrder;
			}
		}

		/// <summary>
		/// Storing sorting parameters
		/// </summary>
		private void StoreSortingParameters()
		{
			try
			{
				// The finally block clears the debug name even when a write failure is rethrown.
				ThreadManager.AddAndSetDebugName("FileSorter.StoreSortingParameters");
				settingsUtils.SetSortingUserProperty(SortingUserSettingProperty.SortParameterCfg, sortingCfgKey,
					(int)SortParam);
				settingsUtils.SetSortingUserProperty(SortingUserSettingProperty.SortOrderCfg, sortingCfgKey,
					(int)SortOrder);
				settingsUtils.WriteSortingUserSettingsToConfigurationFile();
			}
			catch (System.Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to store collection sorting parameters {0}", ex);
				// Rethrows only when the process is configured to terminate on unhandled
				// exceptions; otherwise logging is the only effect.
				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					throw;
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}
	}
}
