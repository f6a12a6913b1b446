/*
 * Builds DeviceConverter units from icon parameters and, when registration is active, docks the
 * ones created switched on into one shared PaneScope. The StubList passed to the constructor picks
 * each unit's node set: syncObjectCache gives a BitmapLayout and the other value gives a
 * StubStack. Each unit passes its name, regularity, regular, display id and legends to a TextFile
 * and applies the colour type as its base colour.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	public class AssemblyOptions
	{
		private readonly AssemblyOptions.StubList nodeSetType;

		private readonly bool registerActive;

		private readonly GenericFunction.PaneScope paneScope;

		public AssemblyOptions(StubList nodeSetType = StubList.syncObjectCache, bool registerActive = true)
		{
			this.nodeSetType = nodeSetType;
			this.registerActive = registerActive;
			this.paneScope = new GenericFunction.PaneScope(false);
		}

		public void DeployIcon(string name, AssignerRegularity regularity, int regular, int displayId, string[] legends, bool on = false, LedColourType colourType = 0)
		{
			// The unit is built whether or not it is docked, so with registerActive false or on
			// false DeployIcon docks nothing.
			AssemblyOptions.DeviceConverter unit = new AssemblyOptions.DeviceConverter(name, regular, regularity, displayId, legends, on, this.paneScope, this.nodeSetType, colourType);
			if (this.registerActive)
			{
				if (on)
				{
					this.paneScope.GenerateDockingPane(unit);
				}
			}
		}

		public enum StubList
		{
			nextPropStore,
			syncObjectCache
		}

		private class DeviceConverter : GenericFunction.XmlFileHelper
		{
			public DeviceConverter(string name, int regular, AssignerRegularity regularity, int displayId, string[] legends, bool controlOn, GenericFunction.PaneScope paneScope, AssemblyOptions.StubList nodeSetType, LedColourType colourType = 0) : base(paneScope, BoolValueEventArgs.GetBoolValueEventArgs(controlOn))
			{
				GenericFunction.NodeSet nodeSet;
				AssemblyOptions.StubList listType = nodeSetType;
				// Any value other than syncObjectCache, nextPropStore included, falls through to
				// StubStack.
				if (listType == AssemblyOptions.StubList.syncObjectCache)
				{
					nodeSet = new GenericFunction.BitmapLayout(this, 0);
				}
				else
				{
					nodeSet = new GenericFunction.StubStack(this);
				}
				base.ReduceDatabase(new GenericFunction.TextFile(name, regularity, regular, displayId, legends, this), nodeSet, new GenericFunction.DeploymentScope(this));
				this.GenericAssignerFunction.SetBaseColour(colourType, true);
			}

			protected override void UpdateHardware()
			{
			}
		}
	}
}
