/*
 * Exposes one effect option as an assigner function: prepare data handed in by the option replaces
 * its own once set, and any input is passed back to that option.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	internal class ResourceHelperDatabaseEditor : AssignerFunction
	{
		private readonly DialogInfoDatabaseEditor option;
		/// <summary>
		/// Stays null until AllocateRegistry runs, so CollatePrepareData falls back to the base
		/// collation until then.
		/// </summary>
		private PrepareEventArgs preparedData = null;

		public ResourceHelperDatabaseEditor(FunctionId functionId, DialogInfoDatabaseEditor option)
			: base(functionId, DisplayAs.DisplayAsString, null,
			InputValidity.InputValid,
			OutputValidity.OutputValid,
			DisplayUnits.DisplayUnitsUnknown,
			LedColourType.NotSet, true)
		{
			this.option = option;
		}

		public void AllocateRegistry(PrepareEventArgs prepareData)
		{
			// Stores a clone rather than the caller's instance.
			this.preparedData = prepareData.Clone() as PrepareEventArgs;
			this.PrepareAgain();
		}

		protected override void CollatePrepareData()
		{
			if (this.preparedData == null)
				base.CollatePrepareData();
			else
				base.PrepareData = this.preparedData;
        }

		protected override void Input(ValueEventArgs e)
		{
			// The option acts only on switch values; other input is dropped there.
			this.option.TestEmulator(e);
		}
	}
}
