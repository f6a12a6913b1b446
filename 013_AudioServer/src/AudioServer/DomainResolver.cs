/*
 * Wraps one Ambisonics encoder processing block. The constructor creates azimuth, elevation, gain,
 * output order and output normalisation functions, adds reset and in switches, and then registers
 * assigner bindings for the two enum buttons. UncheckXmlFile takes an encoder process from the DSP
 * engine's AmbisonicsEncoders pool and ChangeConnection returns it. In between, the five public
 * update methods read the current function values and write them to that process. All of these
 * methods share the previousSession lock and the EncoderProcess slot, and each update skips its
 * write while no process is held.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.Address;
using PRIRORA.GenericFunctionLib.Functions;
using PRIRORA.GenericFunctionLib.Guids;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Class representing the Ambisonics encoder block
    /// </summary>
    internal class DomainResolver : ControlInfo
    {
        #region Private Constants

        /// <summary>
        /// Trace source for the verbose message that each update method writes after it sets a DSP
        /// value.
        /// </summary>
        private static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource("AmbisonicsEncBlock");

        #endregion

        #region Private Static Readonly Fields

        /// <summary>
        /// One-element legend arrays, one for each enum member, built from that member's
        /// description text; GetLegends chooses among them when the per-member switch bindings are
        /// created.
        /// </summary>
        private static readonly string[] ambiXLegends = {AmbisonicsComponentOrdering.AmbiX.ToDescription()};
        private static readonly string[] fumaOrderLegends = {AmbisonicsComponentOrdering.Fuma.ToDescription()};
        private static readonly string[] sn3dLegends = {AmbisonicsNormalisation.Sn3d.ToDescription()};
        private static readonly string[] n3dLegends = {AmbisonicsNormalisation.N3d.ToDescription()};
        private static readonly string[] fumaNormalisationLegends = {AmbisonicsNormalisation.FuMa.ToDescription()};

        #endregion

        #region Private Fields

        /// <summary>
        /// The function fields are kept so the update methods can read current values and
        /// RegisterAssignerBindings can reach their assigner ids and names.
        /// </summary>
        private readonly ComponentConverter azimuthFunction;
        private readonly AddinContext elevationFunction;
        private readonly ConditionService gainFunction;
        private readonly ClientEditor outputOrderFunction;
        private readonly NetworkType outputNormalisationFunction;
        #endregion

        #region Private Properties

        /// <summary>
        /// Views the inherited wrapperEnabled slot as the encoder process. Because the getter uses
        /// "as", a slot holding any other type reads as null, and every update method then skips
        /// its DSP write.
        /// </summary>
        private AmbisonicsEncoderProcess EncoderProcess
        {
            get => wrapperEnabled as AmbisonicsEncoderProcess;
            set => wrapperEnabled = value;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public DomainResolver(AssignerRegularity regularity, int regular,
            AutoSection autoSection)
            : base(
                regularity, regular, autoSection, LedColourType.LedDarkCyan)
        {
            // Define and enable GenericFunctions.

            // Azimuth Knob.
            StoreFunction(azimuthFunction =
                    new ComponentConverter("AmbisonicsEncoderAzimuth", regularity, regular, 0, this),
                default(LedColourType?));

            // Elevation Knob.
            StoreFunction(
                elevationFunction =
                    new AddinContext("AmbisonicsEncoderElevation", regularity, regular, 0, this),
                default(LedColourType?));

            // Gain Knob.
            StoreFunction(
                gainFunction = new ConditionService("AmbisonicsEncoderGain", regularity, regular, 0, this),
                default(LedColourType?));
            
            // Output Order Button.
            StoreFunction(
                outputOrderFunction = new ClientEditor("AmbisonicsEncoderOutputOrder", regularity, regular, 0,
                    this), default(LedColourType?));

            // Output Normalisation Button.
            StoreFunction(outputNormalisationFunction = new NetworkType("AmbisonicsEncoderOutputNorm", regularity, regular, 0, this),
                default(LedColourType?));


            // Reset ProcessingBlock.
            AddResetFunction("AmbisonicsEncoderReset");

            // Add Unity/Bypass GenericSwitchFunction.
            OrderDialog("AmbisonicsEncoderIn", true, DiskEventArgs.FunctionAttribute.currentKeywords, StandardLegends.FxInLegends);

            // Register AssignerBindings.
            RegisterAssignerBindings();
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Maps an output ordering to its legend array; any value other than AmbiX or Fuma yields
        /// null, and that null becomes the legends of the value's switch binding.
        /// </summary>
        private static string[] GetLegends(AmbisonicsComponentOrdering ordering)
        {
            switch (ordering)
            {
                case AmbisonicsComponentOrdering.AmbiX:
                    return ambiXLegends;
                case AmbisonicsComponentOrdering.Fuma:
                    return fumaOrderLegends;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Same mapping for normalisation, covering Sn3d, N3d and FuMa; any other value yields
        /// null.
        /// </summary>
        private static string[] GetLegends(AmbisonicsNormalisation normalisation)
        {
            switch (normalisation)
            {
                case AmbisonicsNormalisation.Sn3d:
                    return sn3dLegends;
                case AmbisonicsNormalisation.N3d:
                    return n3dLegends;
                case AmbisonicsNormalisation.FuMa:
                    return fumaNormalisationLegends;
                default:
                    return null;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// For each enum button this creates one ".Cycle" binding, built from the function's
        /// Id.Name and its urlList legends, and then one binding for each enum member, built from
        /// the function's Name. For example, the member AmbiX gives Name + ".AmbiX" with
        /// ambiXLegends.
        /// </summary>
        private void RegisterAssignerBindings()
        {
            // Output Order Assigner Bindings.
            new EnumToSwitch<AmbisonicsComponentOrdering>(outputOrderFunction.GenericAssignerFunction.Id,
                outputOrderFunction.GenericAssignerFunction.Id.Name + ".Cycle",
                ClientEditor.urlList);

            // Enum.GetValues lists every declared member, so a member added to
            // AmbisonicsComponentOrdering gains a binding here; GetLegends must also handle it, or
            // that binding gets null legends.
            foreach (var ledState in Enum.GetValues(typeof(AmbisonicsComponentOrdering)).Cast<AmbisonicsComponentOrdering>())
                new EnumToSwitch<AmbisonicsComponentOrdering>(outputOrderFunction.GenericAssignerFunction.Id,
                    outputOrderFunction.GenericAssignerFunction.Name + "." + ledState,
                    GetLegends(ledState), ledState);

            // Output Normalisation Assigner Bindings.
            new EnumToSwitch<AmbisonicsNormalisation>(outputNormalisationFunction.GenericAssignerFunction.Id,
                outputNormalisationFunction.GenericAssignerFunction.Name + ".Cycle",
                NetworkType.urlList);

            // Same per-member loop for AmbisonicsNormalisation, with the same need to keep
            // GetLegends in step with the enum.
            foreach (var ledState in Enum.GetValues(typeof(AmbisonicsNormalisation)).Cast<AmbisonicsNormalisation>())
                new EnumToSwitch<AmbisonicsNormalisation>(outputNormalisationFunction.GenericAssignerFunction.Id,
                    outputNormalisationFunction.GenericAssignerFunction.Name + "." + ledState,
                    GetLegends(ledState), ledState);
        }

        #endregion

        #region ProcessingBlock Members

        /// <summary>
        /// Fixed counts that do not depend on the selected output order or normalisation.
        /// </summary>
        public override int NumInputs => 12;

        public override int NumOutputs => 12;

        /// <summary>
        /// Allocation runs under the same lock as the updates and ChangeConnection, so it cannot
        /// interleave with them; if Allocate returns null, the slot stays null and the updates do
        /// nothing.
        /// </summary>
        protected override void UncheckXmlFile()
        {
            lock (previousSession)
            {
                EncoderProcess = PRIRORA.AudioServer
                    .AudioUtilsLib.DspEngine.AddCommand.AmbisonicsEncoders.Allocate();
            }
        }

        protected override void ChangeConnection()
        {
            lock (previousSession)
            {
                // Frees only when a process is held, then clears the slot so that a repeated call
                // or a later update never touches the returned process.
                if (EncoderProcess != null)
                {
                    PRIRORA.AudioServer
                        .AudioUtilsLib.DspEngine.AddCommand.AmbisonicsEncoders.Free(EncoderProcess);
                    EncoderProcess = null;
                }
            }
        }

        /// <summary>
        /// Azimuth
        /// </summary>
        public void ViewClient()
        {
            // Converts the azimuth function's current value with DegreesToRadians and casts it to
            // float for the DSP; the trace logs the converted double, taken before the cast.
            lock (previousSession)
            {
                if (EncoderProcess != null)
                {
                    var azimuth =
                        PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlockUtils.DegreesToRadians(
                            azimuthFunction.CurrentRealValue.RealValue);
                    EncoderProcess.Azimuth = (float) azimuth;
                    Tracer.TraceEvent(TraceEventType.Verbose, 0,
                        "UpdateAzimuth called for \"{0} {1}\". Set DSP value Azimuth={2}",
                        Regularity, Regular,
                        azimuth);
                }
            }
        }

        /// <summary>
        /// Elevation
        /// </summary>
        public void SelectSymbol()
        {
            // Same pattern as azimuth, reading elevationFunction and writing Elevation.
            lock (previousSession)
            {
                if (EncoderProcess != null)
                {
                    var elevation =
                        PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlockUtils.DegreesToRadians(
                            elevationFunction.CurrentRealValue.RealValue);
                    EncoderProcess.Elevation = (float) elevation;
                    Tracer.TraceEvent(TraceEventType.Verbose, 0,
                        "UpdateElevation called for \"{0} {1}\". Set DSP value Elevation={2}",
                        Regularity, Regular,
                        elevation);
                }
            }
        }

        /// <summary>
        /// Gain
        /// </summary>
        public void RegisterStream()
        {
            // ConditionService.UpdateHardware calls this method; the -32 to 32 knob value goes
            // through DBToGain before the float cast.
            lock (previousSession)
            {
                if (EncoderProcess != null)
                {
                    var gain =
                        PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlockUtils.DBToGain(
                            gainFunction.CurrentRealValue.RealValue);
                    EncoderProcess.Gain = (float) gain;
                    Tracer.TraceEvent(TraceEventType.Verbose, 0,
                        "UpdateGain called for \"{0} {1}\". Set DSP value Gain={2}",
                        Regularity, Regular,
                        gain);
                }
            }
        }

        /// <summary>
        /// Output Encoding
        /// </summary>
        public void DetachConnection()
        {
            lock (previousSession)
            {
                if (EncoderProcess != null)
                {
                    // The enum value is copied as is, with no conversion; the trace reads it back
                    // from the process after the write.
                    EncoderProcess.Normalisation = outputNormalisationFunction.CurrentEnumValue.EnumValue;
                    Tracer.TraceEvent(TraceEventType.Verbose, 0,
                        "UpdateOutputNormalisation called for \"{0} {1}\". Set DSP value Normalisation={2}",
                        Regularity, Regular,
                        EncoderProcess.Normalisation);
                }
            }
        }

        /// <summary>
        /// Output Order
        /// </summary>
        public void CopyDisk()
        {
            lock (previousSession)
            {
                if (EncoderProcess != null)
                {
                    // Same direct enum copy as normalisation, here for OutputOrder.
                    EncoderProcess.OutputOrder = outputOrderFunction.CurrentEnumValue.EnumValue;
                    Tracer.TraceEvent(TraceEventType.Verbose, 0,
                        "UpdateOutputOrder called for \"{0} {1}\". Set DSP value OutputOrder={2}",
                        Regularity,
                        Regular, EncoderProcess.OutputOrder);
                }
            }
        }

        #endregion
    }
}
