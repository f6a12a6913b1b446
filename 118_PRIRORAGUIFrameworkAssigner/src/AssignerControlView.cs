using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System.CodeDom.Compiler;

namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// Base view for assigner controls. On load it builds its control in the view model from the
    /// inherited scope properties, then links that control to FuncName if one is set.
    /// </summary>
    public class AssignerControlView : UserControl
    {
        public AssignerControlView():base()
        {
            FuncName = string.Empty;
            
            Loaded += OnLoaded;
        }

        #region Dependency Properties(Logic)

        public static readonly DependencyProperty InputValidProperty =
            DependencyProperty.Register("InputValid", typeof (InputValidity),
                typeof (AssignerControlView), new UIPropertyMetadata(InputValidity.InputInvalid, InputValidChangedCallback));

        /// <summary>
        /// Bind this state InputValid.  This is to set the correct modes depending on whether the mouse is over the head for a encoder type pot.
        /// </summary>
        public InputValidity InputValid
        {
            get { return (InputValidity) GetValue(InputValidProperty); }
            set { SetValue(InputValidProperty, value); }
        }
    
        private static void InputValidChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AssignerControlView) d).OnInputValidChanged((InputValidity) e.NewValue);
        }

        /// <summary>
        /// Hook for subclasses; the base does nothing.
        /// </summary>
        protected virtual void OnInputValidChanged(InputValidity validity)
        {
            return;
        }

        public static readonly DependencyProperty OutputValidProperty =
            DependencyProperty.Register("OutputValid", typeof (OutputValidity),
                typeof (AssignerControlView),
                new UIPropertyMetadata(OutputValidity.OutputInvalid, OutputValidChangedCallback));

        /// <summary>
        /// Bind this state OutputValid.  This is to set the correct display lighting on whether the mouse is over the head for a encoder type pot.
        /// </summary>
        public OutputValidity OutputValid
        {
            get { return (OutputValidity) GetValue(OutputValidProperty); }
            set { SetValue(OutputValidProperty, value); }
        }

        private static void OutputValidChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AssignerControlView) d).OnOutputValidChanged((OutputValidity) e.NewValue);
        }

        protected virtual void OnOutputValidChanged(OutputValidity validity)
        {
            return;
        }
        public static readonly DependencyProperty DisplayAsProperty = DependencyProperty.Register("DisplayAs",
            typeof (DisplayAs), typeof (AssignerControlView),
            new UIPropertyMetadata(DisplayAs.DisplayAsNothing, DisplayAsChangedCallback));
        /// <summary>
        /// Value to display on main display if wanted.
        /// </summary>
        public DisplayAs DisplayAs
        {
            get { return (DisplayAs) GetValue(DisplayAsProperty); }
            set { SetValue(DisplayAsProperty, value); }
        }

        private static void DisplayAsChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AssignerControlView)d).OnDisplayAsChanged((DisplayAs)e.NewValue);
        }

        protected virtual void OnDisplayAsChanged(DisplayAs displayAs)
        {
            return;
        }

        public static readonly DependencyProperty MainColourProperty = DependencyProperty.Register("MainColour",
            typeof (LedColourType), typeof (AssignerControlView), new UIPropertyMetadata(LedColourType.Blue));
        public LedColourType MainColour
        {
            get { return (LedColourType) GetValue(MainColourProperty); }
            set { SetValue(MainColourProperty, value); }
        }
        #endregion
        /// <summary>
        /// Setting the size to zero, turning off hit testing and collapsing together keep the
        /// control from taking space or input.
        /// </summary>
        protected void MakeInvisible()
        {
            Width = 0;
            Height = 0;
            IsHitTestVisible = false;
            Visibility = Visibility.Collapsed;
        }
        #region Dependency Properties ( Communication )

        public static readonly DependencyProperty CtrlNameProperty =
            DependencyProperty.Register("CtrlName", typeof (string), typeof (AssignerControlView), new UIPropertyMetadata(""));

        /// <summary>
        /// Sets the name of the control (eg "Pot", "Switch")
        /// </summary>
        public string CtrlName
        {
            get { return (string)GetValue(CtrlNameProperty);}
            set { SetValue(CtrlNameProperty, value);}
        }
        
        /// <summary>
        /// These scope properties are inherited down the visual tree, so a parent container sets
        /// them once for all the controls inside it.
        /// </summary>
        public static readonly DependencyProperty CtrlRegularProperty = Scope.CtrlRegularProperty.AddOwner(typeof (AssignerControlView),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Binds to parent CtrlRegular.
        /// Either BasicRegular for panel controls or modular number for sidecase controls.
        /// </summary>
        public int CtrlRegular
        {
            get { return (int) GetValue(CtrlRegularProperty); }
            set { SetValue(CtrlRegularProperty, value); }
        }

        public static readonly DependencyProperty CtrlRegularityProperty =
            Scope.CtrlRegularityProperty.AddOwner(typeof (AssignerControlView),
                new FrameworkPropertyMetadata(AssignerRegularity.NotSet, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Binds to parent CtrlRegularity.
        /// </summary>
        public AssignerRegularity CtrlRegularity
        {
            get { return (AssignerRegularity) GetValue(CtrlRegularityProperty); }
            set { SetValue(CtrlRegularityProperty, value); }
        }

        public static readonly DependencyProperty CtrlPrefixProperty = Scope.CtrlPrefixProperty.AddOwner(typeof (AssignerControlView),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Binds to parent CrtlPrefix.
        /// This can be External, Internal etc
        /// </summary>
        public string CtrlPrefix
        {
            get { return (string) GetValue(CtrlPrefixProperty); }
            set { SetValue(CtrlPrefixProperty, value); }
        }

        public static readonly DependencyProperty CtrlPrefix2Property =
            Scope.CtrlPrefix2Property.AddOwner(typeof (AssignerControlView),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Binds to parent CtrlPrefix2.
        /// This can be Upper, Lower, Mid, Left, Right
        /// </summary>
        public string CtrlPrefix2
        {
            get { return (string) GetValue(CtrlPrefix2Property); }
            set { SetValue(CtrlPrefix2Property, value); }
        }

        public static readonly DependencyProperty CtrlIndexProperty =
            Scope.CtrlIndexProperty.AddOwner(typeof (AssignerControlView),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.Inherits));
        /// <summary>
        /// Binds to parent CrtlIndex.
        /// This should be used to inform the control if it needs to display a number in its name
        /// </summary>
        public int CtrlIndex
        {
            get { return (int) GetValue(CtrlIndexProperty); }
            set { SetValue(CtrlIndexProperty, value); }
        }

        public string FuncName
        {
            get { return funcName; }
            set { funcName = value; }
        }
        private string funcName;

        public AssignerFunctionLocation FuncLocation
        {
            get { return funcLocation; }
            set { funcLocation = value; }
        }
        private AssignerFunctionLocation funcLocation;

        #endregion

        #region Data Context

        public TViewModel ViewModel<TViewModel>()
            where TViewModel : class
        {
            return (DataContext as TViewModel);
        }

        protected BindingExpressionBase SetBinding(DependencyProperty dp, string path, BindingMode mode)
        {
            return SetBinding(dp, new Binding(path) { Mode = mode });
        }

        protected BindingExpressionBase SetTwoWayBinding(DependencyProperty dp, string path)
        {
            return SetBinding(dp, new Binding(path) { Mode = BindingMode.TwoWay });
        }

        protected BindingExpressionBase SetOneWayToSourceBinding(DependencyProperty dp, string path)
        {
            return SetBinding(dp, new Binding(path) { Mode = BindingMode.OneWayToSource });
        }
        
        private bool viewModelInjected;
        protected bool ViewModelInjected
        {
            get { return viewModelInjected; }
            set { viewModelInjected = value; }
        }

        /// <summary>
        /// Runs on the first Loaded only, because the handler detaches itself; building again on
        /// reload could build the control twice.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;

            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            // A view whose view model was supplied from outside skips building here.
            if (ViewModelInjected)
                return;

            var vm = ViewModel<AssignerControlViewModel>();
            if (vm == null)
                return;
            
            // A control with no CtrlName is built as NotSet with no prefix, so the inherited
            // regularity and prefixes are ignored for it.
            AssignerRegularity regularity = (CtrlName == String.Empty) ? AssignerRegularity.NotSet : CtrlRegularity;
            // The name prefix is CtrlPrefix followed directly by CtrlPrefix2, with no separator
            // between them.
            String prefix = (CtrlName == String.Empty) ? String.Empty : CtrlPrefix + CtrlPrefix2;
            
            vm.BuildAssignerControl(new AssignerScope { Regularity = regularity, Regular = CtrlRegular, Index = CtrlIndex, NamePrefix = prefix },
                CtrlName);

            AssignViewModelDirectlyToFunction();
        }

        /// <summary>
        /// Links the built control to the function named in FuncName, always as a PerConsole function
        /// with zero regular and index. Does nothing if the control was not built or FuncName is
        /// empty.
        /// </summary>
        protected virtual void AssignViewModelDirectlyToFunction()
        {
            var vm = ViewModel<AssignerControlViewModel>();
            if (!(vm.HasBuiltControl))
            {
                return;
            }
            if (!String.IsNullOrEmpty(FuncName))
            {
                vm.AssignControlToFunction(new NetworkFunctionId(FuncName, AssignerRegularity.PerConsole, 0, 0, FuncLocation));
            }
        }

        /// <summary>
        /// One-way bindings, so the view only shows the view model's validity states and never
        /// writes them back.
        /// </summary>
        protected void SetDefaultAssignerControlViewModelBindings()
        {
            SetBinding(InputValidProperty, new Binding("InputValid") { Mode = BindingMode.OneWay });
            SetBinding(OutputValidProperty, new Binding("OutputValid") { Mode = BindingMode.OneWay });
        }
       
        #endregion Data Context
    }
}
