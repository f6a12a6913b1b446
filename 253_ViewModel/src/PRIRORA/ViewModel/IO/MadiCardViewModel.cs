/*
 * Builds one view model per MADI card number when the type is first used, and exposes them through
 * All. Each card has two redundant port pairs of default ports and a display name that omits the
 * user label on one model.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.SystemCapabilities;
using PRIRORA.UIConfig;
using PRIRORA.UIConfig.Construct;

namespace PRIRORA.ViewModel.IO
{
	public sealed class MadiCardViewModel : BulkIOCardViewModel
	{
		static readonly MadiCardViewModel[] s_all;

		#region Construction

		static MadiCardViewModel()
		{
			var min = AssignerRegularityHelper.Min(AssignerRegularity.Madi1);

			// Example: a Min of 1 and a Max of 2 give a count of 2, so cards 1 and 2 are created.
			var count = AssignerRegularityHelper.Max(AssignerRegularity.Madi1) - min + 1;

			var numbers = Enumerable.Range(min, count);

			s_all = numbers
				.Select(IndexToCard)
				.ToArray();
		}

		MadiCardViewModel(short cardNumber)
			: base(cardNumber, AssignerRegularity.Madi1)
		{
			// Four ports give two pairs, built by the base class's default BuildPort.
			BuildRedundantPortPairs(4);
		}

		#endregion
		#region Fields
		#endregion
		#region Properties

		public static MadiCardViewModel[] All
		{
			get { return s_all; }
		}

		public override string Classification { get { return "MADI"; } }

		#endregion
		#region Functions

		protected override string BuildDisplayName(string label)
		{
			var model = ModelViewModel.Instance.Current;
			// On this model the name stays the bare classification, and any label is ignored.
			if (model == Model.MIL77912A)
				return Classification;
			return base.BuildDisplayName(label);
		}

		#endregion

		#region Statics

		static MadiCardViewModel IndexToCard(int cardNumber)
		{
			return new MadiCardViewModel((short)cardNumber);
		}

		#endregion
	}
}
