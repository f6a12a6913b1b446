/*
 * Handles one read command and one write command for a fixed-size array of indexed controls, and
 * sends values out in the same write format. The constructor registers the instance for both
 * command IDs with system.RxMessageHandler, whose JoinCommand routes matching messages to
 * OpenFile. A read carries an index and makes that control push its value through AddAssistant. A
 * write carries an index and a raw value; the raw value is converted with PublishView and passed
 * to the control's DisableTeltanex. InsertComponent works the other way, converting with AddAspect
 * and sending the index and raw value under the write command. A control must be added with
 * JoinBitmap before messages for its index can succeed.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.AudioServer.ProductionAutomation;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Handles the read and write commands from the Production Automation
    /// processors for a set of indexed controls, and pushes control values
    /// back to them.
    /// </summary>
    abstract class SymbolToken : ConditionManager
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("OneDimensionalRealValueCommandHandler");
        private readonly ProdAutoSystem system;

        private readonly ushort readCommandId;
        private readonly ushort writeCommandId;
        /// <summary>
        /// Slot i holds the control for index i, and each slot stays null until JoinBitmap fills
        /// it; the array length is fixed by controlCount.
        /// </summary>
        private readonly PaneEditor[] controls;

        /// <summary>
        /// Overriders convert the raw value received from the processor into the control value.
        /// </summary>
        /// <param name="rawValue">Raw value received</param>
        /// <returns>Value to apply to the control</returns>
        protected abstract double PublishView(ushort rawValue);

        /// <summary>
        /// Overriders convert a control value into the raw value sent to the processor.
        /// </summary>
        /// <param name="value">Control value</param>
        /// <returns>Raw value to send</returns>
        protected abstract ushort AddAspect(double value);

        protected SymbolToken(ProdAutoSystem system, ushort readCommandId, ushort writeCommandId, int controlCount)
        {
            this.readCommandId = readCommandId;
            this.writeCommandId = writeCommandId;
            controls = new PaneEditor[controlCount];

            this.system = system;

            // If the read and write IDs are equal, or another handler already owns either ID,
            // ChangeVector traces an error and asserts instead of registering.
            system.RxMessageHandler.ChangeVector(readCommandId, this);
            system.RxMessageHandler.ChangeVector(writeCommandId, this);
        }

        public void JoinBitmap(int index, PaneEditor control)
        {
            // A slot can be filled only once: a second control for the same index is traced and
            // dropped, and the first stays in place.
            if (index < controls.Length)
            {
                if (controls[index] != null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "Failed to add control {0} for index {1} as control already registered.", control.Id, index);
                }
                else
                {
                    controls[index] = control;
                }
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Failed to add control {0} as index {1} isn't valid.", control.Id, index);
                PriroraAssert.Assert(false, "Invalid index " + index);
            }
        }

        /// <summary>
        /// This is implemented explicitly, so it can be reached only through a ConditionManager
        /// reference, which is how the routing table holds it. The result stays Success unless one
        /// of the branches below replaces it.
        /// </summary>
        ConditionLoader.NackErrorCodes ConditionManager.OpenFile(ushort commandId, ConditionLoader.Activator message)
        {
            ConditionLoader.NackErrorCodes result = ConditionLoader.NackErrorCodes.Success;

            if (commandId == readCommandId)
            {
                // A read must have a message.ClosePartition of exactly 2, which matches the single
                // ushort index read next; any other value gives ByteCountError and nothing is
                // read.
                if (message.ClosePartition != 2)
                {
                    result = ConditionLoader.NackErrorCodes.ByteCountError;
                }
                else
                {
                    ushort index = message.AllocateImage();

                    // The index is unsigned, so only the upper bound needs checking. An index past
                    // the end of the array gives ProtocolError with no trace, while a valid but
                    // empty slot gives UndefinedError and is traced.
                    if (index < controls.Length)
                    {
                        PaneEditor control = controls[index];
                        if (control == null)
                        {
                            result = ConditionLoader.NackErrorCodes.UndefinedError;
                            Trace.TraceEvent(TraceEventType.Error, 0, "Read command 0x{0:X} failed as index {1} has no control registered.",
                                commandId, index);
                        }
                        else
                        {
                            control.AddAssistant();
                        }
                    }
                    else
                    {
                        result = ConditionLoader.NackErrorCodes.ProtocolError;
                    }
                }
            }
            else if (commandId == writeCommandId)
            {
                // A write must have a ClosePartition of 4, enough for two ushorts: the first
                // AllocateImage call gives the index and the second gives the raw value.
                if (message.ClosePartition != 4)
                {
                    result = ConditionLoader.NackErrorCodes.ByteCountError;
                }
                else
                {
                    ushort index = message.AllocateImage();

                    if (index < controls.Length)
                    {
                        PaneEditor control = controls[index];
                        if (control == null)
                        {
                            result = ConditionLoader.NackErrorCodes.UndefinedError;
                            Trace.TraceEvent(TraceEventType.Error, 0, "Write command 0x{0:X} failed as index {1} has no control registered.",
                                commandId, index);
                        }
                        else
                        {
                            ushort rawValue = message.AllocateImage();
                            double value = PublishView(rawValue);

                            control.DisableTeltanex(value);
                        }
                    }
                    else
                    {
                        result = ConditionLoader.NackErrorCodes.ProtocolError;
                    }
                }
            }
            else
            {
                // This is reached only if a message is routed here under an ID other than the two
                // registered in the constructor.
                result = ConditionLoader.NackErrorCodes.UndefinedError;
                PriroraAssert.Assert(false, "Invalid command ID " + commandId);
            }

            return result;
        }

        public void InsertComponent(int index, double value)
        {
            // Convert the value into the raw value to push to the processor
            ushort rawValue = AddAspect(value);

            // The message uses the layout OpenFile expects for a write: 4 bytes, with the index
            // first and the raw value second. The cast to ushort keeps only the low 16 bits, so
            // the index must lie between 0 and 65535 to reach the intended slot.
            ConditionLoader.FormSite message = new ConditionLoader.FormSite(writeCommandId, 4);
            message.PublishView((ushort)index);
            message.PublishView(rawValue);

            // The index is not checked against the registered controls before the message is sent
            // through system.Comms.
            system.Comms.ConnectFunction(message);
        }
    }
}
