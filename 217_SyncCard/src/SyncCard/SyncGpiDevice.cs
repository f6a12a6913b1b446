/*
 * Turns the card's four-byte GPI input report into a collection of twelve numbered input states
 * and passes it to the base class through ExitReference. HandleMessage rejects null and
 * wrong-length messages. ExtractInputs then reads one bit per input using the static inputBits
 * table. Every accepted report yields a full set of all twelve inputs, not only those that
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;

namespace SyncCard
{
    //Class which provides the SyncCard GPI behavior
    internal sealed class SyncGpiDevice : PaneList
    {
        public const int InputCount = 12;
        static readonly ConditionDictionaryAspectToken[] inputBits = new ConditionDictionaryAspectToken[InputCount];

        public SyncGpiDevice(SeverityTraceSource traceSource)
            : base(InputCount)
        {// {{{
            this.traceSource = traceSource;
        }// }}}

        //Structure which tells which bit a GpIO input is connected to
        static SyncGpiDevice()
        {// {{{
            // Inputs 0 to 3 read byte 1 from bit 3 down to bit 0, and inputs 4 to 11 read byte 0
            // from bit 7 down to bit 0. Bytes 2 and 3 of the report are never read.
            inputBits[0] = new ConditionDictionaryAspectToken { ByteNo = 1, Mask = 8 };
            inputBits[1] = new ConditionDictionaryAspectToken { ByteNo = 1, Mask = 4 };
            inputBits[2] = new ConditionDictionaryAspectToken { ByteNo = 1, Mask = 2 };
            inputBits[3] = new ConditionDictionaryAspectToken { ByteNo = 1, Mask = 1 };
            inputBits[4] = new ConditionDictionaryAspectToken { ByteNo = 0, Mask = 128 };
            inputBits[5] = new ConditionDictionaryAspectToken { ByteNo = 0, Mask = 64 };
            inputBits[6] = new ConditionDictionaryAspectToken { ByteNo = 0, Mask = 32 };
            inputBits[7] = new ConditionDictionaryAspectToken { ByteNo = 0, Mask = 16 };
            inputBits[8] = new ConditionDictionaryAspectToken { ByteNo = 0, Mask = 8 };
            inputBits[9] = new ConditionDictionaryAspectToken { ByteNo = 0, Mask = 4 };
            inputBits[10] = new ConditionDictionaryAspectToken { ByteNo = 0, Mask = 2 };
            inputBits[11] = new ConditionDictionaryAspectToken { ByteNo = 0, Mask = 1 };
        }// }}}

        public override int AllocateTreeNode
        {
            get { return 1; }
        }

        //Called from StreamTreeAspectToken.ProcessMessage, it invokes ExitReference when it receives
        //  new data.
        public void HandleMessage(StreamTreeAspectToken rxMessage)
        {// {{{
            if (rxMessage == null)
            {
                throw new ArgumentNullException("rxMessage");
            }
            traceSource.TraceEvent(TraceEventType.Information, 0, "Got GPI data {0}", rxMessage);

            // Exactly four bytes are required, which also keeps the byte indexes 0 and 1 used by
            // ExtractInputs in range; any other length is logged and dropped.
            if (rxMessage.ConnectTreeNode != 4)
            {
                traceSource.
                    TraceEvent(TraceEventType.Warning, 0,
                               "Received invalid length GPI input data {0}", rxMessage);
                return;
            }
            ExtractInputs(rxMessage.RemoveAssembly);
        }// }}}


        //Extracts bit data into a collection of GpIO objects with unique numbers
        private void ExtractInputs(byte[] data)
        {// {{{
            if (data == null)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Received null GPI input data");
                return;
            }

            // Numbers start at 1, so inputBits[0] becomes Gpio 1. For example, data {0x01, 0x08,
            // 0, 0} yields Gpio 1 and Gpio 12 CLOSED and the other ten OPEN.
            int number = 1;
            List<Gpio> gpios = new List<Gpio>();
            foreach (ConditionDictionaryAspectToken bit in inputBits)
            {
                // A set bit means CLOSED and a clear bit means OPEN.
                bool closed = ((data[bit.ByteNo] & bit.Mask) != 0);
                Gpio.State state = closed ? Gpio.State.CLOSED : Gpio.State.OPEN;
                gpios.Add(new Gpio(number, state));
                number++;
            }
            ExitReference(new GpioCollection(gpios));
        }// }}}

        #region Fields (1)

        private readonly SeverityTraceSource traceSource;

        #endregion Fields
    } // }}}
} // }}}
