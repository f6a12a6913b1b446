/*
 * Turns the three page-selector LEDs of the multi-tap delay view model into the selected group of
 * the multi-group base control. The control attaches to the LED events when its data context
 * changes or when it loads. It detaches them when it unloads, or just before it takes a new data
 * context. m_viewModel records which view model is currently attached, so a second attach to the
 * same one does nothing. When an LED turns on, its page number (1, 2 or 3) becomes SelectedGroup,
 * and NumTaps is copied from the view model at each attach.
 */
using System;
using PRIRORA.FrontPanel.Shared.Controls;
using PRIRORA.Effects.ViewModels.Delay.MultiTapDelay;
using System.ComponentModel;
using System.Windows;

namespace PRIRORA.SmallScreen.Controls.FX.Delay
{
    public partial class MultiTapControl : MultiGroupUserControl
    {
        public MultiTapControl()
        {
            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            InitializeComponent();
        }

        /// <summary>
        /// Becomes true at the first assignment to NumTaps, including the one made in
        /// SetupSubscriptions, and is never reset to false.
        /// </summary>
        public bool NumTapsSet { get; private set; } = false;
        public int NumTaps {
            get { return m_numTaps; }
            set
            {
                m_numTaps = value;
                NumTapsSet = true;
            }
        }

        /// <summary>
        /// Detaching before attaching moves the handlers from the old view model to the new one; in
        /// the designer neither step runs.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            HookUp();
            SetupSubscriptions();
        }

        private void SetupSubscriptions()
        {
            if(DataContext is MultiTapDelaySmallScreenVm vm)
            {
                // Loaded also calls this method, so without this check the same view model would
                // get every handler twice and raise each page change twice.
                if(m_viewModel == null)
                {
                    vm.SelectPageOne.BoolLedStateChanged += OnPage1SelectorCheckedChanged;
                    vm.SelectPageTwo.BoolLedStateChanged += OnPage2SelectorCheckedChanged;
                    vm.SelectPageThree.BoolLedStateChanged += OnPage3SelectorCheckedChanged;

                    var numTaps = vm.NumTaps;

                    NumTaps = numTaps;

                    m_viewModel = vm;
                }
            }
        }

        /// <summary>
        /// Removes the three handlers from the held view model and clears m_viewModel, so the next
        /// SetupSubscriptions attaches to whatever DataContext is current.
        /// </summary>
        private void HookUp()
        {
            if(m_viewModel != null)
            {
                m_viewModel.SelectPageOne.BoolLedStateChanged -= OnPage1SelectorCheckedChanged;
                m_viewModel.SelectPageTwo.BoolLedStateChanged -= OnPage2SelectorCheckedChanged;
                m_viewModel.SelectPageThree.BoolLedStateChanged -= OnPage3SelectorCheckedChanged;

                m_viewModel = null;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SetupSubscriptions();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // While unloaded nothing is attached; OnLoaded reattaches to the current DataContext
            // if the control is shown again.
            HookUp();
        }

        /// <summary>
        /// The empty body means this control does no work of its own when a group index is applied.
        /// </summary>
        protected override void SetGroup(int index)
        {
        }

        private void OnPage1SelectorCheckedChanged(object sender, EventArgs e)
        {
            // The state is read from DataContext, not from sender, and only an LED turning on
            // counts, so turning page one off leaves SelectedGroup as it was.
            if (DataContext is MultiTapDelaySmallScreenVm vm && vm.SelectPageOne.BoolLedState)
            {
                SelectedGroup = 1;
            }
        }
        private void OnPage2SelectorCheckedChanged(object sender, EventArgs e)
        {
            if(DataContext is MultiTapDelaySmallScreenVm vm && vm.SelectPageTwo.BoolLedState)
            {
                SelectedGroup = 2;
            }
        }
        private void OnPage3SelectorCheckedChanged(object sender, EventArgs e)
        {
            if(DataContext is MultiTapDelaySmallScreenVm vm && vm.SelectPageThree.BoolLedState)
            {
                SelectedGroup = 3;
            }
        }

        /// <summary>
        /// The view model whose LED events are currently attached, or null when none is.
        /// </summary>
        MultiTapDelaySmallScreenVm m_viewModel;
        int m_numTaps;
    }
}
