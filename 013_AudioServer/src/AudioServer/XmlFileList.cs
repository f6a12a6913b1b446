/*
 * A fader gain function with a range of -10000 to +10, shown in dB. Its hardware update logs the
 * value and calls ChangeDialog on the gain block. All instances share one static
 * MasterLevelGroupLockout with a master lockout level of -50. With the group lockout option, that
 * lockout is handed to IncreasePlugin.SplitServer; otherwise it is made active directly. Each
 * instance uses a VCA master/slave grouping that is flagged for slave regularities in the
 * broadcast family. Depending on the options, the grouping can also be passed to
 * UnregisterPartition and HideProject, but only when registerGrouping is true.
 */
using System.Diagnostics;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class XmlFileList : RealGenericFunction
	{
		/// <summary>
		/// Equals the lockout level the static constructor sets, though that call uses the literal
		/// rather than this constant.
		/// </summary>
		public const double valuesPosition = -50.0;
		private readonly TemplateLoader gainBlock;
		private static readonly string[] Legends = new string[]
		{
			"Fade",
			"Fader",
			"Fader Gain"
		};
		private static readonly MasterLevelGroupLockout GroupLockout;
		protected override void UpdateHardware()
		{
((TraceSource)TemplateLoader.queryHeader).TraceEvent(TraceEventType.Verbose, 0, "FaderGainFunction: Update Hardware called with value {0}", new object[]
{
	base.CurrentRealValue
});
this.gainBlock.ChangeDialog();
		}
		public XmlFileList(string name, AssignerRegularity regularity, int regular, int index, RealValueEventArgs initialValue, TemplateLoader gainBlock, bool registerGrouping) : base(initialValue, -10000.0, 10.0, -85.0, double.NaN, false)
		{
// Flag given to the VCA grouping; true only for slave regularities in the broadcast family.
bool flag = Options.Options.IsBroadcastFamily && AssignerRegularityHelper.IsSlaveRegularity(regularity);
RealVcaMasterSlaveGenericGrouping realVcaMasterSlaveGenericGrouping;
base.SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.Expander, XmlFileList.Legends, this, false, default(ScaleType), double.NaN, double.NaN, 1.0, DisplayUnits.dB, KnobGenericAssignerFunction.LinkBehaviour.None, false, false, 1.0), new OffsetRealSnapshotStorageGenericStorage(this, gainBlock.AutoSection, null), realVcaMasterSlaveGenericGrouping = new RealVcaMasterSlaveGenericGrouping(this, flag, XmlFileList.GroupLockout));
// Both option checks need registerGrouping, so passing false keeps the grouping away from both
// centre-section calls.
bool servoMode = Options.Options.HasFaderGroupingServoModeOption && registerGrouping;
if (servoMode)
{
	TempestCentreSection.EarlyAccess.ClosePartition.UnregisterPartition(realVcaMasterSlaveGenericGrouping);
}
bool autoNull = Options.Options.HasVcaGroupAutoNullOption && registerGrouping;
if (autoNull)
{
	TempestCentreSection.EarlyAccess.ClearView.HideProject(realVcaMasterSlaveGenericGrouping);
}
this.gainBlock = gainBlock;
		}
		static XmlFileList()
		{
GroupLockout = new MasterLevelGroupLockout();
// Set once for the whole class, before the option decides who controls whether the lockout is
// active.
GroupLockout.SetMasterLockoutLevel(-50.0);
bool hasGroupLockoutOption = Options.Options.HasGroupLockoutOption;
if (hasGroupLockoutOption)
{
	TempestCentreSection.EarlyAccess.IncreasePlugin.SplitServer(XmlFileList.GroupLockout);
}
else
{
	XmlFileList.GroupLockout.SetMasterLockoutActive(true);
}
		}
	}
}
