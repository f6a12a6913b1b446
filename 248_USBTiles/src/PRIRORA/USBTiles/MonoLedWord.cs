/*
 * Drives a 16-bit word of LEDs on a tile: the assigner control turns integer values into the word,
 * and MonoLedWord sends it as a message of the byte-sized output number followed by the word.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement;
using PRIRORA.DeviceManagement.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestSerialProtocol;

namespace PRIRORA.USBTiles
{
    public class MonoLedWordAssignerControl : AssignerControl
    {
        private readonly MonoLedWord m_monoLedWord;

        public MonoLedWordAssignerControl(string name, AssignerRegularity regularity, int regular, int index, MonoLedWord monoLedWord) : base(name, regularity, regular, index)
        {
            m_monoLedWord = monoLedWord;
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void Display(ValueEventArgs e)
        {
            var ledValueArgs = e as IntValueEventArgs;
            if (ledValueArgs == null)
            {
                return;
            }

            // The cast keeps only the low 16 bits in the default unchecked context, so 65539
            // becomes 3.
            var processed = (ushort) ledValueArgs.IntValue;
            
            m_monoLedWord.Word = processed;
        }
    }

    public class MonoLedWord : TileOutput
    {
        private ushort m_word;

        public MonoLedWord(PriroraDevice tile, int num) : base(tile, num)
        {
            m_word = 0;
        }

        public ushort Word
        {
            get => m_word;
            set
            {
                lock (m_lockObject)
                {
                    // Only a changed value is sent; since the field starts at 0, assigning 0 first
                    // sends nothing.
                    if (value != m_word)
                    {
                        m_word = value;
                        SendWord();
                    }
                }
            }
        }
        
        /// <summary>
        /// Sends the current word regardless of change, so a value the setter's equality check
        /// would skip can still be delivered again.
        /// </summary>
        public override void Resend()
        {
            lock (m_lockObject)
            {
                SendWord();
            }
        }
        
        private void SendWord()
        {
            var txMessage = TxMessage.Allocate(MessageIdentifiers.MonoLedWord);
            txMessage.AddByte((byte) m_num);
            txMessage.AddUShort(m_word);
            txMessage.End();
            m_tile.QueueForSend(GetMessageKey(MessageIdentifiers.MonoLedWord), txMessage, false);
        }
    }
}
