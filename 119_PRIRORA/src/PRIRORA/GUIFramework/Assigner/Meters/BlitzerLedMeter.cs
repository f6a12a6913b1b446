/*
 * Turns a MeteredValue reading into brightness levels for four LEDs, sampled by one dispatcher
 * timer that ticks every 40 ms and is shared by every instance. A subclass maps the reading to a
 * count of lit LEDs; a rise shows at once, while a fall decays exponentially toward the new count.
 * Loaded, Unloaded and visibility changes attach or detach this instance's Refresh handler. The
 * reading's source is the first SingleMeterBars entry, reattached whenever that collection
 * changes.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public abstract class BlitzerLedMeter : MeterView
    {
        /// <summary>
        /// Created already enabled in the static constructor and never stopped here; instances only
        /// add and remove Tick handlers.
        /// </summary>
        private static readonly DispatcherTimer s_refreshTimer;

        public static readonly DependencyProperty Led1IntensityProperty = DependencyProperty.Register("Led1Intensity", typeof(double), typeof(BlitzerLedMeter), new PropertyMetadata(0.0));
        public static readonly DependencyProperty Led2IntensityProperty = DependencyProperty.Register("Led2Intensity", typeof(double), typeof(BlitzerLedMeter), new PropertyMetadata(0.0));
        public static readonly DependencyProperty Led3IntensityProperty = DependencyProperty.Register("Led3Intensity", typeof(double), typeof(BlitzerLedMeter), new PropertyMetadata(0.0));
        public static readonly DependencyProperty Led4IntensityProperty = DependencyProperty.Register("Led4Intensity", typeof(double), typeof(BlitzerLedMeter), new PropertyMetadata(0.0));

        protected const int NumLeds = 4;  //Super ugly, but no alternative atm ffs
        private const double UpdateMs = 40d;
        private const double ReleaseTimeMs = 100d;
        /// <summary>
        /// Fraction of the remaining gap closed per tick on release: 1 − e^(−40/100) ≈ 0.33. A fall
        /// from 4 goes 2.68, 1.80, 1.20, … and drops below 0.001 after about 21 ticks, roughly 840
        /// ms.
        /// </summary>
        private static readonly double s_releaseAlpha = 1-Math.Exp(-1*((double)UpdateMs/(double)ReleaseTimeMs));
        private double m_ledLevel;   //Current animation value
        private readonly MeteredValue m_meteredValue;

        static BlitzerLedMeter()
        {
            s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
            {
                Interval = TimeSpan.FromMilliseconds(UpdateMs),
                IsEnabled = true
            };
        }

        /// <summary>
        /// This runs the subclass's GetNumLedsToLight through RebuildMeteredValue before the
        /// subclass constructor body, so overrides must not rely on subclass fields.
        /// </summary>
        protected BlitzerLedMeter(MeteredValue meteredValue)
        {
            m_meteredValue = meteredValue;

            ResetLeds();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            IsVisibleChanged += OnIsVisibleChanged;

            RebuildMeteredValue();
        }

        public double Led1Intensity
        {
            get { return (double)GetValue(Led1IntensityProperty); }
            set { SetValue(Led1IntensityProperty, value); }
        }
        public double Led2Intensity
        {
            get { return (double)GetValue(Led2IntensityProperty); }
            set { SetValue(Led2IntensityProperty, value); }
        }
        public double Led3Intensity
        {
            get { return (double)GetValue(Led3IntensityProperty); }
            set { SetValue(Led3IntensityProperty, value); }
        }
        public double Led4Intensity
        {
            get { return (double)GetValue(Led4IntensityProperty); }
            set { SetValue(Led4IntensityProperty, value); }
        }

        protected abstract int GetNumLedsToLight(double value);

        protected override void OnSingleMeterBarsPropertyChanged()
        {
            RebuildMeteredValue();
        }

        private void RebuildMeteredValue()
        {
            // A null or empty SingleMeterBars leaves MeterInfo null, because the null-conditional
            // comparison evaluates to false.
            m_meteredValue.MeterInfo = SingleMeterBars?.Count >= 1 ? SingleMeterBars[0] : null;
            m_meteredValue.Reset();
            UpdateLeds();
        }

        private void UpdateLeds()
        {
            // When MeterIn is false the LEDs go dark and the decay level is cleared, so the next
            // reading starts from zero.
            if (!MeterIn)
            {
                ResetLeds();
                return;
            }

            int ledsToLight = GetNumLedsToLight(m_meteredValue.Value);

            //Attack: don't animate, i.e. instantly jump on
            if (ledsToLight > m_ledLevel) //turning on
            {
                m_ledLevel = ledsToLight;
            }
            else //turning off
            {
                //Animate release
                m_ledLevel += ((ledsToLight - m_ledLevel) * s_releaseAlpha);

                // Snap tiny levels to zero, because the exponential step only approaches its
                // target and never reaches it exactly.
                if (m_ledLevel < 0.001)   //Deal with yukky doubles
                    m_ledLevel = 0;
            }

            // Each LED shows its own one-unit slice of the level: at 2.5, LEDs 1 and 2 are 1, LED
            // 3 is 0.5 and LED 4 is 0.
            Led1Intensity = m_ledLevel >= 1 ? 1 : m_ledLevel;
            Led2Intensity = m_ledLevel >= 2 ? 1 : Math.Max(0, m_ledLevel - 1);
            Led3Intensity = m_ledLevel >= 3 ? 1 : Math.Max(0, m_ledLevel - 2);
            Led4Intensity = m_ledLevel >= 4 ? 1 : Math.Max(0, m_ledLevel - 3);
        }

        private void ResetLeds()
        {
            m_ledLevel = 0;
            Led1Intensity = 0;
            Led2Intensity = 0;
            Led3Intensity = 0;
            Led4Intensity = 0;
        }

        private void Refresh(object sender, EventArgs e)
        {
            // Hidden meters skip the read, so their LEDs keep the values ResetLeds left them with.
            if (IsVisible)
            {
                m_meteredValue.Refresh();
                UpdateLeds();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            m_meteredValue.Reset();
            ResetLeds();
            // Removing before adding keeps the handler attached at most once, even if Loaded fires
            // repeatedly.
            s_refreshTimer.Tick -= Refresh;
            s_refreshTimer.Tick += Refresh;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            s_refreshTimer.Tick -= Refresh;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detach unconditionally, then reattach only when visible, so repeated visibility
            // changes never stack handlers; a hidden meter is also blanked.
            s_refreshTimer.Tick -= Refresh;

            if (IsVisible)
            {
                s_refreshTimer.Tick += Refresh;
                return;
            }
            ResetLeds();
        }
    }
}
