/*
 * Binds an LED view to an LED assigner view model and re-publishes that model's validity
 * notifications as bubbling routed events. On each DataContext change, it binds LedOn two-way to
 * the context's BoolLedState. It then drops its subscription to the previous view model and
 * subscribes to the new one, if the new one is a LedAssignerControlViewModel. ledViewModelSource
 * records the model currently subscribed; Loaded subscribes again and Unloaded unsubscribes. Each
 * validity event from the model becomes the routed event of the same name, with this label as its
 * source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for LedLabel.xaml
    /// </summary>
    public partial class LedLabel : LedView
    {
        /// <summary>
        /// The view model this label is subscribed to, or null when there is none. watchValidity
        /// subscribes only while this is null, so handlers are not added twice when
        /// DataContextChanged and Loaded both fire.
        /// </summary>
        private LedAssignerControlViewModel ledViewModelSource;

        public LedLabel()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
            this.Loaded += new RoutedEventHandler(OnLoaded);
            this.Unloaded += new RoutedEventHandler(OnUnloaded);
        }

        #region Dependency Properties

        /// <summary>
        /// Two-way bound to BoolLedState in OnDataContextChanged, so a change on either side
        /// reaches the other; defaults to false.
        /// </summary>
        public static readonly DependencyProperty LedOnProperty = DependencyProperty.Register(
                    "LedOn", typeof(bool), typeof(LedView), new UIPropertyMetadata(false));

        public bool LedOn
        {
            get { return (bool)GetValue(LedOnProperty); }
            set { SetValue(LedOnProperty, value); }
        }

        #endregion

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            this.SetBinding(LedOnProperty, new Binding("BoolLedState") { Mode = BindingMode.TwoWay });
            // Unsubscribe from the old model first: if watchValidity ran before this,
            // ledViewModelSource would still be set and the new model would be skipped.
            setValidityListener();
            watchValidity();
        }

        private void watchValidity()
        {
            LedAssignerControlViewModel ledSource = this.DataContext as LedAssignerControlViewModel;

            // A null context or one of any other type is ignored, and no handlers are attached.
            if ((ledSource != null) && (ledViewModelSource == null))
            {
                ledSource.InputValidityChanged += new EventHandler(OnInputValidChanged);
                ledSource.OutputValidityChanged += new EventHandler(OnOutputValidChanged);
                ledViewModelSource = ledSource;
            }
        }

        private void setValidityListener()
        {
            if (ledViewModelSource != null)
            {
                // A new delegate with the same target and method compares equal to the one added,
                // so these lines remove the earlier subscriptions.
                ledViewModelSource.InputValidityChanged -= new EventHandler(OnInputValidChanged);
                ledViewModelSource.OutputValidityChanged -= new EventHandler(OnOutputValidChanged);
                ledViewModelSource = null;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            watchValidity();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Detach while the label is out of the tree so the view model's events stop
            // referencing it; OnLoaded attaches again if the label returns.
            setValidityListener();
        }

        protected void OnInputValidChanged(object obj, EventArgs args)
        {
            OnInputValidityChanged();
        }

        protected void OnOutputValidChanged(object obj, EventArgs args)
        {
            OnOutputValidityChanged();
        }

        #region Event Handlers

        // Declare the routed event
        public event RoutedEventHandler InputValidityChanged
        {
            add { AddHandler(InputValidityChangedEvent, value); }
            remove { RemoveHandler(InputValidityChangedEvent, value); }
        }

        /// <summary>
        /// Represents InputValidityChanged
        /// </summary>
        public static readonly RoutedEvent InputValidityChangedEvent =
                EventManager.RegisterRoutedEvent("InputValidityChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LedLabel));

        private void OnInputValidityChanged()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(LedLabel.InputValidityChangedEvent);
            newEventArgs.Source = this;
            RaiseEvent(newEventArgs);
        }

        public event RoutedEventHandler OutputValidityChanged
        {
            add { AddHandler(OutputValidityChangedEvent, value); }
            remove { RemoveHandler(OutputValidityChangedEvent, value); }
        }

        public static readonly RoutedEvent OutputValidityChangedEvent =
            EventManager.RegisterRoutedEvent("OutputValidityChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LedLabel));

        private void OnOutputValidityChanged()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(LedLabel.OutputValidityChangedEvent);
            newEventArgs.Source = this;
            RaiseEvent(newEventArgs);
        }

        #endregion
    }
}
