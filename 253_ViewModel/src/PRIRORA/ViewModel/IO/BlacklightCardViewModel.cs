/*
 * Builds one view model per Blacklight card number when the type is first used, and exposes them
 * through All. Each card adds a device-type control, four redundant port pairs made of Blacklight
 * ports, and a display name that drops the user label on one model. ConnectToServer loads the
 * shared card controls and ports through the base class, then loads the device-type control.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.SystemCapabilities;
using PRIRORA.UIConfig;
using PRIRORA.UIConfig.Construct;

namespace PRIRORA.ViewModel.IO
{
	public sealed class BlacklightCardViewModel : BulkIOCardViewModel
	{
		static readonly BlacklightCardViewModel[] s_all;

		readonly BlacklightDeviceTypeViewModel _deviceType;

		#region Construction

		/// <summary>
		/// Runs once, before All is first read. Example: a Min of 1 and a Max of 4 give a count of
		/// 4 and cards 1 to 4; a Max below Min minus one makes Enumerable.Range throw.
		/// </summary>
		static BlacklightCardViewModel()
		{
			var min = AssignerRegularityHelper.Min(AssignerRegularity.Blacklight);
			var max = AssignerRegularityHelper.Max(AssignerRegularity.Blacklight);

			var count = max - min + 1;

			var numbers = Enumerable.Range(min, count);

			s_all = numbers
				.Select(IndexToCard)
				.ToArray();
		}

		BlacklightCardViewModel(short cardNumber)
			: base(cardNumber, AssignerRegularity.Blacklight)
		{
			// The device-type control uses the same regularity and card number as the card itself.
			_deviceType = new BlacklightDeviceTypeViewModel
			{
				ControlName = "BlacklightDeviceType",
				ControlRegularity = Regularity,
				ControlRegular = cardNumber
			};
			AddChildren(new UIFramework.ViewModel[] {_deviceType});

			// Eight ports become four pairs, and each port is built through the BuildPort override
			// below.
			BuildRedundantPortPairs(8);

			// Fake out the initial display string
			RefreshDisplayName();
		}

		#endregion
		#region Fields
		#endregion
		#region Properties

		public static BlacklightCardViewModel[] All
		{
			get { return s_all; }
		}

		public override string Classification
		{
			get { return "BLII"; }
		}

		public BlacklightDeviceTypeViewModel DeviceType
		{
			get { return _deviceType; }
		}

		#endregion
		#region Functions

		protected override DeviceBulkIOPortViewModel BuildPort(short numberOnCard)
		{
			var port = new BlacklightPortViewModel(this, numberOnCard)
			{
				PortNumber = numberOnCard
			};
			return port;
		}

		public override void ConnectToServer()
		{
			base.ConnectToServer();
			DeviceType.LoadIt();
		}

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

		static BlacklightCardViewModel IndexToCard(int cardNumber)
		{
			return new BlacklightCardViewModel((short)cardNumber);
		}

		#endregion

	}
}
