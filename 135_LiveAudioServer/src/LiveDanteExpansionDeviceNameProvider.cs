using System;
using System.ComponentModel.Composition;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveAudioServer
{
	/// <summary>
	/// The export for LDE device name
	/// </summary>
	[Export(typeof(IProvidesLiveDanteExpansionDeviceName))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class LiveDanteExpansionDeviceNameProvider : IProvidesLiveDanteExpansionDeviceName
	{
		/// <summary>
		/// The settings provider
		/// </summary>
		private readonly XmlFileQueueRegistryTree settingsProvider;

		/// <summary>
		/// MEF supplies the settings provider; it is a shared part.
		/// </summary>
		[ImportingConstructor]
		private LiveDanteExpansionDeviceNameProvider(XmlFileQueueRegistryTree settingsProvider)
		{
			this.settingsProvider=settingsProvider;
			// Name-change events are forwarded only on a console; in offline setup the name is
			// fixed, so no subscription is made.
			if (!DatabaseContextRegistryTree.TestStream)
			{
				this.settingsProvider.nextValues+=OnDeviceNameTextChanged;
			}
		}

		/// <summary>
		/// Offline setup always reports the fixed "TALBEREN LDE" name, which matches
		/// DatabaseContextRegistryTree.urlList.
		/// </summary>
		string IProvidesLiveDanteExpansionDeviceName.DeviceName => !DatabaseContextRegistryTree.TestStream ? settingsProvider.DeployPane.TxtValue : "TALBEREN LDE";

		/// <summary>
		/// Raised when the device name changes
		/// </summary>
		public event EventHandler DeviceNameChanged;

		/// <summary>
		/// Invokes the DeviceNameChanged event
		/// </summary>
		private void RaiseDeviceNameChanged()
		{
			// The delegate is copied to a local so a concurrent unsubscribe cannot null it between
			// the check and the invoke.
			var eventHandler=DeviceNameChanged;
			eventHandler?.Invoke(this,EventArgs.Empty);
		}

		/// <summary>
		/// Handles the TxtChanged event of the IDeviceName class
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void OnDeviceNameTextChanged(object sender,EventArgs e)
		{
			RaiseDeviceNameChanged();
		}
	}
}
