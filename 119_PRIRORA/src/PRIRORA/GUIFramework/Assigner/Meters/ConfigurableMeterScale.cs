/*
 * A meter scale control that takes its tick labels from the shared meter settings. While it is in
 * the visual tree it listens for the settings' scale-changed signal and redraws. GetScale links
 * signal-level and low-cut scale types to meter display types. It reverses the stored labels into
 * whole-number strings and falls back to the base scale when it finds no labels.
 */
using System;
using System.Windows;
using PRIRORA.WpfCustomControls;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.GUIFramework.Assigner.Meters
{

    public class ConfigurableMeterScale : MeterScale
    {
        public ConfigurableMeterScale()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Subscribing only while loaded, and removing the handler in OnUnloaded, stops the
            // singleton's event from keeping unloaded controls alive.
            Singleton<MeterSettings>.Instance.SignalMeterScaleChanged += SettingsSignalMeterScaleChanged;
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            Singleton<MeterSettings>.Instance.SignalMeterScaleChanged -= SettingsSignalMeterScaleChanged;
        }

        private void SettingsSignalMeterScaleChanged(object sender, EventArgs e)
        {
            // Invoke runs the redraw on the control's own dispatcher thread and blocks the caller
            // until it finishes.
            Dispatcher.Invoke(new Action(InvalidateVisual));
        }

        protected override void GetScale(ScaleType scaleType, int maxItems, out string[] scale, ref bool isLarge)
        {
            MeterDisplayType? displayType = null;
            MeterDisplayType? displayTypeAlt = null;
            switch (scaleType)
            {
                case ScaleType.SignalLevel:
                    displayType = MeterDisplayType.InputMeterSignal;
                    displayTypeAlt = MeterDisplayType.Input;
                    break;
                case ScaleType.LowCutFilters:
                    displayType = MeterDisplayType.LowCutFilter;
                    break;
            }

            scale = null;
            if (displayType.HasValue)
            {
                var scaleLabels = MeterTableScale.GetMeterScaleData(displayType.Value)?.ScaleLabels;
                if (displayTypeAlt.HasValue)
                {
                    // isLarge changes only for signal level. For example, 12 labels with maxItems
                    // 10 give false and switch to the Input labels.
                    isLarge = scaleLabels != null && scaleLabels.Length <= maxItems;
                    if (!isLarge)
                    {
                        scaleLabels = MeterTableScale.GetMeterScaleData(displayTypeAlt.Value)?.ScaleLabels;
                    }
                }
                if (scaleLabels != null)
                {
                    scale = new string[scaleLabels.Length];
                    for (int i = 0; i < scaleLabels.Length; i++)
                    {
                        // Index Length-1-i reverses the order, and the "0." format rounds each
                        // value to a whole number.
                        scale[i] = scaleLabels[scaleLabels.Length - 1 - i].ToString("0.");
                    }
                }
            }

            if (scale == null)
            {
                base.GetScale(scaleType, maxItems, out scale, ref isLarge);
            }
        }
    }
}
