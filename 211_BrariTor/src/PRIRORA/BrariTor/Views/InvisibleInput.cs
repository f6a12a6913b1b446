using System;
using System.Windows;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Hidden view of an input function: it holds the value the function shows (OutputValue) for the code of the view
    /// that places it, raising OutputValueChanged when it changes.
    /// Written from its callers (109's MatrixControl XAML).
    /// </summary>
    public class InvisibleInput : AssignerControlView
    {
        public static readonly DependencyProperty OutputValueProperty =
            DependencyProperty.Register("OutputValue", typeof(object), typeof(InvisibleInput),
                                        new FrameworkPropertyMetadata(null, (d, e) => ((InvisibleInput)d).RaiseEvent(new OutputValueChangedArgs(OutputValueChangedEvent, e.NewValue))));

        public static readonly RoutedEvent OutputValueChangedEvent = EventManager.RegisterRoutedEvent(
            "OutputValueChanged", RoutingStrategy.Direct, typeof(EventHandler<OutputValueChangedArgs>), typeof(InvisibleInput));

        public InvisibleInput()
        {
            DataContext = new InputViewModel();
            MakeInvisible();
            SetDefaultAssignerControlViewModelBindings();
            SetTwoWayBinding(OutputValueProperty, "OutputValue");
        }

        /// <summary>The value the function shows.</summary>
        public object OutputValue
        {
            get { return GetValue(OutputValueProperty); }
            set { SetValue(OutputValueProperty, value); }
        }

        public event EventHandler<OutputValueChangedArgs> OutputValueChanged
        {
            add { AddHandler(OutputValueChangedEvent, value); }
            remove { RemoveHandler(OutputValueChangedEvent, value); }
        }
    }
}
