using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Permissions;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// An object for loading the IO card
    /// </summary>
    public sealed class DeploymentLoader : IconList,
        CommandInfo
    {
		//	***********************************
		//	Private fields

		private readonly PartitionType categoryEnabled;
        private ushort containerPosition;

        private int reasonEnabled;

        private ImageToken idHandle;
        private IEnumerable<ServerList> valuesLength;
        private IEnumerable<ToolboxOptions> rootReason;
        private IEnumerable<ControlManager> keywordsSet;
        private IEnumerable<TreeNodeHelper> containerID;

        private AssemblyCollection containerDisposed;

        private readonly Dictionary<uint, MenuSerializer> activeCaption = new Dictionary<uint, MenuSerializer>();

        private readonly List<FileTable> fontHandle = new List<FileTable>( 16 );
        private readonly List<FileTable> categoryCache = new List<FileTable>( 16 );

        //	***********************************
        //	Constructor

        public DeploymentLoader(
            PartitionType childHandler,
            ushort sessionPosition,
            ushort idInstance,
            ImageToken userDataAvailable )
        {
            // Stored first because the Trace and SelectProcess getters read this field, and
            // everything below goes through them.
            categoryEnabled = childHandler;
            // The session position is kept as an int index; a ushort always fits, so the cast
            // cannot lose a value.
            GlobalIndex = ( int )sessionPosition;
            AddressInHostMemory = idInstance;
            IOCardConfiguration = userDataAvailable;
            // ViewResource must be set before ReplaceEditor runs at the end of the constructor,
            // since it is one of the two inputs to ChangeComponent.
            ViewResource = categoryEnabled.RebuildMenu( GlobalIndex );
            // Assigning through the property means a value other than the initial zero raises the
            // firmware change event, but no handler can be attached yet during construction.
            FirmwareVersion = childHandler.ProcessPackage( GlobalIndex );

            // The test mode word sits at a fixed offset of 49 from the card's base address;
            // idInstance is widened to uint before the add, so the sum cannot wrap.
            TestModeWord = new AssemblyCollection( childHandler, idInstance + 49u, 0 );
            // Registered under its own key so it is found with the other memories; a later
            // ListAddin item with the same key makes Dictionary.Add throw.
            activeCaption.Add( TestModeWord.FormatCondition, TestModeWord );
            // This handler is detached in Dispose, so the partition does not hold a reference to
            // this card beyond it.
            SelectProcess.previousData += OpenActivity;

            ReplaceEditor();
        }

		public override SeverityTraceSource Trace
        {
            get
            {
                // Read into a local so the null check and the access use the same reference.
                PartitionType partition = categoryEnabled;
                if ( partition == null )
                {
                    return null;
                }
                return partition.Trace;
            }
        }
        public PartitionType SelectProcess
        {
			get
            {
                return categoryEnabled;
            }
        }

        /// <summary>
        /// The address of the IO card in host memory.
        /// </summary>
        public ushort AddressInHostMemory
        {
			get
            {
                return containerPosition;
            }
			private set
            {
                containerPosition = value;
            }
        }
        public ImageToken IOCardConfiguration
        {
			get
            {
                return idHandle;
            }
			set
            {
                idHandle = value;
            }
        }

        /// <summary>
        /// The version number of the firmware.
        /// </summary>
        public int FirmwareVersion
        {
			get
            {
                return reasonEnabled;
            }
			set
            {
                // An equal value returns early, so the change event fires only on a real version
                // change.
                if ( reasonEnabled == value )
                {
                    return;
                }
                reasonEnabled = value;
                ViewFile();
            }
        }

        /// <summary>
        /// Input field devices.
        /// </summary>
        public IEnumerable<FileTable> LoadMethod
        {
			get
            {
                return fontHandle;
            }
        }

        /// <summary>
        /// Output field devices.
        /// </summary>
        public IEnumerable<FileTable> SearchTreeNode
        {
			get
            {
                return categoryCache;
            }
        }

        /// <summary>
        ///  Analogue inputs.
        /// </summary>
        public IEnumerable<ServerList> Adcs
        {
			get
            {
                return valuesLength;
            }
			private set
            {
                valuesLength = value;
            }
        }

        /// <summary>
        ///  Analogue outputs.
        /// </summary>
        internal IEnumerable<ToolboxOptions> Dacs
        {
			get
            {
                return rootReason;
            }
			private set
            {
                rootReason = value;
            }
        }

        /// <summary>
        /// RENSAVIA input pairs.
        /// </summary>
        internal IEnumerable<ControlManager> RensaviaInputPairs
        {
			get
            {
                return keywordsSet;
            }
			private set
            {
                keywordsSet = value;
            }
        }

        /// <summary>
        /// RENSAVIA output pairs.
        /// </summary>
        internal IEnumerable<TreeNodeHelper> RensaviaOutputPairs
        {
			get
            {
                return containerID;
            }
			private set
            {
                containerID = value;
            }
        }

        public Dictionary<uint, MenuSerializer> ReduceDirectory
		{
			get
            {
                return activeCaption;
            }
        }
        public AssemblyCollection TestModeWord
        {
			get
            {
                return containerDisposed;
            }
			private set
            {
                containerDisposed = value;
            }
        }

        /// <summary>
        /// Get appropriate memory for a specific memory type on the IO card's memory.
        /// </summary>
        /// <param name="type">Type of the memory.</param>
        /// <param name="block">Block the memory is in.</param>
        /// <returns><see cref="ConditionSite"/>.</returns>
        internal ConditionSite LoadIcon(
            String type,
            MenuItemStream block,
			Boolean readOnly = false,
			Boolean overlapAll = false)
        {
            // The block enum value is an offset from the card's base address, e.g. base 0x1000
            // plus block 0x20 gives 0x1020.
            uint address = AddressInHostMemory + ( uint )block;

            return new StreamLoader( SelectProcess, address, type, readOnly, overlapAll );
        }

        /// <summary>
        /// Get appropriate memory for a specific memory type and value type on the IO card's memory.
        /// </summary>
        /// <typeparam name="T">Type of the value.</typeparam>
        /// <param name="type">Type of the memory.</param>
        /// <param name="block">Block the memory is in.</param>
        /// <param name="value">The value passed on to the memory.</param>
        /// <returns><see cref="ConditionSite"/>.</returns>
        internal ConditionSite ExtractTemplate<T>(
            String type,
            MenuItemStream block,
			T value )
            where T : struct
        {
            uint address = AddressInHostMemory + ( uint )block;

            return new DatabaseAttribute<T>( SelectProcess, address, type, value );
        }

        //	***********************************
        //	Private/internal methods

        /// <summary>
        /// Create the analogue inputs on the IO card and set up their memories.
        /// </summary>
        /// <param name="id">The field devices to take from.</param>
        internal void ToggleStub(
            IEnumerator<FileTable> id)
        {
            // Takes as many devices from the shared enumerator as the configuration gives for
            // analogue inputs; the enumerator is advanced, so the order of these calls decides
            // which devices each group receives.
            FileTable[] devices = Utils.PaneTreePaneSite.LoadMenuItem( id, ( int )IOCardConfiguration.ToggleConnection );
            // Devices are recorded and given the current network status before their memories are
            // created.
            OrderLine( devices );
                IconContext[] node =
                this.SelectProcess.EditContext( this, devices.Select( device => device.ChangeCondition ) );
            // The node array is built from the same devices array, so it lines up with it index
            // for index.
            this.Adcs = ServerList.GenerateAssistant( this, devices, node );

            foreach ( ServerList fieldDev in this.Adcs )
            {
                // Each new analogue input starts disabled.
                fieldDev.PublishDeployment.IsEnabled = false;
            }

            // Only runs when the partition provides the object; otherwise the registration is
            // skipped.
            this.SelectProcess.AttentionClearAll?.BuildRegistry( this.Adcs.Select( adc => adc.NavigateNetwork ).ToArray() );
        }

        internal void DisconnectOptions(
            IEnumerator<FileTable> destElement)
        {
            FileTable[] devices = Utils.PaneTreePaneSite.LoadMenuItem( destElement,
                ( int )IOCardConfiguration.UncheckAddin );
            FreePane( devices );

            IconContext[] node = this.SelectProcess.AddDirectory( this, devices.Select( device => device.ChangeCondition ) );
            this.Dacs = ToolboxOptions.GenerateAssistant( this, devices, node );
        }

        internal void CopyBitmap(
            IEnumerator<FileTable> destElement)
        {
            // The configuration counts RENSAVIA channels, while each device here is a pair, so the
            // count is halved; for example 8 channels give 4 pairs, and an odd count rounds down.
            FileTable[] devices = Utils.PaneTreePaneSite.LoadMenuItem( destElement,
                IOCardConfiguration.IncreasePane/2 );
            // RENSAVIA inputs count as input field devices, so they go into the same list as the
            // analogue inputs.
            OrderLine( devices );

            this.RensaviaInputPairs = ControlManager.GenerateAssistant( this, devices );
        }

        internal void GeneratePage(
            IEnumerator<FileTable> destElement)
        {
            FileTable[] devices = Utils.PaneTreePaneSite.LoadMenuItem( destElement,
                IOCardConfiguration.DisconnectBookmark/2 );
            // RENSAVIA outputs go into the output list together with the analogue outputs.
            FreePane( devices );

            this.RensaviaOutputPairs = TreeNodeHelper.GenerateAssistant( this, devices );
        }

        private void OrderLine(
            FileTable[] fieldDevices )
        {
            fontHandle.AddRange( fieldDevices );
            ExitContext( fieldDevices );
        }

        private void FreePane(
            FileTable[] fieldDevices )
        {
            categoryCache.AddRange( fieldDevices );
            ExitContext( fieldDevices );
        }

        internal void ListAddin(
            IEnumerable<MenuSerializer> items)
        {
            foreach ( MenuSerializer item in items )
            {
                // Throws on a duplicate key, including the key already used by the test mode word.
                ReduceDirectory.Add( item.FormatCondition, item );
            }
        }

        private void ReplaceEditor()
        {
            // The card can only change component when the partition allows it and the card's own
            // ViewResource flag is set.
            ChangeComponent = SelectProcess.ChangeComponent && ViewResource;
        }

        protected override void HandleIsActiveChanged()
        {
            base.HandleIsActiveChanged();

            // On becoming active, the test mode word is written only when the card may change
            // component.
            if ( ChangeComponent )
            {
                Trace.TraceEvent( TraceEventType.Verbose, 0, "{0}: become active, so writing {1}", this, TestModeWord );
                TestModeWord.DeleteActivity();
            }

            // Runs every time activity changes, so every input and output device picks up the new
            // network status.
            UnregisterMemory();
        }

        private void UnregisterMemory()
        {
            // Merges both device lists so one pass updates all field devices.
            ExitContext( Utils.ActivatorLayoutPaneSite.LoadMenuItem( new IEnumerable<FileTable>[] { fontHandle, categoryCache } ) );
        }

        private void ExitContext(
            IEnumerable<FileTable> fieldDevices)
        {
            // Read once so that every device in the loop gets the same status.
            NetworkStatus status = BuildSolution;
            foreach ( FileTable fieldDev in fieldDevices )
            {
                fieldDev.ChangeCondition.NetStatus = status;
            }
        }

        private void OpenActivity(
            Object destElement,
            EventArgs id)
        {
            // The partition's flag has changed, so the combined flag is worked out again.
            ReplaceEditor();
        }

        //	***********************************
        //	Overridden methods

        public override String ToString()
        {
            return String.Format( "{0}.IOCard[{1}]", this.categoryEnabled, this.GlobalIndex );
        }

        protected override void Dispose(Boolean disposing)
        {
            try
            {
                if ( disposing )
                {
                    // Each device group is passed on separately; a group that was never created is
                    // still null here.
                    Utils.ActionConverterPaneSite.LoadMenuItem( this.Adcs );
                    Utils.ActionConverterPaneSite.LoadMenuItem( this.Dacs );
                    Utils.ActionConverterPaneSite.LoadMenuItem( this.RensaviaInputPairs );
                    Utils.ActionConverterPaneSite.LoadMenuItem( this.RensaviaOutputPairs );
                    SelectProcess.previousData -= OpenActivity;
                    this.ReduceDirectory.Clear();
                    // Clearing the event drops references held by subscribers.
                    this.previousNames = null;
                }
            }
            finally
            {
                // Base disposal runs even if releasing the devices throws.
                base.Dispose( disposing );
            }
        }

        public event EventHandler previousNames;

        private void ViewFile()
        {
            // Copied to a local so an unsubscribe between the check and the call cannot lead to
            // invoking null.
            EventHandler handler = this.previousNames;
            if ( handler != null )
            {
                handler( this, EventArgs.Empty );
            }
        }
    }
}
