/*
 * Builds a "Status Messages" menu the first time StatusFunctionsBranch is read, under a lock, and
 * caches it. The menu always holds an error status item. When the options report DSP PSU status
 * support, it also gets four items, one for each of PSU A and B on two engines. Every item uses
 * the AssConsoleShowfile regularity with regular and index 0 and sits on the toolbar.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
	internal sealed class AssemblyEditorConditionInfo : SelectionEventArgsConditionInfo
	{
		private MenuListNode optionsLength = null;

		private readonly object nextHandler = new object();

		public AssemblyEditorConditionInfo()
		{
		}

		public MenuListNode StatusFunctionsBranch
		{
			get
			{
				lock (nextHandler)
				{
					if (optionsLength == null)
					{
						ProcessPartition();
					}
					return optionsLength;
				}
			}
		}

		private void ProcessPartition()
		{
			// This repeats the caller's null check, so the method does nothing if the menu already
			// exists.
			if (optionsLength == null)
			{
				// Create menus.
				optionsLength = UnregisterRegistry("Status Messages");
				SoftKeyFunctionMenuItem d = new SoftKeyFunctionMenuItem("Error Status", "StatusBarListenerOutput", AssignerRegularity.AssConsoleShowfile, 0, 0, AssignerFunctionLocation.Toolbar, false, null, null, "Error Status Bar Message");
				optionsLength.AddChild(new FunctionMenuListNode(d));
				// The option is read only while the menu is built. Nothing shown here resets the
				// cached menu, so a later change to the option does not alter it.
				if (Options.Options.SupportsDspPsuStatusMessages)
				{
					SoftKeyFunctionMenuItem e = new SoftKeyFunctionMenuItem("T-Engine 1 - PSU A", "MainDspMainPsuOutput", AssignerRegularity.AssConsoleShowfile, 0, 0, AssignerFunctionLocation.Toolbar, false, null, null, "Tempest Engine 1 - PSU A");
					optionsLength.AddChild(new FunctionMenuListNode(e));
					SoftKeyFunctionMenuItem i = new SoftKeyFunctionMenuItem("T-Engine 1 - PSU B", "MainDspBackupPsuOutput", AssignerRegularity.AssConsoleShowfile, 0, 0, AssignerFunctionLocation.Toolbar, false, null, null, "Tempest Engine 1 - PSU B");
					optionsLength.AddChild(new FunctionMenuListNode(i));
					SoftKeyFunctionMenuItem n = new SoftKeyFunctionMenuItem("T-Engine 2 - PSU A", "BackupDspMainPsuOutput", AssignerRegularity.AssConsoleShowfile, 0, 0, AssignerFunctionLocation.Toolbar, false, null, null, "Tempest Engine 2 - PSU A");
					optionsLength.AddChild(new FunctionMenuListNode(n));
					SoftKeyFunctionMenuItem o = new SoftKeyFunctionMenuItem("T-Engine 2 - PSU B", "BackupDspBackupPsuOutput", AssignerRegularity.AssConsoleShowfile, 0, 0, AssignerFunctionLocation.Toolbar, false, null, null, "Tempest Engine 2 - PSU B");
					optionsLength.AddChild(new FunctionMenuListNode(o));
				}
			}
		}
	}
}
