/*
 * Tracks DSP redundancy state for the AudioServer: which DSP rank is active, this server's own
 * Main/Backup rank, and whether it may connect to its DSP. It exposes these as assigner functions,
 * switches and console commands. The constructor builds one ConfigDictionary per rank, and each
 * one subscribes to AudioEngine and GlobalDspStateMonitor events to drive per-rank LEDs and
 * IP-address functions. Those handlers call back into NavigateAddin and DeleteTemplate, which
 * refresh the changeover function and the active-DSP IP list. Parts that depend on Options flags
 * stay null when the flag is off, and the code checks for null before using them.
 */
namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioServer.CentreSectionLib;
    using PRIRORA.AudioServer.CentreSectionLib.DspRedundancy;
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Adaptors;
    using PRIRORA.CmdInterp;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;
    using PRIRORA.NetworkTypes.Redundancy;
    using PRIRORA.StatusBarLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Central holder of redundancy state. AudioEngine queries it through
    /// IGrantsDspConnectionPermission when backup AudioServers are supported.
    /// </summary>
    internal class ProcessSite : IGrantsDspConnectionPermission
    {
        /// <summary>
        /// Shared trace source used by this class and by the nested ConfigDictionary for all
        /// redundancy log messages.
        /// </summary>
        private static readonly SeverityTraceSource managerList =
            new SeverityTraceSource( "DspRedundancyController", SourceLevels.Information );

        /// <summary>
        /// The "ActiveDsp" enum function. Its current value is the active DSP rank that CloneStore
        /// returns and that every refresh method reads.
        /// </summary>
        private readonly OutlineLayout categoryInstance;

        /// <summary>
        /// The "AudioServerRedundancyRank" function. It is created only when backup AudioServers
        /// are supported and stays null otherwise.
        /// </summary>
        private readonly MethodStack pathHeader;

        /// <summary>
        /// The "DspConnectionPermitted" bool function. It is created only when backup AudioServers
        /// are supported; when it is null, DspConnectionPermitted reports true.
        /// </summary>
        private readonly DspConnectionPermittedFunction managerMap;

        /// <summary>
        /// The "ToggleActiveDsp" changeover function. It is created only when redundant DSPs are
        /// supported; when it is null, CloneReference does nothing.
        /// </summary>
        private readonly DspChangeoverAssignerFunction idMap;

        /// <summary>
        /// Read-only string list holding the active DSP's IP address or addresses. DetachActivator
        /// writes it.
        /// </summary>
        private readonly ReadonlyStringListAssignerFunction rootOptions;

        /// <summary>
        /// One ConfigDictionary per rank, keyed by rank. CloneReference looks entries up here, and
        /// a missing rank is logged rather than thrown.
        /// </summary>
        private readonly Dictionary<RedundancyRank, ConfigDictionary> captionEnabled =
            new Dictionary<RedundancyRank, ConfigDictionary>();

        /// <summary>
        /// Backing field for AudioServerRedundancyRank. Only the property setter writes it, from
        /// the constructor and ExtractCommand.
        /// </summary>
        private RedundancyRank syncObjectID;

        /// <summary>
        /// Backing delegate for DspConnectionPermittedChanged. It is null while nothing is
        /// subscribed.
        /// </summary>
        private Action activeId;

        public event EventHandler nextNames;

        public ProcessSite()
        {
            // AudioEngine redundancy status.
            this.categoryInstance = new OutlineLayout( "ActiveDsp", AssignerRegularity.PerRackObject, 0, 0, this );

            // ConfigDictionary constructors run here, before rootOptions and idMap are assigned.
            // The callbacks they fire during construction therefore reach the null guards in
            // DeleteTemplate and CloneReference and skip those updates.
            foreach ( RedundancyRank redundancyRank in OutlineLayout.containerDisposed )
            {
                string rankName = redundancyRank.ToString();
                this.captionEnabled.Add( redundancyRank, new ConfigDictionary( this, redundancyRank ) );
                // Each rank gets a switch that selects that rank as the ActiveDsp value. The
                // object is registered by construction and is not kept.
                new EnumToSwitch<RedundancyRank>(
                    this.categoryInstance.GenericAssignerFunction.Id,
                    rankName + "DspActive",
                    new[] { "Actv", rankName + " DSP Active" },
                    redundancyRank,
                    AssignerFunctionLocation.Here,
                    null,
                    null,
                    true );
            }

            this.rootOptions = new ReadonlyStringListAssignerFunction(
                "ActiveDspIpAddresses",
                AssignerRegularity.PerRackObject,
                0,
                0,
                null,
                new[] { "DSP IP Addrs" } );

            // Must run after rootOptions is created, because it writes to rootOptions. This gives
            // the IP list its first value for the current active rank.
            this.DetachActivator();

            // AudioServerRedundancyRank
            this.AudioServerRedundancyRank = RedundancyRank.Main;

            // The rank function and its switches exist only with backup AudioServer support.
            // Without it, the server stays Main.
            if ( Options.Options.SupportsBackupAudioServer )
            {
                this.pathHeader = new MethodStack(
                    "AudioServerRedundancyRank",
                    AssignerRegularity.PerRackObject,
                    0,
                    0,
                    this );

                // The rank function's storage is expected to be a ConsoleStorageGenericStorage so
                // it can be loaded here. Any other storage type triggers an assert instead of a
                // load.
                var consoleStorage = this.pathHeader.GenericStorage as ConsoleStorageGenericStorage;
                if ( consoleStorage != null )
                {
                    consoleStorage.ForceLoad();
                }
                else
                {
                    PriroraAssert.Assert( false,
                        "DspRedundancyController: failed to find and load AudioServerRedundancyRank's ConsoleStorage." );
                }

                foreach ( RedundancyRank redundancyRank in MethodStack.containerDisposed )
                {
                    string rankName = redundancyRank.ToString();
                    new EnumToSwitch<RedundancyRank>(
                        this.pathHeader.GenericAssignerFunction.Id,
                        "AudioServerRedundancyRank" + rankName,
                        new[] { "Rank", rankName + " Surface" },
                        redundancyRank,
                        AssignerFunctionLocation.Here,
                        null,
                        null,
                        true );
                }
            }

            if ( Options.Options.SupportsBackupAudioServer )
            {
                // The initial permitted value is true only if this server's rank is Main at this
                // point in construction.
                this.managerMap = new DspConnectionPermittedFunction(
                    "DspConnectionPermitted",
                    AssignerRegularity.PerRackObject,
                    0,
                    0,
                    this,
                    this.AudioServerRedundancyRank == RedundancyRank.Main );
                // Refreshes hardware for the permitted function straight after creation.
                this.managerMap.RefreshHardware();

                // Creates the Take and Release switches that turn the permitted function on and
                // off, lit green and red.
                var onOff = new OnOffSwitches(
                    this.managerMap.GenericAssignerFunction.Id,
                    "SwitchOn.DspConnectionPermitted",
                    "SwitchOff.DspConnectionPermitted",
                    new[] { "Take", "Take Active Control" },
                    new[] { "Rel", "Release Active Control" },
                    LedColourType.Green,
                    LedColourType.Red );
                // Both the Take and the Release switch get press-and-hold variants, keyed by their
                // own function names.
                new PressHoldSwitch(
                    onOff.OnSwitchFunction.Id,
                    "PressHold." + onOff.OnSwitchFunction.Id.Name,
                    false,
                    false,
                    null,
                    null );
                new PressHoldSwitch(
                    onOff.OffSwitchFunction.Id,
                    "PressHold." + onOff.OffSwitchFunction.Id.Name,
                    false,
                    false,
                    null,
                    null );

                // register with AudioEngine
                AudioEngine.Instance.RegisterDspConnectionPermissionGranter( this );
            }

            if ( Options.Options.SupportsRedundantDsp )
            {
                // An assigner function to allow the user to toggle between Main and Backup DSPs.
                this.idMap = new DspChangeoverAssignerFunction( "ToggleActiveDsp", AssignerRegularity.PerRackObject, 0, 0, this.categoryInstance );
                // Runs once idMap exists, so the changeover function gets its first enabled state
                // and colour. The earlier calls made during ConfigDictionary construction returned
                // early because idMap was still null.
                this.CloneReference();

                new PressHoldSwitch( this.idMap.Id, "PressHold.ToggleActiveDsp", false, false, DspChangeoverAssignerFunction.Legends, null );
            }

            // Runs last, because the SETRank and SETConnectionpermitted commands are registered
            // only if pathHeader and managerMap were created above.
            this.GeneratePath();
        }

        /// <summary>
        /// The active DSP rank as currently held by the ActiveDsp function, not as reported by
        /// AudioEngine.
        /// </summary>
        public RedundancyRank CloneStore
        {
            get
            {
                return this.categoryInstance.CurrentEnumValue.EnumValue;
            }
        }

        #region Toolbox

        /// <summary>
        /// Raises nextNames. The handler is copied to a local first, so an unsubscribe between the
        /// null check and the call cannot leave a null delegate to invoke.
        /// </summary>
        private void PrintXmlFile()
        {
            var tmp = this.nextNames;

            if (tmp != null)
            {
                tmp(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This server's own redundancy rank. It defaults to Main and changes only through
        /// ExtractCommand.
        /// </summary>
        public RedundancyRank AudioServerRedundancyRank
        {
            get
            {
                return this.syncObjectID;
            }
            private set
            {
                this.syncObjectID = value;
            }
        }
        #endregion Toolbox

        #region IGrantsDspConnectionPermission Members

        /// <summary>
        /// When backups are not supported, managerMap is null and connection is always reported as
        /// permitted.
        /// </summary>
        public bool DspConnectionPermitted
        {
            get
            {
                // If not configured for backups, say it's permitted.
                if ( this.managerMap == null )
                {
                    return true;
                }

                return this.managerMap.CurrentBoolValue.BoolValue;
            }
        }

        // connections permitted state changed
        public event Action DspConnectionPermittedChanged
        {
            add
            {
                Action tmp = this.activeId;
                Action prev;
                do
                {
                    prev = tmp;
                    Action next = (Action)Delegate.Combine( prev, value );
                    tmp = System.Threading.Interlocked.CompareExchange( ref this.activeId, next, prev );
                }
                while ( tmp != prev );
            }
            remove
            {
                Action tmp = this.activeId;
                Action prev;
                do
                {
                    prev = tmp;
                    Action next = (Action)Delegate.Remove( prev, value );
                    tmp = System.Threading.Interlocked.CompareExchange( ref this.activeId, next, prev );
                }
                while ( tmp != prev );
            }
        }
        #endregion IGrantsDspConnectionPermission Members

        #region Assigner Functions

        /// <summary>
        /// Applies the requested active DSP. It asks AudioEngine to switch to the rank held by the
        /// ActiveDsp function; on failure, it writes AudioEngine's actual rank back into the
        /// function if the two differ. It then refreshes the changeover function and the IP list
        /// and raises nextNames. For example, if Backup is requested, the switch fails, and
        /// AudioEngine still reports Main, the function is reset to Main.
        /// </summary>
        public void DetachAssembly()
        {
            RedundancyRank request = this.categoryInstance.CurrentEnumValue.EnumValue;
            managerList.TraceEvent( TraceEventType.Information, 0, "DspRedundancyController.SetActiveDsp called. Requested Active DSP = {0}.", request );
            var resolved = AudioEngine.Instance.SetActiveDsp( request );
            if ( resolved == false )
            {
                managerList.TraceEvent( TraceEventType.Error, 0, "Failed to switch Active DSP to {0}.", request );

                // Revert value to match result from AudioEngine.
                var result = AudioEngine.Instance.ActiveDspRank;
                // The revert is skipped when AudioEngine already reports the requested rank, even
                // though the call returned false.
                if ( request != result )
                {
                    this.categoryInstance.SetValue(
                        EnumValueEventArgs<RedundancyRank>.GetEnumValueEventArgs( AudioEngine.Instance.ActiveDspRank ),
                        true );
                }
            }

            // These refreshes run whether the switch succeeded or not, because CloneStore may have
            // changed either way.
            this.CloneReference();
            this.DetachActivator();

            this.PrintXmlFile();
        }

        /// <summary>
        /// Copies the rank function's current value into AudioServerRedundancyRank. Without the
        /// rank function, it only logs an error.
        /// </summary>
        public void ExtractCommand()
        {
            if ( this.pathHeader == null )
            {
                managerList.TraceEvent( TraceEventType.Error, 0, "SetAudioServerRedundancyRank called but there's no RedundancyRank Function." );
                return;
            }

            this.AudioServerRedundancyRank = this.pathHeader.CurrentEnumValue.EnumValue;
            managerList.TraceEvent( TraceEventType.Information, 0, "Set AudioServer RedundancyRank to {0}.", this.AudioServerRedundancyRank );
        }

        /// <summary>
        /// Logs the current permitted state and raises DspConnectionPermittedChanged. With no
        /// subscribers, the null-conditional call does nothing.
        /// </summary>
        public void AttachToolbox()
        {
            managerList.TraceEvent(
                TraceEventType.Information,
                0,
                "Setting AudioEngine connection permitted state to {0}.",
                this.DspConnectionPermitted );

            this.activeId?.Invoke();
        }
        #endregion "Assigner Functions"

        /// <summary>
        /// Handler for a state change on one rank. Changes on the active rank are ignored, because
        /// CloneReference shows the state of the rank that GetOtherRank returns for the active one.
        /// </summary>
        public void NavigateAddin( RedundancyRank nameToken )
        {
            if ( nameToken == this.CloneStore )
            {
                return;
            }

            this.CloneReference();
        }

        /// <summary>
        /// Handler for an IP-address change on one rank. The IP list is rebuilt only when that rank
        /// is the active one and rootOptions already exists, which is not yet the case during
        /// construction.
        /// </summary>
        public void DeleteTemplate( RedundancyRank nameToken )
        {
            if ( this.rootOptions != null && nameToken == this.CloneStore )
            {
                this.DetachActivator();
            }

            this.NavigateAddin( nameToken );
        }

        /// <summary>
        /// Sets the changeover function from the ConfigDictionary for GetOtherRank of the active
        /// rank. The function is enabled when that rank has any IP address. Its colour is Red if
        /// the rank is not connected, Orange if it is connected with errors, and Green if it is
        /// connected without errors.
        /// </summary>
        private void CloneReference()
        {
            if ( this.idMap == null )
            {
                return;
            }

            RedundancyRank active = DspChangeoverAssignerFunction.GetOtherRank( this.CloneStore );

            ConfigDictionary info;
            // A rank missing from captionEnabled is logged and leaves the changeover function
            // unchanged.
            if ( !this.captionEnabled.TryGetValue( active, out info ) )
            {
                managerList.TraceEvent( TraceEventType.Error, 0, "Failed to find per-DSP functions for {0}.", active );
                return;
            }

            bool jump = info.UpdateStub;
            this.idMap.SetEnabled( jump );
            bool referenceId = info.ReplacePage;
            bool encode = info.InsertEmulator;
            LedColourType frameHeight = referenceId ? ( encode ? LedColourType.Orange : LedColourType.Green ) : LedColourType.Red;
            this.idMap.SetBaseColour( frameHeight, true );
        }

        /// <summary>
        /// Publishes the active DSP's IP address or addresses to rootOptions.
        /// </summary>
        private void DetachActivator()
        {
            string ipAddr, extraIpAddr;
            AudioEngine.Instance.GetIpAddrStrings( this.CloneStore, out ipAddr, out extraIpAddr );

            // With no primary address, the function keeps its previous value and only an error is
            // logged.
            if ( ipAddr == null )
            {
                managerList.TraceEvent( TraceEventType.Error, 0, "UpdateActiveDspIpAddrFunction failed to find Primary IP address for {0}.", this.CloneStore );
                return;
            }

            // With redundant DSP networks, the list has two entries, primary then extra; the extra
            // entry may be null. Otherwise, only the primary address is sent.
            var stringArgList =
                Options.Options.SupportsRedundantNetworksForDsp
                    ? new List<string> { ipAddr, extraIpAddr }
                    : new List<string> { ipAddr };

            this.rootOptions.SendValue( stringArgList );
        }
        
        /// <summary>
        /// Reports that a rank's connection was closed because of a new connection elsewhere, then
        /// releases active control if it is held.
        /// </summary>
        private void SaveNode(RedundancyRank nameToken, string reasonCount, string syncObjectLength, string activeKeywords)
        {
            // The optional parts are added only when present. If both the DSP address and the
            // AudioServer address are null, the message ends with "OCP." and nothing after it.
            StatusBar.SendMessage(
                new WarningMsgEventArgs(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        "Connection to {0} OCP closed remotely due to new Connection to OCP{1}{2}.",
                        nameToken,
                        syncObjectLength != null ? " " + syncObjectLength : string.Empty,
                        activeKeywords != null ? " from " + activeKeywords : string.Empty ),
                    MsgAssignerArgs.StatusMessageDuration.Long ) );

            managerList.TraceEvent(
                TraceEventType.Warning,
                0,
                "Connection to {0} DSP closed remotely due to new Connection ({1}) to DSP {2} from AS {3}",
                nameToken,
                reasonCount,
                syncObjectLength ?? "unknown",
                activeKeywords ?? "unknown" );

            // Optionally release active control
            if ( Options.Options.SupportsBackupAudioServer )
            {
                // If we're not configured for backups, there's no reason to have this function.
                if ( this.managerMap != null )
                {
                    // Permission is set false only when it is currently true, so an already
                    // released state triggers neither a second set nor a status message.
                    if ( this.managerMap.CurrentBoolValue.BoolValue )
                    {
                        managerList.TraceEvent( TraceEventType.Information, 0, "Setting Connection Permitted false in response to Connection being replaced." );
                        this.managerMap.SetValue( BoolValueEventArgs.False, false );

                        StatusBar.SendMessage(
                            new WarningMsgEventArgs( "Released Active OCP Control due to Connection being replaced by another system" ) );
                    }
                    else
                    {
                        managerList.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "Connection Permitted already false, so not setting it in response to Connection being replaced." );
                    }
                }
            }
        }

        #region Console Commands

        /// <summary>
        /// Registers the REDundancy console command level under the shared interpreter. STatus and
        /// SETactive are always added; the other two are added only when their functions exist.
        /// </summary>
        private void GeneratePath()
        {
            var mand = new CmdLevel( "REDundancy", "System redundancy status" );
            Singleton<Interp>.Instance.AddCmd( mand );
            mand.AddCmd(
                new Cmd( "STatus", "Show the current DSP redundancy status as seen by AudioServer", this.AttachOutline ) );
            mand.AddCmd(
                new Cmd(
                    "SETactive",
                    "Set which DSP engine is active",
                    this.FormatToolbox,
                    new MandatoryArgument(
                        "activeDsp",
                        "<Main/Backup> Which DSP computer should be active" ) ) );

            if ( this.pathHeader != null )
            {
                mand.AddCmd( new Cmd(
                    "SETRank",
                    "Set whether this AudioServer is configured as a Main or a Backup system",
                    this.FormatFile,
                    new MandatoryArgument(
                        "rank",
                        "<Main/Backup> Whether this AudioServer should be set as Main or Backup" ) ) );
            }

            if ( this.managerMap != null )
            {
                mand.AddCmd( new Cmd(
                    "SETConnectionpermitted",
                    "Set whether or not this AudioServer should attempt to connect to its DSP",
                    this.TestResource,
                    new MandatoryArgument(
                        "permitted",
                        "<true/false> Whether or not this AudioServer should attempt to connect to its DSP" ) ) );
            }
        }

        /// <summary>
        /// Prints the server rank, the active DSP taken from the ActiveDsp function, and the
        /// permitted state.
        /// </summary>
        private void AttachOutline()
        {
            Console.WriteLine( "Currently configured as {0} AudioServer", this.AudioServerRedundancyRank );
            Console.WriteLine( "{0} DSP is currently Active", this.categoryInstance.CurrentEnumValue.EnumValue );
            Console.WriteLine( "DSP Connection currently {0}", this.DspConnectionPermitted ? "Permitted" : "Not Permitted" );
        }

        /// <summary>
        /// Sets the ActiveDsp function from the "activeDsp" argument. An argument that does not
        /// parse as a rank prints an error and changes nothing.
        /// </summary>
        private void FormatToolbox( UserArgumentValues nameToken )
        {
            if ( nameToken.GetEnumValueForArgument( "activeDsp", out RedundancyRank settingValue ) )
            {
                this.categoryInstance.SetValue( EnumValueEventArgs<RedundancyRank>.GetEnumValueEventArgs( settingValue ), false );
            }
            else
            {
                Console.WriteLine( "Error: Main or Backup must be specified as the Active DSP engine." );
            }
        }

        /// <summary>
        /// Sets the rank function from the "rank" argument. The pathHeader check repeats the
        /// registration condition in GeneratePath.
        /// </summary>
        private void FormatFile( UserArgumentValues nameToken )
        {
            if ( nameToken.GetEnumValueForArgument( "rank", out RedundancyRank rankValue ) )
            {
                if ( this.pathHeader != null )
                {
                    this.pathHeader.SetValue( EnumValueEventArgs<RedundancyRank>.GetEnumValueEventArgs( rankValue ), false );
                }
                else
                {
                    Console.WriteLine( "Error: SetRedundancyRankCmd called but there's no RedundancyRank funciton to set." );
                }
            }
            else
            {
                Console.WriteLine( "Error: Main or Backup must be specified as the system's Redundancy Rank." );
            }
        }

        /// <summary>
        /// managerMap is not null-checked here, because GeneratePath registers this command only
        /// when managerMap exists.
        /// </summary>
        private void TestResource( UserArgumentValues nameToken )
        {
            if ( nameToken.GetBoolValueForArgument( "permitted", out bool permittedValue ) )
            {
                this.managerMap.SetValue( BoolValueEventArgs.GetBoolValueEventArgs( permittedValue ), false );
            }
            else
            {
                Console.WriteLine( "Error: desired Connection permitted state must be specified." );
            }
        }

        #endregion

        #region Internal types: ConfigDictionary

        /// <summary>
        /// Status for one DSP rank. It holds overall connected, configured and has-errors LEDs,
        /// plus per-network connected LEDs, IP functions and error reporters, and keeps them
        /// current through event subscriptions.
        /// </summary>
        private class ConfigDictionary
        {
            /// <summary>
            /// AudioEngine's connection manager for this rank. When it is null, the constructor
            /// stops early and no LEDs or subscriptions are created.
            /// </summary>
            private readonly AudioEngine.AudioEngineConnectionManager nameToken;

            /// <summary>
            /// The owning ProcessSite, called back whenever this rank's state changes.
            /// </summary>
            private readonly ProcessSite reasonCount;

            /// <summary>
            /// The rank this instance describes.
            /// </summary>
            private readonly RedundancyRank syncObjectLength;

            /// <summary>
            /// LED that is on while the rank is connected.
            /// </summary>
            private readonly ReadonlyLedAssignerFunction activeKeywords;

            /// <summary>
            /// Per-network connected LEDs, one for each Connection.SupportedNetworkRanks entry.
            /// </summary>
            private readonly Dictionary<NetworkRank, ReadonlyLedAssignerFunction> codeStore = new Dictionary<NetworkRank, ReadonlyLedAssignerFunction>();

            // Same for DspIpAddress.<NetworkRank>
            private readonly Dictionary<NetworkRank, CommandConverter> clipTransfer = new Dictionary<NetworkRank, CommandConverter>();

            /// <summary>
            /// LED that is on while the rank has any IP address.
            /// </summary>
            private readonly ReadonlyLedAssignerFunction activeNames;

            /// <summary>
            /// LED that is on while the rank's DSP state monitor reports an error.
            /// </summary>
            private readonly ReadonlyLedAssignerFunction colorEnabled;

            /// <summary>
            /// Per-network error reporters, registered with this rank's GlobalDspStateMonitor.
            /// </summary>
            private readonly Dictionary<NetworkRank, ToolboxToken> configInfo = new Dictionary<NetworkRank, ToolboxToken>();

            // DSP PSU Status Monitor.
            private readonly DspPsuStatusMonitor parentData;

            public ConfigDictionary( ProcessSite nameToken, RedundancyRank reasonCount )
            {
                this.reasonCount = nameToken;
                this.syncObjectLength = reasonCount;
                string rankString = reasonCount.ToString();

                this.nameToken = AudioEngine.Instance.GetPerConnectionManager( reasonCount );

                if ( this.nameToken == null )
                {
                    managerList.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Failed to find AudioEngine connection manager for {0}.",
                        reasonCount );
                    return;
                }

                // The overall status
                this.activeKeywords = new ReadonlyLedAssignerFunction(
                    rankString + "DspConnected",
                    AssignerRegularity.PerRackObject,
                    0,
                    0,
                    LedStatus.Off,
                    null,
                    default( LedColourType ) );

                this.activeNames = new ReadonlyLedAssignerFunction(
                    rankString + "DspConfigured",
                    AssignerRegularity.PerRackObject,
                    0,
                    0,
                    LedStatus.Off,
                    null,
                    default( LedColourType ) );

                this.colorEnabled = new ReadonlyLedAssignerFunction(
                    rankString + "DspHasErrors",
                    AssignerRegularity.PerRackObject,
                    0,
                    0,
                    LedStatus.Off,
                    null,
                    default( LedColourType ) );

                // Every supported network rank gets its own LED, error reporter and IP function.
                // ExtractControl and InsertControl index these dictionaries by the same ranks.
                foreach ( NetworkRank rank in Connection.SupportedNetworkRanks )
                {
                    this.codeStore[rank] = new ReadonlyLedAssignerFunction(
                        rankString + "DspConnected." + rank,
                        AssignerRegularity.PerRackObject,
                        0,
                        0,
                        LedStatus.Off,
                        null,
                        default( LedColourType ) );

                    var token = new ToolboxToken( this, rank );
                    this.configInfo[rank] = token;
                    // The token is registered with the monitor for this DSP rank, so its
                    // per-network error state feeds that rank's monitor.
                    Singleton<GlobalDspStateMonitor>.Instance.GetMonitorByRank( this.syncObjectLength ).AddDspErrorStateReporter( token );

                    this.clipTransfer[rank] = new CommandConverter(
                        rankString + "DspIpAddress." + rank,
                        AssignerRegularity.PerRackObject,
                        0,
                        0,
                        "1.2.3.4",
                        reasonCount,
                        rank );
                }

                if ( Options.Options.SupportsDspPsuStatusMessages )
                {
                    // DSP PSU Status message monitoring
                    this.parentData = new DspPsuStatusMonitor( reasonCount );
                }

                // Each handler is subscribed and then called once, so the LEDs show the current
                // state immediately instead of waiting for the first event.
                this.nameToken.ConnectedStateChanged += this.ListMemory;
                this.ListMemory( this, EventArgs.Empty );

                AudioEngine.Instance.DspIpAddressChanged += this.InsertControl;
                this.InsertControl( this, EventArgs.Empty );

                this.nameToken.Connection.NetworkConnectionUpChanged += this.ExtractControl;
                // ExtractControl listens to both link changes and IP changes, because its
                // per-network LEDs depend on both.
                AudioEngine.Instance.DspIpAddressChanged += this.ExtractControl;
                this.ExtractControl( this, EventArgs.Empty );

                Singleton<GlobalDspStateMonitor>.Instance.GetMonitorByRank( this.syncObjectLength ).HasErrorStateChanged += this.FormatStream;
                this.FormatStream( this, EventArgs.Empty );

                // Only subscribed, not called, since it reacts to a disconnect event and has no
                // initial state to show.
                this.nameToken.DisconnectingForNewConnection += this.ExitPackage;
            }

            /// <summary>
            /// True only when a connection manager exists and reports connected.
            /// </summary>
            public bool ReplacePage
            {
                get
                {
                    return this.nameToken != null && this.nameToken.Connected;
                }
            }

            /// <summary>
            /// True when either the primary or the extra IP string for this rank is non-empty.
            /// </summary>
            public bool UpdateStub
            {
                get
                {
                    string ipAddr, extraIpAddr;
                    AudioEngine.Instance.GetIpAddrStrings( this.syncObjectLength, out ipAddr, out extraIpAddr );
                    return !string.IsNullOrEmpty( ipAddr ) || !string.IsNullOrEmpty( extraIpAddr );
                }
            }

            /// <summary>
            /// The error state of this rank's GlobalDspStateMonitor, read fresh on each access.
            /// </summary>
            public bool InsertEmulator
            {
                get
                {
                    return Singleton<GlobalDspStateMonitor>.Instance.GetMonitorByRank( this.syncObjectLength ).HasErrorState;
                }
            }

            /// <summary>
            /// Reports whether an IP address exists for one network. Primary checks the primary
            /// string; every other network rank checks the extra string.
            /// </summary>
            public bool CopyCondition( NetworkRank nameToken )
            {
                string ipAddr, extraIpAddr;
                AudioEngine.Instance.GetIpAddrStrings( this.syncObjectLength, out ipAddr, out extraIpAddr );
                return
                    nameToken != NetworkRank.Primary ? !string.IsNullOrEmpty( extraIpAddr ) : !string.IsNullOrEmpty( ipAddr );
            }

            /// <summary>
            /// Whether the given network link of this rank's connection is up.
            /// </summary>
            public bool IncreaseProject( NetworkRank nameToken )
            {
                return this.nameToken.Connection.NetworkConnectionUp( nameToken );
            }

            /// <summary>
            /// Connected-state handler. It updates the connected LED, then notifies the parent so
            /// the changeover function can refresh.
            /// </summary>
            private void ListMemory( object nameToken, EventArgs reasonCount )
            {
                this.activeKeywords.SendToDisplays( this.ReplacePage ? LedValueEventArgs.On : LedValueEventArgs.Off );

                // Trigger an update of the parent's functions for this updated LED.
                this.reasonCount.NavigateAddin( this.syncObjectLength );

                // Use the DSP connected state for Dsp PSU error monitoring
                if ( Options.Options.SupportsDspPsuStatusMessages )
                {
                    // parentData exists only under the same option checked here.
                    this.parentData.HandleConnectedStateChanged( this.ReplacePage );
                }
            }

            /// <summary>
            /// Passes the disconnect reason, as its description, and the addresses from the event
            /// to the parent for reporting and release of active control.
            /// </summary>
            private void ExitPackage( object nameToken, AudioEngine.AudioEngineConnectionManager.DisconnectingForNewConnectionEventArgs reasonCount )
            {
                this.reasonCount.SaveNode( this.syncObjectLength, reasonCount.DisconnectReason.ToDescription(), reasonCount.DisconnectTriggerDspIpAddress, reasonCount.NewConnectionAudioServerIpAddress );
            }

            /// <summary>
            /// IP-change handler. It updates the configured LED, lets the parent refresh its IP
            /// list and changeover function, then pushes both IP strings to every per-network IP
            /// function.
            /// </summary>
            private void InsertControl( object nameToken, EventArgs reasonCount )
            {
                this.activeNames.SendToDisplays( this.UpdateStub ? LedValueEventArgs.On : LedValueEventArgs.Off );
                this.reasonCount.DeleteTemplate( this.syncObjectLength );

                string ipAddr, extraIpAddr;
                AudioEngine.Instance.GetIpAddrStrings( this.syncObjectLength, out ipAddr, out extraIpAddr );
                foreach ( NetworkRank rank in Connection.SupportedNetworkRanks )
                {
                    this.clipTransfer[rank].ChangeStore( ipAddr, extraIpAddr );
                }
            }

            /// <summary>
            /// Monitor error-state handler. It updates the has-errors LED and notifies the parent.
            /// </summary>
            private void FormatStream( object nameToken, EventArgs reasonCount )
            {
                this.colorEnabled.SendToDisplays( this.InsertEmulator ? LedValueEventArgs.On : LedValueEventArgs.Off );

                // trigger update of parent's functions.
                this.reasonCount.NavigateAddin( this.syncObjectLength );
            }

            // AudioEngine Connectivity changes or AudioEngine DSP IP changes
            private void ExtractControl( object nameToken, EventArgs reasonCount )
            {
                // For each network, the LED is marked valid only when an IP address exists for it,
                // and lit when its link is up. The error reporter is then told to re-raise its
                // state.
                foreach ( NetworkRank networkRank in Connection.SupportedNetworkRanks )
                {
                    var item = this.codeStore[networkRank];
                    if ( item != null )
                    {
                        // output valid state = { DSP IP Available, !DSP IP Available }
                        item.SetOutputValidity(
                            this.CopyCondition( networkRank ) ? OutputValidity.OutputValid : OutputValidity.OutputInvalid,
                            true );
                        item.SendToDisplays( this.IncreaseProject( networkRank ) ? LedValueEventArgs.On : LedValueEventArgs.Off );
                    }

                    var dspToken = this.configInfo[networkRank];
                    if ( dspToken != null )
                    {
                        dspToken.DeployCommand();
                    }
                }
            }
        }
        #endregion

        #region Internal types: ToolboxToken

        /// <summary>
        /// Error reporter for one network of one DSP rank. It has an error when an IP address is
        /// configured for that network but the link is down.
        /// </summary>
        private sealed class ToolboxToken : IReportDspErrorState
        {
            private readonly ConfigDictionary activeNames;

            private readonly NetworkRank colorEnabled;

            private EventHandler activeKeywords;

            public ToolboxToken( ConfigDictionary nameToken, NetworkRank reasonCount )
            {
                this.colorEnabled = reasonCount;
                this.activeNames = nameToken;
            }

            bool IReportDspErrorState.HasErrorState
            {
                get
                {
                    // For example, with a primary IP set and the primary link down, this is true;
                    // with no primary IP, it is false regardless of the link.
                    return this.activeNames.CopyCondition( this.colorEnabled ) && !this.activeNames.IncreaseProject( ( this.colorEnabled ) );
                }
            }

            /// <summary>
            /// Same lock-free compare-and-swap add/remove pattern as DspConnectionPermittedChanged.
            /// </summary>
            public event EventHandler HasErrorStateChanged
            {
                add
                {
                    EventHandler tmp = this.activeKeywords;
                    EventHandler prev;
                    do
                    {
                        prev = tmp;
                        EventHandler next = (EventHandler)Delegate.Combine( prev, value );
                        tmp = System.Threading.Interlocked.CompareExchange( ref this.activeKeywords, next, prev );
                    }
                    while ( tmp != prev );
                }
                remove
                {
                    EventHandler tmp = this.activeKeywords;
                    EventHandler prev;
                    do
                    {
                        prev = tmp;
                        EventHandler next = (EventHandler)Delegate.Remove( prev, value );
                        tmp = System.Threading.Interlocked.CompareExchange( ref this.activeKeywords, next, prev );
                    }
                    while ( tmp != prev );
                }
            }

            /// <summary>
            /// Raises HasErrorStateChanged. ExtractControl calls it on every link or IP change,
            /// whether or not the error state actually changed.
            /// </summary>
            public void DeployCommand()
            {
                var tmp = this.activeKeywords;

                if ( tmp != null )
                {
                    tmp( this, EventArgs.Empty );
                }
            }
        }
        #endregion
    }
}
