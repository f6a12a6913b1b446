/*
 * A rack-slot user control that reacts to its arrow being clicked in two steps. First it tells the
 * slot's view model about the press. Then it bubbles a routed FxListNeeded event up the element
 * tree for an ancestor to handle. The event's source is the FxName element, whose Tag is set to
 * the arrow just before raising.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.Effects.ViewModels;
using PRIRORA.ViewModel.Effects;
using PRIRORA.BrariTor.Views;

namespace PRIRORA.FrontPanel.Controls.Effects
{
    public partial class EffectsRackSlotView : UserControl
    {
        public EffectsRackSlotView()
        {
            InitializeComponent();
        }

        public bool IsGenericSlot
        {
            get { return (bool)GetValue(IsGenericSlotProperty); }
            set { SetValue(IsGenericSlotProperty, value); }
        }
        /// <summary>
        /// Defaults to true when not set.
        /// </summary>
        public static readonly DependencyProperty IsGenericSlotProperty = DependencyProperty.Register("IsGenericSlot", typeof(bool), typeof(EffectsRackSlotView), new UIPropertyMetadata(true));

        private void Arrow_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = DataContext as FxSlotViewModel;
            // With a DataContext that is not an FxSlotViewModel the press is skipped, but the
            // event below is still raised.
            dataContext?.FxSlotSelectViewModel.SendPress();
            RaiseFxListNeededEvent();
        }

        public event RoutedEventHandler FxListNeeded
        {
            add { AddHandler(FxListNeededEvent, value); }
            remove { RemoveHandler(FxListNeededEvent, value); }
        }

        public static readonly RoutedEvent FxListNeededEvent = EventManager.RegisterRoutedEvent("FxListNeeded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EffectsRackSlotView));

        void RaiseFxListNeededEvent()
        {
            // Tag is set before raising so handlers can reach the arrow through the event's source
            // element.
            FxName.Tag = Arrow;
            RoutedEventArgs newEventArgs = new RoutedEventArgs(FxListNeededEvent) { Source = FxName };
            RaiseEvent(newEventArgs);
        }
    }
}
