/*
 * Represents one card at a host-memory base address belonging to a QueueDesigner. The constructor
 * reads the card's network flag and firmware version from the owner by GlobalIndex. It also
 * creates the test-mode register at base plus 49, records it in the register map and subscribes to
 * the owner's lastWindow event so that JoinComponent stays current. Four internal methods take
 * vector sets from a shared enumerator, with counts taken from IOCardConfiguration, and file them
 * in the input or the output list. They stamp each set with the current network status and then
 * build the ADC, DAC and RENSAVIA pair objects from those sets. When the card becomes active it
 * rewrites the test-mode register and reapplies the status to every set, and Dispose detaches the
 * card from the owner.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// Represents one I/O card and its channels.
    /// </summary>
    public sealed class FileType
        : DeviceInvoker,
          ToolboxEventArgs
    {
        /// <summary>
        /// The owning QueueDesigner provides the trace source, the network flag, the firmware
        /// version, JoinComponent and AttentionClearAll. The constructor subscribes to its
        /// lastWindow event and Dispose unsubscribes.
        /// </summary>
        private readonly QueueDesigner               captionList;

        private int                                  timerID;

        //    For internal use.
        //    -----------------
        private System.EventHandler                  firmwareVersionChanged;
        /// <summary>
        /// Registers are keyed by AttachProcess. Dictionary.Add throws on a duplicate key, so a
        /// later token with the test-mode register's key would make EditActivator throw.
        /// </summary>
        private readonly Dictionary<uint, SymbolToken> previousFont = new Dictionary<uint, SymbolToken>();

        private ushort                               activeAddress;
        private TextFileStream                       nextUrl;
        private IEnumerable<OutlineAttribute>        messageCount;
        private IEnumerable<PageHelper>           rootTimer;
        private IEnumerable<FunctionToken>          namesLength;
        private IEnumerable<LineConverter>          optionsHandle;
        /// <summary>
        /// timerCache holds input-side sets and activeOptions holds output-side sets. The capacity
        /// of 16 is only an initial size, not a limit.
        /// </summary>
        private readonly List<VectorDictionary>               timerCache
            = new List<VectorDictionary>( 16 );
        private readonly List<VectorDictionary>               activeOptions
            = new List<VectorDictionary>( 16 );
        private RegistryStack                           rootWindow;

        public FileType(QueueDesigner queryID, ushort activeFont, ushort sessionCache, TextFileStream uriHandle)
        {
            captionList       = queryID;
            GlobalIndex       = activeFont;
            AddressInHostMemory        = sessionCache;
            IOCardConfiguration = uriHandle;
            
            // The owner's network flag is read only once here. Later owner events recompute
            // JoinComponent from this stored value.
            ToggleNetwork    = captionList.ExitSymbol( GlobalIndex );

            FirmwareVersion    = captionList.DeleteTemplate( GlobalIndex );

            // The ushort base address is widened to uint before the offset is added. For example,
            // base 0x100 places the register at 0x131.
            TestModeWord = new RegistryStack( queryID, sessionCache + 49u, 0 );

            // This must follow the TestModeWord assignment, because the map key comes from the new
            // register.
            previousFont.Add( TestModeWord.AttachProcess, TestModeWord );

            // Each change on the owning QueueDesigner recomputes JoinComponent through
            // ToggleTeltanex.
            captionList.lastWindow += ToggleTeltanex;

            // Computes JoinComponent immediately, because the subscribed handler only covers
            // changes made after this point.
            RegisterStore();
        }

        public override SeverityTraceSource Trace
        {
            get
            {
                return captionList == null
                           ? null
                           : captionList.Trace;
            }
        }

        public QueueDesigner RemoveWindow
        {
            get
            {
                return captionList;
            }
        }
        public ushort AddressInHostMemory
        {
            get
            {
                return activeAddress;
            }

            private set
            {
                activeAddress = value;
            }
        }

        public TextFileStream IOCardConfiguration
        {
            get
            {
                return nextUrl;
            }
            set
            {
                nextUrl = value;
            }
        }

        /// <summary>
        /// Gets or sets the firmware version of this card.
        /// </summary>
        public int FirmwareVersion
        {
            get
            {
                return timerID;
            }
            set
            {
                // Assigning the current value raises nothing. During construction the event can
                // fire, but no subscriber can exist yet.
                if ( timerID == value )
                    return;

                timerID = value;

                IncreaseConnection();
            }
        }
        /// <summary>
        /// Returns the vector sets of the ADCs and RENSAVIA input pairs.
        /// </summary>
         public IEnumerable<VectorDictionary> QuoteDirectory
        {
            get
            {
                return timerCache;
            }
        }

        /// <summary>
        /// Returns the vector sets of the DACs and RENSAVIA output pairs.
        /// </summary>
         public IEnumerable<VectorDictionary> ExtractDeployment
        {
            get
            {
                return activeOptions;
            }
        }

        /// <summary>
        /// Returns a collection of the ADCs.
        /// </summary>
        public IEnumerable<OutlineAttribute> Adcs
        {
            get
            {
                return messageCount;
            }
            private set
            {
                messageCount = value;
            }
        }
        /// <summary>
        /// Returns a collection of the DACs.
        /// </summary>
        internal IEnumerable<PageHelper> Dacs
        {
            get
            {
                return rootTimer;
            }
            private set
            {
                rootTimer = value;
            }
        }
        /// <summary>
        /// Returns a collection of RENSAVIA input pairs.
        /// </summary>
        internal IEnumerable<FunctionToken> RensaviaInputPairs
        {
            get
            {
                return namesLength;
            }
            private set
            {
                namesLength = value;
            }
        }
        /// <summary>
        /// Gets a collection of RENSAVIA output pairs.
        /// </summary>
        internal IEnumerable<LineConverter> RensaviaOutputPairs
        {
            get
            {
                return optionsHandle;
            }
            private set
            {
                optionsHandle = value;
            }
        }
        /// <summary>
        /// Gets a mapping of all the registers of this card.
        /// </summary>
        public Dictionary<uint, SymbolToken> DeployEditor
        {
            get
            {
                return previousFont;
            }
        }

        /// <summary>
        /// The test mode register of this card.
        /// </summary>
        public RegistryStack TestModeWord
        {
            get
            {
                return rootWindow;
            }
            private set
            {

                rootWindow = value;
            }
        }

        //    For internal use.
        //    =================

        internal BuilderLoader HideClient(string queryID, BitmapHelper activeFont, bool sessionCache = false, bool uriHandle = false)
        {
            // The absolute address is the base plus the BitmapHelper value converted to uint. For
            // example, base 0x200 and offset 0x10 give 0x210.
            uint   num = AddressInHostMemory + (uint)activeFont;

            return new PaneQueue( RemoveWindow, num, queryID, sessionCache, uriHandle );
        }

         internal BuilderLoader ShowCondition<T>(string name, BitmapHelper activeFont, T sessionCache) where T : struct
        {
             uint num = AddressInHostMemory + (uint)activeFont;

             return new DeviceDictionary<T>( RemoveWindow, num, name, sessionCache );
        }

        internal void UpdateSelection(System.Collections.Generic.IEnumerator<VectorDictionary> queryID)
        {
            // The sets are recorded and given the network status before the channel objects are
            // built from them.
            VectorDictionary[] sets = queryID.DeployCommand( IOCardConfiguration.SelectIcon );

            ShowAddin( sets );

            // The owner produces one resolver from each set's EditPartition, in the same order as
            // sets.
            NodeResolver[] resolvers
                = RemoveWindow
                     .GenerateDirectory( this, sets.Select( FreeTextFile ) );

            Adcs = OutlineAttribute.FormatProject( this, sets, resolvers );

            // Every new ADC starts with its ConnectReference disabled.
            foreach ( OutlineAttribute adc in Adcs )
                adc.ConnectReference.IsEnabled = false;
            // If the owner has no AttentionClearAll option, the ADC sites are simply not
            // registered. ToArray evaluates the selection once so the option receives a fixed
            // array.
            RemoveWindow.AttentionClearAll
                        ?.ClearDatabase( Adcs.Select( UnregisterContext )
                                         .ToArray() );
        }

        internal void CheckDevice(System.Collections.Generic.IEnumerator<VectorDictionary> queryID)
        {
            VectorDictionary[] sets = queryID.DeployCommand( IOCardConfiguration.ShowDatabase );

            ReduceAddin( sets );

            NodeResolver[] resolvers
                = RemoveWindow
                     .ListAction( this, sets.Select( BuildContext ) );

            // The DACs are built from the output-side sets and from resolvers obtained through the
            // owner's ListAction.
            Dacs = PageHelper.FormatProject( this, sets, resolvers );
        }

        internal void AttachServer(System.Collections.Generic.IEnumerator<VectorDictionary> queryID)
        {
            // Each RENSAVIA pair takes one vector set for every two channels, so the configured count
            // is halved, e.g. 8 gives 4 sets.
            VectorDictionary[] sets = queryID.DeployCommand( IOCardConfiguration.ToggleDevice / 2 );

            ShowAddin( sets );

            RensaviaInputPairs = FunctionToken.FormatProject( this, sets );
        }

        internal void ConnectControl(System.Collections.Generic.IEnumerator<VectorDictionary> queryID)
        {
            // Integer division drops a remainder. For example, 7 configured channels request 3
            // sets.
            VectorDictionary[] sets = queryID.DeployCommand( IOCardConfiguration.QuoteDeployment / 2 );

            ReduceAddin( sets );

            RensaviaOutputPairs = LineConverter.FormatProject( this, sets );
        }

        private void ShowAddin(VectorDictionary[] queryID)
        {
            timerCache.AddRange( queryID );

            DisableEditor( queryID );
        }

        private void ReduceAddin(VectorDictionary[] queryID)
        {
            activeOptions.AddRange( queryID );

            DisableEditor( queryID );
        }

        internal void EditActivator(System.Collections.Generic.IEnumerable<SymbolToken> queryID)
        {
            foreach ( var token in queryID )
            {
                // Each token is keyed by its AttachProcess value, and any duplicate key throws
                // ArgumentException.
                DeployEditor.Add( token.AttachProcess, token );
            }
        }

        private void RegisterStore()
        {
            // The card counts as joined only while both the owner's JoinComponent and this card's
            // stored network flag are true.
            JoinComponent = RemoveWindow.JoinComponent &&     ToggleNetwork;
        }

        protected override void HandleIsActiveChanged()
        {
            base.HandleIsActiveChanged();

            // The test-mode register is rewritten only when joined. CopyStream below runs either
            // way, so the status is refreshed on every activity change.
            if ( JoinComponent )
            {
                Trace.TraceEvent( TraceEventType.Verbose,  0,
                                  "{0}: become active, so writing {1}", this,
                                  TestModeWord );
                TestModeWord.CleanTemplate();
            }

            CopyStream();
        }

        private void CopyStream()
        {
            // Covers both the input and the output lists in one pass.
            DisableEditor
                ( Utils.AssemblyContextAspectToken.DeployCommand<VectorDictionary>( timerCache, activeOptions ) );
        }

        /// <summary>
        /// Applies the current network status to the entities of <paramref name="queryID"/>.
        /// </summary>
        private void DisableEditor(System.Collections.Generic.IEnumerable<VectorDictionary> queryID)
        {
            // QuoteDrive is read once, so every set in this call receives the same status even if
            // it changes meanwhile.
            var status = QuoteDrive;

            foreach ( var set in queryID )
                set.EditPartition.NetStatus = status;
        }

        private void ToggleTeltanex(object queryID, System.EventArgs activeFont)
        {
            RegisterStore();
        }

        /// <summary>
        /// For debugging purposes only.
        /// </summary>
        public override string ToString()
        {
            // Produces text such as "owner.IOCard[3]", using the owner's ToString and GlobalIndex.
            return string.Format( "{0}.IOCard[{1}]", captionList, GlobalIndex );
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // On the finalizer path the managed cleanup is skipped, but the finally block
                // still calls base.Dispose.
                if ( !disposing )
                    return;

                Utils.NetworkAttributeAspectToken.DeployCommand(Adcs);
                Utils.NetworkAttributeAspectToken.DeployCommand( Dacs );
                Utils.NetworkAttributeAspectToken.DeployCommand(RensaviaInputPairs);
                Utils.NetworkAttributeAspectToken.DeployCommand(RensaviaOutputPairs);

                DeployEditor.Clear();

                // Drops every firmware-version subscriber at once.
                firmwareVersionChanged = null;

                // Without this the owner's lastWindow event would keep calling RegisterStore on
                // this disposed card.
                captionList.lastWindow -= ToggleTeltanex;
            }
            finally
            {
                base.Dispose( disposing );
            }
        }

        //   This event is raised whenever the firmware version
        //   changes.
        public event System.EventHandler   previousLine
        {
            add
            {
                System.EventHandler        origHandler, finalHandler;
                do
                {
                    // The handler list is updated without a lock. If another thread changes the
                    // field between this read and the CompareExchange, the loop retries with the
                    // fresh value.
                    origHandler  = this.firmwareVersionChanged;
                    finalHandler = (System.EventHandler)System.Delegate.Combine( origHandler, value );
                }
                while ( !ReferenceEquals( System.Threading.Interlocked.CompareExchange( ref this.firmwareVersionChanged, finalHandler, origHandler )
                                       , origHandler ) );
            }
            remove
            {
                System.EventHandler        origHandler, finalHandler;
                do
                {
                    // Removal uses the same retry loop as add, so concurrent add and remove calls
                    // do not lose each other's changes.
                    origHandler  = this.firmwareVersionChanged;
                    finalHandler = (System.EventHandler)System.Delegate.Remove( origHandler, value );
                }
                while ( !ReferenceEquals( System.Threading.Interlocked.CompareExchange( ref this.firmwareVersionChanged, finalHandler, origHandler )
                                       , origHandler ) );
            }
        }

        private void IncreaseConnection()
        {
            System.EventHandler        handler;
            // Copying the field to a local first means a concurrent removal between the null check
            // and the call cannot cause a null invocation.
            if ( null != ( handler = this.firmwareVersionChanged ) )
                handler( this, System.EventArgs.Empty );
        }

        //    Lambda helpers
        //    ==============

        private static Io FreeTextFile( VectorDictionary queryID )
        {
            // Selects the Io partition of a set, for handing it to the owner's GenerateDirectory.
            return queryID.EditPartition;
        }

        private static OptionsSite<bool> UnregisterContext(OutlineAttribute queryID)
        {
            // Selects the option site that UpdateSelection registers with AttentionClearAll.
            return queryID.FormatForm;
        }

        private static Io BuildContext( VectorDictionary queryID )
        {
            // Selects the Io partition of a set, for handing it to the owner's ListAction.
            return queryID.EditPartition;
        }
    }

}
