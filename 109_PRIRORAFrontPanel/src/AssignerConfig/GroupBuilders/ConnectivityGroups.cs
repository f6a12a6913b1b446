/*
 * Builds the console-wide connectivity screen: a control tree with MainRemoteGroup and
 * ConnActiveGroup sub-groups, and a function group with two sub-areas that can be swapped at
 * runtime. For each sub-area two alternative function groups are built, and only the one named
 * from the current setting is attached at a named swap point. BuildHelperFunctions subscribes to
 * the connectivity-mode and connection-active settings. On each change a handler finds the
 * ConnectivityFunctions group through GroupManager and swaps in the id chosen from the new value.
 * Those ids must keep the names, PerConsole regularity and zero indices used when the groups are
 * built, or the lookup and swap miss.
 */
using System;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
	internal class ConnectivityGroups : GroupBuilder
	{
		protected override void BuildControlGroups()
		{
			BuildConnectivityControlGroups();
		}

		protected override void BuildFunctionGroups()
		{
			BuildConnectivityFunctionGroups();
		}

		private void BuildConnectivityControlGroups()
		{
			ControlGroup connectivityControlGroup = new ControlGroup("ConnectivityControls", AssignerRegularity.PerConsole, 0, 0);
			connectivityControlGroup.AddControl("MainButton");
			connectivityControlGroup.AddControl("RemoteButton");
	
			connectivityControlGroup.AddControl("FullAdapterConfigurationList");
			connectivityControlGroup.AddControl("FullAdapterConnectionList");
			connectivityControlGroup.AddControl("Lan.SelectedAdapterName");
			connectivityControlGroup.AddControl("HideButton");
	
			connectivityControlGroup.AddControl("ControllerConnections");
			connectivityControlGroup.AddControl("ControllersInput");
	
			// This sub-group gets thirteen controls, the same count as the entries in each
			// MainRemoteGroup function alternative.
			ControlGroup mainRemoteControlGroup = new ControlGroup("MainRemoteGroup", AssignerRegularity.PerConsole, 0, 0);
			connectivityControlGroup.AddControlGroup(mainRemoteControlGroup);
	
			mainRemoteControlGroup.AddControl("ConsolePassword");
			mainRemoteControlGroup.AddControl("RemoteConnections");
			mainRemoteControlGroup.AddControl("ConnectionCommandInput");
			mainRemoteControlGroup.AddControl("DantePrimary.SelectedAdapterName");
			mainRemoteControlGroup.AddControl("DanteSecondary.SelectedAdapterName");
			mainRemoteControlGroup.AddControl("Lan.SubnetValidationInfo");
			mainRemoteControlGroup.AddControl("DantePrimary.SubnetValidationInfo");
			mainRemoteControlGroup.AddControl("DanteSecondary.SubnetValidationInfo");
	
			mainRemoteControlGroup.AddControl("SyncToRemote1");
			mainRemoteControlGroup.AddControl("SyncToRemote2");
			mainRemoteControlGroup.AddControl("EnableAutoAuthorise");
	
			mainRemoteControlGroup.AddControl("TargetIPAddress");
			mainRemoteControlGroup.AddControl("AudioServerPort");
	
			// Controls for the showfile status area; its function side is switched by the
			// connection-active setting.
			ControlGroup activeControlGroup = new ControlGroup("ConnActiveGroup", AssignerRegularity.PerConsole, 0, 0);
			connectivityControlGroup.AddControlGroup(activeControlGroup);
			activeControlGroup.AddControl("ShowfileStatus").AddControl("ShowfileName");
		}

		private void BuildConnectivityFunctionGroups()
		{
			FunctionGroup connectivityFunctionGroup = new FunctionGroup("ConnectivityFunctions", AssignerRegularity.PerConsole, 0, 0);
			// Console-wide functions that stay in place in both modes, unlike the two swappable
			// sub-areas added below.
			connectivityFunctionGroup.AddFunction("Connectivity Main");
			connectivityFunctionGroup.AddFunction("Connectivity Remote");

			GroupBuilderNetworkLocationHelpers.AddFunction(connectivityFunctionGroup, "AdaptersList", null, null, null, AssignerFunctionLocation.Here);
			GroupBuilderNetworkLocationHelpers.AddFunction(connectivityFunctionGroup, "AdaptersConnectionStatusList", null, null, null, AssignerFunctionLocation.Here);
			GroupBuilderNetworkLocationHelpers.AddFunction(connectivityFunctionGroup, "Lan AdapterSelection", null, null, null, AssignerFunctionLocation.Here);
			GroupBuilderNetworkLocationHelpers.AddFunction(connectivityFunctionGroup, "Connectivity Hide", null, null, null, AssignerFunctionLocation.Here);

			GroupBuilderNetworkLocationHelpers.AddFunction(connectivityFunctionGroup, "ControllerConnFunc", null, null, null, AssignerFunctionLocation.Here);
			GroupBuilderNetworkLocationHelpers.AddFunction(connectivityFunctionGroup, "Controller Set", null, null, null, AssignerFunctionLocation.Here);
	
			// Each call builds its alternatives and attaches only the one that matches the current
			// setting at its swap point.
			BuildMainRemoteGroups(connectivityFunctionGroup);
			BuildConnectionActiveGroups(connectivityFunctionGroup);
		}

		private void BuildMainRemoteGroups(FunctionGroup parent)
		{
			// If we are in remote mode, show two extra functions for socket client IP and port.
			FunctionGroup remoteFunctionGroup = new FunctionGroup("MainRemoteGroup.Remote", AssignerRegularity.PerConsole, 0, 0);
			// Remote alternative with thirteen entries in all; NoFunctionId pads positions that
			// have no function here, so the list is as long as the Main alternative.
			remoteFunctionGroup.AddFunction(NoFunctionId);
			remoteFunctionGroup.AddFunction("FrontPanelServerList");
			remoteFunctionGroup.AddFunction("FrontPanelConnectivityCommand");

			// These eight pads sit where Main has the two adapter selections, the three subnet
			// infos, the two syncs and auto-accept.
			remoteFunctionGroup.AddFunction(NoFunctionId);
			remoteFunctionGroup.AddFunction(NoFunctionId);
			remoteFunctionGroup.AddFunction(NoFunctionId);
			remoteFunctionGroup.AddFunction(NoFunctionId);
			remoteFunctionGroup.AddFunction(NoFunctionId);
			remoteFunctionGroup.AddFunction(NoFunctionId);
			remoteFunctionGroup.AddFunction(NoFunctionId);
			remoteFunctionGroup.AddFunction(NoFunctionId);

            // These two take the last two positions, where Main has an empty slot and the
            // information-service provider.
            remoteFunctionGroup.AddFunction("IpForIInformationPort", location: AssignerFunctionLocation.Here);
			remoteFunctionGroup.AddFunction("LiveAudioServerIInformationPort", location: AssignerFunctionLocation.Here);
	
			FunctionGroup mainFunctionGroup = new FunctionGroup("MainRemoteGroup.Main", AssignerRegularity.PerConsole, 0, 0);
			// We're going to swap over the whole group based on 'Main' or 'Remote' at runtime.
			// This way we don't have to enter and leave this function screen when the mode changes.
			mainFunctionGroup.AddFunction("Connectivity Server Password", location: AssignerFunctionLocation.Here);
			mainFunctionGroup.AddFunction("AudioServerClientList", location: AssignerFunctionLocation.Here);
			mainFunctionGroup.AddFunction("AudioServerConnectivityCommand", location: AssignerFunctionLocation.Here);
			mainFunctionGroup.AddFunction("DantePrimary AdapterSelection", location: AssignerFunctionLocation.Here);
			mainFunctionGroup.AddFunction("DanteSecondary AdapterSelection", location: AssignerFunctionLocation.Here);
			mainFunctionGroup.AddFunction("Lan.SubnetValidationInfo", location: AssignerFunctionLocation.Here);
			mainFunctionGroup.AddFunction("DantePrimary.SubnetValidationInfo", location: AssignerFunctionLocation.Here);
			mainFunctionGroup.AddFunction("DanteSecondary.SubnetValidationInfo", location: AssignerFunctionLocation.Here);
	
			// The same function is added twice and differs only in the index 1 or 2, one for each
			// SyncToRemote control.
			mainFunctionGroup.AddFunction("Sync Remote Front Panel", null, null, 1, AssignerFunctionLocation.Here);
			mainFunctionGroup.AddFunction("Sync Remote Front Panel", null, null, 2, AssignerFunctionLocation.Here);
			mainFunctionGroup.AddFunction("Auto Accept Slot", AssignerRegularity.PerConsole, 1, null, AssignerFunctionLocation.Here);
	
			// This slot should be empty.
			mainFunctionGroup.AddFunction(NoFunctionId);
			// Provider of IInformationService.
			mainFunctionGroup.AddFunction("LiveAudioServer-PRIRORA.NetworkDatabaseLib.IInformationService", AssignerRegularity.PerConsole, null, null, AssignerFunctionLocation.Here);
	
	
			// Only the name picked from the current mode is passed here. The later swap refers to
			// the group by an id built from that name with PerConsole and zero indices, which
			// matches the constructors above.
			parent.AddFunctionGroup(GetMainRemoteGroupFromConnectivityMode(),
				swapPoint: "MainRemoteSwapPoint");
		}

		private void BuildConnectionActiveGroups(FunctionGroup parent)
		{
			// Off pads both positions with NoFunctionId, so the two showfile positions keep their
			// places but carry nothing while the connection is inactive.
			FunctionGroup offFunctionGroup = new FunctionGroup("ConnectionActiveGroup.Off", AssignerRegularity.PerConsole, 0, 0);
			offFunctionGroup.AddFunction(NoFunctionId);
			offFunctionGroup.AddFunction(NoFunctionId);

			FunctionGroup onFunctionGroup = new FunctionGroup("ConnectionActiveGroup.On", AssignerRegularity.PerConsole, 0, 0);
			// On fills the same two positions with the showfile status and path functions.
			onFunctionGroup.AddFunction("ShowfileCommandStatus", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
			onFunctionGroup.AddFunction("CurrentShowfilePath", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

			parent.AddFunctionGroup(GetGroupNameFromConnectionActiveStatus(), swapPoint: "ConnActiveSwapPoint");
		}

		protected override void BuildHelperFunctions()
		{
            // Each call adds one more handler to each setting's ValueChanged event, and nothing
            // here removes them.
            ConnectivityModeSettingViewer.TheSettingsViewer.CurrentMode.ValueChanged += CurrentModeOnValueChanged;
            ConnectionActiveSettingViewer.TheSettingsViewer.ConnectionActiveSetting.ValueChanged += ConnectionActiveOnValueChanged;
		}

		private void ConnectionActiveOnValueChanged(object sender, EventArgs eventArgs)
		{
			FunctionGroupId newGroupId = new FunctionGroupId(GetGroupNameFromConnectionActiveStatus(), AssignerRegularity.PerConsole, 0, 0);
			// The parent is found by rebuilding the id used in BuildConnectivityFunctionGroups, so
			// that name and those indices must stay identical.
			FunctionGroup mainFunctionGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(new FunctionGroupId("ConnectivityFunctions", AssignerRegularity.PerConsole, 0, 0));
			// Swap receives the swap-point name and the id for the new value, for example the On
			// group once the setting reads true.
			mainFunctionGroup.Swap("ConnActiveSwapPoint", newGroupId);
		}

		private void CurrentModeOnValueChanged(object sender, EventArgs eventArgs)
		{
			FunctionGroupId newId = new FunctionGroupId(GetMainRemoteGroupFromConnectivityMode(), AssignerRegularity.PerConsole, 0, 0);
			FunctionGroup mainFunctionGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(new FunctionGroupId("ConnectivityFunctions", AssignerRegularity.PerConsole, 0, 0));
			// Same pattern for the mode: MainSurface gives the Main group id, and any other mode
			// gives the Remote one.
			mainFunctionGroup.Swap("MainRemoteSwapPoint", newId);
		}

		private string GetGroupNameFromConnectionActiveStatus()
		{
		    // A false setting selects Off and a true one selects On, both at build time and in the
		    // change handler.
		    if (!ConnectionActiveSettingViewer.TheSettingsViewer.ConnectionActiveSetting.GetBoolValue())
				return "ConnectionActiveGroup.Off";

			return "ConnectionActiveGroup.On";
		}

        string GetMainRemoteGroupFromConnectivityMode()
		{
            // Only MainSurface maps to Main; every other ConnectivityMode value falls through to
            // Remote.
            if (ConnectivityModeSettingViewer.TheSettingsViewer.CurrentMode.GetValue() == ConnectivityMode.MainSurface)
				return "MainRemoteGroup.Main";
					
			return "MainRemoteGroup.Remote";
		}
	}
}
