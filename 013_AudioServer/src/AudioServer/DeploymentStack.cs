/*
 * Boolean generic function whose constructor wires a switch assigner, snapshot storage that
 * notifies through the control manager's automation section, and no grouping. Each base-class call
 * to UpdateHardware is turned into the window event rather than direct output. The explicit
 * ResourceOptions.InsertSymbol entry point calls the base RefreshHardware.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{

    using System;

    using PRIRORA.AutomationNotifierLib;

    internal class DeploymentStack : BoolGenericFunction, ResourceOptions
  {
    protected readonly ControlManager color;

    public DeploymentStack(
      string lockCache,
      AssignerRegularity lastLog,
      int userDataMap,
      int parentPath,
      string[] currentTimer,
      BoolValueEventArgs pathAvailable,
      ControlManager userDataHeader)
      : base(pathAvailable, false)
    {
      this.color = userDataHeader;
      this.SetFunctions((GenericAssignerFunction) new SwitchGenericAssignerFunction(lockCache, lastLog, userDataMap, parentPath, currentTimer, (GenericFunction) this), (GenericStorage) new SnapshotStorageGenericStorage((GenericFunction) this, (IAutomationNotifier) userDataHeader.AutoSection), (GenericGrouping) new NoGenericGrouping((GenericFunction) this));
    }

    public event EventHandler window;

    private void OrderPackage()
    {
      // Copying the delegate first means an unsubscribe between the null check and the call cannot
      // leave a null to invoke.
      EventHandler eventHandler = this.window;
      if (eventHandler == null)
        return;
      eventHandler((object) this, EventArgs.Empty);
    }

    public virtual bool SearchNetwork
    {
      get
      {
        // True only while this function's own value is on and the control manager reports
        // OpenCondition as true.
        return this.CurrentBoolValue.BoolValue && this.color.OpenCondition;
      }
    }

    void ResourceOptions.InsertSymbol()
    {
      this.RefreshHardware();
    }

    protected override void UpdateHardware()
    {
      this.OrderPackage();
    }
  }
}
