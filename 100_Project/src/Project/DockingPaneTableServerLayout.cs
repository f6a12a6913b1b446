/*
 * Component class for the project manager. The constructor picks a legacy or current component
 * type, LoadPage lists section names, and SearchPartition creates a GroupTreeServerLayout for each
 * element. DeployIcon sets up the Project Navigator, software-version tracking and drive-space
 * data. In DeployIcon, the legacy check on the component type decides whether the system data load
 * runs at the end.
 */
using PRIRORA.DataLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.NetworkDiscovery;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using System;
using System.Collections.Generic;


namespace Project
{
  #region Control class

  public class DockingPaneTableServerLayout : DatabaseProviderServerLayout
  {
    #region Default ctor

    public DockingPaneTableServerLayout(bool generateLegacyIcon) : base(generateLegacyIcon ? ComponentType.LegacyProject : ComponentType.AlsaLinectV2) { }

    #endregion

    #region Abstract Overrides

    /// <summary>
    /// A new list is built on each get, so callers may change the returned list without affecting
    /// later reads.
    /// </summary>
    public override List<string> LoadPage { get { return new List<string>() { "LegacyBeforeLoad", "InteropDisables", "Misc", "Monitoring", "PathProcessing", "Matrices", 
      "MuteGroup", "Fader", "Meter", "Project Snapshot", "Changes Snapshot", "Cue#", "Cue List", "Event List", "IO Configuration", "Routes", "Solo", "LegacyLoadOnly"
      };}}

    public override TemplateTableServerLayout SearchPartition(NodeSettingsServerLayout kindId, MenuScopeServerLayout element) { return new GroupTreeServerLayout(element, kindId.TheService); }
	
	public override void DeployIcon(MenuScopeServerLayout taskManager)
    {
      bool isLegacyProj = taskManager.Details.Type == ComponentType.LegacyProject;

      // get the UI initialised
      ProjectManagerServerLayout projNavigator = new ProjectManagerServerLayout("Project Navigator", AssignerRegularity.Normal, 0, 0, new ProjectManagerServerLayout.ConfigLoaderServerLayout());
      projNavigator.ResolveView();

      // Get updates on current SW version
      StubProviderServerLayout.ServerListServerLayout swVersionData = new StubProviderServerLayout.ServerListServerLayout();
      // AllocateDatabase is attached to activeFont before the object is handed to Assigner under
      // "ControlSoftwareVersionData".
      swVersionData.activeFont += Singleton<StubProviderServerLayout>.Instance.AllocateDatabase;
      Assigner.TheAssigner.AssignByName(swVersionData, "ControlSoftwareVersionData", AssignerRegularity.Normal, 0, 0);

      // get HD Space
      new AssemblyListServerLayout("System Drive Space");

      if (!isLegacyProj) // Legacy projs don't use SMS So, this cmd would cause a nullrefexeption
      {
        // Done factory setup, now load system data into it
        Singleton<StubProviderServerLayout>.Instance.Server.BackgroundCtrl.NavigateDialog();
      }
    }
    
    #endregion
  }
  #endregion
}
