/*
 * Concrete driver for the eight-input compensated stage box, declared through its contract,
 * specification and classification attributes. Its static channel ranges pass reasonLength as both
 * bounds of the first range and zero for the second. The private constructor forwards to
 * CompensatedDeviceDriverBase and then calls FinishInit. Only the nested Factory creates
 * instances, and it also maps Dante device ids through the base class's
 * ResolveProcessAndReplaceDomain.
 */
using System.Diagnostics;
using SolteRen;
using PRIRORA.DanteStageBox;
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
	[StageBoxDeviceContracts]
	[StageBoxSpecification(CompensatedEightInOutDeviceDriver.reasonLength, 0, 0, 0)]
	[DeviceClassification("8 I/O Dante Stage Box (Compensated)", false)]
	internal sealed class CompensatedEightInOutDeviceDriver : CompensatedDeviceDriverBase
	{
		#region private static fields
		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver");

		/// <summary>
		/// Separate source fixed at SourceLevels.Information, returned by InfoTrace.
		/// </summary>
		private static readonly SeverityTraceSource infoTrace =
			new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver(info)",
				SourceLevels.Information);
		#endregion

		#region constants
		/// <summary>
		/// Used both in the specification attribute and as both arguments of the first
		/// RangeSpecifier.
		/// </summary>
		public const ushort reasonLength = 8;
		#endregion

		#region private static readonly fields
		private static readonly DanteChannelRanges channelRanges =
			new DanteChannelRanges(
				new RangeSpecifier(reasonLength, reasonLength),
				new RangeSpecifier(0, 0));
		#endregion

		/// <summary>
		/// Private, so instances come only from Factory.CreateStageBoxDevice.
		/// </summary>
		private CompensatedEightInOutDeviceDriver(DeviceDriverConstructionArgs args)
			: base(args, channelRanges)
		{
			PriroraAssert.Assert(args != null);

			// Called only after the base constructor has run with args and channelRanges.
			this.FinishInit();
		}

		public override SeverityTraceSource Trace
		{
			get
			{
				return CompensatedEightInOutDeviceDriver.trace;
			}
		}

		public override SeverityTraceSource InfoTrace
		{
			get
			{
				return CompensatedEightInOutDeviceDriver.infoTrace;
			}
		}

		internal sealed class Factory :
			StageBoxDeviceDriverFactory<CompensatedEightInOutDeviceDriver>
		{
			internal Factory(CompensatedEightInOutClassification classification)
				: base(classification)
			{
			}

			protected override DeviceDriverBase CreateStageBoxDevice(DeviceDriverConstructionArgs args)
			{
				return new CompensatedEightInOutDeviceDriver(args);
			}

			/// <summary>
			/// Delegates to the shared static mapping in CompensatedDeviceDriverBase.
			/// </summary>
			public override string ConvertDanteDeviceIdToDriverDeviceId(DeviceId danteDeviceId)
			{
				return CompensatedDeviceDriverBase.ResolveProcessAndReplaceDomain(danteDeviceId);
			}
		}
	}
}
