/*
 * Two function wrappers for a setting block. DeviceResolver narrows its base class's SearchNetwork
 * with an extra flag and forwards the ResourceOptions.InsertSymbol call to RefreshHardware.
 * DockingPaneType wraps an enum-valued generic function and wires it to a ConditionFactory when it
 * is constructed. It raises its rootContainer event in two cases: when asked through
 * AspectManager, or after a hardware update while the factory reports ChangeActivity.
 */
namespace AudioServer
{
    using System;

    using PRIRORA.NetworkTypes;

    #region Device Resolver
    internal class DeviceResolver : SelectionScope, ResourceOptions
    {
		public DeviceResolver(string lockCache, AssignerRegularity lastLog, int userDataMap, int parentPath, string[] currentTimer, BoolValueEventArgs pathAvailable, ConditionFactory userDataHeader) : base(lockCache, lastLog, userDataMap, parentPath, currentTimer, pathAvailable, userDataHeader)
		{
		}

        public override bool SearchNetwork
        {
            get
            {
                // True only when the base condition holds and ClearNetwork is also set; either one
                // alone gives false.
                return base.SearchNetwork && rootUserData.ClearNetwork;
            }
        }

        void ResourceOptions.InsertSymbol()
        {
            base.RefreshHardware();
        }
    }
	#endregion
	#region Function
	internal class DockingPaneType<lockCache> :
        PRIRORA.GenericFunctionLib.EnumGenericFunction<lockCache>,
        AspectManager
        where lockCache : struct
    {
        public event EventHandler rootContainer;

        protected readonly ConditionFactory rootUserData;

        public DockingPaneType(string d, AssignerRegularity lastLog, int userDataMap, int parentPath, string[] currentTimer, ConditionFactory pathAvailable, EnumValueEventArgs<lockCache> userDataHeader, System.Collections.Generic.IEnumerable<lockCache> previousName = null) : base(userDataHeader, previousName, false)        {
            rootUserData = pathAvailable;
            // Installs three parts: an assigner that receives the incoming name, regularity,
            // numbers and timers with this instance as owner, snapshot storage keyed by the
            // factory's AutoSection, and no grouping.
            SetFunctions(new PRIRORA.GenericFunctionLib.EnumGenericAssignerFunction<lockCache>(d, lastLog, userDataMap, parentPath, currentTimer, this, DisplayAs.FunctionComboBox), new PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage(this, pathAvailable.AutoSection), new PRIRORA.GenericFunctionLib.NoGenericGrouping(this));
        }

        private void LoadDrive()
        {
            // Copies the delegate to a local first, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            EventHandler d = rootContainer;
            if (d != null)
            {
                d(this, EventArgs.Empty);
            }
        }

		public lockCache RemoveDatabase
		{
			get
			{
				return CurrentEnumValue.EnumValue;
            }
		}
		#endregion

        #region AspectManager Implementation

        void AspectManager.SortProcess()
        {
            LoadDrive();
        }

        #endregion

        #region Virtual

        protected override void UpdateHardware()
        {
            if (rootUserData.ChangeActivity)
            {
                LoadDrive();
            }
        }

        #endregion
    }
}
