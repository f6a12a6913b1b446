/*
 * Resolves a device conflict for one key held in an ActionCollectionRegistryTree by accepting or
 * rejecting the conflicting device. QuoteOptions sends Accept to NavigateSolution and Reject to
 * SplitStore, and wraps the call in start and stop trace events tagged with the instance id. The
 * resolving methods and ToString first check the disposed flag. Dispose releases the collection
 * reference, after which those methods throw ObjectDisposedException. Ids come from a static
 * counter, so each instance gets the next number starting from 1.
 */
using System;
using System.Diagnostics;
namespace PRIRORA.IODevice
	{
public	class ProjectEditorRegistryTree: IDisposable
{
    #region Constructors
      /// <summary>
      /// urlList is the collection whose HideMethod and CheckMenuItem members are queried, and
      /// cancelInitialized is the key passed to them.
      /// </summary>
      public ProjectEditorRegistryTree(ActionCollectionRegistryTree urlList,Int32 cancelInitialized)
            {
					userDataID=nextId++;
					parentVersion=urlList;
						childUrl=cancelInitialized;
              }
#endregion
public	int LoadControl {get {return userDataID ;}}
#region Implementation
        public PRIRORA.NetworkTypes.IODevice.Conflict.Status QuoteOptions(PRIRORA.NetworkTypes.IODevice.Conflict.Action urlList)
        {
			SortForm();
            // The parameter urlList hides the static trace source of the same name, so the source
            // is qualified with the type name here.
            ProjectEditorRegistryTree.urlList.TraceEvent(TraceEventType.Start, LoadControl, "{0} ResolveConflict({1})", this, urlList);
            try
            {
                switch (urlList)
                {
                    case PRIRORA.NetworkTypes.IODevice.Conflict.Action.Accept:
                        return NavigateSolution();

                    case PRIRORA.NetworkTypes.IODevice.Conflict.Action.Reject:
                        return SplitStore();

                    default:
                        // Any other action is reported as Failure instead of being thrown.
                        return PRIRORA.NetworkTypes.IODevice.Conflict.Status.Failure;
                }
            }
			finally
			{
				ProjectEditorRegistryTree.urlList.TraceEvent(TraceEventType.Stop, LoadControl, "{0} ResolveConflict({1})", this, urlList);
			
			}
        }
     	public PRIRORA.NetworkTypes.IODevice.Conflict.Status NavigateSolution()
        {
			SortForm();
			// When no device is found under the key, nothing conflicts, so accepting succeeds at
			// once.
			var conflicting=parentVersion.HideMethod.SortForm(childUrl);
            if (conflicting == null)
            {
                urlList.TraceEvent(TraceEventType.Information, LoadControl, "{0} AcceptConflictingDevice(): no conflict", this);
                return PRIRORA.NetworkTypes.IODevice.Conflict.Status.Success;
            }
                var hosted = parentVersion.CheckMenuItem.SortForm(childUrl);
				if (hosted != null)
				{
					// A device already present in CheckMenuItem under the key must be removed
					// first; any result other than StoreResolverRegistryTree.parentVersion ends
					// with Failure and leaves the conflicting device untouched.
					if (parentVersion.CheckMenuItem.RebuildImage(hosted, ActivatorContextRegistryTree.DockingPaneInvokerRegistryTree.urlList) != ActivatorContextRegistryTree.StoreResolverRegistryTree.parentVersion)
					{
						urlList.TraceEvent(TraceEventType.Warning, LoadControl, "{0} AcceptConflictingDevice(): could not remove hosted device \"{1}\" ", this, hosted);
						return PRIRORA.NetworkTypes.IODevice.Conflict.Status.Failure;
					}
					urlList.TraceEvent(TraceEventType.Verbose, LoadControl, "{0} AcceptConflictingDevice(): removed hosted device \"{1}\" ", this, hosted);
					// The hosted device is disposed only after its removal has been confirmed.
					hosted.Dispose();
				}
            var result = parentVersion.HideMethod.RebuildImage(conflicting, ActivatorContextRegistryTree.DockingPaneInvokerRegistryTree.cancelInitialized);
            switch (result)
            {
                case ActivatorContextRegistryTree.StoreResolverRegistryTree.urlList:
                    urlList.TraceEvent(TraceEventType.Information, LoadControl, "{0} AcceptConflictingDevice(): no conflict", this);
                    return PRIRORA.NetworkTypes.IODevice.Conflict.Status.Success;

                // Both of these results move the conflicting device into CheckMenuItem through
                // QuoteSymbol; if that returns false, the device is disposed and Failure is
                // returned.
                case ActivatorContextRegistryTree.StoreResolverRegistryTree.cancelInitialized:
                case ActivatorContextRegistryTree.StoreResolverRegistryTree.parentVersion:
					if (!parentVersion.CheckMenuItem.QuoteSymbol(conflicting))
						{
							PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, LoadControl, "{0} failed to accept conflicting device \"{1}\"", this, conflicting);
							conflicting.Dispose();
							return PRIRORA.NetworkTypes.IODevice.Conflict.Status.Failure;
						}
					PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, LoadControl, "{0} accepted conflicting device \"{1}\"", this, conflicting);
					return PRIRORA.NetworkTypes.IODevice.Conflict.Status.Resolved;

                default:
                    // Results not listed here throw instead of mapping to a status.
                    throw new ArgumentOutOfRangeException();
            }
        }
     	public PRIRORA.NetworkTypes.IODevice.Conflict.Status SplitStore()
        {
			SortForm();
            ContextLayoutRegistryTree rejected;
            // Result mapping: urlList gives Success, cancelInitialized gives Failure without
            // disposing the device, and parentVersion gives Resolved after the rejected device is
            // disposed.
            var outcome = parentVersion.HideMethod.ResolveDockingPane(childUrl, out rejected, ActivatorContextRegistryTree.DockingPaneInvokerRegistryTree.cancelInitialized);
            switch (outcome)
            {
                case ActivatorContextRegistryTree.StoreResolverRegistryTree.urlList:
					return PRIRORA.NetworkTypes.IODevice.Conflict.Status.Success;
                case ActivatorContextRegistryTree.StoreResolverRegistryTree.cancelInitialized:
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, LoadControl, "{0} could not reject conflicting device \"{1}\": action inhibited", this, rejected);
                    return PRIRORA.NetworkTypes.IODevice.Conflict.Status.Failure;

                case ActivatorContextRegistryTree.StoreResolverRegistryTree.parentVersion:
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, LoadControl, "{0} rejected conflicting device \"{1}\"", this, rejected);
                    rejected.Dispose();
					return PRIRORA.NetworkTypes.IODevice.Conflict.Status.Resolved;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
 #endregion
