/*
 * Stores the target position for one fader output and sends it to the tile as message 30 each time
 * it is set; Resend sends the stored value again after a tile restart.
 */
using PRIRORA.TempestSerialProtocol;

namespace PRIRORA.USBTiles
{
    public class FaderPositionOutput : TileOutput
    {
        #region Private Constants and Fields
        private const byte FaderPositionMessageNum = 30;

        private int position;
        #endregion

        #region Constructors
        public FaderPositionOutput(Tile tile, int num)
            : base(tile, num)
        {
            this.position = 0;
        }
        #endregion

        #region Public Properties
        public int Position
        {
            get
            {
                return this.position;
            }
            // Setting always queues a message, even when the value has not changed, which is what
            // lets Resend push the stored value again.
            set
            {
                lock ( this.m_lockObject )
                {
                    this.position = value;

                    var txMsg = TxMessage.Allocate( FaderPositionMessageNum );
                    txMsg.AddByte( (byte)this.m_num );
                    // The position goes out as an unsigned 16-bit value, so an int outside 0 to
                    // 65535 keeps only its low 16 bits.
                    txMsg.AddUShort( (ushort)this.position );
                    txMsg.End();

                    var msgKey = string.Format( GetMessageKey( FaderPositionMessageNum ), this.m_outputId );

                    this.m_tile.QueueForSend( msgKey, txMsg, false );
                }
            }
        }
        #endregion

        #region Public Methods
        public override void Resend()
        {
            lock ( this.m_lockObject )
            {
                this.Position = this.position;
            }
        }
        #endregion
    }
}
