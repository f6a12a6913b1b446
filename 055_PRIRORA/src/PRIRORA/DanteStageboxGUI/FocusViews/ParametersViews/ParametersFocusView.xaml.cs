/*
 * Steps the current gain of the view's DataContext up or down for the Up and Down keys, and
 * chooses a data template for a single channel or a channel pair. The step size depends on
 * modifiers: the physical Alt and Ctrl keys, or the ScreenAltHeld and ScreenCtrlHeld flags, which
 * can be set through bindings instead of the keyboard. Key presses reach this view only through
 * callers of HandleKeyPress.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.DanteStageboxGUI.FocusViews.ParametersViews
{
    /// <summary>
    /// Interaction logic for ParametersFocusView.xaml
    /// </summary>
    public partial class ParametersFocusView : UserControl
    {
        /// <summary>
        /// Lets Ctrl be held without the keyboard; HandleKeyPress treats it the same as a physical
        /// Ctrl key.
        /// </summary>
        public static readonly DependencyProperty ScreenCtrlHeldProperty = DependencyProperty.Register(
            "ScreenCtrlHeld", typeof(bool), typeof(ParametersFocusView), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty ScreenAltHeldProperty = DependencyProperty.Register(
            "ScreenAltHeld", typeof(bool), typeof(ParametersFocusView), new PropertyMetadata(default(bool)));

        public bool ScreenCtrlHeld
        {
            get { return (bool)GetValue(ScreenCtrlHeldProperty); }
            set { SetValue(ScreenCtrlHeldProperty, value); }
        }

        public bool ScreenAltHeld
        {
            get { return (bool)GetValue(ScreenAltHeldProperty); }
            set { SetValue(ScreenAltHeldProperty, value); }
        }

        public ParametersFocusView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The step starts at 1; Alt makes it 3 and Ctrl makes it 0.1. Ctrl is checked last, so it
        /// wins when both are held: Up with Alt and Ctrl moves a gain of 10 to 10.1.
        /// </summary>
        public void HandleKeyPress(Key key)
        {
            double fineTuneMultiplier = 1;
            if ((Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt) || ScreenAltHeld))
            {
                fineTuneMultiplier = 3;
            }
            if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || ScreenCtrlHeld))
            {
                fineTuneMultiplier = 0.1;
            }

            // Keys other than Up and Down fall through the switch and change nothing.
            switch (key)
            {
                case Key.Up:
                    if (this.DataContext is IHasGain gainView)
                    {
                        var tgtGain = gainView.CurrentGain;

                        // Without a current gain there is nothing to step, so the key is ignored.
                        if (tgtGain == null) break;

                        var tgtProp = tgtGain.RealValueViewModel;
                        // The stepped value is sent with RequestSetInServer instead of being
                        // written locally.
                        tgtProp.RequestSetInServer(tgtProp.Value.Value + fineTuneMultiplier);
                    }
                    break;
                case Key.Down:

                    if (this.DataContext is IHasGain gainView2)
                    {
                        var tgtGain = gainView2.CurrentGain;

                        if (tgtGain == null) break;

                        var tgtProp = tgtGain.RealValueViewModel;
                        // Mirrors the Up case with subtraction; with Alt held a gain of 10 goes to
                        // 7.
                        tgtProp.RequestSetInServer(tgtProp.Value.Value - fineTuneMultiplier); 
                    }
                    break;
            }
        }

    }

    /// <summary>
    /// Returns ChannelTemplate for IChannelVm items and ChannelPairTemplate for IChannelPairVm
    /// items, and falls back to the base selector when the matching template is unset or the item
    /// is neither. An item implementing both gets the channel template, because that test runs
    /// first.
    /// </summary>
    public class ParametersFocusTemplateSelector : DataTemplateSelector
    {
        public DataTemplate? ChannelTemplate { get; set; }
        public DataTemplate? ChannelPairTemplate { get; set; }
        
        public override DataTemplate? SelectTemplate(object? item, DependencyObject container)
        {
            if(item is IChannelVm && ChannelTemplate!=null) return ChannelTemplate;
            if(item is IChannelPairVm && ChannelPairTemplate != null) return  ChannelPairTemplate;
            return base.SelectTemplate(item, container);
        }
    }
}
