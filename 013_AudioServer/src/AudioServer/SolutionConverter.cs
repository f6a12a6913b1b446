/*
 * A real-valued offset knob with a default of 0.0 and base arguments of -45 and 45, grouped by
 * master/slave linking. Its storage depends on the controller type. Path uses showfile storage
 * under the Misc item type, and any other type uses snapshot storage with the given section.
 * Hardware updates call EnableActivity on the supplied converter.
 */
using PRIRORA.AudioServer.Common;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class SolutionConverter : RealGenericFunction
	{
		#region Public Fields

		private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(0.0);

		#endregion Public Fields

		#region Private Fields

		/// <summary>
		/// Short and long legends for the knob.
		/// </summary>
		private static readonly string[] nextUri = new [] { "Offs", "Offset" };
		private readonly ImageConverter valuesToken;

		#endregion Private Fields

		#region Public Constructors

		public SolutionConverter(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, ImageConverter activeNames, FftOverlayControllerType colorEnabled, AutoSection reasonInstance = default(AutoSection)) : base(windowCount, -45.0, 45.0)
		{
			KnobGenericAssignerFunction hiddenStart =	new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsReal, nextUri, this);

			GenericStorage property;

			// For example, Path picks showfile storage, and the reasonInstance argument is then
			// not used.
			if (colorEnabled != FftOverlayControllerType.Path)
			{
				property = new SnapshotStorageGenericStorage(this, reasonInstance);
			}
			else
			{
				property = new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc);
			}

			// All three functions are set in one call, after the storage choice has been made.
			this.SetFunctions(hiddenStart, property, new LinkToMasterSlaveGenericGrouping(this));
			this.valuesToken = activeNames;
		}

		#endregion Public Constructors

		#region Protected Methods

		protected override void UpdateHardware()
		{
			this.valuesToken.EnableActivity();
		}

		#endregion Protected Methods
	}
}
