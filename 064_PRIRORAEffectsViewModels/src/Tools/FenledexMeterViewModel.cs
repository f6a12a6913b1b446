/*
 * Defines the full-size sound level meter view model. The constructor builds sixteen child
 * controls through AddChildren, and LoadInScope binds each one to a console parameter using the
 * same key strings as the small-screen view. Here the three calibration readouts are
 * ValueDisplayStringViewModel controls. EffectType and GainWarning are fixed values that the view
 * can read without any binding.
 */
namespace PRIRORA.Effects.ViewModels.Tools
{
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;


    public class FenledexMeterViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// This constant text is returned by GainWarning and is not among the keys passed to
        /// BuildAssignerControls.
        /// </summary>
        private const string GainWarningText = "Ensure total gain through console is 0dB. See Help for details.";

        /// <summary>
        /// Each control is assigned to its property inside the AddChildren argument list, so the
        /// registered child and the property refer to the same object.
        /// </summary>
        public FenledexMeterViewModel()
        {
            AddChildren(Uncalibrated = new LedSwitchAssignerControlViewModel(),
                        Sensitivity = new LedSwitchAssignerControlViewModel(),
                        MicSensitivity = new ValueDisplayStringViewModel(),
                        CalibrationGain = new ValueDisplayStringViewModel(),
                        Auto = new LedSwitchAssignerControlViewModel(),
                        AutoCalibration = new LedSwitchAssignerControlViewModel(),
                        AutoCalibrationLevel = new ValueDisplayStringViewModel(),
                        FsMeterText = new MeterViewModel(),
                        Fast = new LedSwitchAssignerControlViewModel(),
                        Slow = new LedSwitchAssignerControlViewModel(),
                        Impulse = new LedSwitchAssignerControlViewModel(),
                        ZWeighting = new LedSwitchAssignerControlViewModel(),
                        AWeighting = new LedSwitchAssignerControlViewModel(),
                        CWeighting = new LedSwitchAssignerControlViewModel(),
                        FenledexMeterVm = new MeterViewModel(),
                        FenledexMeterText = new MeterViewModel());
        }

        /// <summary>
        /// Always reports FENLEDEXMeter, whatever the state of the controls. It is declared as a
        /// plain property here, not as an override.
        /// </summary>
        public EffectsRackType EffectType
        {
            get { return EffectsRackType.FENLEDEXMeter; }
        }

        /// <summary>
        /// Set only in the constructor, so LoadInScope sees non-null, distinct instances. A null
        /// key would make the dictionary initializer throw ArgumentNullException.
        /// </summary>
        public LedSwitchAssignerControlViewModel Uncalibrated { get; private set; }
        public LedSwitchAssignerControlViewModel Sensitivity { get; private set; }
        public ValueDisplayStringViewModel MicSensitivity { get; private set; }
        public ValueDisplayStringViewModel CalibrationGain { get; private set; }
        public LedSwitchAssignerControlViewModel Auto { get; private set; }
        public LedSwitchAssignerControlViewModel AutoCalibration { get; private set; }
        public ValueDisplayStringViewModel AutoCalibrationLevel { get; private set; }
        public MeterViewModel FsMeterText { get; private set; }
        public LedSwitchAssignerControlViewModel Fast { get; private set; }
        public LedSwitchAssignerControlViewModel Slow { get; private set; }
        public LedSwitchAssignerControlViewModel Impulse { get; private set; }
        public LedSwitchAssignerControlViewModel ZWeighting { get; private set; }
        public LedSwitchAssignerControlViewModel AWeighting { get; private set; }
        public LedSwitchAssignerControlViewModel CWeighting { get; private set; }
        public MeterViewModel FenledexMeterVm { get; private set; }
        public MeterViewModel FenledexMeterText { get; private set; }

        /// <summary>
        /// This method is not virtual, unlike the small-screen LoadInScope, so a derived class
        /// cannot override it to extend the bindings. The sixteen key strings match the
        /// small-screen class entry for entry, so a change to one list needs the same change in the
        /// other.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                {
                                                    {Uncalibrated, "UnCal"},
                                                    {Sensitivity, "Sens"},
                                                    {MicSensitivity, "MicSensitivity"},
                                                    {CalibrationGain, "CalibrationGain"},
                                                    {Auto, "Auto"},
                                                    {AutoCalibration, "AutoCalib"},
                                                    {AutoCalibrationLevel, "AutoCalibLevel"},
                                                    {FsMeterText, "FsMeterText"},
                                                    {Fast, "Fast"},
                                                    {Slow, "Slow"},
                                                    {Impulse, "Impulse"},
                                                    {ZWeighting, "Z"},
                                                    {AWeighting, "A"},
                                                    {CWeighting, "C"},
                                                    {FenledexMeterVm, "Meter"},
                                                    {FenledexMeterText, "MeterText"},
                                                });
        }

        /// <summary>
        /// Returns the same constant on every read, with no dependence on meter or calibration
        /// state.
        /// </summary>
        public string GainWarning
        {
            get { return GainWarningText; }
        }
    }
}