public override string ToString()
    {
		SortForm();
      return string.Format("ConflictResolver [{0}] @ {1}.{2}", LoadControl, parentVersion, childUrl);
    }

/// <summary>
/// The finalizer passes false, which does nothing, so only an explicit Dispose sets the flag and
/// drops the collection reference.
/// </summary>
~ ProjectEditorRegistryTree() {DisconnectDialog(false);}
public	  void  Dispose() {DisconnectDialog(true); GC.SuppressFinalize(this);}

	/// <summary>
	/// Repeated Dispose calls have no further effect because the flag is checked before it is set.
	/// </summary>
	void DisconnectDialog(bool urlList) {if(urlList && !categoryID) {categoryID = true; parentVersion = null;}}

#region Properties
        #endregion
#region Methods
        [System.Diagnostics.DebuggerStepThrough]
	void SortForm()
        {
		    if(categoryID)

                throw new ObjectDisposedException(typeof(ProjectEditorRegistryTree).ToString());
        }
        #endregion
	
#region Private Properties
        #endregion
#region Declarations
      
            ActionCollectionRegistryTree parentVersion;
            readonly Int32 childUrl;	

	readonly Int32 userDataID;


        /// <summary>
        /// Volatile so that a Dispose on one thread is seen by SortForm on another.
        /// </summary>
        volatile Boolean categoryID;



        /// <summary>
        /// Shared by all instances; every trace from this type except the SystemEventTrace calls
        /// goes here, tagged with LoadControl.
        /// </summary>
        public
	     static
		     PRIRORA.Severity.SeverityTraceSource urlList = new PRIRORA.Severity.SeverityTraceSource("IODevice.ConflictResolver", true);
           static   Int32 nextId = 1;
#endregion
}
}
