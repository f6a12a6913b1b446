using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

#pragma warning restore 1591

namespace AudioServer
{
    /// <summary>Ambisonics decoder template: exposes the decoder parameters as assignable switches
    /// and passes parameter changes on to the DSP decoder process.</summary>
    internal class TemplateDesigner : XmlFileEventArgs, SymbolSettings
    {
        private static readonly SeverityTraceSource SeverityTraceSource = new SeverityTraceSource("AmbisonicsDecBlock");

        #region Switch Definition

        private readonly DeviceInvoker inputOrder;
        private readonly PaneSettings inputNormalisation;
        private readonly ConfigTable roll;
        private readonly DriveLoader pitch;
        private readonly ToolboxService yaw;
        private readonly DeploymentFactory outputTarget;
        private readonly EmulatorToken multiSpeakerDecoderType;
        private readonly DatabaseSerializer binauralVirtualSpeakerArray;
        private readonly PartitionCollection binauralHrtfData;
        private readonly BitmapResolver binauralShelfFreq;

        private static readonly string[] InputOrderFirstOrder = { AmbisonicsComponentOrdering.FirstOrder.ToDescription() };

        private static readonly string[] InputOrderHighOrder =
            { AmbisonicsComponentOrdering.HighOrder.ToDescription() };

        private static readonly string[] InputNormalisationSn3D =
            { AmbisonicsNormalisation.SN3D.ToDescription() };

        private static readonly string[] InputNormalisationN3D =
            { AmbisonicsNormalisation.N3D.ToDescription() };

        private static readonly string[] InputNormalisationFuMa =
            { AmbisonicsNormalisation.FuMa.ToDescription() };

        private static readonly string[] OutputTargetMultiSpeaker = { "MSpk", "Multi-Speaker" };
        private static readonly string[] OutputTargetBinaural = { "Bin", "Binaural" };

        private static readonly string[] MultiSpeakerDecoderTypeEmigrator = { "Emi", "Emigrator" };
        private static readonly string[] MultiSpeakerDecoderTypeDecoderPro = { "Pro", "Decopro" };
        private static readonly string[] MultiSpeakerDecoderTypeWigWare = { "Wig", "Wigware" };

        private static readonly string[] BinauralVirtualSpeakerArrayHor4 =
            { "Hor4", "Horizontal 4", "Horizontal Regular 4" };

        private static readonly string[] BinauralVirtualSpeakerArrayHor8 =
            { "Hor8", "Horizontal 8", "Horizontal Regular 8" };

        private static readonly string[] BinauralVirtualSpeakerArrayHor12 =
            { "Hr12", "Horizontal 12", "Horizontal Regular 12" };

        private static readonly string[] BinauralVirtualSpeakerArrayHor24 =
            { "Hr24", "Horizontal 24", "Horizontal Regular 24" };

        private static readonly string[] BinauralVirtualSpeakerArray3D6 =
            { "3D 6", "3D Regular 6", "3D Regular 6 (Octahedron)" };

        private static readonly string[] BinauralVirtualSpeakerArray3D8 =
            { "3D 8", "3D Regular 8", "3D Regular 8 (Cube)" };

        private static readonly string[] BinauralVirtualSpeakerArray3D12 =
            { "3D12", "3D Regular 12", "3D Regular 12 (Icosahedron)" };

        private static readonly string[] BinauralHRTFMIT = { "MIT", "MIT Compact" };
        private static readonly string[] BinauralHRTFFHKN100 = { "FHK", "FHK Neumann", "FHK Neumann KU 100" };

        private static readonly FormattedLegendCache BinauralShelfFrequency =
            new FormattedLegendCache(new[] { "{0}", "{0}Hz" });

        private static string[] GetSwitchLegends(AmbisonicsComponentOrdering value)
        {
            return value == AmbisonicsComponentOrdering.FirstOrder ? InputOrderFirstOrder :
                value == AmbisonicsComponentOrdering.HighOrder ? InputOrderHighOrder : null;
        }

        private static string[] GetSwitchLegends(AmbisonicsNormalisation value)
        {
            return value == AmbisonicsNormalisation.SN3D ? InputNormalisationSn3D :
                value == AmbisonicsNormalisation.N3D ? InputNormalisationN3D :
                value == AmbisonicsNormalisation.FuMa ? InputNormalisationFuMa : null;
        }

