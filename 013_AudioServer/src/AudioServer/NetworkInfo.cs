/*
 * Shares a master meter graph's prepared display data with its slaves. For master regularities
 * only, CollatePrepareData fills a RegularityRegularMeterGraphPrepareEventArgs with this control's
 * regularity and regular and then calls the base. It then copies that same object to the
 * MasterGraphAssignerFunction of every slave StoreLoader and asks each to re-prepare its controls.
 * A change in the slave groups repeats the copy.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.CentreSectionLib;
using System.Linq;

namespace AudioServer
{
	internal class NetworkInfo : DriveConverter
	{
		private void OnSlaveGroupsChanged(object sender, EventArgs e)
		{
			this.UpdateSlaveGraphs();
		}
		protected override void CollatePrepareData()
		{
			// Non-master regularities skip both the base collation and the slave update.
			bool flag = AssignerRegularityHelper.IsMasterRegularity(base.Regularity);
			if (flag)
			{
				// Created on the first collation and reused afterwards.
				bool flag2 = base.PrepareData == null;
				if (flag2)
				{
					base.PrepareData = new RegularityRegularMeterGraphPrepareEventArgs();
				}
				RegularityRegularMeterGraphPrepareEventArgs regularityRegularMeterGraphPrepareEventArgs = base.PrepareData as RegularityRegularMeterGraphPrepareEventArgs;
				regularityRegularMeterGraphPrepareEventArgs.Regularity = base.Regularity;
				regularityRegularMeterGraphPrepareEventArgs.Regular = base.Regular;
				base.CollatePrepareData();
				this.UpdateSlaveGraphs();
			}
		}
		private void UpdateSlaveGraphs()
		{
			// OfType skips slave blocks that are not StoreLoaders; every StoreLoader receives the
			// same PrepareData instance, not a copy.
			foreach (StoreLoader storeLoader in this.variableAvailableAndcurrentKeywords.GetSlaveBlocks().OfType<StoreLoader>())
			{
				storeLoader.MasterGraphAssignerFunction.PrepareData = base.PrepareData;
				storeLoader.MasterGraphAssignerFunction.PrepareAllControls(default(PRIRORA.AssignerLib.AssignableFunction.PrepareDisplayAction));
			}
		}
		public NetworkInfo(string name, AssignerRegularity regularity, int regular, int index, ControlInfo controlInfo) : base(name, regularity, regular, index, controlInfo, 0, DisplayAs.MeterGraph)
		{
// Only masters subscribe, which matches the master-only check in CollatePrepareData.
bool flag = AssignerRegularityHelper.IsMasterRegularity(regularity);
if (flag)
{
	this.variableAvailableAndcurrentKeywords.SlaveGroupsChangedEvent += new EventHandler(this.OnSlaveGroupsChanged);
}
		}
	}
}
