using System;
using System.Diagnostics;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.NetworkTypes;
using ProtoBuf.Meta;
using ProtoBuf;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	/// <summary>
	/// A Cue Project Item.
	/// </summary>
    class DatabaseFactory : IProjectItem
    {
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="streamFactory">The factory that receives loaded cues.</param>
		/// <param name="cueNumber">The cue number.</param>
        public DatabaseFactory( ResourceSettings streamFactory, int cueNumber )
        {
            // Loaded cues are handed to this factory in Load.
            _streamFactory = streamFactory;
            // The cue number doubles as the unique ID used to find the cue on Save and to build
            // the item and file names.
            UniqueId = cueNumber;
        }

		#region IProjectItem

        private static readonly SeverityTraceSource _logCue = new SeverityTraceSource( "CueProjectItem" );
        private bool _unsaved;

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
                // Clearing through ClearUnsavedDataFlag sets the field directly, so that path
                // skips this verbose trace.
                _unsaved = value;
                _logCue.TraceEvent( TraceEventType.Verbose, 0, "Need to save set to {0}", _unsaved );
            }
        }

		/// <summary>
		/// Builds the Protocol Buffer runtime type model for the item.
		/// </summary>
		/// <returns>The runtime type model.</returns>
        public static RuntimeTypeModel UpdateNode()
        {
			// Get a runtime type model
            RuntimeTypeModel runtimeTypeModel = TypeModel.Create( );
			// Subtype tag 101 must stay the same for saved files to load; the snapshot item also
			// uses 101 in its own separate model.
			runtimeTypeModel[typeof(ProjectMemento)].AddSubType(101, typeof(ImageLayout));

			// Adds the cue manager's own types so the memento contents can be serialised.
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
            // For example, cue 7 gives "Cue#7", the same as its file name.
            return "Cue#" + UniqueId;
        }

		/// <summary>
		/// Gets the name of the file.
		/// </summary>
		/// <returns>
		/// The name of the file.
		/// </returns>
        public string FileName()
        {
            return "Cue#" + UniqueId;
        }

		/// <summary>
		/// Returns the data major version of the item, used for data format id purposes.
		/// </summary>
        public int DataMajorVersion()
        {
            return 1;
        }

		/// <summary>
		/// Returns the data minor version of the item, used for data format id purposes.
		/// </summary>
        public int DataMinorVersion()
        {
            // The minor version is passed to the cue when it builds its memento, so changing it
            // changes the data that is saved.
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
		/// <param name="itemMemento">Holder of the object that we want to save, in the format we want to save it in.
		/// MUST contain the same memento class type as the other objects in the same project context.</param>
        public void Save( out ProjectItemMemento itemMemento )
        {
            _logCue.TraceEvent( TraceEventType.Information, 0, "Save: Beginning save of {0}...", Name() );
            int startTime = Environment.TickCount; 
            
            // If no cue has this ID, a memento with a null cue payload is still saved and only an
            // error is logged.
            Cue cue = CueManager.Instance.FindCueByUniqueId(UniqueId);            
            CueProjectMemento cueProjectMemento = null;
            if( cue != null )
            {
                cueProjectMemento = cue.ProjectMemento(DataMinorVersion());
            }
            else
            {
                _logCue.TraceEvent(TraceEventType.Error, 0, "Save: Failed to find Cue with unique ID {0}",
                                   UniqueId);
            }
            ImageLayout store = new ImageLayout(UniqueId, cueProjectMemento);

            IProjectItem me = this;
            itemMemento = new ProjectItemMemento(store, me.Name(),
                me.FileName(), me.DataMajorVersion(), me.DataMinorVersion(),
                me.UnsavedData());

            // TickCount wraps around, but subtracting one int from another still gives the right
            // elapsed time for short spans.
            int endTime = Environment.TickCount;
            _logCue.TraceEvent( TraceEventType.Information, 0, "Save: Saving {0} took {1}ms", Name(), endTime - startTime );
        }

        [ProtoContract]
        public class ImageLayout : ProjectMemento
        {
            /// <summary>
            /// Protobuf tag numbers must not change or be reused, or existing saved data will no
            /// longer read.
            /// </summary>
            [ProtoMember( 1 )]
            private int _cueNumber;

            [ProtoMember( 2 )]
			private CueProjectMemento _cueProjectMemento;

            /// <summary>
            /// Parameterless constructor used by protobuf-net when deserialising.
            /// </summary>
            public ImageLayout()
            {
            }

            public ImageLayout( int cueNumber, CueProjectMemento cueProjectMemento )
            {
                _cueNumber = cueNumber;
				_cueProjectMemento = cueProjectMemento;
            }

            public int CueNumber
            {
                get { return _cueNumber; }
            }

			public CueProjectMemento CueProjectMemento
            {
				get { return _cueProjectMemento; }
            }
        }

		/// <summary>
		/// Routine for processing a memento.
		/// </summary>
		/// <param name="itemMemento">Memento to process, MUST be non-null.</param>
        public void Load(ProjectItemMemento itemMemento)
        {
            _logCue.TraceEvent(TraceEventType.Information, 0, "Load: Beginning load of {0}...", Name());
            int startTime = Environment.TickCount;

            if (itemMemento != null)
            {
				// Any other memento type is logged as an error and ignored, so nothing is loaded.
				ImageLayout sn = itemMemento.Memento as ImageLayout;
				if(sn != null)
				{
					// The cue number is taken from the stored data, not from this item's UniqueId.
					_streamFactory.InsertGroup(sn.CueNumber, sn.CueProjectMemento);
				}
				else
				{
					_logCue.TraceEvent(TraceEventType.Error, 0, "No Cue memento found!");
				}
            }
            else
            {
                _logCue.TraceEvent(TraceEventType.Warning, 0, "Load: No data to load.");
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
			_logCue.TraceEvent(TraceEventType.Information, 0, "Clear {0}", Name());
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
			// Any version at or below the current major version of 1 is accepted, so a newer major
			// version is refused.
			return ( loadDataVersion <= dataMajorVersion );
		}

		#endregion

		#region Data
		private readonly int UniqueId;
		private const int fileFormatVersion = 1;
		private ResourceSettings _streamFactory;

		#endregion
    }
}
