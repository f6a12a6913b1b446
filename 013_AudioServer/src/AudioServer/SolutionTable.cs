using System;
using System.Diagnostics;

using ProtoBuf;
using ProtoBuf.Meta;

using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
   /// <summary>
   /// A snapshot project item.
   /// </summary>
   internal class SolutionTable : IProjectItem
   {
      /// <summary>
      /// Its level can be changed at runtime through NavigateServer.
      /// </summary>
      private static readonly SeverityTraceSource _logCue = new SeverityTraceSource( "ProjectSnapshotProjectItem" );
      private bool _unsaved = false;

      /// <summary>
      ///   Default constructor
      /// </summary>
      public SolutionTable()
      {
      }

      /// <summary>
      /// Gets or sets a value indicating whether the item needs saving.
      /// </summary>
      /// <value>
      ///   <c>true</c> if the item needs saving; otherwise, <c>false</c>.
      /// </value>
      public bool PrintFile
      {
         get { return _unsaved; }
         set
         {
            _unsaved = value;
            _logCue.TraceEvent( TraceEventType.Verbose, 0, "Need to save set to {0}", _unsaved );
         }
      }

      /// <summary>
      /// Routine for generating a Protocol Buffer serialization run-time type model for the
      /// object(s) to serialize.
      /// </summary>
      public RuntimeTypeModel UpdateNode()
      {
			// Get a runtime type model
			RuntimeTypeModel runtimeTypeModel = TypeModel.Create( );
			// Tag 101 maps ProjectMemento to AspectInfo in this model only; cue items map the same
			// tag to their own type in a separate model.
			runtimeTypeModel[typeof(ProjectMemento)].AddSubType(101, typeof(AspectInfo));

			// Snapshot contents need the cue manager's special types to be registered before they
			// can be serialised.
			CueManager.AddSpecialTypesToModel( runtimeTypeModel );

			return runtimeTypeModel;
      }

      /// <summary>
      /// Gets the name of the item.
      /// </summary>
      /// <returns>
      /// The name
      /// </returns>
      public string Name()
      {
         return "Project Snapshot";
      }

      /// <summary>
      /// Gets the name of the file.
      /// </summary>
      /// <returns>
      /// The name of the file.
      /// </returns>
      public string FileName()
      {
         return "ProjectSnapshot";
      }

      /// <summary>
      /// Returns the data major version of the item, used for data format id purposes.
      /// </summary>
      public int DataMajorVersion()
      {
         return fileFormatVersion;  
      }

      /// <summary>
      /// Returns the data minor version of the item, used for data format id purposes.
      /// </summary>
      public int DataMinorVersion()
      {
         return 35;
      }

      /// <summary>
      /// Indicates whether or not the item has unsaved data not written to the share.
      /// </summary>
      /// <returns>True if there are unsaved data.</returns>
      public bool UnsavedData()
      {
         bool unsaved = PrintFile;

         _logCue.TraceEvent( TraceEventType.Verbose, 0, "UnsavedData: Returning {0}", unsaved );
         return unsaved;
      }

      /// <summary>
      /// Clears the "dirty" flag.
      /// </summary>
      public void ClearUnsavedDataFlag()
      {
         _logCue.TraceEvent( TraceEventType.Information, 0, "ClearUnsavedDataFlag Called" );
         _unsaved = false;
      }

      /// <summary>
      /// Routine for retrieving a memento to save
      /// </summary>
      /// <param name="wrapperMemento">Holder of the object that we want to save, in the format we want to save it in.
      /// MUST contain the same memento class type as the other objects in the same project context.</param>
      public void Save( out ProjectItemMemento wrapperMemento )
      {
         _logCue.TraceEvent( TraceEventType.Information, 0, "Save: Save of {0} beginning...", Name() );
         int startTime = Environment.TickCount;

         // Takes the current state as a new snapshot each time the item is saved.
         Snapshot snapShot = CueManager.Instance.StoreProjectSnapshot();

         // Downgrades the snapshot to the minor version 35 so the saved data matches the version
         // written in the memento header.
         snapShot.AllUpgradeDowngrade(UpgradeDowngrade.Downgrade, DataMinorVersion(), null);
         AspectInfo reel = new AspectInfo(snapShot);

         IProjectItem me = this;
         // The UnsavedData flag is recorded at save time, before the caller clears it.
         wrapperMemento = new ProjectItemMemento(reel, me.Name(),
             me.FileName(), me.DataMajorVersion(), me.DataMinorVersion(),
             me.UnsavedData());
         
         int endTime = Environment.TickCount;
         _logCue.TraceEvent( TraceEventType.Information, 0, "Save: Saving {0} took {1}ms", Name(), endTime - startTime );
      }

      /// <summary>
      /// Routine for processing a memento.
      /// </summary>
      /// <param name="projectMemento">Memento to process, MUST be non-null.</param>
      public void Load(ProjectItemMemento projectMemento) 
      {
         _logCue.TraceEvent( TraceEventType.Information, 0, "Load: Load of {0} beginning...", Name() );
         int startTime = Environment.TickCount;

         // Reset first so that a null or wrong memento leaves no stale snapshot from an earlier
         // load.
         CueManager.Instance.IncomingProjectSnapshot = null;
         if( projectMemento != null )
         {
            AspectInfo reel = projectMemento.Memento as AspectInfo;
            if(reel != null )
            {
               // Only handed over here; this item does not apply the snapshot itself.
               CueManager.Instance.IncomingProjectSnapshot = reel.ProjectSnapshot;
            }
            else
            {
               _logCue.TraceEvent( TraceEventType.Error, 0, "Load: No project snapshot found!" );
            }

         }
         else
         {
            _logCue.TraceEvent( TraceEventType.Warning, 0, "Load: No data to load." );
         }

         int endTime = Environment.TickCount;
         _logCue.TraceEvent( TraceEventType.Information, 0, "Load: Loading {0} took {1}ms", Name(), endTime - startTime );
      }

		/// <summary>
		/// Waits for the load to complete.
		/// </summary>
		public void WaitForLoadCompletion()
		{
			// Nothing to do
		}

		/// <summary>
		/// Routine for clearing the item.
		/// </summary>
		public void Clear()
      {
         _logCue.TraceEvent( TraceEventType.Information, 0, "Clear: Clear of {0}", Name() );
      }

		/// <summary>
		/// Routine for safely shutting down the item.
		/// </summary>
		void IProjectItem.SafeShutdown()
		{
			// Nothing to do
		}

		/// <summary>
		/// Routine for waiting for safe shutdown completion.
		/// </summary>
		void IProjectItem.WaitForSafeShutdownCompletion()
		{
			// Nothing to do
		}

		/// <summary>
		/// Check if data version provided is supported.
		/// </summary>
		/// <param name="loadDataVersion">Load data version.</param>
		/// <returns>
		///   <c>true</c> if the data version described is supported, otherwise <c>false</c>.
		/// </returns>
		bool IProjectItem.CheckValidDataVersion(int loadDataVersion)
		{
			int dataMajorVersion = DataMajorVersion();
			// Loads any major version up to fileFormatVersion, so data from a newer major version
			// is refused.
			return ( loadDataVersion <= dataMajorVersion );
		}

		/// <summary>
		/// Get serialization method to use for work memento.
		/// </summary>
		/// <param name="loadDataVersion">Load data version (tag2).</param>
		/// <returns></returns>
		public MementoSerializationScheme NavigatePartition( int loadDataVersion )
		{
			// Protobuf is used for every load version.
			return MementoSerializationScheme.ProtocolBuffers;
		}

      [ProtoContract]
      private class AspectInfo : ProjectMemento
      {
         /// <summary>
         /// Tag 1 holds the whole snapshot; changing it breaks reading saved projects.
         /// </summary>
         [ProtoMember( 1 )]
         private Snapshot _cueManagerSnapshot;

         /// <summary>
         /// Needed by protobuf-net to create the object when deserialising.
         /// </summary>
         public AspectInfo()
         {
         }

         public AspectInfo(Snapshot snapshot)
         {
            _cueManagerSnapshot = snapshot;
         }

         public Snapshot ProjectSnapshot
         {
            get { return _cueManagerSnapshot; }
         }
      }

	   /// <summary>
	   /// Sets the trace level for every instance, because the trace source is static.
	   /// </summary>
	   internal void NavigateServer( SourceLevels debugLevel )
      {
         _logCue.Switch.Level = debugLevel;
      }

      private const int fileFormatVersion = 1;
   }
}
