/*
 * Positions a progress marker along the control's width from a metered progress value. Setting
 * SingleMeterBars feeds its first entry into a MeteredProgressLevel. A DispatcherTimer shared by
 * all instances then refreshes that level, and OnRefreshBounds turns its Progress into a pixel
 * offset in ProgressPosLeft. The tick handler is attached on load or when the control becomes
 * visible, and detached on unload or when it is hidden. Size changes also recompute the offset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
	public class ProgressMeterBar : MeterBarControl
	{
		protected const MeterDisplayType DisplayType = MeterDisplayType.BlitsProgressBar;
		private const double DefaultDisplayMilliseconds = 0.0;

		private static DispatcherTimer s_refreshTimer;
		private long m_prevTimestamp = 0;

		public ProgressMeterBar()
		{
			MeteredProgress = new MeteredProgressLevel(DefaultDisplayMilliseconds)
			{
				DisplayType = DisplayType,
			};

			if (s_refreshTimer == null)
			{
				s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
				s_refreshTimer.Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs);
				s_refreshTimer.IsEnabled = true;
			}

			Loaded += OnLoad;
			Unloaded += OnUnload;
			IsVisibleChanged += OnIsVisibleChanged;
		}

		public static readonly DependencyProperty SingleMeterBarsProperty =
			DependencyProperty.Register("SingleMeterBars", typeof(List<SingleMeterBarInfo>), typeof(ProgressMeterBar),
			new PropertyMetadata(delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
			{
				ProgressMeterBar obj =  d as ProgressMeterBar;
				obj.IncreaseImage();
			})
		);

		public static readonly DependencyProperty ProgressPosLeftProperty =
			DependencyProperty.Register("ProgressPosLeft", typeof(double), typeof(ProgressMeterBar),
				new PropertyMetadata(0.0));

		private MeteredProgressLevel MeteredProgress { get; set; }

		private void IncreaseImage()
		{
			if (SingleMeterBars == null || SingleMeterBars.Count == 0)
			{
				Visibility = Visibility.Hidden;
				return;
			}

			// Only the first bar is used, and any further entries are ignored.
			MeteredProgress.MeterInfo = SingleMeterBars[0];
			MeteredProgress.Refresh();

			// Zeroing the timestamp makes the next elapsed-time check measure from the start of
			// the Stopwatch count, so the position is written again even if unchanged.
			m_prevTimestamp = 0;
			OnRefreshBounds();
			Visibility = Visibility.Visible;
		}

		public List<SingleMeterBarInfo> SingleMeterBars
		{
			get => (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty);
			set => SetValue(SingleMeterBarsProperty, value);
		}

		public double ProgressPosLeft
		{
			get { return (double)GetValue(ProgressPosLeftProperty); }
			set { SetValue(ProgressPosLeftProperty, value); }
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			OnRefreshBounds();
		}

		private void s_refreshTimer_Tick(object sender, EventArgs e)
		{
			MeteredProgress.Refresh();
			OnRefreshBounds();
		}

		private const double PosOffset = 4.0;
		private double m_newPosLeft = 0.0;
		private void OnRefreshBounds()
		{
			double progress = MeteredProgress.Progress;
			double width = ActualWidth;
			// Clamps progress * width to 0..width-1 and rounds up. For example, width 200 with
			// progress 0.5 gives 100, progress 1.2 gives 199 and progress -0.1 gives 0.
			double newPosLeft = Math.Ceiling(Math.Max(Math.Min(progress * width, width - 1), 0.0));

			// Always update width if it has changed. Otherwise, it's
			// only needed to be every 200 milliseconds. This is to avoid
			// updating the bounds constantly when small changes occur such
			// as than 0.1%.
			bool propChanged = false;
			if (newPosLeft != m_newPosLeft)
			{
				m_newPosLeft = newPosLeft;
				propChanged = true;
			}

			long newTimestamp = Stopwatch.GetTimestamp();
			// Stopwatch.Frequency * 0.2 is the tick count of 0.2 seconds, so an unchanged position
			// is rewritten at most about five times a second.
			if (propChanged || (newTimestamp - m_prevTimestamp) >
				(Stopwatch.Frequency * 0.2))
			{
				m_prevTimestamp = newTimestamp;
				// PosOffset shifts the marker 4 pixels left of the computed point, so 100 becomes
				// 96 and 0 becomes -4.
				ProgressPosLeft = m_newPosLeft - PosOffset;
			}
		}

		protected virtual void OnLoad(object sender, RoutedEventArgs e)
		{
			// If the control is not visible at load, subscription waits for OnIsVisibleChanged.
			if (IsVisible)
			{
				MeteredProgress.Refresh();
				OnRefreshBounds();
				if (s_refreshTimer != null)
				{
					s_refreshTimer.Tick += s_refreshTimer_Tick;
				}
			}
		}

		private void OnUnload(object sender, RoutedEventArgs e)
		{
			if (s_refreshTimer != null)
			{
				s_refreshTimer.Tick -= s_refreshTimer_Tick;
			}
		}

		private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (IsVisible)
			{
				MeteredProgress.Refresh();
				OnRefreshBounds();
				if (s_refreshTimer != null)
				{
					s_refreshTimer.Tick += s_refreshTimer_Tick;
				}
			}
			else if (s_refreshTimer != null)
			{
				s_refreshTimer.Tick -= s_refreshTimer_Tick;
			}
		}
	}
}