        private static string[] GetSwitchLegends(AmbisonicsDecoderOutputTarget value)
        {
            return value == AmbisonicsDecoderOutputTarget.MultiSpeaker ? OutputTargetMultiSpeaker :
                value == AmbisonicsDecoderOutputTarget.Binaural ? OutputTargetBinaural : null;
        }

        private static string[] GetSwitchLegends(AmbisonicsMultiSpeakerDecoderType value)
        {
            return value == AmbisonicsMultiSpeakerDecoderType.Emigrator ? MultiSpeakerDecoderTypeEmigrator :
                value == AmbisonicsMultiSpeakerDecoderType.DecoderPro ? MultiSpeakerDecoderTypeDecoderPro :
                value == AmbisonicsMultiSpeakerDecoderType.WigWare ? MultiSpeakerDecoderTypeWigWare : null;
        }

        private static string[] GetSwitchLegends(AmbisonicsBinauralVirtualSpeakerArray value)
        {
            return value == AmbisonicsBinauralVirtualSpeakerArray.Horizontal4 ? BinauralVirtualSpeakerArrayHor4 :
                value == AmbisonicsBinauralVirtualSpeakerArray.Horizontal8 ? BinauralVirtualSpeakerArrayHor8 :
                value == AmbisonicsBinauralVirtualSpeakerArray.Horizontal12 ? BinauralVirtualSpeakerArrayHor12 :
                value == AmbisonicsBinauralVirtualSpeakerArray.Horizontal24 ? BinauralVirtualSpeakerArrayHor24 :
                value == AmbisonicsBinauralVirtualSpeakerArray.ThreeD6 ? BinauralVirtualSpeakerArray3D6 :
                value == AmbisonicsBinauralVirtualSpeakerArray.ThreeD8 ? BinauralVirtualSpeakerArray3D8 :
                value == AmbisonicsBinauralVirtualSpeakerArray.ThreeD12 ? BinauralVirtualSpeakerArray3D12 : null;
        }

        private static string[] GetSwitchLegends(AmbisonicsBinauralHrtfData value)
        {
            return value == AmbisonicsBinauralHrtfData.MitKemar ? BinauralHRTFMIT :
                value == AmbisonicsBinauralHrtfData.FhkNeumannKu100 ? BinauralHRTFFHKN100 : null;
        }

        private static string[] GetSwitchLegends(AmbisonicsRegularArrayShelfFreq value)
        {
            return value == AmbisonicsRegularArrayShelfFreq.Vs400 ? BinauralShelfFrequency.GetLegends(400) :
                value == AmbisonicsRegularArrayShelfFreq.Vs500 ? BinauralShelfFrequency.GetLegends(500) :
                value == AmbisonicsRegularArrayShelfFreq.Vs600 ? BinauralShelfFrequency.GetLegends(600) :
                value == AmbisonicsRegularArrayShelfFreq.Vs700 ? BinauralShelfFrequency.GetLegends(700) : null;
        }

        #endregion

        #region Properties

        // The switches of the three dimensional speaker arrays, only available with the MIT Kemar HRTF.
        private readonly List<AssignerFunction> threeDimensionalArraySwitches = new List<AssignerFunction>();

        // The FHK Neumann KU 100 HRTF switch, only available with a speaker array that is not three dimensional.
        private AssignerFunction fhkNeumannHrtfSwitch;

        private AmbisonicsDecoderProcess DecoderProcess
        {
            get { return keywordsInitializedAndparentLock as AmbisonicsDecoderProcess; }
            set { keywordsInitializedAndparentLock = value; }
        }

        public override int NumInputs
        {
            get { return 12; }
        }

