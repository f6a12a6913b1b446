/*
 * Registers a handler for one message id on an OptionsSerializer. On each message it reads a count
 * followed by that many id and flag pairs, and sets DeployMethod on each matching, non-null item
 * of the FileSite.
 */
using EditorConverter = IODevice.EditorConverter;
using OptionsCollection = IODevice.OptionsCollection;
using OptionsSerializer = IODevice.OptionsSerializer;

namespace AudioEngine
{
	using System;

	using PRIRORA.NetworkTypes;

	internal class ConfigSite<T> where T : PathLayout, BitmapCollection
	{
		private readonly OptionsSerializer serializer;

		private readonly FileSite<T> site;

		public ConfigSite(FileSite<T> site, Int32 messageId, OptionsSerializer serializer)
		{
			this.site = site;
			this.serializer = serializer;

			this.serializer.RemoveResource(messageId, HandleActiveStates);
		}

		private void HandleActiveStates(OptionsCollection message)
		{
			// Messages whose DeleteToolbox header fails the FormatDomain check are ignored
			// entirely.
			if (this.serializer.FormatDomain(message.DeleteToolbox))
			{
				UInt32 nItems = message.TestMethod();

				for (Int32 i = 0; i < nItems; i++)
				{
					Int32 itemId = (Int32)message.TestMethod();
					Boolean isActive = message.FormatQueue();

					// Ids at or above JoinAspect() are skipped, but their pair has already been
					// read, so the remaining pairs stay aligned.
					if (itemId < this.site.JoinAspect())
					{
						var currentItem = this.site.DetachBookmark(itemId);

						if (currentItem != null)
						{
							currentItem.DeployMethod = isActive;
						}
					}
				}
			}
		}
	}
}
