namespace PRIRORA.MeterSlotsLib
{
    /// <summary>
    /// interface class for OO integration
    /// </summary>
    public interface EmulatorScopeServerLayout
    {
        #region properties

        /// <summary>bar information of the meter</summary>
        PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo MeterInfo { get; set; }

        bool ShowXmlFile { get; }

        double EditDrive { get; }
        double AttachContext { get; }
        double CloseFunction { get; }
        #endregion properties

        #region methods

        void ExitPlugin();

        void BatchBuildIcon();
        #endregion methods
    }
}
