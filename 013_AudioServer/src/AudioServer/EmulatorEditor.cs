/*
 * A boolean "in" switch whose value only takes effect while a Solo path is in use and that path is
 * not this function's own solo. ShowReference must be called to find that path, subscribe to its
 * InUse changes and apply the current state; until then pathInUse stays false. When the path
 * leaves use, the control is disabled and forced off. When it enters use, OpenAssembly is called
 * on the PageLoader for soloRegular. DeployPage is true only while the path is usable and the
 * switch is on.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
	internal class EmulatorEditor : BoolGenericFunction
	{
		private readonly PageLoader pageLoader;
		private readonly int soloRegular;
		/// <summary>
		/// Kept false whenever isOwnSolo is true, regardless of the path's InUse state.
		/// </summary>
		private bool pathInUse;
		private bool isOwnSolo;
		private bool isMastered;
		public PageLoader LoadPlugin
		{
			get
			{
				return this.pageLoader;
			}
		}
		public bool IsMastered
		{
			get
			{
				return this.isMastered;
			}
			set
			{
				this.isMastered = value;
			}
		}
		protected override void UpdateHardware()
		{
			this.pageLoader.OpenAssembly(this.soloRegular, false);
		}
		private void SetEnabled(bool enabled)
		{
			((DisableableAssignerFunction)base.GenericAssignerFunction).SetValidity(enabled);
		}
		public bool DeployPage()
		{
			return this.pathInUse && base.CurrentBoolValue.BoolValue;
		}
		private void OnPathInUseChanged(object sender, EventArgs e)
		{
			Path path = sender as Path;
			this.UpdatePathState(path);
		}
		private void UpdatePathState(Path path)
		{
			// Example: with regularity Solo, regular 3 and soloRegular 3, isOwnSolo is true, so
			// pathInUse is false, the control is disabled and the value is forced off.
			this.pathInUse = path.InUse && !this.isOwnSolo;
			this.SetEnabled(this.pathInUse);
			bool flag = !this.pathInUse;
			if (flag)
			{
				// Returns here so a path that is not in use never reaches UpdateHardware.
				this.SetValue(BoolValueEventArgs.False, false, default(FunctionNewValueOrigin));
				return;
			}
			this.UpdateHardware();
		}
		public void ShowReference()
		{
			Path path = ProcessStack.SelectQueue.FindPath(AssignerRegularity.Solo, this.soloRegular);
			path.InUseChanged += new EventHandler(this.OnPathInUseChanged);
			this.UpdatePathState(path);
		}
		public EmulatorEditor(string name, int regular, AssignerRegularity regularity, int soloRegular, BoolValueEventArgs initialValue, PageLoader loader) : base(initialValue, false)
		{
base.SetFunctions(new ToolbarSerializer(name, regularity, regular, soloRegular, StandardLegends.InLegends, this), new SnapshotStorageGenericStorage(this, loader.AutoSection, null), new NoGenericGrouping(this));
bool isLiveFamily = Options.Options.IsLiveFamily;
if (isLiveFamily)
{
	// Only created for the live family; no reference to it is kept.
	new LegacyLoadOnlyShowfileStorageGenericStorage(this);
}
this.pageLoader = loader;
this.soloRegular = soloRegular;
this.IsMastered = false;
// True only when this function sits on the Solo regularity at the same regular it watches.
this.isOwnSolo = (regularity == AssignerRegularity.Solo && regular == soloRegular);
		}
	}
}
