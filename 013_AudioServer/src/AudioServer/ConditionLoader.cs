/*
 * Controls the central FFT overlay. It owns a DSP overlay object and a current source, and writes
 * the source's id, left/right input routes, gain offset and the chosen analyser speed to that
 * object. Sources register through LoadVector (master) or AttachConfig (slave), and DetachOutline
 * later triggers them. CleanNetwork makes one source current and subscribes to its offset and
 * route events, and RegisterBookmark drops it and routes silence. Each write to the DSP object in
 * this class happens under the inherited cancelList lock, because DisposeMenu and SaveFunction
 * allocate and free that object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using System.Diagnostics;
using PRIRORA.AudioServer.CentreSectionLib;

using PRIRORA.AudioServer.PathLib;

namespace AudioServer
{
    internal class ConditionLoader : BitmapSettings
    {
        /// <summary>
        /// Analyser speed setting: AddToolbox binds the Slow, Fast and Impulse switches to its id,
        /// and CopyControl reads its value.
        /// </summary>
        private readonly XmlFileProvider variableLength;

        private readonly object variableAvailable;
        /// <summary>
        /// Guards the id counter in LoadVector, so two sources registering at once cannot get the
        /// same id.
        /// </summary>
        private readonly object dataID;

        /// <summary>
        /// Source currently feeding the DSP overlay, or null when none is selected. It is guarded
        /// by variableAvailable, but DisposeClient reads it under cancelList.
        /// </summary>
        private PaneConverter lastUserData;
        /// <summary>
        /// Last id handed out by LoadVector; ids start at 1, so 0 means a source has not been
        /// registered.
        /// </summary>
        private int values;

        /// <summary>
        /// Master select functions per controller type, keyed by regularity and regular. The
        /// constructor gives every type except None an empty map.
        /// </summary>
        private readonly Dictionary<FftOverlayControllerType, Dictionary<RegularAndRegularity, ActionSite>> urlHeader;
        private readonly Dictionary<RegularAndRegularity, ActionSite> optionsInstance;

        /// <summary>
        /// Boolean all-switches-off function and the default of the contenders set;
        /// RegisterBookmark acts only while it is true.
        /// </summary>
        private readonly ComponentList colorInitialized;
        public static readonly SeverityTraceSource nameToken = new SeverityTraceSource("FFTOverlayBlock");
        public IntercancelSet FftOverlayContendersSet { get { return valuesMap; } }
        /// <summary>
        /// DSP overlay object held in the inherited messageList field. It is null until DisposeMenu
        /// allocates it and again after SaveFunction frees it, so each user checks for null under
        /// cancelList.
        /// </summary>
        private FftOverlayProcess FreeCondition { get { return messageList as FftOverlayProcess; } set { messageList = value; } }

        public const int valuesList = 2;
        public const int colorAvailable = 0;

        readonly ReadonlyEnumAssignerFunction<FftOverlayControllerType> firstLine;
        readonly IntercancelSet valuesMap;
        public ConditionLoader(AssignerRegularity nameToken = AssignerRegularity.PerConsole, int reasonCount = 0, AutoSection syncObjectLength = AutoSection.FftOverlay)
            : base(nameToken, reasonCount, syncObjectLength, LedColourType.White, true, false)
            {
            variableAvailable = new object();
            dataID = new object();
            urlHeader = new Dictionary<FftOverlayControllerType, Dictionary<RegularAndRegularity, ActionSite>>();
            optionsInstance = new Dictionary<RegularAndRegularity, ActionSite>();
            valuesMap = new IntercancelSet(true);

            values = 0;

            // The speed function must exist before AddToolbox runs, because AddToolbox reads its
            // id.
            StoreFunction(variableLength = new XmlFileProvider("FFTOverlaySpeed", nameToken, reasonCount, 0, this));

            AddToolbox();

            StoreAssignerFunction(firstLine = new ReadonlyEnumAssignerFunction<FftOverlayControllerType>("FFTOverlayControllerType", nameToken, reasonCount, 0, FftOverlayControllerType.None));
            StoreFunction(colorInitialized = new ComponentList("FftOverlayAllSwitchesOff", nameToken, reasonCount, 0, this.FftOverlayContendersSet, this));
            FftOverlayContendersSet.SetDefaultFunction(colorInitialized);
            new StreamHelper("FFTOverlaySlotFreqs", nameToken, reasonCount, 0);
            StoreAssignerFunction(new XmlFileScope("FftOverlaySelectController", nameToken, reasonCount, 0, this));
            AddResetFunction("FFTOverlayReset");

            // Only typed sources are stored, so None gets no map and LoadVector skips None-typed
            // sources before looking one up.
            foreach (var enumItem in Enum.GetValues(typeof(FftOverlayControllerType)).Cast<FftOverlayControllerType>().Where(x => x != FftOverlayControllerType.None))
            {
                urlHeader.Add(enumItem, new Dictionary<RegularAndRegularity, ActionSite>());
            }
        }

        /// <summary>
        /// Registers a source once, using a zero Id as the mark of a new source. It assigns the
        /// next id (the first call gives 1, the second 2), then stores a typed source's select
        /// function under its regularity and regular. Dictionary.Add throws if that key is already
        /// taken for the type.
        /// </summary>
        public void LoadVector(PaneConverter nameToken)
        {
            lock (dataID)
            {
                if (nameToken.Id == 0)
                {
                    values += 1;
                    nameToken.Id = values;

                    if (nameToken.Type != FftOverlayControllerType.None)
                    {
                        ActionSite fftOverlaySelect = nameToken.SelectIntercancellingFunction;

                        RegularAndRegularity key = new RegularAndRegularity(fftOverlaySelect.GenericAssignerFunction.Regularity, fftOverlaySelect.GenericAssignerFunction.Regular);

                        Dictionary<RegularAndRegularity, ActionSite> fftOverlays;

                        // If no map is found, the source keeps its new id but has no stored select
                        // function.
                        urlHeader.TryGetValue(nameToken.Type, out fftOverlays);

                        if(fftOverlays == null)
                        {
                            return;
                        }

                        fftOverlays.Add(key, fftOverlaySelect);
                    }
                }
            }
        }

        /// <summary>
        /// Stores a slave source's select function so DetachOutline can trigger it; sources with
        /// other regularities are ignored. Dictionary.Add throws on a repeated key.
        /// </summary>
        public void AttachConfig(PaneConverter nameToken)
        {
            ActionSite fftOverlaySelect = nameToken.SelectIntercancellingFunction;
            if (AssignerRegularityHelper.IsSlaveRegularity(fftOverlaySelect.GenericAssignerFunction.Regularity))
            {
                RegularAndRegularity key = new RegularAndRegularity(fftOverlaySelect.GenericAssignerFunction.Regularity, fftOverlaySelect.GenericAssignerFunction.Regular);
                optionsInstance.Add(key, fftOverlaySelect);
            }
        }

        /// <summary>
        /// Handlers come off the previous source before they go on the new one, so choosing the
        /// same source again leaves one subscription to each event. Outside the lock, the source's
        /// gain and routes are then pushed to the DSP object.
        /// </summary>
        public void CleanNetwork(PaneConverter nameToken)
        {
            lock (variableAvailable)
            {
                if (lastUserData != null)
                {
                    lastUserData.nextKeywords -= DetachFile;
                    lastUserData.nameInstance -= SaveEmulator;
                }
                lastUserData = nameToken;
                lastUserData.nextKeywords += DetachFile;
                lastUserData.nameInstance += SaveEmulator;
                ((EnumAssignerFunction<FftOverlayControllerType>)firstLine).SendEnumValueToDisplays(lastUserData.Type);
            }

            EnableActivity(nameToken.CopyServer());
            DisposeClient();
        }



        /// <summary>
        /// Used by DetachOutline so that it triggers a master select only when that select is one
        /// of the contenders.
        /// </summary>
        private bool ChangeRegistry(IntercancellingBoolGenericFunction nameToken)
        {
            return this.FftOverlayContendersSet.IntercancellingFunctions.Contains(nameToken);
        }

        /// <summary>
        /// Forwards an offset change to the DSP object only when the sender is the current source;
        /// the route handler below applies the same sender check.
        /// </summary>
        private void DetachFile(object nameToken, RealValueEventArgs reasonCount)
        {
            if (ReferenceEquals(nameToken, lastUserData))
            {
                EnableActivity(reasonCount.RealValue);
            }
        }

        private void SaveEmulator(object nameToken, EventArgs reasonCount)
        {
            if (ReferenceEquals(nameToken, lastUserData))
            {
                DisposeClient();
            }
        }

        private void AddToolbox()
        {
            new EnumToSwitch<FftAnalyserSpeed>(
                variableLength.GenericAssignerFunction.Id, "FFTOverlaySpeedSlow", new[] { "Slow" },
                FftAnalyserSpeed.Slow);

            new EnumToSwitch<FftAnalyserSpeed>(
               variableLength.GenericAssignerFunction.Id, "FFTOverlaySpeedFast", new[] { "Fast" },
               FftAnalyserSpeed.Fast);

            new EnumToSwitch<FftAnalyserSpeed>(
               variableLength.GenericAssignerFunction.Id, "FFTOverlaySpeedImpulse", new[] { "Imp" },
               FftAnalyserSpeed.Impulse);
        }


        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                FreeCondition = DspEngine.AddCommand.FftOverlays.Allocate();
            }
        }

        /// <summary>
        /// Frees the DSP object if one exists and clears the reference in either case, so later
        /// writes see null and skip.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (FreeCondition != null)
                    DspEngine.AddCommand.FftOverlays.Free(FreeCondition);

                FreeCondition = null;
            }
        }

        /// <summary>
        /// Maps the speed setting to the DSP value: Slow, Fast and Impulse become 0, 1 and 2, and
        /// any other value writes 0 and traces an error. Nothing happens while no DSP object is
        /// allocated.
        /// </summary>
        public void CopyControl()
        {
            lock (cancelList)
            {
                if (FreeCondition != null)
                {
                    FftAnalyserSpeed guiSpeed = variableLength.CurrentEnumValue.EnumValue;
                    Int32 dspSpeed;

                    switch (guiSpeed)
                    {
                        case FftAnalyserSpeed.Slow: dspSpeed = 0; break;
                        case FftAnalyserSpeed.Fast: dspSpeed = 1; break;
                        case FftAnalyserSpeed.Impulse: dspSpeed = 2; break;
                        default:
                            dspSpeed = 0;
                            nameToken.TraceEvent(TraceEventType.Error, 0, "FftOverlayProcessingBlock.UpdateSpeed(): ERROR: Invalid guiSpeed {0}", guiSpeed);
                            break;
                    }

                    if (FreeCondition != null)
                    {
                        FreeCondition.Speed = dspSpeed;

                        nameToken.TraceEvent(TraceEventType.Verbose, 0, "FftOverlayProcessingBlock.UpdateSpeed() called for \"{0} {1}\". GUI value {2}, written DSP value speed={3}", Regularity, Regular, guiSpeed, dspSpeed);
                    }
                }
            }
        }

        /// <summary>
        /// In the calls shown, the value is a linear gain from SelectionProvider.CopyServer; it is
        /// narrowed to float for the DSP.
        /// </summary>
        public void EnableActivity(Double nameToken)
        {
            lock (cancelList)
            {
                if (FreeCondition != null)
                {
                    FreeCondition.Offset = (float)nameToken;
                    ConditionLoader.nameToken.TraceEvent(TraceEventType.Verbose, 0, "FftOverlayProcessingBlock.UpdateOffset called for \"{0} {1}\". Offset= {2}", Regularity, Regular, nameToken);
                }
            }
        }

        /// <summary>
        /// Sends the current source's id and left/right routes to the DSP object. A null source is
        /// skipped, and so is a source with Id 0, which LoadVector never registered.
        /// </summary>
        public void DisposeClient()
        {
            lock (cancelList)
            {
                if (FreeCondition != null)
                {
                    // Read once into a local because the field is guarded by a different lock; the
                    // null check and the calls below then all use the same object.
                    PaneConverter tempCurrentUmbrella = lastUserData;

                    if (tempCurrentUmbrella != null && tempCurrentUmbrella.Id != 0)
                    {
                        int inputRouteL, inputRouteR;

                        tempCurrentUmbrella.CopyDevice(out inputRouteL, out inputRouteR);

                        FreeCondition.SetInputAndId(tempCurrentUmbrella.Id, inputRouteL, inputRouteR);

                        nameToken.TraceEvent(TraceEventType.Verbose, 0, "FftOverlayProcessingBlock.UpdateInputRoutes(int Id, int inputRouteL, int inputRouteR) called for \"{0} {1}\". inputRouteL ={2}, inputRouteR ={3}, Id= {4}", Regularity, Regular, inputRouteL, inputRouteR, tempCurrentUmbrella.Id);
                    }
                }
            }
        }

        /// <summary>
        /// While all-switches-off is on, this drops the current source: it unsubscribes the source
        /// and displays None. It then sets the DSP object to id 0 with both inputs on silence, and
        /// skips that step if no DSP object exists.
        /// </summary>
        public void RegisterBookmark()
        {
            if (this.colorInitialized.CurrentBoolValue.BoolValue)
            {
                lock (variableAvailable)
                {
                    if (lastUserData != null)
                    {
                        lastUserData.nextKeywords -= DetachFile;
                        lastUserData.nameInstance -= SaveEmulator;
                    }
                    lastUserData = null;
                    firstLine.SendEnumValueToDisplays(FftOverlayControllerType.None);

                }
                FftOverlayProcess tempDspFftOverlayObject;

                lock (cancelList)
                {
                    tempDspFftOverlayObject = FreeCondition;
                    if (tempDspFftOverlayObject == null) return;
                    tempDspFftOverlayObject.SetInputAndId(0, FixedRoutes.SILENCE, FixedRoutes.SILENCE);
                }
            }
        }

        /// <summary>
        /// Raises the matching select function with true. Master keys use the per-type map and fire
        /// only for contenders; slave keys use the slave map and ignore the type. Any other
        /// regularity does nothing.
        /// </summary>
        public void DetachOutline(AssignerRegularity nameToken, int reasonCount, FftOverlayControllerType syncObjectLength)
        {
            RegularAndRegularity key = new RegularAndRegularity(nameToken, reasonCount);

            if (AssignerRegularityHelper.IsMasterRegularity(nameToken))
            {
                Dictionary<RegularAndRegularity, ActionSite> fftOverlays;
                if (urlHeader.TryGetValue(syncObjectLength, out fftOverlays))
                {
                    ActionSite fftShowOverlay;
                    if (fftOverlays.TryGetValue(key, out fftShowOverlay) && this.ChangeRegistry(fftShowOverlay))
                    {
                        fftShowOverlay.ViewMenu(BoolValueEventArgs.True);

                    }
                }
            }
            else if (AssignerRegularityHelper.IsSlaveRegularity(nameToken))
            {
                ActionSite fftOverlaySelect;
                if (optionsInstance.TryGetValue(key, out fftOverlaySelect))
                {
                    fftOverlaySelect.ViewMenu(BoolValueEventArgs.True);
                }
            }
        }
    }
}
