/*
 * Exposes meter display settings as dependency properties and keeps MaxDisplayBars tied to the
 * data context. Each DataContext change rebinds MaxDisplayBars to the context's MaxDisplayBars
 * path. Every later change of the property is then copied into the context when it is a
 * MeterViewModel.
 */
using System.Windows;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
	public partial class SignalMeter
	{
		public SignalMeter()
		{
			InitializeComponent();
			DataContextChanged += OnDataContextChanged;
		}

		public static readonly DependencyProperty MaxDisplayBarsProperty =
			DependencyProperty.Register("MaxDisplayBars", typeof(int), typeof(SignalMeter),
				new PropertyMetadata(new PropertyChangedCallback(OnMaxDisplayBarsPropertyChanged)));

		public static readonly DependencyProperty LargeScaleProperty =
			DependencyProperty.Register("LargeScale", typeof(bool), typeof(SignalMeter),
				new UIPropertyMetadata(false));

		public static readonly DependencyProperty PeakHoldVisibilityProperty =
			DependencyProperty.Register("PeakHoldVisibility", typeof(Visibility), typeof(SignalMeter),
				new UIPropertyMetadata(Visibility.Visible));

		public static readonly DependencyProperty LazyUpdateProperty =
			DependencyProperty.Register("LazyUpdate", typeof(bool), typeof(SignalMeter),
				new UIPropertyMetadata(false));

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			// Rebinding on each change points the binding at the current context. The binding uses
			// the default mode, which is one-way from the context for this property, because it is
			// registered with plain PropertyMetadata.
			SetBinding(MaxDisplayBarsProperty, "MaxDisplayBars");
		}

		private static void OnMaxDisplayBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			SignalMeter mtr = (SignalMeter)source;
			MeterViewModel mtrVm = mtr.DataContext as MeterViewModel;

			// Other context types and a null context are ignored. The callback fires only when the
			// value actually changes, so the default of 0 is never pushed.
			if (mtrVm != null)
			{
				mtrVm.MaxDisplayBars = mtr.MaxDisplayBars;
			}
		}

		public int MaxDisplayBars
		{
			get => (int)GetValue(MaxDisplayBarsProperty);
			set => SetValue(MaxDisplayBarsProperty, value);
		}

		public bool LargeScale
		{
			get => (bool)GetValue(LargeScaleProperty);
			set => SetValue(LargeScaleProperty, value);
		}

		public Visibility PeakHoldVisibility
		{
			get => (Visibility)GetValue(PeakHoldVisibilityProperty);
			set => SetValue(PeakHoldVisibilityProperty, value);
		}

		public bool LazyUpdate
		{
			get => (bool)GetValue(LazyUpdateProperty);
			set => SetValue(LazyUpdateProperty, value);
		}
	}
}
