/*
 * Exposes the screen page menu as nineteen assigner controls: seventeen LED switches for selecting
 * pages and setup sub-pages, an enum control for the menu's root item and an enum-value control
 * for the selected setup option. The constructor creates them and registers them as children. Load
 * then binds each one to a name in an assigner scope that it builds itself from a fixed
 * regularity, rather than taking a scope from a caller as the route and external screen view
 * models do. SwitchToChannelView drives the root item control directly.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.FrontPanel.Data
{
  public class ScreenPageMenuViewModel : ContainerViewModel
  {
    /// <summary>
    /// The one regularity for every control in this menu. Load passes it both as the scope's
    /// Regularity and, through AssignerRegularityHelper.Min, as its Regular value.
    /// </summary>
    const AssignerRegularity Regularity = AssignerRegularity.NotSet;

    public ScreenPageMenuViewModel()
    {
      // Properties are assigned inside the call, so each registered child is the same instance
      // that Load later binds.
      AddChildren(SelectChannelView = new LedSwitchAssignerControlViewModel(),
                  SelectAutomation = new LedSwitchAssignerControlViewModel(),
                  SelectOverview = new LedSwitchAssignerControlViewModel(),
                  SelectEffects = new LedSwitchAssignerControlViewModel(),
                  SelectMatrix = new LedSwitchAssignerControlViewModel(),
                  SelectMixSelect = new LedSwitchAssignerControlViewModel(),
                  SelectScreenQuery = new LedSwitchAssignerControlViewModel(),
                  SelectSetup = new LedSwitchAssignerControlViewModel(),
                  SelectSetupOptions = new LedSwitchAssignerControlViewModel(),
                  SelectSetupConsoleConfig = new LedSwitchAssignerControlViewModel(),
                  SelectSetupIO = new LedSwitchAssignerControlViewModel(),
                  SelectSetupMelleNor = new LedSwitchAssignerControlViewModel(),
                  SelectSetupShowfiles = new LedSwitchAssignerControlViewModel(),
                  SelectSetupPresets = new LedSwitchAssignerControlViewModel(),
                  SelectSetupLayerManager = new LedSwitchAssignerControlViewModel(),
                  SelectSetupSystem = new LedSwitchAssignerControlViewModel(),
                  SelectSetupPower = new LedSwitchAssignerControlViewModel(),
                  SelectedRootItem = new EnumAssignerControlViewModel<ScreenPageMenu.ScreenPageMenuRootItem>(),
                  SelectedSetupOption = new EnumValueAssignerControlViewModel());
    }

    public LedSwitchAssignerControlViewModel SelectChannelView
    {
      get;
      private set;
    }

    public LedSwitchAssignerControlViewModel SelectAutomation
    {
      get;
      private set;
    }

    public LedSwitchAssignerControlViewModel SelectOverview
    {
      get;
      private set;
    }

    public LedSwitchAssignerControlViewModel SelectEffects
    {
      get;
      private set;
    }

    public LedSwitchAssignerControlViewModel SelectMatrix
    {
      get;
      private set;
    }

    public LedSwitchAssignerControlViewModel SelectMixSelect
    {
      get;
      private set;
    }

    public LedSwitchAssignerControlViewModel SelectScreenQuery
    {
      get;
      private set;
    }

    public LedSwitchAssignerControlViewModel SelectSetup
    {
      get;
      private set;
    }

    public LedSwitchAssignerControlViewModel SelectSetupOptions
    {
      get;
      private set;
    }

    public LedSwitchAssignerControlViewModel SelectSetupConsoleConfig
    {
      get;
      private set;
    }

    public LedSwitchAssignerControlViewModel SelectSetupIO
    {
      get;
      private set;
    }

    public LedSwitchAssignerControlViewModel SelectSetupMelleNor
    {
      get;
      private set;
    }

    public LedSwitchAssignerControlViewModel SelectSetupShowfiles
    {
      get;
      private set;
    }

    public LedSwitchAssignerControlViewModel SelectSetupPresets
    {
      get;
      private set;
    }

    public LedSwitchAssignerControlViewModel SelectSetupLayerManager
    {
      get;
      private set;
    }

    public LedSwitchAssignerControlViewModel SelectSetupSystem
    {
      get;
      private set;
    }

    public LedSwitchAssignerControlViewModel SelectSetupPower
    {
      get;
      private set;
    }

    /// <summary>
    /// This control is typed to the ScreenPageMenuRootItem enum, unlike SelectedSetupOption.
    /// </summary>
    public EnumAssignerControlViewModel<ScreenPageMenu.ScreenPageMenuRootItem> SelectedRootItem
    {
      get;
      private set;
    }

    /// <summary>
    /// Bound as ScreenPageSetupOptionsItemCtrl; its control type takes no enum type parameter.
    /// </summary>
    public EnumValueAssignerControlViewModel SelectedSetupOption
    {
      get;
      private set;
    }

    public override void Load()
    {
      // base.Load runs before the controls are bound, so container-level loading happens before
      // binding.
      base.Load();

      // A new scope is built on every Load call rather than stored. Most names equal the property
      // names, but the last two differ: SelectedRootItem is bound as SelectScreenPageMenuRootItem
      // and SelectedSetupOption as ScreenPageSetupOptionsItemCtrl. Renaming a property therefore
      // does not change its binding, but renaming a string does.
      new AssignerScope { Regularity = Regularity, Regular = AssignerRegularityHelper.Min(Regularity) }.BuildAssignerControls(
        new Dictionary<IBuildsAssignerControl, string>
          {
            { SelectChannelView, "SelectChannelView" },
            { SelectAutomation, "SelectAutomation" },
            { SelectOverview, "SelectOverview" },
            { SelectEffects, "SelectEffects" },
            { SelectMatrix, "SelectMatrix" },
            { SelectMixSelect, "SelectMixSelect" },
            { SelectScreenQuery, "SelectScreenQuery" },
            { SelectSetup, "SelectSetup" },
            { SelectSetupOptions, "SelectSetupOptions" },
            { SelectSetupConsoleConfig, "SelectSetupConsoleConfig" },
            { SelectSetupIO, "SelectSetupIO" },
            { SelectSetupMelleNor, "SelectSetupMelleNor" },
            { SelectSetupShowfiles, "SelectSetupShowfiles" },
            { SelectSetupPresets, "SelectSetupPresets" },
            { SelectSetupLayerManager, "SelectSetupLayerManager" },
            { SelectSetupSystem, "SelectSetupSystem" },
            { SelectSetupPower, "SelectSetupPower" },
            { SelectedRootItem, "SelectScreenPageMenuRootItem" },
            { SelectedSetupOption, "ScreenPageSetupOptionsItemCtrl" },
          });
    }

    /// <summary>
    /// Asks for the channel view as the menu's root item, as the channel view switch does.
    /// </summary>
    public void SwitchToChannelView()
    {
      // Goes through the root item control instead of SelectChannelView, so the request uses the
      // enum binding named SelectScreenPageMenuRootItem.
      SelectedRootItem.RequestSetValue(ScreenPageMenu.ScreenPageMenuRootItem.ChannelView);
    }
  }
}
