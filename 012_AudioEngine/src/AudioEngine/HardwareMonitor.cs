/*
 * ConditionSet listens for message 69 and passes one active flag per item, with the message's
 * redundancy rank, to its status tree. ProcessInvoker listens for message 68. For each of
 * cancelInitialized cards it reads a lower version, an upper version and a location, and passes
 * them to NavigateSolution.
 */
using System;
using PRIRORA.AudioEngineLib.IO;
using OptionsCollection = IODevice.OptionsCollection;
using OptionsSerializer = IODevice.OptionsSerializer;

namespace AudioEngine
{
	public sealed class ConditionSet
	{
		private IODevice.ContextAttributeRegistryTree statusTree;

		private readonly Int32 itemCount;

		internal ConditionSet(OptionsSerializer serializer, int itemCount)
		{
			this.itemCount = itemCount;
			serializer.RemoveResource(69, this.HandleStatus);
		}

		public IODevice.ContextAttributeRegistryTree DetachBookmark
		{
			get { return statusTree; }
			set
			{
				statusTree = value;
				// Assigning a tree also sets its UnregisterEditor to this set's item count.
				statusTree.UnregisterEditor = this.itemCount;
			}
		}

		private void HandleStatus(OptionsCollection message)
		{
			for (Int32 i = 0; i < this.itemCount; i++)
			{
				// Each flag is read even while no tree is set, so the message is always consumed
				// in full.
				bool isActive = message.FormatQueue();
				if (DetachBookmark != null)
				{
					DetachBookmark.LoadControl(i, isActive, message.DeleteToolbox.DspRedundancyRank);
				}
			}
		}
	}

	public class ProcessInvoker : ContextSet
	{
		internal ProcessInvoker(OptionsSerializer serializer)
			: base(serializer)
		{
			this.childUrl.RemoveResource(68, this.InsertPane);
		}

		internal override void InsertPane(OptionsCollection message)
		{
			for (Int32 i = 0; i < cancelInitialized; i++)
			{
				UInt32 lowerVersion = message.TestMethod();
				UInt32 upperVersion = message.TestMethod();
				Int32 deviceLocation = message.RemoveResource();

				this.NavigateSolution(i, lowerVersion, upperVersion, message.DeleteToolbox.DspRedundancyRank, (BlacklightDeviceLocation)deviceLocation);
			}
		}
	}
}
