/*
 * Lazily builds a "KVM Functions" menu branch with one sub-branch for each of three users, under a
 * lock taken by the property getter. Each user branch holds seven routing items made by one
 * helper. The helper builds the function name from a source and a destination and keeps the user's
 * regularity and regular number, so every item targets that user's key command.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace ViewModel
{
	internal sealed class IconInvokerActivityService:DriveActivityService
	{
		private MenuListNode kvmFunctionsBranch;
		readonly object syncRoot = new object();
		public IconInvokerActivityService ()
		{
		}		

		public MenuListNode KvmFunctionsBranch
		{
			get
			{
			    lock (syncRoot)
			    {
			        if (kvmFunctionsBranch == null) BuildKvmFunctionsBranch();
			        return kvmFunctionsBranch;
			    }
			}
		}

        /// <summary>
        /// The function name is "Call" + source + "To" + destination, so UserPc1 and Left give
        /// "CallUserPc1ToLeft". The display name doubles as the item's last argument.
        /// </summary>
        private FunctionMenuListNode CreateKvmRouteNode(AssignerRegularity regularity, int regular, string source, string destination, string displayName)
        {
            return new FunctionMenuListNode(new SoftKeyFunctionMenuItem(displayName, "Call" + source + "To" + destination, regularity, regular, 0, AssignerFunctionLocation.LeftOfDisplay, false, null, null, displayName));
        }
        /// <summary>
        /// Six items route PC1, PC2 or Aux to the left or right. The seventh routes the external
        /// keyboard and mouse to PC1.
        /// </summary>
        private MenuListNode CreateUserBranch(string userName, AssignerRegularity regularity, int regular)
		{
			var formatToolbox = FormatToolbox(userName);
            formatToolbox.AddChild(CreateKvmRouteNode(regularity, regular, "UserPc1", "Left", userName + ": PC1 to L"));
            formatToolbox.AddChild(CreateKvmRouteNode(regularity, regular, "UserPc1", "Right", userName + ": PC1 to R"));
            formatToolbox.AddChild(CreateKvmRouteNode(regularity, regular, "UserPc2", "Left", userName + ": PC2 to L"));
            formatToolbox.AddChild(CreateKvmRouteNode(regularity, regular, "UserPc2", "Right", userName + ": PC2 to R"));
            formatToolbox.AddChild(CreateKvmRouteNode(regularity, regular, "AuxInput", "Left", userName + ": Aux to L"));
            formatToolbox.AddChild(CreateKvmRouteNode(regularity, regular, "AuxInput", "Right", userName + ": Aux to R"));
            formatToolbox.AddChild(CreateKvmRouteNode(regularity, regular, "KeyboardAndMouse", "UserPc1", userName + ": Ext KB & M to PC1"));
            return formatToolbox;
		}

		private void BuildKvmFunctionsBranch()
		{
            // The field must be set before the lines below read it through the property. That read
            // re-enters the lock on the same thread, which C# monitors allow, and it finds the
            // field non-null, so it does not build again.
            kvmFunctionsBranch = FormatToolbox("KVM Functions");
		    // Regular 1, 2 and 3 tie each sub-branch to its user's key commands.
		    KvmFunctionsBranch.AddChild(CreateUserBranch("User 1", AssignerRegularity.UserKeyCommand, 1));
            KvmFunctionsBranch.AddChild(CreateUserBranch("User 2", AssignerRegularity.UserKeyCommand, 2));
            KvmFunctionsBranch.AddChild(CreateUserBranch("User 3", AssignerRegularity.UserKeyCommand, 3));
		}
	}
}
