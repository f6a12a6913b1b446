/*
 * Registers BuildAssistant for one message id on a DspConnections object. For each message from
 * the active connection, it sets SortToolbox on the addressed blocks of a ProcessStore.
 */
namespace AudioEngine
{
	using PRIRORA.AudioEngineLib;

	/// <summary>
	/// This class allows a single dsp connection to drive multiple analysis modules
	/// </summary>
	internal class PageDictionary<TProcessBlock>
		where TProcessBlock : ProcessBlock, ActionCollection
	{
		private readonly DspConnections				connections;
		private readonly ProcessStore<TProcessBlock>	modules;
		
		public PageDictionary(ProcessStore<TProcessBlock> processStore, int messageId, DspConnections dspConnections)
		{
			modules		= processStore;
			connections	= dspConnections;

			connections.SaveEditor(messageId, BuildAssistant);
		}

		private void BuildAssistant(PluginSettings message)
		{
			// Messages from any other source are dropped unread.
			if (connections.MessageSourceIsActiveConnection(message.NavigateForm))
			{
				// Valid message
				uint count = message.SaveEditor();
				// The payload is a uint entry count followed by that many pairs of a uint instance
				// and a bool flag. For example, a count of 2, then (0, true) and (3, false), turns
				// block 0 on and block 3 off.
				for (int messageIndex = 0; messageIndex < count; messageIndex++)
				{
					int instance = (int) message.SaveEditor();
					bool isActive = message.FormatProject();

					// Indices at or above FreeCondition, and null blocks, are skipped, but their
					// bytes are still read so later pairs stay aligned.
					if (instance < modules.FreeCondition())
					{
						TProcessBlock processBlock = modules.BuildAssistant(instance);
						if (processBlock != null)
						{
							processBlock.SortToolbox = isActive;
						}
					}
				}
			}
		}
	}
}
