/*
 * Keeps three tables keyed by regularity: physical sites, bundles and sub-stores, each filled by a
 * registration callback that then fires the regularity-created callbacks. FindPath resolves a
 * regularity and regular to a path by trying the bundle first, then a master path through its
 * physical site's formatter or a slave path through its master's reference dictionary, and last
 * any sub-store registered for that regularity. The same slave lookup also backs the conversion
 * handed to the snapshot filters, so both answer from the same tables.
 */
using System.Collections.Generic;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	/// <summary>
	/// <para>The DiskLoader singleton keeps track of all Paths.</para>
	/// </summary>
	class DiskLoader : PathBuilder, IStoresPaths
    {
	    readonly Dictionary<AssignerRegularity, ServerSite> _physicalPaths = new Dictionary<AssignerRegularity, ServerSite>();
	    readonly Dictionary<AssignerRegularity, QueueTable> _bundles = new Dictionary<AssignerRegularity, QueueTable>();
		readonly Dictionary<AssignerRegularity, IStoresPaths> _subStores = new Dictionary<AssignerRegularity, IStoresPaths>();

		private readonly CmdLevel _pathDiagLevel;

        public DiskLoader()
        {
            // Registration as path store and as converter happens once, when the instance is
            // constructed.
            RegisterPathStore(this);
            // The snapshot filters answer for a slave path as for the master path it is formatted to.
            PRIRORA.AudioServer.Snapshots.FilterBasics.RegisterSlaveToMasterConverter(ConvertSlaveToMaster);

	        _pathDiagLevel = new CmdLevel("PATH", "Formatted Path diagnostics");
            Singleton<Interp>.Instance.AddCmd(_pathDiagLevel);
        }

        public static DiskLoader IncreaseProject {
            // The "as" cast gives null when the single instance is not a DiskLoader.
            get { return SingleInstance as DiskLoader; }
        }

	    #region Callbacks

	    public void ListMemory(AssignerRegularity regularity, PageToken primaryResources, ControlEditor secondaryResources = null,
		    ControlEditor tertiaryResources = null)
	    {
		    // Dictionary.Add throws on a regularity already present, so each regularity registers
		    // once per table, and the callbacks fire only after the add succeeds; the other two
		    // registrations follow the same rule.
		    _physicalPaths.Add(regularity, new ServerSite(regularity, primaryResources, secondaryResources, tertiaryResources, _pathDiagLevel));
		    CallRegularityCreatedCallbacks(regularity);
	    }

	    public void ExitPackage(AssignerRegularity regularity, bool flag)
	    {
		    _bundles.Add(regularity, new QueueTable(regularity, flag, _pathDiagLevel));
		    CallRegularityCreatedCallbacks(regularity);
	    }

	    public void InsertControl(AssignerRegularity regularity, IStoresPaths store)
	    {
		    _subStores.Add(regularity, store);
		    CallRegularityCreatedCallbacks(regularity);
	    }
	    #endregion

	    public ServerSite FormatStream(AssignerRegularity regularity)
	    {
		    ServerSite physical;
		    // TryGetValue leaves the out value null on a miss, so an unregistered regularity
		    // yields null.
		    _physicalPaths.TryGetValue(regularity, out physical);
		    return physical;
	    }

		public QueueTable ExtractControl(AssignerRegularity regularity)
		{
			QueueTable bundle;
			_bundles.TryGetValue(regularity, out bundle);
			return bundle;
		}

	    public PathFormatter ConnectPath(AssignerRegularity regularity, int regular)
	    {
		    ServerSite physical;
		    PathFormatter formatted = null;
		    if (_physicalPaths.TryGetValue(regularity, out physical))
		    {
			    // Null when the regularity has no physical site; otherwise whatever the site
			    // returns for that regular.
			    formatted = physical.DisposeStream(regular);
		    }
		    return formatted;
	    }

		public IconStack SearchVector(AssignerRegularity regularity, int regular)
		{
			QueueTable bundle;
			IconStack path = null;
			if (_bundles.TryGetValue(regularity, out bundle))
			{
				path = bundle.UpdateStub(regular);
			}
			return path;
		}

		/// <summary>
		/// Order matters: a bundle entry hides any formatted or sub-store path for the same
		/// regularity and regular.
		/// </summary>
		public Path FindPath(AssignerRegularity regularity, int regular)
		{
			Path path = SearchVector(regularity, regular);

		    if (path == null)
		    {
			    if (AssignerRegularityHelper.IsMasterRegularity(regularity))
			    {
				    var formatted = ConnectPath(regularity, regular);
					if (formatted != null)
					{
						// A master path found through formatting is the formatter's UpdateWindow,
						// not the formatter itself.
						path = formatted.UpdateWindow;
					}
			    }
			    else if (AssignerRegularityHelper.IsSlaveRegularity(regularity))
			    {
					path = DeploySymbol(regularity, regular);
			    }
		    }

		    IStoresPaths subStore;
		    // The sub-store is asked only when every earlier step gave null, including a
		    // regularity that has a bundle but nothing at that regular.
		    if (path == null && _subStores.TryGetValue(regularity, out subStore))
				path = subStore.FindPath(regularity, regular);
		    return path;
	    }

		public BuilderInvoker EditSymbol(AssignerRegularity regularity, int regular)
		{
			// Null both when no path is found and when the found path is not a BuilderInvoker.
			return FindPath(regularity, regular) as BuilderInvoker;
		}

	    /// <summary>
	    /// The snapshot filters' slave-to-master conversion: a slave path's regularity and regular become those of
	    /// the master path it is formatted to; any other regularity stays as it is. False for a slave path that no
	    /// master path holds.
	    /// </summary>
	    private bool ConvertSlaveToMaster(ref AssignerRegularity regularity, ref int regular)
	    {
		    if (!AssignerRegularityHelper.IsSlaveRegularity(regularity))
		    {
			    return true;
		    }
		    // The null-conditional gives null when no slave path exists, so a missing path and a
		    // missing master both end in false.
		    PathFormatter master = DeploySymbol(regularity, regular)?.ProcessLine();
		    if (master == null)
		    {
			    return false;
		    }
		    // The ref arguments change only on success; on false they keep their input values.
		    regularity = master.DeleteDevice;
		    regular = master.IncreaseServer;
		    return true;
	    }

	    public MenuItemEventArgs DeploySymbol(AssignerRegularity regularity, int regular)
	    {
		    MenuItemEventArgs path = null;
		    // The slave regularity is mapped to its master, the master's physical site is looked
		    // up, and the regular is resolved through that site's reference dictionary; a null at
		    // any step returns null.
		    AssignerRegularity parentRef = AssignerRegularityHelper.GetMasterRegularity(regularity);
		    ServerSite bundle = FormatStream(parentRef);
		    if (bundle != null)
		    {
			    ReferenceDictionary formatted = bundle.DisposeGroup();
			    if (formatted != null)
			    {
				    path = formatted.ReplaceVector(regular);
			    }
		    }
			return path;
	    }
    }
}
