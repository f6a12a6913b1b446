/*
 * Drives one FFT overlay DSP process whose Id, left and right input routes, offset and speed
 * follow whichever overlay controller is active. Controllers register here: masters receive
 * sequential Ids and are filed by controller type and key, while slaves are filed by key only.
 * BuildProcess later uses these maps to turn on a chosen controller's select switch. FreeSymbol
 * makes one controller active by moving the offset and route event subscriptions to it, then
 * pushes its values to the process. The process is allocated from and freed back to the FFT
 * overlay pool, and each write to it happens under the previousSession lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class MenuSerializer : ControlInfo
    {
        public static readonly SeverityTraceSource queryHeader = new SeverityTraceSource("FFTOverlayBlock");
        public new const int lockSet = 2;
        public const int rootHandler = 0;
        private readonly FormLayout speedFunction;
        private ActivatorProvider activeController;

        /// <summary>
        /// controllerLock guards activeController and its subscriptions. registerLock guards Id
        /// allocation and the masters registry.
        /// </summary>
        private readonly object controllerLock = new object();
        private readonly object registerLock = new object();
        /// <summary>
        /// Holds master select switches grouped by controller type, then by regularity and regular.
        /// The constructor adds an empty map for each non-zero type, so switches of any other type
        /// are never filed.
        /// </summary>
        private readonly Dictionary<FftOverlayControllerType, Dictionary<RegularAndRegularity, TeltanexTable>> mastersByType =
            new Dictionary<FftOverlayControllerType, Dictionary<RegularAndRegularity, TeltanexTable>>();
        private readonly Dictionary<RegularAndRegularity, TeltanexTable> slaves = new Dictionary<RegularAndRegularity, TeltanexTable>();
        /// <summary>
        /// The last Id handed out. Ids start at 1, so an Id of 0 means the controller has not been
        /// registered.
        /// </summary>
        private int lastId = 0;
        private readonly TextFileScope allSwitchesOffFunction;
        private readonly ReadonlyEnumAssignerFunction<FftOverlayControllerType> controllerTypeFunction;
        private readonly IntercancelSet contendersSet = new IntercancelSet(true);

        public MenuSerializer(AssignerRegularity regularity = AssignerRegularity.FrontOfHouseAssigner, int regular = 0
            , AutoSection autoSection = AutoSection.Track53)
            : base(regularity, regular, autoSection, LedColourType.CabGreen, true, false)
        {
            StoreFunction(speedFunction = new FormLayout("FFTOverlaySpeed", regularity, regular, 0, this));
            CreateSpeedSwitches();
            StoreAssignerFunction(controllerTypeFunction = new ReadonlyEnumAssignerFunction<FftOverlayControllerType>("FFTOverlayControllerType", regularity, regular, 0));
            StoreFunction(allSwitchesOffFunction = new TextFileScope("FftOverlayAllSwitchesOff", regularity, regular, 0, FftOverlayContendersSet, this));
            // TestDeployment acts only while this default function is on.
            FftOverlayContendersSet.SetDefaultFunction(allSwitchesOffFunction);
            new NodeConverter("FFTOverlaySlotFreqs", regularity, regular, 0);
            StoreAssignerFunction(new TreeNodeService("FftOverlaySelectController", regularity, regular, 0, this));
            AddResetFunction("FFTOverlayReset");
            
            //Cast the values and check that the target type isn't 0
            foreach (var type in Enum.GetValues(typeof(FftOverlayControllerType)).Cast<FftOverlayControllerType>().Where(value => (uint)value != 0))
                mastersByType.Add(type, new Dictionary<RegularAndRegularity, TeltanexTable>());
        }

        /// <summary>
        /// Views the base wrapper as the overlay process. Reads return null if the wrapper holds
        /// anything else.
        /// </summary>
        private FftOverlayProcess OverlayProcess
        {
            get => wrapperEnabled as FftOverlayProcess;
            set => wrapperEnabled = value;
        }
        
        public IntercancelSet FftOverlayContendersSet => contendersSet;

        /// <summary>
        /// Under registerLock, a controller whose Id is zero takes the next Id, so the first three
        /// become 1, 2 and 3. A controller that already has an Id is left unchanged. A controller
        /// with a non-zero type also has its select switch filed under that type and its key. An
        /// unlisted type returns without filing, and a second switch with the same key makes Add
        /// throw.
        /// </summary>
        public void ExtractGroup(ActivatorProvider controller)
        {
            lock (registerLock)
            {
                if(controller.Id is 0)
                {
                    lastId++;
                    controller.Id = lastId;
                    if (controller.Type is not 0)
                    {
                        var cvgSwitch = controller.SelectIntercancellingFunction;
                        var key = new RegularAndRegularity(cvgSwitch.GenericAssignerFunction.Regularity, cvgSwitch.GenericAssignerFunction.Regular);
                        mastersByType.TryGetValue(controller.Type, out var masters);
                        if (masters is null) return;
                        masters.Add(key, cvgSwitch);
                    }
                }
            }
        }

        /// <summary>
        /// Files the select switch by key only when the switch's own regularity is a slave
        /// regularity. A repeated key makes Add throw.
        /// </summary>
        public void RebuildVector(ActivatorProvider controller)
        {
            var cvgSwitch = controller.SelectIntercancellingFunction;
            if (AssignerRegularityHelper.IsSlaveRegularity(cvgSwitch.GenericAssignerFunction.Regularity))
            {
                var key = new RegularAndRegularity(cvgSwitch.GenericAssignerFunction.Regularity, cvgSwitch.GenericAssignerFunction.Regular);
                slaves.Add(key, cvgSwitch);
            }
        }

        /// <summary>
        /// Under controllerLock, the previous controller's handlers are removed before the new
        /// one's are added. This means only one controller feeds the overlay, and calling again
        /// with the same controller doesn't double its handlers. The offset and routes are then
        /// pushed outside that lock.
        /// </summary>
        public void FreeSymbol(ActivatorProvider controller)
        {
            lock(controllerLock)
            {
                if(activeController != null)
                {
                    activeController.childKeywords -= OnOffsetChanged;
                    activeController.previousCategory -= OnRoutesChanged;
                }
                activeController = controller;
                activeController.childKeywords += OnOffsetChanged;
                activeController.previousCategory += OnRoutesChanged;
                controllerTypeFunction.SendEnumValueToDisplays(activeController.Type);
            }
            AllocateFile(controller.HideToolbox());
            BuildTemplate();
        }

        private bool IsContender(IntercancellingBoolGenericFunction function)
        {
            return FftOverlayContendersSet.IntercancellingFunctions.Contains(function);
        }

        /// <summary>
        /// Both handlers check the sender, so events from a controller that is no longer active are
        /// ignored.
        /// </summary>
        private void OnOffsetChanged(object sender, RealValueEventArgs e)
        {
            if (sender == activeController) AllocateFile(e.RealValue);
        }

        private void OnRoutesChanged(object sender, EventArgs e)
        {
            if (sender == activeController) BuildTemplate();
        }

        private void CreateSpeedSwitches()
        {
            new EnumToSwitch<FftAnalyserSpeed>(speedFunction.GenericAssignerFunction.Id, "FFTOverlaySpeedSlow", new[] { "Slow", }, FftAnalyserSpeed.Slow);
            new EnumToSwitch<FftAnalyserSpeed>(speedFunction.GenericAssignerFunction.Id, "FFTOverlaySpeedFast", new[] { "Fast", }, FftAnalyserSpeed.Fast);
            new EnumToSwitch<FftAnalyserSpeed>(speedFunction.GenericAssignerFunction.Id, "FFTOverlaySpeedImpulse", new[] { "Imp", }, FftAnalyserSpeed.Impulse);
        }

        /// <summary>
        /// Takes a process from the FFT overlay pool while holding previousSession.
        /// </summary>
        protected override void UncheckXmlFile()
        {
            lock (previousSession)
            {
                OverlayProcess = AddCommand.FftOverlays.Allocate();
            }
        }

        /// <summary>
        /// Returns the process to the pool and clears it. Later writes then find null and do
        /// nothing.
        /// </summary>
        protected override void ChangeConnection()
        {
            lock (previousSession)
            {
                if (OverlayProcess != null) AddCommand.FftOverlays.Free(OverlayProcess);
                OverlayProcess = null;
            }
        }

        /// <summary>
        /// Maps the speed switch to a DSP value: Slow is 0, Fast is 1 and Impulse is 2. Any other
        /// value writes 0 and traces an error.
        /// </summary>
        public void EnableCondition()
        {
            lock (previousSession)
            {
                if (OverlayProcess == null) return;

                var guiValue = speedFunction.CurrentEnumValue.EnumValue;
                int speed;
                switch (guiValue)
                {
                    case FftAnalyserSpeed.Slow:
                        speed = 0;
                        break;
                    case FftAnalyserSpeed.Fast:
                        speed = 1;
                        break;
                    case FftAnalyserSpeed.Impulse:
                        speed = 2;
                        break;
                    default:
                        speed = 0;
                        queryHeader.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "FftOverlayProcessingBlock.UpdateSpeed(): ERROR: Invalid guiSpeed {0}", guiValue);
                        break;
                }
                if (OverlayProcess != null)
                {
                    OverlayProcess.Speed = speed;
                    queryHeader.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "FftOverlayProcessingBlock.UpdateSpeed() called for \"{0} {1}\". GUI value {2}, written DSP value speed={3}",
                        base.Regularity, base.Regular, guiValue, speed);
                }
            }
        }

        /// <summary>
        /// Writes the offset as a float when a process exists. Otherwise the value is not kept;
        /// FreeSymbol pushes the current offset again when a controller becomes active.
        /// </summary>
        public void AllocateFile(double offset)
        {
            lock (previousSession)
            {
                if (OverlayProcess != null)
                {
                    OverlayProcess.Offset = (float)offset;
                    MenuSerializer.queryHeader.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "FftOverlayProcessingBlock.UpdateOffset called for \"{0} {1}\". Offset= {2}", base.Regularity, base.Regular, offset);
                }
            }
        }

        /// <summary>
        /// Nothing is written when there is no process, no active controller, or an active
        /// controller whose Id is still 0. Otherwise the controller's BuildEmulator routes and its
        /// Id go to the process. A master with a single slave therefore sends SILENCE on the right.
        /// </summary>
        public void BuildTemplate()
        {
            lock (previousSession)
            {
                if (OverlayProcess != null)
                {
                    var processingBlock = activeController;
                    if (processingBlock == null || processingBlock.Id == 0) return;
                    processingBlock.BuildEmulator(out var inputRouteL, out var inputRouteR);
                    OverlayProcess.SetInputAndId(processingBlock.Id, inputRouteL, inputRouteR);
                    queryHeader.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "FftOverlayProcessingBlock.UpdateInputRoutes(int Id, int inputRouteL, int inputRouteR) called for \"{0} {1}\". inputRouteL ={2}, inputRouteR ={3}, Id= {4}", base.Regularity, base.Regular, inputRouteL, inputRouteR, processingBlock.Id);
                }
            }
        }

        /// <summary>
        /// Acts only while the all switches off function is on. It detaches the active controller,
        /// shows Undefined as the controller type, and sets the process to Id 0 with SILENCE on
        /// both inputs.
        /// </summary>
        public void TestDeployment()
        {
            if (allSwitchesOffFunction.CurrentBoolValue.BoolValue)
            {
                lock (controllerLock)
                {
                    if (activeController != null)
                    {
                        activeController.childKeywords -= OnOffsetChanged;
                        activeController.previousCategory -= OnRoutesChanged;
                    }
                    activeController = null;
                    controllerTypeFunction.SendEnumValueToDisplays(FftOverlayControllerType.Undefined);
                }

                lock (previousSession)
                    OverlayProcess?.SetInputAndId(0, FixedRoutes.SILENCE, FixedRoutes.SILENCE);
            }
        }
        
        /// <summary>
        /// Turns on a registered select switch found by key. For a master key, the switch must be
        /// filed under the given controller type and still be in the contenders set. A slave key is
        /// looked up only in slaves. A regularity that is neither master nor slave, or an unknown
        /// key, does nothing.
        /// </summary>
        public void  BuildProcess(AssignerRegularity regularity, int regular, FftOverlayControllerType controllerType)
        {
            var key = new RegularAndRegularity(regularity, regular);
            if (regularity.IsMasterRegularity())
            {
                if (mastersByType.TryGetValue(controllerType, out var masters) && masters.TryGetValue(key, out var masterFunction) &&
                    IsContender(masterFunction))
                    masterFunction.ExitTextFile(BoolValueEventArgs.True);
            }
            else
            {
                if (regularity.IsSlaveRegularity() && slaves.TryGetValue(key, out var slaveFunction))
                    slaveFunction.ExitTextFile(BoolValueEventArgs.True);
            }
        }
    }
}
