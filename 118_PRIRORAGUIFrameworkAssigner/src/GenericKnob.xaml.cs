/*
 * A rotary knob that creates its own real-value view model as its DataContext when it is
 * constructed.
 */
using System.Windows;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.GUIFramework.Assigner
{
    public class GenericKnob : RealRotaryEncoderView
    {
        public GenericKnob()
        {
         
            DataContext = new RealAssignerControlViewModel();
            DataContextChanged += OnDataContextChanged;
        }
        
        public RealAssignerControlViewModel ViewModel
        {
            get { return DataContext as RealAssignerControlViewModel; }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // This only runs when the context is replaced after construction; it makes the base
            // OnLoaded skip building a control from the inherited scope.
            ViewModelInjected = true;
        }
    }
}
