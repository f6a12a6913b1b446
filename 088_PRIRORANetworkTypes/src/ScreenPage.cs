/*
 * Item indices for the screen page menus (root, setup, setup options, file manager, system power
 * and tools), plus one flat list of softkey selections across those menus. The softkey list
 * numbers its items independently of the menu enums, so converting between them must go by name,
 * not by value.
 */
namespace PRIRORA.NetworkTypes
{
	public enum ScreenPageMenuSetupSystemPowerItem {
		Power = 0,
		System = 1
	}

	public enum ScreenPageMenuRootItem {
		ChannelView = 0,
		Setup = 1,
		Automation = 2,
		Overview = 3,
		Effects = 4,
		Matrix = 5,
		ScreenQuery = 6,
		Tools = 7
	}

	public enum ScreenPageMenuSetupFileManagerItem {
		Showfiles = 0,
		PatchManager = 1,
		Presets = 2
	}

	/// <summary>
	/// Explicit values give each item's position in the setup menu; the softkey list has no Options
	/// or SystemPower entry and orders the others differently.
	/// </summary>
	public enum ScreenPageMenuSetupItem {
		Options = 0,
		ConsoleConfiguration = 1,
		IO = 2,
		MelleNor = 3,
		FileManager = 4,
		LayerManager = 5,
		SystemPower = 6
	}

	public enum ScreenPageMenuSetupOptionsItem {
		Console = 0,
		System = 1,
		Surface = 2,
		User = 3,
		UserKeys = 4,
		Remote = 5,
		Network = 6,
		Daw = 7,
		ExternalControl = 8
	}

	public enum ScreenPageMenuToolsItem {
		TalkbackGroups = 0,
		SignalSwitcher = 1,
		EventManager = 2
	}

	/// <summary>
	/// Values are implicit, starting at 0 with the reset entry, so root items run from 1 to 8
	/// (ChannelView is 1 here but 0 in ScreenPageMenuRootItem). Inserting a member anywhere shifts
	/// every later value.
	/// </summary>
	public enum ScreenPageSoftkeyMenuSelection {
		ScreenPageResetMenuSelection,
		ScreenPageMenuRootItemChannelView,
		ScreenPageMenuRootItemSetup,
		ScreenPageMenuRootItemAutomation,
		ScreenPageMenuRootItemOverview,
		ScreenPageMenuRootItemEffects,
		ScreenPageMenuRootItemMatrix,
		ScreenPageMenuRootItemScreenQuery,
		ScreenPageMenuRootItemTools,
		ScreenPageFullSetupItemConsoleConfiguration,
		ScreenPageFullSetupItemLayerManager,
		ScreenPageFullSetupItemIO,
		ScreenPageFullSetupItemMelleNor,
		ScreenPageFullSetupItemFileManager,
		ScreenPageFullSetupOptionsItemConsole,
		ScreenPageFullSetupOptionsItemSystem,
		ScreenPageFullSetupOptionsItemSurface,
		ScreenPageFullSetupOptionsItemUser,
		ScreenPageFullSetupOptionsItemUserKeys,
		ScreenPageFullSetupOptionsItemRemote,
		ScreenPageFullSetupOptionsItemNetwork,
		ScreenPageFullSetupOptionsItemDaw,
		ScreenPageFullSetupOptionsItemExternalControl,
		/// <summary>
		/// File manager entries run PatchManager, Presets, Showfiles, unlike
		/// ScreenPageMenuSetupFileManagerItem, where Showfiles is 0.
		/// </summary>
		ScreenPageFullSetupFileManagerItemPatchManager,
		ScreenPageFullSetupFileManagerItemPresets,
		ScreenPageFullSetupFileManagerItemShowfiles,
		ScreenPageFullToolsItemTalkbackGroups,
		ScreenPageFullToolsItemSignalSwitcher,
		ScreenPageFullToolsItemEventManager
	}
}
