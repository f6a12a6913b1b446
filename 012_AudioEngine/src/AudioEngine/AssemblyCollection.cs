/*
 * Routes memory-update messages from the live DSP to the memory controller they name. The
 * constructor registers HandlePushMessage with the connections only when a live DSP is in use.
 * Each accepted message is range-checked, copied into one reused buffer and handed to its
 * controller.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.UtilsLib;
using System;

namespace AudioEngine
{
	internal class AssemblyCollection
	{
		public AssemblyCollection(DspConnections connections, ConditionSerializer[] memoryControllers)
		{
			this.connections = connections;
			this.memoryControllers = memoryControllers;
			buffer = new uint[2048u];
			if (Options.Options.UsesLiveDsp)
			{
				this.connections.ResolveStub(77, HandlePushMessage);
			}
		}

		private void HandlePushMessage(BookmarkSet message)
		{
			if (connections.MessageSourceIsActiveConnection(message.ResolveStub))
			{
				var num = message.ShowEmulator();
				var num2 = message.ShowEmulator();
				var num3 = message.ShowEmulator();
				var num4 = message.ShowEmulator();
				if (num < 0 || num >= memoryControllers.Length)
				{
					throw new ArgumentException("IOMemoryPushManager: HandlePushMessage memoryNum out of range");
				}
				// Address and length must both lie in 0 to 1024, and their sum may not exceed
				// 1024. The check is written as num3 > 1024 - num4 so it cannot overflow; for
				// example, address 1000 with length 30 is rejected.
				if (num3 < 0 || num4 < 0 || num4 > 1024 || num3 > 1024 - num4)
				{
					throw new ArgumentException("IOMemoryPushManager: HandlePushMessage address + length out of range");
				}
				var ioMemoryController = memoryControllers[num];
				PriroraAssert.Assert(ioMemoryController != null, "ioMemoryController != null");
				message.AttachFile(num4, buffer);
				ioMemoryController.UpdateMemory(num2, num3, num4, buffer);
			}
		}

		private readonly ConditionSerializer[] memoryControllers;

		private readonly DspConnections connections;

		private readonly uint[] buffer;
	}
}
