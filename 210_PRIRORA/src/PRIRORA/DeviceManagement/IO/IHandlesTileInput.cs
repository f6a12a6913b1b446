namespace PRIRORA.DeviceManagement.IO
{
    /// <summary>
    /// Defines an IO handler for TIle input events, as there are many bits to be fed 
    /// into handlers, no event arguments are passed, simply the offset of the bit that
    /// needs to be handles
    /// </summary>
    public interface IHandlesTileInput
    {
        /// <summary>
        /// Received when an input has been processed and decoded
        /// </summary>
        void HandleEvent(int i);
    }

    /// <summary>
    /// Defines an io object that can report events to interested parties - always tile input
    /// to device management services
    /// </summary>
    public interface IReportsTileInput
    {
        /// <summary>
        /// Registers the one handler that receives decoded tile input bit offsets.
        /// </summary>
        void SetTileInputHandler(IHandlesTileInput handler);
    }
}
