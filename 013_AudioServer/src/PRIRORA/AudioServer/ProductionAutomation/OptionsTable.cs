/*
 * Base for network handlers whose controls hold a real-valued setting carried on the wire as a
 * ushort. It owns the control array, the registration of both command IDs with RxMessageHandler,
 * and the parsing of received read and write messages. Subclasses only supply the two conversions.
 * A received write reads the index and raw value, converts the value with InsertControl and passes
 * it to ReplaceTeltanex. ExtractControl goes the other way: it converts through ExitPackage and
 * sends the index and raw value under the write ID.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using AudioServer;

namespace PRIRORA.AudioServer.ProductionAutomation
{
    internal abstract class OptionsTable : PathDesigner
    {
        private readonly ProdAutoSystem _system;

        private readonly ushort _readCommandId;
        private readonly ushort _nextCommandId;
        private readonly FormContext[] _controlMap;

        /// <summary>
        /// Both IDs are registered here, so a subclass instance starts receiving messages as soon
        /// as this constructor has run.
        /// </summary>
        protected OptionsTable(ProdAutoSystem system, ushort readId, ushort nextId, int size)
        {
            _controlMap = new FormContext[size];

            _readCommandId = readId;
            _nextCommandId = nextId;
            _system = system;

            system.RxMessageHandler.QuoteActivity(readId, this);
            system.RxMessageHandler.QuoteActivity(nextId, this);
        }

        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("OneDimensionalRealValueCommandHandler");

        /// <summary>
        /// InsertControl turns a raw value from a received write into the control's real value.
        /// ExitPackage turns a real value into the raw value sent out.
        /// </summary>
        protected abstract double InsertControl(ushort inVal);
        protected abstract ushort ExitPackage(double inVal);

        /// <summary>
        /// Only the first control per index is kept. A duplicate is logged and ignored; an
        /// out-of-range index is logged and fails the assert.
        /// </summary>
        public void ConnectPath(int idx, FormContext ctrl)
        {
            if (idx < _controlMap.Length)
            {
                if (_controlMap[idx] != null)
                {
                    Logger.TraceEvent(TraceEventType.Error, 0,
                        "Failed to add control {0} for index {1} as control already registered.", ctrl.Id, idx);
                }
                else
                {
                    _controlMap[idx] = ctrl;
                }
            }
            else
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "Failed to add control {0} as index {1} isn't valid.", ctrl.Id, idx);
                PriroraAssert.Assert(false, "Invalid index " + idx);
            }
        }

        NetworkStream.NackErrorCodes PathDesigner.FormatStream(ushort cmdId, NetworkStream.VectorManager msg)
        {
            var ret = NetworkStream.NackErrorCodes.NoError;
            if (cmdId == _readCommandId)
            {
                // A read payload holds only the control index.
                if (msg.BatchBuildEmulator != 2)
                {
                    ret = NetworkStream.NackErrorCodes.ByteCountError;
                }
                else
                {
                    var reqCtrlIdx = msg.CopyCondition();
                    if (reqCtrlIdx < _controlMap.Length)
                    {
                        var ctrl = _controlMap[reqCtrlIdx];
                        if (ctrl == null)
                        {
                            ret = NetworkStream.NackErrorCodes.UndefinedError;
                            Logger.TraceEvent(TraceEventType.Error, 0, "Read command 0x{0:X} failed as index {1} has no control registered.", cmdId, reqCtrlIdx);
                        }
                        else
                        {
                            // The read is handed to the control; no reply is built here.
                            ctrl.UpdateDeployment();
                        }
                    }
                    else
                    {
                        ret = NetworkStream.NackErrorCodes.ProtocolError;
                    }
                }
            }
            else if (cmdId == _nextCommandId)
            {
                // A write payload is the index followed by the raw value, read in turn by two
                // CopyCondition calls. This matches the four-byte message built by ExtractControl.
                if (msg.BatchBuildEmulator != 4)
                {
                    ret = NetworkStream.NackErrorCodes.ByteCountError;
                }
                else
                {
                    var ctrlIdx = msg.CopyCondition();
                    if (ctrlIdx < _controlMap.Length)
                    {
                        var ctrl = _controlMap[ctrlIdx];
                        if (ctrl == null)
                        {
                            ret = NetworkStream.NackErrorCodes.UndefinedError;
                            Logger.TraceEvent(TraceEventType.Error, 0, "Write command 0x{0:X} failed as index {1} has no control registered.", cmdId, ctrlIdx);
                        }
                        else
                        {
                            var rawVal = msg.CopyCondition();
                            // The subclass conversion runs before the control sees the value, so
                            // controls only ever receive real values.
                            var newVal = InsertControl(rawVal);
                            ctrl.ReplaceTeltanex(newVal);
                        }
                    }
                    else
                    {
                        ret = NetworkStream.NackErrorCodes.ProtocolError;
                    }
                }
            }
            else
            {
                ret = NetworkStream.NackErrorCodes.UndefinedError;
                // Reached only for an ID other than the two registered in the constructor.
                PriroraAssert.Assert(false, "Invalid command ID " + cmdId);
            }

            return ret;
        }

        public void ExtractControl(int ctrlIdx, double value)
        {
            // Converts first so the message carries the subclass's raw encoding; for
            // ActivityService, 0 dB is sent as 760.
            var ctrlVal = ExitPackage(value);
            var nm = new NetworkStream.WindowService(_nextCommandId, 4);
            nm.InsertControl((ushort)ctrlIdx);
            // This InsertControl belongs to the outgoing message and writes the ushort; it is not
            // this class's conversion method.
            nm.InsertControl(ctrlVal);
            _system.Comms.ExtractSolution(nm);
        }
    }
}
