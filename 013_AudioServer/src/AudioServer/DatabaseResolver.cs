/*
 * Implements a two-input, two-output stereo identification generator block. Its process is taken
 * from the AddCommand.StereoIdentGenerators pool in DisposeMenu and returned in SaveFunction. The
 * block registers four functions for level, gain option, generate and ident type, plus switches
 * that select enum values on them. Its public update methods copy those functions' values into the
 * process, always under the cancelList lock and only while a process exists. Once format info is
 * ready, and again on every format change, the block maps each format component to a left or right
 * DSP leg by position and pushes that mapping to itself and to its slave blocks. A block with no
 * format info of its own takes the format of its first master that has one.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    // This block implements of the G-Series Stereo Identification generator.
	internal class DatabaseResolver : BitmapSettings
	{
		#region Data Members

        /// <summary>
        /// Trace source for the verbose messages written whenever a value is sent to the process.
        /// </summary>
        protected static readonly SeverityTraceSource TraceStereoBlock = new SeverityTraceSource("StereoIdentGenBlock");
        /// <summary>
        /// Reference components compared through IsPositionallyEquivalentTo; they differ only in
        /// the first coordinate, -1.0 for Left and 1.0 for Right.
        /// </summary>
        private static readonly Dictionary<StereoIdentGeneratorProcess.DspLeg, FormatComponent> ShowList = new Dictionary<StereoIdentGeneratorProcess.DspLeg, FormatComponent> 
        {
            { StereoIdentGeneratorProcess.DspLeg.Left,  new FormatComponent("", "", "", FormatComponentType.Xyz, -1.0, 0.0, 0.0)},
            { StereoIdentGeneratorProcess.DspLeg.Right, new FormatComponent("", "", "", FormatComponentType.Xyz,  1.0, 0.0, 0.0)}
        };
        /// <summary>
        /// These function fields are kept so the update methods can read current values from them.
        /// </summary>
        private readonly ToolboxConverter m_levelFunction;
        private readonly RmsGainOptionGenericFunction m_gainFunction;
        private readonly ConnectionLayout m_generateFunction;
        private readonly StereoIdentTypeFunction m_typeFunction;
		#endregion

		#region Constructors
        public DatabaseResolver(AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength)
			: base( nameToken, reasonCount, syncObjectLength, LedColourType.Green, false, false)//Added because this block may only be used in protected Input/Outputs. Therefore it must be possible to save project files.
        {

            // Each function is assigned to its field and registered with StoreFunction in one
            // expression.
            StoreFunction(m_levelFunction = new ToolboxConverter("StereoIdentGeneratorAlignLevel", nameToken, reasonCount, 0, this));
            StoreFunction(m_gainFunction = new RmsGainOptionGenericFunction("StereoIdentGeneratorGainOption", nameToken, reasonCount, 0, this));
            StoreFunction(m_generateFunction = new ConnectionLayout("StereoIdentGeneratorGenerate", nameToken, reasonCount, 0, this));
            StoreFunction(m_typeFunction = new StereoIdentTypeFunction("StereoIdentGeneratorIdentType", nameToken, reasonCount, 0, this));
            // Each EnumToSwitch names its target function by string, which must match the name
            // given to StereoIdentTypeFunction above; the Cycle entry passes null where the next
            // two pass a fixed enum value. None of these switches is kept in a field.
            new EnumToSwitch<StereoIdentType>("StereoIdentGeneratorIdentType", nameToken, reasonCount, 0, "StereoIdentGeneratorIdentType.Cycle", new []{"Type"}/* The name to display*/, null, null, AssignerFunctionLocation.Here, null, null, null, true);
            new EnumToSwitch<StereoIdentType>("StereoIdentGeneratorIdentType", nameToken, reasonCount, 0, "StereoIdentGeneratorIdentType.GLITS", new[] { "GLTS", "GLITS" }/* The name to display*/, StereoIdentType.Glits, AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<StereoIdentType>("StereoIdentGeneratorIdentType", nameToken, reasonCount, 0, "StereoIdentGeneratorIdentType.EBU", new[] { "EBU" }, StereoIdentType.Ebu, AssignerFunctionLocation.Here, null, null, true);

            new EnumToSwitch<StereoIdentGainOption>("StereoIdentGeneratorGainOption", nameToken, reasonCount, 0, "StereoIdentGeneratorGainOption.Cycle", new[]{"Gain"}, null, null, AssignerFunctionLocation.Here, null, null, null, true);
            // Pairs MeasurementSignal with AlignmentSignal in a two-value list and lights the LED
            // On only for MeasurementSignal; the -12dB in its labels matches the offset
            // PublishConfig applies.
            new EnumToSwitch<StereoIdentGainOption>("StereoIdentGeneratorGainOption", nameToken, reasonCount, 0, "StereoIdentGeneratorGainOption.MS", new[] { "MS", "MS (-12dB)", "Measurement Signal (-12dB)" }, new List<StereoIdentGainOption> { StereoIdentGainOption.MeasurementSignal, StereoIdentGainOption.AlignmentSignal }, new Dictionary<StereoIdentGainOption, LedValueEventArgs> { { StereoIdentGainOption.MeasurementSignal, LedValueEventArgs.On } }, AssignerFunctionLocation.Here, null, null, null, true);
            // Same pattern for PermittedMaxSignal; the +9dB in its labels matches the offset
            // PublishConfig applies.
            new EnumToSwitch<StereoIdentGainOption>("StereoIdentGeneratorGainOption", nameToken, reasonCount, 0, "StereoIdentGeneratorGainOption.PMS", new[] { "PMS", "PMS (+9dB)", "Permitted Maximum Signal (+9dB)" }, new List<StereoIdentGainOption> { StereoIdentGainOption.PermittedMaxSignal, StereoIdentGainOption.AlignmentSignal }, new Dictionary<StereoIdentGainOption, LedValueEventArgs> { { StereoIdentGainOption.PermittedMaxSignal,  LedValueEventArgs.On } }, AssignerFunctionLocation.Here, null, null, null, true);

            SelectDrive("StereoIdentGeneratorIn", true, PathLoader.OptionsHelper.nameToken, StandardLegends.FxInLegends);

            AddResetFunction("StereoIdentGeneratorReset");
            // Without a reset button in Options, the reset function's input is marked invalid.
            if (!Options.Options.HasToneGeneratorResetButton)
            {
                m_resetFunction.GenericAssignerFunction.SetInputValidity(InputValidity.InputInvalid, true);
            }
            AddGroupAwareFunction();
            // ConnectAspect is deferred until format info is ready, because it subscribes to
            // FormatInfo and runs the first leg mapping.
            CallWhenFormatInfoReady(ConnectAspect);
        }
		#endregion

		#region Properties
		/// <summary>
		/// Two inputs and two outputs, matching the two-entry leg array built in CreateProcess.
		/// </summary>
		public override int NumInputs { get { return 2; } }
		public override int NumOutputs { get { return 2; } }

		#endregion

        #region Block-Independent Methods

        /// <summary>
        /// Typed view of the shared base field messageList; the as-cast yields null when the field
        /// holds nothing or another type, so every use checks for null first.
        /// </summary>
        private StereoIdentGeneratorProcess Process
        {
            get { return messageList as StereoIdentGeneratorProcess; }
            set { messageList = value; }
        }

        /// <summary>
        /// Despite its name, this allocates nothing. It builds one leg per format component, all
        /// NoLeg to start, and gives each reference leg the first component at its position. For
        /// example, components at right then left positions give [Right, Left]. A null format, or
        /// components at neither position, leave [NoLeg, NoLeg], which is still sent to the
        /// process.
        /// </summary>
        private void CreateProcess()
        {
            // The same lock guards allocation in DisposeMenu and release in SaveFunction, so the
            // process cannot be freed during a write.
            lock (cancelList)
            {
                if (Process != null) 
                {
                    StereoIdentGeneratorProcess.DspLeg[] formatComponentToDspLeg = new[] { StereoIdentGeneratorProcess.DspLeg.NoLeg, StereoIdentGeneratorProcess.DspLeg.NoLeg };

                    Format format = SearchDatabase();
                    if (format != null)
                    {
                        foreach (KeyValuePair<StereoIdentGeneratorProcess.DspLeg, FormatComponent> kvp in ShowList)
                        {
                            for (int formatComponentIx = 0; formatComponentIx < format.NumComponents; formatComponentIx++)
                            {
                                if (((IEnumerable<FormatComponent>)format.FormatComponents).ElementAt(formatComponentIx).IsPositionallyEquivalentTo(kvp.Value))
                                {
                                    formatComponentToDspLeg[formatComponentIx] = kvp.Key;
                                    // Stops at the first match, so each leg takes at most one
                                    // index; a later leg matching the same index overwrites the
                                    // earlier one.
                                    break;
                                }
                            }
                        }
                    }
                    Process.SetFormatComponentToDspLeg(formatComponentToDspLeg);
                    TraceStereoBlock.TraceEvent(TraceEventType.Verbose, 0, "UpdateFormatComponentToDspLeg() called for \"{0} {1}\"; formatComponentToDspLeg=[{2} {3}]", Regularity, Regular, formatComponentToDspLeg[0], formatComponentToDspLeg[1]);
                }
            }

        }

        /// <summary>
        /// Takes a process from the pool and stores it in messageList through Process.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                Process = AddCommand.StereoIdentGenerators.Allocate();
            }
        }

        /// <summary>
        /// Returns the process to the pool if one is held.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (Process!= null)
                {
                    AddCommand.StereoIdentGenerators.Free(Process);
                    // Clearing Process makes later update calls skip their writes instead of
                    // touching a process already returned to the pool.
                    Process = null;
                }
            }
        }

        public void PublishConfig()
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    // The gain option adds -12 dB for MeasurementSignal, +9 dB for
                    // PermittedMaxSignal and 0 otherwise. For example, a level of -18 with
                    // MeasurementSignal gives -30 dB, and with PermittedMaxSignal gives -9 dB.
                    double gainDb = m_gainFunction.CurrentEnumValue.EnumValue == StereoIdentGainOption.MeasurementSignal
                        ? -12
                        : m_gainFunction.CurrentEnumValue.EnumValue == StereoIdentGainOption.PermittedMaxSignal
                            ? 9
                            : 0;

                    // The summed dB value is converted by ProcessingBlockUtils.DBToGain and
                    // narrowed to float for the process.
                    Process.Gain = (float)ProcessingBlockUtils.DBToGain(m_levelFunction.CurrentRealValue.RealValue + gainDb);
                    TraceStereoBlock.TraceEvent(TraceEventType.Verbose, 0, "UpdateGain() called for \"{0} {1}\". Written DSP value Gain={2}", Regularity, Regular, Process.Gain);
                }
            }
        }

        /// <summary>
        /// Called from ConnectionLayout.UpdateHardware to push the generate flag.
        /// </summary>
        public void ViewWindow()
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    Process.Generate = m_generateFunction.CurrentBoolValue.BoolValue;
                    TraceStereoBlock.TraceEvent(TraceEventType.Verbose, 0, "UpdateGenerate() called for \"{0} {1}\". Written DSP value Generate={2}", Regularity, Regular, Process.Generate);
                }
            }
          }

        /// <summary>
        /// Copies the selected ident type enum into the process.
        /// </summary>
        public void TestIcon()
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    Process.IdentType = m_typeFunction.CurrentEnumValue.EnumValue;
                    TraceStereoBlock.TraceEvent(TraceEventType.Verbose, 0, "UpdateIdentType() called for \"{0} {1}\". Written DSP value IdentType={2}", Regularity, Regular, Process.IdentType);
                }
            }
        }
        #endregion

        #region Private Methods

        private void EditToolbar()
        {
        }

        #endregion

        #region Group-Aware Methods

        /// <summary>
        /// Slave blocks in this block's group; OfType drops any that are not DatabaseResolver.
        /// </summary>
        private IEnumerable<DatabaseResolver> UncheckResource 
        { 
            get { return GroupingAwareFunction.GetSlaveBlocks().OfType<DatabaseResolver>(); }
        }

        /// <summary>
        /// Master blocks in this block's group, filtered the same way.
        /// </summary>
        private IEnumerable<DatabaseResolver> SortQueue
        {
            get { return GroupingAwareFunction.GetMasterBlocks().OfType<DatabaseResolver>(); }
        }

        #endregion

        /// <summary>
        /// Subscribes only when FormatInfo exists, but always runs one update, so slaves still get
        /// a mapping when this block has no format info.
        /// </summary>
        private void ConnectAspect()
        {
            if (FormatInfo != null)
            {
                FormatInfo.FormatChangedEvent += HandleFormatInfoFormatChangedEvent;
            }
            UpdateGroupAwareFunctions();
        }

        private void HandleFormatInfoFormatChangedEvent(FormatChangeType obj)
        {
            UpdateGroupAwareFunctions();
        }

        /// <summary>
        /// Maps this block first, then each slave; a slave without its own FormatInfo then finds a
        /// format through its masters in SearchDatabase.
        /// </summary>
        private void UpdateGroupAwareFunctions()
        {
            CreateProcess();
            foreach (var b in UncheckResource)
            {
                b.CreateProcess();
            }
        }

        /// <summary>
        /// Returns this block's own format when it has FormatInfo, otherwise the format of the
        /// first master that has FormatInfo, otherwise null.
        /// </summary>
        public Format SearchDatabase()
        {
            if (FormatInfo == null)
            {
                var extensionExceptions = SortQueue;
                if (extensionExceptions != null)
                {
                    foreach (var stereoIdentGeneratorBlock in extensionExceptions)
                    {
                        if (stereoIdentGeneratorBlock.FormatInfo != null)
                        {
                            return stereoIdentGeneratorBlock.FormatInfo.GetFormat();
                        }
                    }
                }
                return null;
            }

            return FormatInfo.GetFormat();
        }
    }
}
