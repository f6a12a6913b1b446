/*
 * Builds the "KVM Functions" menu lazily, once per instance. It holds three user submenus, each
 * with seven routing items: PC1, PC2 or the aux input sent to left or right, or the external
 * keyboard and mouse sent to PC1.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    internal sealed class ViewLoaderViewOptions : XmlFileViewOptions
    {
        public ViewLoaderViewOptions() { }

        public MenuListNode KvmFunctionsBranch
        {
            get
            {
                // C# locks are re-entrant, and RebuildAspect relies on that when it reads this
                // property again from inside the lock.
                lock (firstId)
                {
                    if (urlToken == null)
                    {
                        RebuildAspect();
                    }
                    return urlToken;
                }
            }
        }

        private FunctionMenuListNode CloseDeployment(AssignerRegularity nameToken, int reasonCount, string syncObjectLength, string activeKeywords, string activeNames)
        {
            // The function name joins source and target, so "UserPc1" and "Left" give
            // "CallUserPc1ToLeft". The label serves both as the title and as the last argument.
            return new FunctionMenuListNode(new SoftKeyFunctionMenuItem(activeNames, "Call" + syncObjectLength + "To" + activeKeywords, nameToken, reasonCount, 0, AssignerFunctionLocation.Rehearse, false, null, null, activeNames));
        }

        private MenuListNode EnablePlugin(string nameToken, AssignerRegularity reasonCount, int syncObjectLength)
        {
            MenuListNode e = SaveClient(nameToken);
            // For "User 2", the first item is titled "User 2: PC1 to L" and carries index 2.
            e.AddChild(CloseDeployment(reasonCount, syncObjectLength, "UserPc1", "Left", nameToken + ": PC1 to L"));
            e.AddChild(CloseDeployment(reasonCount, syncObjectLength, "UserPc1", "Right", nameToken+ ": PC1 to R"));
            e.AddChild(CloseDeployment(reasonCount, syncObjectLength, "UserPc2", "Left", nameToken + ": PC2 to L"));
            e.AddChild(CloseDeployment(reasonCount, syncObjectLength, "UserPc2", "Right", nameToken + ": PC2 to R"));
            e.AddChild(CloseDeployment(reasonCount, syncObjectLength, "AuxInput", "Left", nameToken + ": Aux to L"));
            e.AddChild(CloseDeployment(reasonCount, syncObjectLength, "AuxInput", "Right", nameToken + ": Aux to R"));
            e.AddChild(CloseDeployment(reasonCount, syncObjectLength, "KeyboardAndMouse", "UserPc1", nameToken + ": Ext KB & M to PC1"));
            return e;
        }

        private MenuListNode urlToken;
        private readonly object firstId = new object();

        private void RebuildAspect()
        {
            // urlToken must be set before the property reads below. Otherwise each read would call
            // RebuildAspect again and recurse without end.
            urlToken = SaveClient("KVM Functions");
            // All three submenus use UserKVMSettingBank1 and differ only in the index: 1, 2 or 3.
            KvmFunctionsBranch.AddChild(EnablePlugin("User 1", AssignerRegularity.UserKVMSettingBank1, 1));
            KvmFunctionsBranch.AddChild(EnablePlugin("User 2", AssignerRegularity.UserKVMSettingBank1, 2));
            KvmFunctionsBranch.AddChild(EnablePlugin("User 3", AssignerRegularity.UserKVMSettingBank1, 3));
        }
    }
}
