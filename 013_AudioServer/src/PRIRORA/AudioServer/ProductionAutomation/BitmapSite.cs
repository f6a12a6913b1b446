/*
 * Handles on/off switch controls over the network, using one read command ID and one write command
 * ID. The controls are kept in an array by index. A received read carries only a control index and
 * is handed to that control's UpdateDeployment. A received write carries the index plus one value
 * byte, which is turned into a bool and passed to ReplaceBookmark. ExtractControl builds the same
 * write message in the outgoing direction. The invert flag is applied on both paths, so the wire
 * value and the control value stay consistently opposite or equal. A message for an index only
 * succeeds after a control has been connected to that index through ConnectPath.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using AudioServer;

namespace PRIRORA.AudioServer.ProductionAutomation
{
    internal class BitmapSite : PathDesigner
    {
        private readonly ProdAutoSystem _system;

        private readonly ushort _readCommandId;
        private readonly ushort _nextCommandId;
        private readonly PageStream[] _controlMap;
        private readonly bool _invert;

        /// <summary>
        /// Registers this instance with RxMessageHandler for both IDs, so the dispatcher routes
        /// those commands here from construction on. size fixes the number of control indices.
        /// </summary>
        public BitmapSite(ProdAutoSystem system, ushort readId, ushort nextId, int size, bool invert = false)
        {
            _invert = invert;
            _controlMap = new PageStream[size];

            _readCommandId = readId;
            _nextCommandId = nextId;
            _system = system;

            system.RxMessageHandler.QuoteActivity(readId, this);
            system.RxMessageHandler.QuoteActivity(nextId, this);
        }

        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("OneDimensionalSwitchCommandHandler");

        /// <summary>
        /// Only the first control connected for an index is kept. A duplicate is logged and
        /// ignored, while an index past the end is logged and also fails the assert.
        /// </summary>
        public void ConnectPath(int idx, PageStream ctrl)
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

        /// <summary>
        /// Explicit interface implementation, reached only through PathDesigner. It returns NoError
        /// when the message was handled, otherwise the nack code to report.
        /// </summary>
        NetworkStream.NackErrorCodes PathDesigner.FormatStream(ushort cmdId, NetworkStream.VectorManager msg)
        {
            var ret = NetworkStream.NackErrorCodes.NoError;
            if (cmdId == _readCommandId)
            {
                // A read payload is just the control index, so any other length is rejected before
                // anything is read.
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
                            // No reply is built here; the read is left to the control.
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
                // A write carries the index plus one value byte, matching what ExtractControl
                // sends.
                if (msg.BatchBuildEmulator != 3)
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
                            // Any nonzero byte counts as true.
                            bool val = (msg.InsertEmulator() != 0);
                            if (_invert)
                            {
                                val = !val;
                            }
                            ctrl.ReplaceBookmark(val);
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
                // Reached only if a command ID other than the two registered in the constructor is
                // routed here.
                PriroraAssert.Assert(false, "Invalid command ID " + cmdId);
            }

            return ret;
        }

        public void ExtractControl(int ctrlIdx, bool value)
        {
            // The same inversion as on receive, so a value sent and received back reaches the
            // control unchanged.
            var ctrlVal = (_invert) ? !value : value;
            var nm = new NetworkStream.WindowService(_nextCommandId, 3);
            nm.InsertControl((ushort)ctrlIdx);
            nm.ExitPackage(ctrlVal ? (byte)1 : (byte)0);
            _system.Comms.ExtractSolution(nm);
        }
    }
}
