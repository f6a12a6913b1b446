namespace PRIRORA.ZenleLin
{
    /// <summary>
    /// C# references to constants defined in the \Application Software\ZenleLin-SRC\Definition.xml file.
    /// </summary>
    public static class HcSrcConstants
    {
        /// <summary>
        /// These are the constants for the SRC variant, kept apart from the plain ZenleLin
        /// constants.
        /// </summary>
        public const string Title = "ZenleLin SRC";
        public const string UserFriendlyTitle = "System T ZenleLin SRC";
        public const string DefaultName = "PRIRORA-SysT-ZenleLin-SRC";

        /// <summary>
        /// 256 is the number of TransmitFlow audio levels.
        /// </summary>
        public const int AudioChannelCount = 256;
    }
}
