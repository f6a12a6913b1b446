/*
 * Builds the input-source control section's parameter controllers and extra assigner functions,
 * wires hardware status hooks at server start, and creates name functions for MADI port domains.
 * The two forwarding classes each map an "active" parameter to an array of target parameters, and
 * the target is picked by an index taken from a selector function's current value (the family, or
 * the mic input mode LED). InputSourceControlSectionControllerBuilder creates all its functions
 * through one disposable builder, links several controllers together, and returns the forwarders,
 * nudge switches and a status LED as one flattened array. HardwareStatusBootstrapper attaches
 * imported listeners to the audio engine singleton and then starts port updates.
 * MadiPortDomainNameFunctions runs for each port driver and creates one numbered name function per
 * input and output domain.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    using IO;

    sealed class FamilyForwardingFunctions
    {
        /// <summary>
        /// The value is the position in each ForwardedParameters target array, so Analogue selects
        /// the first target and Dante the second.
        /// </summary>
        static readonly Dictionary<Families, int> FamilyIndices = new Dictionary<Families, int>
        {
            { Families.Analogue, 0 },
            { Families.Dante, 1 },
        };

        /// <summary>
        /// Array order must match FamilyIndices: entry 0 is the analogue target and entry 1 the
        /// network target. ActiveGain's second target, ActiveNetIoGain, is itself a key in
        /// MicInputModeForwardingFunctions, so under the Dante family a gain value can pass through
        /// two forwarding stages.
        /// </summary>
        static readonly Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]> ForwardedParameters = new Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]>
        {
            { InputSourceControlParameterId.ActiveGain, new[] { InputSourceControlParameterId.Gain, InputSourceControlParameterId.ActiveNetIoGain } },
            { InputSourceControlParameterId.ActivePad, new[] { InputSourceControlParameterId.Pad, InputSourceControlParameterId.NetIoPad } },
            { InputSourceControlParameterId.ActiveHighGainSensitivity, new[] { InputSourceControlParameterId.HighSensitivity, InputSourceControlParameterId.NetIoAnalogueMicInputMode } },
            { InputSourceControlParameterId.ActiveHpfLimiterFudgeToGetItWorking, new[] { InputSourceControlParameterId.HpfIn, InputSourceControlParameterId.LimiterIn } },
        };

        static int FamilyToIndex(EnumValueEventArgs<Families> familyArgs)
        {
            // Any family missing from FamilyIndices falls back to 0, the analogue target.
            return FamilyIndices.TryGetValueOrDefault(familyArgs.EnumValue, 0);
        }

        /// <summary>
        /// An iterator that yields one forwarding function per ForwardedParameters row. Nothing is
        /// created until it is enumerated, and idFor is only called then. Callers must therefore
        /// enumerate it while whatever backs idFor is still usable.
        /// </summary>
        public static IEnumerable<AssignerFunction> BuildFunctions(System.Func<InputSourceControlParameterId, FunctionId> idFor)
        {
            // The selector id is resolved once and shared by every forwarding function yielded
            // below.
            var familyId = idFor(InputSourceControlParameterId.Family);

            foreach(var row in ForwardedParameters)
            {
                // Targets are mapped through idFor in array order, so the index from FamilyToIndex
                // still points at the matching parameter.
                yield return new FunctionForwardingAssignerFunction<EnumValueEventArgs<Families>>(
                    idFor(row.Key),
                    ControlManagerConditionInfo.FormatLine(row.Key),
                    familyId,
                    AssignerFunctionLocation.Server,
                    FamilyToIndex,
                    AssignerFunctionLocation.Server,
                    row.Value.Select(idFor).ToArray());
            }
        }
    }

    sealed class MicInputModeForwardingFunctions
    {
        /// <summary>
        /// In each array, index 0 is the line-level target and index 1 the mic-level target,
        /// matching the 0/1 index chosen below.
        /// </summary>
        static readonly Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]> ForwardedParameters = new Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]>
        {
            { InputSourceControlParameterId.ActiveNetIoGain, new[] { InputSourceControlParameterId.NetIoLineGain, InputSourceControlParameterId.NetIoMicGain } },
            { InputSourceControlParameterId.ActiveNetIoGainCompensationPoint, new[] { InputSourceControlParameterId.NetIoLineGainCompensationPoint, InputSourceControlParameterId.NetIoMicGainCompensationPoint } },
            { InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim, new[] { InputSourceControlParameterId.NetIoLineGainCompensatingTrim, InputSourceControlParameterId.NetIoMicGainCompensatingTrim } },
            { InputSourceControlParameterId.ActiveResetNetIoGainCompensation, new[] { InputSourceControlParameterId.ResetNetIoLineGainCompensation, InputSourceControlParameterId.ResetNetIoMicGainCompensation } },
        };

        public static IEnumerable<AssignerFunction> BuildFunctions(System.Func<InputSourceControlParameterId, FunctionId> idFor)
        {
            var owningModeIndex = idFor(InputSourceControlParameterId.NetIoAnalogueMicInputMode);
            // An LED that is On gives 1 (the mic target). Any other status gives 0 (the line
            // target).
            var owningMode = new FunctionForwardingAssignerFunction<LedValueEventArgs>.ValueEventArgsToIndex(e => e.LedStatus != LedStatus.On ? 0 : 1);

            foreach (var row in ForwardedParameters)
            {
                yield return new FunctionForwardingAssignerFunction<LedValueEventArgs>(
                    idFor(row.Key),
                    ControlManagerConditionInfo.FormatLine(row.Key),
                    owningModeIndex,
                    AssignerFunctionLocation.Server,
                    owningMode,
                    AssignerFunctionLocation.Server,
                    row.Value.Select(idFor).ToArray());
            }
        }
    }

    [Export(typeof(PRIRORA.AudioServer.ProcessingBlockLib.IBuildsInputSourceControlSectionParameterControllers))]
    sealed class InputSourceControlSectionControllerBuilder : PRIRORA.AudioServer.ProcessingBlockLib.IBuildsInputSourceControlSectionParameterControllers
    {
        /// <summary>
        /// Passed to RealToLed as the extra LED after the threshold table. It shows red and orange,
        /// where the table's lit entry shows no colour plus orange.
        /// </summary>
        static readonly LedValueEventArgs outOfRangeLed = new LedValueEventArgs(LedStatus.On, LedColourType.Red, LedColourType.Orange);

        /// <summary>
        /// Thresholds stay in ascending order: a trim of exactly 0.0 maps to Off. The 1E-6 step
        /// separates zero from any small positive trim, which maps to the orange LED.
        /// </summary>
        static readonly SortedDictionary<double, LedValueEventArgs> ledByTrimThreshold = new SortedDictionary<double, LedValueEventArgs>
        {
            { 0.0, LedValueEventArgs.Off },
            { 1E-6, new LedValueEventArgs(LedStatus.On, LedColourType.None, LedColourType.Orange) },
        };

        /// <summary>
        /// Computed once, when the type is initialised, and returned unchanged by
        /// CompensatedGainFunctionName.
        /// </summary>
        static readonly string compensatedGainFunctionName = ControlManagerConditionInfo.ReplaceControl(InputSourceControlParameterId.AchievedGain);

        /// <summary>
        /// Runs both legacy scheme Init calls once, before the first member of this type is used,
        /// so they complete before any BuildParameterControllers call.
        /// </summary>
        static InputSourceControlSectionControllerBuilder()
        {
            PRIRORA.AudioServer.IO.Control.Legacy.ChannelAdcParameterSchemeConversion.Init();
            PRIRORA.AudioServer.IO.Control.Legacy.TalkbackChannelAdcParameterSchemeConversion.Init();
        }

        public Dictionary<string, DisplayAs> DisplayAsByFunctionNameStem => ControlManagerConditionInfo.LoadCondition;

        public string CompensatedGainFunctionName => compensatedGainFunctionName;

        /// <summary>
        /// Every call that uses builder must finish inside the using block, because builder is
        /// disposed on exit. This is why the lazy forwarding sequences are turned into arrays here
        /// and not left for the caller.
        /// </summary>
        public PRIRORA.SolraLor.GenericControl.ParameterController[] BuildParameterControllers(System.Func<string, FunctionId> buildIdFromName, AutoSection autoSection, out AssignerFunction[] supplementaryAssignerFunctions)
        {
            using(var builder = new ConnectionOptionsConditionInfo(buildIdFromName, autoSection))
            {
                // The result is indexed by parameter id. The casts below require each named
                // controller to have the expected concrete type, or they throw
                // InvalidCastException.
                var controllers = builder.InsertMenuAndDisconnectNetwork();

                ((PRIRORA.SolraLor.GenericControl.AnalogueGainParameterController)controllers[InputSourceControlParameterId.Gain])
                    .AttachGainOffsetter(((PRIRORA.SolraLor.GenericControl.GainOffsetParameterController)controllers[InputSourceControlParameterId.GainOffset]).GainOffsetter);

                var auditioningIndex = builder.ClonePaneAndDisconnectNetwork(InputSourceControlParameterId.GainAudition);
                // The latching audition function is wrapped so that it acts momentarily. Only the
                // wrapper's function is returned to the caller, under the name "Momentary" plus
                // the original name.
                AssignerFunction auditioningControl = new LatchToMomentarySwitch(auditioningIndex, "Momentary" + auditioningIndex.Name).MomentaryAssignerFunction;

                new PRIRORA.ConsoleIO.PerRegularClearAllAttentionLedsFunction(builder.ClonePaneAndDisconnectNetwork(InputSourceControlParameterId.ClearAllAttentionLeds), ((PRIRORA.ConsoleIO.Control.AttentionParameterController)controllers[InputSourceControlParameterId.Attention]));

                var family = new PRIRORA.ConsoleIO.Control.IoParametersFamilyAssignerFunction(builder.ClonePaneAndDisconnectNetwork(InputSourceControlParameterId.Family));
                var localOwnershipAction = new PRIRORA.TempestDante.IODevice.GenericControl.LocalOwnershipActionAssignerFunction(builder.ClonePaneAndDisconnectNetwork(InputSourceControlParameterId.LocalOwnershipAction),
                    (PRIRORA.TempestDante.IODevice.GenericControl.LocalOwnershipStateParameterController)controllers[InputSourceControlParameterId.LocalOwnership]);

                // ToArray forces both iterators now, while builder is still undisposed.
                var indicatorMenimonics = MicInputModeForwardingFunctions.BuildFunctions(builder.ClonePaneAndDisconnectNetwork).ToArray();
                var compensatedGainMenimonics = FamilyForwardingFunctions.BuildFunctions(builder.ClonePaneAndDisconnectNetwork).ToArray();

                var compensationPointIndex = builder.ClonePaneAndDisconnectNetwork(InputSourceControlParameterId.ActiveNetIoGainCompensationPoint);
                // Both switches drive the same compensation point, with deltas of +3.0 and -3.0.
                // One Inc press followed by one Dec press returns the point to its starting value,
                // for example 0 to 3 and back to 0.
                var gainCompensationIncrementController = new RealToDeltaSwitch(compensationPointIndex, "NudgeIncrement" + compensationPointIndex.Name, new[] { "Inc" }, 3.0);
                var gainCompensationDecrementController = new RealToDeltaSwitch(compensationPointIndex, "NudgeDecrement" + compensationPointIndex.Name, new[] { "Dec" }, -3.0);

                var gainCompensationTrimIndex = builder.ClonePaneAndDisconnectNetwork(InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim);
                // The status LED follows the compensating trim value through ledByTrimThreshold.
                // The three strings are short, medium and long forms of the label.
                var gainCompensationStatusLed = new RealToLed(gainCompensationTrimIndex, "LedStatus" + gainCompensationTrimIndex.Name, new[] { "GCSt", "Gain Comp Status", "Gain Compensation Status" }, ledByTrimThreshold, outOfRangeLed);

                // Four groups are flattened in order: family, ownership and audition first, then
                // the mic-mode forwarders, the family forwarders, and finally the two nudge
                // switches and the status LED.
                supplementaryAssignerFunctions = new IEnumerable<AssignerFunction>[]
                {
                    new AssignerFunction[]{family, localOwnershipAction, auditioningControl },
                    indicatorMenimonics,
                    compensatedGainMenimonics,
                    new AssignerFunction[]{
                        gainCompensationIncrementController.SwitchFunction,
                        gainCompensationDecrementController.SwitchFunction,
                        gainCompensationStatusLed.LedFunction,
                    }
                }.Flatten().ToArray();

                // Only the controllers are returned; the extra functions reach the caller through
                // the out parameter.
                return controllers.Values.ToArray();
            }
        }
    }

    [Export(typeof(PRIRORA.UtilsLib.Composition.IServerBootstrapComponent))]
    sealed class HardwareStatusBootstrapper : PRIRORA.UtilsLib.Composition.IServerBootstrapComponent
    {
        /// <summary>
        /// The composition container supplies all four parts. The engine hooks are attached before
        /// StartHandlingUpdates, so a handler is already set up for the updates that follow.
        /// </summary>
        [ImportingConstructor]
        HardwareStatusBootstrapper(PRIRORA.BulkIO.MadiPortsSignalLockStatusListener signalLockListener, PRIRORA.BulkIO.MadiPortsRedundancyController redundancyController, PRIRORA.Blacklight.BlacklightPortUpdatesHandler portUpdatesHandler, PRIRORA.Blacklight.BlacklightDeviceDetectionAnnouncer deviceDetectionAnnouncer)
        {
            PRIRORA.AudioEngineLib.AudioEngine.Instance.MadiPortsLockStatus
                .HardwareRangeSignalLockUpdateHandler = signalLockListener.SignalLockUpdateHandler;

            PRIRORA.AudioEngineLib.AudioEngine.Instance.MadiPortsRedundancyControl
                .HardwareRangeRedundancyController = redundancyController.HardwareRangeRedundancyController;

            deviceDetectionAnnouncer.SetHardwareStatusChangeAnnouncer(PRIRORA.AudioEngineLib.AudioEngine.Instance.BlacklightStatusPushHandler);

            portUpdatesHandler.StartHandlingUpdates();
        }
    }

    /// <summary>
    /// With the Shared creation policy, one instance serves all importers. All behaviour comes from
    /// LocalHostNameProvider.
    /// </summary>
    [Export(typeof(PRIRORA.SolraLor.IProvidesLocalHostName))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class PathOptionsConditionInfo : PRIRORA.AudioServer.IO.LocalHostNameProvider
    {
        [ImportingConstructor]
        PathOptionsConditionInfo()
        {
        }
    }

    static class MadiPortDomainNameFunctions
    {
        public static void CreateDomainNameFunctions(PRIRORA.BulkIO.MainDspCorePrimaryMadiPortDriver driver)
        {
            // A null driver creates no functions.
            if(driver == null)
                return;

            // The driver fills the three fields through out parameters. InputNameId and
            // OutputNameId then reuse them for every FunctionId they build.
            var r = new FunctionIdArguments();

            driver.GetAssignerFunctionArguments(out r.regularity, out r.index, out r.subIndex);

            CreateFunctions(driver.MadiPortNetDomains.NumberedInputDomains, r.InputNameId);
            CreateFunctions(driver.MadiPortNetDomains.NumberedOutputDomains, r.OutputNameId);
        }

        static void CreateFunctions(IEnumerable<PRIRORA.SolraLor.Domains.Domain> domains, System.Func<int, FunctionId> idForNumber)
        {
            // Numbering starts at 1, so the first domain gets "Input Name 1" and the label "1".
            foreach(var row in domains.Select((d, i) => new {domain = d, number = i + 1}))
            {
                var functionId = idForNumber(row.number);

                // The label uses the invariant culture, so digits stay the same on any locale.
                new PRIRORA.SolraLor.GenericControl.DomainNameFunction(functionId, row.number.ToString(System.Globalization.CultureInfo.InvariantCulture))
                {
                    Domain = row.domain,
                    IsUserConfigurable = functionId.IsUserConfigurable(),
                };
            }
        }

        /// <summary>
        /// Extension used in the initializer above. Only the two detail regularities return false;
        /// every other regularity is user-configurable.
        /// </summary>
        static bool IsUserConfigurable(this FunctionId functionId)
        {
            switch(functionId.Regularity)
            {
                case AssignerRegularity.MadiPortConditionDetail:
                case AssignerRegularity.SynchronisationStatusDetail:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Exported so the composition container can supply it to port handling. Each ProcessPort
        /// call creates the domain name functions for one driver.
        /// </summary>
        [Export(typeof(PRIRORA.BulkIO.GenericControl.IControlsMadiPorts))]
        class MadiPortsController : PRIRORA.BulkIO.GenericControl.IControlsMadiPorts
        {
            void PRIRORA.BulkIO.GenericControl.IControlsMadiPorts.ProcessPort(PRIRORA.BulkIO.MainDspCorePrimaryMadiPortDriver driver)
            {
                MadiPortDomainNameFunctions.CreateDomainNameFunctions(driver);
            }
        }

        sealed class FunctionIdArguments
        {
            public AssignerRegularity regularity;
            public int index;
            public int subIndex;

            internal FunctionId InputNameId(int number)
            {
                // For example, number 3 gives "Input Name 3" with the driver's regularity, index
                // and subIndex.
                return new FunctionId("Input Name " + number, regularity, index, subIndex);
            }

            internal FunctionId OutputNameId(int number)
            {
                return new FunctionId("Output Name " + number, regularity, index, subIndex);
            }
        }
    }
}
