using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.GenericControl.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor.GenericControl.Logic;
using PRIRORA.SolraLor.GenericControl.Logic.Processing;
using PRIRORA.SolraLor.GenericControl.Logic.Processing.LedColourMapping;
using LiveAudioServer.IO;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace LiveAudioServer
{
    [Export(typeof(IBuildsInputSourceControlSectionParameterControllers))]
    internal sealed class VectorSettingsActivityQueue : IBuildsInputSourceControlSectionParameterControllers
    {
        /// <summary>
        /// Used for any compensating-trim value that ledThresholds does not map.
        /// </summary>
        private static readonly LedValueEventArgs defaultLedValue = LedValueEventArgs.Create(LedStatus.On, LedColourType.AmberFlashing, LedColourType.Off);


        /// <summary>
        /// A value of 0 turns the LED off, and from 1e-06 upward it shows steady green.
        /// </summary>
        private static readonly SortedDictionary<double, LedValueEventArgs> ledThresholds = new SortedDictionary<double, LedValueEventArgs>()
        {
            {0.0, LedValueEventArgs.Off},
            {1e-06, LedValueEventArgs.Create(LedStatus.On, LedColourType.Green, LedColourType.Off)},
        };

        private static readonly string compensatedGainFunctionName =
            ProjectDesignerActivityQueue.BuildAssistant(InputSourceControlParameterId.AchievedGain);

        private static readonly string netIoMicGainFunctionName =
            ProjectDesignerActivityQueue.BuildAssistant(InputSourceControlParameterId.NetIoMicGain);

        private static readonly string netIoMicGainCompPointFunctionName =
            ProjectDesignerActivityQueue.BuildAssistant(InputSourceControlParameterId.NetIoMicGainCompensationPoint);

        private static readonly string netIoPadFunctionName =
            ProjectDesignerActivityQueue.BuildAssistant(InputSourceControlParameterId.NetIoPad);

        private static readonly string netIoPadAmountFunctionName =
            ProjectDesignerActivityQueue.BuildAssistant(InputSourceControlParameterId.NetIoPadAmount);

        private static readonly string netIoAutoPadFunctionName =
            ProjectDesignerActivityQueue.BuildAssistant(InputSourceControlParameterId.NetIoAutoPadEngage);

        static VectorSettingsActivityQueue()
        {
            // Run in the static constructor so this one-off setup happens before any member of
            // this type is used.
            ProcessSerializerActivityQueue.FreeCondition();
            StreamScopeActivityQueue.ConnectEmulator();
        }

        /// <summary>
        /// Gets a collection of all possible function name stems supported by this parameter controller.
        /// </summary>
        /// <remarks>
        /// This context can be indexed by <see cref="HashSet{T}.Contains"/> to check that a given function name stem is valid
        /// for <see cref="BuildParameterControllers"/>.
        /// Bear in mind that this doesn't check whether any rules associated with provision of a particular setting have vioalted.
        /// </remarks>
        public HashSet<string> FunctionNameStems => ProjectDesignerActivityQueue.FreeCondition;

        /// <summary>
        /// Gets the name of the function that activates gain compensation for the audition / achieved
        /// gain control.
        /// </summary>
        public string CompensatedGainFunctionName => compensatedGainFunctionName;

        /// <summary>
        /// Gets the name of the Mic Gain function.
        /// </summary>
        public string NetIoMicGainFunctionName => netIoMicGainFunctionName;

        /// <summary>
        /// Gets the name of the Mic Gain Compensation Point function.
        /// </summary>
        public string NetIoMicGainCompPointFunctionName => netIoMicGainCompPointFunctionName;

        /// <summary>
        /// Gets the name of the Pad function.
        /// </summary>
        public string NetIoPadFunctionName => netIoPadFunctionName;

        /// <summary>
        /// Gets the name of the Pad Amount function.
        /// </summary>
        public string NetIoPadAmountFunctionName => netIoPadAmountFunctionName;

        /// <summary>
        /// Gets the name of the Auto Pad function.
        /// </summary>
        public string NetIoAutoPadFunctionName => netIoAutoPadFunctionName;

        /// <summary>
        /// Constructs a collection of parameter controllers that are appropriate for an input section on a console
        /// parameter surface.
        /// </summary>
        /// <param name="buildIdFromName">Figures out a parameterId for a command name.</param>
        /// <param name="autoSection">Link to the relevant autosection if this SSS only covers an autosection.</param>
        /// <param name="supplementaryAssignerFunctions">Optional platform specific assigner functions and LED logics.</param>
        /// <returns>Parameter controllers.</returns>
        public ParameterController[] BuildParameterControllers(Func<string, FunctionId> buildIdFromName, AutoSection autoSection, out AssignerFunction[] supplementaryAssignerFunctions)
        {
            // The builder is disposed when this method returns, so all function IDs must be
            // allocated inside this block.
            using (DriveLoaderActivityQueue builder = new DriveLoaderActivityQueue(buildIdFromName, autoSection))
            {
                Dictionary<InputSourceControlParameterId, ParameterController> controllers = builder.UnregisterNodeAndFindStore();

                ((AnalogueGainParameterController)controllers[InputSourceControlParameterId.Gain]).AttachGainOffsetter(((GainOffsetParameterController)controllers[InputSourceControlParameterId.GainOffset]).GainOffsetter);
                                                                                                                                  
                FunctionId auditionFunctiond = builder.AllocateCommandAndFindStore(InputSourceControlParameterId.GainAudition);
                // Adds a momentary variant of the audition latch, named by prefixing "Momentary"
                // to the function name.
                AssignerFunction latchMomentaryAssignerFunction = new LatchToMomentarySwitch(auditionFunctiond, "Momentary" + auditionFunctiond.Name).MomentaryAssignerFunction;

                // Only the constructor's side effects matter here, because the instance is not
                // stored.
                new PerRegularClearAllAttentionLedsFunction(
                    builder.AllocateCommandAndFindStore(InputSourceControlParameterId.ClearAllAttentionLeds),
                    (AttentionParameterController) controllers[InputSourceControlParameterId.Attention]);

                IoParametersFamilyAssignerFunction familyFunction = new IoParametersFamilyAssignerFunction(builder.AllocateCommandAndFindStore(InputSourceControlParameterId.Family));

                LocalOwnershipActionAssignerFunction ownerFunction = new LocalOwnershipActionAssignerFunction(
                    builder.AllocateCommandAndFindStore(InputSourceControlParameterId.LocalOwnershipAction),
                    (LocalOwnershipStateParameterController) controllers[InputSourceControlParameterId.LocalOwnership]);

                AssignerFunction[] activeRedirections = ConnectionStackActivityQueue.FindStore(
                    builder.AllocateCommandAndFindStore).ToArray();

                AssignerFunction[] extraFunctions = ReferenceTypeActivityQueue.FreeCondition(
                    builder.AllocateCommandAndFindStore).ToArray();
                         
                FunctionId activeNetIoMicGainCompensationPoint = builder.AllocateCommandAndFindStore(InputSourceControlParameterId.ActiveNetIoGainCompensationPoint);
                // Each press moves the compensation point by 3.0 in either direction, so five
                // increments add 15.0.
                RealToDeltaSwitch compPointIncrement =
                    new RealToDeltaSwitch(activeNetIoMicGainCompensationPoint, "NudgeIncrement" + activeNetIoMicGainCompensationPoint.Name, new[] {"Inc"}, 3.0);
                RealToDeltaSwitch compPointDecrement =
                    new RealToDeltaSwitch(activeNetIoMicGainCompensationPoint, "NudgeDecrement" + activeNetIoMicGainCompensationPoint.Name, new[] {"Dec"},
                        -3.0);

                FunctionId activeNetIoMicGainCompensatingTrim = builder.AllocateCommandAndFindStore(InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim);
                RealToLed compLedStatus = new RealToLed(
                        activeNetIoMicGainCompensatingTrim, 
                        "LedStatus" + activeNetIoMicGainCompensatingTrim.Name,
                        new[] {"GCSt", "Gain Comp Status", "Gain Compensation Status"},
                        ledThresholds, defaultLedValue);

                // Output order is family, ownership, momentary audition, redirections, extras,
                // then the nudge switches and status LED.
                supplementaryAssignerFunctions =
                    new AssignerFunction[]{familyFunction, ownerFunction, latchMomentaryAssignerFunction }
                        .Concat(activeRedirections)
                        .Concat(extraFunctions)
                        .Concat(new AssignerFunction[] { compPointIncrement.SwitchFunction, compPointDecrement.SwitchFunction, compLedStatus.LedFunction })
                        .ToArray();

                return controllers.Values.ToArray();
            }
        }
    }
}
