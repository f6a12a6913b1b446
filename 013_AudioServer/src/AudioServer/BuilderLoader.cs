using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	/// <summary>
	/// Base block that lights the "InputReorderEnabled" LED only when the current format has 3 to 6
	/// components.
	/// </summary>
	class BuilderLoader : ProcessingBlock
	{
		private readonly ReadonlyLedAssignerFunction enabledLed;

		public BuilderLoader(AssignerRegularity regularity, int blockNumber, AutoSection autoSection,
			LedColourType ledColour = LedColourType.White)
			: base(regularity, blockNumber, autoSection, ledColour)
		{
			enabledLed = new ReadonlyLedAssignerFunction("InputReorderEnabled", regularity, blockNumber, 0, LedStatus.Off); 
			// The master follows whole-format changes; a slave instead follows changes to its
			// format component and reads the count from that component's parent format.
			if (AssignerRegularityHelper.IsMasterRegularity(regularity))
			{
				// and is master. Will be same in all instances (x and y), so can do stuff that doesn't need to be done for both axes
				// (per component assigners to process blocks)
				this.CallWhenFormatInfoReady(this.SubscribeFormatChanged);
				// Returning here means the master never also subscribes to component changes.
				return;
			}
			// is not master, is slave. Need to create format component assignment specific stuff and switch this on and off depending
			// on the master component number
			this.CallWhenFormatComponentInfoReady(SubscribeFormatComponentChanged);
		}

		private void SubscribeFormatChanged()
		{
			this.FormatInfo.FormatChangedEvent += this.OnFormatChanged;
		}

		private void SubscribeFormatComponentChanged()
		{
			this.FormatComponentInfo.FormatComponentChangedEvent += this.OnFormatComponentChanged;
		}

		private void OnFormatChanged(FormatChangeType changeType)
		{
			if (FormatInfo != null)
			{
				Format format = FormatInfo.GetFormat();
				// A missing format counts as 0 components, which turns the LED off.
				int numComponents = format != null ? format.NumComponents : 0;
				this.UpdateEnabledLed(numComponents);
			}
		}
		private void OnFormatComponentChanged()
		{
			if (FormatComponentInfo != null)
			{
				FormatComponent component = FormatComponentInfo.GetFormatComponent();
				int numComponents = component != null ? component.ParentFormat.NumComponents : 0;
				this.UpdateEnabledLed(numComponents);
			}
		}
		
		private void UpdateEnabledLed(int numComponents)
		{
			// Matches the 3 to 6 range that ConfigTable uses for selectable legs.
			enabledLed.SendToDisplays((numComponents >= 3 && numComponents <= 6)
				? LedValueEventArgs.On
				: LedValueEventArgs.Off);
		}
	}
}
