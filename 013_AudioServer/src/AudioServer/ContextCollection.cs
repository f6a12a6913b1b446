/*
 * An enum function over TransmissionMode that starts at Off, is shown as an enum, and uses no
 * storage or grouping. Each hardware update calls ShowEditor on the owning IconResolver.
 * ShowEditor then copies the current mode to that resolver's registered children and raises its
 * change event.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.DisplayUtils;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.Common;

namespace AudioServer
{
	internal class ContextCollection : EnumGenericFunction<TransmissionMode>
	{
		#region Private Fields

		// Make sure that the default initial value is `Normal'
		private static readonly EnumValueEventArgs<TransmissionMode> userDataInitialized = EnumValueEventArgs<TransmissionMode>.GetEnumValueEventArgs(TransmissionMode.Off);

		/// <summary>
		/// The IconResolver that constructs this function passes itself in, so the two hold
		/// references to each other.
		/// </summary>
		private readonly IconResolver rootUserData;
		private static readonly string[] nextUri = new[] { "Mode", "TxMode", "Transmission Mode" };

		#endregion Private Fields

		#region Public Constructors

		public ContextCollection(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, IconResolver activeNames)
			: base(userDataInitialized)
		{
			rootUserData = activeNames;

			// The legends are the short, medium and long names for the mode function.
			SetFunctions(new EnumGenericAssignerFunction<TransmissionMode>(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this, DisplayAs.DisplayAsEnum), new NoGenericStorage(this), new NoGenericGrouping(this));
		}

		#endregion Public Constructors

		protected override void UpdateHardware()
		{
			// Runs on every hardware update of the mode, so each mode change reaches the owner's
			// children.
			rootUserData.ShowEditor();
		}
	}
}
