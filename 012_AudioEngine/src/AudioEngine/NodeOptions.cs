/*
 * Routes incoming DSP_OUTPUT_MEM_BUF_UPDATE messages to the TreeNodeAttribute controller they
 * name. The handler is passed to connections only when Options.Options.UsesLiveDsp is set, and it
 * acts only on messages from the active connection. It checks the memory index and the address
 * range, copies the payload into one reused buffer and then calls UpdateMemory.
 */
using System;
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    using IOMemoryBufferControllerArray = TreeNodeAttribute[];

    class NodeOptions
    {
        private readonly IOMemoryBufferControllerArray controllers;
        private readonly DspConnections connections;
        private readonly uint[] buffer;

        public NodeOptions(DspConnections connections, IOMemoryBufferControllerArray controllers)
        {
            this.connections = connections;
            this.controllers = controllers;

            // Allocated once and shared by every message, so its contents are overwritten by the
            // next message.
            buffer = new uint[1024 * 2];

            if (Options.Options.UsesLiveDsp)
            {
                this.connections.FreeEmulator((int)ServerState.DSP_OUTPUT_MEM_BUF_UPDATE, HandlePushMessage);
            }
        }

        private void HandlePushMessage(CommandTree message)
        {
            if (connections.MessageSourceIsActiveConnection(message.FreeEmulator))
            {
                var memoryNum = message.ShowPackage();
                var daisyChainIndex = message.ShowPackage();
                var address = message.ShowPackage();
                var length = message.ShowPackage();

                if (memoryNum >= controllers.Length)
                    throw new ArgumentException("IOMemoryPushManager: HandlePushMessage memoryNum out of range");

                // Example: address 1000 with length 30 ends at 1030 and is rejected, while address
                // 1000 with length 24 is accepted.
                if (address + length > 1024)
                    throw new ArgumentException("IOMemoryPushManager: HandlePushMessage address + length out of range");

                var controller = controllers[memoryNum];

                message.FreeNetwork(length, buffer);
                controller.UpdateMemory(daisyChainIndex, address, length, buffer);
            }
        }
    }
}
