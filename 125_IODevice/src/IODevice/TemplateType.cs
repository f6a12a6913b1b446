namespace PRIRORA.IODevice
{
    /// <summary>
    /// Defines the coupling scheme of the device.
    /// </summary>
    public enum TemplateType
    {
        /// <summary>
        /// Indicates that the device implements IIcon interface
        /// designating it as a default coupling scheme.
        /// </summary>
        childHandler,

        /// <summary>
        /// Indicates that the device implements ILockIconService interface
        /// designating it as a native coupling scheme.
        /// </summary>
        sessionPosition
    }
}
