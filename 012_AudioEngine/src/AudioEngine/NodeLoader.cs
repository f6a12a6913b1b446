/*
 * Registers for one message id and writes per-block state from messages on the active connection
 * into a ProcessStore.
 */
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
	/// <summary>
	/// Applies pushed per-block state messages to the blocks of a process store
	/// </summary>
	internal class NodeLoader<TBlock> where TBlock : ProcessBlock, SolutionLoader
	{
		private readonly DspConnections connections;
		private readonly ProcessStore<TBlock> store;

		public NodeLoader(ProcessStore<TBlock> store, int messageId, DspConnections connections)
		{
			this.store = store;
			this.connections = connections;
			this.connections.DetachDirectory(messageId, HandleMessage);
		}

		private void HandleMessage(FileService message)
		{
			if (connections.MessageSourceIsActiveConnection(message.JoinOutline))
			{
				var count = message.JoinMethod();
				for (int i = 0; i < count; i++)
				{
					var index = (int)message.JoinMethod();
					// The state is read before the bounds check so that skipped entries still
					// consume their fields and later pairs stay aligned.
					var state = message.DetachComponent();
					if (index < store.AllocateTemplate())
					{
						var block = store.SearchDevice(index);
						if (block != null) block.UpdateMenuItem = state;
					}
				}
			}
		}
	}
}
