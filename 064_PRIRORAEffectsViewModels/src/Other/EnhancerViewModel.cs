/*
 * Builds the view model for an enhancer effect: eight real-valued assigner controls (input gain,
 * low and high bands each with cut-off, drive and amount, and output gain), plus an optional
 * matching set of eight label displays. The constructor creates every control and registers it
 * through AddChildren, and a readonly flag set there decides whether the labels exist. LoadInScope
 * then hands each control, paired with a string name, to an AssignerScope, so it depends on the
 * constructor having filled the properties.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.Effects.ViewModels.Other
{
    public class EnhancerViewModel :
        ContainerViewModel,
        ILoadsInAssignerScope
    {
        /// <summary>
        /// Set once in the constructor and read again in LoadInScope, so both steps agree on
        /// whether the display controls exist.
        /// </summary>
        private readonly bool includesLabelDisplays;

        public EnhancerViewModel(bool makeLabelViewModel = false)
        {
            includesLabelDisplays = makeLabelViewModel;

            // Each assignment inside the call stores the new control in its property and also
            // passes it to AddChildren, so the property and the registered child are the same
            // instance.
            AddChildren(
                InputGain = new SelectableRealAssignerControlData(),
                LfCutOff = new SelectableRealAssignerControlData(),
                LfDrive = new SelectableRealAssignerControlData(),
                LfAmount = new SelectableRealAssignerControlData(),
                HfCutOff = new SelectableRealAssignerControlData(),
                HfDrive = new SelectableRealAssignerControlData(),
                HfAmount = new SelectableRealAssignerControlData(),
                OutputGain = new SelectableRealAssignerControlData()
                );
            if (includesLabelDisplays)
            {
                AddChildren(
                    InputGainDisplay = new LabelDisplayViewModel(),
                    LfCutOffDisplay = new LabelDisplayViewModel(),
                    LfDriveDisplay = new LabelDisplayViewModel(),
                    LfAmountDisplay = new LabelDisplayViewModel(),
                    HfCutOffDisplay = new LabelDisplayViewModel(),
                    HfDriveDisplay = new LabelDisplayViewModel(),
                    HfAmountDisplay = new LabelDisplayViewModel(),
                    OutputGainDisplay = new LabelDisplayViewModel()
                    );
            }
        }

        /// <summary>
        /// Fixed for the class, reporting this view model as the Enhancer entry of EffectsRackType.
        /// </summary>
        public EffectsRackType EffectType => EffectsRackType.Enhancer;
        public SelectableRealAssignerControlData InputGain { get; private set; }

        public SelectableRealAssignerControlData LfCutOff { get; private set; }
        public SelectableRealAssignerControlData LfDrive { get; private set; }
        public SelectableRealAssignerControlData LfAmount { get; private set; }

        public SelectableRealAssignerControlData HfCutOff { get; private set; }
        public SelectableRealAssignerControlData HfDrive { get; private set; }
        public SelectableRealAssignerControlData HfAmount { get; private set; }

        public SelectableRealAssignerControlData OutputGain { get; private set; }

        /// <summary>
        /// These eight display properties stay null unless the constructor was given true.
        /// </summary>
        public LabelDisplayViewModel InputGainDisplay { get; private set; }
        public LabelDisplayViewModel LfCutOffDisplay { get; private set; }
        public LabelDisplayViewModel LfDriveDisplay { get; private set; }
        public LabelDisplayViewModel LfAmountDisplay { get; private set; }
        public LabelDisplayViewModel HfCutOffDisplay { get; private set; }
        public LabelDisplayViewModel HfDriveDisplay { get; private set; }
        public LabelDisplayViewModel HfAmountDisplay { get; private set; }
        public LabelDisplayViewModel OutputGainDisplay { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The string paired with each control is the name it is built under; the gain controls
            // use "Input" and "Output" rather than their property names. A repeated key would make
            // the dictionary initializer throw.
            assignerScope.BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string>
                {
                    {InputGain, "Input"},
                    {LfCutOff, "LfCutOff"},
                    {LfDrive, "LfDrive"},
                    {LfAmount, "LfAmount"},
                    {HfCutOff, "HfCutOff"},
                    {HfDrive, "HfDrive"},
                    {HfAmount, "HfAmount"},
                    {OutputGain, "Output"}
                    });
            // When the flag is false the display properties are null, and Dictionary throws
            // ArgumentNullException on a null key, so the second batch is built only when the
            // constructor created it.
            if (includesLabelDisplays)
            {
                assignerScope.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string>
                    {
                        {InputGainDisplay, "InputDisplay"},
                        {LfCutOffDisplay, "LfCutOffDisplay"},
                        {LfDriveDisplay, "LfDriveDisplay"},
                        {LfAmountDisplay, "LfAmountDisplay"},
                        {HfCutOffDisplay, "HfCutOffDisplay"},
                        {HfDriveDisplay, "HfDriveDisplay"},
                        {HfAmountDisplay, "HfAmountDisplay"},
                        {OutputGainDisplay, "OutputDisplay"}
                    });
            }
        }
    }
}
