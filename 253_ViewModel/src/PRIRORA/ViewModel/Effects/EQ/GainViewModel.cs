/*
 * Bundles a gain label, a selectable real-valued fader and the fader's value display as children
 * of one container. Loading into an assigner scope binds each child to its named control in one
 * call.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.EQ
{
    public class GainViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private readonly LabelDisplayViewModel _label;
        private readonly SelectableRealAssignerControlData _value;
        private readonly LabelDisplayViewModel _valueLabel;

        public GainViewModel()
        {
            AddChildren(_label = new LabelDisplayViewModel(), 
                _value = new SelectableRealAssignerControlData(), 
                _valueLabel = new LabelDisplayViewModel());
        }

        public LabelDisplayViewModel Label { get { return _label; } }
        public SelectableRealAssignerControlData Value { get { return _value; } }
        public LabelDisplayViewModel ValueLabel { get { return _valueLabel; } }


        public void LoadInScope(AssignerScope assignerScope)
        {
            // Each key is one of the three children and each value is the name of the assigner
            // control it is built from.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                    {
                                        { Label, "GainLabel" },
                                        { Value, "GainFader" },
                                        { ValueLabel, "GainFaderDisplay" }
                                    });
        }
    }
}
