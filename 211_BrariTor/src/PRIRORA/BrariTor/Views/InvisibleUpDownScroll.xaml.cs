/*
 * Gives an invisible assigner control that passes numeric input to its own InputViewModel and
 * reports the view model's output. OutputValue is bound two-way to the OutputValue path. Every
 * change raises the direct OutputValueChanged routed event with the new value, so only handlers
 * attached to this control receive it. Send takes int or double values and ignores any other type.
 */
using System;
using System.Windows;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;

namespace PRIRORA.BrariTor.Views
{
    public class InvisibleUpDownScroll : AssignerControlView
    {        
        /// <summary>
        /// Default and only constructor
        /// </summary>
        public InvisibleUpDownScroll()
        {
            DataContext = new InputViewModel();
            MakeInvisible();
            SetDefaultAssignerControlViewModelBindings();
            SetTwoWayBinding(OutputValueProperty, "OutputValue");
        }
      
        public static readonly DependencyProperty OutputValueProperty =
            DependencyProperty.Register("OutputValue", typeof(object), typeof(InvisibleUpDownScroll), new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.None, OnOutputValueChanged));
        
        // Event for output value
        public static readonly RoutedEvent OutputValueChangedEvent = EventManager.RegisterRoutedEvent(
            "OutputValueChanged", RoutingStrategy.Direct, typeof(EventHandler<OutputValueChangedArgs>), typeof(InvisibleUpDownScroll));

        // Event function for input 
        private static void OnOutputValueChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var args = new OutputValueChangedArgs(OutputValueChangedEvent, e.NewValue);
            ((InvisibleUpDownScroll)source).RaiseEvent(args);
        }

        // Property changed to receive input
        public event EventHandler<OutputValueChangedArgs> OutputValueChanged
        {
            add { AddHandler(OutputValueChangedEvent, value); }
            remove { RemoveHandler(OutputValueChangedEvent, value); }
        }

        public object OutputValue
        {
            get { return GetValue(OutputValueProperty); }
            set { SetValue(OutputValueProperty, value); }
        }

        public void Send(object value)
        {
            // A boxed int cannot be unboxed straight to double, so it is unboxed to int first and
            // then widened. For example, 3 is sent as 3.0.
            if (value is int)
                ViewModel<InputViewModel>().Send((double)(int)value);
            else if (value is double)
                ViewModel<InputViewModel>().Send(value);
        }
    }
}
