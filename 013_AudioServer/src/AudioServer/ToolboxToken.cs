using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	/// <summary>
	/// Creates a text assigner function that displays the format of this Path on a panel.
	/// </summary>
	class ToolboxToken
	{
		public enum StubConverter
		{
			/// <summary>
			/// The enum value picks the short name, shown as "Fmt", over the full "Format" name.
			/// </summary>
			queryHeader, // "Fmt"
			currentKeywords // "Format"
		}

		private readonly OptionsStack localInfo;
		private readonly ViewSet formatFunction;

		/// <summary>
		/// Initializes a new instance of the <see cref="ToolboxToken"/> class.
		/// </summary>
		/// <param name="header">The floor header.</param>
		/// <param name="regularity">The floor regularity.</param>
		/// <param name="format">The DSP Format FloorHeader.</param>
		/// <param name="port">The leg.</param>
		/// <param name="displayMode">Whether the short or the full format name is shown.</param>
		/// <param name="options">The instance.</param>
		public ToolboxToken(string header, AssignerRegularity regularity, int format, int port, StubConverter displayMode, OptionsStack options)
		{
			localInfo = options;
			formatFunction = new ViewSet(header, regularity, format, port, displayMode);
		}

		private void BuildAssistant()
		{
		}

		#region Drawing

		public void FreeCondition()
		{
			formatFunction.UpdateConfig(localInfo.IncreasePlugin); 
		}

		#endregion

		private class ViewSet : AssignerFunction
		{
			private readonly StubConverter displayMode;
			public ViewSet(string header, AssignerRegularity regularity, int format, int port, StubConverter mode)
				: base(header, regularity, format, port, DisplayAs.TextMessageDisplay, new TextValueEventArgs(""), InputValidity.TextOnly, OutputValidity.Matching, DisplayUnits.Ordinal, LedColourType.Standard, true)
			{
				displayMode = mode;
				AddLegends(NetworkLegends);
			}

			private static readonly string[] NetworkLegends = new[] { "Format" };

			/// <summary>
			/// Input is ignored because this function only displays text.
			/// </summary>
			protected override void Input(ValueEventArgs resource)
			{
			}

			public void UpdateConfig(Format serializerExport)
			{
				// A null format shows empty text instead of a stale name.
				this.SendToDisplays(new TextValueEventArgs(
					serializerExport == null
					? ""
					: displayMode == StubConverter.queryHeader
					  ? serializerExport.ShortDisplayName
					  : serializerExport.DisplayName));
			}
		}
	}
}
