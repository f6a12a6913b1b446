/*
 * Supplies a Dante device-focus view model with input and output channel counts and a fixed list
 * of presets, plus a value converter that labels those presets for display. Setting FocusedDevice
 * copies the device's reported counts into the two bounded number models, and falls back to zero
 * when there is no device or no capabilities. The converter works only one way on the nested
 * ConfigurationPreset type, so bindings that show Presets can use the shared Instance.
 */
using System;

using System.Collections.Generic;
using System.Globalization;
using PRIRORA.SolraLor.ViewModels.Remotes;
using PRIRORA.TempestDante.IODevice.OfflineSetup.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel;
using System.Windows.Data;

namespace PRIRORA.FrontPanel.Data.IOSetup
{
    /// <summary>
    /// A converter giving a configuration preset a human readable label
    /// </summary>
    public class ConfigurationPresetToLabelConverter : IValueConverter
    {
        /// <summary>
        /// Shared converter instance; the public constructor still allows separate instances, for
        /// example one declared as a markup resource.
        /// </summary>
        public static ConfigurationPresetToLabelConverter Instance
        {
            get { return s_instance; }
        }
        private static readonly ConfigurationPresetToLabelConverter s_instance = new ConfigurationPresetToLabelConverter();
        public ConfigurationPresetToLabelConverter() { }

        /// <summary>
        /// Convert a DanteFocusViewModel.ConfigurationPreset into a human readable string
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a ConfigurationPreset, null included, becomes UnsetValue, so
            // the binding falls back instead of showing text.
            var enumValue = (value as DanteFocusViewModel.ConfigurationPreset);

            if (enumValue == null)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            // For a 16-input, 0-output preset the label is 16, then "in", then 0, then "out".
            return enumValue.Inputs + " in  " + enumValue.Outputs + " out";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A label cannot be turned back into a preset, so only one-way bindings are supported.
            throw new NotSupportedException();
        }
    }


    public class DanteFocusViewModel : UIFramework.ViewModel
    {     
        private RemoteDeviceViewModel m_focusedDevice;
        public DanteFocusViewModel(OfflineDevicesViewModel offlineDevices)
        {
            // Both counts are limited to 0 through 512, wrap is enabled, and both are registered
            // as children of this view model.
            AddChildren(NumInputs = new NumberInRangePropertyViewModel
                        (0, 512) 
            { 
                Wrap = true
            }, NumOutputs = new NumberInRangePropertyViewModel
                        (0, 512)
            {
                Wrap = true
            });

            OfflineDevices = offlineDevices;

            // Twelve fixed presets: sizes 8 to 128 each have an input-only variant and a matched
            // variant, while 256 and 512 have only the matched pair.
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
        public class ConfigurationPreset
        {
            /// <summary>
            /// Internal, so presets can only be created within this assembly, and their values stay
            /// fixed after construction.
            /// </summary>
            internal ConfigurationPreset(int inputs, int outputs)
            {
                Inputs = inputs;
                Outputs = outputs;
            }

            public int Inputs { get; private set; }

            public int Outputs { get; private set; }
        }


        public RemoteDeviceViewModel FocusedDevice
        {
            get
            {
                return m_focusedDevice;
            }
            internal set
            {
                m_focusedDevice = value;

                // A device without capabilities is treated like no device, and both counts reset
                // to 0.
                if (m_focusedDevice != null && m_focusedDevice.Capabilities != null)
                {
                    NumInputs.Value = m_focusedDevice.Capabilities.NumInputs;
                    NumOutputs.Value = m_focusedDevice.Capabilities.NumOutputs; 
                }
                else
                {
                    NumInputs.Value = 0;
                    NumOutputs.Value = 0;
                }
                // Raised only after the counts are updated, so listeners that read them see the
                // new device's values.
                OnPropertyChanged("FocusedDevice");
            }
        }

        /// <summary>
        /// The view model for see the calculated Inputs 0-512
        /// </summary>
        public NumberInRangePropertyViewModel NumInputs { get; private set; }
     
        /// <summary>
        /// The view model for see the calculated Outputs 0-512
        /// </summary>
        public NumberInRangePropertyViewModel NumOutputs { get; private set; }

        /// <summary>
        /// Bank of all the devices created in offline mode
        /// </summary>
        public OfflineDevicesViewModel OfflineDevices { get; private set; }

        public List<ConfigurationPreset> Presets { get; private set; }
    }
}
