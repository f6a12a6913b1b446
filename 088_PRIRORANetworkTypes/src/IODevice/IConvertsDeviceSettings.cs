namespace PRIRORA.NetworkTypes.IODevice
{
    /// <summary>
    /// Specifies behaviour that allows converting device settings messages into
    /// the settings messages for the type of device managed by an implementer of
    /// this interface.
    /// </summary>
    public interface IConvertsDeviceSettings
    {
        /// <summary>
        /// The classification of the type of device from which this converter
        /// can convert device settings.
        /// </summary>
        Classification SourceClassification { get; }

        /// <summary>
        /// Converts the given message into the type of ifc message used to
        /// inform the ifc of device settings for this converter.
        /// </summary>
        /// <param name="sourceDeviceSettings">The message to convert.</param>
        /// <returns>The converted message.</returns>
        DeviceSettings ConvertDeviceSettings(DeviceSettings sourceDeviceSettings);

        /// <summary>
        /// Applies the given device settings message, interpreted as according to the given regularity.
        /// </summary>
        /// <param name="sourceDeviceSettings"></param>
        /// <param name="regularity"></param>
        /// <param name="regular"></param>
        /// <param name="index"></param>
        void ApplyDeviceSettings(DeviceSettings sourceDeviceSettings, AssignerRegularity regularity, int regular, int index);
    }
}
