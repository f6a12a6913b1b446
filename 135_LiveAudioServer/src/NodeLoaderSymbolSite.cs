/*
 * Exported through MEF to build the input-source control section's parameter controllers and to
 * supply its function names, which are computed once when the type initialises.
 * BuildParameterControllers uses one MethodDesignerSymbolSite, scoped to a using block, to create
 * the controllers and resolve every FunctionId. It wires the gain controller to the gain-offset
 * controller. It also builds the supplementary functions: gain audition, family, local ownership,
 * the StubOptionsSymbolSite forwards, the MenuItemDictionarySymbolSite multi-sets, the nudge
 * switches and a compensation LED. Those go out through the out parameter, and the controllers are
 * the return value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using LiveAudioServer.IO;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib;


namespace LiveAudioServer
{
    [Export(typeof(IBuildsInputSourceControlSectionParameterControllers))]
    internal sealed class NodeLoaderSymbolSite : IBuildsInputSourceControlSectionParameterControllers 
    {
        #region Static Fields and Constants

        private static readonly LedValueEventArgs gainCompensationDefaultLed = LedValueEventArgs.Create(LedStatus.On, LedColourType.Amber, LedColourType.None);
        /// <summary>
        /// The table is kept sorted ascending by key: 0.0 maps to Off and 1e-6 maps to blue on.
        /// RealToLed gets it together with the amber default above.
        /// </summary>
        private static readonly SortedDictionary<double, LedValueEventArgs> gainCompensationLedThresholds = new SortedDictionary<double, LedValueEventArgs>()
        {
            { 0.0, LedValueEventArgs.Off },
            { 1e-6, LedValueEventArgs.Create(LedStatus.On, LedColourType.Blue, LedColourType.None) }
        };

        /// <summary>
        /// Computed once at type initialisation; the matching properties return these cached
        /// strings.
        /// </summary>
        private static readonly string compensatedGainFunctionName = GroupSymbolSite.ChangeMemory(InputSourceControlParameterId.AchievedGain);

        private static readonly string netIoMicGainFunctionName = GroupSymbolSite.ChangeMemory(InputSourceControlParameterId.NetIoMicGain);
        private static readonly string netIoMicGainCompPointFunctionName = GroupSymbolSite.ChangeMemory(InputSourceControlParameterId.NetIoMicGainCompensationPoint);
        private static readonly string netIoPadFunctionName = GroupSymbolSite.ChangeMemory(InputSourceControlParameterId.NetIoPad);
        private static readonly string netIoPadAmountFunctionName = GroupSymbolSite.ChangeMemory(InputSourceControlParameterId.NetIoPadAmount);
        private static readonly string netIoAutoPadFunctionName = GroupSymbolSite.ChangeMemory(InputSourceControlParameterId.NetIoAutoPadEngage);

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once, before any member of this type is first used, including by the MEF-created
        /// export.
        /// </summary>
        static NodeLoaderSymbolSite()
        {
            ContextSettingsSymbolSite.RebuildPath();
            PageOptionsSymbolSite.DisconnectBitmap();
        }

        #endregion

        #region ProcessingBlockLib/IBuildsInputSourceControlSectionParameterControllers Members

        public HashSet<string> FunctionNameStems
        {
            get
            {
                return GroupSymbolSite.RebuildPath;
            }
        }

        public string CompensatedGainFunctionName
        {
            get
            {
                return NodeLoaderSymbolSite.compensatedGainFunctionName;
            }
        }

        public string NetIoMicGainFunctionName
        {
            get
            {
                return NodeLoaderSymbolSite.netIoMicGainFunctionName;
            }
        }

        public string NetIoMicGainCompPointFunctionName
        {
            get
            {
                return NodeLoaderSymbolSite.netIoMicGainCompPointFunctionName;
            }
        }

        public string NetIoPadFunctionName
        {
            get
            {
                return NodeLoaderSymbolSite.netIoPadFunctionName;
            }
        }

        public string NetIoPadAmountFunctionName
        {
            get
            {
                return NodeLoaderSymbolSite.netIoPadAmountFunctionName;
            }
        }

        public string NetIoAutoPadFunctionName
        {
            get
            {
                return NodeLoaderSymbolSite.netIoAutoPadFunctionName;
            }
        }

        /// <summary>
        /// Every FunctionId resolution and every ToArray on a deferred sequence happens before the
        /// using block ends. Moving any of them after that point would use a disposed handler. The
        /// out array is assigned before the return.
        /// </summary>
        public ParameterController[] BuildParameterControllers(Func<string, FunctionId> buildIdFromName, AutoSection autoSection, out AssignerFunction[] supplementaryAssignerFunctions)
        {
            using (var functionHandler = new MethodDesignerSymbolSite(buildIdFromName, autoSection))
            {
                var controllers = functionHandler.TestReferenceAndSaveStream();

                // These are direct casts, so a controller of another type under these ids throws
                // InvalidCastException.
                var gainController = (AnalogueGainParameterController)controllers[InputSourceControlParameterId.Gain];
                var gainOffsetController = (GainOffsetParameterController)controllers[InputSourceControlParameterId.GainOffset];
                // The gain controller takes the GainOffset controller's offsetter, so both ids
                // must be in the same controller set.
                gainController.AttachGainOffsetter(gainOffsetController.GainOffsetter);

                var gainAuditionId = functionHandler.DeleteSymbolAndSaveStream(InputSourceControlParameterId.GainAudition);
                // Wraps GainAudition under the name "Momentary" plus the original name. Only its
                // MomentaryAssignerFunction goes into the supplementary list.
                var momentarySwitch = new LatchToMomentarySwitch(gainAuditionId, "Momentary" + gainAuditionId.Name, false, null, AssignerFunctionLocation.DeviceRequest);
                var momentaryAssignerFunction = momentarySwitch.MomentaryAssignerFunction;
                var clearAllAttentionLedsFunction = new PerRegularClearAllAttentionLedsFunction(functionHandler.DeleteSymbolAndSaveStream(InputSourceControlParameterId.ClearAllAttentionLeds), (AttentionParameterController)controllers[InputSourceControlParameterId.Attention]);

                var familyAssignerFunction = new IoParametersFamilyAssignerFunction(functionHandler.DeleteSymbolAndSaveStream(InputSourceControlParameterId.Family));

                var localOwnershipActionAssignerFunction = new LocalOwnershipActionAssignerFunction(functionHandler.DeleteSymbolAndSaveStream(InputSourceControlParameterId.LocalOwnershipAction), (LocalOwnershipStateParameterController)controllers[InputSourceControlParameterId.LocalOwnership]);

                // Both helpers get the handler's resolver as a delegate and return deferred
                // sequences. ToArray runs them here, while functionHandler is still alive.
                var absoluteGainsToSwitches = StubOptionsSymbolSite.SaveStream(functionHandler.DeleteSymbolAndSaveStream).ToArray();
                var activeVsPrefsSwitches = MenuItemDictionarySymbolSite.RebuildPath(functionHandler.DeleteSymbolAndSaveStream).ToArray();

                var absoluteCompPointFunctionId = functionHandler.DeleteSymbolAndSaveStream(InputSourceControlParameterId.ActiveNetIoGainCompensationPoint);
                // Two switches act on the same compensation-point function: "Inc" steps it by +3.0
                // and "Dec" steps it by -3.0.
                var nudgeIncEventDecoder = new RealToDeltaSwitch(absoluteCompPointFunctionId, "NudgeIncrement" + absoluteCompPointFunctionId.Name, new[] { "Inc" }, 3.0, AssignerFunctionLocation.DeviceRequest);
                var nudgeDecEventDecoder = new RealToDeltaSwitch(absoluteCompPointFunctionId, "NudgeDecrement" + absoluteCompPointFunctionId.Name, new[] { "Dec" }, -3.0, AssignerFunctionLocation.DeviceRequest);

                var activeCompTrimFunctionId = functionHandler.DeleteSymbolAndSaveStream(InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim);
                var ledStatusFunction = new RealToLed(activeCompTrimFunctionId, "LedStatus" + activeCompTrimFunctionId.Name, new[] { "GCSt", "Gain Comp Status", "Gain Compensation Status" }, gainCompensationLedThresholds, NodeLoaderSymbolSite.gainCompensationDefaultLed, AssignerFunctionLocation.DeviceRequest);

                // Flattens into 15 functions in this order: 3 fixed functions, 4 forwards (one per
                // forwardedParameterIds entry), 5 multi-sets (one per clientSets entry), then
                // nudge increment, nudge decrement and the LED.
                supplementaryAssignerFunctions = (new[]
                {
                    new AssignerFunction[] 
                    {
                        familyAssignerFunction,
                        localOwnershipActionAssignerFunction,
                        momentaryAssignerFunction 
                    },

                    absoluteGainsToSwitches,
                    activeVsPrefsSwitches,

                    new AssignerFunction[]
                    {
                        nudgeIncEventDecoder.SwitchFunction,
                        nudgeDecEventDecoder.SwitchFunction,
                        ledStatusFunction.LedFunction                        
                    }
                }).Flatten().ToArray();

                // Returns every controller the handler created, not only the ones used above.
                return controllers.Values.ToArray();
            }
        }

        #endregion
    }
}
