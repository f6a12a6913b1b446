/*
 * Code-behind for the small-screen WPF controls, most of which only load their XAML. MgVcaControl
 * follows its SSVcaMgVm DataContext. It listens for VcaMaxPaths changes, pushes a toggled lock
 * state to every IUnlockable in the mute-group and VCA trees, and flips VCA paging between the
 * start values 1 and 37. SmallScreenControl hides a layout row in Retail builds. Once App raises
 * OnMakeInitialAssignments, it creates two selected-path assigners and pairs named control groups
 * with function groups through the GroupManager singleton.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Meters = PRIRORA.GUIFramework.Assigner.Meters;

namespace PRIRORA.SmallScreen.Controls
{
    /// <summary>
    /// Interaction logic for HomeControl.xaml
    /// </summary>
    public partial class HomeControl : UserControl
    {
        public HomeControl()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for PanControl.xaml
    /// </summary>
    public partial class PanControl
    {
        public PanControl()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for MgVcaControl.xaml
    /// </summary>
    ///
    public partial class MgVcaControl
    {
        /// <summary>
        /// The view model whose VcaMaxPaths event is currently subscribed; it is non-null only
        /// while the handler is attached, and null means nothing is held.
        /// </summary>
        private Data.SSVcaMgVm VcaMgVm;
        /// <summary>
        /// Starts false, so the first DeployCommand sets every IUnlockable to unlocked.
        /// </summary>
        private bool _isLocked = false;

        /// <summary>
        /// Paging start values, and 37 is also the threshold in VcaMaxPaths_IntValueChanged.
        /// </summary>
        private const int FirstVcaPageStartRegular = 1;
        private const int SecondVcaPageStartRegular = 37;

        public MgVcaControl()
        {
            InitializeComponent();
            // Loaded, Unloaded and DataContextChanged together keep exactly one subscription to
            // the current view model.
            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void DisposeStream()
        {
            // Attaches only when no view model is held, so a repeated Loaded does not subscribe
            // twice. It then applies the lock state and runs the paging check once, so the view
            // matches the current values at once.
            if (DataContext is Data.SSVcaMgVm vcaMgVm)
            {
                if (vcaMgVm != null && VcaMgVm == null)
                {
                    VcaMgVm = vcaMgVm;
                    VcaMgVm.VcasVm.VcaMaxPaths.IntValueChanged += VcaMaxPaths_IntValueChanged;
                    DeployCommand();
                    VcaMaxPaths_IntValueChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Detaches the handler and clears the field; it does nothing when no view model is held.
        /// </summary>
        private void BatchBuildEmulator()
        {
            if (VcaMgVm != null)
            {
                VcaMgVm.VcasVm.VcaMaxPaths.IntValueChanged -= VcaMaxPaths_IntValueChanged;
                VcaMgVm = null;
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Detaching first is required: otherwise VcaMgVm stays non-null, DisposeStream skips
            // the new DataContext, and the old view model keeps the handler.
            BatchBuildEmulator();
            DisposeStream();
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Re-attaches after an earlier Unloaded cleared the field.
            DisposeStream();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            BatchBuildEmulator();
        }

        private void VcaMaxPaths_IntValueChanged(object sender, EventArgs e)
        {
            // Reads the current DataContext rather than the stored field. For example, IntValue 24
            // is below 37, so paging is sent 1; IntValue 48 leaves paging alone.
            if (DataContext is Data.SSVcaMgVm vcaMgVm && vcaMgVm.VcasVm.VcaMaxPaths.IntValue < SecondVcaPageStartRegular)
            {
                vcaMgVm.VcasVm.VcaPaging.Send(FirstVcaPageStartRegular);
            }
        }

        private void LockButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the lock state, mirrors it on LockButton, and pushes it to both trees.
            _isLocked = !_isLocked;
            LockButton.Checked = _isLocked;
            DeployCommand();
        }

        private void VcaPageButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is Data.SSVcaMgVm vcaMgVm)
            {
                // An output of 1 sends 37; any other output, including 37, sends 1.
                var page = (int)vcaMgVm.VcasVm.VcaPaging.OutputValue == FirstVcaPageStartRegular ? SecondVcaPageStartRegular : FirstVcaPageStartRegular;
                vcaMgVm.VcasVm.VcaPaging.Send(page);
            }
        }

        private void DeployCommand()
        {
            if (DataContext is Data.SSVcaMgVm vm)
            {
                // Both trees receive the inverse of _isLocked, so locked means
                // SetUnlockState(false) on every IUnlockable found.
                vm.MuteGroupVm.PerformTreeAction<UIFramework.Assigner.IUnlockable>((unlockable) => ReplacePage(unlockable));
                vm.VcasVm.PerformTreeAction<UIFramework.Assigner.IUnlockable>((unlockable) => UpdateStub(unlockable));
            }
        }

        private void ReplacePage(UIFramework.Assigner.IUnlockable unlockable)
        {
            unlockable.SetUnlockState(!_isLocked);
        }

        private void UpdateStub(UIFramework.Assigner.IUnlockable unlockable)
        {
            unlockable.SetUnlockState(!_isLocked);
        }
    }

    /// <summary>
    /// Interaction logic for MuteGroupActivationPanel.xaml
    /// </summary>
    public partial class MuteGroupActivationPanel
    {
        public MuteGroupActivationPanel()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for InputControl.xaml
    /// </summary>
    public partial class InputControl
    {
        public InputControl()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for InputSCControl.xaml
    /// </summary>
    public partial class InputSCControl
    {
        public InputSCControl()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for InputTBControl.xaml
    /// </summary>
    public partial class InputTBControl
    {
        public InputTBControl()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for SmallScreenControl.xaml
    /// </summary>
    public partial class SmallScreenControl
    {
        public SmallScreenControl()
        {
            InitializeComponent();

            // Retail builds collapse the second grid row to zero height.
            if (PRIRORA.UtilsLib.ProcessUtil.BuildType == "Retail")
            {
                this.LayoutRoot.RowDefinitions[1].Height = new GridLength(0);  // Hide second row in retail builds
            }

            // MakeInitialAssignments unsubscribes itself on its first call, so it runs once.
            App.OnMakeInitialAssignments += MakeInitialAssignments;  // Called after Assigners done assigning on start

            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Attached property linking an element to a UIElement page; it defaults to null.
        /// </summary>
        public static readonly DependencyProperty AssociatedPageProperty =
   DependencyProperty.RegisterAttached("AssociatedPage", typeof(UIElement), typeof(SmallScreenControl), new PropertyMetadata(default(UIElement)));

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Ignored in the designer and while DataContext is null. The first non-null
            // DataContext at runtime unsubscribes this handler, and nothing else is done.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            if (DataContext == null) return;

            DataContextChanged -= OnDataContextChanged;
        }

        private void MakeInitialAssignments(object sender, EventArgs e)
        {
            App.OnMakeInitialAssignments -= MakeInitialAssignments;

            // One selected-path id is shared by both assigners below.
            PRIRORA.NetworkTypes.NetworkFunctionId selectedPathId = new NetworkTypes.NetworkFunctionId("SmallScreenSelectedPath", NetworkTypes.AssignerRegularity.PerConsole, 0, 0, NetworkTypes.AssignerFunctionLocation.FrontPanel);
            // Assigners are constructed without keeping a reference.
            new GraphicsAssignerLib.SelectedPathGroupAssigner(
                "SmallScreen",
                NetworkTypes.AssignerRegularity.PerConsole,
                1,
                "SmallScreenFunctions",
                "Overview",
                selectedPathId);

            new GraphicsAssignerLib.SelectedPathGroupAssigner(
                "PageVisibility",
                NetworkTypes.AssignerRegularity.PerConsole,
                1,
                "PageVisibleFunctions",
                "Overview",
                selectedPathId,
                new NetworkTypes.FunctionGroupId("PageVisibleFunctions", NetworkTypes.AssignerRegularity.PerConsole, 0, 0),
                0);

            // Each call pairs a control group with the function group of the matching name.
            // AutomationControls passes 0,0 where the others pass 1,0.
            UtilsLib.Singleton<AssignerGroups.GroupManager>.Instance.Assign(
                new NetworkTypes.ControlGroupId("Favourites", NetworkTypes.AssignerRegularity.PerConsole, 1, 0),
                new NetworkTypes.FunctionGroupId("FavouritesFunctions", NetworkTypes.AssignerRegularity.PerConsole, 0, 0));

            UtilsLib.Singleton<AssignerGroups.GroupManager>.Instance.Assign(
                new NetworkTypes.ControlGroupId("MGView", NetworkTypes.AssignerRegularity.PerConsole, 1, 0),
                new NetworkTypes.FunctionGroupId("MGViewFunctions", NetworkTypes.AssignerRegularity.PerConsole, 0, 0));

            UtilsLib.Singleton<AssignerGroups.GroupManager>.Instance.Assign(
                new NetworkTypes.ControlGroupId("UserButtonsControls", NetworkTypes.AssignerRegularity.PerConsole, 1, 0),
                new NetworkTypes.FunctionGroupId("UserButtonsFunctions", NetworkTypes.AssignerRegularity.PerConsole, 0, 0));

            UtilsLib.Singleton<AssignerGroups.GroupManager>.Instance.Assign(
                new NetworkTypes.ControlGroupId("KeypadButtonsControls", NetworkTypes.AssignerRegularity.PerConsole, 1, 0),
                new NetworkTypes.FunctionGroupId("KeypadButtonsFunctions", NetworkTypes.AssignerRegularity.PerConsole, 0, 0));

            UtilsLib.Singleton<AssignerGroups.GroupManager>.Instance.Assign(
                new NetworkTypes.ControlGroupId("AutomationControls", NetworkTypes.AssignerRegularity.PerConsole, 0, 0),
                new NetworkTypes.FunctionGroupId("AutomationFunctions", NetworkTypes.AssignerRegularity.PerConsole, 0, 0));
        }

        public static void SetAssociatedPage(UIElement element, UIElement value)
        {
            // Thin accessor required for the attached property to be set from XAML.
            element.SetValue(AssociatedPageProperty, value);
        }

        public static UIElement GetAssociatedPage(UIElement element)
        {
            // Returns null when nothing has been set, because the default is null.
            return (UIElement)element.GetValue(AssociatedPageProperty);
        }
    }

    /// <summary>
    /// Interaction logic for InputViewContainer.xaml
    /// </summary>
    public partial class InputViewContainer
    {
        public InputViewContainer()
        {
            InitializeComponent();
        }
    }
}
