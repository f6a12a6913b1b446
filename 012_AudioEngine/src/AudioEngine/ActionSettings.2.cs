/*
 * Registers ShowNetwork with the DspConnections object for the given id. On each callback from the
 * active connection, the first TestToolbox result gives an entry count, and each entry pairs an
 * index from TestToolbox with a value from InsertGroup.
 */
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
	internal class ActionSettings<T0> where T0 : ProcessBlock, FunctionLayout
	{
		private readonly DspConnections systemId;
		private readonly ProcessStore<T0> captionId;

		public ActionSettings(ProcessStore<T0> captionId, int defaultId, DspConnections systemId)
		{
			this.captionId = captionId;
			this.systemId = systemId;

			this.systemId.CheckGroup(defaultId, ShowNetwork);
		}

		private void ShowNetwork(TemplateSet conId)
		{
			if (systemId.MessageSourceIsActiveConnection(conId.OpenAction))
			{
				var systemDescription = conId.TestToolbox();

				for (int optionIndex = 0; optionIndex < systemDescription; ++optionIndex)
				{
					var href = (int)conId.TestToolbox();
					var eventType = conId.InsertGroup();

					// The value is stored in the item's EditClient, but only when the index is
					// below AttachWindow() and the item is not null.
					if (href < captionId.AttachWindow())
					{
						var compressionPercentage = captionId.ShowNetwork(href);
						if (compressionPercentage != null)
						{
							compressionPercentage.EditClient = eventType;
						}
					}
				}
			}
		}
	}
}
