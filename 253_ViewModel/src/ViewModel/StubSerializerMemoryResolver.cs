/*
 * Lazily builds and caches a "Status Messages" menu branch of press-and-hold status output
 * functions. The first read of StatusFunctionsBranch builds it under syncRoot. The error status
 * item is always present, and four PSU items are added only when
 * Options.Options.SupportsDspPsuStatusMessages is true at that moment. Because the node is cached
 * and never reset, a later change to that option does not change the branch.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Extensions;
using PRIRORA.UIFramework.Utils;

namespace ViewModel
{
	internal sealed class StubSerializerMemoryResolver : MenuItemAttributeMemoryResolver
	{
		private MenuListNode statusMessagesNode;

		private readonly object syncRoot = new object();

		public MenuListNode StatusFunctionsBranch
		{
			get
			{
				lock (syncRoot)
				{
					if (this.statusMessagesNode == null)
					{
						BuildStatusFunctionsBranch();
					}
					return this.statusMessagesNode;
				}
			}
		}

		public StubSerializerMemoryResolver()
		{
		}

		private void BuildStatusFunctionsBranch()
		{
			// Repeats the getter's null check, so a second call leaves the existing branch
			// untouched.
			if (this.statusMessagesNode == null)
			{
				this.statusMessagesNode = DisposeBitmap("Status Messages");
				// Every item here uses gBool3 with regular 0 and index 0. The short text is the
				// menu label, and the last argument holds the longer description.
				SoftKeyFunctionMenuItem errorStatusItem = new SoftKeyFunctionMenuItem("Error Status", "StatusBarListenerOutput", AssignerRegularity.gBool3, 0, 0, AssignerFunctionLocation.kFunctionPressAndHold, false, null, null, "Error Status Bar Message");
				this.statusMessagesNode.AddChild(new FunctionMenuListNode(errorStatusItem));
				if (Options.Options.SupportsDspPsuStatusMessages)
				{
					SoftKeyFunctionMenuItem engine1PsuAItem = new SoftKeyFunctionMenuItem("T-Engine 1 - PSU A", "MainDspMainPsuOutput", AssignerRegularity.gBool3, 0, 0, AssignerFunctionLocation.kFunctionPressAndHold, false, null, null, "Tempest Engine 1 - PSU A");
					this.statusMessagesNode.AddChild(new FunctionMenuListNode(engine1PsuAItem));
					SoftKeyFunctionMenuItem engine1PsuBItem = new SoftKeyFunctionMenuItem("T-Engine 1 - PSU B", "MainDspBackupPsuOutput", AssignerRegularity.gBool3, 0, 0, AssignerFunctionLocation.kFunctionPressAndHold, false, null, null, "Tempest Engine 1 - PSU B");
					this.statusMessagesNode.AddChild(new FunctionMenuListNode(engine1PsuBItem));
					SoftKeyFunctionMenuItem engine2PsuAItem = new SoftKeyFunctionMenuItem("T-Engine 2 - PSU A", "BackupDspMainPsuOutput", AssignerRegularity.gBool3, 0, 0, AssignerFunctionLocation.kFunctionPressAndHold, false, null, null, "Tempest Engine 2 - PSU A");
					this.statusMessagesNode.AddChild(new FunctionMenuListNode(engine2PsuAItem));
					SoftKeyFunctionMenuItem engine2PsuBItem = new SoftKeyFunctionMenuItem("T-Engine 2 - PSU B", "BackupDspBackupPsuOutput", AssignerRegularity.gBool3, 0, 0, AssignerFunctionLocation.kFunctionPressAndHold, false, null, null, "Tempest Engine 2 - PSU B");
					this.statusMessagesNode.AddChild(new FunctionMenuListNode(engine2PsuBItem));
				}
			}
		}
	}
}
