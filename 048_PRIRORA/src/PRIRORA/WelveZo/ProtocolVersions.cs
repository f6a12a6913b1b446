namespace PRIRORA.WelveZo
{
    /// <summary>
    /// The protocol versions, oldest first. The initial version has major 0: it carries no device
    /// contract version and keeps the legacy parameter versioning.
    /// </summary>
    public static class ProtocolVersions
    {
        public static readonly Version InitialVersion = new Version(0, 0);

        public static readonly Version VersionOne = new Version(1, 0);

        public static readonly Version VersionOneDotOne = new Version(1, 1);

        public static readonly Version VersionOneDotTwo = new Version(1, 2);

        public static readonly Version VersionOneDotThree = new Version(1, 3);

        public static readonly Version VersionOneDotFour = new Version(1, 4);
    }
}
