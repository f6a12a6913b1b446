/*
 * Keeps a 16-bit LED word for one numbered tile output and queues it to the tile as a message of
 * type 22. It sends when the value changes or when Resend is called, and both paths build the
 * message under the shared lock.
 */
namespace PRIRORA.DeviceManagement {
    using System;

    using PRIRORA.DeviceManagement.IO;
    using PRIRORA.TempestSerialProtocol;

    public class MonoLedWord : TileOutput {

        private const byte LedWordMessageType = 22;

        public MonoLedWord(PriroraDevice tile, int num) : base(tile, num) {
            led_word = 0;
        }

        public UInt16 Word {
            get { return led_word; }
            set {
                lock (m_lockObject) {
                    // Assigning the same value sends nothing; only Resend sends an unchanged word.
                    if (value != led_word) {
                        led_word = value;
                        SendWord();
                    }
                }
            }
        }

        public override void Resend() {
            lock (m_lockObject) {
                SendWord();
            }
        }

        private void SendWord() {
            TxMessage msg = TxMessage.Allocate(LedWordMessageType);
            msg.AddByte((byte)m_num);
            msg.AddUShort(led_word);
            msg.End();
            m_tile.QueueForSend(GetMessageKey(LedWordMessageType), msg, false);
        }

        #region PRIVATE
        private UInt16 led_word;
        #endregion
    }

}
