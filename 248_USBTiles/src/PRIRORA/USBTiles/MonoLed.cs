/*
 * Drives one on/off LED of a tile: MonoLedAssignerControl turns assigner LED statuses into a
 * boolean, and MonoLed sends that state to the device as a message holding the LED number and the
 * flag.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement;
using PRIRORA.DeviceManagement.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestSerialProtocol;

namespace PRIRORA.USBTiles
{
    public class MonoLedAssignerControl : AssignerControl
    {
        private readonly MonoLed m_monoLed;

        public MonoLedAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
            MonoLed monoLed) : base(name, regularity, regular, index)
        {
            m_monoLed = monoLed;
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void Display(ValueEventArgs e)
        {
            var ledValueArgs = (LedValueEventArgs)e;
            if (ledValueArgs == null)
            {
                return;
            }

            // Only LedStatus.On lights the LED; every other status switches it off.
            if (ledValueArgs.LedStatus == LedStatus.On)
            {
                m_monoLed.State = true;
            }
            else
            {
                m_monoLed.State = false;
            }
        }
    }

    public class MonoLed : TileOutput
    {
        private bool m_state;

        public MonoLed(PriroraDevice tile, int num) : base(tile, num)
        {
            m_state = false;
        }

        public bool State
        {
            get => m_state;
            // Every assignment queues a message, even when the state is unchanged, and the lock
            // keeps the stored state and the queued message in step across threads.
            set
            {
                lock (m_lockObject)
                {
                    m_state = value;
                    var txMessage = TxMessage.Allocate(MessageIdentifiers.MonoLed);
                    txMessage.AddUShort((ushort)m_num);
                    txMessage.AddBool(m_state);
                    txMessage.End();
                    m_tile.QueueForSend(GetMessageKey(MessageIdentifiers.MonoLed), txMessage, false);
                }
            }
        }

        /// <summary>
        /// Reassigning the stored state reuses the setter to queue the current state again;
        /// re-entering the lock there is allowed because C# locks are reentrant on the same thread.
        /// </summary>
        public override void Resend()
        {
            lock (m_lockObject)
            {
                State = m_state;
            }
        }
    }
}
