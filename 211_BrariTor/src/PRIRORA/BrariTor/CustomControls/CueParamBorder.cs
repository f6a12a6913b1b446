/*
 * A Border that carries a CueElements value in the BorderType dependency property, so markup can
 * tag each border with a cue element and then bind, style or look it up by that value.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModel.CueAutomation;

namespace PRIRORA.BrariTor.CustomControls
{
    public class CueParamBorder : Border
    {
        public static readonly DependencyProperty BorderTypeProperty = DependencyProperty.Register("BorderType", typeof(CueElements), typeof(CueParamBorder));
        public CueElements BorderType
        {
            get
            {
                return (CueElements)GetValue(BorderTypeProperty);
            }
            set
            {
                SetValue(BorderTypeProperty, value);
            }
        }
    }
}
