namespace PRIRORA.TempestDante.IODevice.Control
{
    /// <summary>
    /// Indicates that a class has the ability to support a <see cref="AbstractRenraTroParameter.ConMonValueManager"/>.
    /// </summary>
    public interface ISupportsConMonValueManager
    {
        /// <summary>
        /// Settable so the value manager can be attached after the parameter has been built.
        /// </summary>
        IConMonValueManager ConMonValueManager { get; set; }
    }
}
