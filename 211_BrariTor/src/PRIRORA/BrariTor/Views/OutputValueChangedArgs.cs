using System.Windows;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// The new output value of a hidden input view (InvisibleInput), raised with its OutputValueChanged event.
    /// Written from its callers (109's MatrixControl).
    /// </summary>
    public class OutputValueChangedArgs : RoutedEventArgs
    {
        public OutputValueChangedArgs(RoutedEvent routedEvent, object value)
            : base(routedEvent)
        {
            Value = value;
        }

        /// <summary>The output value the function now shows.</summary>
        public object Value { get; }
    }
}
