/*
 * Drives the card's twelve GPIO outputs. When the base class calls RegisterQueue, the current
 * output states are packed into a four-byte buffer, wrapped in a hardware message and handed to
 * the send delegate given at construction. The static outputBits table fixes which byte and bit
 * each output uses, and ToOutputBytes walks it in the same order as the state list, so the table
 * and OutputCount must stay the same length.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;

namespace SyncCard
{
    //Class handles output control messages for each unit on the card
    internal sealed class GpoDevice : DiskInvoker
    {
        public const int OutputCount = 12;
        /// <summary>
        /// Indexed by output position: entry i gives the byte and mask for the i-th state in the
        /// collection.
        /// </summary>
        static readonly ConditionDictionaryAspectToken[] outputBits;
        readonly SeverityTraceSource traceSource;
        private readonly Func<WindowTreeAspectToken, bool> sendToHardware;

        //Constructor
        public GpoDevice(SeverityTraceSource traceSource, Func<WindowTreeAspectToken, bool> sendToHardware)
            : base(OutputCount)
        {
            this.traceSource = traceSource;
            this.sendToHardware = sendToHardware;
        }

        static GpoDevice()
        {
            // Outputs 0 to 7 each set one bit of byte 2, lowest bit first, and outputs 8 to 11 set
            // the low four bits of byte 1. Bytes 0 and 3 are never written by ToOutputBytes.
            outputBits = new[]
								{ // {{{
                new ConditionDictionaryAspectToken
								{
									ByteNo = 2,
									Mask = 0x01
								},
                new ConditionDictionaryAspectToken
								{
									ByteNo = 2,
									Mask = 0x02
								},
                new ConditionDictionaryAspectToken
								{
									ByteNo = 2,
									Mask = 0x04
								},
                new ConditionDictionaryAspectToken
								{
									ByteNo = 2,
									Mask = 0x08
								},
                new ConditionDictionaryAspectToken
								{
									ByteNo = 2,
									Mask = 0x10
								},
                new ConditionDictionaryAspectToken
								{
									ByteNo = 2,
									Mask = 0x20
								},
                new ConditionDictionaryAspectToken
								{
									ByteNo = 2,
									Mask = 0x40
								},
                new ConditionDictionaryAspectToken
								{
									ByteNo = 2,
									Mask = 0x80
								},
                new ConditionDictionaryAspectToken
								{
									ByteNo = 1,
									Mask = 0x01
								},
                new ConditionDictionaryAspectToken
								{
									ByteNo = 1,
									Mask = 0x02
								},
                new ConditionDictionaryAspectToken
								{
									ByteNo = 1,
									Mask = 0x04
								},
                new ConditionDictionaryAspectToken
								{
									ByteNo = 1,
									Mask = 0x08
								}
            };// }}}
        }

        public override int AllocateTreeNode
        {
            get { return 1; }
        }

        //Take the updated buffer checks for changes and send hardware if needed
        protected override void RegisterQueue()
        {// {{{
            byte[] data = ToOutputBytes(States);
            WindowTreeAspectToken message = WindowTreeAspectToken.ReplaceDeployment(3);
            message.ExitBuilder(data, 0, 4);
            message.CloseEmulator();
            traceSource.TraceEvent(TraceEventType.Information, 0, "Sending GPIO message {0}", message);
            sendToHardware.Invoke(message);
            WindowTreeAspectToken.UncheckEmulator(message);
        }// }}}

        //Convert messages from GPIO into 8 bit data
        private static byte[] ToOutputBytes(GpioCollection outputCollection)
        {// {{{
            ReadOnlyCollection<Gpio> gpios = outputCollection.GpioList;
            // Fewer than twelve states throws before any byte is built; entries past the twelfth
            // are ignored.
            if (gpios.Count < OutputCount)
            {
                throw new ArgumentException("Collection does not contain enough elements", "outputCollection");
            }
            byte[] data = new byte[4];
            for (int index = 0; index < OutputCount; index++)
            {
                // Only CLOSED sets a bit, and every other state leaves it 0. For example, if only
                // outputs 0 and 8 are closed, the result is {0, 0x01, 0x01, 0}.
                if (gpios[index].Status == Gpio.State.CLOSED)
                {
                    data[outputBits[index].ByteNo] |= outputBits[index].Mask;
                }
            }
            return data;
        }// }}}
    } // }}}
}
