/*
 * Defines the channel drivers, parameter-factory tables and channel builders for a mixed-format
 * stage box on a Dante device. Two GPIO output drivers sit on the same multi-wire channel domain
 * builder, and only one of them adds local ownership enforcement. Each ParameterFactoryLookup
 * subclass hands its base a static table that maps every parameter id of one kind to the factory
 * type that builds it. The audio builders make a slot's input and output channel lists from
 * InputCount and OutputCount, and one of them picks an input variant per channel number from the
 * mic list and the line-gain flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.MixedFormatStageBox.Driver;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// GPIO output driver whose parameters come under local ownership; the enforcer it holds is
    /// created with the instance and disposed with it.
    /// </summary>
    internal sealed class XmlFileMethodTree : DanteDeviceIO<GpioOutputParameterId>, IOwnable
    {
        /// <summary>
        /// The channel domains come from a multi-wire GPI domains builder for the given slot and
        /// channel number; the enforcer is built only after the base constructor has run, since it
        /// is built from this instance.
        /// </summary>
        public XmlFileMethodTree(Slot slot, int number) : base(new GpiChannelDomainsBuilder(slot, number, IoStyle.MultiWire))
        {
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        /// <summary>
        /// Releases the ownership enforcer before the base driver, and does so only on an explicit
        /// dispose, so the finalizer path never touches the managed enforcer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                // In the finally block so that the base driver is still disposed when disposing
                // the enforcer throws.
                base.Dispose(disposing);
            }            
        }

        /// <summary>
        /// One trace source is shared by every instance of this driver, so all GPIO output channels
        /// log under the same name.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.GpioOutputDriver");
        public override SeverityTraceSource Trace => traceSource;

        /// <summary>
        /// Puts this driver's parameters in the GPIO ownership domain; the driver without ownership
        /// below does not override this.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.Gpio;

        /// <summary>
        /// Readonly and set only in the constructor, so the enforcer lives exactly as long as the
        /// driver and is never swapped.
        /// </summary>
        private readonly LocalOwnershipEnforcer<GpioOutputParameterId> ownershipEnforcer;
        /// <summary>
        /// Implemented explicitly, so the ownership context can be reached only through an IOwnable
        /// reference, and it comes straight from the enforcer.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;
    }

    /// <summary>
    /// The same GPIO output channel as the driver above, built with the same multi-wire domains
    /// builder, but typed on the parameter ids without ownership and holding no enforcer, so there
    /// is nothing extra to dispose.
    /// </summary>
    internal sealed class NetworkScopeMethodTree : DanteDeviceIO<GpioOutputWithoutOwnershipParameterId>
    {
        public NetworkScopeMethodTree(Slot slot, int number) : base(new GpiChannelDomainsBuilder(slot, number, IoStyle.MultiWire))
        { }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.GpioOutputWithoutOwnershipDriver");
        public override SeverityTraceSource Trace => traceSource;
    }

    /// <summary>
    /// Factory table for plain analogue inputs, covering labels, metering, overload, trim and the
    /// ownership and latching parameters.
    /// </summary>
    internal sealed class MemoryTableMethodTree : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        public MemoryTableMethodTree()
        { }

        /// <summary>
        /// Static and readonly, so one dictionary is shared by all instances; its entries are set
        /// here and nowhere else in this file.
        /// </summary>
        private static readonly Dictionary<AnalogueInputParameterId, Type> factories = new Dictionary<AnalogueInputParameterId, Type>
        {
            { AnalogueInputParameterId.AudioLayer, typeof(StringParameterFactory) },
            { AnalogueInputParameterId.ChannelConfiguration, typeof(StringParameterFactory) },
            { AnalogueInputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { AnalogueInputParameterId.MeterSlot, typeof(MeterSlotParameterFactory) },
            { AnalogueInputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory) },
            { AnalogueInputParameterId.Trim, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { AnalogueInputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { AnalogueInputParameterId.ToggleHoldState, typeof(LatchingFlagDeviceParameter.Factory)}
        };

        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories => factories;
    }

    internal sealed class PaneEditorMethodTree : ParameterFactoryLookup<AnalogueInputWithLineGainParameterId>
    {
        public PaneEditorMethodTree()
        { }

        /// <summary>
        /// The same entries as the plain analogue input table plus LineGain, which is built by the
        /// same gain factory that the mic table uses for Gain.
        /// </summary>
        private static readonly Dictionary<AnalogueInputWithLineGainParameterId, Type> factories = new Dictionary<AnalogueInputWithLineGainParameterId, Type>
        {
            { AnalogueInputWithLineGainParameterId.AudioLayer, typeof(StringParameterFactory) },
            { AnalogueInputWithLineGainParameterId.ChannelConfiguration, typeof(StringParameterFactory) },
            { AnalogueInputWithLineGainParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { AnalogueInputWithLineGainParameterId.MeterSlot, typeof(MeterSlotParameterFactory) },
            { AnalogueInputWithLineGainParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory) },
            { AnalogueInputWithLineGainParameterId.Trim, typeof(SwitchParameterFactory) },
            { AnalogueInputWithLineGainParameterId.LineGain, typeof(GainParameterFactory) },
            { AnalogueInputWithLineGainParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { AnalogueInputWithLineGainParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { AnalogueInputWithLineGainParameterId.ToggleHoldState, typeof(LatchingFlagDeviceParameter.Factory)}
        };

        protected override Dictionary<AnalogueInputWithLineGainParameterId, Type> ParameterFactories => factories;
    }

    internal sealed class ToolboxDictionaryMethodTree : ParameterFactoryLookup<AnalogueInputWithMicParameterId>
    {
        public ToolboxDictionaryMethodTree()
        { }

        /// <summary>
        /// The widest analogue input table: beyond the common entries it adds input mode, gain,
        /// phantom power, auto gain and an integer RSSI gain offset. Phantom power and auto gain
        /// are built as switches.
        /// </summary>
        private static readonly Dictionary<AnalogueInputWithMicParameterId, Type> factories = new Dictionary<AnalogueInputWithMicParameterId, Type>
        {
            { AnalogueInputWithMicParameterId.AudioLayer, typeof(StringParameterFactory) },
            { AnalogueInputWithMicParameterId.ChannelConfiguration, typeof(StringParameterFactory) },
            { AnalogueInputWithMicParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { AnalogueInputWithMicParameterId.MeterSlot, typeof(MeterSlotParameterFactory) },
            { AnalogueInputWithMicParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory) },
            { AnalogueInputWithMicParameterId.Trim, typeof(SwitchParameterFactory) },
            { AnalogueInputWithMicParameterId.InputMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
            { AnalogueInputWithMicParameterId.Gain, typeof(GainParameterFactory) },
            { AnalogueInputWithMicParameterId.PhantomPower, typeof(SwitchParameterFactory) },
            { AnalogueInputWithMicParameterId.AutoGain, typeof(SwitchParameterFactory) },
            { AnalogueInputWithMicParameterId.RssiGainOffset, typeof(IntParameterFactory) },
            { AnalogueInputWithMicParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { AnalogueInputWithMicParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { AnalogueInputWithMicParameterId.ToggleHoldState, typeof(LatchingFlagDeviceParameter.Factory) }
        };

        protected override Dictionary<AnalogueInputWithMicParameterId, Type> ParameterFactories => factories;
    }

    internal sealed class ConfigSetMethodTree : ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        public ConfigSetMethodTree()
        { }

        /// <summary>
        /// Output table: it has Active where the input tables have Trim, and it has no ownership or
        /// latching entries.
        /// </summary>
        private static readonly Dictionary<AnalogueOutputParameterId, Type> factories = new Dictionary<AnalogueOutputParameterId, Type>
        {
            { AnalogueOutputParameterId.AudioLayer, typeof(StringParameterFactory) },
            { AnalogueOutputParameterId.ChannelConfiguration, typeof(StringParameterFactory) },
            { AnalogueOutputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { AnalogueOutputParameterId.MeterSlot, typeof(MeterSlotParameterFactory) },
            { AnalogueOutputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory) },
            { AnalogueOutputParameterId.Active, typeof(SwitchParameterFactory) }
        };

        protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories => factories;
    }

    /// <summary>
    /// Device-level parameter table. It is the only lookup in this file not declared sealed, so it
    /// can be subclassed.
    /// </summary>
    internal class ToolboxScopeMethodTree : ParameterFactoryLookup<DeviceParameterId>
    {
        public ToolboxScopeMethodTree()
        { }

        /// <summary>
        /// The front-panel own, take and release entries reuse the same three factory types as
        /// OwnAll, TakeOwnershipAll and ReleaseOwnershipAll, so each pair is built the same way
        /// under different ids.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> factories = new Dictionary<DeviceParameterId, Type>
        {
            { DeviceParameterId.DeviceResetState, typeof(IntParameterFactory) },
            { DeviceParameterId.DeviceResetStateFlag, typeof(LogicalOrParameterFactory) },
            { DeviceParameterId.UnitIdentifier, typeof(OwnerNameDeviceParameter.Factory) },
            { DeviceParameterId.DeviceOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { DeviceParameterId.OwnAll, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.TakeOwnershipAll, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
            { DeviceParameterId.ReleaseOwnershipAll, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.FrontPanelAll, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.FrontPanelTakeAll, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
            { DeviceParameterId.FrontPanelReleaseAll, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.VirtualLedState, typeof(SwitchParameterFactory) },
            { DeviceParameterId.ResetDeviceMacro, typeof(ResetDeviceMacroDeviceParameter.Factory) }
        };

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => factories;
    }
    
    internal sealed class DriveTypeMethodTree : ParameterFactoryLookup<DigitalInputPairParameterId>
    {
        public DriveTypeMethodTree()
        { }

        /// <summary>
        /// Holds only the integrated contact closure parameter, built as a switch.
        /// </summary>
        private static readonly Dictionary<DigitalInputPairParameterId, Type> factories = new Dictionary<DigitalInputPairParameterId, Type>()
        {
            {  DigitalInputPairParameterId.IntegratedContactClosure, typeof(SwitchParameterFactory) }
        };

        protected override Dictionary<DigitalInputPairParameterId, Type> ParameterFactories => factories;
    }

    internal sealed class SelectionEventArgsMethodTree : ParameterFactoryLookup<DigitalInputParameterId>
    {
        public SelectionEventArgsMethodTree()
        { }

        /// <summary>
        /// Digital input table: like the analogue inputs but with Raw where they have Trim, with
        /// ownership entries and with no ToggleHoldState entry.
        /// </summary>
        private static readonly Dictionary<DigitalInputParameterId, Type> factories = new Dictionary<DigitalInputParameterId, Type>
        {
            { DigitalInputParameterId.AudioLayer, typeof(StringParameterFactory) },
            { DigitalInputParameterId.ChannelConfiguration, typeof(StringParameterFactory) },
            { DigitalInputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { DigitalInputParameterId.MeterSlot, typeof(MeterSlotParameterFactory) },
            { DigitalInputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory) },
            { DigitalInputParameterId.Raw, typeof(SwitchParameterFactory) },
            { DigitalInputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { DigitalInputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
        };

        protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories => factories;
    }

    internal sealed class TemplateLoaderMethodTree : ParameterFactoryLookup<DigitalOutputParameterId>
    {
        public TemplateLoaderMethodTree()
        { }

        /// <summary>
        /// Digital output table: the common label, meter and overload entries plus Raw, with no
        /// ownership parameters.
        /// </summary>
        private static readonly Dictionary<DigitalOutputParameterId, Type> factories = new Dictionary<DigitalOutputParameterId, Type>()
        {
            { DigitalOutputParameterId.AudioLayer, typeof(StringParameterFactory) },
            { DigitalOutputParameterId.ChannelConfiguration, typeof(StringParameterFactory) },
            { DigitalOutputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { DigitalOutputParameterId.MeterSlot, typeof(MeterSlotParameterFactory) },
            { DigitalOutputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory) },
            { DigitalOutputParameterId.Raw, typeof(SwitchParameterFactory) }
        };

        protected override Dictionary<DigitalOutputParameterId, Type> ParameterFactories => factories;
    }

    internal sealed class ActionProviderMethodTree : ParameterFactoryLookup<GpioInputParameterId>
    {
        public ActionProviderMethodTree()
        { }

        /// <summary>
        /// A GPIO input exposes only its Raw switch.
        /// </summary>
        private static readonly Dictionary<GpioInputParameterId, Type> factories = new Dictionary<GpioInputParameterId, Type>
        {
            {  GpioInputParameterId.Raw, typeof(SwitchParameterFactory) }
        };

        protected override Dictionary<GpioInputParameterId, Type> ParameterFactories => factories;
    }

    internal sealed class MethodStreamMethodTree : ParameterFactoryLookup<GpioOutputParameterId>
    {
        public MethodStreamMethodTree()
        { }

        /// <summary>
        /// Pairs with the GPIO output driver that has ownership: Raw plus the owner name and
        /// ownership state parameters.
        /// </summary>
        private static readonly Dictionary<GpioOutputParameterId, Type> factories = new Dictionary<GpioOutputParameterId, Type>
        {
            {  GpioOutputParameterId.Raw, typeof(SwitchParameterFactory) },
            {  GpioOutputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            {  GpioOutputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) }
        };

        protected override Dictionary<GpioOutputParameterId, Type> ParameterFactories => factories;
    }

    internal sealed class ToolbarDictionaryMethodTree : ParameterFactoryLookup<GpioOutputWithoutOwnershipParameterId>
    {
        public ToolbarDictionaryMethodTree()
        { }

        /// <summary>
        /// Pairs with the GPIO output driver without ownership, so only Raw is listed.
        /// </summary>
        private static readonly Dictionary<GpioOutputWithoutOwnershipParameterId, Type> factories = new Dictionary<GpioOutputWithoutOwnershipParameterId, Type>
        {
            {  GpioOutputWithoutOwnershipParameterId.Raw, typeof(SwitchParameterFactory) }
        };

        protected override Dictionary<GpioOutputWithoutOwnershipParameterId, Type> ParameterFactories => factories;
    }

    /// <summary>
    /// Builds a slot's audio channels, deciding for each input number which input variant to
    /// create; every output comes from one output type.
    /// </summary>
    internal sealed class TemplateStackMethodTree : AudioDeviceIOBuilder<DanteDeviceIO, EditorTableMethodTree>
    {
        public TemplateStackMethodTree()
        { }

        /// <summary>
        /// When no mic list entry matches an input, true makes that input a line input with gain
        /// and false makes it a plain input.
        /// </summary>
        public bool LineOnlyInputsHaveGain { get; set; }

        /// <summary>
        /// Input numbers, counted from 1, that get the mic-capable variant. Null or empty means no
        /// input does, and a repeated number has the same effect as a single one.
        /// </summary>
        public ushort[] InputsWithMic { get; set; }

        /// <summary>
        /// Each input number from 1 to InputCount goes through the helper, which returns a sequence
        /// for it. SelectMany joins the sequences, and ToList builds them all at once rather than
        /// on each enumeration.
        /// </summary>
        protected override IEnumerable<DanteDeviceIO> BuildInputChannels(Slot slot)
        {
            var inputFactory = new InputChannelFactory();
            inputFactory.builder = this;
            inputFactory.slot = slot;
            return Enumerable.Range(1, InputCount).SelectMany(inputFactory.BuildInput).ToList();
        }

        protected override IEnumerable<EditorTableMethodTree> BuildOutputChannels(Slot slot)
        {
            // All OutputCount outputs come from one call, with no choice between variants.
            return EditorTableMethodTree.DeletePaneAndPublishLine(slot, OutputCount);
        }

        /// <summary>
        /// Carries the builder and slot as fields so that its BuildInput method can be passed
        /// straight to SelectMany.
        /// </summary>
        private sealed class InputChannelFactory
        {
            public TemplateStackMethodTree builder;
            public Slot slot;

            /// <summary>
            /// The mic list is checked before the line-gain flag. For example, with InputsWithMic =
            /// {2, 4}, LineOnlyInputsHaveGain false and InputCount 4, inputs 2 and 4 come from
            /// ConfigEventArgsMethodTree and inputs 1 and 3 from OptionsHelperMethodTree. If the
            /// flag were true, inputs 1 and 3 would come from EditorProviderMethodTree.
            /// </summary>
            internal IEnumerable<DanteDeviceIO> BuildInput(int number)
            {
                var f = new InputNumberMatch();
                f.number = number;
                if (builder.InputsWithMic != null && Array.Exists(builder.InputsWithMic, f.Matches))
                {
                    // Each branch asks for one channel, passing the input number cast to ushort so
                    // the built channel keeps its position in the slot.
                    return ConfigEventArgsMethodTree.DeletePaneAndPublishLine(slot, 1, (ushort)f.number);
                }
                else if (builder.LineOnlyInputsHaveGain)
                {
                    return EditorProviderMethodTree.DeletePaneAndPublishLine(slot, 1, (ushort)f.number);
                }
                else
                {
                    return OptionsHelperMethodTree.DeletePaneAndPublishLine(slot, 1, (ushort)f.number);
                }
            }
        }

        /// <summary>
        /// Holds the input number being tested so that Matches can serve as the predicate for
        /// Array.Exists.
        /// </summary>
        private sealed class InputNumberMatch
        {
            public int number;

            internal bool Matches(ushort input)
            {
                // The ushort entry is widened to int before the comparison, so the test is exact
                // for any entry.
                return input == number;
            }
        }
    }

    /// <summary>
    /// Builds inputs and outputs as two uniform runs, with no choice between variants per channel.
    /// </summary>
    internal sealed class DockingPaneDictionaryMethodTree : AudioDeviceIOBuilder<ToolbarLoaderMethodTree, ConfigResolverMethodTree>
    {
        public DockingPaneDictionaryMethodTree()
        { }

        protected override IEnumerable<ToolbarLoaderMethodTree> BuildInputChannels(Slot slot)
        {
            // Builds all InputCount inputs in one call; the output side below does the same with
            // OutputCount.
            return ToolbarLoaderMethodTree.DeletePaneAndPublishLine(slot, InputCount);
        }

        protected override IEnumerable<ConfigResolverMethodTree> BuildOutputChannels(Slot slot)
        {
            return ConfigResolverMethodTree.DeletePaneAndPublishLine(slot, OutputCount);
        }
    }

    /// <summary>
    /// Source builder that makes one digital input pair driver for each number it is asked for.
    /// </summary>
    internal sealed class ContextMethodTree : SourceDeviceIOBuilder<DigitalInputPairDriver>
    {
        public ContextMethodTree()
        { }

        protected override DigitalInputPairDriver BuildOne(Slot slot, int number)
        {
            // A new driver is constructed on every call, so the slot and number passed in go only
            // to that driver.
            return new DigitalInputPairDriver(slot, number);
        }
    }
}
