namespace PRIRORA.ZenleLin
{
    /// <summary>
    /// C# references to constants defined in the \Application Software\ZenleLin\Definition.xml file.
    /// </summary>
    public static class HcConstants
    {
        /// <summary>
        /// The title, friendly title and default name match the constants defined for this variant.
        /// </summary>
        public const string Title = "ZenleLin";
        public const string UserFriendlyTitle = "System T ZenleLin";
        public const string DefaultName = "PRIRORA-SysT-ZenleLin";

        /// <summary>
        /// 512 is the number of TransmitFlow audio levels.
        /// </summary>
        public const int AudioChannelCount = 512;
    }
}
