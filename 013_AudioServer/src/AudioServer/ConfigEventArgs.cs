/*
 * Stereo ident generator processing block with two inputs and two outputs: it owns align level,
 * gain option, generate and ident type functions, holds a DSP process taken from the engine's
 * generator pool, and writes those function values to it. Each function's hardware update calls
 * one of the public write methods, and every DSP access runs under the same lock as allocation and
 * release, doing nothing while no process is held. When format information arrives or changes, it
 * maps format components to the left and right DSP legs for itself and its group slaves, using a
 * master's format when it has none.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    internal class ConfigEventArgs : ControlInfo
    {
        private readonly IconLoader alignLevel;
        private readonly CommandProvider gainOption;
        private readonly ConfigType generate;
        private readonly TextFileSite identType;
        protected static readonly SeverityTraceSource rootFont = new SeverityTraceSource("StereoIdentGenBlock");

        /// <summary>
        /// Reference components for the two legs; they differ only in the fifth argument, -1.0 for
        /// Left and 1.0 for Right, and are compared with the current format's components through
        /// IsPositionallyEquivalentTo.
        /// </summary>
        private static readonly Dictionary<StereoIdentGeneratorProcess.DspLeg, FormatComponent> legComponents = new Dictionary<StereoIdentGeneratorProcess.DspLeg, FormatComponent>
        {
            { StereoIdentGeneratorProcess.DspLeg.Left, new FormatComponent("", "", "", FormatComponentType.SystemUnknown, -1.0, 0.0, 0.0) },
            { StereoIdentGeneratorProcess.DspLeg.Right, new FormatComponent("", "", "", FormatComponentType.SystemUnknown, 1.0, 0.0, 0.0) }
        };

        public ConfigEventArgs(AssignerRegularity regularity, int regular, AutoSection autoSection)
            : base(regularity, regular, autoSection, LedColourType.Yellow, false, false)
        {
            // Each function is created with index 0 and stored on the block; align level and gain
            // option feed RegisterStream, generate feeds ReduceConfig and ident type feeds
            // ProcessDatabase.
            StoreFunction(alignLevel = new IconLoader("StereoIdentGeneratorAlignLevel", regularity, regular, 0, this));
            StoreFunction(gainOption = new CommandProvider("StereoIdentGeneratorGainOption", regularity, regular, 0, this));
            StoreFunction(generate = new ConfigType("StereoIdentGeneratorGenerate", regularity, regular, 0, this));
            StoreFunction(identType = new TextFileSite("StereoIdentGeneratorIdentType", regularity, regular, 0, this));
            // Switch mappings onto the ident type and gain option functions: the Cycle entries
            // pass no fixed value, while the GLITS and EBU entries each carry a single ident type.
            new EnumToSwitch<StereoIdentType>("StereoIdentGeneratorIdentType", regularity, regular, 0, "StereoIdentGeneratorIdentType.Cycle", new[] { "Type" });
            new EnumToSwitch<StereoIdentType>("StereoIdentGeneratorIdentType", regularity, regular, 0, "StereoIdentGeneratorIdentType.GLITS", new[] { "GLTS", "GLITS" }, StereoIdentType.GLITS);
            new EnumToSwitch<StereoIdentType>("StereoIdentGeneratorIdentType", regularity, regular, 0, "StereoIdentGeneratorIdentType.EBU", new[] { "EBU" }, StereoIdentType.EBU);
            new EnumToSwitch<StereoIdentGainOption>("StereoIdentGeneratorGainOption", regularity, regular, 0, "StereoIdentGeneratorGainOption.Cycle", new[] { "Gain" });
            // The MS and PMS switches each pass their own option together with Off, and light the
            // LED only while their own option is the value.
            new EnumToSwitch<StereoIdentGainOption>("StereoIdentGeneratorGainOption", regularity, regular, 0, "StereoIdentGeneratorGainOption.MS", new[] { "MS", "MS (-12dB)", "Measurement Signal (-12dB)" },
                new List<StereoIdentGainOption> { StereoIdentGainOption.MS, StereoIdentGainOption.Off }, new Dictionary<StereoIdentGainOption, LedValueEventArgs> { { StereoIdentGainOption.MS, LedValueEventArgs.On } });
            new EnumToSwitch<StereoIdentGainOption>("StereoIdentGeneratorGainOption", regularity, regular, 0, "StereoIdentGeneratorGainOption.PMS", new[] { "PMS", "PMS (+9dB)", "Permitted Maximum Signal (+9dB)" },
                new List<StereoIdentGainOption> { StereoIdentGainOption.PMS, StereoIdentGainOption.Off }, new Dictionary<StereoIdentGainOption, LedValueEventArgs> { { StereoIdentGainOption.PMS, LedValueEventArgs.On } });
            OrderDialog("StereoIdentGeneratorIn", true, DiskEventArgs.FunctionAttribute.queryHeader, StandardLegends.FxInLegends);
            AddResetFunction("StereoIdentGeneratorReset");
            // Without the tone generator reset button option the reset function is still added,
            // but its assigner input is set to Prohibited.
            if (!Options.Options.HasToneGeneratorResetButton)
            {
                m_resetFunction.GenericAssignerFunction.SetInputValidity(InputValidity.Prohibited, true);
            }
            AddGroupAwareFunction();
            CallWhenFormatInfoReady(OnFormatInfoReady);
        }

        public override int NumInputs => 2;

        public override int NumOutputs => 2;

        private IEnumerable<ConfigEventArgs> SlaveBlocks => GroupingAwareFunction.GetSlaveBlocks().OfType<ConfigEventArgs>();

        private IEnumerable<ConfigEventArgs> MasterBlocks => GroupingAwareFunction.GetMasterBlocks().OfType<ConfigEventArgs>();

        /// <summary>
        /// Typed view over the inherited wrapperEnabled slot; the getter yields null when the slot
        /// holds anything other than a StereoIdentGeneratorProcess.
        /// </summary>
        private StereoIdentGeneratorProcess Process
        {
            get => wrapperEnabled as StereoIdentGeneratorProcess;
            set => wrapperEnabled = value;
        }

        private void OnFormatInfoReady()
        {
            // With FormatInfo still null this block runs only the initial mapping and follows no
            // later format changes itself; as a slave it is still remapped through its master's
            // UpdateAllFormatComponentToDspLeg.
            if (FormatInfo != null)
            {
                FormatInfo.FormatChangedEvent += OnFormatChanged;
            }
            UpdateAllFormatComponentToDspLeg();
        }

        private void OnFormatChanged(FormatChangeType changeType)
        {
            UpdateAllFormatComponentToDspLeg();
        }

        /// <summary>
        /// Slaves are remapped too, because a slave without its own FormatInfo takes its format
        /// from a master through SearchMethod.
        /// </summary>
        private void UpdateAllFormatComponentToDspLeg()
        {
            UpdateFormatComponentToDspLeg();
            foreach (var e in SlaveBlocks)
            {
                e.UpdateFormatComponentToDspLeg();
            }
        }

        /// <summary>
        /// Returns the block's own format, else the format of the first master that has FormatInfo,
        /// else null; a null result leaves both legs unmapped.
        /// </summary>
        public Format SearchMethod()
        {
            if (FormatInfo == null)
            {
                var masters = MasterBlocks;
                if (masters != null)
                {
                    foreach (var master in masters)
                    {
                        if (master.FormatInfo != null)
                        {
                            return master.FormatInfo.GetFormat();
                        }
                    }
                }
                return null;
            }
            return FormatInfo.GetFormat();
        }

        private void UpdateFormatComponentToDspLeg()
        {
            lock (previousSession)
            {
                if (Process != null)
                {
                    // -1 marks a format component that matches neither leg; both entries stay -1
                    // when no format is found.
                    var legs = new[] { (StereoIdentGeneratorProcess.DspLeg)(-1), (StereoIdentGeneratorProcess.DspLeg)(-1) };
                    var format = SearchMethod();
                    if (format != null)
                    {
                        // For each leg, the first positionally equivalent component gets that leg
                        // and the inner search stops, e.g. a format whose components match left
                        // then right yields [Left, Right], and one whose components match neither
                        // yields [-1, -1].
                        foreach (var entry in legComponents)
                        {
                            for (var i = 0; i < format.NumComponents; i++)
                            {
                                if (format.FormatComponents.ElementAt(i).IsPositionallyEquivalentTo(entry.Value))
                                {
                                    legs[i] = entry.Key; break;
                                }
                            }
                        }
                    }
                    // Written even when nothing matched, so any mapping from an earlier format is
                    // overwritten.
                    Process.SetFormatComponentToDspLeg(legs);
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "UpdateFormatComponentToDspLeg() called for \"{0} {1}\"; formatComponentToDspLeg=[{2} {3}]", Regularity, Regular, legs[0], legs[1]);
                }
            }
        }

        /// <summary>
        /// Takes a generator process from the engine pool; until this runs, every write method does
        /// nothing.
        /// </summary>
        protected override void UncheckXmlFile()
        {
            lock (previousSession)
            {
                Process = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.StereoIdentGenerators.Allocate();
            }
        }

        /// <summary>
        /// Returns the process to the pool and clears the reference, so later writes stop and a
        /// repeated call frees nothing.
        /// </summary>
        protected override void ChangeConnection()
        {
            lock (previousSession)
            {
                if (Process != null)
                {
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.StereoIdentGenerators.Free(Process);
                    Process = null;
                }
            }
        }

        public void RegisterStream()
        {
            lock (previousSession)
            {
                if (Process != null)
                {
                    // Offset in dB from the gain option: MS -12, PMS +9, anything else 0. With an
                    // align level of 0 dB, MS gives -12 dB and PMS +9 dB, which DBToGain turns
                    // into the float gain written to the process.
                    var offset = gainOption.CurrentEnumValue.EnumValue == StereoIdentGainOption.MS ? -12.0 : (gainOption.CurrentEnumValue.EnumValue == StereoIdentGainOption.PMS ? 9.0 : 0.0);
                    Process.Gain = (float)ProcessingBlockUtils.DBToGain(alignLevel.CurrentRealValue.RealValue + offset);
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "UpdateGain() called for \"{0} {1}\". Written DSP value Gain={2}", Regularity, Regular, Process.Gain);
                }
            }
        }

        public void ReduceConfig()
        {
            lock (previousSession)
            {
                if (Process != null)
                {
                    Process.Generate = generate.CurrentBoolValue.BoolValue;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "UpdateGenerate() called for \"{0} {1}\". Written DSP value Generate={2}", Regularity, Regular, Process.Generate);
                }
            }
        }

        public void ProcessDatabase()
        {
            lock (previousSession)
            {
                if (Process != null)
                {
                    // The ident type enum is passed to the process unchanged.
                    Process.IdentType = identType.CurrentEnumValue.EnumValue;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "UpdateIdentType() called for \"{0} {1}\". Written DSP value IdentType={2}", Regularity, Regular, Process.IdentType);
                }
            }
        }
    }
}
