/*
 * Forwards network discovery events to the shared SelectionListConditionSet. A detected or
 * modified node is passed on only when it specifies a device, and then only the device itself is
 * handed to AttachDialog. Removal events are accepted and ignored.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Updates device drivers in response to device discovery events.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class AssemblyOptionsConditionSet : IHandlesNetworkActivity
	{
		#region Private Fields

		private readonly SelectionListConditionSet browsedDeviceHandler;

		#endregion

		#region Constructors

		[ImportingConstructor]
		private AssemblyOptionsConditionSet(SelectionListConditionSet browsedDeviceHandler)
		{
			this.browsedDeviceHandler = browsedDeviceHandler;
		}

		#endregion

		#region Private Methods

		void IHandlesNetworkActivity.ProcessNodeDetected(NodeSpecification nodeSpecification)
		{
			if (nodeSpecification.SpecifiesDevice)
				this.browsedDeviceHandler.AttachDialog(nodeSpecification.Device);
		}

		/// <summary>
		/// A modification takes the same path as a detection, so changed device properties go
		/// through the same update-or-build handling.
		/// </summary>
		void IHandlesNetworkActivity.ProcessNodeModified(NodeSpecification nodeSpecification)
		{
			if (nodeSpecification.SpecifiesDevice)
				this.browsedDeviceHandler.AttachDialog(nodeSpecification.Device);
		}

		/// <summary>
		/// Nothing is done on removal, so no driver is updated or deleted here when a node
		/// disappears.
		/// </summary>
		void IHandlesNetworkActivity.ProcessNodeRemoved(NodeSpecification nodeSpecification)
		{
		}

		#endregion
	}
}
