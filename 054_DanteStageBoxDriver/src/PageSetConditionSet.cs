/*
 * Driver for the eight-in, eight-out stage box model, which gives its own trace sources and fixed
 * channel ranges to the shared base driver. The constructor is private, so instances come only
 * from the nested factory, which builds one from the construction arguments it is given.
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
	[DeviceClassification("8 I/O Dante Stage Box", false), StageBoxDeviceContracts,
	 StageBoxSpecification(8, 8, 4, 4)]
	internal sealed class PageSetConditionSet : ContextQueueConditionSet
	{
		public const ushort parentCategory = 8;
		public const ushort sessionToken = 8;

		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver");

		private static readonly SeverityTraceSource infoTrace =
			new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver(info)",
				SourceLevels.Information);

		/// <summary>
		/// Built once and shared, so every driver of this model reports the same channel ranges.
		/// </summary>
		private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(new RangeSpecifier(8u, 0u),
			new RangeSpecifier(8u, 0u));

		public override SeverityTraceSource Trace
		{
			get { return trace; }
		}

		public override SeverityTraceSource InfoTrace
		{
			get { return infoTrace; }
		}

		/// <summary>
		/// The base constructor gets the arguments and ranges before this body runs, so the
		/// assertion checks them only after the base has used them. FinishInit runs last, after the
		/// base constructor has finished.
		/// </summary>
		private PageSetConditionSet(DeviceDriverConstructionArgs args) : base(args, channelRanges)
		{
			PriroraAssert.Assert(args != null);
			FinishInit();
		}

		internal sealed class StreamTableConditionSet : DirectoryQueueConditionSet<PageSetConditionSet>
		{
			public StreamTableConditionSet(UncompensatedEightInOutClassification classification) : base(classification) { }

			/// <summary>
			/// The nested class can reach the private constructor, which makes it the only place
			/// new drivers of this model are made.
			/// </summary>
			protected override DeviceDriverBase PublishAssistant(DeviceDriverConstructionArgs args)
			{
				return new PageSetConditionSet(args);
			}
		}
	}
}
