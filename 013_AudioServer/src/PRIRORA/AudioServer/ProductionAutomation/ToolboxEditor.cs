/*
 * Handles path-name controls. A received read command carries a control index and is handed to
 * that control's UpdateDeployment. Names are sent outward by ExtractControl, which writes the
 * index and the name text under the write command ID. Controls are stored in an array filled
 * through ConnectPath, and a read for an index succeeds only once a control has been connected
 * there.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using AudioServer;

namespace PRIRORA.AudioServer.ProductionAutomation
{
    internal class ToolboxEditor : PathDesigner
    {
        private readonly ProdAutoSystem _system;

        private readonly ushort _readCommandId;
        private readonly ushort _nextCommandId;
        private readonly TextFile[] _controlMap;

        /// <summary>
        /// Only the read ID is registered, so received writes are never routed here; names travel
        /// outward only.
        /// </summary>
        public ToolboxEditor(ProdAutoSystem system, ushort readId, ushort nextId, int size)
        {
            _controlMap = new TextFile[size];

            _readCommandId = readId;
            _nextCommandId = nextId;
            _system = system;

            system.RxMessageHandler.QuoteActivity(readId, this);
        }

        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("OneDimensionalNameCommandHandler");

        /// <summary>
        /// The first control per index is kept; a duplicate is only logged, while an index past the
        /// end is logged and also fails the assert.
        /// </summary>
        public void ConnectPath(int idx, TextFile ctrl)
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
                // A read payload is just the two-byte index.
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
                            // The read is passed to the control; this handler builds no reply
                            // itself.
                            ctrl.UpdateDeployment();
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
                // Every other ID ends here, including _nextCommandId, because this handler answers
                // reads only.
                ret = NetworkStream.NackErrorCodes.UndefinedError;
                PriroraAssert.Assert(false, "Invalid command ID " + cmdId);
            }

            return ret;
        }

        public void ExtractControl(int ctrlIdx, string name)
        {
            // The length is two for the index plus name.Length for the text written below. A null
            // name throws NullReferenceException here, before anything is sent.
            var nm = new NetworkStream.WindowService(_nextCommandId, 2 + name.Length);
            nm.InsertControl((ushort)ctrlIdx);
            nm.ExtractControl(name);
            _system.Comms.ExtractSolution(nm);
        }
    }
}
