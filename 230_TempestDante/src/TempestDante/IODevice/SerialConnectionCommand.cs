namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Base class for all diagnostic views
    /// </summary>
    internal abstract class SerialConnectionCommand
    {
        /// <summary>
        /// This is the serial-capable driver that every derived command acts on.
        /// </summary>
        protected readonly AssistantStackEditorSerializer deviceDriver;

        protected SerialConnectionCommand(AssistantStackEditorSerializer deviceDriver)
        {
            this.deviceDriver = deviceDriver;
        }
    }
}
