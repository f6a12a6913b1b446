/*
 * Drives an RgbLed on a tile by sending one message per change. Each override allocates a
 * TxMessage under an ID from DiskTreeDatabaseEditor, writes m_num as one byte and then the value,
 * ends the message, and queues it on m_tile. The key it is queued under is built from the same ID.
 */
using System;
using PRIRORA.Severity;
using PRIRORA.FtdiComms;
using PRIRORA.USBTiles;
using PRIRORA.TempestSerialProtocol;

namespace USBTiles.Live
    {
    class ToolbarSiteDatabaseEditor : RgbLed
        {
        public ToolbarSiteDatabaseEditor
          ( PRIRORA.USBTiles.Tile outputID
          , Int32 firstLog
          )
          : base
          ( outputID
          , firstLog
          )
            {
            }           

        protected override void SendLedValue()
            {
            TxMessage txn = TxMessage.Allocate(DiskTreeDatabaseEditor.idAvailable);

            // The cast keeps only the low byte of m_num, so 257 would go out as 1.
            txn.AddByte((byte)m_num);
            txn.AddByte(this.LedValue);

            txn.End();

            // The key comes from the message's own ID, so each kind of update is queued under its
            // own key.
            m_tile.QueueForSend(base.GetMessageKey(DiskTreeDatabaseEditor.idAvailable), txn, false);
            }

        protected override void SendAltColour()
            {
            TxMessage txn = TxMessage.Allocate(DiskTreeDatabaseEditor.variableHandle);
            
            txn.AddByte((byte)m_num);
            txn.AddUShort(this.AltColour.GetBitValue());

            txn.End();

            m_tile.QueueForSend(base.GetMessageKey(DiskTreeDatabaseEditor.variableHandle), txn, false);
            }

        protected override void SendMainColour()
            {
            TxMessage txn = TxMessage.Allocate(DiskTreeDatabaseEditor.namesInstance);
            
            txn.AddByte((byte)m_num);
            txn.AddUShort(this.MainColour.GetBitValue());
    
            txn.End();

            m_tile.QueueForSend(base.GetMessageKey(DiskTreeDatabaseEditor.namesInstance), txn, false);
            }

        /// <summary>
        /// The payload matches SendMainColour, the current MainColour as a 16-bit value, but it
        /// goes out under colorLength (41) instead of namesInstance (24).
        /// </summary>
        protected override void SendMainColourTransition()
            {
            TxMessage txn = TxMessage.Allocate(DiskTreeDatabaseEditor.colorLength);
            
            txn.AddByte((byte)m_num);
            txn.AddUShort(this.MainColour.GetBitValue());

            txn.End();

            m_tile.QueueForSend(base.GetMessageKey(DiskTreeDatabaseEditor.colorLength), txn, false);
            }
        }
    }
