/*
 * Shows a horizontal fader and places its zero mark where the bound view model's ZeroPosition
 * says. DeployPath turns ZeroPosition and the current width into the left margin of
 * ZeroMarkOffset. It runs at construction, on every size change and render, and whenever the view
 * model raises ZeroPositionChanged. That event is subscribed to once per data context. Changing
 * the context or unloading the control removes the handler, and loading the control or setting a
 * new context adds it again.
 */
using System;
using System.Windows;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.GUIUtils;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for HorizontalFader.xaml
    /// </summary>
    public partial class HorizontalFader: IFaderControl
    {
        public HorizontalFader()
        {
            InitializeComponent();           
            ViewModelInjected = true;
            SizeChanged += HandleSizeChanged;
            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // It returns early here unless a view model is already available; later size, render
            // or zero-position events place the mark.
            DeployPath();
        }

        public static readonly DependencyProperty ShowZeroMarkProperty =
            DependencyProperty.Register("ShowZeroMark", typeof(bool), typeof(HorizontalFader), new UIPropertyMetadata(false));

        public static readonly DependencyProperty ZeroMarkOffsetProperty =
            DependencyProperty.Register("ZeroMarkOffset", typeof(Thickness), typeof(HorizontalFader), new UIPropertyMetadata(new Thickness(0)));

        #region Overrides of AssignerControlView

        private void HandleSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            DeployPath();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            DeployPath();
        }

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Recomputed on every render as well, so the mark follows the width even when no size
            // event arrives.
            DeployPath();

        } 

        #endregion

        private void DeployPath()
        {
            var viewModel = ViewModel<SelectableRealAssignerControlData>();
            if (viewModel == null) return;
            // ZeroPosition is divided by 10 to get a fraction of the travel.
            var zeroPosition = viewModel.RealValueViewModel.Value.ZeroPosition/10;
            // 17.5 px are left at the start and 36 px taken from the width. For example, with a
            // ZeroPosition of 5 and a width of 236, the position is 17.5 + 0.5 * 200 = 117.5.
            var position = 17.5 + zeroPosition*(ActualWidth - 36);
            // The top and bottom margins of 24 and 5 are fixed; only the left edge moves.
            ZeroMarkOffset = new Thickness(position, 24, 0, 5);
        }             

        #region Implementation of IFaderControl

        /// <summary>
        /// Get the value at the given position
        /// </summary>
        /// <param name="relXPosition">When (0.0) top or left, (1.0) bottom or right</param>
        /// <returns>The value at the position</returns>
        double IFaderControl.GetValue(double relXPosition)
        {
            var viewModel = ViewModel<SelectableRealAssignerControlData>();
            // Returns 0 when no view model is attached. Otherwise the view model converts the
            // relative position.
            if (viewModel == null) return 0;
            return viewModel.RealValueViewModel.Value.ValueToControlPosition(relXPosition);

        }  

        #endregion
        
        #region Zero Mark

        public bool ShowZeroMark
        {
            get { return (bool)GetValue(ShowZeroMarkProperty); }
            set { SetValue(ShowZeroMarkProperty, value); }
        }
    
        public Thickness ZeroMarkOffset
        {
            get { return (Thickness)GetValue(ZeroMarkOffsetProperty); }
            set { SetValue(ZeroMarkOffsetProperty, value); }
        } 

        #endregion

        #region Update Zero Mark

        /// <summary>
        /// The context whose ZeroPositionChanged event holds our handler, kept so that the handler
        /// can be removed from that same object later.
        /// </summary>
        private SelectableRealAssignerControlData mLastSelectableRealAssignerControlData;

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // The old subscription is removed before the new one is added; otherwise the guard in
            // SetEventHandlers would keep the old context.
            SetMLastSelectableRealAssignerControlData();
            SetEventHandlers();
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // This subscribes again after an Unloaded event removed the handler, because the data
            // context itself may not have changed.
            SetEventHandlers();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SetMLastSelectableRealAssignerControlData();
        }

        private void SetEventHandlers()
        {
            var viewModel = DataContext as SelectableRealAssignerControlData;
            // The non-null check stops a second subscription when both Loaded and
            // DataContextChanged fire for the same context.
            if (viewModel == null || mLastSelectableRealAssignerControlData != null) return;

            viewModel.RealValueViewModel.Value.ZeroPositionChanged += ViewModelOnZeroPositionChanged;
            mLastSelectableRealAssignerControlData = viewModel;
        }

        private void SetMLastSelectableRealAssignerControlData()
        {
            if (mLastSelectableRealAssignerControlData == null) return;
            mLastSelectableRealAssignerControlData.RealValueViewModel.Value.ZeroPositionChanged -= ViewModelOnZeroPositionChanged;
            mLastSelectableRealAssignerControlData = null;
        }

        private void ViewModelOnZeroPositionChanged(object sender, EventArgs eventArgs)
        {
            DeployPath();
        }

        #endregion

    }
}