        public override int NumOutputs
        {
            get { return 12; }
        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="routingRegularity">Identifies which regularity we belong to.</param>
        /// <param name="parentLock"></param>
        /// <param name="optionsFile"> </param>
        public TemplateDesigner(AssignerRegularity routingRegularity, Int32 parentLock, AutoSection optionsFile)
            : base(routingRegularity, parentLock, optionsFile, LedColourType.Orange, false, false)
        {
            #region Switch Definition Initialisation

            // now add all the items/results/displayfunctions
            StoreFunction(inputOrder = new DeviceInvoker("AmbisonicsDecoderInputOrder", routingRegularity, parentLock, 0, this, AutoSection));
            StoreFunction(inputNormalisation = new PaneSettings("AmbisonicsDecoderInputNorm", routingRegularity, parentLock, 0, this, AutoSection));
            StoreFunction(roll = new ConfigTable("AmbisonicsDecoderRoll", routingRegularity, parentLock, 0, this));
            StoreFunction(pitch = new DriveLoader("AmbisonicsDecoderPitch", routingRegularity, parentLock, 0, this));
            StoreFunction(yaw = new ToolboxService("AmbisonicsDecoderYaw", routingRegularity, parentLock, 0, this));
            StoreFunction(outputTarget = new DeploymentFactory("AmbisonicsDecoderOutputTarget", routingRegularity, parentLock, 0, this));
            StoreFunction(multiSpeakerDecoderType = new EmulatorToken("AmbisonicsDecoderMultiSpeakerDecType", routingRegularity, parentLock, 0, this));
            StoreFunction(binauralVirtualSpeakerArray = new DatabaseSerializer("AmbisonicsDecoderBinauralVirtualSpeakerArray", routingRegularity, parentLock, 0, this));
            StoreFunction(binauralHrtfData = new PartitionCollection("AmbisonicsDecoderBinauralHrtfData", routingRegularity, parentLock, 0, this));
            StoreFunction(binauralShelfFreq = new BitmapResolver("AmbisonicsDecoderBinauralShelfFreq", routingRegularity, parentLock, 0, this));

            CreateEnumSwitches();

            #endregion

            // context reset function

            AddResetFunction("AmbisonicsDecoderReset");

            // set the pane caption to reflect our routingRegularity
            SeedCollection("AmbisonicsDecoderIn", true, XmlFileInvoker.parentLock,
                StandardLegends.FxInLegends);

            #region Enabling of Controls

            UpdateValidity();

            #endregion

            UpdateHrtfValidity();

            UpdateSpeakerArrayValidity();
        }

        #region Switch Creation

        /// <summary>
        /// Creates a cycle switch and one switch per value for each of the enumerated parameters.
        /// </summary>
        private void CreateEnumSwitches()
        {
            var inputOrderFunction = (AssignableFunction)inputOrder.GenericAssignerFunction;
            new EnumToSwitch<AmbisonicsComponentOrdering>(inputOrderFunction.Id, inputOrderFunction.Id.Name + ".Cycle", DeviceInvoker.queryCount,
                (List<AmbisonicsComponentOrdering>)null, (Dictionary<AmbisonicsComponentOrdering, LedValueEventArgs>)null,
                AssignerFunctionLocation.Panel, null, null, null, true, false);
            foreach (AmbisonicsComponentOrdering order in Enum.GetValues(typeof(AmbisonicsComponentOrdering)))
            {
                new EnumToSwitch<AmbisonicsComponentOrdering>(inputOrderFunction.Id, inputOrderFunction.Name + "." + order,
                    GetSwitchLegends(order), order, AssignerFunctionLocation.Panel, null, null, true, false);
            }

            var normalisationFunction = (AssignableFunction)inputNormalisation.GenericAssignerFunction;
            new EnumToSwitch<AmbisonicsNormalisation>(normalisationFunction.Id, normalisationFunction.Id.Name + ".Cycle", PaneSettings.queryCount,
                (List<AmbisonicsNormalisation>)null, (Dictionary<AmbisonicsNormalisation, LedValueEventArgs>)null,
                AssignerFunctionLocation.Panel, null, null, null, true, false);
            foreach (AmbisonicsNormalisation normalisation in Enum.GetValues(typeof(AmbisonicsNormalisation)))
            {
                new EnumToSwitch<AmbisonicsNormalisation>(normalisationFunction.Id, normalisationFunction.Name + "." + normalisation,
                    GetSwitchLegends(normalisation), normalisation, AssignerFunctionLocation.Panel, null, null, true, false);
            }

            var outputTargetFunction = (AssignableFunction)outputTarget.GenericAssignerFunction;
            new EnumToSwitch<AmbisonicsDecoderOutputTarget>(outputTargetFunction.Id, outputTargetFunction.Id.Name + ".Cycle", DeploymentFactory.queryCount,
                (List<AmbisonicsDecoderOutputTarget>)null, (Dictionary<AmbisonicsDecoderOutputTarget, LedValueEventArgs>)null,
                AssignerFunctionLocation.Panel, null, null, null, true, false);
            foreach (AmbisonicsDecoderOutputTarget target in DeploymentFactory.windowList)
            {
                new EnumToSwitch<AmbisonicsDecoderOutputTarget>(outputTargetFunction.Id, outputTargetFunction.Name + "." + target,
                    GetSwitchLegends(target), target, AssignerFunctionLocation.Panel, null, null, true, false);
            }

            var decoderTypeFunction = (AssignableFunction)multiSpeakerDecoderType.GenericAssignerFunction;
            new EnumToSwitch<AmbisonicsMultiSpeakerDecoderType>(decoderTypeFunction.Id, decoderTypeFunction.Id.Name + ".Cycle", EmulatorToken.queryCount,
                (List<AmbisonicsMultiSpeakerDecoderType>)null, (Dictionary<AmbisonicsMultiSpeakerDecoderType, LedValueEventArgs>)null,
                AssignerFunctionLocation.Panel, null, null, null, true, false);
            foreach (AmbisonicsMultiSpeakerDecoderType decoderType in Enum.GetValues(typeof(AmbisonicsMultiSpeakerDecoderType)))
            {
                new EnumToSwitch<AmbisonicsMultiSpeakerDecoderType>(decoderTypeFunction.Id, decoderTypeFunction.Name + "." + decoderType,
                    GetSwitchLegends(decoderType), decoderType, AssignerFunctionLocation.Panel, null, null, true, false);
            }

            var speakerArrayFunction = (AssignableFunction)binauralVirtualSpeakerArray.GenericAssignerFunction;
            new EnumToSwitch<AmbisonicsBinauralVirtualSpeakerArray>(speakerArrayFunction.Id, speakerArrayFunction.Id.Name + ".Cycle", DatabaseSerializer.queryCount,
                (List<AmbisonicsBinauralVirtualSpeakerArray>)null, (Dictionary<AmbisonicsBinauralVirtualSpeakerArray, LedValueEventArgs>)null,
                AssignerFunctionLocation.Panel, null, null, null, true, false);
            foreach (AmbisonicsBinauralVirtualSpeakerArray speakerArray in Enum.GetValues(typeof(AmbisonicsBinauralVirtualSpeakerArray)))
            {
                var speakerArraySwitch = new EnumToSwitch<AmbisonicsBinauralVirtualSpeakerArray>(speakerArrayFunction.Id, speakerArrayFunction.Name + "." + speakerArray,
                    GetSwitchLegends(speakerArray), speakerArray, AssignerFunctionLocation.Panel, null, null, true, false);
                if (speakerArray.IsThreeDimensional())
                    threeDimensionalArraySwitches.Add(speakerArraySwitch.SwitchAssignerFunction);
            }

            var hrtfFunction = (AssignableFunction)binauralHrtfData.GenericAssignerFunction;
            new EnumToSwitch<AmbisonicsBinauralHrtfData>(hrtfFunction.Id, hrtfFunction.Id.Name + ".Cycle", PartitionCollection.queryCount,
                (List<AmbisonicsBinauralHrtfData>)null, (Dictionary<AmbisonicsBinauralHrtfData, LedValueEventArgs>)null,
                AssignerFunctionLocation.Panel, null, null, null, true, false);
            foreach (AmbisonicsBinauralHrtfData hrtf in Enum.GetValues(typeof(AmbisonicsBinauralHrtfData)))
            {
                var hrtfSwitch = new EnumToSwitch<AmbisonicsBinauralHrtfData>(hrtfFunction.Id, hrtfFunction.Name + "." + hrtf,
                    GetSwitchLegends(hrtf), hrtf, AssignerFunctionLocation.Panel, null, null, true, false);
                if (hrtf == AmbisonicsBinauralHrtfData.FhkNeumannKu100)
                    fhkNeumannHrtfSwitch = hrtfSwitch.SwitchAssignerFunction;
            }

            var shelfFreqFunction = (AssignableFunction)binauralShelfFreq.GenericAssignerFunction;
            new EnumToSwitch<AmbisonicsRegularArrayShelfFreq>(shelfFreqFunction.Id, shelfFreqFunction.Id.Name + ".Cycle", BitmapResolver.queryCount,
                (List<AmbisonicsRegularArrayShelfFreq>)null, (Dictionary<AmbisonicsRegularArrayShelfFreq, LedValueEventArgs>)null,
                AssignerFunctionLocation.Panel, null, null, null, true, false);
            foreach (AmbisonicsRegularArrayShelfFreq shelfFreq in Enum.GetValues(typeof(AmbisonicsRegularArrayShelfFreq)))
            {
                new EnumToSwitch<AmbisonicsRegularArrayShelfFreq>(shelfFreqFunction.Id, shelfFreqFunction.Name + "." + shelfFreq,
                    GetSwitchLegends(shelfFreq), shelfFreq, AssignerFunctionLocation.Panel, null, null, true, false);
            }
        }

        #endregion

        #region Parameter Updates

        /// <summary>
        /// This function is called whenever the value of the InputOrder parameter is updated.
        /// </summary>
        public void AddPage()
        {
            lock (lastCaptionAndparentLock)
            {
                if (DecoderProcess != null)
                {
                    DecoderProcess.InputOrder = inputOrder.CurrentEnumValue.EnumValue;

                    SeverityTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateInputOrder called for \"{0} {1}\". InputOrder={2}",
                     Regularity, Regular, DecoderProcess.InputOrder);
                }
            }
        }

