/*
 * Offers four LED switches that choose what the external screen shows (none, overview, automation
 * or effects) and binds them in an assigner scope given by the caller.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.FrontPanel.Data
{
  public sealed class ExternalScreenSetupViewModel : ContainerViewModel, ILoadsInAssignerScope
  {
    public ExternalScreenSetupViewModel()
    {
      // Properties are assigned inside the call, so the children are the same instances that
      // LoadInScope binds.
      AddChildren(SelectNone = new LedSwitchAssignerControlViewModel(),
                  SelectOverview = new LedSwitchAssignerControlViewModel(),
                  SelectAutomation = new LedSwitchAssignerControlViewModel(),
                  SelectEffects = new LedSwitchAssignerControlViewModel());
    }

    public LedSwitchAssignerControlViewModel SelectNone { get; private set; }

    public LedSwitchAssignerControlViewModel SelectOverview { get; private set; }

    public LedSwitchAssignerControlViewModel SelectAutomation { get; private set; }

    public LedSwitchAssignerControlViewModel SelectEffects { get; private set; }

    public void LoadInScope(AssignerScope assignerScope)
    {
      // Passes the scope explicitly to Extensions.BuildAssignerControls. The bound names end in
      // Screen and differ from the property names, so renaming a property leaves its binding
      // unchanged.
      Extensions.BuildAssignerControls(
        assignerScope,
        new Dictionary<IBuildsAssignerControl, string>
          {
            { SelectNone, "NoneScreen" },
            { SelectOverview, "OverviewScreen" },
            { SelectAutomation, "AutomationScreen" },
            { SelectEffects, "EffectsScreen" },
          });
    }
  }
}
