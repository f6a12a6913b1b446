using System;
using System.ComponentModel;
using System.Windows;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for PhaseScopeSignalMeter.xaml.
    /// </summary>
    public partial class PhaseScopeSignalMeter : AssignerControlView
    {
        #region Constructor
        /// <summary>
        /// Initialises the component and the PhaseScopeMeterViewModel.
        /// </summary>
        public PhaseScopeSignalMeter()
        {
            // DataContext is set before InitializeComponent so that bindings in the XAML find the
            // view model.
            DataContext = new PhaseScopeMeterViewModel();

            InitializeComponent();

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            // The scope is built on Loaded because the attached Scope values and CtrlName are read
            // from the element after construction. Loaded can fire again after a reload, which
            // calls LoadInScope again.
            Loaded += (sender, args) =>
                {
                    AssignerScope assignerScope = new AssignerScope
                    {
                        Regularity = Scope.GetCtrlRegularity(this),
                        Regular = Scope.GetCtrlRegular(this),
                        Index = Scope.GetCtrlIndex(this),
                        NamePrefix = Scope.GetCtrlPrefix(this) + Scope.GetCtrlPrefix2(this) + CtrlName
                    };
                    ((PhaseScopeMeterViewModel)DataContext).LoadInScope(assignerScope);
                };
        }
        #endregion
        #region AssignerControlView Method Overrides
        /// <summary>
        /// This method is called when ever the OutputValidity properties changes.
        /// </summary>
        /// <param name="validity">Whether we are under the scope of 3DJoystick.</param>
        protected override void OnOutputValidChanged(OutputValidity validity)
        {
            // Any validity other than OutputValid collapses the control, so it shows only while
            // its output is valid.
            Visibility = validity == OutputValidity.OutputValid ?
                Visibility.Visible : Visibility.Collapsed;
        }
        #endregion
    }
}
