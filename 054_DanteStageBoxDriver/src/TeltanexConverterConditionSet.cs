/*
 * Driver for the compensated sixteen-input stage box model. It is built on a different base driver
 * from the uncompensated models and gives that base its own trace sources and channel ranges. Its
 * nested factory creates drivers through the private constructor. The factory also overrides how a
 * device id from the network becomes the driver's device id.
 */
using System.Diagnostics;
using SolteRen;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.DanteStageBox.Driver.Models;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
	[DeviceClassification("16 In Dante Stage Box (Compensated)", false), StageBoxDeviceContracts,
	 StageBoxSpecification(16, 0, 0, 0)]
	internal sealed class TeltanexConverterConditionSet : StubScopeConditionSet
	{
		public const ushort parentCategory = 16;
		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver");
		private static readonly SeverityTraceSource infoTrace =
			new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver(info)",
				SourceLevels.Information);

		/// <summary>
		/// Unlike the uncompensated sixteen-input model, both values of the first range are 16
		/// here.
		/// </summary>
		private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(new RangeSpecifier(16u, 16u),
			new RangeSpecifier(0u, 0u));

		public override SeverityTraceSource Trace
		{
			get { return trace; }
		}

		public override SeverityTraceSource InfoTrace
		{
			get { return infoTrace; }
		}

		/// <summary>
		/// The assertion runs only after the base constructor has taken the arguments. FinishInit
		/// comes last.
		/// </summary>
		private TeltanexConverterConditionSet(DeviceDriverConstructionArgs args)
			: base(args, channelRanges)
		{
			PriroraAssert.Assert(args != null);
			FinishInit();
		}

		internal sealed class DirectoryConditionSet : DirectoryQueueConditionSet<TeltanexConverterConditionSet>
		{
			internal DirectoryConditionSet(CompensatedSixteenInClassification classification) : base(classification) { }

			protected override DeviceDriverBase PublishAssistant(DeviceDriverConstructionArgs args)
			{
				return new TeltanexConverterConditionSet(args);
			}

			/// <summary>
			/// Overrides the base factory's id conversion by handing the id to
			/// QuoteAndPublishAssistant and returning its result unchanged.
			/// </summary>
			public override string ConvertDanteDeviceIdToDriverDeviceId(DeviceId danteDeviceId)
			{
				return QuoteAndPublishAssistant(danteDeviceId);
			}
		}
	}
}
