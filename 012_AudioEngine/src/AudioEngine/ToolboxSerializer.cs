/*
 * Receives IO memory push messages and hands them to the matching ToolboxSettings controller. The
 * constructor subscribes PublishGroup to message 77, but only when Options.Options.UsesLiveDsp is
 * set. The handler reads memoryNum, daisyChainIndex, address and length as four ints in that
 * order, then length UInt32 values. It drops any message not from the active connection.
 */
using System;
using PRIRORA.Severity;
using PRIRORA.AudioEngineLib;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice.Memory;

namespace AudioEngine
{
    /// <summary>
    /// Handles incoming messages specific to the IOMemory setup.
    /// </summary>
    internal class ToolboxSerializer
    {
        private readonly ToolboxSettings[] _ioMemoryController;
        private readonly DspConnections _connections;
        /// <summary>
        /// The buffer is shared across messages and is overwritten each time. The address check
        /// caps length at 1024, so 2048 entries always fit.
        /// </summary>
        private readonly uint[] _addressData;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connections">The active <see cref="DspConnections"/> object.</param>
        /// <param name="ioMemoryController"> Array of <see cref="ToolboxSettings"/> objects.</param>
        public ToolboxSerializer(DspConnections connections, ToolboxSettings[] ioMemoryController)
        {
            _connections = connections;
            _ioMemoryController = ioMemoryController;
            _addressData = new uint[2048];
            if (Options.Options.UsesLiveDsp)
                _connections.CloneAssembly(77, PublishGroup);
        }

        private void PublishGroup(TemplateEditor rxMessage)
        {
            if (_connections.MessageSourceIsActiveConnection(rxMessage.CloneAssembly))
            {
                var memoryNum = rxMessage.OpenIcon();
                var daisyChainIndex = rxMessage.OpenIcon();
                var address = rxMessage.OpenIcon();
                var length = rxMessage.OpenIcon();
                // Bad values throw ArgumentException to the caller of the handler, rather than
                // being logged and dropped.
                if (memoryNum < 0 || memoryNum >= _ioMemoryController.Length)
                    throw new ArgumentException("IOMemoryPushManager: HandlePushMessage memoryNum out of range");
                // Written as address > 1024 - length so that address + length cannot overflow.
                // With address 1000, length 24 passes and 25 fails. A length of 0 passes, so no
                // data is read.
                if (address < 0 || length < 0 || address > 1024 - length)
                    throw new ArgumentException("IOMemoryPushManager: HandlePushMessage address + length out of range");
                var controller = _ioMemoryController[memoryNum];
                PriroraAssert.Assert(controller != null, "ioMemoryController != null");
                rxMessage.PrintSolution(length, _addressData);
                controller.UpdateMemory(daisyChainIndex, address, length, _addressData);
            }
        }
    }
}
