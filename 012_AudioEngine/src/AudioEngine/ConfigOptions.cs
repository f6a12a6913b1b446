/*
 * Receives block enable messages from the active DSP connection and applies them to the blocks in
 * a process store. The constructor hands LoadEditor to the comms manager for the given message
 * instance. Each message carries a count, followed by that many index and flag pairs.
 */
namespace AudioEngine
{
	using PRIRORA.AudioEngineLib;
	
	
	internal class ConfigOptions<Type1> where Type1 : ProcessBlock, DatabaseEditor
	{
		
		private readonly DspConnections _dspCommsManager;
		
		private readonly ProcessStore<Type1> _configParser;
		
		public ConfigOptions(ProcessStore<Type1> sceneParser, int messageInstance, DspConnections dspCommsManager)
		{
			this._configParser = sceneParser;
			this._dspCommsManager = dspCommsManager;
			this._dspCommsManager.FreeEmulator(messageInstance, new Connection.MemoryContext(this.LoadEditor));
		}
		
		private void LoadEditor(CommandTree msg)
		{
			// Config Messages
			if (this._dspCommsManager.MessageSourceIsActiveConnection(msg.FreeEmulator))
			{
				uint numBlocks = msg.DeleteAction();
				
				for (int i = 0; i < numBlocks; i++)
				{
					int blockIndex = ( int ) msg.DeleteAction();
					bool enabled = msg.DetachDisk();
					// Both values are read before this check, so an out-of-range or null entry is
					// skipped without losing position for the pairs that follow.
					if ((blockIndex >= 0) && (blockIndex < this._configParser.CopyResource()))
					{
						Type1 block = this._configParser.LoadEditor(blockIndex);
						if ((block != null))
						{
							block.PrintMethod = enabled;
						}
					}
				}
			}
		}
	}
}
