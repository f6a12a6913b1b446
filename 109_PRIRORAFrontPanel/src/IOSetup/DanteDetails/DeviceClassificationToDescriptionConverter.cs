using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.IOSetup.DanteDetails
{
    /// <summary>
    ///     Converts a device classification and sample rate into a description to be shown on the display area.
    /// </summary>
    public class DeviceClassificationToDescriptionConverter : IMultiValueConverter
    {
        /// <summary>
        /// Keys are exact model names. Every model must have a kSampleRateUnknown entry, because
        /// Convert falls back to it. For example, D64 at kSampleRate96K gives "32 RENSAVIA INS | 32 RENSAVIA
        /// OUTS", and at any other rate it gives "64 RENSAVIA INS | 64 RENSAVIA OUTS".
        /// </summary>
        private static readonly Dictionary<string, Dictionary<SampleRate, string>> s_classificationToDescriptionMap = new Dictionary<string, Dictionary<SampleRate, string>>
        {
            { "8 I/O Dante Stage Box (Compensated)", new Dictionary<SampleRate, string>{ { SampleRate.NoSampleRate, "8 Compensated SPLITS" } } },
            { "8 I/O Dante Stage Box", new Dictionary<SampleRate, string>{ { SampleRate.NoSampleRate, "8 Mic/Line INS | 8 Line OUTS" } } },
            { "16 In Dante Stage Box (Compensated)", new Dictionary<SampleRate, string>{ { SampleRate.NoSampleRate, "16 Compensated SPLITS" } } },
            { "16 In Dante Stage Box", new Dictionary<SampleRate, string>{ { SampleRate.NoSampleRate, "16 Mic/Line INS" } } },
            { "SB 16.12 B", new Dictionary<SampleRate, string>{ { SampleRate.NoSampleRate, "16 Compensated SPLITS" } } },
            { "SB 16.12", new Dictionary<SampleRate, string>{ { SampleRate.NoSampleRate, "16 Mic/Line / 4 RENSAVIA INS | 8 Line & 4 RENSAVIA OUTS" } } },
            { "SB 32.24 B", new Dictionary<SampleRate, string>{ { SampleRate.NoSampleRate, "32 Compensated SPLITS" } } },
            { "SB 32.24", new Dictionary<SampleRate, string>{ { SampleRate.NoSampleRate, "32 Mic/Line / 8 RENSAVIA INS | 16 Line & 8 RENSAVIA OUTS" } } },
            { "A16.D16", new Dictionary<SampleRate, string>{ { SampleRate.NoSampleRate, "16 Line & 16 RENSAVIA INS | 16 Line & 16 RENSAVIA OUTS" } } },
            { "A32", new Dictionary<SampleRate, string>{ { SampleRate.NoSampleRate, "32 Line INS | 32 Line OUTS" } } },
            { "D64", new Dictionary<SampleRate, string>{ { SampleRate.NoSampleRate, "64 RENSAVIA INS | 64 RENSAVIA OUTS" }, { SampleRate.Rate96000, "32 RENSAVIA INS | 32 RENSAVIA OUTS" } } },
            { "GPIO32", new Dictionary<SampleRate, string>{ { SampleRate.NoSampleRate, "32 GPIO INS | 32 GPIO OUTS" } } },
            { "PatchR", new Dictionary<SampleRate, string>{ { SampleRate.NoSampleRate, "16 Line & 16 RENSAVIA INS | 16 Line & 16 RENSAVIA OUTS" } } },
        };

        /// <summary>
        /// The converter holds no instance state, so this one shared instance serves every binding.
        /// </summary>
        private static readonly DeviceClassificationToDescriptionConverter s_instance = new DeviceClassificationToDescriptionConverter();

        /// <summary>
        ///     Gets the single instance of DeviceClassificationToDescriptionConverter.
        /// </summary>
        /// <value>
        ///     The <see cref="DeviceClassificationToDescriptionConverter" />.
        /// </value>
        public static DeviceClassificationToDescriptionConverter Instance => s_instance;

        /// <summary>
        ///     Converts a <see cref="string" /> containing the classification name and a <see cref="SampleRate" />.
        /// </summary>
        /// <param name="values">The <see cref="string" /> containing classification name and <see cref="SampleRate" /> mode.</param>
        /// <param name="targetType">Unused.</param>
        /// <param name="parameter">Unused.</param>
        /// <param name="culture">Unused.</param>
        /// <returns>The description to be shown on the front panel.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The multi-binding must supply exactly two values, model name first and sample rate
            // second. Any other count throws.
            if (values.Length != 2)
                throw new NotSupportedException();

            // A null or non-string first value throws instead of yielding an empty description.
            if (!(values[0] is string deviceModelName))
                throw new NotSupportedException();

            // The match is exact, not by prefix as in the image converters. "SB 16.12 B" therefore
            // needs its own entry, and an unlisted model gives an empty string.
            if (s_classificationToDescriptionMap.ContainsKey(deviceModelName))
            {
                var sampleRate = SampleRate.NoSampleRate;
                // A non-SampleRate second value, or a rate the model has no entry for, keeps the
                // kSampleRateUnknown default.
                if (values[1] is SampleRate rate)
                {
                    if (s_classificationToDescriptionMap[deviceModelName].ContainsKey(rate))
                        sampleRate = rate;
                }

                // Throws KeyNotFoundException if a model's table lacks a kSampleRateUnknown entry
                // and the rate was not found.
                return s_classificationToDescriptionMap[deviceModelName][sampleRate];
            }

            return string.Empty;
        }

        /// <summary>
        ///     Is not supported and will throw.
        /// </summary>
        /// <param name="value">Unused.</param>
        /// <param name="targetTypes">Unused.</param>
        /// <param name="parameter">Unused.</param>
        /// <param name="culture">Unused.</param>
        /// <returns>Nothing - it throws instead.</returns>
        /// <exception cref="NotSupportedException">This function is not supported.</exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only: any binding that writes back through this converter throws.
            throw new NotSupportedException();
        }
    }
}
