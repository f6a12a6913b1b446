/*
 * Provides a control that shows nothing and exists to pass a rack slot id to its owners. The
 * constructor gives it an EffectsRackSlotIdViewModel, hides it, and passes its EffectsRackSlotId
 * property to SetTwoWayBinding with the path EffectsRackSlotId. Each change of that property
 * raises a bubbling EffectsRackSlotIdChanged routed event, which containing elements can handle.
 */
using System.Windows;
using PRIRORA.Effects.ViewModels;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Effects;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// An invisible placeholder control that does nothing visually, but acts as a control to 
    /// route event arguments to its owner.
    /// </summary>
    public class InvisibleRackSlotId : AssignerControlView
    {
        public InvisibleRackSlotId()
        {
            // The view model is assigned before the binding calls, so the data context already
            // exists when the bindings are set up.
            DataContext = new EffectsRackSlotIdViewModel();
            MakeInvisible();
            SetDefaultAssignerControlViewModelBindings();
            SetTwoWayBinding(EffectsRackSlotIdProperty, "EffectsRackSlotId");
        }

        #region Dependency Properties

        public static readonly DependencyProperty EffectsRackSlotIdProperty =
            DependencyProperty.Register("EffectsRackSlotId", typeof(EffectsRackSlotIdValueEventArgs), typeof(InvisibleRackSlotId),
                new UIPropertyMetadata(EffectsRackSlotIdPropertyChanged));

        public static readonly RoutedEvent EffectsRackSlotIdChangedEvent =
            EventManager.RegisterRoutedEvent("EffectsRackSlotIdChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InvisibleRackSlotId));

        /// <summary>
        /// WPF calls this only when the stored value actually changes, so setting the same value
        /// again raises no event.
        /// </summary>
        private static void EffectsRackSlotIdPropertyChanged(
            DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            ((InvisibleRackSlotId)source).RaiseEffectsRackSlotIdChangedEvent();
        }

        #endregion

        public EffectsRackSlotIdValueEventArgs EffectsRackSlotId
        {
            get { return (EffectsRackSlotIdValueEventArgs)GetValue(EffectsRackSlotIdProperty); }
            set { SetValue(EffectsRackSlotIdProperty, value); }
        }

        #region Routed Events

        public event RoutedEventHandler EffectsRackSlotIdChanged
        {
            add { AddHandler(EffectsRackSlotIdChangedEvent, value); }
            remove { RemoveHandler(EffectsRackSlotIdChangedEvent, value); }
        }

        #endregion

        #region Event Raising

        private void RaiseEffectsRackSlotIdChangedEvent()
        {
            // The args carry only the source element, so handlers read the new id from the
            // sender's EffectsRackSlotId property.
            RoutedEventArgs args = new RoutedEventArgs(EffectsRackSlotIdChangedEvent)
            {
                Source = this
            };
            RaiseEvent(args);
        }

        #endregion
    }
}
