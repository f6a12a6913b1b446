/*
 * Drives a studio monitor from per-mode DomainSettings blocks. The base class builds one block per
 * mode through the factory lambda, the constructor subscribes to six functions in each block, and
 * each handler forwards a value to the monitor. The handlers ignore the sender and read from the
 * current settings block, so an event from any block acts on whichever block is current.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class AddinSet : TransmissionModeSettingsHandler
	{
		private readonly PackageAttribute cutCommand;
		private readonly PackageAttribute dimCommand;
		private readonly GroupResolver monitor;

		/// <summary>
		/// The handlers below assume the current block is a DomainSettings; the as-cast yields null
		/// otherwise.
		/// </summary>
		private DomainSettings Settings { get { return this.CurrentSettingsBlock as DomainSettings; } }

		/// <summary>
		/// As AssemblySet calls it: the path live source's settings blocks act on its studio monitor.
		/// </summary>
		public AddinSet(AssignerRegularity regularity, int regular, BookmarkToken studioMonitor)
			: base(regularity, regular, (mode, blockRegularity, blockInstance) => new DomainSettings(mode, blockRegularity, blockInstance, studioMonitor))
		{
			this.monitor = studioMonitor.DeployCommand;
			this.cutCommand = new PackageAttribute();
			this.dimCommand = new PackageAttribute();
			// Blocks of any other type are skipped and get no handlers.
			foreach (ComponentDesigner child in this.SettingSwitcher.SettingsBlocks)
			{
				DomainSettings settings = child as DomainSettings;
				if (settings != null)
				{
					this.Subscribe(settings);
				}
			}
		}

		private void Subscribe(DomainSettings settings)
		{
			settings.StudioMonitorSourceSelectInhibitFunction.containerInstance += this.OnSourceSelectInhibitChanged;
			settings.StudioMonitorApplyDefaultSourceSelectFunction.containerInstance += this.OnApplyDefaultSourceSelectChanged;
			settings.StudioMonitorDefaultSourceSelectFunction.containerInstance += this.OnDefaultSourceSelectChanged;
			settings.StudioMonitorCutFunction.containerInstance += this.OnCutChanged;
			settings.StudioMonitorDimFunction.containerInstance += this.OnDimChanged;
			settings.StudioMonitorTbInhibitFunction.containerInstance += this.OnTbInhibitChanged;
		}

		private void OnSourceSelectInhibitChanged(object sender, EventArgs e)
		{
			bool value = this.Settings.StudioMonitorSourceSelectInhibitFunction.DeployForm;
			this.monitor.PublishProcess(value);
		}

		private void OnApplyDefaultSourceSelectChanged(object sender, EventArgs e)
		{
			// Only a true apply flag pushes the stored default to the monitor; for example, with
			// the default at 3, FindOptions(3) is called, while switching the flag to false sends
			// nothing.
			if (this.Settings.StudioMonitorApplyDefaultSourceSelectFunction.DeployForm) { this.monitor.FindOptions(this.Settings.StudioMonitorDefaultSourceSelectFunction.ChangeTextFile); }
		}

		private void OnDefaultSourceSelectChanged(object sender, EventArgs e)
		{
		}

		private void OnCutChanged(object sender, EventArgs e)
		{
			bool value = this.Settings.StudioMonitorCutFunction.DeployForm;
			// The new cut state is handed to cutCommand along with the monitor's DisableQueue and
			// ReplaceNode members; dim below follows the same pattern with its own command object.
			this.cutCommand.AddCommand(value, this.monitor.DisableQueue, this.monitor.ReplaceNode);
		}

		private void OnDimChanged(object sender, EventArgs e)
		{
			bool value = this.Settings.StudioMonitorDimFunction.DeployForm;
			this.dimCommand.AddCommand(value, this.monitor.ReduceActivator, this.monitor.OrderProject);
		}

		private void OnTbInhibitChanged(object sender, EventArgs e)
		{
			bool value = this.Settings.StudioMonitorTbInhibitFunction.DeployForm;
			this.monitor.ClearTeltanex(value);
		}
	}
}
