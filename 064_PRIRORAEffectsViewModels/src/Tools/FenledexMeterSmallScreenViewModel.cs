/*
 * Defines the small-screen view model for the sound level meter. The constructor creates sixteen
 * child controls and registers them with the container through AddChildren. LoadInScope later
 * binds each one to a console parameter by a fixed key string. The properties are set only in the
 * constructor, so the controls exist before any binding call and stay the same instances
 * afterwards. The view reads the controls through these properties and reads the banner image
 * through FenledexMeterImage.
 */
namespace PRIRORA.Effects.ViewModels.Tools
{
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;


    /// <summary>
    /// Small-screen sound level meter view. It holds the same sixteen controls as
    /// FenledexMeterViewModel, but the calibration readouts are LabelDisplayViewModel instead of
    /// ValueDisplayStringViewModel. Its LoadInScope is virtual, so a derived view can extend the
    /// bindings.
    /// </summary>
    public class FenledexMeterSmallScreenViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public FenledexMeterSmallScreenViewModel()
        {
            // Each assignment inside the argument list both stores the new control in its property
            // and passes it to AddChildren, so the property and the registered child are the same
            // object. A control left out of this call would still be reachable through its
            // property but would not be passed to AddChildren.
            AddChildren(Uncalibrated = new LedSwitchAssignerControlViewModel(),
                        Sensitivity = new LedSwitchAssignerControlViewModel(),
                        MicSensitivity = new LabelDisplayViewModel(),
                        CalibrationGain = new LabelDisplayViewModel(),
                        Auto = new LedSwitchAssignerControlViewModel(),
                        AutoCalibration = new LedSwitchAssignerControlViewModel(),
                        AutoCalibrationLevel = new LabelDisplayViewModel(),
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
        /// This is a verbatim string, so the backslashes are literal path separators. The relative
        /// path is returned unchanged on every read.
        /// </summary>
        public string FenledexMeterImage
        {
            get { return @"Tools\FENLEDEXMeter\SPLmet-visual-57.png"; }
        }

        /// <summary>
        /// These sixteen properties are the dictionary keys in LoadInScope. Their private setters
        /// are used only in the constructor, so the keys are never null and are never replaced
        /// between binding calls.
        /// </summary>
        public LedSwitchAssignerControlViewModel Uncalibrated { get; private set; }
        public LedSwitchAssignerControlViewModel Sensitivity { get; private set; }
        public LabelDisplayViewModel MicSensitivity { get; private set; }
        public LabelDisplayViewModel CalibrationGain { get; private set; }
        public LedSwitchAssignerControlViewModel Auto { get; private set; }
        public LedSwitchAssignerControlViewModel AutoCalibration { get; private set; }
        public LabelDisplayViewModel AutoCalibrationLevel { get; private set; }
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
        /// The key strings must match the console parameter names exactly. They are kept identical
        /// to FenledexMeterViewModel so both screens drive the same parameters.
        /// </summary>
        public virtual void LoadInScope(AssignerScope assignerScope)
        {
            // Each key is a distinct new instance, so the Add calls made by the collection
            // initializer never meet a duplicate key, which would throw ArgumentException. The
            // three LabelDisplayViewModel entries compile as keys only because that type converts
            // to IBuildsAssignerControl. An override that adds controls can call this method first
            // and then build its own entries in a separate dictionary, as
            // SmallScreenStereoIdentGeneratorViewModel does with its base.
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
    }

}
