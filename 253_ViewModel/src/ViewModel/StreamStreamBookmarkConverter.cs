/*
 * Lazily builds and caches a "Menu Select" tree of screen-page function items for
 * MenuSelectBranch. The getter takes a private lock, calls UpdateStub only while the cached root
 * is null, and returns the same root on every later call. UpdateStub fills the root with six
 * direct screen items, a Setup branch (an Options branch, four items and a File Manager branch)
 * and a Tools branch. Every leaf uses the ScreenPage regularity, zero for both indexes, the Screen
 * location, false and three nulls; only the label and function name vary.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
	/// <summary>
	/// Menu Selector Page.
	/// </summary>
	internal class StreamStreamBookmarkConverter : ContextFactoryBookmarkConverter
	{
		/// <summary>
		/// Holds the cached root. It stays null until the first MenuSelectBranch read, and is
		/// assigned only inside UpdateStub while the lock is held.
		/// </summary>
		private MenuListNode outputInstance = null;
		/// <summary>
		/// Serves only as the lock object for the lazy build, so concurrent first reads do not run
		/// UpdateStub twice.
		/// </summary>
		private readonly object userDataSet = new object();
		
		/// <summary>
		/// Initializes a new instance of the <see cref="StreamStreamBookmarkConverter"/> class.
		/// </summary>
		public StreamStreamBookmarkConverter() : base() {
		}
		
		/// <summary>
		/// Gets the Menu Select Branch.
		/// </summary>
		/// <value>
		/// The Menu Select Branch.
		/// </value>
		public MenuListNode MenuSelectBranch {
			get {
				// The null check and the build both run inside the lock. Without the lock, two
				// threads could both see null, and one could return a root that another thread is
				// still filling.
				lock (this.userDataSet)
				{
					if (this.outputInstance is null)
					{
						// This runs once per instance. Later reads skip it and return the same
						// root, so items added to that tree afterwards are seen by every caller.
						this.UpdateStub();
					}
					
					return this.outputInstance;
				}
			}
		}
		
		private void UpdateStub() {
			// The field is assigned before any children are added. If a later line throws, the
			// field is left non-null but only partly filled, and later getter reads return that
			// partial tree without rebuilding it. UpdateStub is therefore called only from the
			// getter, under the lock.
			this.outputInstance = PublishAssembly("Menu Select");
			// These six direct items come first, followed by the Setup and Tools branches. The
			// root's children are added in the order of these AddChild calls.
			this.outputInstance.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel View", "ScreenPageMenuRootItemChannelView", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			this.outputInstance.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation", "ScreenPageMenuRootItemAutomation", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			this.outputInstance.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview", "ScreenPageMenuRootItemOverview", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			this.outputInstance.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Effects", "ScreenPageMenuRootItemEffects", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			this.outputInstance.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Matrix", "ScreenPageMenuRootItemMatrix", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			this.outputInstance.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Query", "ScreenPageMenuRootItemScreenQuery", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			// Setup is attached to the root before it gets children. It ends up holding Options,
			// then four items, then File Manager, in that order.
			MenuListNode setupSingleChild = PublishAssembly("Setup");
			this.outputInstance.AddChild(setupSingleChild);
			
			MenuListNode options = PublishAssembly("Options");
			setupSingleChild.AddChild(options);
			
			// Options receives nine items, from Console to External Control.
			options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console", "ScreenPageFullSetupOptionsItemConsole", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("System", "ScreenPageFullSetupOptionsItemSystem", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Surface", "ScreenPageFullSetupOptionsItemSurface", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User", "ScreenPageFullSetupOptionsItemUser", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User Keys", "ScreenPageFullSetupOptionsItemUserKeys", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Remote", "ScreenPageFullSetupOptionsItemRemote", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Network", "ScreenPageFullSetupOptionsItemNetwork", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("DAW", "ScreenPageFullSetupOptionsItemDaw", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("External Control", "ScreenPageFullSetupOptionsItemExternalControl", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			
			// These four items are added to Setup after the Options branch, so they follow it
			// among Setup's children.
			setupSingleChild.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console Configuration", "ScreenPageFullSetupItemConsoleConfiguration", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			setupSingleChild.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Layer Manager", "ScreenPageFullSetupItemLayerManager", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			setupSingleChild.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("I/O", "ScreenPageFullSetupItemIO", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			setupSingleChild.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("XY Routing", "ScreenPageFullSetupItemMelleNor", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			
			// File Manager is added as Setup's last child and receives three items.
			MenuListNode fileManager = PublishAssembly("File Manager");
			setupSingleChild.AddChild(fileManager);
			
			fileManager.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Showfiles", "ScreenPageFullSetupFileManagerItemShowfiles", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			fileManager.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Patch Manager", "ScreenPageFullSetupFileManagerItemPatchManager", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			fileManager.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Presets", "ScreenPageFullSetupFileManagerItemPresets", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			
			// Tools is the root's last child, attached after Setup, and holds three items.
			MenuListNode tools = PublishAssembly("Tools");
			this.outputInstance.AddChild(tools);

			tools.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Talkback Groups", "ScreenPageFullToolsItemTalkbackGroups", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			tools.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Signal Switcher", "ScreenPageFullToolsItemSignalSwitcher", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			tools.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Event Manager", "ScreenPageFullToolsItemEventManager", AssignerRegularity.ScreenPage, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			
		}
	}
}
