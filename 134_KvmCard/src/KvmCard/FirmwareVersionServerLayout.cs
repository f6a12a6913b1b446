/*
 * Supports a D122 KVM card by describing its I/O layout, moving GPI and GPO states between the
 * card and assigner Controls and Functions, and publishing and updating its firmware version. GPI
 * words from the card go through ActivatorStackServerLayout.DisableWindow to the client inputs
 * Control, which is assigned to the Function that InputsFunction names, and that Function hands
 * them to the GPI disk. GPO collections from the server arrive at the outputs listener and are
 * packed into two words for the card. PartitionOptionsServerLayout reads the required firmware
 * version from the bundled file once, and compares it with the version set for the card.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using Component = PRIRORA.SolraLor.Domains.Component;
using System.IO;
using System.Text;
using System.Globalization;

namespace KvmCard
{
    class MenuItemTableServerLayout : IODevice.ClientResolverServerLayout
    {
        /// <summary>
        /// Equals Int32.MaxValue and is passed as the last argument of the parent Io and of every
        /// Component this layout creates.
        /// </summary>
        public const Int32 activeFontAndsyncObjectCache = 2147483647;

        /// <summary>
        /// Instantiate this object, normally only used by the KVM Card loader.
        /// </summary>
        public MenuItemTableServerLayout()
        {
        }

        /// <summary>
        /// Builds one parent Io numbered 1 on the profile's slot, with components numbered from 1
        /// to the count from GetComponentCount. Either supported style gives 12 components named
        /// "1" to "12". The returned array always has exactly one entry.
        /// </summary>
        public override IODevice.MenuContextServerLayout[] BuildAddin(IoFamilyProfile profile)
        {
            var factory = new ComponentFactory();

            var componentCount = GetComponentCount(profile);

            factory.ParentIo = new Io(profile.Slot, 1, profile.IoStyle, "1",
                Signals.Other, activeFontAndsyncObjectCache);

            // ParentIo must already be set here because CreateComponent reads it for each number;
            // ToArray makes the lazy Select run now, after that assignment.
            var components = Enumerable.Range(1, componentCount)
                .Select(factory.CreateComponent)
                .ToArray();

            return new[] { new IODevice.MenuContextServerLayout(factory.ParentIo, components) };
        }

        /// <summary>
        /// Both supported styles return the same value, ActivatorStackServerLayout.nextPropStore
        /// (12). Any other style throws InvalidOperationException, so BuildAddin fails for it.
        /// </summary>
        private static Int32 GetComponentCount(IoFamilyProfile profile)
        {
            switch (profile.IoStyle)
            {
                case RoutingAssignerArgs.IoStyle.Consumer:
                    return ActivatorStackServerLayout.nextPropStore;
                case RoutingAssignerArgs.IoStyle.Industrial:
                    return ActivatorStackServerLayout.nextPropStore;
                default:
                    throw new InvalidOperationException("Invalid I/O style");
            }
        }

        sealed class ComponentFactory
        {
            #region Properties

            /// <summary>
            /// Gets or sets the Io that the created components belong to.
            /// </summary>
            public Io ParentIo { get; set; }

            #endregion

            /// <summary>
            /// Creates the component with the given number on the parent Io.
            /// </summary>
            /// <param name="number">The component number.</param>
            /// <returns>A Component object.</returns>
            public Component CreateComponent(Int32 number)
            {
                // The number serves both as the component id, cast to UInt16, and as its name,
                // formatted with the invariant culture so that names don't depend on the locale.
                return new Component(ParentIo, (UInt16) number, number.ToString(CultureInfo.InvariantCulture),
                    Signals.Other, activeFontAndsyncObjectCache);
            }
        }
    }

    class BitmapScopeServerLayout
    {
        public const UInt16 nextPropStore = 0x194;
        public const UInt16 syncObjectCache = 0x199;
        public const UInt16 activeManager = 0x19A;
        public const UInt16 wrapperDisposed = 0x19B;
        public const UInt16 firstName = 0x19C;
        public const UInt16 filterInitialized = 0x19D;
        public const UInt16 timerInstance = 0x19E;
        public const UInt16 firstKeywords = 0x19F;
    }

    /// <summary>
    /// Holds the firmware version required by the bundled file and the version set for the card,
    /// and owns two Functions: one publishes both versions and one starts an update.
    /// </summary>
    sealed class PartitionOptionsServerLayout
    {
        #region Fields

        /// <summary>
        /// Resolved against the executable's directory, both by ReadRequiredVersion and as the
        /// default path in UncheckMethod.
        /// </summary>
        const string FirmwareFileName = "KvmCardFirmware\\FirmwareD122.bin";
        /// <summary>
        /// The version number is the text that follows this ASCII marker in the firmware image, up
        /// to the first space.
        /// </summary>
        const string VersionSearchString = "This is the software version ";

        static readonly SeverityTraceSource FirmwareTrace = new SeverityTraceSource("KvmCardFirmwareUpdater", true);
        readonly DeviceLoaderServerLayout versionDataFunction;
        readonly EditorEventArgsServerLayout updateFunction;
        /// <summary>
        /// Read once in the constructor and never refreshed, so a firmware file replaced later
        /// isn't reflected by this instance. A value of 0 means the version couldn't be read.
        /// </summary>
        readonly UInt16 requiredVersion;
        UInt16 currentVersion;

        #endregion

        #region ctor

        /// <summary>
        /// The required version is read before the Functions exist. The update Function gets this
        /// instance so that its Input can call UncheckMethod.
        /// </summary>
        internal PartitionOptionsServerLayout()
        {
            requiredVersion = ReadRequiredVersion();

            versionDataFunction = new DeviceLoaderServerLayout();
            updateFunction = new EditorEventArgsServerLayout(this);
        }

        #endregion

        #region Properties

        public UInt16 DisconnectAspect
        {
            get { return currentVersion; }
            // Each assignment republishes both versions, even when the value is unchanged. Equal
            // versions report "Up to date" with updating disabled, while any difference, higher or
            // lower, offers the update. When both values are 0, the equal branch is taken.
            set
            {
                currentVersion = value;
                if (currentVersion == requiredVersion)
                {
                    versionDataFunction.CleanTeltanex(currentVersion, requiredVersion, "Up to date", false);
                }
                else
                {
                    versionDataFunction.CleanTeltanex(currentVersion, requiredVersion,
                        "Press and hold button to start update", true);
                }
            }
        }

        public UInt16 QuoteReference
        {
            get { return requiredVersion; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only the first card in ListCondition is updated. An empty list returns false without
        /// reporting progress; otherwise the method returns whatever JoinDomain returns. A null or
        /// empty path selects the bundled file beside the executable.
        /// </summary>
        internal Boolean UncheckMethod(String firmwarePath, Action<Boolean, String, Int32> progress)
        {
            if (String.IsNullOrEmpty(firmwarePath))
                firmwarePath = Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFileName);

            var result = false;

            var card = Singleton<ProjectServiceServerLayout>.Instance.ListCondition.FirstOrDefault();
            if (card != null)
            {
                result = card.JoinDomain(firmwarePath, progress);
            }

            return result;
        }

        /// <summary>
        /// Gets the version of firmware on the file system.
        /// </summary>
        /// <returns>The version of firmware on the file system.</returns>
        static UInt16 ReadRequiredVersion()
        {
            //
            // Read bytes from firmware file.
            //
            var version = Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFileName);
            if (String.IsNullOrEmpty(version))
            {
                FirmwareTrace.TraceEvent(TraceEventType.Error, 0,
                    "ReadRequiredVersion error: Failed to find firmware file name.");
                return 0;
            }

            byte[] buffer;
            // Read failures are traced and give 0 instead of propagating, so the constructor still
            // completes.
            try
            {
                buffer = PartitionServiceServerLayout.EnablePane(version);
            }
            catch (Exception ex)
            {
                FirmwareTrace.TraceEvent(TraceEventType.Error, 0,
                    "ReadRequiredVersion error: Failed to read firmware file: " + ex.Message);
                return 0;
            }

            //
            // Find and extract required version.
            //
            var index = IndexOf(buffer, ToAsciiBytes(VersionSearchString));
            // A match at offset 0 is rejected just like -1, so the marker must not start the file.
            if (index <= 0)
            {
                FirmwareTrace.TraceEvent(TraceEventType.Error, 0,
                    "ReadRequiredVersion error: Could not find search string in firmware file");
                return 0;
            }

            // Decodes a fixed window of 16 ASCII characters after the marker. Encoding.GetString
            // throws ArgumentOutOfRangeException when fewer than 16 bytes follow, and this call is
            // outside both try blocks.
            version = Encoding.ASCII.GetString(buffer, index + VersionSearchString.Length, 16);

            // The check i <= 0 rejects a window with no space and also one that starts with a
            // space, so the version must be 1 to 15 characters followed by a space.
            var i = version.IndexOf(' ');
            if (i <= 0)
            {
                FirmwareTrace.TraceEvent(TraceEventType.Error, 0,
                    "ReadRequiredVersion error: Could not find offset in firmware file");
                return 0;
            }

            version = version.Substring(0, i);

            UInt16 result;
            try
            {
                result = (UInt16) Convert.ToDouble(version);
            }
            catch (Exception ex)
            {
                FirmwareTrace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion error: " + ex.Message);
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// A plain byte search that returns the first offset where pattern occurs, or -1. Null,
        /// empty or longer-than-source input also gives -1. For example, {2,3} in {1,2,3} returns
        /// 1. The cost grows with source length times pattern length.
        /// </summary>
        static Int32 IndexOf(Byte[] source, Byte[] pattern)
        {
            if (IsEmptyOrTooShort(source, pattern))
                return -1;

            for (var i = 0; i < source.Length; i++)
            {
                if (MatchesAt(source, i, pattern))
                    return i;
            }

            return -1;
        }

        static Boolean IsEmptyOrTooShort(Byte[] source, Byte[] pattern)
        {
            return source == null || pattern == null || source.Length == 0 ||
                   pattern.Length == 0 || pattern.Length > source.Length;
        }

        /// <summary>
        /// Offsets too close to the end return false before the loop, so source is never indexed
        /// past its end.
        /// </summary>
        static Boolean MatchesAt(Byte[] source, Int32 offset, Byte[] pattern)
        {
            //
            // We can't possibly find the set in the source?
            //
            if (pattern.Length > source.Length - offset)
                return false;

            for (var i = 0; i < pattern.Length; i++)
            {
                if (source[offset + i] != pattern[i])
                    return false;
            }

            return true;
        }

        static Byte[] ToAsciiBytes(String text)
        {
            // ASCIIEncoding turns characters outside ASCII into '?'; the marker contains only
            // ASCII characters.
            var encoder = new ASCIIEncoding();
            return encoder.GetBytes(text);
        }

        #endregion

        /// <summary>
        /// Function that publishes the current and required firmware version identifiers of the card
        /// as a PRIRORA.NetworkTypes.VersionListValueEventArgs.
        /// </summary>
        internal sealed class DeviceLoaderServerLayout : AssignerFunction
        {
            #region ctor

            internal DeviceLoaderServerLayout() : base("KvmCardFirmwareVersionData",
                AssignerRegularity.Basic | AssignerRegularity.Maintenance,
                AssignerRegularityHelper.Min(AssignerRegularity.Basic | AssignerRegularity.Maintenance), 0,
                DisplayAs.TableOfIdentifiers, null,
                InputValidity.Required, OutputValidity.Provided, DisplayUnits.FixedWidthSpace,
                LedColourType.MonochromeLamp, true)
            {
            }

            #endregion

            /// <summary>
            /// A version of 0 is shown as an empty string, so an unread file or an unset card
            /// version appears blank. The displays get a single VersionData row for the D122 card
            /// that carries the status text and the canUpdate flag.
            /// </summary>
            public void CleanTeltanex(UInt16 currentVersion, UInt16 requiredVersion, String status,
                Boolean canUpdate)
            {
                var current = currentVersion == 0 ? String.Empty : currentVersion.ToString(CultureInfo.InvariantCulture);
                var file = requiredVersion == 0 ? String.Empty : requiredVersion.ToString(CultureInfo.InvariantCulture);

                var versionValue = new VersionListValueEventArgs(new[]
                {
                    new VersionData("D122 KVM Card", current, file, status, canUpdate, 0, 0, 0)
                });
                SendToDisplays(versionValue);
            }

            /// <summary>
            /// Incoming values are ignored because this Function only publishes.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// The Function that starts firmware upgrades and reports their progress.
        /// </summary>
        internal sealed class EditorEventArgsServerLayout : AssignerFunction
        {
            readonly PartitionOptionsServerLayout owner;

            #region ctor

            public EditorEventArgsServerLayout(PartitionOptionsServerLayout owner)
                : base("KvmCardFirmwareUpdate", AssignerRegularity.Basic | AssignerRegularity.Maintenance,
                    AssignerRegularityHelper.Min(AssignerRegularity.Basic | AssignerRegularity.Maintenance), 0,
                    DisplayAs.ProgressIndicator, null,
                    InputValidity.Optional, OutputValidity.Provided, DisplayUnits.FixedWidthSpace,
                    LedColourType.MonochromeLamp, true)
            {
                this.owner = owner;
            }

            #endregion

            /// <summary>
            /// Its signature matches the progress callback of UncheckMethod, which Input passes it
            /// to. Each report is traced and then sent to the displays as a progress popup.
            /// </summary>
            public void LoadDeployment(Boolean inProgress, String message, Int32 percent)
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceInformation(
                    "KvmCardFirmwareUpdate: in progress {0}, '{1}' ({2}%)", inProgress, message,
                    percent);

                SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percent));
            }

            /// <summary>
            /// Any input starts an update from the bundled file, whatever its value. The Boolean
            /// result is discarded, and when there is no card no progress is reported.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                owner.UncheckMethod(null, LoadDeployment);
            }
        }
    }
    /// <summary>
    /// Moves GPI states from the card to the server and GPO states from the server to the card, as
    /// two 16-bit words of 16 points each.
    /// </summary>
    class ActivatorStackServerLayout
    {
        /// <summary>
        /// nextPropStore is the component count that MenuItemTableServerLayout uses for both I/O
        /// styles.
        /// </summary>
        public const Int32 nextPropStore = 12;
        public const Int32 syncObjectCache = 12;

        readonly BuilderDesignerServerLayout card;
        readonly SeverityTraceSource trace;
        readonly EmulatorSerializerServerLayout inputsControl;
        readonly EventAssignerControl outputsListener;

        /// <summary>
        /// Set once both Controls are assigned, and returned by UncheckMethod.
        /// </summary>
        Boolean assigned;

        /// <summary>
        /// Cached so that SortReference can resend outputs and Prepare can resend inputs. The input
        /// cache holds only the half that DisableWindow decoded most recently.
        /// </summary>
        GpioCollection lastReceivedOutputStates;
        GpioCollection lastSentInputStates;

        public ActivatorStackServerLayout(BuilderDesignerServerLayout card, SeverityTraceSource trace)
        {
            this.card = card;
            this.trace = trace;
            // The inputs Control gets this instance so that its Prepare can read
            // LastSentInputStates.
            inputsControl = new EmulatorSerializerServerLayout(this);

            outputsListener = new EventAssignerControl("KvmCardOutputsListener",
                AssignerRegularity.Advanced | AssignerRegularity.Metadata,
                AssignerRegularityHelper.Min(AssignerRegularity.Advanced | AssignerRegularity.Metadata), 0);
            outputsListener.DisplayChanged += OnOutputsDisplayChanged;
        }

        #region Properties

        internal GpioCollection LastSentInputStates
        {
            get { return lastSentInputStates; }
            private set { lastSentInputStates = value; }
        }

        #endregion

        internal Boolean UncheckMethod()
        {
            return assigned;
        }

        /// <summary>
        /// Runs at most once per instance, and later calls return at once. The flag is set only
        /// after both AssignByName calls return, so a throw leaves it false and a later call tries
        /// again. "KvmCardInputsDriver" is also the name InputsFunction is given.
        /// </summary>
        internal void GenerateDockingPane()
        {
            if (assigned) return;

            trace.TraceInformation("Assigning inputs and outputs Controls to server.");
            Assigner.TheAssigner.AssignByName(inputsControl.Id, AssignerControlLocation.Source, "KvmCardInputsDriver",
                AssignerRegularity.Advanced | AssignerRegularity.Metadata,
                AssignerRegularityHelper.Min(AssignerRegularity.Advanced | AssignerRegularity.Metadata), 0,
                AssignerFunctionLocation.Sink);
            Assigner.TheAssigner.AssignByName(outputsListener.Id, AssignerControlLocation.Source,
                "KvmCardOutputsDriver", AssignerRegularity.Advanced | AssignerRegularity.Metadata,
                AssignerRegularityHelper.Min(AssignerRegularity.Advanced | AssignerRegularity.Metadata), 0,
                AssignerFunctionLocation.Sink);
            assigned = true;
        }

        /// <summary>
        /// Decodes one GPI word, where offset 0 covers GPIs 1–16 and offset 1 covers 17–32, with
        /// bit 0 for the lowest. For example, offset 1 with 0x0005 gives 17 On, 18 Off, 19 On and
        /// 20–32 Off. Always returns 16, the number of bits consumed.
        /// </summary>
        public Int32 DisableWindow(UInt16 gpiOffset, UInt16 gpiStates)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Got GPI data {0} 0x{1:x4}", gpiOffset,
                gpiStates);

            Int32 firstIndex, lastIndex;
            if (gpiOffset == 0)
            {
                firstIndex = 1;
                lastIndex = 16;
            }
            else if (gpiOffset == 1)
            {
                firstIndex = 17;
                lastIndex = 32;
            }
            else
                throw new ArgumentOutOfRangeException("gpiOffset", String.Format("gpiOffset {0} is out of range", gpiOffset));

            var inputListGpio = new List<Gpio>();

            for (var i = firstIndex; i <= lastIndex; i++)
            {
                var tempCommand = (gpiStates & 1) == 0 ? Gpio.State.Off : Gpio.State.On;
                inputListGpio.Add(new Gpio(i, tempCommand));
                // Shifting right brings the next GPI's bit into bit 0.
                gpiStates >>= 1;
            }

            var collection = new GpioCollection(inputListGpio);
            inputsControl.UnregisterResource(collection);
            // Stored after sending. If the Control isn't prepared yet, the send is dropped and
            // Prepare resends this value.
            LastSentInputStates = collection;

            return 16;
        }

        /// <summary>
        /// Values other than GPIO collections are ignored.
        /// </summary>
        void OnOutputsDisplayChanged(Object sender, ValueEventArgs e)
        {
            var gpioArgs = e as GpioCollectionValueEventArgs;
            if (gpioArgs != null)
            {
                trace.TraceInformation("Received GPO states from server Function.");
                lastReceivedOutputStates = gpioArgs.GpioCollection;
                CleanAddin(gpioArgs.GpioCollection);
            }
        }

        /// <summary>
        /// Resends the cached server outputs, and does nothing before the first GPO values arrive.
        /// </summary>
        internal void SortReference()
        {
            if (lastReceivedOutputStates != null)
                CleanAddin(lastReceivedOutputStates);
        }

        /// <summary>
        /// Packs outputs 1–16 into word 0 and 17–32 into word 1, using the same bit order
        /// DisableWindow decodes. Looping down from the highest index while shifting left leaves
        /// the lowest output in bit 0, so outputs 1 and 3 On give 0x0005. Word 0 is sent before
        /// word 1.
        /// </summary>
        internal void CleanAddin(GpioCollection outputStates)
        {
            UInt16 value = 0;
            Int32 j;
            for (j = 16; j >= 1; j--)
            {
                value <<= 1;
                if (outputStates.GetGpioState(j) == Gpio.State.On)
                    value |= 1;
            }
            trace.TraceEvent(TraceEventType.Information, 0, "Updating KVM GPO states {0} 0x{1:x4}", 0, value);
            card.UpdateDisk(0, value);

            value = 0;
            for (j = 32; j >= 17; j--)
            {
                value <<= 1;
                if (outputStates.GetGpioState(j) == Gpio.State.On)
                    value |= 1;
            }
            trace.TraceEvent(TraceEventType.Information, 0, "Updating KVM GPO states {0} 0x{1:x4}", 1, value);
            card.UpdateDisk(1, value);
        }

        /// <summary>
        /// Writes to the console, and the states are printed through GpioCollection's ToString.
        /// </summary>
        internal void AttachNode(String prefix)
        {
            if (LastSentInputStates != null)
                Console.WriteLine("{0}GPI States {1}", prefix, LastSentInputStates);
            else
                Console.WriteLine("{0}GPI States unknown (no data received from KVM card)", prefix);
        }

        internal void InsertSymbol(String prefix)
        {
            if (lastReceivedOutputStates != null)
                Console.WriteLine("{0}GPO States {1}", prefix, lastReceivedOutputStates);
            else
                Console.WriteLine("{0}GPO States unknown (no data received from server)", prefix);
        }
    }

    /// <summary>
    /// A standard Control used for notifying a Function of input state changes.
    /// </summary>
    internal class EmulatorSerializerServerLayout : AssignerControl
    {
        readonly ActivatorStackServerLayout owner;
        /// <summary>
        /// Until Prepare runs, UnregisterResource drops whatever it is given.
        /// </summary>
        Boolean prepared;

        public EmulatorSerializerServerLayout(ActivatorStackServerLayout owner) : base(
            "KvmCardInputsDriver",
            AssignerRegularity.Advanced | AssignerRegularity.Metadata,
            AssignerRegularityHelper.Min(AssignerRegularity.Advanced | AssignerRegularity.Metadata), 0)
        {
            this.owner = owner;
        }

        public override void Display(ValueEventArgs e)
        {
        }

        /// <summary>
        /// Enable interaction with remote Functions on initialisation.
        /// </summary>
        /// <param name="e">Unused.</param>
        public override void Prepare(PrepareEventArgs e)
        {
            // Set before the resend so that UnregisterResource actually sends; the resend delivers
            // states decoded before preparation.
            prepared = true;

            if (owner.LastSentInputStates != null)
                UnregisterResource(owner.LastSentInputStates);
        }

        public void UnregisterResource(GpioCollection inputStates)
        {
            // Sends only after Prepare has run.
            if (prepared) Send(new GpioCollectionValueEventArgs(inputStates));
        }
    }

    sealed class ActivatorResolverServerLayout : PRIRORA.GpiIO.DiskInfo
    {
        public ActivatorResolverServerLayout(SeverityTraceSource trace) : base(12)
        {
            // The created Function isn't stored in a field here. Its name is the one the client
            // assigns its inputs Control to.
            new InputsFunction(this, trace, "KvmCardInputsDriver",
                AssignerRegularity.Advanced | AssignerRegularity.Metadata,
                AssignerRegularityHelper.Min(AssignerRegularity.Advanced | AssignerRegularity.Metadata), 0);
        }

        #region Properties

        public override Int32 Index
        {
            get { return 1; }
        }

        #endregion

        class InputsFunction : AssignerFunction
        {
            readonly ActivatorResolverServerLayout owner;
            readonly SeverityTraceSource trace;

            public InputsFunction(ActivatorResolverServerLayout owner, SeverityTraceSource trace,
                String name, AssignerRegularity regularity, Int32 minimum, Int32 instance)
                : base(name, regularity, minimum, instance, DisplayAs.None, null,
                    InputValidity.Optional, OutputValidity.Provided, DisplayUnits.FixedWidthSpace,
                    LedColourType.MonochromeLamp, true)
            {
                this.owner = owner;
                this.trace = trace;
            }

            /// <summary>
            /// Only GPIO collections reach the owner's ReplaceDockingPane; all other values are
            /// ignored.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                var gpioArgs = e as GpioCollectionValueEventArgs;
                if (gpioArgs != null)
                {
                    trace.TraceInformation("Received GPI states from client Control.");
                    owner.ReplaceDockingPane(gpioArgs.GpioCollection);
                }
            }
        }
    }

    /// <summary>
    /// Keeps the card's GPI disk and command token so that DeployIcon can route them.
    /// </summary>
    class ContextManagerServerLayout
    {
        #region Fields

        readonly PRIRORA.GpiIO.DiskInfo disk;
        readonly PRIRORA.GpiIO.CommandToken commandToken;

        #endregion

        #region ctor

        /// <summary>
        /// Initialises an instance of the <see cref="ContextManagerServerLayout"/> class.
        /// </summary>
        /// <param name="disk">The GPI disk of the card.</param>
        /// <param name="commandToken">The command token of the card.</param>
        public ContextManagerServerLayout(PRIRORA.GpiIO.DiskInfo disk, PRIRORA.GpiIO.CommandToken commandToken)
        {
            this.disk = disk;
            this.commandToken = commandToken;
        }

        #endregion

        #region Properties

        public PRIRORA.GpiIO.CommandToken SearchPartition
        {
            get { return commandToken; }
        }

        #endregion

        /// <summary>
        /// Maps the card's domains to the GPI disk and command token and registers them with the network.
        /// </summary>
        public void DeployIcon(IODevice.StoreTableServerLayout store, SubHost subHost)
        {
            // The plugin's layout comes from a new MenuItemTableServerLayout.
            var plugin = new IODevice.PluginTypeServerLayout(subHost, new MenuItemTableServerLayout());

            RoutingEngine.MethodSettingsServerLayout<PRIRORA.GpiIO.DiskInvoker, PRIRORA.GpiIO.IconOptions> routing =
                store.Services.DisconnectAspect<PRIRORA.GpiIO.OutlineManager>();

            // Expects the disk to also be a PRIRORA.GpiIO.DiskInvoker and the token a PRIRORA.GpiIO.IconOptions,
            // otherwise the casts throw. Each needs at least one plugin entry, otherwise First
            // throws.
            routing.DisconnectAspect.QuoteReference((PRIRORA.GpiIO.DiskInvoker) disk, plugin.NavigateDialog.First().Quote);
            routing.QuoteReference.QuoteReference((PRIRORA.GpiIO.IconOptions) commandToken, plugin.CopyEmulator.First().Quote);
            // Network registration happens only after both routing entries are set, so a failed
            // cast or First leaves nothing registered.
            store.Services.DisconnectAspect<NetManager>().Domains.Register(plugin.ShowXmlFile.ToArray());
        }
    }
}
