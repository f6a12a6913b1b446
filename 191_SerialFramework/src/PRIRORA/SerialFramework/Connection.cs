/*
 * Pairs a device serial string with a CommsDriver and forwards each operation to that driver. Open
 * hands the stored serial to the driver as its device id. Derived classes build instances through
 * the protected constructor and read incoming bytes through ReadWhenReady.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.SerialFramework
{
  public class Connection
  {
    #region Protected ctor
    /// <summary>
    /// Only subclasses can construct this; the assert rejects a null driver, while a null serial is
    /// stored as given.
    /// </summary>
    protected Connection(string serial, CommsDriver commsDriver)
    {
      PriroraAssert.Assert(commsDriver != null);
      this.serial = serial;
      this.commsDriver = commsDriver;
    }
    #endregion // Protected ctor

    #region Public Properties
    /// <summary>
    /// General read-only serial property.
    /// </summary>
    public string Serial => serial;

    /// <summary>
    /// General read-only communications driver property.
    /// </summary>
    public CommsDriver CommsDriver => commsDriver;
    #endregion // Public Properties

    #region Public Methods
    public bool ConnectionOpen()
    {
      return this.CommsDriver.IsRunning;
    }

    public virtual bool Open()
    {
      return this.CommsDriver.Open(Serial);
    }

    public virtual void Close()
    {
      this.CommsDriver.Close();
    }

    public virtual bool Send(TxMessage txMessage)
    {
      return this.CommsDriver.SendMessage(txMessage);
    }

    public bool Flush()
    {
      return this.CommsDriver.Flush();
    }

    /// <summary>
    /// Swaps the argument order to match CommsDriver.ReadData, which fills dataBuffer with
    /// numBytesToRead bytes.
    /// </summary>
    protected bool ReadWhenReady(byte[] dataBuffer, uint numBytesToRead, int timeOutSeconds)
    {
      return this.CommsDriver.ReadData(numBytesToRead, dataBuffer, timeOutSeconds);
    }

    /// <summary>
    /// Prints two lines, each prefixed by preamble; the open state is asked live from the driver.
    /// </summary>
    public virtual void Show(string preamble)
    {
      System.Console.WriteLine("{0}Serial Number: {1}", preamble, Serial);
      System.Console.WriteLine("{0}Connection Open: {1}", preamble, ConnectionOpen());
    }
    #endregion // Public Methods

    #region Private Members
    private readonly string serial;
    private readonly CommsDriver commsDriver;
    #endregion // Private Members
  }
}
