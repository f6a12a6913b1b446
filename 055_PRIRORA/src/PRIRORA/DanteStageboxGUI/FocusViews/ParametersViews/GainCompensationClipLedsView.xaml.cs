/*
 * Drives the bindable IsCompensatedClipLedVisible flag from the view's DataContext and clears lit
 * clip flags when a button is clicked. When the DataContext changes, the handler detaches from the
 * previous SignalClipFlags ownership switch, tests the new context against twelve gain view model
 * types, subscribes to the match's LocalOwnershipSwitch and records whether the match is a
 * compensated type. The LED is on when the context is compensated or the switch's LED state is on,
 * and Owned_PropertyChanged keeps it current as that state changes. Unloaded removes the
 * subscriptions and Loaded restores them and replays the DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.SB_16_12.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.DanteStageboxGUI.FocusViews.ParametersViews
{
    /// <summary>
    /// Interaction logic for GainCompensationClipLedsView.xaml
    /// </summary>
    public partial class GainCompensationClipLedsView : UserControl
    {
        /// <summary>
        /// Last LED state read from the subscribed ownership switch; false whenever no listed view
        /// model with an IOwnable SignalClipFlags is bound.
        /// </summary>
        private bool _currentClipBoolState;
        /// <summary>
        /// True only for the compensated gain types, and it keeps the LED lit whatever the clip
        /// state is.
        /// </summary>
        private bool _currentCompensationState;
        /// <summary>
        /// The SignalClipFlags object whose switch is subscribed, kept so the handler can be
        /// detached from it on unload or on the next DataContext change.
        /// </summary>
        private IOwnable _currentOwnableViewModel;

        /// <summary>
        /// Output flag for the markup to bind to; false by default, and recomputed on every
        /// DataContext change and every switch LED change.
        /// </summary>
        public static readonly DependencyProperty IsCompensatedClipLedVisibleProperty = DependencyProperty.Register(
            "IsCompensatedClipLedVisible", typeof (bool), typeof (GainCompensationClipLedsView), new PropertyMetadata(false));

        /// <summary>
        /// DataContextChanged is subscribed here and again in OnLoaded, which removes before
        /// adding, so only one handler is attached after the first load.
        /// </summary>
        public GainCompensationClipLedsView()
        {
            InitializeComponent();

            DataContextChanged += GainCompensationView_DataContextChanged;
            Unloaded += OnUnloaded;
            Loaded += OnLoaded;

            
        }

        /// <summary>
        /// After this runs, the view neither follows clip state nor reacts to a new DataContext
        /// until OnLoaded runs again.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            
            // Detaching the switch handler lets the view model's event stop calling into a view
            // that has left the tree.
            if(_currentOwnableViewModel != null) _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedStateChanged -= Owned_PropertyChanged;
            DataContextChanged -= GainCompensationView_DataContextChanged;
        }

        /// <summary>
        /// Restores the subscriptions dropped on unload and refreshes the state from the current
        /// DataContext.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Removing first prevents a second attachment when Loaded fires with no Unloaded
            // before it, as on the first load after the constructor subscribed.
            DataContextChanged -= GainCompensationView_DataContextChanged;
            DataContextChanged += GainCompensationView_DataContextChanged;
            // Replays the handler with the current DataContext as the new value, because a context
            // set while unloaded went unhandled; the old value passed as null is not read by the
            // handler.
            GainCompensationView_DataContextChanged(this, new DependencyPropertyChangedEventArgs(DataContextProperty, null, DataContext));
        }

        /// <summary>
        /// The type tests are independent ifs rather than else-if, so if a context matched more
        /// than one, the last matching block would set the fields and the stored reference.
        /// </summary>
        private void GainCompensationView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching before anything else keeps a switch from one view model to another from
            // leaving two handlers feeding the LED.
            if (_currentOwnableViewModel != null)
                _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedStateChanged -= Owned_PropertyChanged;
            // Reset before matching so no state from the previous context survives into the new
            // one.
            _currentClipBoolState = false;
            _currentCompensationState = false;

            // Unqualified gain types resolve through the imported namespaces; later blocks name
            // the SB_32_24 and DanteStageBoxGUI types explicitly.
            if (e.NewValue is MicGainValueViewModel nb3216Mic)
            {
                // Assigns and tests in one expression: when SignalClipFlags is not IOwnable the
                // cast yields null, which skips the subscription and still replaces the stored
                // reference with null.
                if ((_currentOwnableViewModel =
                         nb3216Mic.SignalClipFlags as IOwnable) is not null)
                {
                    _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedStateChanged +=
                        Owned_PropertyChanged;
                    // Reads the present LED state at once, because the subscribed event only
                    // reports later changes.
                    _currentClipBoolState = _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedState;
                    _currentCompensationState = false;
                }
            }

            if (e.NewValue is LineGainValueViewModel nb3216Line)
            {
                if ((_currentOwnableViewModel =
                         nb3216Line.SignalClipFlags as IOwnable) is not null)
                {
                    _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedStateChanged +=
                        Owned_PropertyChanged;
                    _currentClipBoolState = _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedState;
                    _currentCompensationState = false;
                }
            }

            // Compensated types set _currentCompensationState, which forces the LED on; for
            // example a compensated mic context whose switch LED is off still gives true.
            if (e.NewValue is CompensatedMicGainValueViewModel nb3216CompMic)
            {
                if ((_currentOwnableViewModel =
                         nb3216CompMic.SignalClipFlags as IOwnable) is not null)
                {
                    _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedStateChanged +=
                        Owned_PropertyChanged;
                    _currentClipBoolState = _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedState;
                    _currentCompensationState = true;
                }
            }

            if (e.NewValue is CompensatedLineGainValueViewModel nb3216CompLine)
            {
                if ((_currentOwnableViewModel =
                         nb3216CompLine.SignalClipFlags as IOwnable) is not null)
                {
                    _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedStateChanged +=
                        Owned_PropertyChanged;
                    _currentClipBoolState = _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedState;
                    _currentCompensationState = true;
                }
            }

            // The same four cases for the SB_32_24 types, with plain mic and line uncompensated
            // and the compensated ones forcing the LED on.
            if (e.NewValue is SB_32_24.ViewModels.MicGainValueViewModel nb3224Mic)
            {
                if ((_currentOwnableViewModel =
                         nb3224Mic.SignalClipFlags as IOwnable) is not null)
                {
                    _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedStateChanged +=
                        Owned_PropertyChanged;
                    _currentClipBoolState = _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedState;
                    _currentCompensationState = false;
                }
            }

            if (e.NewValue is SB_32_24.ViewModels.LineGainValueViewModel nb3224Line)
            {
                if ((_currentOwnableViewModel =
                         nb3224Line.SignalClipFlags as IOwnable) is not null)
                {
                    _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedStateChanged +=
                        Owned_PropertyChanged;
                    _currentClipBoolState = _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedState;
                    _currentCompensationState = false;
                }
            }

            if (e.NewValue is SB_32_24.ViewModels.CompensatedMicGainValueViewModel nb3224CompMic)
            {
                if ((_currentOwnableViewModel =
                         nb3224CompMic.SignalClipFlags as IOwnable) is not null)
                {
                    _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedStateChanged +=
                        Owned_PropertyChanged;
                    _currentClipBoolState = _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedState;
                    _currentCompensationState = true;
                }
            }

            if (e.NewValue is SB_32_24.ViewModels.CompensatedLineGainValueViewModel nb3224CompLine)
            {
                if ((_currentOwnableViewModel =
                         nb3224CompLine.SignalClipFlags as IOwnable) is not null)
                {
                    _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedStateChanged +=
                        Owned_PropertyChanged;
                    _currentClipBoolState = _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedState;
                    _currentCompensationState = true;
                }
            }

            // The DanteStageBoxGUI types follow the same mapping, with the compensated cases
            // tested before the plain ones.
            if (e.NewValue is DanteStageBoxGUI.ViewModels.CompensatedMicGainValueViewModel stageBoxCompMic)
            {
                if ((_currentOwnableViewModel =
                         stageBoxCompMic.SignalClipFlags as IOwnable) is not null)
                {
                    _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedStateChanged +=
                        Owned_PropertyChanged;
                    _currentClipBoolState = _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedState;
                    _currentCompensationState = true;
                }
            }

            if (e.NewValue is DanteStageBoxGUI.ViewModels.CompensatedLineGainValueViewModel stageBoxCompLine)
            {
                if ((_currentOwnableViewModel =
                         stageBoxCompLine.SignalClipFlags as IOwnable) is not null)
                {
                    _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedStateChanged +=
                        Owned_PropertyChanged;
                    _currentClipBoolState = _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedState;
                    _currentCompensationState = true;
                }
            }
            if (e.NewValue is DanteStageBoxGUI.ViewModels.MicGainValueViewModel stageBoxMic)
            {
                if ((_currentOwnableViewModel =
                         stageBoxMic.SignalClipFlags as IOwnable) is not null)
                {
                    _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedStateChanged +=
                        Owned_PropertyChanged;
                    _currentClipBoolState = _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedState;
                    _currentCompensationState = false;
                }
            }

            if (e.NewValue is DanteStageBoxGUI.ViewModels.LineGainValueViewModel stageBoxLine)
            {
                if ((_currentOwnableViewModel =
                         stageBoxLine.SignalClipFlags as IOwnable) is not null)
                {
                    _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedStateChanged +=
                        Owned_PropertyChanged;
                    _currentClipBoolState = _currentOwnableViewModel.Ownership.LocalOwnershipSwitch.BoolLedState;
                    _currentCompensationState = false;
                }
            }

            // Also runs for a DataContext of no listed type; the LED is then off, as both
            // fields were reset above.
            IsCompensatedClipLedVisible = _currentCompensationState ||_currentClipBoolState;
        }

        /// <summary>
        /// Only a LedSwitchAssignerControlViewModel sender updates the state; events from any other
        /// sender are ignored.
        /// </summary>
        private void Owned_PropertyChanged(object sender, EventArgs eventArgs)
        {
            if (sender is LedSwitchAssignerControlViewModel ownerControl)
            {
                _currentClipBoolState = ownerControl.BoolLedState;
                // The compensation flag is not re-read here, so for a plain context the LED
                // follows the switch: on turns it on, off turns it off; for a compensated context
                // it stays on.
                IsCompensatedClipLedVisible = _currentCompensationState || _currentClipBoolState;
            }
        }

        /// <summary>
        /// CLR wrapper over the dependency property, so code-behind and bindings share one stored
        /// value.
        /// </summary>
        public bool IsCompensatedClipLedVisible
        {
            get { return (bool) GetValue(IsCompensatedClipLedVisibleProperty); }
            set { SetValue(IsCompensatedClipLedVisibleProperty, value); }
        }

        /// <summary>
        /// Uses the clicked button's own DataContext, not the view's; a context that does not
        /// implement IHasGainCompensation is ignored.
        /// </summary>
        private void NetIoInputClearFlags_Click(object sender, RoutedEventArgs e)
        {
            if (sender is PriroraButton button && button.DataContext is IHasGainCompensation gainCompensation)
            {
                var flags = gainCompensation.SignalClipFlags;
                if (flags !=null)
                {
                    // SendOff is issued only for a flag whose LED is on, so unlit flags produce no
                    // request.
                    if (flags.CompensatedSignalClipFlag != null && flags.CompensatedSignalClipFlag.BoolLedState)
                        flags.CompensatedSignalClipFlag.SendOff();

                    if (flags.UncompensatedSignalClipFlag!=null && flags.UncompensatedSignalClipFlag.BoolLedState)
                        flags.UncompensatedSignalClipFlag.SendOff();
                }
                // Sits outside the null check, but the is-pattern is false for null, so a null
                // SignalClipFlags is still skipped here.
                if (flags is IHasSignalLevel hasSignalLevel && hasSignalLevel.SignalLevelClipFlag!=null && hasSignalLevel.SignalLevelClipFlag.BoolLedState) 
                    hasSignalLevel.SignalLevelClipFlag.SendOff();
            }
        }
    }
}
