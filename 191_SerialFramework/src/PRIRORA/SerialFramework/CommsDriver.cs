/*
 * Abstract contract for a serial device driver: open a device by id, send a TxMessage, flush,
 * close, report whether it is running, and read raw bytes into a caller buffer.
 */
namespace PRIRORA.SerialFramework
{
  /// <summary>
  /// Serial device driver definition.
  /// </summary>
  public abstract class CommsDriver
  {
    #region Public Methods
    public abstract bool IsRunning { get; }

    public abstract bool Open(string deviceId);

    public abstract bool Close();

    public abstract bool Flush();

    public abstract bool SendMessage(TxMessage txMessage);
    #endregion // Public Methods

    #region Internal Methods
    /// <summary>
    /// Reachable only from derived classes and this assembly, so Connection.ReadWhenReady is the
    /// path other code uses to read.
    /// </summary>
    protected internal abstract bool ReadData(uint numBytesToRead, byte[] dataBuffer, int timeOutSeconds = 0);
    #endregion // Internal Methods
  }
}
