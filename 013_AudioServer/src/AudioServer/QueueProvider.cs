/*
 * A processing block that applies a fader-dim level to its path's gain block. When auto-dim is
 * enabled, that dim is tied to solo bus 2. ReducePlugin sends the dim level to the gain block, or
 * 0 when dim is off or disabled. With auto-dim, the broadcast solo mode enables or disables every
 * dim control. After the centre section is fully built, the block finds the solo bus, subscribes
 * to its changes and runs ProcessPage. ProcessPage adds the bus's master function as a master of
 * the dim grouping or removes it, based on the bus's active function and CloneDatabase results.
 * linkedToSoloBus keeps the adds and removes paired.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using System.Linq;
namespace AudioServer
{
	internal class QueueProvider : ProcessingBlock
	{
		private readonly TemplateLoader gainBlock;
		/// <summary>
		/// Both flags come from hasAutoDim in the constructor, so they are always equal.
		/// </summary>
		private readonly bool autoDimEnabled;
		private readonly bool followsBroadcastSoloMode;
		private PartitionTable soloBus;
		private readonly ConfigAttribute faderDimFunction;
		private readonly ActivatorConverter faderDimLevelFunction;
		private readonly IconType soloBusActiveFunction;
		private readonly MasterSlaveGenericGrouping faderDimGrouping;
		private BoolGenericFunction soloBusMasterFunction;
		/// <summary>
		/// True only while broadcast solo mode is off, for blocks that follow it.
		/// </summary>
		private bool dimDisabled;
		/// <summary>
		/// Records whether soloBusMasterFunction is currently a master of faderDimGrouping, so
		/// AddMaster and RemoveMaster each run once per change of state.
		/// </summary>
		private bool linkedToSoloBus;
		private static readonly SeverityTraceSource Log;
		private static readonly RealValueEventArgs DefaultDimLevel;
		private static readonly int AutoDimSoloBus;
		/// <summary>
		/// Registered only when auto-dim is enabled, so the solo bus fields are set only for those
		/// blocks.
		/// </summary>
		private void OnCentreSectionCreated(object sender, EventArgs e)
		{
			bool flag = this.autoDimEnabled;
			if (flag)
			{
				this.soloBus = (TempestCentreSection.TheCentreSection.FreeNetwork(AssignerRegularity.SoloBus, QueueProvider.AutoDimSoloBus) as PartitionTable);
				this.soloBusMasterFunction = this.soloBus.DisposeAddin;
				this.soloBus.childPath += new EventHandler(this.OnSoloBusChanged);
				this.ProcessPage(QueueProvider.AutoDimSoloBus);
			}
		}
		private void OnBroadcastSoloModeChanged(object sender, EventArgs e)
		{
			bool followsMode = this.followsBroadcastSoloMode;
			if (followsMode)
			{
				// Every disableable control is made invalid while the mode is off, and the gain is
				// re-sent so the dim drops to 0.
				this.dimDisabled = (TempestCentreSection.EarlyAccess.BroadcastSoloModeFunction.CurrentBoolValue.BoolValue == false);
				foreach (DisableableAssignerFunction disableableAssignerFunction in base.AllDisableableAssignerFunctions)
				{
					disableableAssignerFunction.SetValidity(!this.dimDisabled);
				}
				this.ReducePlugin();
			}
		}
		private void OnSoloBusChanged(object sender, EventArgs e)
		{
			PartitionTable changedBus = sender as PartitionTable;
			bool flag = changedBus != null;
			if (flag)
			{
				this.ProcessPage(changedBus.Regular);
			}
		}
		public void ReducePlugin()
		{
			double num = 0.0;
			// Example: dim on, not disabled and level -10 sends -10 to the gain block; if either
			// condition fails, 0 is sent.
			bool flag = !this.dimDisabled & this.faderDimFunction.CurrentBoolValue.BoolValue;
			if (flag)
			{
				num = this.faderDimLevelFunction.CurrentRealValue.RealValue;
			}
			this.gainBlock.InsertBuilder(num);
		}
		public void ProcessPage(int soloBusRegular)
		{
			bool flag = this.autoDimEnabled;
			if (flag)
			{
				// Any bus other than AutoDimSoloBus is logged as an error and ignored.
				bool flag2 = soloBusRegular != QueueProvider.AutoDimSoloBus;
				if (flag2)
				{
					((TraceSource)QueueProvider.Log).TraceEvent(TraceEventType.Error, 0, "AutoDim can't be driven from Solo Bus {0}.", new object[]
					{
						soloBusRegular
					});
				}
				else
				{
					bool flag3 = this.soloBus != null;
					if (flag3)
					{
						// Picks the channel to check: a slave uses the regular of its first master
						// that is a QueueProvider, a master uses its own. It stays null for a
						// slave with no such master.
						int? num = null;
						bool flag4 = AssignerRegularityHelper.IsSlaveRegularity(base.Regularity);
						if (flag4)
						{
							QueueProvider queueProvider = base.GroupingAwareFunction.GetMasterBlocks().FirstOrDefault<ProcessingBlock>() as QueueProvider;
							bool flag5 = queueProvider != null;
							if (flag5)
							{
								num = new int?(queueProvider.Regular);
							}
						}
						else
						{
							num = new int?(base.Regular);
						}
						// flag6 is CloneDatabase for this block's channel; a null channel counts
						// as false. flag7 is CloneDatabase for any Channel regular.
						bool flag6 = num != null && this.soloBus.CloneDatabase(num.Value);
						bool flag7 = AssignerRegularityHelper.AllRegulars(AssignerRegularity.Channel).Any(new Func<int, bool>(this.soloBus.CloneDatabase));
						// Example: active function on, CloneDatabase true for channel 5 but false
						// for this channel 3, so the bus master is added. If it holds for channel
						// 3 itself, holds for no channel, or the active function is off, the
						// master is removed.
						bool flag8 = this.soloBusActiveFunction.CurrentBoolValue.BoolValue && flag7 && !flag6;
						if (flag8)
						{
							bool flag9 = !this.linkedToSoloBus;
							if (flag9)
							{
								this.linkedToSoloBus = true;
								this.faderDimGrouping.AddMaster(this.soloBusMasterFunction, true, false);
							}
						}
						else
						{
							bool flag10 = this.linkedToSoloBus;
							if (flag10)
							{
								this.linkedToSoloBus = false;
								this.faderDimGrouping.RemoveMaster(this.soloBusMasterFunction, false);
							}
						}
					}
				}
			}
		}
		public QueueProvider(AssignerRegularity regularity, int regular, AutoSection autoSection, Path path, bool hasAutoDim) : base(regularity, regular, autoSection, ColourConstants.GetRegularityColour(regularity), false, false)
		{
this.autoDimEnabled = hasAutoDim;
this.followsBroadcastSoloMode = hasAutoDim;
this.gainBlock = (path.GetProcessingBlock(Path.ProcessingBlockType.Gain) as TemplateLoader);
// Called before the functions are created and stored below.
base.AddGroupAwareFunction();
this.faderDimFunction = new ConfigAttribute("FaderDim", regularity, regular, 0, this);
base.StoreFunction(this.faderDimFunction, null);
this.faderDimLevelFunction = new ActivatorConverter("FaderDimLevel", regularity, regular, 0, QueueProvider.DefaultDimLevel, this);
base.StoreFunction(this.faderDimLevelFunction, null);
bool flag = this.autoDimEnabled;
if (flag)
{
	this.soloBusActiveFunction = new IconType("SoloBusActiveAutoFaderDim", regularity, regular, QueueProvider.AutoDimSoloBus, this);
	base.StoreFunction(this.soloBusActiveFunction, null);
	// Only set with auto-dim; otherwise soloBusActiveFunction and faderDimGrouping stay null, and
	// ProcessPage returns before reaching them.
	this.faderDimGrouping = (this.faderDimFunction.GenericGrouping as MasterSlaveGenericGrouping);
}
bool flag2 = this.followsBroadcastSoloMode;
if (flag2)
{
	TempestCentreSection.EarlyAccess.BroadcastSoloModeFunction.BroadcastSoloModeChanged += new EventHandler(this.OnBroadcastSoloModeChanged);
	// Applies the current broadcast solo mode at once; it comes after the dim functions exist
	// because ReducePlugin reads them.
	this.OnBroadcastSoloModeChanged(this, EventArgs.Empty);
}
bool flag3 = this.autoDimEnabled;
if (flag3)
{
	TempestCentreSection.CallWhenCentreSectionFullyCreated(new EventHandler(this.OnCentreSectionCreated));
}
		}
		static QueueProvider()
		{
Log = new SeverityTraceSource("FaderDimProcessingBlock");
DefaultDimLevel = new RealValueEventArgs(-10.0);
// Every block uses the same bus regular; ProcessPage rejects any other.
AutoDimSoloBus = 2;
		}
	}
}
