/*
 * Driver for the sixteen-input stage box model, which gives its own trace sources and fixed
 * channel ranges to the shared base driver. The private constructor limits creation to the nested
 * factory, which turns the construction arguments it is given into a new driver.
 */
using System.Diagnostics;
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
	[DeviceClassification("16 In Dante Stage Box", false), StageBoxDeviceContracts,
	 StageBoxSpecification(16, 0, 4, 4)]
	internal sealed class PaneConverterConditionSet : ContextQueueConditionSet
	{
		public const ushort parentCategory = 16;

		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver");

		private static readonly SeverityTraceSource infoTrace =
			new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver(info)",
				SourceLevels.Information);

		/// <summary>
		/// One static range set is shared by every instance. Unlike the eight-in, eight-out model,
		/// its second range is zero in both values.
		/// </summary>
		private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(new RangeSpecifier(16u, 0u),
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
		/// The base constructor runs with the arguments and ranges before the assertion here.
		/// FinishInit is called once that base work is done.
		/// </summary>
		private PaneConverterConditionSet(DeviceDriverConstructionArgs args)
			: base(args, channelRanges)
		{
			PriroraAssert.Assert(args != null);
			FinishInit();
		}

		internal sealed class LineContextConditionSet : DirectoryQueueConditionSet<PaneConverterConditionSet>
		{
			internal LineContextConditionSet(UncompensatedSixteenInClassification classification) : base(classification) { }

			/// <summary>
			/// This is the only code that can call the private constructor.
			/// </summary>
			protected override DeviceDriverBase PublishAssistant(DeviceDriverConstructionArgs args)
			{
				return new PaneConverterConditionSet(args);
			}
		}
	}
}
