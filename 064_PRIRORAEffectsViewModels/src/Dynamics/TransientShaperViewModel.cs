/*
 * Builds a transient shaper panel whose label view models are optional, chosen once by a
 * constructor flag. The constructor always creates six controls and adds three
 * LabelDisplayViewModel children only when the flag is true. LoadInScope reads the same stored
 * flag to decide whether to build those labels. When the flag is false, the label properties stay
 * null and never go into a map.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Dynamics
{
    public class TransientShaperViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Stored readonly so that the constructor and LoadInScope make the same choice. If they
        /// disagreed, LoadInScope would put null labels into a Dictionary and throw
        /// ArgumentNullException.
        /// </summary>
        private readonly bool makeLabelViewModels;
    
        /// <summary>
        /// Defaults to false, so new TransientShaperViewModel() gets no labels.
        /// </summary>
        public TransientShaperViewModel(bool makeLabelViewModels = false)
        {
            this.makeLabelViewModels = makeLabelViewModels;

            // Each property is set inside the argument list, so the property and the child entry
            // are the same object.
            AddChildren(
                InputGain = new SelectableRealAssignerControlData(),
                Amount = new SelectableRealAssignerControlData(),
                Speed = new SelectableRealAssignerControlData(),
                Invert = new LedSwitchAssignerControlViewModel(),
                Solo = new LedSwitchAssignerControlViewModel(),
                OutputGain = new SelectableRealAssignerControlData());

            // Labels exist only for input gain, amount and output gain; Speed gets none.
            if (this.makeLabelViewModels)
            {
                AddChildren(
                    InputGainLabel = new LabelDisplayViewModel(),
                    AmountLabel = new LabelDisplayViewModel(),
                    OutGainLabel = new LabelDisplayViewModel());
            }
        }

        public EffectsRackType EffectType => EffectsRackType.TransientShaper;

        public string TransientShaperImage => "Dynamics\\TransientShaper\\TrnsShap-visual-57.png";

        /// <summary>
        /// The private setters are called only in the constructor, so these references stay fixed
        /// after construction.
        /// </summary>
        public SelectableRealAssignerControlData InputGain { get; private set; }

        public SelectableRealAssignerControlData Amount { get; private set; }

        public SelectableRealAssignerControlData Speed { get; private set; }

        public LedSwitchAssignerControlViewModel Invert { get; private set; }

        public LedSwitchAssignerControlViewModel Solo { get; private set; }

        public SelectableRealAssignerControlData OutputGain { get; private set; }

        /// <summary>
        /// Null unless the constructor was given true.
        /// </summary>
        public LabelDisplayViewModel InputGainLabel { get; private set; }

        public LabelDisplayViewModel AmountLabel { get; private set; }

        public LabelDisplayViewModel OutGainLabel { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Solo is mapped under "Audition" and InputGain under "Gain"; the trailing comma in
            // the initializer is legal C#.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                      {
                                                           {InputGain, "Gain"},
                                                           {Amount, "Amount"},
                                                           {Speed, "Speed"},
                                                           {Invert, "Invert"},
                                                           {Solo, "Audition"},
                                                           {OutputGain, "OutGain"},
                                                      });

            // The labels are built in a second call after the six controls, and only when the
            // constructor's flag was true.
            if (makeLabelViewModels)
            {
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                          {
                                                              {InputGainLabel, "GainDisplay"},
                                                              {AmountLabel, "AmountDisplay"},
                                                              {OutGainLabel, "OutGainDisplay"},
                                                          });
            }
        }
    }
}
