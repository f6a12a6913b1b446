/*
 * Builds the control block for an ambisonics decoder. The constructor registers ten parameter
 * components, and each of the seven enumerated ones gets a cycle switch plus one switch per value;
 * a decoder process is taken from and returned to the DSP engine's pool of ambisonics decoders.
 * Each public update method copies one component's current value into that process under a lock on
 * previousSession, and does nothing while no process is allocated. Validity is kept in step: the
 * output target decides which multi-speaker or binaural parameters are valid, and the MIT HRTF
 * choice and three-dimensional speaker arrays mark each other invalid. Switch creation must run
 * before any validity update, because it fills the fields those updates read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.DisplayUtils;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    ///<summary>
    /// Process Block for the Ambisonics Decoder
    ///</summary>
    internal class DialogEditor : ControlInfo, NodeService
    {
        /// <summary>
        /// Every verbose trace from the update methods goes through this one source, and each names
        /// the block's regularity and regular number.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("AmbisonicsDecBlock");
        /// <summary>
        /// Each of these one-entry arrays reuses the enum member's ToDescription text, so the
        /// switch legend follows the enum description rather than a literal here.
        /// </summary>
        private static readonly string[] AcnOrderLegends = { AmbisonicsComponentOrdering.Acn.ToDescription() };
        private static readonly string[] FumaOrderLegends = { AmbisonicsComponentOrdering.Fuma.ToDescription() };
        private static readonly string[] Sn3DLegends = { AmbisonicsNormalisation.Sn3D.ToDescription() };
        private static readonly string[] N3DLegends = { AmbisonicsNormalisation.N3D.ToDescription() };
        private static readonly string[] FumaNormLegends = { AmbisonicsNormalisation.Fuma.ToDescription() };
        /// <summary>
        /// These literal legend sets run from a short tag of three or four characters to longer
        /// forms; the display and speaker-array sets have two or three entries.
        /// </summary>
        private static readonly string[] MultiSpeakerLegends = { "MSpk", "Multi-Speaker" };
        private static readonly string[] BinauralLegends = { "Bin", "Binaural" };
        private static readonly string[] EmigratorLegends = { "Emi", "Emigrator" };
        private static readonly string[] DecoproLegends = { "Pro", "Decopro" };
        private static readonly string[] WigwareLegends = { "Wig", "Wigware" };
        private static readonly string[] Layout4Legends = { "Hor4", "Horizontal 4", "Horizontal Regular 4" };
        private static readonly string[] Layout8Legends = { "Hor8", "Horizontal 8", "Horizontal Regular 8" };
        private static readonly string[] Layout12Legends = { "Hr12", "Horizontal 12", "Horizontal Regular 12" };
        private static readonly string[] Layout24Legends = { "Hr24", "Horizontal 24", "Horizontal Regular 24" };
        private static readonly string[] Layout6Legends = { "3D 6", "3D Regular 6", "3D Regular 6 (Octahedron)" };
        private static readonly string[] Layout8DimLegends = { "3D 8", "3D Regular 8", "3D Regular 8 (Cube)" };
        private static readonly string[] Layout12DimLegends = { "3D12", "3D Regular 12", "3D Regular 12 (Icosahedron)" };
        private static readonly string[] MitLegends = { "MIT", "MIT Compact" };
        private static readonly string[] FhkLegends = { "FHK", "FHK Neumann", "FHK Neumann KU 100" };
        /// <summary>
        /// Shared by every instance; the shelf-frequency switches draw their legends from this
        /// cache rather than from fixed arrays.
        /// </summary>
        private static readonly FormattedLegendCache ShelfFreqLegends = new FormattedLegendCache("{0}", "{0}Hz");
        private readonly PluginStream hrtfDataComponent;
        private readonly DirectoryService inputOrderComponent;
        private readonly PackageResolver inputNormalisationComponent;
        private readonly ActivityContext rollComponent;
        private readonly ViewType pitchComponent;
        private readonly IconLayout yawComponent;
        private readonly DirectoryTable outputTargetComponent;
        private readonly NodeOptions speakerArrayComponent;
        private readonly StreamDesigner multiSpeakerComponent;
        private readonly ContextSettings shelfFreqComponent;
        /// <summary>
        /// Set inside CreateEnumSwitches to the switch for the MitSofa HRTF value.
        /// UpdateHrtfDataValidity dereferences it, so it must not be read before that method has
        /// run.
        /// </summary>
        private AssignerFunction mitHrtfSwitch;

        /// <summary>
        /// Holds the switch of each speaker-array value for which IsThreeDimensional is true.
        /// UpdateSpeakerArrayValidity walks it to mark those switches as a group.
        /// </summary>
        private readonly List<AssignerFunction> threeDimensionalArraySwitches = new List<AssignerFunction>();

        /// <summary>
        /// The order below matters: components are created first because CreateEnumSwitches reads
        /// their assigner function ids, and the validity updates come last because they read the
        /// switches that CreateEnumSwitches records.
        /// </summary>
        public DialogEditor(AssignerRegularity regularity, int regularNumber, AutoSection autoSection) : base(regularity, regularNumber, autoSection, LedColourType.Green, false, false)
        {

            // Each component is created inline and stored both in its readonly field and, through
            // StoreFunction, in the base class.
            StoreFunction(inputOrderComponent = new DirectoryService("AmbisonicsDecoderInputOrder", regularity, regularNumber, 0, this, AutoSection));
            StoreFunction(inputNormalisationComponent = new PackageResolver("AmbisonicsDecoderInputNorm", regularity, regularNumber, 0, this, AutoSection));
            StoreFunction(rollComponent = new ActivityContext("AmbisonicsDecoderRoll", regularity, regularNumber, 0, this));
            StoreFunction(pitchComponent = new ViewType("AmbisonicsDecoderPitch", regularity, regularNumber, 0, this));
            StoreFunction(yawComponent = new IconLayout("AmbisonicsDecoderYaw", regularity, regularNumber, 0, this));
            StoreFunction(outputTargetComponent = new DirectoryTable("AmbisonicsDecoderOutputTarget", regularity, regularNumber, 0, this));
            StoreFunction(multiSpeakerComponent = new StreamDesigner("AmbisonicsDecoderMultiSpeakerDecType", regularity, regularNumber, 0, this));
            StoreFunction(speakerArrayComponent = new NodeOptions("AmbisonicsDecoderBinauralVirtualSpeakerArray", regularity, regularNumber, 0, this));
            StoreFunction(hrtfDataComponent = new PluginStream("AmbisonicsDecoderBinauralHrtfData", regularity, regularNumber, 0, this));
            StoreFunction(shelfFreqComponent = new ContextSettings("AmbisonicsDecoderBinauralShelfFreq", regularity, regularNumber, 0, this));
            // Must follow all ten StoreFunction calls, since it builds switches from each
            // component's GenericAssignerFunction.
            CreateEnumSwitches();
            AddResetFunction("AmbisonicsDecoderReset");
            OrderDialog("AmbisonicsDecoderIn", true, DiskEventArgs.FunctionAttribute.currentKeywords, StandardLegends.FxInLegends);
            // Sets the starting validity from the components' current values. It also calls the
            // two updates that follow, so the HRTF and speaker-array marks are applied more than
            // once here.
            UpdateOutputTargetValidity();
            UpdateHrtfDataValidity();
            UpdateSpeakerArrayValidity();
        }

        ///<summary>
        /// Current configuration for this ambisonics decoder.
        ///</summary>
        // ReSharper disable once InconsistentlySynchronizedField
        private AmbisonicsDecoderProcess DecoderProcess
        {
            // The process is kept in the inherited wrapperEnabled field instead of a field of its
            // own.
            set { wrapperEnabled = value; }
            // The as cast yields null when wrapperEnabled is empty or holds another type. Every
            // update method treats null as having no process and skips the write.
            get { return wrapperEnabled as AmbisonicsDecoderProcess; }
        }

        /// <summary>
        /// Both channel counts are fixed at 12, whatever the input order, output target or speaker
        /// array is set to.
        /// </summary>
        public override int NumInputs
        {
            get { return 12; }
        }

        public override int NumOutputs
        {
            get { return 12; }
        }

        /// <summary>
        /// These overloads map an enum value to its legend set. A value that is not listed returns
        /// null, and that null is passed on to the EnumToSwitch constructor as it is.
        /// </summary>
        private static string[] GetSwitchLegends(AmbisonicsComponentOrdering value)
        {
            switch (value)
            {
                case AmbisonicsComponentOrdering.Acn:
                    return AcnOrderLegends;
                case AmbisonicsComponentOrdering.Fuma:
                    return FumaOrderLegends;
                default:
                    return null;
            }
        }

        private static string[] GetSwitchLegends(AmbisonicsNormalisation value)
        {
            switch (value)
            {
                case AmbisonicsNormalisation.Sn3D:
                    return Sn3DLegends;
                case AmbisonicsNormalisation.N3D:
                    return N3DLegends;
                case AmbisonicsNormalisation.Fuma:
                    return FumaNormLegends;
                default:
                    return null;
            }
        }

        private static string[] GetSwitchLegends(AmbisonicsDecoderOutputTarget value)
        {
            switch (value)
            {
                case AmbisonicsDecoderOutputTarget.MultiSpeaker:
                    return MultiSpeakerLegends;
                case AmbisonicsDecoderOutputTarget.Binaural:
                    return BinauralLegends;
                default:
                    return null;
            }
        }

        private static string[] GetSwitchLegends(AmbisonicsMultiSpeakerDecoderType value)
        {
            switch (value)
            {
                case AmbisonicsMultiSpeakerDecoderType.Emigrator:
                    return EmigratorLegends;
                case AmbisonicsMultiSpeakerDecoderType.Decopro:
                    return DecoproLegends;
                case AmbisonicsMultiSpeakerDecoderType.Wigware:
                    return WigwareLegends;
                default:
                    return null;
            }
        }

        private static string[] GetSwitchLegends(AmbisonicsBinauralVirtualSpeakerArray value)
        {
            switch (value)
            {
                case AmbisonicsBinauralVirtualSpeakerArray.Layout4:
                    return Layout4Legends;
                case AmbisonicsBinauralVirtualSpeakerArray.Layout8:
                    return Layout8Legends;
                case AmbisonicsBinauralVirtualSpeakerArray.Layout12:
                    return Layout12Legends;
                case AmbisonicsBinauralVirtualSpeakerArray.Layout24:
                    return Layout24Legends;
                case AmbisonicsBinauralVirtualSpeakerArray.Layout6:
                    return Layout6Legends;
                case AmbisonicsBinauralVirtualSpeakerArray.Layout8Dim:
                    return Layout8DimLegends;
                case AmbisonicsBinauralVirtualSpeakerArray.Layout12Dim:
                    return Layout12DimLegends;
                default:
                    return null;
            }
        }

        private static string[] GetSwitchLegends(AmbisonicsBinauralHrtfData value)
        {
            switch (value)
            {
                case AmbisonicsBinauralHrtfData.MitSofa:
                    return MitLegends;
                case AmbisonicsBinauralHrtfData.Fhk:
                    return FhkLegends;
                default:
                    return null;
            }
        }

        private static string[] GetSwitchLegends(AmbisonicsRegularArrayShelfFreq value)
        {
            switch (value)
            {
                case AmbisonicsRegularArrayShelfFreq.F400:
                    // The number passed matches the enum member, so F400 gives 400 and F700 gives
                    // 700.
                    return ShelfFreqLegends.GetLegends(400);
                case AmbisonicsRegularArrayShelfFreq.F500:
                    return ShelfFreqLegends.GetLegends(500);
                case AmbisonicsRegularArrayShelfFreq.F600:
                    return ShelfFreqLegends.GetLegends(600);
                case AmbisonicsRegularArrayShelfFreq.F700:
                    return ShelfFreqLegends.GetLegends(700);
                default:
                    return null;
            }
        }

        ///<summary>
        /// Creates the cycle and per-value switch functions for each enumerated parameter.
        ///</summary>
        private void CreateEnumSwitches()
        {
            // For each parameter, the first EnumToSwitch is a cycle switch named from Id.Name plus
            // ".Cycle" with the component type's urlList as legends. The loop then adds one switch
            // per value, named from Name plus "." and the value. Enum concatenation uses the
            // member name, so Acn gives a name ending in ".Acn".
            new EnumToSwitch<AmbisonicsComponentOrdering>(inputOrderComponent.GenericAssignerFunction.Id,
                                                    inputOrderComponent.GenericAssignerFunction.Id.Name + ".Cycle",
                                                    DirectoryService.urlList);
            // Enum.GetValues returns every declared member, so each member gets a switch,
            // including any that GetSwitchLegends does not cover and for which it returns null.
            foreach (AmbisonicsComponentOrdering value in Enum.GetValues(typeof(AmbisonicsComponentOrdering)))
            {
                new EnumToSwitch<AmbisonicsComponentOrdering>(inputOrderComponent.GenericAssignerFunction.Id,
                                                        inputOrderComponent.GenericAssignerFunction.Name + "." + value,
                                                        GetSwitchLegends(value),
                                                        value);
            }
            // Input normalisation follows the same pattern, one switch each for Sn3D, N3D, Fuma
            // and any other declared member.
            new EnumToSwitch<AmbisonicsNormalisation>(inputNormalisationComponent.GenericAssignerFunction.Id,
                                                inputNormalisationComponent.GenericAssignerFunction.Id.Name + ".Cycle",
                                                PackageResolver.urlList);
            foreach (AmbisonicsNormalisation value in Enum.GetValues(typeof(AmbisonicsNormalisation)))
            {
                new EnumToSwitch<AmbisonicsNormalisation>(inputNormalisationComponent.GenericAssignerFunction.Id,
                                                        inputNormalisationComponent.GenericAssignerFunction.Name + "." + value,
                                                        GetSwitchLegends(value),
                                                        value);
            }
            new EnumToSwitch<AmbisonicsDecoderOutputTarget>(outputTargetComponent.GenericAssignerFunction.Id,
                                                  outputTargetComponent.GenericAssignerFunction.Id.Name + ".Cycle",
                                                  DirectoryTable.urlList);
            // This is the only loop that takes its values from DirectoryTable.childData instead of
            // Enum.GetValues, so output-target switches exist only for the values in that
            // collection.
            foreach (AmbisonicsDecoderOutputTarget value in DirectoryTable.childData)
            {
                new EnumToSwitch<AmbisonicsDecoderOutputTarget>(outputTargetComponent.GenericAssignerFunction.Id,
                                                          outputTargetComponent.GenericAssignerFunction.Name + "." + value,
                                                          GetSwitchLegends(value),
                                                          value);
            }
            new EnumToSwitch<AmbisonicsMultiSpeakerDecoderType>(multiSpeakerComponent.GenericAssignerFunction.Id,
                                                  multiSpeakerComponent.GenericAssignerFunction.Id.Name + ".Cycle",
                                                  StreamDesigner.urlList);
            foreach (AmbisonicsMultiSpeakerDecoderType value in Enum.GetValues(typeof(AmbisonicsMultiSpeakerDecoderType)))
            {
                new EnumToSwitch<AmbisonicsMultiSpeakerDecoderType>(multiSpeakerComponent.GenericAssignerFunction.Id,
                                                          multiSpeakerComponent.GenericAssignerFunction.Name + "." + value,
                                                          GetSwitchLegends(value),
                                                          value);
            }
            new EnumToSwitch<AmbisonicsBinauralVirtualSpeakerArray>(speakerArrayComponent.GenericAssignerFunction.Id,
                                                       speakerArrayComponent.GenericAssignerFunction.Id.Name + ".Cycle",
                                                       NodeOptions.urlList);
            foreach (AmbisonicsBinauralVirtualSpeakerArray value in Enum.GetValues(typeof(AmbisonicsBinauralVirtualSpeakerArray)))
            {
                // The switch is kept in a local so its SwitchAssignerFunction can be collected
                // below. Other parameters discard theirs, which then live on only through whatever
                // EnumToSwitch registers.
                EnumToSwitch<AmbisonicsBinauralVirtualSpeakerArray> child = new EnumToSwitch<AmbisonicsBinauralVirtualSpeakerArray>(speakerArrayComponent.GenericAssignerFunction.Id,
                                                                                                                              speakerArrayComponent.GenericAssignerFunction.Name + "." + value,
                                                                                                                              GetSwitchLegends(value),
                                                                                                                              value);
                // Only the speaker arrays for which IsThreeDimensional is true are collected. The
                // horizontal layouts are never marked invalid by the HRTF choice.
                if (value.IsThreeDimensional()) threeDimensionalArraySwitches.Add(child.SwitchAssignerFunction);
            }
            new EnumToSwitch<AmbisonicsBinauralHrtfData>(hrtfDataComponent.GenericAssignerFunction.Id,
                                                         hrtfDataComponent.GenericAssignerFunction.Id.Name + ".Cycle",
                                                         PluginStream.urlList);
            foreach (AmbisonicsBinauralHrtfData value in Enum.GetValues(typeof(AmbisonicsBinauralHrtfData)))
            {
                EnumToSwitch<AmbisonicsBinauralHrtfData> child = new EnumToSwitch<AmbisonicsBinauralHrtfData>(hrtfDataComponent.GenericAssignerFunction.Id,
                                                                                                              hrtfDataComponent.GenericAssignerFunction.Name + "." + value,
                                                                                                              GetSwitchLegends(value),
                                                                                                              value);
                // Only the MitSofa switch is recorded, because it is the one HRTF value that is
                // ruled out by three-dimensional arrays.
                if (value == AmbisonicsBinauralHrtfData.MitSofa)
                {
                    mitHrtfSwitch = child.SwitchAssignerFunction;
                }
            }
            // Shelf-frequency switches use the cached formatted legends, one switch for each of
            // F400 to F700 and for any other member.
            new EnumToSwitch<AmbisonicsRegularArrayShelfFreq>(shelfFreqComponent.GenericAssignerFunction.Id,
                                                               shelfFreqComponent.GenericAssignerFunction.Id.Name + ".Cycle",
                                                               ContextSettings.urlList);
            foreach (AmbisonicsRegularArrayShelfFreq value in Enum.GetValues(typeof(AmbisonicsRegularArrayShelfFreq)))
            {
                new EnumToSwitch<AmbisonicsRegularArrayShelfFreq>(shelfFreqComponent.GenericAssignerFunction.Id,
                                                                   shelfFreqComponent.GenericAssignerFunction.Name + "." + value,
                                                                   GetSwitchLegends(value),
                                                                   value);
            }
        }

        ///<summary>
        /// Allocates a decoder process for this block.
        ///</summary>
        protected override void UncheckXmlFile()
        {
            // Allocation and release both run under the same lock as every update method. Because
            // of this, no update can write to a process while it is being freed or replaced.
            lock (previousSession)
            {
                // Takes a process from the engine's decoder pool. Nothing here pushes the current
                // component values into it, so those reach it only through the update methods.
                DecoderProcess = DspEngine.AddCommand.AmbisonicsDecoders.Allocate();
            }
        }

        protected override void ChangeConnection()
        {
            lock (previousSession)
            {
                // The null check makes a second release, or a release before any allocation, do
                // nothing.
                if (DecoderProcess != null)
                {
                    DspEngine.AddCommand.AmbisonicsDecoders.Free(DecoderProcess);
                    // Clearing the reference makes the update methods skip their writes until a
                    // new process is allocated.
                    DecoderProcess = null;
                }
            }
        }

        /// <summary>
        /// Shows only the parameters that apply to the current output target, then updates the MIT
        /// and three-dimensional cross-marks. For example, choosing Binaural makes the speaker
        /// array, HRTF and shelf frequency valid and the multi-speaker type invalid. If the target
        /// is neither MultiSpeaker nor Binaural, all four are marked invalid.
        /// </summary>
        private void UpdateOutputTargetValidity()
        {
            // Both flags are compared against the current value, so at most one can be true.
            bool isBinaural = outputTargetComponent.CurrentEnumValue.EnumValue == AmbisonicsDecoderOutputTarget.Binaural;
            bool isMultiSpeaker = outputTargetComponent.CurrentEnumValue.EnumValue == AmbisonicsDecoderOutputTarget.MultiSpeaker;
            multiSpeakerComponent.GenericAssignerFunction.SetValidity(isMultiSpeaker);
            speakerArrayComponent.GenericAssignerFunction.SetValidity(isBinaural);
            hrtfDataComponent.GenericAssignerFunction.SetValidity(isBinaural);
            shelfFreqComponent.GenericAssignerFunction.SetValidity(isBinaural);
            // The cross-marks are recomputed after every output-target change, even though neither
            // of them depends on the target.
            UpdateHrtfDataValidity();
            UpdateSpeakerArrayValidity();
        }

        private void UpdateHrtfDataValidity()
        {
            // If the current speaker array is three-dimensional, the MitSofa switch is marked
            // Invalid; otherwise it goes back to Neutral. Only the switch's input validity
            // changes; the HRTF value that is currently selected stays as it is.
            mitHrtfSwitch.SetInputValidity(speakerArrayComponent.CurrentEnumValue.EnumValue.IsThreeDimensional() ? InputValidity.Invalid : InputValidity.Neutral);
        }

        private void UpdateSpeakerArrayValidity()
        {
            // This is the reverse rule: while MitSofa is the current HRTF, every three-dimensional
            // array switch is Invalid, and for any other HRTF they all return to Neutral.
            InputValidity validity = hrtfDataComponent.CurrentEnumValue.EnumValue == AmbisonicsBinauralHrtfData.MitSofa ? InputValidity.Invalid : InputValidity.Neutral;
            // If no speaker-array value is three-dimensional, the list is empty and nothing is
            // marked.
            foreach (AssignerFunction child in threeDimensionalArraySwitches)
            {
                child.SetInputValidity(validity);
            }
        }

        /// <summary>
        /// Each update method below follows one pattern: read one component's current value, then
        /// write it to the process under the lock. No write happens while DecoderProcess is null,
        /// for example before allocation or after release.
        /// </summary>
        public void InsertPane()
        {
            // The lock covers both the null check and the write, so the process cannot be freed
            // between the two.
            lock (previousSession)
            {
                if (DecoderProcess != null)
                {
                    // The enum value is assigned directly; no mapping or range check is done here.
                    DecoderProcess.InputOrder = inputOrderComponent.CurrentEnumValue.EnumValue;
                    Log.TraceEvent(TraceEventType.Verbose, 0, "UpdateInputOrder called for \"{0} {1}\". InputOrder={2}", Regularity, Regular, DecoderProcess.InputOrder);
                }
            }
        }

        /// <summary>
        /// Handles the output target.
        /// </summary>
        public void AddDirectory()
        {
            // Validity is recomputed before the lock and whether or not a process exists, so the
            // valid parameters follow the target even with no process allocated.
            UpdateOutputTargetValidity();
            lock (previousSession)
            {
                if (DecoderProcess != null)
                {
                    DecoderProcess.OutputTarget = outputTargetComponent.CurrentEnumValue.EnumValue;
                    Log.TraceEvent(TraceEventType.Verbose, 0, "UpdateOutputTarget called for \"{0} {1}\". Target={2}", Regularity, Regular, DecoderProcess.OutputTarget);
                }
            }
        }

        public void DisableRegistry()
        {
            lock (previousSession)
            {
                if (DecoderProcess != null)
                {
                    DecoderProcess.MultiSpeakerDecoderType = multiSpeakerComponent.CurrentEnumValue.EnumValue;
                    Log.TraceEvent(TraceEventType.Verbose, 0, "UpdateMultiSpeakerDecoderType called for \"{0} {1}\". Type={2}", Regularity, Regular, DecoderProcess.MultiSpeakerDecoderType);
                }
            }
        }

        /// <summary>
        /// Handles the speaker array. Changing it can set or clear the Invalid mark on the MitSofa
        /// switch before the new array is written.
        /// </summary>
        public void FreeFile()
        {
            // Runs outside the lock because it touches only switch validity, not the process.
            UpdateHrtfDataValidity();
            lock (previousSession)
            {
                if (DecoderProcess != null)
                {
                    DecoderProcess.BinauralVirtualSpeakerArray = speakerArrayComponent.CurrentEnumValue.EnumValue;
                    Log.TraceEvent(TraceEventType.Verbose, 0, "UpdateBinauralVirtualSpeakerArray called for \"{0} {1}\". SpkArray={2}", Regularity, Regular, DecoderProcess.BinauralVirtualSpeakerArray);
                }
            }
        }

        /// <summary>
        /// Handles the HRTF data. Selecting or leaving MitSofa sets or clears the Invalid mark on
        /// every three-dimensional array switch before the value is written.
        /// </summary>
        public void ClearImage()
        {
            UpdateSpeakerArrayValidity();
            lock (previousSession)
            {
                if (DecoderProcess != null)
                {
                    DecoderProcess.BinauralHrtfData = hrtfDataComponent.CurrentEnumValue.EnumValue;
                    Log.TraceEvent(TraceEventType.Verbose, 0, "UpdateBinauralHrtfData called for \"{0} {1}\". HRTF={2}", Regularity, Regular, DecoderProcess.BinauralHrtfData);
                }
            }
        }

        /// <summary>
        /// Handles the shelf frequency, with no validity side effect.
        /// </summary>
        public void InsertResource()
        {
            lock (previousSession)
            {
                if (DecoderProcess != null)
                {
                    DecoderProcess.BinauralShelfFreq = shelfFreqComponent.CurrentEnumValue.EnumValue;
                    Log.TraceEvent(TraceEventType.Verbose, 0, "UpdateBinauralShelfFreq called for \"{0} {1}\". Freq={2}", Regularity, Regular, DecoderProcess.BinauralShelfFreq);
                }
            }
        }

        /// <summary>
        /// Handles roll.
        /// </summary>
        public void InsertPlugin()
        {
            lock (previousSession)
            {
                if (DecoderProcess != null)
                {
                    // The component's real value is narrowed with a float cast before it is
                    // stored; pitch and yaw below do the same.
                    DecoderProcess.Roll = (float)rollComponent.CurrentRealValue.RealValue;
                    Log.TraceEvent(TraceEventType.Verbose, 0, "UpdateRoll called for \"{0} {1}\". Roll={2}", Regularity, Regular, DecoderProcess.Roll);
                }
            }
        }

        /// <summary>
        /// Handles pitch, with the same float narrowing as roll.
        /// </summary>
        public void SortConfig()
        {
            lock (previousSession)
            {
                if (DecoderProcess != null)
                {
                    DecoderProcess.Pitch = (float)pitchComponent.CurrentRealValue.RealValue;
                    Log.TraceEvent(TraceEventType.Verbose, 0, "UpdatePitch called for \"{0} {1}\". Pitch={2}", Regularity, Regular, DecoderProcess.Pitch);
                }
            }
        }

        /// <summary>
        /// Handles yaw, with the same float narrowing as roll.
        /// </summary>
        public void SortSelection()
        {
            lock (previousSession)
            {
                if (DecoderProcess != null)
                {
                    DecoderProcess.Yaw = (float)yawComponent.CurrentRealValue.RealValue;
                    Log.TraceEvent(TraceEventType.Verbose, 0, "UpdateYaw called for \"{0} {1}\". Yaw={2}", Regularity, Regular, DecoderProcess.Yaw);
                }
            }
        }

        /// <summary>
        /// Handles input normalisation, with no validity side effect.
        /// </summary>
        public void SaveDeployment()
        {
            lock (previousSession)
            {
                if (DecoderProcess != null)
                {
                    DecoderProcess.InputNormalisation = inputNormalisationComponent.CurrentEnumValue.EnumValue;
                    Log.TraceEvent(TraceEventType.Verbose, 0, "UpdateInputNormalisation called for \"{0} {1}\". InputNormalisation={2}", Regularity, Regular, DecoderProcess.InputNormalisation);
                }
            }
        }
    }
}
