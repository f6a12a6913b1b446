/*
 * Lazily builds a "Status Messages" menu branch of soft-key function items. The property getter
 * takes a lock and builds the branch on first access, so later reads return the same instance. An
 * error status item is always added. Four further items, one for each PSU of two engines, are
 * added only when the options report support for DSP PSU status messages. Every item uses
 * GlobalUserKeys with regular 0 and the left-of-display location, and is told apart only by its
 * function name.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace ViewModel
{
	internal sealed class DialogEditorActivityService : DriveActivityService
	{
		private MenuListNode statusFunctionsBranch;
		readonly object syncRoot = new object();

		public DialogEditorActivityService ()
		{
		}

		public MenuListNode StatusFunctionsBranch
		{
			get
			{
			    lock (syncRoot)
			    {
			        // The lock makes the first build happen once even when several threads read at
			        // the same time. Each later read returns the cached branch.
			        if (statusFunctionsBranch == null) BuildStatusFunctionsBranch();
			        return statusFunctionsBranch;
			    }
			}
		}

		private void BuildStatusFunctionsBranch()
		{
		    // A guard so that a second call never replaces or duplicates an existing branch.
		    if (statusFunctionsBranch != null) return;

		    statusFunctionsBranch = FormatToolbox("Status Messages");
		    const string errorStatusName = "Error Status";

		    var errorStatusItem = new SoftKeyFunctionMenuItem(errorStatusName, "StatusBarListenerOutput", AssignerRegularity.GlobalUserKeys, 0, 0, AssignerFunctionLocation.LeftOfDisplay, false, null, null, "Error Status Bar Message");
		    statusFunctionsBranch.AddChild(new FunctionMenuListNode(errorStatusItem));

		    // The option is read only at build time, so a later change does not rebuild the
		    // branch. When the option is off, the branch holds just the error item.
		    if (!Options.Options.SupportsDspPsuStatusMessages) return;

		    const string engine1PsuAName = "T-Engine 1 - PSU A";
		    // Engine 1 maps to the "MainDsp" functions and engine 2 to the "BackupDsp" functions.
		    // PSU A maps to the main PSU and PSU B to the backup PSU.
		    var engine1PsuAItem = new SoftKeyFunctionMenuItem(engine1PsuAName, "MainDspMainPsuOutput", AssignerRegularity.GlobalUserKeys, 0, 0, AssignerFunctionLocation.LeftOfDisplay, false, null, null, "Tempest Engine 1 - PSU A");
		    statusFunctionsBranch.AddChild(new FunctionMenuListNode(engine1PsuAItem));

		    const string engine1PsuBName = "T-Engine 1 - PSU B";
		    var engine1PsuBItem = new SoftKeyFunctionMenuItem(engine1PsuBName, "MainDspBackupPsuOutput", AssignerRegularity.GlobalUserKeys, 0, 0, AssignerFunctionLocation.LeftOfDisplay, false, null, null, "Tempest Engine 1 - PSU B");
            statusFunctionsBranch.AddChild(new FunctionMenuListNode(engine1PsuBItem));

		    const string engine2PsuAName = "T-Engine 2 - PSU A";
            var engine2PsuAItem = new SoftKeyFunctionMenuItem(engine2PsuAName, "BackupDspMainPsuOutput", AssignerRegularity.GlobalUserKeys, 0, 0, AssignerFunctionLocation.LeftOfDisplay, false, null, null, "Tempest Engine 2 - PSU A");
		    statusFunctionsBranch.AddChild(new FunctionMenuListNode(engine2PsuAItem));

		    const string engine2PsuBName = "T-Engine 2 - PSU B";
            var engine2PsuBItem = new SoftKeyFunctionMenuItem(engine2PsuBName, "BackupDspBackupPsuOutput", AssignerRegularity.GlobalUserKeys, 0, 0, AssignerFunctionLocation.LeftOfDisplay, false, null, null, "Tempest Engine 2 - PSU B");
            statusFunctionsBranch.AddChild(new FunctionMenuListNode(engine2PsuBItem));
		}
	}
}
