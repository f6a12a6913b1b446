/*
 * Holds a sound object name value for a processing block, starting from an empty name with Default
 * edit status. It also keeps a channel name, built from "OSC Channel " plus the block's
 * DeployQueue, which is rebuilt each time the block raises filterAvailable. A changed channel name
 * refreshes the assigner function only while the current name still has Default edit status.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class SoundObjectNameFunction : GenericFunction
	{
		/// <summary>
		/// Shared starting value: Default edit status with an empty name.
		/// </summary>
		public static NameValueEventArgs DefaultValue = new NameValueEventArgs(NameEditStatus.Default, string.Empty);
		private readonly DockingPaneDesigner
			processingBlock;

		private readonly string[] legends = { "SObN", "Sound object name" };
		private const string
			ChannelNamePrefix = "OSC Channel ";

		private string channelName;

		internal SoundObjectNameFunction(DockingPaneDesigner processingBlock)
			: base(DefaultValue, false)
		{
			this.processingBlock = processingBlock;

			SetFunctions(
				new MethodTree(
					"DbSoundscapeSoundObjectName",
					this.processingBlock.Regularity,
					this.processingBlock.Regular,
					0,
					legends,
					this
				),
				new ShowfileStorageGenericStorage(
					this,
					GenericStorageProjectItemType.PathProcessing
				),
				new NoGenericGrouping(this));

			this.processingBlock.filterAvailable += OnOscChannelChanged;
		}

		public string ChannelName
		{
			get => channelName;

			set
			{
				if (channelName == value)
					return;

				channelName = value;

				// A name whose edit status is not Default skips the refresh, so only Default names
				// trigger RefreshAssignerFunction.
				if (CurrentValue is NameValueEventArgs nameValue && nameValue.LongNameEditStatus == NameEditStatus.Default)
					RefreshAssignerFunction();
			}
		}

		private void OnOscChannelChanged(object sender, System.EventArgs e)
		{
			ChannelName = ChannelNamePrefix + processingBlock.DeployQueue;
		}

		protected override void UpdateHardware()
		{
		}
	}
}
