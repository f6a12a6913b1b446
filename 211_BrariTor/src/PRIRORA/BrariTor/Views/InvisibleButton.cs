using System.Windows;
using System.Windows.Data;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Hidden view of a switch function: the code of the view that places it presses, releases
    /// and switches it on through its methods (a knob's press, a strip's selection), reads its
    /// lit state (BoolLedState) and is told of changes by LedStateChanged.
    /// </summary>
    public class InvisibleButton : AssignerControlView
    {
        public static readonly DependencyProperty BoolLedStateProperty =
            DependencyProperty.Register("BoolLedState", typeof(bool), typeof(InvisibleButton),
                                        new UIPropertyMetadata(false, (d, e) => ((InvisibleButton)d).RaiseEvent(
                                            new RoutedEventArgs(LedStateChangedEvent, d))));

        public static readonly RoutedEvent LedStateChangedEvent = EventManager.RegisterRoutedEvent(
            "LedStateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InvisibleButton));

        public InvisibleButton()
        {
            DataContext = new LedSwitchAssignerControlViewModel();
            MakeInvisible();
            SetDefaultAssignerControlViewModelBindings();
            SetBinding(BoolLedStateProperty, "BoolLedState", BindingMode.OneWay);
        }

        /// <summary>Whether the function lights the switch's LED.</summary>
        public bool BoolLedState
        {
            get { return (bool)GetValue(BoolLedStateProperty); }
            set { SetValue(BoolLedStateProperty, value); }
        }

        public event RoutedEventHandler LedStateChanged
        {
            add { AddHandler(LedStateChangedEvent, value); }
            remove { RemoveHandler(LedStateChangedEvent, value); }
        }

        private LedSwitchAssignerControlViewModel Switch
        {
            get { return ViewModel<LedSwitchAssignerControlViewModel>(); }
        }

        public void PrePress()
        {
            Switch?.SendPrePress();
        }

        public void Press()
        {
            Switch?.SendPress();
        }

        public void Release()
        {
            Switch?.SendRelease();
        }

        public void On()
        {
            Switch?.ActualOnCommand.Execute(null);
        }
    }
}
