/*
 * Holds the state behind a Dante focus panel: the device in focus, editable input and output
 * channel counts, the offline-device collection it was built with, and a fixed list of
 * channel-count presets. Setting FocusedDevice copies the device's capability counts into the two
 * number editors, and a stateless converter turns a preset into a short text label for display.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using PRIRORA.SolraLor.ViewModels.Remotes;
using PRIRORA.TempestDante.IODevice.OfflineSetup.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    public class ConfigurationPresetToLabelConverter : IValueConverter
    {
        /// <summary>
        /// Holds no state, so one shared instance serves every binding.
        /// </summary>
        private static readonly ConfigurationPresetToLabelConverter s_instance = new ConfigurationPresetToLabelConverter();
        public static ConfigurationPresetToLabelConverter Instance => s_instance;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a preset, null included, yields DependencyProperty.UnsetValue,
            // which makes the WPF binding use its fallback value.
            if (!(value is DanteFocusViewModel.ConfigurationPreset configurationPreset))
                return DependencyProperty.UnsetValue;

            // For a preset of 16 inputs and 16 outputs the label reads "16 in  16 out".
            return configurationPreset.Inputs + " in  " + configurationPreset.Outputs + " out";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class DanteFocusViewModel : PRIRORA.UIFramework.ViewModel
    {
        private RemoteDeviceViewModel m_focusedDevice;

        private NumberInRangePropertyViewModel m_numInputs;
        private NumberInRangePropertyViewModel m_numOutputs;

        private OfflineDevicesViewModel m_offlineDevices;

        private List<ConfigurationPreset> m_presets;

        public DanteFocusViewModel(OfflineDevicesViewModel offlineDevices)
        {
            // Both editors accept 0 to 512, the same upper bound as the largest preset, 512 in and
            // 512 out.
            AddChildren(NumInputs = new NumberInRangePropertyViewModel(0, 512) {Wrap = true}, NumOutputs = new NumberInRangePropertyViewModel(0, 512) {Wrap = true});

            OfflineDevices = offlineDevices;

            // Twelve presets: for each of 8, 16, 32, 64 and 128 inputs there is an input-only
            // entry and a symmetric entry, then symmetric 256 and 512 entries only.
            Presets = new List<ConfigurationPreset>
            {
                new ConfigurationPreset(8, 0),
                new ConfigurationPreset(8, 8),
                new ConfigurationPreset(16, 0),
                new ConfigurationPreset(16, 16),
                new ConfigurationPreset(32, 0),
                new ConfigurationPreset(32, 32),
                new ConfigurationPreset(64, 0),
                new ConfigurationPreset(64, 64),
                new ConfigurationPreset(128, 0),
                new ConfigurationPreset(128, 128),
                new ConfigurationPreset(256, 256),
                new ConfigurationPreset(512, 512)
            };
        }

        public RemoteDeviceViewModel FocusedDevice
        {
            get
            {
                return m_focusedDevice;
            }

            set
            {
                // The counts come from the new device's Capabilities; a null device or null
                // Capabilities resets both editors to 0. The FocusedDevice change is raised on
                // every set, even when the same device is assigned again.
                m_focusedDevice = value;
                if ((m_focusedDevice != null) && (m_focusedDevice.Capabilities != null))
                {
                    NumInputs.Value = m_focusedDevice.Capabilities.NumInputs;
                    NumOutputs.Value = m_focusedDevice.Capabilities.NumOutputs;
                }
                else
                {
                    NumInputs.Value = 0;
                    NumOutputs.Value = 0;
                }

                OnPropertyChanged("FocusedDevice");
            }
        }

        public NumberInRangePropertyViewModel NumInputs
        {
            get
            {
                return m_numInputs;
            }

            private set
            {
                m_numInputs = value;
            }
        }

        public NumberInRangePropertyViewModel NumOutputs
        {
            get
            {
                return m_numOutputs;
            }

            private set
            {
                m_numOutputs = value;
            }
        }

        public OfflineDevicesViewModel OfflineDevices
        {
            get
            {
                return m_offlineDevices;
            }

            private set
            {
                m_offlineDevices = value;
            }
        }

        public List<ConfigurationPreset> Presets
        {
            get
            {
                return m_presets;
            }

            private set
            {
                m_presets = value;
            }
        }

        /// <summary>
        /// Immutable once built: the setters are private and the constructor is internal, so
        /// presets are created only within this assembly.
        /// </summary>
        public class ConfigurationPreset
        {
            private int m_inputs;
            private int m_outputs;

            internal ConfigurationPreset(int inputs, int outputs)
            {
                Inputs = inputs;
                Outputs = outputs;
            }

            public int Inputs
            {
                get
                {
                    return m_inputs;
                }

                private set
                {
                    m_inputs = value;
                }
            }

            public int Outputs
            {
                get
                {
                    return m_outputs;
                }

                private set
                {
                    m_outputs = value;
                }
            }
        }
    }
}
