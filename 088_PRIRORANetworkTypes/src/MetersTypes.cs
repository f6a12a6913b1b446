/*
 * Describes how a plugin meter is prepared. MeterPrepareEventArgs is extended with channel format,
 * value range, units and a clear value, and a text-meter subclass adds display settings.
 * ProtoInclude tag 100 tells protobuf-net that a MeterPluginTextPrepareEventArgs may arrive where
 * the base type is expected. Each ToString override starts with its base's text and then appends
 * its own properties as labelled pairs.
 */
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes {
    // ReSharper disable once UnusedMember.Global
    /// <summary>
    /// Base class for plugin meters
    /// </summary>
    [ProtoContract]
    [DataContract]
    [ProtoInclude(100, typeof(MeterPluginTextPrepareEventArgs))]
    public class MeterPluginPrepareEventArgs : MeterPrepareEventArgs {
        /// <summary>
        /// Parameterless constructor, used by serializers and object initializers.
        /// </summary>
        public MeterPluginPrepareEventArgs () { }

        #region Properties
        // ReSharper disable UnusedAutoPropertyAccessor.Global

        public Enums.PluginMeterChannelFormat PluginFormat { get; set; }
        public int MeterDataType { get; set; }
        public int NumEnabledValues { get; set; }
        public string Units { get; set; }
        public double MaxRangeStart { get; set; }
        public double MaxRangeEnd { get; set; }
        public double ClearValue { get; set; }

        // ReSharper restore UnusedAutoPropertyAccessor.Global
        #endregion

        public override string ToString ()
        {
            // Numbers are formatted with the current culture, so decimal separators in this text
            // vary with the locale.
            var sb = new System.Text.StringBuilder ();
            sb.Append (base.ToString ());
            sb.Append (" MeterChannelFormat: ");
            // ToDescription on the channel format enum comes from PRIRORA.Utils and is used
            // instead of the raw enum name.
            sb.Append (PluginFormat.ToDescription ());
            sb.Append (" MeterDataType: " + MeterDataType.ToString ());
            sb.Append (" NumEnabledValues: " + NumEnabledValues.ToString ());
            sb.Append (" Units: " + Units);
            sb.Append (" MaxRangeStart: " + MaxRangeStart.ToString ());
            sb.Append (" MaxRangeEnd: " + MaxRangeEnd.ToString ());
            sb.Append (" ClearValue: " + ClearValue.ToString ());
            return sb.ToString ();
        }
    }

    /// <summary>
    /// Adds the settings for meters shown as text; the shared plugin fields come from the base
    /// class.
    /// </summary>
    public class MeterPluginTextPrepareEventArgs : MeterPluginPrepareEventArgs {
        public MeterPluginTextPrepareEventArgs () { }

        #region Properties
        // ReSharper disable UnusedAutoPropertyAccessor.Global

        public double LowerAlertThreshold { get; set; }
        public bool DisplayPeakValues { get; set; }
        public int NumDecimalPlacesToDisplay { get; set; }

        // ReSharper restore UnusedAutoPropertyAccessor.Global
        #endregion

        public override string ToString ()
        {
            // Starts from the base string, so the output lists every base field first and then
            // these three.
            var sb = new System.Text.StringBuilder ();
            sb.Append (base.ToString ());
            sb.Append (" Lower alert threshold: " + LowerAlertThreshold.ToString ());
            sb.Append (" Display Peak Values: " + DisplayPeakValues.ToString ());
            sb.Append (" Number of decimal places to display: " + NumDecimalPlacesToDisplay.ToString ());
            return sb.ToString ();
        }
    }
}