        /// <summary>
        /// This function is called whenever the value of the OutputTarget parameter is updated.
        /// </summary>
        public void CleanPane()
        {
            UpdateValidity();

            lock (lastCaptionAndparentLock)
            {
                if (DecoderProcess != null)
                {
                    DecoderProcess.OutputTarget = outputTarget.CurrentEnumValue.EnumValue;

                    SeverityTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateOutputTarget called for \"{0} {1}\". Target={2}",
                     Regularity, Regular, DecoderProcess.OutputTarget);
                }
            }
        }

        /// <summary>
        /// This function is called whenever the value of the MultiSpeakerDecoderType parameter is updated.
        /// </summary>
        public void OrderConfig()
        {
            lock (lastCaptionAndparentLock)
            {
                if (DecoderProcess != null)
                {
                    DecoderProcess.MultiSpeakerDecoderType = multiSpeakerDecoderType.CurrentEnumValue.EnumValue;

                    SeverityTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMultiSpeakerDecoderType called for \"{0} {1}\". Type={2}",
                     Regularity, Regular, DecoderProcess.MultiSpeakerDecoderType);
                }
            }
        }

        /// <summary>
        /// This function is called whenever the value of the BinauralVirtualSpeakerArray parameter is updated.
        /// </summary>
        public void CheckIcon()
        {
            UpdateHrtfValidity();
            lock (lastCaptionAndparentLock)
            {
                if (DecoderProcess != null)
                {
                    DecoderProcess.BinauralVirtualSpeakerArray = binauralVirtualSpeakerArray.CurrentEnumValue.EnumValue;

                    SeverityTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateBinauralVirtualSpeakerArray called for \"{0} {1}\". SpkArray={2}",
                     Regularity, Regular, DecoderProcess.BinauralVirtualSpeakerArray);
                }
            }
        }

        /// <summary>
        /// This function is called whenever the value of the BinauralHrtfData parameter is updated.
        /// </summary>
        public void ResolveDrive()
        {
            UpdateSpeakerArrayValidity();
            lock (lastCaptionAndparentLock)
            {
                if (DecoderProcess != null)
                {
                    DecoderProcess.BinauralHrtfData = binauralHrtfData.CurrentEnumValue.EnumValue;

                    SeverityTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateBinauralHrtfData called for \"{0} {1}\". HRTF={2}",
                     Regularity, Regular, DecoderProcess.BinauralHrtfData);
                }
            }
        }

        /// <summary>
        /// This function is called whenever the value of the BinauralShelfFreq parameter is updated.
        /// </summary>
        public void ConnectDevice()
        {
            lock (lastCaptionAndparentLock)
            {
                if (DecoderProcess != null)
                {
                    DecoderProcess.BinauralShelfFreq = binauralShelfFreq.CurrentEnumValue.EnumValue;

                    SeverityTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateBinauralShelfFreq called for \"{0} {1}\". Freq={2}",
                     Regularity, Regular, DecoderProcess.BinauralShelfFreq);
                }
            }
        }

        /// <summary>
        /// This function is called whenever the value of the Roll parameter is updated.
        /// </summary>
        public void BuildDatabase()
        {
            lock (lastCaptionAndparentLock)
            {
                if (DecoderProcess != null)
                {
                    DecoderProcess.Roll = (Single)roll.CurrentRealValue.RealValue;

                    SeverityTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateRoll called for \"{0} {1}\". Roll={2}",
                     Regularity, Regular, DecoderProcess.Roll);
                }
            }
        }

        /// <summary>
        /// This function is called whenever the value of the Pitch parameter is updated.
        /// </summary>
        public void DeployResource()
        {
            lock (lastCaptionAndparentLock)
            {
                if (DecoderProcess != null)
                {
                    DecoderProcess.Pitch = (Single)pitch.CurrentRealValue.RealValue;

                    SeverityTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdatePitch called for \"{0} {1}\". Pitch={2}",
                     Regularity, Regular, DecoderProcess.Pitch);
                }
            }
        }

        /// <summary>
        /// This function is called whenever the value of the Yaw parameter is updated.
        /// </summary>
        public void BatchBuildClient()
        {
            lock (lastCaptionAndparentLock)
            {
                if (DecoderProcess != null)
                {
                    DecoderProcess.Yaw = (Single)yaw.CurrentRealValue.RealValue;

                    SeverityTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateYaw called for \"{0} {1}\". Yaw={2}",
                     Regularity, Regular, DecoderProcess.Yaw);
                }
            }
        }

        /// <summary>
        /// This function is called whenever the value of the InputNormalisation parameter is updated.
        /// </summary>
        public void OpenEditor()
        {
            lock (lastCaptionAndparentLock)
            {
                if (DecoderProcess != null)
                {
                    DecoderProcess.InputNormalisation = inputNormalisation.CurrentEnumValue.EnumValue;

                    SeverityTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateInputNormalisation called for \"{0} {1}\". InputNormalisation={2}",
                     Regularity, Regular, DecoderProcess.InputNormalisation);
                }
            }
        }

        #endregion

        #region Template Updates

        /// <summary>
        /// Allocates the decoder process used by this template.
        /// </summary>
        protected override void HideBookmark()
        {
            lock (lastCaptionAndparentLock)
            {
                DecoderProcess = AddCommand.AmbisonicsDecoders.Allocate();
            }
        }

        /// <summary>
        /// Free up the process object used by this template.
        /// </summary>
        protected override void SelectPath()
        {
            lock (lastCaptionAndparentLock)
            {
                if (DecoderProcess != null)
                {
                    // Release the decoder process.
                    AddCommand.AmbisonicsDecoders.Free(DecoderProcess);
                    DecoderProcess = null;
                }
            }
        }

        #endregion

        #region Helper functions
        /// <summary>
        /// Change the greying out each time any state is updated.
        /// Called when the OutputTarget changes.
        /// </summary>
        private void UpdateValidity()
        {
            bool isBinaural = outputTarget.CurrentEnumValue.EnumValue == AmbisonicsDecoderOutputTarget.Binaural;
            bool isMultiSpeaker = outputTarget.CurrentEnumValue.EnumValue == AmbisonicsDecoderOutputTarget.MultiSpeaker;

            // Binaural related items visible for output target Binaural.
            ((DisableableAssignerFunction)multiSpeakerDecoderType.GenericAssignerFunction).SetValidity(isMultiSpeaker); // Enable items if multispeaker has been selected.
            ((DisableableAssignerFunction)binauralVirtualSpeakerArray.GenericAssignerFunction).SetValidity(isBinaural); // Enable items if binaural has been selected.
            ((DisableableAssignerFunction)binauralHrtfData.GenericAssignerFunction).SetValidity(isBinaural);
            ((DisableableAssignerFunction)binauralShelfFreq.GenericAssignerFunction).SetValidity(isBinaural);

            UpdateHrtfValidity();
            // The HRTF and speaker array switches depend on each other,
            // so they must always be recalculated, regardless of the state of OutputTarget.
            UpdateSpeakerArrayValidity();
        }

        /// <summary>
        /// If the speaker array is three dimensional then the FHK Neumann KU 100 HRTF switch is disabled else enabled.
        /// </summary>
        private void UpdateHrtfValidity()
        {
            fhkNeumannHrtfSwitch.SetInputValidity(
                binauralVirtualSpeakerArray.CurrentEnumValue.EnumValue.IsThreeDimensional()
                    ? InputValidity.IsNotValid
                    : InputValidity.IsExternallyValid, true);
        }

        /// <summary>
        /// If we're using the MIT Kemar HRTF, the three dimensional speaker array switches are available.
        /// Other wise disable.
        /// </summary>
        private void UpdateSpeakerArrayValidity()
        {
            var inputValidity = binauralHrtfData.CurrentEnumValue.EnumValue ==
                                AmbisonicsBinauralHrtfData.MitKemar
                ? InputValidity.IsExternallyValid
                : InputValidity.IsNotValid;

            foreach (var controlParam in threeDimensionalArraySwitches)
                controlParam.SetInputValidity(inputValidity, true);
        }

        #endregion
    }
}
