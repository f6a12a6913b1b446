/*
 * Builds a slot's audio channels: input channels come from GroupQueueActivityService and output
 * channels from MenuServiceActivityService. Each is sized by the base builder's input or output
 * count.
 */
using System.Collections.Generic;

using SB_32_24.Driver;

using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SB_32_24.Driver;

namespace SB_32_24.Driver
{
	internal sealed class DirectorySetActivityService : AudioDeviceIOBuilder<GroupQueueActivityService, MenuServiceActivityService>
	{
		ResourceImporter resources;

		public DirectorySetActivityService(ResourceImporter resources) { this.resources = resources; }

		/// <summary>
		/// Passes the stored resources, the slot and InputCount to the input channel factory
		/// method.
		/// </summary>
		protected override IEnumerable<GroupQueueActivityService> BuildInputChannels(Slot slot) { return GroupQueueActivityService.UpdateNodeAndClonePane(resources, slot, InputCount); }
		protected override IEnumerable<MenuServiceActivityService> BuildOutputChannels(Slot slot) { return MenuServiceActivityService.UpdateNodeAndClonePane(resources, slot, OutputCount); }

		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				if(canDisposeManagedResources)
				{
					// Only the reference is dropped. The importer is not disposed here.
					resources = null; // just a (ResourceImporter) reference
				}
			}
			finally
			{
				// The base builder is disposed even if clearing the reference throws.
				base.Dispose(canDisposeManagedResources);
			}
		}
	}
}
